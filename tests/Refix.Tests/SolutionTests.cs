/*
 * Runs the resolve, inject, clean and fix commands against throwaway solutions built by the Rfx
 * helper, then checks exit codes, console output and the files left on disk. It also reads a
 * solution and its projects, and merges a redirect into an existing config. Rfx owns a temporary
 * folder and is disposed by each test. Inject needs a dependency file from resolve, and fix and
 * clean act on what inject wrote, so the tests run the commands in that order.
 */
using System.IO;
using System.Linq;
using Refix.Core.IO;
using Refix.Core.Repository;
using Xunit;

namespace Refix.Tests
{
  public class SolutionTests
  {
    /// <summary>
    /// Returns a helper on which resolve has already succeeded, so tests can start at inject; the
    /// caller owns it and must dispose it.
    /// </summary>
    private static Rfx ResolvedSolution()
    {
      var rfx = new Rfx();
      rfx.ArrangeSolutionWithThreeVersionsOfA();
      Assert.Equal(0, rfx.Run("resolve"));
      return rfx;
    }

    [Fact]
    public void InjectRewritesTheProjectsCopiesTheFilesAndWritesTheRedirects()
    {
      using (var rfx = new Rfx())
      {
        rfx.ArrangeSolutionWithThreeVersionsOfA();
        rfx.WriteProject("P3", "", "P2");
        rfx.WriteSolution("Sol.sln", "P1", "P2", "P3");
        Assert.Equal(0, rfx.Run("resolve"));
        string original = rfx.Read("P1/P1.csproj");
        Assert.Equal(0, rfx.Run("inj"));
        // The whole summary is compared, so any change to the counts, the wording or the line
        // order of this message breaks the test.
        Assert.Equal("Fixed 2 project file(s).\nFixed 2 configuration file(s).\nCopied 2 file(s) into the .refix folder.\n", rfx.Output);

        // Inject keeps the untouched project text in a .refix.bak file next to the project before
        // rewriting it.
        Assert.Equal(original, rfx.Read("P1/P1.csproj.refix.bak"));
        Assert.Contains("<Reference Include=\"A, Version=3.0.0.0, Culture=neutral, processorArchitecture=MSIL\">\n      <HintPath>..\\.refix\\A.dll</HintPath>", rfx.Read("P1/P1.csproj"));
        Assert.Equal("A 3.0.0.0", rfx.Read(".refix/A.dll"));
        Assert.Equal("B 1.0.0.0", rfx.Read(".refix/B.dll"));
        // P1 is expected to get neither an App.config entry nor an App.config file, so inject does
        // not create a config in every project.
        Assert.DoesNotContain("App.config", rfx.Read("P1/P1.csproj"));
        Assert.False(File.Exists(Path.Combine(rfx.Folder, "P1", "App.config")));

        Assert.Contains("<None Include=\"App.config\" />", rfx.Read("P2/P2.csproj"));
        // The empty backup shows that P2's App.config was written by inject after a backup of its
        // earlier, empty content was made.
        Assert.Equal("", rfx.Read("P2/App.config.refix.bak"));
        Assert.Contains("<assemblyIdentity name=\"A\" culture=\"neutral\" />\n        <bindingRedirect oldVersion=\"2.0.0.0\" newVersion=\"3.0.0.0\" />", rfx.Read("P2/App.config"));
        Assert.Contains("<bindingRedirect oldVersion=\"2.0.0.0\" newVersion=\"3.0.0.0\" />", rfx.Read("P3/App.config"));
      }
    }

    /// <summary>
    /// Two refusals, each returning exit code 2 and leaving the folder byte for byte as it was: a
    /// project with no dependency file, and a project whose .refix.bak backup already exists.
    /// </summary>
    [Fact]
    public void InjectChangesNothingWithoutADependencyFileOrWithABackup()
    {
      using (var rfx = new Rfx())
      {
        rfx.AddVersion("A", "2.0.0.0");
        rfx.ArrangeSolution();
        // Rewriting P1 after deleting it leaves a project with no dependency file, which the first
        // inject run must stumble on.
        File.Delete(Path.Combine(rfx.Folder, "P1", "P1.csproj"));
        rfx.WriteProject("P1", "");
        string before = rfx.Snapshot();
        Assert.Equal(2, rfx.Run("inject"));
        Assert.Equal("Dependency file for 'P1.csproj' not found, project file will not be changed.\n", rfx.Output);
        Assert.Equal(before, rfx.Snapshot());

        Assert.Equal(0, rfx.Run("resolve"));
        // An empty stray backup is enough to block inject; the exit code and the unchanged
        // snapshot show that nothing was rewritten.
        File.WriteAllText(Path.Combine(rfx.Folder, "P2", "P2.csproj.refix.bak"), "");
        before = rfx.Snapshot();
        Assert.Equal(2, rfx.Run("inject"));
        Assert.Contains("'P2.csproj.refix.bak' exists", rfx.Output);
        Assert.Equal(before, rfx.Snapshot());
      }
    }

