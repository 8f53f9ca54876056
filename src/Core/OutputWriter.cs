using System;

namespace Refix.Core
{
  public static class OutputWriter
  {
    static OutputWriter()
    {
      Verbosity = OutputVerbosity.Normal;
    }

    public static OutputVerbosity Verbosity { get; set; }

    /// <summary>
    /// Writes a line when <paramref name="verbosity"/> is at or under Verbosity. A format with no
    /// arguments is written as it is, so texts holding braces need no escaping.
    /// </summary>
    public static void Write(OutputVerbosity verbosity, string format, params object[] args)
    {
      if (verbosity > Verbosity)
      {
        return;
      }

      Console.WriteLine(args.Length == 0 ? format : string.Format(format, args));
    }

    public static void Write(string format, params object[] args)
    {
      Write(OutputVerbosity.Normal, format, args);
    }
  }
}
