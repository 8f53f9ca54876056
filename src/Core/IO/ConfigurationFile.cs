/*
 * Edits an App.config or Web.config in memory and saves it with a one-time backup. A file is
 * either loaded from disk with its whitespace kept, or started by CreateNew as a bare
 * configuration root. SafeAddBindingRedirect is then called once per redirect, and nothing reaches
 * disk until Save.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Refix.Core.Repository;

namespace Refix.Core.IO
{
  /// <summary>
  /// An App.config or Web.config that binding redirects are written into.
  /// </summary>
  public class ConfigurationFile
  {
    /// <summary>
    /// Only the binding elements use this namespace; runtime is looked up and created with no
    /// namespace.
    /// </summary>
    private static readonly XNamespace _assemblyBinding = "urn:schemas-microsoft-com:asm.v1";

    private readonly string _path;
    private readonly XDocument _document;

    public ConfigurationFile(string path)
      : this(path, XDocument.Load(path, LoadOptions.PreserveWhitespace))
    {
    }

    private ConfigurationFile(string path, XDocument document)
    {
      _path = path;
      _document = document;
    }

    public static ConfigurationFile CreateNew(string path)
    {
      return new ConfigurationFile(path, new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("configuration")));
    }

    /// <summary>
    /// Adds the redirect under configuration/runtime/assemblyBinding, replacing the one for the
    /// same assembly where there is one.
    /// </summary>
    public void SafeAddBindingRedirect(Reference redirect)
    {
      XElement assemblyBinding = GetOrAdd(GetOrAdd(_document.Root, "runtime"), _assemblyBinding + "assemblyBinding");
      // Removes every dependentAssembly naming this assembly, whatever versions it redirected, so
      // each assembly ends with one entry; the name match is case-sensitive.
      assemblyBinding.Elements(_assemblyBinding + "dependentAssembly")
        .Where(d => d.Elements(_assemblyBinding + "assemblyIdentity").Any(i => (string)i.Attribute("name") == redirect.AssemblyName))
        .Remove();

      var identity = new XElement(_assemblyBinding + "assemblyIdentity", new XAttribute("name", redirect.AssemblyName));
      // A token that is empty or the literal "null", as project Includes write it, leaves the
      // attribute off.
      if (!string.IsNullOrEmpty(redirect.PublicKeyToken) && redirect.PublicKeyToken != "null")
      {
        identity.Add(new XAttribute("publicKeyToken", redirect.PublicKeyToken));
      }
      // A missing culture is written as neutral.
      identity.Add(new XAttribute("culture", string.IsNullOrEmpty(redirect.Culture) ? "neutral" : redirect.Culture));
      assemblyBinding.Add(new XElement(_assemblyBinding + "dependentAssembly", identity,
                                       new XElement(_assemblyBinding + "bindingRedirect",
                                                    new XAttribute("oldVersion", redirect.SpecifiedVersion),
                                                    new XAttribute("newVersion", redirect.ResolvedVersion))));
    }

    /// <summary>
    /// A file that existed is first copied to its backup, unless a backup is there already.
    /// </summary>
    public void Save()
    {
      // The backup is made only once, so later saves never overwrite the first contents; a file
      // from CreateNew that was never on disk gets no backup.
      if (File.Exists(_path) && !File.Exists(_path + FileExtensions.BackupFile))
      {
        File.Copy(_path, _path + FileExtensions.BackupFile);
      }
      _document.Save(_path);
    }

    /// <summary>
    /// Returns the first child with that name, or appends an empty one so that the caller can fill
    /// it.
    /// </summary>
    private static XElement GetOrAdd(XElement parent, XName name)
    {
      XElement element = parent.Element(name);
      if (element == null)
      {
        element = new XElement(name);
        parent.Add(element);
      }
      return element;
    }
  }
}
