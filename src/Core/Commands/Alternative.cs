/*
 * Adds or removes an alternative version recorded against one version of a component in the local
 * repository. Validate requires exactly three arguments: component, version and alternative.
 * Execute finds the component and version, branches on the Delete option, edits that version's
 * alternative list and writes the component back. An unknown component or version, or deleting an
 * alternative that is not set, returns false without saving.
 */
using System.Linq;
using Refix.Core.Options;
using Refix.Core.Properties;
using Refix.Core.Repository;

namespace Refix.Core.Commands
{
    public class Alternative : Command
    {
        public override string HelpText
        {
            get
            {
                return ResourceDispenser.GetString("ALTERNATIVE_HELP");
            }
        }

        public override bool Validate()
        {
            if (!base.Validate())
            {
                return false;
            }

            // Base validation runs first, so option conflicts are reported before the argument
            // count.
            if (Options.Arguments.Count != 3)
            {
                OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("WRONG_NUMBER_OF_ARGUMENTS"));
                ShowHelp();
                return false;
            }

            return true;
        }

        public override bool Execute()
        {
            var repository = GetLocalRepository();
            string componentName = Options.Arguments[0];
            string version = Options.Arguments[1];
            string alternativeVersion = Options.Arguments[2];

            var component = repository.GetComponent(componentName);

            if (component == null)
            {
                OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("ALTERNATIVE_UNKNOWN_ASSEMBLY"), componentName);
                return false;
            }

            // SingleOrDefault throws if the component lists the same version number twice, and
            // matching is exact string equality, so "1.0" and "1.0.0" are different versions.
            var componentVersion = component.Versions.SingleOrDefault(v => v.Number == version);

            if (componentVersion == null)
            {
                OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("ALTERNATIVE_UNKNOWN_VERSION"), version, componentName);
                return false;
            }

            if (Options.Options.Any(o => o is Delete))
            {
                if (!componentVersion.AlternativeVersions.Any(a => a.Number == alternativeVersion))
                {
                    OutputWriter.Write(ResourceDispenser.GetString("ALTERNATIVE_NOT_SET"), alternativeVersion, version, componentName);
                    return false;
                }

                // RemoveAll also clears duplicate entries with the same number, not just the first
                // one.
                componentVersion.AlternativeVersions.RemoveAll(v => v.Number == alternativeVersion);
                OutputWriter.Write(ResourceDispenser.GetString("ALTERNATIVE_DELETED"), alternativeVersion, version, componentName);
            }
            else
            {
                if (componentVersion.AlternativeVersions.Any(a => a.Number == alternativeVersion))
                {
                    OutputWriter.Write(ResourceDispenser.GetString("ALTERNATIVE_ALREADY_SET"), alternativeVersion, version, componentName);
                    // An alternative that is already present counts as success, but the method
                    // returns before PutComponent, so the repository is not rewritten.
                    return true;
                }

                componentVersion.AlternativeVersions.Add(new AlternativeVersion { Number = alternativeVersion });
                OutputWriter.Write(ResourceDispenser.GetString("ALTERNATIVE_SET"), alternativeVersion, version, componentName);
            }

            // Reached only after an actual add or delete, and persists the modified component.
            repository.PutComponent(component);
            return true;
        }
    }
}
