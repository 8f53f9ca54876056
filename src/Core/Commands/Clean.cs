/*
 * Undoes changes to a single solution's projects by restoring each project file, and the
 * App.config and Web.config beside it, from backup files. With the All option it also deletes each
 * project's dependency file and the solution's .refix folder.
 */
using System.IO;
using System.Linq;
using Refix.Core.IO;
using Refix.Core.Options;
using Refix.Core.Properties;

namespace Refix.Core.Commands
{
  public class Clean : SingleSolutionCommand
  {
    public override string HelpText
    {
      get
      {
        return ResourceDispenser.GetString("CLEAN_HELP");
      }
    }

    private bool CleanAll
    {
      get
      {
        return Options.Options.Any(o => o is All);
      }
    }

    public override bool Execute()
    {
      var solutionFile = new SolutionFile(FileName);

      bool cleanAll = this.CleanAll;
      foreach (ProjectFile csproj in solutionFile.CachedProjectFiles.Values)
      {
        RevertSingleFileFromBackup(csproj.FileName);

        string projectDirectory = Path.GetDirectoryName(csproj.FileName);
        RevertSingleFileFromBackup(Path.Combine(projectDirectory, "App.config"));
        RevertSingleFileFromBackup(Path.Combine(projectDirectory, "Web.config"));

        if (cleanAll && File.Exists(csproj.FileName + FileExtensions.DependencyFile))
        {
          OutputWriter.Write(OutputVerbosity.Verbose, ResourceDispenser.GetString("CLEAN_DELETING_FILE"), Path.GetFileName(csproj.FileName) + FileExtensions.DependencyFile);
          File.Delete(csproj.FileName + FileExtensions.DependencyFile);
        }
      }

      string refixDirectory = Path.Combine(Path.GetDirectoryName(solutionFile.FileName), ".refix");

      if (cleanAll && Directory.Exists(refixDirectory))
      {
        OutputWriter.Write(OutputVerbosity.Verbose, ResourceDispenser.GetString("CLEAN_DELETING_FOLDER"), ".refix");
        Directory.Delete(refixDirectory, true);
      }

      return true;
    }

    /// <summary>
    /// If fileNameRoot plus the backup extension exists, it deletes the current file, copies the
    /// backup back unless the backup is empty, then removes the backup. A zero-length backup
    /// therefore leaves no file at that path.
    /// </summary>
    private static void RevertSingleFileFromBackup(string fileNameRoot)
    {
      if (File.Exists(fileNameRoot + FileExtensions.BackupFile))
      {
        OutputWriter.Write(OutputVerbosity.Verbose, ResourceDispenser.GetString("CLEAN_REVERTING"), Path.GetFileName(fileNameRoot));
        // The file is deleted first because CopyTo without an overwrite flag throws when the
        // target exists.
        File.Delete(fileNameRoot);

        var backupFileInfo = new FileInfo(fileNameRoot + FileExtensions.BackupFile);
        if (backupFileInfo.Length > 0)
        {
          backupFileInfo.CopyTo(fileNameRoot);
        }
        backupFileInfo.Delete();
      }
    }
  }
}