    [Fact]
    public void CleanRestoresTheFilesAndWithAllRemovesWhatResolveAndInjectAdded()
    {
      using (var rfx = new Rfx())
      {
        rfx.ArrangeSolutionWithThreeVersionsOfA();
        // A Web.config is added so the test can show that redirects also go into that file name
        // and that clean restores it.
        File.WriteAllText(Path.Combine(rfx.Folder, "P2", "Web.config"), "<configuration />");
        string before = rfx.Snapshot();
        Assert.Equal(0, rfx.Run("resolve"));
        string resolved = rfx.Snapshot();
        Assert.Equal(0, rfx.Run("inject"));
        Assert.Contains("bindingRedirect", rfx.Read("P2/Web.config"));

        Assert.Equal(0, rfx.Run("clean"));
        // The Replace calls take the two copied .refix files out of the snapshot, so this asserts
        // that plain clean undoes everything inject did except those copies; only clean --all
        // brings the folder back to its state before resolve.
        Assert.Equal(resolved, rfx.Snapshot().Replace(rfx.Folder + "/.refix/A.dll\nA 3.0.0.0\n", "").Replace(rfx.Folder + "/.refix/B.dll\nB 1.0.0.0\n", ""));
        Assert.Equal(0, rfx.Run("clean", "--all"));
        Assert.Equal(before, rfx.Snapshot());
      }
    }

    [Fact]
    public void FixKeepsTheEditedFilesAndDeletesTheBackups()
    {
      using (Rfx rfx = ResolvedSolution())
      {
        Assert.Equal(0, rfx.Run("inject"));
        string project = rfx.Read("P1/P1.csproj");
        Assert.Equal(0, rfx.Run("fix"));
        // Fix removes every backup file in every subfolder while keeping the edited project and
        // config text as inject left it.
        Assert.Empty(Directory.GetFiles(rfx.Folder, "*" + FileExtensions.BackupFile, SearchOption.AllDirectories));
        Assert.Equal(project, rfx.Read("P1/P1.csproj"));
        Assert.Contains("bindingRedirect", rfx.Read("P2/App.config"));
        Assert.True(File.Exists(Path.Combine(rfx.Folder, "P1", "P1.csproj" + FileExtensions.DependencyFile)));

        // With --all, fix also deletes the dependency files and then the .refix folder, in the
        // order the output shows.
        Assert.Equal(0, rfx.Run("fix", "--all"));
        Assert.Equal("Deleting file 'P1.csproj.refix'...\nDeleting file 'P2.csproj.refix'...\nDeleting folder '.refix'...\n", rfx.Output);
        Assert.False(Directory.Exists(Path.Combine(rfx.Folder, ".refix")));
      }
    }

    /// <summary>
    /// Clean, resolve and fix all return 1 when the folder holds no .sln file, when it holds
    /// several and none is named, when the named file is missing, or when more than one is named.
    /// </summary>
    [Fact]
    public void TheSolutionCommandsNeedExactlyOneSolution()
    {
      using (var rfx = new Rfx())
      {
        rfx.AddVersion("A", "1.0.0.0");
        rfx.ArrangeSolution("A/1.0.0.0");
        File.Move(Path.Combine(rfx.Folder, "Sol.sln"), Path.Combine(rfx.Folder, "Sol.txt"));
        Assert.Equal(1, rfx.Run("clean"));
        Assert.Equal("The current folder holds no solution file.\n", rfx.Output);
        File.Copy(Path.Combine(rfx.Folder, "Sol.txt"), Path.Combine(rfx.Folder, "One.sln"));
        File.Copy(Path.Combine(rfx.Folder, "Sol.txt"), Path.Combine(rfx.Folder, "Two.sln"));
        Assert.Equal(1, rfx.Run("resolve"));
        Assert.Equal("The current folder must hold exactly one solution file. Please name one.\n", rfx.Output);
        Assert.Equal(1, rfx.Run("fix", "Three.sln"));
        Assert.Equal("The solution file doesn't exist.\n", rfx.Output);
        Assert.Equal(1, rfx.Run("fix", "One.sln", "Two.sln"));
        // Both the short command name and a wildcard are accepted; T*.sln matches only Two.sln, so
        // resolve succeeds and writes P1's dependency file.
        Assert.Equal(0, rfx.Run("res", "T*.sln"));
        Assert.True(File.Exists(Path.Combine(rfx.Folder, "P1", "P1.csproj" + FileExtensions.DependencyFile)));
      }
    }

