using System;
using System.Linq;

namespace Refix.Core
{
  public static class Extensions
  {
    private static readonly string[] _systemAssemblyNames = { "mscorlib", "netstandard", "System", "Microsoft.CSharp", "Microsoft.VisualBasic", "WindowsBase", "PresentationCore", "PresentationFramework" };

    /// <summary>
    /// True for the framework's own assemblies, which the repository never holds: those named in
    /// the list above, and System.* and Microsoft.Win32.* (the case is ignored).
    /// </summary>
    public static bool IsSystemAssemblyName(this string assemblyName)
    {
      return _systemAssemblyNames.Contains(assemblyName, StringComparer.OrdinalIgnoreCase)
             || assemblyName.StartsWith("System.", StringComparison.OrdinalIgnoreCase)
             || assemblyName.StartsWith("Microsoft.Win32.", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Lower-case hex digits, or an empty string for an assembly with no public key token.
    /// </summary>
    public static string ToPublicKeyTokenString(this byte[] publicKeyToken)
    {
      if (publicKeyToken == null)
      {
        return string.Empty;
      }

      return string.Concat(publicKeyToken.Select(b => b.ToString("x2")));
    }
  }
}
