using System.Collections.Generic;
using System.Linq;

namespace Refix.Core.Structure
{
  public class Project
  {
    public Project()
    {
      References = new List<BinaryReference>();
      ProjectReferences = new List<Project>();
    }

    /// <summary>
    /// The full path of the project file.
    /// </summary>
    public string Name { get; set; }

    public List<BinaryReference> References { get; set; }

    public List<Project> ProjectReferences { get; set; }

    /// <summary>
    /// True where this project, or a project it references, uses that version of the assembly
    /// at any depth.
    /// </summary>
    public bool Contains(string assembly, string version)
    {
      return References.Contains(assembly, version) || ProjectReferences.Any(p => p.Contains(assembly, version));
    }

    /// <summary>
    /// Walks the project references first, then the binary references.
    /// </summary>
    public void AcceptVisitor(IPositionAwareStructureVisitor visitor)
    {
      visitor.ProcessProject(this);
      int count = ProjectReferences.Count + References.Count;
      int index = 0;
      foreach (Project project in ProjectReferences)
      {
        visitor.NextPosition = ++index == count ? Position.Last : Position.Middle;
        project.AcceptVisitor(visitor);
      }
      foreach (BinaryReference reference in References)
      {
        visitor.NextPosition = ++index == count ? Position.Last : Position.Middle;
        visitor.ProjectParent = true;
        reference.AcceptVisitor(visitor);
      }
      visitor.AfterProcessProject();
    }
  }
}
