using System.Reflection;
using Refix.Core.Properties;

namespace Refix.Core.Commands
{
  public class Version : Command
  {
    public override string HelpText
    {
      get
      {
        return ResourceDispenser.GetString("VERSION_HELP");
      }
    }

    /// <summary>
    /// Prints the name and version of the program that runs, or of this library where no program
    /// entry is known.
    /// </summary>
    public override bool Execute()
    {
      AssemblyName program = (Assembly.GetEntryAssembly() ?? typeof(Command).Assembly).GetName();
      OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("VERSION"), program.Name, program.Version);
      return true;
    }
  }
}
