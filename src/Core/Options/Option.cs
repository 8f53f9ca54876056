namespace Refix.Core.Options
{
  /// <summary>
  /// An option given on the command line; the commands test for its type.
  /// </summary>
  public abstract class Option
  {
  }
}
