namespace Refix.Core.Options
{
  /// <summary>
  /// --verbose: Writes what is written at Verbose level too.
  /// </summary>
  public class Verbose : Option
  {
  }
}
