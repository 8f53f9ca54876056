using System.Collections.Generic;
using System.IO;
using System.Linq;
using Refix.Core.IO;
using Refix.Core.Properties;
using Refix.Core.Repository;

namespace Refix.Core.Structure
{
  /// <summary>
  /// Builds the reference tree of a solution from its project files and the local repository,
  /// and resolves it to one version per assembly.
  /// </summary>
  public class SolutionHelper
  {
    private readonly LocalRepository _repository;

    public SolutionHelper()
      : this(new LocalRepository())
    {
    }

    public SolutionHelper(LocalRepository repository)
    {
      _repository = repository;
    }

    /// <summary>
    /// The version chosen for each assembly by the last Resolve; an assembly that could not be
    /// resolved is not in it.
    /// </summary>
    public Dictionary<string, string> ResolvedVersions { get; private set; }

    /// <summary>
    /// Returns null, with a message, where the solution file does not exist. Each reference starts
    /// with its original version as its resolved one.
    /// </summary>
    public Solution GetSolution(string fileName)
    {
      if (!File.Exists(fileName))
      {
        OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("SINGLE_SOLUTION_FILE_DOESNT_EXIST"));
        return null;
      }

      var solutionFile = new SolutionFile(fileName);
      string solutionDirectory = Path.GetDirectoryName(solutionFile.FileName);
      return new Solution
               {
                 FileName = solutionFile.FileName,
                 Projects = solutionFile.CachedProjectFiles.Values.Select(p => CreateProject(p, solutionDirectory)).ToList()
               };
    }

    /// <summary>
    /// Starts from the non-system references of the solution's projects and, round by round,
    /// follows the dependencies of the versions picked in the round before, until the picks stay
    /// the same. Sets every reference's ResolvedVersion to its pick (an unresolved one keeps its
    /// original version). Returns false, with the reasons written, where an assembly or a version
    /// is missing from the repository or no version settles a conflict.
    /// </summary>
    public bool Resolve(Solution solution)
    {
      var projectReferences = solution.Projects.SelectMany(p => p.References)
        .Select(r => new Dependency { Name = r.Name, Version = r.OriginalVersion }).ToList();
      var picked = new Dictionary<string, string>();
      bool conflicts = false;

      OutputWriter.Write(OutputVerbosity.Verbose, ResourceDispenser.GetString("RESOLVE_INITIAL_ANALYSIS"));
      for (int round = 1; ; round++)
      {
        OutputWriter.Write(OutputVerbosity.Verbose, ResourceDispenser.GetString("RESOLVE_ROUND"), round);
        var needed = projectReferences
          .Concat(picked.SelectMany(p => _repository.GetComponentVersion(p.Key, p.Value).Dependencies))
          .Where(d => !d.Name.IsSystemAssemblyName())
          .GroupBy(d => d.Name, d => d.Version);

        var failures = new List<string>();
        var next = new Dictionary<string, string>();
        foreach (var versions in needed)
        {
          string version = Pick(versions.Key, versions.Distinct().ToList(), failures, ref conflicts);
          if (version != null)
          {
            next.Add(versions.Key, version);
          }
        }

        if (next.Count == picked.Count && next.All(p => picked.ContainsKey(p.Key) && picked[p.Key] == p.Value))
        {
          ResolvedVersions = next;
          foreach (Project project in solution.Projects)
          {
            SetResolvedVersions(project);
          }
          return Report(round, conflicts, failures);
        }
        picked = next;
      }
    }

    private bool Report(int rounds, bool conflicts, List<string> failures)
    {
      foreach (string failure in failures)
      {
        OutputWriter.Write(OutputVerbosity.Quiet, failure);
      }
      if (failures.Count > 0)
      {
        return false;
      }

      OutputWriter.Write(ResourceDispenser.GetString("RESOLVE_ROUNDS"), rounds);
      if (!conflicts)
      {
        OutputWriter.Write(ResourceDispenser.GetString("RESOLVE_NO_CONFLICTING_VERSIONS"));
      }
      OutputWriter.Write(OutputVerbosity.Verbose, ResourceDispenser.GetString("RESOLVE_ANALYSIS_HEADER"));
      foreach (var pair in ResolvedVersions.OrderBy(p => p.Key))
      {
        OutputWriter.Write(OutputVerbosity.Verbose, ResourceDispenser.GetString("RESOLVE_VERSION"), pair.Value, pair.Key);
      }
      return true;
    }

