namespace Refix.Core.Options
{
  /// <summary>
  /// --quiet: Writes only what is written at Quiet level: the failures.
  /// </summary>
  public class Quiet : Option
  {
  }
}
