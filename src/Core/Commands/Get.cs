/*
 * Checks whether the local repository returns a given version of a named component. Validate
 * requires exactly two arguments, the name and the version.
 */
using Refix.Core.Properties;

namespace Refix.Core.Commands
{
  public class Get : Command
  {
    public override string HelpText
    {
      get
      {
        return ResourceDispenser.GetString("GET_HELP");
      }
    }

    public override bool Validate()
    {
      if (!base.Validate())
      {
        return false;
      }

      if (Options.Arguments.Count != 2)
      {
        OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("WRONG_NUMBER_OF_ARGUMENTS"));
        ShowHelp();
        return false;
      }
      
      return true;
    }
    
    public override bool Execute()
    {
      string name = Options.Arguments[0];
      string version = Options.Arguments[1];

      var repository = GetLocalRepository();
      // Only the null check matters here. A found version is reported only at Verbose level.
      if (repository.GetComponentVersion(name, version) == null)
      {
        OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("GET_NOT_FOUND"), version, name);
        return false;
      }
      OutputWriter.Write(OutputVerbosity.Verbose, ResourceDispenser.GetString("GET_FOUND"), version, name);

      return true;
    }
  }
}
