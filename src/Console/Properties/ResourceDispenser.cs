/*
 * Looks up localized strings by name from the Refix.Console.Properties.Resources set in the
 * console program's assembly, using one manager created once per process.
 */
using System.Resources;

namespace Refix.Console.Properties
{
  internal static class ResourceDispenser
  {
    private static readonly ResourceManager _resourceManager;

    static ResourceDispenser()
    {
      _resourceManager = new ResourceManager("Refix.Console.Properties.Resources", typeof (Program).Assembly);
    }

    public static string GetString(string name)
    {
      return _resourceManager.GetString(name);
    }
  }
}
