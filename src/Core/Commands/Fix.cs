/*
 * Deletes every backup file in each project's folder of a single solution, so Clean has nothing
 * left to revert. With the All option it also deletes dependency files and the .refix folder, as
 * Clean does.
 */
using System.IO;
using System.Linq;
using Refix.Core.IO;
using Refix.Core.Options;
using Refix.Core.Properties;

namespace Refix.Core.Commands
{
  public class Fix : SingleSolutionCommand
  {
    private bool All
    {
      get
      {
        return Options.Options.Any(o => o is Refix.Core.Options.All);
      }
    }

    public override string HelpText
    {
      get
      {
        return ResourceDispenser.GetString("FIX_HELP");
      }
    }

    public override bool Execute()
    {
      var solutionFile = new SolutionFile(FileName);

      bool all = this.All;
      foreach (ProjectFile csproj in solutionFile.CachedProjectFiles.Values)
      {
        // Sweeps all files with the backup extension in the folder, not only the backups of the
        // project file and its config files.
        foreach (string backupFile in Directory.GetFiles(Path.GetDirectoryName(csproj.FileName), "*" + FileExtensions.BackupFile))
        {
          File.Delete(backupFile);
        }

        if (all && File.Exists(csproj.FileName + FileExtensions.DependencyFile))
        {
          // Unlike Clean, these messages use the overload without an explicit verbosity.
          OutputWriter.Write(ResourceDispenser.GetString("CLEAN_DELETING_FILE"), Path.GetFileName(csproj.FileName) + FileExtensions.DependencyFile);
          File.Delete(csproj.FileName + FileExtensions.DependencyFile);
        }
      }

      string refixDirectory = Path.Combine(Path.GetDirectoryName(solutionFile.FileName), ".refix");

      if (all && Directory.Exists(refixDirectory))
      {
        OutputWriter.Write(ResourceDispenser.GetString("CLEAN_DELETING_FOLDER"), ".refix");
        Directory.Delete(refixDirectory, true);
      }

      return true;
    }
  }
}
