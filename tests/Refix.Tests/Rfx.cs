using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Refix.Core;
using Refix.Core.Repository;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Refix.Tests
{
  /// <summary>
  /// A folder of its own for each test, made the current one, with a local repository in it that
  /// the variable points at; runs rfx's Main as a user's command line does.
  /// </summary>
  public class Rfx : IDisposable
  {
    private readonly string _startDirectory = Directory.GetCurrentDirectory();

    public Rfx()
    {
      Folder = Directory.CreateTempSubdirectory("rfx").FullName;
      RepositoryFolder = Path.Combine(Folder, "repo");
      Directory.SetCurrentDirectory(Folder);
      Environment.SetEnvironmentVariable(EnvironmentVariables.RefixLocalRepository, RepositoryFolder);
      Environment.SetEnvironmentVariable(EnvironmentVariables.RefixRemoteRepository, null);
    }

    public string Folder { get; private set; }

    public string RepositoryFolder { get; private set; }

    public string Output { get; private set; }

    public int Run(params string[] args)
    {
      var output = new StringWriter();
      TextWriter standardOutput = System.Console.Out;
      System.Console.SetOut(output);
      try
      {
        return (int)Assembly.Load("rfx").EntryPoint.Invoke(null, new object[] { args });
      }
      finally
      {
        System.Console.SetOut(standardOutput);
        Output = output.ToString();
      }
    }

    /// <summary>
    /// Runs the built program in a process of its own, with the variable set to <paramref name="repository"/>.
    /// </summary>
    public int RunProgram(string repository, params string[] args)
    {
      var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
      start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "rfx.dll"));
      args.ToList().ForEach(start.ArgumentList.Add);
      start.Environment[EnvironmentVariables.RefixLocalRepository] = repository;
      using (Process process = Process.Start(start))
      {
        Output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return process.ExitCode;
      }
    }

    /// <summary>
    /// Adds a version to the repository, with a file for it, its dependencies as "Name/1.0.0.0"
    /// and its alternative versions.
    /// </summary>
    public void AddVersion(string name, string version, string dependencies = "", string alternatives = "", string repositoryFolder = null)
    {
      var repository = new LocalRepository(repositoryFolder ?? RepositoryFolder);
      Component component = repository.GetComponent(name, false) ?? new Component { Name = name };
      var componentVersion = new ComponentVersion { Number = version, Culture = "", PublicKey = "" };
      foreach (string dependency in dependencies.Split(' ', StringSplitOptions.RemoveEmptyEntries))
      {
        componentVersion.Dependencies.Add(new Dependency { Name = dependency.Split('/')[0], Version = dependency.Split('/')[1] });
      }
      foreach (string alternative in alternatives.Split(' ', StringSplitOptions.RemoveEmptyEntries))
      {
        componentVersion.AlternativeVersions.Add(new AlternativeVersion { Number = alternative });
      }
      component.Versions.Add(componentVersion);
      repository.PutComponent(component);
      string folder = Path.Combine(repository.GetComponentPath(name), version);
      Directory.CreateDirectory(folder);
      File.WriteAllText(Path.Combine(folder, name + ".dll"), name + " " + version);
    }

    /// <summary>
    /// Writes a classic project file P/P.csproj with references as "Name/1.0.0.0".
    /// </summary>
    public void WriteProject(string name, string references, params string[] projectReferences)
    {
      Directory.CreateDirectory(Path.Combine(Folder, name));
      File.WriteAllText(Path.Combine(Folder, name, name + ".csproj"), string.Format(
        "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n  <ItemGroup>\n    <Reference Include=\"System\" />\n{0}  </ItemGroup>\n  <ItemGroup>\n{1}  </ItemGroup>\n</Project>\n",
        string.Concat(references.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(r => r.Split('/')).Select(r =>
          string.Format("    <Reference Include=\"{0}, Version={1}, Culture=neutral, processorArchitecture=MSIL\">\n      <HintPath>..\\lib\\{0}.dll</HintPath>\n    </Reference>\n", r[0], r[1]))),
        string.Concat(projectReferences.Select(p => string.Format("    <ProjectReference Include=\"..\\{0}\\{0}.csproj\" />\n", p)))));
    }

    public void WriteSolution(string fileName, params string[] projects)
    {
      File.WriteAllText(Path.Combine(Folder, fileName), "Microsoft Visual Studio Solution File, Format Version 11.00\n" + string.Concat(projects.Select(p =>
        string.Format("Project(\"{{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}}\") = \"{0}\", \"{0}\\{0}.csproj\", \"{{{1}}}\"\nEndProject\n", p, Guid.NewGuid()))));
    }

    /// <summary>
    /// Sol.sln: P1 references A 1.0.0.0; P2 references B 1.0.0.0, which depends on
    /// <paramref name="dependencyOfB"/>, and P1.
    /// </summary>
    public void ArrangeSolution(string dependencyOfB = "A/2.0.0.0")
    {
      WriteProject("P1", "A/1.0.0.0");
      WriteProject("P2", "B/1.0.0.0", "P1");
      WriteSolution("Sol.sln", "P1", "P2");
      AddVersion("B", "1.0.0.0", dependencyOfB);
    }

    /// <summary>
    /// ArrangeSolution with A at 1.0.0.0, which 2.0.0.0 or 3.0.0.0 may replace, at 2.0.0.0, which
    /// 3.0.0.0 may replace, and at 3.0.0.0.
    /// </summary>
    public void ArrangeSolutionWithThreeVersionsOfA()
    {
      AddVersion("A", "1.0.0.0", alternatives: "2.0.0.0 3.0.0.0");
      AddVersion("A", "2.0.0.0", alternatives: "3.0.0.0");
      AddVersion("A", "3.0.0.0");
      ArrangeSolution();
    }

    /// <summary>
    /// Every file outside the repository, with its text.
    /// </summary>
    public string Snapshot()
    {
      return string.Concat(Directory.GetFiles(Folder, "*", SearchOption.AllDirectories).Where(f => !f.StartsWith(RepositoryFolder)).OrderBy(f => f)
                             .Select(f => f + "\n" + File.ReadAllText(f) + "\n"));
    }

    public string Read(string path)
    {
      return File.ReadAllText(Path.Combine(Folder, path));
    }

    public void Dispose()
    {
      Directory.SetCurrentDirectory(_startDirectory);
      Directory.Delete(Folder, true);
    }
  }
}
