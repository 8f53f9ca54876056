/*
 * Keeps a file-based store of assemblies under a base directory. Each component folder is the
 * assembly name with dots turned into nested folders, and it holds a versions.xml with one
 * subfolder per version number. Lookups can fetch missing components or versions from a remote
 * root as a zip. The zip is extracted into the component folder, and its _versions.xml is merged
 * into the local versions.xml. SaveFiles copies a version's files and then, recursively, the files
 * of its non-system dependencies. PutAssembly, PutExternalReferences and PutComponent write into
 * the store.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using Refix.Core.Properties;

namespace Refix.Core.Repository
{
	public class LocalRepository
	{
		private readonly string _baseDirectory;
		private string _remoteRepositoryRoot;

		/// <summary>
		/// A relative base directory is fixed against the current directory at construction, so
		/// later changes of the working directory do not move the store. The remote root may come
		/// back null, and then every download step is skipped.
		/// </summary>
		public LocalRepository(string baseDirectory)
		{
			_baseDirectory = baseDirectory;
			if(!Path.IsPathRooted(_baseDirectory))
				_baseDirectory = Path.Combine(Directory.GetCurrentDirectory(), _baseDirectory);
			_remoteRepositoryRoot = ReadSetting(EnvironmentVariables.RefixRemoteRepository, "Refix.Repository.Remote");
		}
		
		public LocalRepository()
			: this(ReadSetting(EnvironmentVariables.RefixLocalRepository, "Refix.Repository.Local")) { }

		/// <summary>
		/// The environment variable takes precedence. If reading it throws SecurityException, the
		/// value stays null and the app setting is used instead.
		/// </summary>
		private static string ReadSetting(string environmentVariable, string appSettingKey)
		{
			string value = null;
			try
			{
				value = Environment.GetEnvironmentVariable(environmentVariable);
			}
			catch(SecurityException)
			{ /* not allowed to read the environment variable, no problemo ;) */ }
			return value != null ? value : ConfigurationManager.AppSettings[appSettingKey];
		}

		public string RemoteRepositoryRoot
		{
			get { return _remoteRepositoryRoot; }
			set { _remoteRepositoryRoot = value; }
		}

		public bool Contains(string assemblyName)
		{
			return Contains(assemblyName, true);
		}

		/// <summary>
		/// A component counts as present only when its versions.xml exists. The file is checked
		/// again after any download, so a failed or non-zip download yields false.
		/// </summary>
		public bool Contains(string assemblyName, bool download)
		{
			if(download && !File.Exists(GetVersionFilePath(assemblyName))
				&& !String.IsNullOrEmpty(RemoteRepositoryRoot))
			{
				var url = RemoteRepositoryRoot + "/Get.aspx/" + assemblyName;
				var message = String.Format(ResourceDispenser.GetString("LOCALREPOSITORY_DOWNLOADED_ASSEMBLY"),
					assemblyName, _remoteRepositoryRoot);
				DownloadFromRemoteRepository(assemblyName, url, message);
			}
			return File.Exists(GetVersionFilePath(assemblyName));
		}

		private string GetVersionFilePath(string assemblyName)
		{
			return Path.Combine(GetComponentPath(assemblyName), "versions.xml");
		}

		/// <summary>
		/// For example, base C:\repo and "Foo.Bar" give C:\repo\Foo\Bar. The separator is a
		/// hard-coded backslash.
		/// </summary>
		public string GetComponentPath(string assemblyName)
		{
			return Path.Combine(_baseDirectory, assemblyName.Replace(".", "\\"));
		}

		public string GetAssemblyVersionFolder(Assembly assembly)
		{
			return GetAssemblyVersionFolder(
				assembly.GetName().Name, assembly.GetName().Version.ToString());
		}

		private string GetAssemblyFilePath(string assemblyName, string extension, string version)
		{
			return Path.Combine(GetAssemblyVersionFolder(assemblyName, version),
				assemblyName + extension);
		}

		private string GetAssemblyVersionFolder(string assemblyName, string version)
		{
			return Path.Combine(Path.Combine(_baseDirectory,
				assemblyName.Replace(".", "\\")), version);
		}

		public Component GetComponent(string assemblyName)
		{
			return GetComponent(assemblyName, true);
		}

		/// <summary>
		/// Returns null when the component is absent. Otherwise versions.xml is read and
		/// deserialized again on every call, with nothing cached.
		/// </summary>
		public Component GetComponent(string assemblyName, bool download)
		{
			if(!Contains(assemblyName, download))
				return null;
			var file = GetVersionFilePath(assemblyName);
			using(var reader = File.OpenRead(file))
				return new XmlSerializer(typeof(Component)).Deserialize(reader) as Component;
		}

		public ComponentVersion GetComponentVersion(string assemblyName, string version)
		{
			return GetComponentVersion(assemblyName, version, true);
		}
		
		/// <summary>
		/// Contains runs first, which may download the whole component. A version missing from that
		/// component then triggers a second request for that one version. SingleOrDefault throws if
		/// versions.xml lists the same number twice.
		/// </summary>
		public ComponentVersion GetComponentVersion(string assemblyName, string version, bool download)
		{
			if(!Contains(assemblyName, download))
				return null;

			var component = GetComponent(assemblyName, download);
			if(download && !component.Versions.Any(v => v.Number == version)
				&& !String.IsNullOrEmpty(RemoteRepositoryRoot))
			{
				var url = String.Format("{0}/Get.aspx/{1}/{2}", RemoteRepositoryRoot, assemblyName, version);
				var message = String.Format(ResourceDispenser.GetString("LOCALREPOSITORY_DOWNLOADED_VERSION"), version, assemblyName, _remoteRepositoryRoot);
				DownloadFromRemoteRepository(assemblyName, url, message);
				// Reloads the metadata, because the download may have merged new versions into
				// versions.xml.
				component = GetComponent(assemblyName);
			}

			return component.Versions.SingleOrDefault(v => v.Number == version);
		}

		/// <summary>
		/// Only responses typed application/zip are stored; any other content type is ignored
		/// without a message. A WebException is written out at Quiet verbosity and swallowed, so
		/// callers learn of a failure only through their own file checks.
		/// </summary>
		private void DownloadFromRemoteRepository(string assemblyName, string requestUrl, string successMessage)
		{
			var request = (HttpWebRequest)WebRequest.Create(requestUrl);
			try
			{
				using(var response = request.GetResponse())
				{
					if(response.ContentType == "application/zip")
					{
						var destination = GetComponentPath(assemblyName);
						var file = Path.Combine(destination, "remote.zip");
						Directory.CreateDirectory(destination);
						using(Stream webStream = response.GetResponseStream())
						using(Stream fileStream = File.Open(file, FileMode.Create))
						{
							int nextByte;
							// Copies one byte at a time until ReadByte returns -1 at the end of
							// the stream.
							while((nextByte = webStream.ReadByte()) >= 0)
								fileStream.WriteByte((byte)nextByte);
						}
						new FastZip().ExtractZip(file, destination, String.Empty);
						// The temporary zip is deleted before merging, so only the extracted files
						// remain in the component folder.
						File.Delete(file);
						MergeVersionFiles(destination);
						OutputWriter.Write(OutputVerbosity.Verbose, successMessage);
					}
					response.Close();
				}
			}
			catch(WebException)
			{
				OutputWriter.Write(OutputVerbosity.Quiet,
					"Web server not reachable: {0}", requestUrl);
			}
		}

		/// <summary>
		/// The downloaded archive carries its metadata as _versions.xml. If that file is missing,
		/// nothing happens. If there is no local versions.xml, the new file is simply renamed.
		/// Otherwise versions unknown locally are added whole. For versions already present, only
		/// alternative versions with new numbers are added, and the local dependencies and
		/// attributes are kept.
		/// </summary>
		private void MergeVersionFiles(string targetDirectory)
		{
			var currentMetaFile = Path.Combine(targetDirectory, "versions.xml");
			var newMetaFile = Path.Combine(targetDirectory, "_versions.xml");
			if(!File.Exists(newMetaFile))
				return;
			if(!File.Exists(currentMetaFile))
			{
				File.Move(newMetaFile, currentMetaFile);
				return;
			}
			var serializer = new XmlSerializer(typeof(Component));
			Component currentComponent;
			using(var currentMetaFileReader = File.OpenText(currentMetaFile))
				currentComponent = serializer.Deserialize(currentMetaFileReader) as Component;
			Component downloadComponent;
			using(var newMetaFileReader = File.OpenText(newMetaFile))
				downloadComponent = serializer.Deserialize(newMetaFileReader) as Component;
			foreach(var downloadVersion in downloadComponent.Versions)
			{
				var currentVersion = currentComponent.Versions.SingleOrDefault(
					v => v.Number == downloadVersion.Number);
				if(currentVersion == null)
				{
					currentComponent.Versions.Add(downloadVersion);
					continue;
				}
				foreach(var downloadAlternative in downloadVersion.AlternativeVersions)
					if(!currentVersion.AlternativeVersions.Any(a => a.Number == downloadAlternative.Number))
						currentVersion.AlternativeVersions.Add(downloadAlternative);
			}
			// PutComponent builds its path from the component's Name, not from targetDirectory, so
			// the merged file lands where that name maps.
			PutComponent(currentComponent);
			File.Delete(newMetaFile);
		}

		/// <summary>
		/// Returns the number of files copied, counting those of dependencies. Files already in the
		/// target folder are skipped. When nothing was copied for this version, its dependencies
		/// are not visited, which also ends the recursion on repeated or circular references. For
		/// example, A 1.0 with two files depending on B 2.0 with one file returns 3, and a second
		/// call into the same folder returns 0.
		/// </summary>
		public int SaveFiles(List<Reference> assemblyBindingRedirects, string assemblyName, string version, string folder)
		{
			var componentPath = Path.GetDirectoryName(GetVersionFilePath(assemblyName));
			string source = Path.Combine(componentPath, version);
			if(!Directory.Exists(folder))
				Directory.CreateDirectory(folder);
			if(!Directory.Exists(source))
			{
				OutputWriter.Write(OutputVerbosity.Quiet,
					ResourceDispenser.GetString("LOCAL_REPOSITORY_WARNING_NOT_FOUND"), assemblyName, version);
				return 0;
			}
			int hits = 0;
			foreach(var file in new DirectoryInfo(source).GetFiles())
			{
				var newFile = Path.Combine(folder, file.Name);
				if(File.Exists(newFile))
					continue;
				hits++;
				file.CopyTo(newFile, true);
			}
			if(hits == 0)
				return 0;
			// This may contact the remote repository when the version is not listed locally.
			var versionDetails = GetComponentVersion(assemblyName, version);
			foreach(var reference in versionDetails.Dependencies)
			{
				// Dependencies for which IsSystemAssemblyName returns true are not copied.
				if(!reference.Name.IsSystemAssemblyName())
				{
					var referenceVersion = reference.Version;
					// A redirect applies only when both the name and the specified version match.
					// The first match wins, and its resolved version replaces the recorded one.
					var redirect = assemblyBindingRedirects.FirstOrDefault(a =>
						a.AssemblyName == reference.Name
						&& a.SpecifiedVersion == referenceVersion);
					if(redirect != null)
						referenceVersion = redirect.ResolvedVersion;
					hits += SaveFiles(assemblyBindingRedirects, reference.Name, referenceVersion, folder);
				}
			}
			return hits;
		}

		/// <summary>
		/// FileMode.Create truncates any existing versions.xml, so the component's whole metadata
		/// is replaced.
		/// </summary>
		public void PutComponent(Component component)
		{
			var file = GetVersionFilePath(component.Name);
			var directory = Path.GetDirectoryName(file);
			EnsureDirectory(directory);
			using(var writer = File.Open(file, FileMode.Create))
				new XmlSerializer(typeof(Component)).Serialize(writer, component);
		}

		/// <summary>
		/// Every entry with that number is dropped and the metadata is saved before the version
		/// folder and all its files are deleted.
		/// </summary>
		public void RemoveAssembly(Component component, string version)
		{
			component.Versions.RemoveAll(v => v.Number == version);
			PutComponent(component);
			var file = GetVersionFilePath(component.Name);
			string path = Path.Combine(Path.GetDirectoryName(file), version);
			if(Directory.Exists(path))
				Directory.Delete(path, true);
		}

		/// <summary>
		/// Copies the named files from the assembly's own directory into its version folder,
		/// overwriting existing ones and skipping names that do not exist. The folder is not
		/// created here, so PutAssembly must have run first, or File.Copy throws
		/// DirectoryNotFoundException.
		/// </summary>
		public void PutExternalReferences(Assembly assembly, IEnumerable<string> externals)
		{
			var extension = Path.GetExtension(assembly.Location);
			var destination = GetAssemblyFilePath(
				assembly.GetName().Name, extension, assembly.GetName().Version.ToString());
			var cache = Path.GetDirectoryName(destination);
			foreach(string external in externals)
			{
				var source = Path.Combine(Path.GetDirectoryName(assembly.Location), external);
				if(File.Exists(source))
					File.Copy(source, Path.Combine(cache, external), true);
			}
		}

		public void PutAssembly(Assembly assembly)
		{
			var location = assembly.Location;
			var documentation = Path.ChangeExtension(assembly.Location, "xml");
			var symbols = Path.ChangeExtension(assembly.Location, "pdb");
			// The suffix is appended to the full file name, giving for example App.exe.config
			// rather than App.config.
			var dotConfig = assembly.Location + ".config";
			var extension = Path.GetExtension(location);
			var destination = GetAssemblyFilePath(
				assembly.GetName().Name, extension, assembly.GetName().Version.ToString());
			var cache = Path.GetDirectoryName(destination);
			EnsureDirectory(cache);

			// GetFiles(true) also returns resource modules. Each returned stream is disposed, and
			// its Name supplies the source path.
			foreach(var file in assembly.GetFiles(true))
				using(file)
					File.Copy(file.Name, Path.Combine(cache, Path.GetFileName(file.Name)), true);

			if(File.Exists(documentation))
				File.Copy(documentation, Path.ChangeExtension(destination, "xml"), true);

			if(File.Exists(symbols))
				File.Copy(symbols, Path.ChangeExtension(destination, "pdb"), true);

			if(File.Exists(dotConfig))
				File.Copy(dotConfig, destination + ".config", true);
		}

		/// <summary>
		/// Ensures that the directory with the specified <paramref name="directoryName"/> exists and
		/// if not, creates it.
		/// </summary>
		/// <param name="directoryName">Name of the directory.</param>
		private static void EnsureDirectory(string directoryName)
		{
			if(!Directory.Exists(directoryName))
				Directory.CreateDirectory(directoryName);
		}
	}
}
