/*
 * Base class for command-line commands. It maps command names and short aliases to command types,
 * creates instances by name, and supplies shared option validation, help output and local
 * repository access. Subclasses implement Execute and HelpText, and the Validate overrides shown
 * here call the base version first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Refix.Core.Options;
using Refix.Core.Properties;
using Refix.Core.Repository;

namespace Refix.Core.Commands
{
    public abstract class Command
    {
        /// <summary>
        /// The default comparer makes lookups case-sensitive, so "Help" is not recognized. Each
        /// alias maps to the same type as its full name.
        /// </summary>
        private static readonly IDictionary<string, Type> _knownCommands = new Dictionary<string, Type>
                                                                               {
                                                                                   { "help", typeof(Help) }, 
                                                                                   { "alternative", typeof(Alternative) },
                                                                                   { "alt", typeof(Alternative) },
                                                                                   { "register", typeof(Register) },
                                                                                   { "reg", typeof(Register) },
                                                                                   { "unregister", typeof(Unregister) },
                                                                                   { "unreg", typeof(Unregister) },
                                                                                   { "clean", typeof(Clean) },
                                                                                   { "inject", typeof(Inject) },
                                                                                   { "inj", typeof(Inject) },
                                                                                   { "resolve", typeof(Resolve) },
                                                                                   { "res", typeof(Resolve) },
                                                                                   { "prebuild", typeof(Prebuild) },
                                                                                   { "pre", typeof(Prebuild) },
                                                                                   { "fix", typeof(Fix) },
                                                                                   { "get", typeof(Get) },
                                                                                   { "visualize", typeof(Visualize) },
                                                                                   { "vis", typeof(Visualize) },
                                                                                   { "view", typeof(View) },
                                                                                   { "find", typeof(Find) },
                                                                                   { "version", typeof(Version) },
                                                                                   { "ver", typeof(Version) }
                                                                               };

        public abstract string HelpText { get; }

        /// <summary>
        /// Parsed arguments and options. Validate, Execute and GetLocalRepository all read it, so
        /// it must be assigned before any of them runs.
        /// </summary>
        public CommandWithOptions Options { get; set; }

        /// <summary>
        /// Uses the path from the first Repository option if one was given, and otherwise the
        /// location chosen by LocalRepository's default constructor.
        /// </summary>
        public LocalRepository GetLocalRepository()
        {
            var repositoryOption = Options.Options.FirstOrDefault(o => o is Refix.Core.Options.Repository) as Refix.Core.Options.Repository;
            
            if (repositoryOption != null)
            {
                return new LocalRepository(repositoryOption.Path);
            }

            return new LocalRepository();
        }

        /// <summary>
        /// Consumes only the first token and leaves the rest of the queue for the caller. An empty
        /// queue is reported and gives false with a null command.
        /// </summary>
        public static bool TryParse(Queue<string> queue, out Command command)
        {
            command = null;

            if (queue.Count == 0)
            {
                OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("PROGRAM_MISSING_COMMAND"));
                return false;
            }

            string commandName = queue.Dequeue();
            
            return TryParse(commandName, out command);
        }
        
        /// <summary>
        /// On success, command is a fresh instance with no Options assigned. An unknown name is
        /// reported and gives false with a null command.
        /// </summary>
        public static bool TryParse(string commandName, out Command command)
        {
            command = null;

            if (!_knownCommands.ContainsKey(commandName))
            {
                OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("PROGRAM_UNKNOWN_COMMAND"), commandName);
                return false;
            }

            // Every mapped type needs a public parameterless constructor for Activator to build
            // it.
            command = (Command)Activator.CreateInstance(_knownCommands[commandName]);
                
            return true;
        }

        /// <summary>
        /// Returns false on failure, which Program turns into exit code 2.
        /// </summary>
        public abstract bool Execute();

        /// <summary>
        /// Rejects Verbose combined with Quiet and prints help. Any other mix of options passes at
        /// this level.
        /// </summary>
        public virtual bool Validate()
        {
            if (Options.Options.Any(o => o is Verbose))
            {
                if (Options.Options.Any(o => o is Quiet))
                {
                    OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("OPTION_INVALID_COMBINATION"));
                    ShowHelp();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Called by Validate overrides after they report an error.
        /// </summary>
        public void ShowHelp()
        {
            OutputWriter.Write(OutputVerbosity.Quiet, HelpText);
        }
    }
}
