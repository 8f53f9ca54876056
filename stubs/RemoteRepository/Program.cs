// A stand-in for the remote repository that rfx downloads from, which is a server of its own and
// not part of this code. It serves a folder laid out like rfx's local repository (fill it with
// `rfx register --repository <folder> ...`) on this machine:
//   GET /Get.aspx/<name>            a zip of _versions.xml and every version folder
//   GET /Get.aspx/<name>/<version>  a zip of _versions.xml holding that version, and its folder
// with content type application/zip, and 404 for what the folder does not hold.
// Start: dotnet run --project stubs/RemoteRepository -- <folder> [port], then point rfx at it with
// REFIX_REMOTE_REPOSITORY=http://127.0.0.1:<port> (8080 where no port is given).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;

namespace Refix.Stubs.RemoteRepository
{
  public class Program
  {
    public static void Main(string[] args)
    {
      string prefix = "http://127.0.0.1:" + (args.Length > 1 ? args[1] : "8080") + "/";
      new RemoteRepositoryServer(args[0], prefix).Start();
      Console.WriteLine("Serving {0} at {1}", Path.GetFullPath(args[0]), prefix);
      Thread.Sleep(Timeout.Infinite);
    }
  }

  public class RemoteRepositoryServer
  {
    private readonly string _root;
    private readonly HttpListener _listener = new HttpListener();

    public RemoteRepositoryServer(string root, string prefix)
    {
      _root = root;
      _listener.Prefixes.Add(prefix);
    }

    public void Start()
    {
      _listener.Start();
      new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop()
    {
      _listener.Close();
    }

    private void Serve()
    {
      while (true)
      {
        HttpListenerContext context;
        try
        {
          context = _listener.GetContext();
        }
        catch (Exception)
        {
          // Stop closes the listener.
          return;
        }
        using (context.Response)
        {
          Answer(context);
        }
      }
    }

    private void Answer(HttpListenerContext context)
    {
      string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
      // Laid out as rfx lays out its local repository: the dots of a name become backslashes.
      string componentPath = parts.Length > 1 ? Path.Combine(_root, parts[1].Replace(".", "\\")) : _root;
      string versionsFile = Path.Combine(componentPath, "versions.xml");
      if (parts.Length < 2 || parts.Length > 3 || parts[0] != "Get.aspx" || !File.Exists(versionsFile))
      {
        context.Response.StatusCode = 404;
        return;
      }

      XDocument versions = XDocument.Load(versionsFile);
      if (parts.Length == 3)
      {
        versions.Root.Elements("version").Where(v => (string)v.Attribute("number") != parts[2]).Remove();
        if (!versions.Root.Elements("version").Any())
        {
          context.Response.StatusCode = 404;
          return;
        }
      }

      var buffer = new MemoryStream();
      using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
      {
        using (Stream entry = zip.CreateEntry("_versions.xml").Open())
        {
          versions.Save(entry);
        }
        foreach (string number in versions.Root.Elements("version").Select(v => (string)v.Attribute("number")))
        {
          string folder = Path.Combine(componentPath, number);
          foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0])
          {
            zip.CreateEntryFromFile(file, number + "/" + Path.GetFileName(file));
          }
        }
      }
      context.Response.ContentType = "application/zip";
      context.Response.ContentLength64 = buffer.Length;
      buffer.WriteTo(context.Response.OutputStream);
    }
  }
}
