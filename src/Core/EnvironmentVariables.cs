namespace Refix.Core
{
  /// <summary>
  /// The variables that point rfx at its repositories. Each wins over its App.config setting.
  /// </summary>
  public static class EnvironmentVariables
  {
    public const string RefixLocalRepository = "REFIX_LOCAL_REPOSITORY";

    public const string RefixRemoteRepository = "REFIX_REMOTE_REPOSITORY";
  }
}
