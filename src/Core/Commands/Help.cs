/*
 * Shows help: if the first argument parses as a command, that command prints its own help.
 * Otherwise general text is written, a longer variant under verbose output, with the core
 * assembly's version as its format argument.
 */
using System.Reflection;
using Refix.Core.Options;
using Refix.Core.Properties;

namespace Refix.Core.Commands {
    public class Help : Command {
        public override string HelpText {
            get { return ResourceDispenser.GetString("HELP_HELP"); }
        }

        public override bool Validate() {
            return true;
        }

        public override bool Execute() {
            Command command;
            // TryParse runs only when an argument exists, and a first argument that does not parse
            // falls through to the general text instead of failing.
            if ((Options.Arguments.Count > 0) && TryParse(Options.Arguments[0], out command)) {
                command.ShowHelp();
                return true;
            }
            string helpText = (OutputWriter.Verbosity == OutputVerbosity.Verbose)
                                  ? ResourceDispenser.GetString("HELP_VERBOSE")
                                  : ResourceDispenser.GetString("HELP");
            var version = typeof(Command).Assembly.GetName().Version;
            OutputWriter.Write(OutputVerbosity.Quiet, helpText, version);
            return true;
        }
    }
}