    /// <summary>
    /// Returns the one version that each of <paramref name="versions"/> equals or lists as an
    /// alternative, the highest where several fit, or null with the reason added to
    /// <paramref name="failures"/>.
    /// </summary>
    private string Pick(string name, List<string> versions, List<string> failures, ref bool conflicts)
    {
      if (_repository.GetComponent(name) == null)
      {
        failures.Add(string.Format(ResourceDispenser.GetString("RESOLVE_ASSEMBLY_NOT_FOUND"), name));
        return null;
      }
      var componentVersions = versions.ToDictionary(v => v, v => _repository.GetComponentVersion(name, v));
      string missing = versions.FirstOrDefault(v => componentVersions[v] == null);
      if (missing != null)
      {
        failures.Add(string.Format(ResourceDispenser.GetString("RESOLVE_ASSEMBLY_VERSION_NOT_FOUND"), missing, name));
        return null;
      }
      if (versions.Count == 1)
      {
        return versions[0];
      }

      conflicts = true;
      OutputWriter.Write(OutputVerbosity.Verbose, ResourceDispenser.GetString("RESOLVE_CONFLICTING_VERSIONS"), name);
      string pick = versions.Concat(componentVersions.Values.SelectMany(c => c.AlternativeVersions.Select(a => a.Number))).Distinct()
        .Where(c => versions.All(v => v == c || componentVersions[v].AlternativeVersions.Any(a => a.Number == c)))
        .Where(c => _repository.GetComponentVersion(name, c) != null)
        .OrderByDescending(c => new System.Version(c))
        .FirstOrDefault();
      if (pick == null)
      {
        failures.Add(string.Format(ResourceDispenser.GetString("RESOLVE_NO_COMPATIBLE_SET"), name));
        failures.AddRange(versions.Select(v => string.Format(ResourceDispenser.GetString("RESOLVE_COMPONENT_WITH_CONFLICT"), name, v)));
        return null;
      }

      foreach (string version in versions.Where(v => v != pick))
      {
        OutputWriter.Write(OutputVerbosity.Verbose, ResourceDispenser.GetString("RESOLVE_MAPPING_APPLIED"), name, version, pick);
      }
      return pick;
    }

    private void SetResolvedVersions(Project project)
    {
      foreach (BinaryReference reference in GetAllReferences(project.References))
      {
        string version;
        reference.ResolvedVersion = ResolvedVersions.TryGetValue(reference.Name, out version) ? version : reference.OriginalVersion;
      }
      project.ProjectReferences.ForEach(SetResolvedVersions);
    }

    /// <summary>
    /// The references and all those nested in them.
    /// </summary>
    public static IEnumerable<BinaryReference> GetAllReferences(IEnumerable<BinaryReference> references)
    {
      return references.SelectMany(r => new[] { r }.Concat(GetAllReferences(r.References)));
    }

    private Project CreateProject(ProjectFile projectFile, string solutionDirectory)
    {
      return new Project
               {
                 Name = projectFile.FileName,
                 References = projectFile.References.Where(r => !r.AssemblyName.IsSystemAssemblyName())
                   .Select(r => CreateBinaryReference(r.AssemblyName, r.SpecifiedVersion)).ToList(),
                 ProjectReferences = projectFile.ProjectReferences.Where(File.Exists)
                   .Select(p => CreateProject(new ProjectFile(p, solutionDirectory), solutionDirectory)).ToList()
               };
    }

    private BinaryReference CreateBinaryReference(string name, string version)
    {
      ComponentVersion componentVersion = _repository.GetComponentVersion(name, version);
      return new BinaryReference
               {
                 Name = name,
                 OriginalVersion = version,
                 ResolvedVersion = version,
                 References = componentVersion == null
                                ? new List<BinaryReference>()
                                : componentVersion.Dependencies.Where(d => !d.Name.IsSystemAssemblyName())
                                    .Select(d => CreateBinaryReference(d.Name, d.Version)).ToList()
               };
    }
  }
}
