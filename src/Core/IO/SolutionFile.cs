using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Refix.Core.IO
{
  public class SolutionFile
  {
    /// <summary>
    /// Matches a .sln line such as Project("{FAE04EC0-...}") = "Name", "Name\Name.csproj", "{...}".
    /// </summary>
    private static readonly Regex _projectLine = new Regex("^Project\\(\"[^\"]*\"\\)\\s*=\\s*\"[^\"]*\",\\s*\"([^\"]*)\"");

    public SolutionFile(string fileName)
    {
      FileName = Path.GetFullPath(fileName);
      CachedProjectFiles = new Dictionary<string, ProjectFile>();
      string solutionDirectory = Path.GetDirectoryName(FileName);

      foreach (string line in File.ReadAllLines(FileName))
      {
        Match match = _projectLine.Match(line);
        if (!match.Success)
        {
          continue;
        }

        // Paths in a .sln use backslashes. Solution folders are listed too, under a path that is
        // no file.
        string projectPath = Path.GetFullPath(Path.Combine(solutionDirectory, match.Groups[1].Value.Replace('\\', Path.DirectorySeparatorChar)));
        if (File.Exists(projectPath) && !CachedProjectFiles.ContainsKey(projectPath))
        {
          CachedProjectFiles.Add(projectPath, new ProjectFile(projectPath, solutionDirectory));
        }
      }
    }

    public string FileName { get; private set; }

    /// <summary>
    /// Every project that the solution lists, by the full path of its file.
    /// </summary>
    public Dictionary<string, ProjectFile> CachedProjectFiles { get; private set; }
  }
}
