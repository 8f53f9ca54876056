namespace Refix.Core.Options
{
  /// <summary>
  /// --extra &lt;pattern&gt;: files that register copies into each assembly's version folder.
  /// </summary>
  public class Extra : Option
  {
    public string FilePattern { get; set; }
  }
}
