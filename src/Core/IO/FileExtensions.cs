namespace Refix.Core.IO
{
  /// <summary>
  /// DependencyFile and BackupFile are appended to a whole file name (P.csproj.refix,
  /// App.config.refix.bak); neither matches the other's "*" + extension pattern.
  /// </summary>
  public static class FileExtensions
  {
    public const string Solution = ".sln";

    public const string DependencyFile = ".refix";

    public const string BackupFile = ".refix.bak";
  }
}