    [Fact]
    public void SolutionAndProjectFilesAreRead()
    {
      using (var rfx = new Rfx())
      {
        rfx.WriteProject("P1", "A/1.0.0.0");
        rfx.WriteProject("P2", "B/2.0.0.0 C/3.0.0.0", "P1");
        // The first entry is a solution folder and the second a C# project, so the cache is
        // expected to hold only P2.
        File.WriteAllText(Path.Combine(rfx.Folder, "Sol.sln"),
                          "Project(\"{2150E333-8FDC-42A3-9474-1A3956D46DE8}\") = \"Folder\", \"Folder\", \"{1}\"\nEndProject\n"
                          + "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"P2\", \"P2\\P2.csproj\", \"{2}\"\nEndProject\n");

        var solution = new SolutionFile("Sol.sln");
        string p2 = Path.Combine(rfx.Folder, "P2", "P2.csproj");
        // The keys are full paths under rfx.Folder even though a relative name was given, and P1
        // is not cached although P2 refers to it.
        Assert.Equal(new[] { p2 }, solution.CachedProjectFiles.Keys);
        ProjectFile project = solution.CachedProjectFiles[p2];
        // A culture that is not written in the project comes back as neutral.
        Assert.Equal(new[] { "B 2.0.0.0 neutral", "C 3.0.0.0 neutral" }, project.References.Select(r => r.AssemblyName + " " + r.SpecifiedVersion + " " + r.Culture));
        Assert.Equal(new[] { Path.Combine(rfx.Folder, "P1", "P1.csproj") }, project.ProjectReferences);
      }
    }

    [Fact]
    public void ARedirectReplacesTheOneForTheSameAssemblyInAnExistingConfig()
    {
      using (var rfx = new Rfx())
      {
        const string original = "<configuration>\n  <runtime>\n    <assemblyBinding xmlns=\"urn:schemas-microsoft-com:asm.v1\">\n"
                                + "      <dependentAssembly><assemblyIdentity name=\"A\" /><bindingRedirect oldVersion=\"1.0.0.0\" newVersion=\"2.0.0.0\" /></dependentAssembly>\n"
                                + "      <dependentAssembly><assemblyIdentity name=\"Z\" /><bindingRedirect oldVersion=\"1.0.0.0\" newVersion=\"2.0.0.0\" /></dependentAssembly>\n"
                                + "    </assemblyBinding>\n  </runtime>\n</configuration>";
        string path = Path.Combine(rfx.Folder, "App.config");
        File.WriteAllText(path, original);

        var config = new ConfigurationFile(path);
        config.SafeAddBindingRedirect(new Reference { AssemblyName = "A", SpecifiedVersion = "1.0.0.0", ResolvedVersion = "3.0.0.0", PublicKeyToken = "abc" });
        config.Save();

        string written = File.ReadAllText(path);
        // Splitting on name="A" gives one more piece than there are matches, so this checks that
        // exactly one entry for A is left.
        Assert.Equal(1, written.Split("name=\"A\"").Length - 1);
        // The new entry carries the public key token and a neutral culture, and Z's entry is left
        // as it was.
        Assert.Contains("<assemblyIdentity name=\"A\" publicKeyToken=\"abc\" culture=\"neutral\" /><bindingRedirect oldVersion=\"1.0.0.0\" newVersion=\"3.0.0.0\" />", written);
        Assert.Contains("name=\"Z\"", written);
        Assert.Equal(original, File.ReadAllText(path + FileExtensions.BackupFile));
      }
    }
  }
}
