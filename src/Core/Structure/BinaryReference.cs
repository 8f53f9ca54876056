using System.Collections.Generic;

namespace Refix.Core.Structure
{
  public class BinaryReference
  {
    public BinaryReference()
    {
      References = new List<BinaryReference>();
    }

    public string Name { get; set; }

    /// <summary>
    /// The version that the project file or the referring assembly asks for.
    /// </summary>
    public string OriginalVersion { get; set; }

    public string ResolvedVersion { get; set; }

    /// <summary>
    /// The dependencies of OriginalVersion in the repository.
    /// </summary>
    public List<BinaryReference> References { get; set; }

    public void AcceptVisitor(IPositionAwareStructureVisitor visitor)
    {
      visitor.ProcessBinaryReference(this);
      for (int i = 0; i < References.Count; i++)
      {
        visitor.NextPosition = i == References.Count - 1 ? Position.Last : Position.Middle;
        visitor.ProjectParent = false;
        References[i].AcceptVisitor(visitor);
      }
      visitor.AfterProcessBinaryReference();
    }
  }
}
