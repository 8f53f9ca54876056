namespace Refix.Core.Options
{
  /// <summary>
  /// --delete: Alternative deletes the alternative instead of setting it.
  /// </summary>
  public class Delete : Option
  {
  }
}
