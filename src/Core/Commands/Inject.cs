/*
 * Rewrites every project of a solution from its dependency file. All projects are checked first,
 * so none is touched if any project lacks a dependency file or already has a backup. Each project
 * then gets resolved versions on its matching references, and those versions' files are copied
 * from the local repository into a .refix folder beside the solution. The project is saved with a
 * backup, and binding redirects are added to its config file when any exist. Counts of projects,
 * config files and copied files are reported at the end.
 */
using System.IO;
using System.Linq;
using Refix.Core.IO;
using Refix.Core.Properties;
using Refix.Core.Repository;

namespace Refix.Core.Commands {
    public class Inject : SingleSolutionCommand {
        public override string HelpText {
            get { return ResourceDispenser.GetString("INJECT_HELP"); }
        }

        public override bool Execute() {
            var solution = new SolutionFile(FileName);
            // stop if any of the project files do
            // not contain a .refix dependency file
            // or a backup file has already been created
            if (solution.CachedProjectFiles.Values.Any(
                projectFile => !CheckDependencyFileExists(projectFile) || !CheckBackupFileDoesNotExist(projectFile))) {
                return false;
            }

            // The copy target sits next to the solution, not next to each project, so all projects
            // share one folder.
            string refixFolderPath = Path.Combine(Path.GetDirectoryName(solution.FileName), ".refix");
            int filesCopied = 0;
            int configsWritten = 0;
            foreach (var projectFile in solution.CachedProjectFiles.Values) {
                var dependencyFile = projectFile.GetDependencyFile();
                filesCopied += RewriteProjectFile(projectFile, dependencyFile, refixFolderPath);
                configsWritten += WriteAssemblyBindingRedirects(projectFile, dependencyFile);
            }

            // The project count reported here is every project with at least one non-system
            // reference, recomputed rather than tallied in the loop.
            OutputWriter.Write(ResourceDispenser.GetString("INJECT_PROJECT_FILES_WRITTEN"),
                solution.CachedProjectFiles.Count(p => p.Value.References.Any(r => !r.AssemblyName.IsSystemAssemblyName())));
            OutputWriter.Write(ResourceDispenser.GetString("INJECT_CONFIG_FILES_WRITTEN"), configsWritten);
            OutputWriter.Write(ResourceDispenser.GetString("INJECT_FILES_COPIED"), filesCopied);
            return true;
        }

        private static bool CheckBackupFileDoesNotExist(ProjectFile projectFile) {
            if (File.Exists(projectFile.FileName + FileExtensions.BackupFile)) {
                OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("INJECT_EXISTING_BACKUP_FILE"),
                    Path.GetFileName(projectFile.FileName) + FileExtensions.BackupFile);
                return false;
            }
            return true;
        }

        private static bool CheckDependencyFileExists(ProjectFile projectFile) {
            if (!File.Exists(projectFile.FileName + FileExtensions.DependencyFile)) {
                OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("INJECT_NO_DEPENDENCY_FILE"),
                    Path.GetFileName(projectFile.FileName));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies resolved versions from the dependency file onto same-named references in the
        /// project. System assemblies and dependency entries with no counterpart in the project are
        /// skipped. Returns the sum of file counts the repository reports.
        /// </summary>
        private int RewriteProjectFile(ProjectFile projectFile, ProjectFile dependencyFile, string refixFolderPath) {
            LocalRepository repository = GetLocalRepository();
            int filesWritten = 0;
            foreach (var reference in dependencyFile.References) {
                if (!reference.AssemblyName.IsSystemAssemblyName()) {
                    // Matching is by exact assembly-name equality; if the project lists a name
                    // twice, only the first entry is updated.
                    Reference localReference = projectFile.References.FirstOrDefault(r => r.AssemblyName == reference.AssemblyName);
                    if (localReference == null) {
                        continue;
                    }
                    localReference.ResolvedVersion = reference.ResolvedVersion;

                    // write the files of the resolved version
                    // into the solution's .refix folder
                    filesWritten += repository.SaveFiles(dependencyFile.AssemblyBindingRedirects,
                        localReference.AssemblyName, localReference.ResolvedVersion, refixFolderPath);
                }
            }

            // The project is saved with a backup even if no reference changed. The flag is whether
            // any binding redirects exist, computed the same way WriteAssemblyBindingRedirects
            // computes it.
            projectFile.InjectBackupAndSave(dependencyFile.GetAllAssemblyBindingRedirects(projectFile).Count > 0);
            return filesWritten;
        }

        /// <summary>
        /// Returns 1 when a config file was written and 0 otherwise, so the caller's sum counts
        /// config files.
        /// </summary>
        private static int WriteAssemblyBindingRedirects(ProjectFile projectFile, ProjectFile dependencyFile) {
            var redirects = dependencyFile.GetAllAssemblyBindingRedirects(projectFile);
            // if we found an assembly we need to create a binding redirect for, then do it!
            if (redirects.Count > 0) {
                string webFilePath = Path.Combine(Path.GetDirectoryName(projectFile.FileName), "Web.config");
                string appFilePath = Path.Combine(Path.GetDirectoryName(projectFile.FileName), "App.config");
                // Web.config wins when both exist; otherwise App.config is chosen whether or not
                // it exists yet.
                string configFilePath = File.Exists(webFilePath) ? webFilePath : appFilePath;

                ConfigurationFile configFile;
                // An empty file is created at the backup path before a new config is made, so a
                // backup exists even for a config that did not exist before.
                if (!File.Exists(configFilePath)) {
                    using (File.CreateText(configFilePath + FileExtensions.BackupFile)) {
                    }

                    configFile = ConfigurationFile.CreateNew(configFilePath);
                } else {
                    configFile = new ConfigurationFile(configFilePath);
                }

                foreach (var redirect in redirects) {
                    configFile.SafeAddBindingRedirect(redirect);
                }

                configFile.Save();
                return 1;
            }
            return 0;
        }
    }
}
