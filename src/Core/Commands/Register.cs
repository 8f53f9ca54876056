/*
 * Adds assemblies to the local repository. Arguments are expanded as file patterns relative to the
 * current directory, and every match is loaded. For each distinct assembly not yet registered at
 * its version, a component version is recorded with its non-system references as dependencies, the
 * assembly is stored, and the library names from DllImport attributes on its methods are stored as
 * external references. Files matched by Extra options are copied into each assembly's version
 * folder. An unmatched pattern, an unloadable file or an exception while registering ends the
 * command with false; assemblies handled before the failure keep their repository entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Refix.Core.Options;
using Refix.Core.Properties;
using Refix.Core.Repository;

namespace Refix.Core.Commands {
    /// <summary>
    /// Registers external components and versions.
    /// </summary>
    public class Register : Command {
        public override string HelpText {
            get { return ResourceDispenser.GetString("REGISTER_HELP"); }
        }

        public override bool Validate() {
            if (!base.Validate()) {
                return false;
            }

            // At least one file pattern is required on top of the base checks.
            if (Options.Arguments.Count == 0) {
                OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("REGISTER_NO_ARGUMENTS"));
                return false;
            }
            return true;
        }

        public override bool Execute() {
            // Null means some pattern matched nothing; the message has already been written.
            var assemblyFiles = GetMatchingAssemblyFiles();
            if (assemblyFiles == null) {
                return false;
            }

            var assemblies = LoadAssemblies(assemblyFiles);
            if (assemblies == null) {
                return false;
            }

            var repository = GetLocalRepository();
            // Extra files are gathered once and reused for every assembly.
            var extraFiles = GetMatchingExtraFiles();
            foreach (Assembly assembly in assemblies) {
                try {
                    // Walks every method of every type in every module and keeps the distinct
                    // library names. GetTypes throws when types fail to load, which lands in the
                    // catch below.
                    var externals =
                        assembly
                            .GetModules()
                            .SelectMany(module => module.GetTypes())
                            .SelectMany(type => type.GetMethods())
                            .SelectMany(methodInfo => methodInfo.GetCustomAttributes(typeof (DllImportAttribute), true))
                            .Select(customAttribute => ((DllImportAttribute) customAttribute).Value)
                            .Distinct();

                    // Extra files are still copied when this version was already registered,
                    // because CreateComponentAndVersion then returns early without throwing.
                    CreateComponentAndVersion(assembly, externals);
                    foreach (var fileInfo in extraFiles) {
                        // Extra files go into this assembly's version folder; a file that is
                        // already there is kept.
                        var extraFile = Path.Combine(repository.GetAssemblyVersionFolder(assembly), fileInfo.Name);
                        if (!File.Exists(extraFile)) {
                            fileInfo.CopyTo(extraFile);
                        }
                    }
                } catch (Exception exception) {
                    // The first failure stops the loop, and no earlier work is undone.
                    OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("REGISTER_FAILED"), assembly.GetName().Name, assembly.GetName().Version, exception.Message);
                    return false;
                }
            }

            return true;
        }

        private void CreateComponentAndVersion(Assembly assembly, IEnumerable<string> externals) {
            // add component
            var repository = GetLocalRepository();
            var assemblyName = assembly.GetName();
            string name = assemblyName.Name;

            // An existing component is reused so the new version is appended to its list; a new
            // component is created only when the name is unknown.
            var component = repository.GetComponent(name) ?? new Component {Name = name};
            string version = assemblyName.Version.ToString();
            // A version that is already registered is skipped entirely: nothing is stored, no
            // message is written and external references are not rewritten.
            if (repository.GetComponentVersion(name, version) != null) {
                // this version is already registered in the local repository, no need to add it
                return;
            }

            var componentVersion = AddNewVersion(component, assemblyName);
            AddDependencies(componentVersion, assembly);

            // The component is stored only after the version and its dependencies are attached to
            // it.
            repository.PutComponent(component);
            repository.PutAssembly(assembly);
            OutputWriter.Write(ResourceDispenser.GetString("REGISTER_COMPONENT_ADDED"), name, version);

            repository.PutExternalReferences(assembly, externals);
        }

        private static void AddDependencies(ComponentVersion version, Assembly assembly) {
            foreach(var reference in assembly.GetReferencedAssemblies().Where(a => !a.Name.IsSystemAssemblyName())) {
                var dependency = new Dependency() { Name = reference.Name, Version = reference.Version.ToString() };
                version.Dependencies.Add(dependency);
            }
        }

        private static ComponentVersion AddNewVersion(Component component, AssemblyName assemblyName) {
            ComponentVersion version = new ComponentVersion();
            version.Number = assemblyName.Version.ToString();
            // The culture name is empty for culture-neutral assemblies.
            version.Culture = assemblyName.CultureInfo.Name;
            version.PublicKey = assemblyName.GetPublicKeyToken().ToPublicKeyTokenString();

            component.Versions.Add(version);
            return version;
        }

        /// <summary>
        /// The first file that fails to load aborts with null after being named. A later file whose
        /// full assembly name equals one already loaded is dropped, for example the same build in
        /// two folders.
        /// </summary>
        private static IEnumerable<Assembly> LoadAssemblies(IEnumerable<FileInfo> assemblyFiles) {
            var assemblies = new List<Assembly>();
            foreach (var fileInfo in assemblyFiles) {
                try {
                    var assembly = Assembly.LoadFrom(fileInfo.FullName);
                    if (!assemblies.Any(a => a.FullName == assembly.FullName)) {
                        assemblies.Add(assembly);
                    }
                } catch (Exception) {
                    OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("REGISTER_FILE_NOT_AN_ASSEMBLY"), fileInfo.Name);
                    return null;
                }
            }
            return assemblies;
        }

        /// <summary>
        /// Each pattern is split into a folder and a file-name wildcard. A missing folder yields no
        /// files rather than an error, and files matched by several options are kept once per
        /// match.
        /// </summary>
        private IEnumerable<FileInfo> GetMatchingExtraFiles() {
            string currentPath = Directory.GetCurrentDirectory();
            var fileInfos = new List<FileInfo>();
            foreach (var option in Options.Options.Where(o => o is Extra)) {
                string filePath = ((Extra) option).FilePattern;
                if(!Path.IsPathRooted(filePath)) {
                    filePath = Path.Combine(currentPath, filePath);
                }
                var directory = new DirectoryInfo(Path.GetDirectoryName(filePath));
                var matches = directory.Exists ? directory.GetFiles(Path.GetFileName(filePath)) : new FileInfo[0];
                fileInfos.AddRange(matches);
            }
            return fileInfos;
        }

        /// <summary>
        /// Uses the same expansion as extra files, so "bin\*.dll" searches the current directory's
        /// bin folder for "*.dll". Here, though, a pattern with no match, including one whose
        /// folder is missing, aborts with null.
        /// </summary>
        private IEnumerable<FileInfo> GetMatchingAssemblyFiles() {
            string currentPath = Directory.GetCurrentDirectory();
            var fileInfos = new List<FileInfo>();
            foreach (string argument in Options.Arguments) {
                var path = argument;
                if (!Path.IsPathRooted(path)) {
                    path = Path.Combine(currentPath, path);
                }
                var directory = new DirectoryInfo(Path.GetDirectoryName(path));
                var matches = directory.Exists ? directory.GetFiles(Path.GetFileName(path)) : new FileInfo[0];
                if (matches.Length == 0) {
                    OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("REGISTER_NO_MATCHES"), argument);
                    return null;
                }
                fileInfos.AddRange(matches);
            }
            return fileInfos;
        }
    }
}
