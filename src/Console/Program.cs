/*
 * Checks that a local repository path is configured, then builds a command from the arguments,
 * validates and executes it, and returns 0, 1, 2 or 3 for success or for the stage that failed.
 */
using System.Configuration;
using Refix.Console.Properties;
using Refix.Core;
using Refix.Core.Commands;

namespace Refix.Console
{
  internal class Program
  {
    private static int Main(string[] args)
    {
      const int SUCCESS = 0;
      const int VALIDATION_FAILURE = 1;
      const int EXECUTION_FAILURE = 2;
      const int CONFIGURATION_FAILURE = 3;

      // An environment variable that is set but empty does not fall back to the app setting.
      if (string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable(EnvironmentVariables.RefixLocalRepository) ?? ConfigurationManager.AppSettings["Refix.Repository.Local"]))
      {
        OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("PROGRAM_MISSING_CONFIGURATION"));
        return CONFIGURATION_FAILURE;
      }

      var options = new CommandWithOptions(args);
      if (!options.Command.Validate())
      {
        return VALIDATION_FAILURE;
      }

      if (!options.Command.Execute())
      {
        return EXECUTION_FAILURE;
      }

      return SUCCESS;
    }
  }
}
