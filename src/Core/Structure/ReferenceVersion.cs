namespace Refix.Core.Structure
{
  /// <summary>
  /// One occurrence of a binary reference in the tree, by the version resolved for it.
  /// </summary>
  public class ReferenceVersion
  {
    public string Version { get; set; }
  }
}
