/*
 * Lists each version of one named component in the local repository and, under each version, the
 * versions it maps to. Validate makes sure the single name argument is present before Execute
 * reads it by index.
 */
using Refix.Core.Properties;

namespace Refix.Core.Commands
{
  public class View : Command
  {
    public override string HelpText
    {
      get
      {
        return ResourceDispenser.GetString("VIEW_HELP");
      }
    }

    public override bool Validate()
    {
      if (!base.Validate())
      {
        return false;
      }

      // Requires exactly a component name.
      if (Options.Arguments.Count != 1)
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
      var component = GetLocalRepository().GetComponent(name);
      if (component == null)
      {
        OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("VIEW_NOT_FOUND"), name);
        return false;
      }

      // Versions print in the order the component holds them. A version with no alternatives
      // prints only its own line.
      foreach (var version in component.Versions)
      {
        OutputWriter.Write(ResourceDispenser.GetString("VIEW_VERSION"), name, version.Number);
        foreach (var alternative in version.AlternativeVersions)
        {
          OutputWriter.Write(ResourceDispenser.GetString("VIEW_MAPS_TO_VERSION"), version.Number, alternative.Number);
        }
      }

      return true;
    }
  }
}
