namespace Refix.Core.Structure
{
  /// <summary>
  /// What AcceptVisitor calls while it walks the tree. Each Process call is paired with its
  /// After call once the node's children are walked; NextPosition is set before each Process
  /// call, and ProjectParent before each binary reference: true for a project's own references,
  /// false deeper down.
  /// </summary>
  public interface IPositionAwareStructureVisitor
  {
    Position NextPosition { get; set; }

    bool ProjectParent { get; set; }

    void ProcessSolution(Solution solution);

    void AfterProcessSolution();

    void ProcessProject(Project project);

    void AfterProcessProject();

    void ProcessBinaryReference(BinaryReference binaryReference);

    void AfterProcessBinaryReference();
  }
}
