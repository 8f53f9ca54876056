/*
 * Exercises the repository commands in a fresh folder per test: register with dependencies and
 * extra files, the failures of register and unregister, setting and deleting alternatives, and
 * get, both from a local folder and by download from a RemoteRepositoryServer on a free loopback
 * port. Each case checks the exit code, the printed text and the files left in the repository.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Refix.Core;
using Refix.Stubs.RemoteRepository;
using Xunit;

namespace Refix.Tests
{
  public class RepositoryTests
  {
    [Fact]
    public void RegisterAddsEachAssemblyWithItsDependenciesAndFilesOnce()
    {
      using (var rfx = new Rfx())
      {
        // Real assemblies are copied in so register reads genuine metadata; Refix.Core depends on
        // the other, which gives its versions.xml a dependency entry.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Refix.Core.dll"), Path.Combine(rfx.Folder, "Refix.Core.dll"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "ICSharpCode.SharpZipLib.dll"), Path.Combine(rfx.Folder, "ICSharpCode.SharpZipLib.dll"));
        File.WriteAllText(Path.Combine(rfx.Folder, "notes.txt"), "extra");

        Assert.Equal(0, rfx.Run("register", "*.dll", "--extra", "notes.txt"));
        Assert.Contains("Added 'Refix.Core-v1.0.0.0' to the local repository.", rfx.Output);
        // A dotted name is stored under folders split at its dots, so Refix.Core lives in
        // Refix\Core beneath the repository.
        string core = Path.Combine("repo", "Refix\\Core");
        Assert.Contains("<dependency name=\"ICSharpCode.SharpZipLib\" version=\"1.4.2.13\" />", rfx.Read(Path.Combine(core, "versions.xml")));
        // References to system assemblies are left out of the recorded dependencies.
        Assert.DoesNotContain("System.", rfx.Read(Path.Combine(core, "versions.xml")));
        Assert.Contains("publickey=\"1b03e6acf1164f73\"", rfx.Read(Path.Combine("repo", "ICSharpCode\\SharpZipLib", "versions.xml")));
        Assert.True(File.Exists(Path.Combine(rfx.Folder, core, "1.0.0.0", "Refix.Core.dll")));
        Assert.Equal("extra", rfx.Read(Path.Combine(core, "1.0.0.0", "notes.txt")));

        // Registering the same version again succeeds and prints nothing.
        Assert.Equal(0, rfx.Run("reg", "Refix.Core.dll"));
        Assert.Equal("", rfx.Output);

        File.WriteAllText(Path.Combine(rfx.Folder, "more.txt"), "more");
        // A repeated register with new extra files adds them to the existing version folder.
        Assert.Equal(0, rfx.Run("reg", "Refix.Core.dll", "--extra", "notes.txt", "--extra", "more.txt"));
        Assert.Equal("more", rfx.Read(Path.Combine(core, "1.0.0.0", "more.txt")));
      }
    }

    [Fact]
    public void RegisterFailsOnWhatItCannotRegister()
    {
      using (var rfx = new Rfx())
      {
        // Exit code 1 is for a missing argument; code 2 is for a path that matches nothing,
        // whether the file or the folder is absent, and for a file that is not an assembly.
        Assert.Equal(1, rfx.Run("register"));
        Assert.Equal(2, rfx.Run("register", "*.dll"));
        Assert.Contains("No matches for the specified path(s).", rfx.Output);
        Assert.Equal(2, rfx.Run("register", "nodir/*.dll"));
        File.WriteAllText(Path.Combine(rfx.Folder, "fake.dll"), "no assembly");
        Assert.Equal(2, rfx.Run("register", "*.dll"));
        Assert.Contains("'fake.dll' is not an assembly", rfx.Output);
        // A failed register leaves no repository folder behind.
        Assert.False(Directory.Exists(rfx.RepositoryFolder));

        Directory.CreateDirectory(Path.Combine(rfx.Folder, "lib"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "xunit.core.dll"), Path.Combine(rfx.Folder, "lib", "xunit.core.dll"));
        // Runs in a separate process against this test's repository; the message names the
        // assembly and version whose registration could not finish.
        Assert.Equal(2, rfx.RunProgram(rfx.RepositoryFolder, "register", "lib/xunit.core.dll"));
        Assert.Contains("Could not complete the registration of 'xunit.core-v2.9.3.0': ", rfx.Output);
      }
    }

    [Fact]
    public void UnregisterRemovesAVersionAndItsFolder()
    {
      using (var rfx = new Rfx())
      {
        rfx.AddVersion("A", "1.0.0.0");
        rfx.AddVersion("A", "2.0.0.0");
        Assert.Equal(2, rfx.Run("unreg", "B", "1.0.0.0"));
        Assert.Contains("Assembly 'B' is unknown", rfx.Output);
        Assert.Equal(2, rfx.Run("unreg", "A", "3.0.0.0"));
        Assert.Equal(0, rfx.Run("unregister", "A", "1.0.0.0"));
        Assert.False(Directory.Exists(Path.Combine(rfx.RepositoryFolder, "A", "1.0.0.0")));
        Assert.DoesNotContain("1.0.0.0", rfx.Read("repo/A/versions.xml"));
        Assert.Contains("2.0.0.0", rfx.Read("repo/A/versions.xml"));
      }
    }

    [Fact]
    public void AlternativeIsSetReportedAndDeletedAndViewShowsIt()
    {
      using (var rfx = new Rfx())
      {
        rfx.AddVersion("A", "1.0.0.0");
        Assert.Equal(0, rfx.Run("alternative", "A", "1.0.0.0", "2.0.0.0"));
        Assert.Equal("Set alternative version '2.0.0.0' for 'A-v1.0.0.0'.\n", rfx.Output);
        Assert.Equal(0, rfx.Run("alt", "A", "1.0.0.0", "2.0.0.0"));
        Assert.Equal("The alternative was already set.\n", rfx.Output);
        Assert.Equal(0, rfx.Run("view", "A"));
        Assert.Equal("'A' with version '1.0.0.0'.\n'1.0.0.0' maps to version '2.0.0.0'\n", rfx.Output);

        // Deleting works once; a second delete, an unregistered version or an unknown assembly
        // each fail with code 2.
        Assert.Equal(0, rfx.Run("alt", "A", "1.0.0.0", "2.0.0.0", "--delete"));
        Assert.Equal("Deleted alternative '2.0.0.0' for assembly 'A-v1.0.0.0'.\n", rfx.Output);
        Assert.Equal(2, rfx.Run("alt", "A", "1.0.0.0", "2.0.0.0", "--delete"));
        Assert.Equal("No alternative '2.0.0.0' was set for 'A-v1.0.0.0'.\n", rfx.Output);
        Assert.Equal(2, rfx.Run("alt", "A", "3.0.0.0", "2.0.0.0"));
        Assert.Equal(2, rfx.Run("alt", "B", "1.0.0.0", "2.0.0.0"));
        Assert.Equal(2, rfx.Run("view", "B"));
        Assert.Equal("'B' was not found in the repository.\n", rfx.Output);
      }
    }

    [Fact]
    public void GetFindsAVersionOrReportsItMissing()
    {
      using (var rfx = new Rfx())
      {
        // The version exists only in the folder named other, and the fixture leaves no remote
        // repository set, so get fails on the default repository and succeeds only with
        // --repository other.
        rfx.AddVersion("A", "1.0.0.0", repositoryFolder: "other");
        Assert.Equal(2, rfx.Run("get", "A", "1.0.0.0"));
        Assert.Equal("Version '1.0.0.0' of assembly 'A' was not found in the local repository.\n", rfx.Output);
        Assert.Equal(0, rfx.Run("get", "A", "1.0.0.0", "--repository", "other"));
      }
    }

    [Fact]
    public void GetDownloadsWhatOnlyTheRemoteRepositoryHolds()
    {
      using (var rfx = new Rfx())
      {
        rfx.AddVersion("C", "1.0.0.0", "A/1.0.0.0", repositoryFolder: "remote");
        rfx.AddVersion("A", "1.0.0.0", repositoryFolder: "remote");
        rfx.AddVersion("A", "2.0.0.0", repositoryFolder: "remote");
        rfx.AddVersion("A", "1.0.0.0", repositoryFolder: "other");
        // Binding a listener to port 0 lets the system pick a free port, which is read and then
        // released for the server to take.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var server = new RemoteRepositoryServer(Path.Combine(rfx.Folder, "remote"), "http://127.0.0.1:" + port + "/");
        server.Start();
        // Tests run one at a time and each Rfx clears this variable on construction, so pointing
        // it at the server here reaches only this test.
        Environment.SetEnvironmentVariable(EnvironmentVariables.RefixRemoteRepository, "http://127.0.0.1:" + port);
        try
        {
          // C is missing locally, so get downloads it into the default repository, with its
          // versions.xml, dependency included, and its file.
          Assert.Equal(0, rfx.Run("get", "C", "1.0.0.0"));
          Assert.Contains("<dependency name=\"A\" version=\"1.0.0.0\" />", rfx.Read("repo/C/versions.xml"));
          Assert.Equal("C 1.0.0.0", rfx.Read("repo/C/1.0.0.0/C.dll"));

          Assert.Equal(0, rfx.Run("get", "A", "2.0.0.0", "--repository", "other", "--verbose"));
          Assert.Equal("Downloading 'A-v2.0.0.0' from 'http://127.0.0.1:" + port + "'.\nThe assembly was found in the local repository.\n", rfx.Output);
          Assert.Contains("2.0.0.0", rfx.Read("other/A/versions.xml"));
          Assert.False(Directory.Exists(Path.Combine(rfx.RepositoryFolder, "A")));

          // The server answers 404 for a version it does not hold, and get fails with code 2.
          Assert.Equal(2, rfx.Run("get", "A", "3.0.0.0"));
        }
        finally
        {
          // Stop closes the listener, which makes GetContext throw and ends the server's
          // background loop.
          server.Stop();
        }
      }
    }
  }
}
