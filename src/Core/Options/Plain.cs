namespace Refix.Core.Options
{
  /// <summary>
  /// --plain: Find and visualize draw with ASCII and no colours.
  /// </summary>
  public class Plain : Option
  {
  }
}
