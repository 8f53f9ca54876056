namespace Refix.Core.Options
{
  /// <summary>
  /// --all: Clean and fix also delete the dependency files and the .refix folder; find keeps the project references that lead to the assembly.
  /// </summary>
  public class All : Option
  {
  }
}
