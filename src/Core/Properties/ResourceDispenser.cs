/*
 * Looks up the program's message texts by key in the assembly's embedded resources for the current
 * UI culture; an unknown key gives null.
 */
using System.Resources;

namespace Refix.Core.Properties
{
  internal static class ResourceDispenser
  {
    private static readonly ResourceManager _resourceManager;

    static ResourceDispenser()
    {
      _resourceManager = new ResourceManager("Refix.Core.Properties.Resources", typeof (ResourceDispenser).Assembly);
    }

    public static string GetString(string name)
    {
      return _resourceManager.GetString(name);
    }
  }
}
