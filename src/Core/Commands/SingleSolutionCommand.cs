/*
 * Base class for commands that act on one solution file. Validate sets FileName to a full path
 * taken either from a single argument matched in the current directory or from the only solution
 * file there, so Execute can use it.
 */
using System.IO;
using Refix.Core.IO;
using Refix.Core.Properties;

namespace Refix.Core.Commands
{
  public abstract class SingleSolutionCommand : Command
  {
    public string FileName { get; set; }

    public override bool Validate()
    {
      if (!base.Validate())
      {
        return false;
      }

      if (Options.Arguments.Count > 1)
      {
        OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("SINGLE_SOLUTION_INVALID_NUMBER_OF_OPTIONS"));
        return false;
      }
      
      if (Options.Arguments.Count == 1)
      {
        // The argument is used as a search pattern relative to the current directory, so wildcards
        // work. When several files match, the first one returned is taken.
        FileInfo[] files = new DirectoryInfo(Directory.GetCurrentDirectory()).GetFiles(Options.Arguments[0]);
        if (files.Length == 0)
        {
          OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("SINGLE_SOLUTION_FILE_DOESNT_EXIST"));
          return false;
        }
        FileName = files[0].FullName;
      }
      else
      {
        FileInfo[] files = new DirectoryInfo(Directory.GetCurrentDirectory()).GetFiles("*" + FileExtensions.Solution);
        if (files.Length == 0)
        {
          OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("SINGLE_SOLUTION_NO_SOLUTION_FILES"));
          return false;
        }
        if (files.Length > 1)
        {
          OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("SINGLE_SOLUTION_MULTIPLE_SOLUTION_FILES"));
          return false;
        }
        FileName = files[0].FullName;
      }

      return true;
    }
  }
}
