using System;
using System.Collections.Generic;
using System.Linq;

namespace Refix.Core.Structure
{
  public static class BinaryReferenceExtensions
  {
    /// <summary>
    /// True where a reference, or one nested in it, has that name (ignoring case) and exactly
    /// that original version.
    /// </summary>
    public static bool Contains(this List<BinaryReference> references, string assembly, string version)
    {
      return references.Any(r => (string.Equals(r.Name, assembly, StringComparison.OrdinalIgnoreCase) && r.OriginalVersion == version)
                                 || r.References.Contains(assembly, version));
    }
  }
}
