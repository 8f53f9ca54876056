/*
 * Removes one version of a component from the local repository, given the component's name and the
 * version as the two plain arguments. Validate checks the argument count before Execute reads both
 * arguments by index. Execute reports the problem and changes nothing when the name or the version
 * is unknown.
 */
using System.Linq;
using Refix.Core.Properties;

namespace Refix.Core.Commands
{
  public class Unregister : Command
  {
    public override string HelpText
    {
      get
      {
        return ResourceDispenser.GetString("UNREGISTER_HELP");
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
      var component = repository.GetComponent(name);
      if (component == null)
      {
        OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("UNREGISTER_UNKNOWN_ASSEMBLY"), name);
        return false;
      }
      // The version must equal a stored Number exactly as written, so 1.0 does not match 1.0.0.0.
      if (!component.Versions.Any(v => v.Number == version))
      {
        OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("UNREGISTER_UNKNOWN_VERSION"), version, name);
        return false;
      }

      repository.RemoveAssembly(component, version);
      OutputWriter.Write(ResourceDispenser.GetString("UNREGISTER_VERSION_REMOVED"), version, name);
      return true;
    }
  }
}
