namespace Refix.Core.Options
{
  /// <summary>
  /// --repository &lt;path&gt;: the repository folder to use instead of the configured one.
  /// </summary>
  public class Repository : Option
  {
    public string Path { get; set; }
  }
}
