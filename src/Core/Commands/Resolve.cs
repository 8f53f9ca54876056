/*
 * Writes, for each project of a solution, a dependency file that pins its references to the
 * versions a solution-wide resolution chose, plus the binding redirects its dependency tree needs.
 * Execute resolves first, then reads the project files afresh and, for each project, lets
 * AddBindingRedirects walk the chosen versions' dependencies in the local repository.
 */
using System.Collections.Generic;
using System.Linq;
using Refix.Core.IO;
using Refix.Core.Properties;
using Refix.Core.Repository;
using Refix.Core.Structure;

namespace Refix.Core.Commands
{
  public class Resolve : SingleSolutionCommand
  {
    public override string HelpText
    {
      get
      {
        return ResourceDispenser.GetString("RESOLVE_HELP");
      }
    }

    /// <summary>
    /// Writes each project's dependency file: its references with the versions chosen for them,
    /// and a binding redirect for each dependency reached from them that asks for another version
    /// than the chosen one. Nothing is written when the resolution fails.
    /// </summary>
    public override bool Execute()
    {
      var repository = GetLocalRepository();
      var solutionHelper = new SolutionHelper(repository);
      Solution solution = solutionHelper.GetSolution(FileName);
      if (solution == null || !solutionHelper.Resolve(solution))
      {
        return false;
      }

      var solutionFile = new SolutionFile(FileName);
      foreach (ProjectFile projectFile in solutionFile.CachedProjectFiles.Values)
      {
        // Framework assemblies are dropped here because the repository holds no versions for them.
        var references = projectFile.References.Where(r => !r.AssemblyName.IsSystemAssemblyName()).ToList();
        var redirects = new List<Reference>();
        // Shared across this project's references so that each dependency is walked once; a fresh
        // set for each project keeps each dependency file complete on its own.
        var visited = new HashSet<string>();
        foreach (Reference reference in references)
        {
          reference.ResolvedVersion = solutionHelper.ResolvedVersions[reference.AssemblyName];
          AddBindingRedirects(repository, solutionHelper.ResolvedVersions, reference.AssemblyName, redirects, visited);
        }
        projectFile.WriteDependencyFile(references, redirects);
      }

      return true;
    }

    /// <summary>
    /// Walks depth-first through the dependencies of each name at its chosen version. Example: A
    /// resolved to 1.0 depends on B 2.0 while B is resolved to 3.0, so a redirect B 2.0→3.0 is
    /// added, with culture and key taken from B 3.0; a later dependent asking for B 2.5 adds a
    /// second redirect, and one asking for B 2.0 adds none.
    /// </summary>
    private static void AddBindingRedirects(LocalRepository repository, Dictionary<string, string> resolvedVersions, string name, List<Reference> redirects, HashSet<string> visited)
    {
      // Stops on names already walked, which also ends dependency cycles.
      if (!visited.Add(name))
      {
        return;
      }

      foreach (Dependency dependency in repository.GetComponentVersion(name, resolvedVersions[name]).Dependencies.Where(d => !d.Name.IsSystemAssemblyName()))
      {
        string resolvedVersion = resolvedVersions[dependency.Name];
        if (dependency.Version != resolvedVersion && !redirects.Any(r => r.AssemblyName == dependency.Name && r.SpecifiedVersion == dependency.Version))
        {
          ComponentVersion target = repository.GetComponentVersion(dependency.Name, resolvedVersion);
          redirects.Add(new Reference
                          {
                            AssemblyName = dependency.Name,
                            SpecifiedVersion = dependency.Version,
                            ResolvedVersion = resolvedVersion,
                            Culture = target.Culture,
                            PublicKeyToken = target.PublicKey
                          });
        }
        AddBindingRedirects(repository, resolvedVersions, dependency.Name, redirects, visited);
      }
    }
  }
}
