using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Refix.Core.Repository;

namespace Refix.Core.IO
{
  /// <summary>
  /// A project file, or the dependency file that Resolve writes beside it in the same item
  /// format: Reference items with the version chosen for them, and AssemblyBindingRedirect items.
  /// </summary>
  public class ProjectFile
  {
    private readonly string _solutionDirectory;
    private readonly XDocument _document;
    private readonly XNamespace _namespace;
    private readonly Dictionary<Reference, XElement> _referenceElements = new Dictionary<Reference, XElement>();

    public ProjectFile(string fileName, string solutionDirectory)
    {
      FileName = fileName;
      _solutionDirectory = solutionDirectory;
      _document = XDocument.Load(fileName, LoadOptions.PreserveWhitespace);
      _namespace = _document.Root.Name.Namespace;
      References = new List<Reference>();

      // Only references that name a version count; "System" or "System.Xml" alone don't.
      foreach (XElement element in Items("Reference"))
      {
        Reference reference = ParseReference(element);
        if (reference.SpecifiedVersion != null)
        {
          References.Add(reference);
          _referenceElements.Add(reference, element);
        }
      }
      AssemblyBindingRedirects = Items("AssemblyBindingRedirect").Select(ParseReference).ToList();
      string directory = Path.GetDirectoryName(fileName);
      ProjectReferences = Items("ProjectReference")
        .Select(e => Path.GetFullPath(Path.Combine(directory, ((string)e.Attribute("Include")).Replace('\\', Path.DirectorySeparatorChar))))
        .ToList();
    }

    public string FileName { get; private set; }

    public List<Reference> References { get; private set; }

    public List<Reference> AssemblyBindingRedirects { get; private set; }

    /// <summary>
    /// The full paths of the projects that this one references.
    /// </summary>
    public List<string> ProjectReferences { get; private set; }

    public ProjectFile GetDependencyFile()
    {
      return new ProjectFile(FileName + FileExtensions.DependencyFile, _solutionDirectory);
    }

    /// <summary>
    /// This dependency file's redirects, then those of the projects that <paramref name="project"/>
    /// references, and of theirs, one for each assembly and asked version.
    /// </summary>
    public List<Reference> GetAllAssemblyBindingRedirects(ProjectFile project)
    {
      var redirects = new List<Reference>(AssemblyBindingRedirects);
      foreach (string path in project.ProjectReferences.Where(p => File.Exists(p + FileExtensions.DependencyFile)))
      {
        var referencedProject = new ProjectFile(path, _solutionDirectory);
        foreach (Reference redirect in referencedProject.GetDependencyFile().GetAllAssemblyBindingRedirects(referencedProject))
        {
          if (!redirects.Any(r => r.AssemblyName == redirect.AssemblyName && r.SpecifiedVersion == redirect.SpecifiedVersion))
          {
            redirects.Add(redirect);
          }
        }
      }
      return redirects;
    }

    /// <summary>
    /// Copies the project file to its backup, then points each non-system reference that has a
    /// resolved version at that version in the solution's .refix folder. With
    /// <paramref name="includeConfigFile"/>, the Web.config (where there is one) or App.config that
    /// will hold the binding redirects is made an item of the project.
    /// </summary>
    public void InjectBackupAndSave(bool includeConfigFile)
    {
      File.Copy(FileName, FileName + FileExtensions.BackupFile);
      string projectDirectory = Path.GetDirectoryName(FileName);
      string refixFolder = Path.GetRelativePath(projectDirectory, Path.Combine(_solutionDirectory, ".refix"));

      foreach (var pair in _referenceElements.Where(p => p.Key.ResolvedVersion != null && !p.Key.AssemblyName.IsSystemAssemblyName()))
      {
        XElement element = pair.Value;
        element.SetAttributeValue("Include", Regex.Replace((string)element.Attribute("Include"), "Version=[^,]*", "Version=" + pair.Key.ResolvedVersion));
        XElement hintPath = element.Element(_namespace + "HintPath");
        string extension = hintPath == null ? ".dll" : Path.GetExtension(hintPath.Value);
        element.SetElementValue(_namespace + "HintPath", Path.Combine(refixFolder, pair.Key.AssemblyName + extension).Replace('/', '\\'));
      }

      if (includeConfigFile)
      {
        string configName = File.Exists(Path.Combine(projectDirectory, "Web.config")) ? "Web.config" : "App.config";
        if (!Items(null).Any(e => string.Equals((string)e.Attribute("Include"), configName, StringComparison.OrdinalIgnoreCase)))
        {
          _document.Root.Add(new XElement(_namespace + "ItemGroup", new XElement(_namespace + "None", new XAttribute("Include", configName))));
        }
      }

      _document.Save(FileName, SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// Writes the dependency file beside this project file.
    /// </summary>
    public void WriteDependencyFile(IEnumerable<Reference> references, IEnumerable<Reference> assemblyBindingRedirects)
    {
      new XDocument(new XElement("Project",
                                 new XElement("ItemGroup", references.Select(r => CreateItem("Reference", r))),
                                 new XElement("ItemGroup", assemblyBindingRedirects.Select(r => CreateItem("AssemblyBindingRedirect", r)))))
        .Save(FileName + FileExtensions.DependencyFile);
    }

    /// <summary>
    /// The items of every ItemGroup, or only those of <paramref name="itemType"/>.
    /// </summary>
    private IEnumerable<XElement> Items(string itemType)
    {
      var items = _document.Root.Elements(_namespace + "ItemGroup").Elements();
      return itemType == null ? items : items.Where(e => e.Name == _namespace + itemType);
    }

    /// <summary>
    /// Reads an Include such as "Name, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null".
    /// </summary>
    private Reference ParseReference(XElement element)
    {
      string[] parts = ((string)element.Attribute("Include")).Split(',');
      var reference = new Reference { AssemblyName = parts[0].Trim(), ResolvedVersion = (string)element.Element(_namespace + "ResolvedVersion") };
      foreach (string[] pair in parts.Skip(1).Select(p => p.Split('=')).Where(p => p.Length == 2))
      {
        string value = pair[1].Trim();
        switch (pair[0].Trim().ToLowerInvariant())
        {
          case "version":
            reference.SpecifiedVersion = value;
            break;
          case "culture":
            reference.Culture = value;
            break;
          case "publickeytoken":
            reference.PublicKeyToken = value;
            break;
        }
      }
      return reference;
    }

    private static XElement CreateItem(string itemType, Reference reference)
    {
      string include = string.Format("{0}, Version={1}, Culture={2}, PublicKeyToken={3}", reference.AssemblyName, reference.SpecifiedVersion,
                                     string.IsNullOrEmpty(reference.Culture) ? "neutral" : reference.Culture,
                                     string.IsNullOrEmpty(reference.PublicKeyToken) ? "null" : reference.PublicKeyToken);
      return new XElement(itemType, new XAttribute("Include", include), new XElement("ResolvedVersion", reference.ResolvedVersion));
    }
  }
}
