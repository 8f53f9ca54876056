namespace Refix.Core.Structure
{
  /// <summary>
  /// Where a node stands among its siblings: the last one draws the closing corner.
  /// </summary>
  public enum Position
  {
    Middle,
    Last
  }
}
