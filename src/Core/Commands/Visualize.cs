using System.Collections.Generic;
using System.Linq;
using Refix.Core.Options;
using Refix.Core.Properties;
using Refix.Core.Structure;

namespace Refix.Core.Commands
{
  public class Visualize : SingleSolutionCommand
  {
    public override string HelpText
    {
      get
      {
        return ResourceDispenser.GetString("VISUALIZE_HELP");
      }
    }

    /// <summary>
    /// Prints the tree with the versions of the same resolution as Resolve, writing no file. An
    /// unresolved tree is printed too, its conflicts marked.
    /// </summary>
    public override bool Execute()
    {
      var solutionHelper = new SolutionHelper(GetLocalRepository());
      Solution solution = solutionHelper.GetSolution(FileName);
      if (solution == null)
      {
        return false;
      }
      solutionHelper.Resolve(solution);

      // Each project counts once, though a project reference repeats the referenced project's
      // tree.
      var projects = new Dictionary<string, Project>();
      AddProjects(solution.Projects, projects);
      var visitor = new ConsoleResolutionVisualizationStructureVisitor
                      {
                        IsPlain = Options.Options.Any(o => o is Plain),
                        ResolvedComponents = projects.Values.SelectMany(p => SolutionHelper.GetAllReferences(p.References))
                          .GroupBy(r => r.Name, r => new ReferenceVersion { Version = r.ResolvedVersion })
                          .ToList()
                      };
      visitor.Visit(solution);

      return true;
    }

    private static void AddProjects(IEnumerable<Project> projects, Dictionary<string, Project> found)
    {
      foreach (Project project in projects.Where(p => !found.ContainsKey(p.Name)))
      {
        found.Add(project.Name, project);
        AddProjects(project.ProjectReferences, found);
      }
    }
  }
}
