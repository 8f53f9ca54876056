namespace Refix.Core
{
  /// <summary>
  /// Ordered from the least to the most output: a message is written when its level is at or
  /// under OutputWriter.Verbosity.
  /// </summary>
  public enum OutputVerbosity
  {
    Quiet,
    Normal,
    Verbose
  }
}
