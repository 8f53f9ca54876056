/*
 * Prints the solution's projects and references, pruned to the paths that lead to a given assembly
 * version. The arguments are an optional solution file, then the assembly and the version. The
 * pruned structure is drawn by the console visualizer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Refix.Core.IO;
using Refix.Core.Options;
using Refix.Core.Properties;
using Refix.Core.Structure;

namespace Refix.Core.Commands
{
  public class Find : Command
  {
    private bool FindAll
    {
      get
      {
        return Options.Options.Any(o => o is All);
      }
    }

    public override string HelpText
    {
      get
      {
        return ResourceDispenser.GetString("FIND_HELP");
      }
    }

    public override bool Validate()
    {
      if (!base.Validate())
      {
        return false;
      }

      // Two arguments mean assembly and version, and three add a leading solution file name.
      if (Options.Arguments.Count < 2 || Options.Arguments.Count > 3)
      {
        OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("WRONG_NUMBER_OF_ARGUMENTS"));
        ShowHelp();
        return false;
      }
      
      return true;
    }

    public override bool Execute()
    {
      int argIndex = 0;
      string fileName;
      if (Options.Arguments.Count == 3)
      {
        // argIndex shifts the assembly and version reads by one when a file name is given, so
        // [a.sln, Log, 1.0] gives assembly Log and version 1.0.
        fileName = Options.Arguments[argIndex++];
      }
      else
      {
        FileInfo[] files = new DirectoryInfo(Directory.GetCurrentDirectory()).GetFiles("*" + FileExtensions.Solution);
        if (files.Length != 1)
        {
          OutputWriter.Write(OutputVerbosity.Quiet, ResourceDispenser.GetString("SINGLE_SOLUTION_MULTIPLE_SOLUTION_FILES"));
          return false;
        }
        fileName = files[0].FullName;
      }
      string assembly = Options.Arguments[argIndex++];
      string version = Options.Arguments[argIndex];
      
      Solution solution = new SolutionHelper().GetSolution(fileName);
      if (solution == null)
      {
        return false;
      }

      // Projects that do not contain the target are dropped first, then each remaining project's
      // children are trimmed, and last any project left with no children is dropped.
      solution.Projects.RemoveAll(p => !p.Contains(assembly, version));
      foreach (Project project in solution.Projects)
      {
        RemoveProjects(assembly, version, project.ProjectReferences);
        RemoveReferences(assembly, version, project.References);
      }
      solution.Projects.RemoveAll(p => p.References.Count == 0 && p.ProjectReferences.Count == 0);

      var consoleVisitor = new ConsoleVisualizationStructureVisitor { IsPlain = Options.Options.Any(o => o is Plain) };
      consoleVisitor.Visit(solution);

      return true;
    }

    /// <summary>
    /// Works depth-first, so children are pruned before their parent is judged. A reference
    /// survives if it is the target (name case-insensitive, version exact) or if its pruned
    /// children still contain the target.
    /// </summary>
    private static void RemoveReferences(string assembly, string version, List<BinaryReference> references)
    {
      references.ForEach(r => RemoveReferences(assembly, version, r.References));

      references.RemoveAll(r => (!string.Equals(r.Name, assembly, StringComparison.OrdinalIgnoreCase) || r.OriginalVersion != version) && !r.References.Contains(assembly, version));
    }

    private void RemoveProjects(string assembly, string version, List<Project> projectReferences)
    {
      // Without the All option every project reference is removed. With it, only the ones that do
      // not contain the target are removed.
      projectReferences.RemoveAll(p => !FindAll || !p.Contains(assembly, version));
    }
  }
}
