/*
 * Runs resolve and then inject on the same solution with the same options, returning false as soon
 * as either fails, so inject never runs after a failed resolve.
 */
using Refix.Core.Properties;

namespace Refix.Core.Commands {
    public class Prebuild : SingleSolutionCommand {
        public override string HelpText {
            get { return ResourceDispenser.GetString("PREBUILD_HELP"); }
        }

        public override bool Execute() {
            var resolveCommand = new Resolve() { FileName = this.FileName, Options = this.Options };
            if (!resolveCommand.Execute()) {
                return false;
            }

            var injectCommand = new Inject() { FileName = this.FileName, Options = this.Options };
            if (!injectCommand.Execute()) {
                return false;
            }

            return true;
        }
    }
}
