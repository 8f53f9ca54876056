using System.Collections.Generic;
using Refix.Core.Commands;
using Refix.Core.Options;
using Refix.Core.Properties;

namespace Refix.Core
{
  /// <summary>
  /// Splits the command line into the command, the options (every argument starting with "--")
  /// and the plain arguments left after the command's name. "--help" in the command's place is
  /// the help command. A missing or unknown command, or an unknown option, leaves a command whose
  /// validation fails.
  /// </summary>
  public class CommandWithOptions
  {
    public CommandWithOptions(string[] args)
    {
      Options = new List<Option>();
      var plainArguments = new Queue<string>();
      bool optionsValid = true;

      for (int i = 0; i < args.Length; i++)
      {
        if (args[i] == "--help" && plainArguments.Count == 0)
        {
          plainArguments.Enqueue("help");
        }
        else if (!args[i].StartsWith("--"))
        {
          plainArguments.Enqueue(args[i]);
        }
        else
        {
          Option option = ParseOption(args, ref i);
          if (option == null)
          {
            OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("PROGRAM_UNKNOWN_OPTION"), args[i]);
            optionsValid = false;
          }
          else
          {
            Options.Add(option);
          }
        }
      }

      OutputWriter.Verbosity = Options.Exists(o => o is Verbose) ? OutputVerbosity.Verbose
                                 : Options.Exists(o => o is Quiet) ? OutputVerbosity.Quiet
                                 : OutputVerbosity.Normal;

      Command command;
      if (!Command.TryParse(plainArguments, out command) || !optionsValid)
      {
        command = new InvalidCommand();
      }
      command.Options = this;
      Command = command;
      Arguments = new List<string>(plainArguments);
    }

    public Command Command { get; private set; }

    public List<Option> Options { get; private set; }

    public List<string> Arguments { get; private set; }

    /// <summary>
    /// Returns null for an unknown option, or for one whose value is missing. An option with a
    /// value takes the next argument and moves <paramref name="index"/> past it.
    /// </summary>
    private static Option ParseOption(string[] args, ref int index)
    {
      switch (args[index])
      {
        case "--verbose":
          return new Verbose();
        case "--quiet":
          return new Quiet();
        case "--all":
          return new All();
        case "--delete":
          return new Delete();
        case "--plain":
          return new Plain();
      }

      if (index + 1 >= args.Length)
      {
        return null;
      }

      switch (args[index])
      {
        case "--repository":
          return new Refix.Core.Options.Repository { Path = args[++index] };
        case "--extra":
          return new Extra { FilePattern = args[++index] };
      }

      return null;
    }

    /// <summary>
    /// Stands in for a command line that named no valid command or option; the message was
    /// written while parsing.
    /// </summary>
    private class InvalidCommand : Command
    {
      public override string HelpText
      {
        get { return string.Empty; }
      }

      public override bool Validate()
      {
        return false;
      }

      public override bool Execute()
      {
        return false;
      }
    }
  }
}
