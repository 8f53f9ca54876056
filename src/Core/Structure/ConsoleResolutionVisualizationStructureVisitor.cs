/*
 * Draws the solution tree with each binary reference's version colored by how it resolves across
 * the solution, and in verbose mode it adds a color key. ResolvedComponents groups reference
 * versions by component name and must be set before visiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Refix.Core.Properties;

namespace Refix.Core.Structure
{
  public class ConsoleResolutionVisualizationStructureVisitor : ConsoleVisualizationStructureVisitor
  {
    private const string KEY_BLOCK = "  ";
    public IEnumerable<IGrouping<string, ReferenceVersion>> ResolvedComponents { get; set; }

    protected override void WriteBinaryReferenceName(BinaryReference binaryReference)
    {
      // Single throws unless exactly one group's key equals the reference name, and that
      // comparison is case-sensitive.
      IGrouping<string, ReferenceVersion> group = ResolvedComponents.Where(g => g.Key == binaryReference.Name).Single();
      System.Console.Write("{0} (", binaryReference.Name);
      // Gray means one entry, green means a shared version that this reference already uses or a
      // project parent, yellow means a redirect, and red means versions still differ. For example,
      // a 1.0 reference whose group resolves only to 2.0 prints "1.0 => 2.0".
      if (group.Count() == 1)
      {
        WriteInColor(ConsoleColor.Gray, binaryReference.OriginalVersion);
      }
      else if (group.Select(r => r.Version).Distinct().Count() == 1)
      {
        var single = group.First();
        if (binaryReference.OriginalVersion == binaryReference.ResolvedVersion)
        {
          WriteInColor(ConsoleColor.Green, binaryReference.OriginalVersion);
        }
        else
        {
          WriteInColor(ProjectParent ? ConsoleColor.Green : ConsoleColor.Yellow, string.Format("{0} => {1}", binaryReference.OriginalVersion, single.Version));
        }
      }
      else
      {
        WriteInColor(ConsoleColor.Red, binaryReference.OriginalVersion + " => ????");
      }
      System.Console.WriteLine(")");
    }

    /// <summary>
    /// The color is not changed when IsPlain is set, and it is reset to gray rather than to the
    /// previous color.
    /// </summary>
    private void WriteInColor(ConsoleColor foregroundColor, string output)
    {
      if (!IsPlain)
      {
        System.Console.ForegroundColor = foregroundColor;
      }
      System.Console.Write(output);
      if (!IsPlain)
      {
        System.Console.ForegroundColor = ConsoleColor.Gray;
      }
    }

    protected override void WriteKey()
    {
      // The key is left out in plain mode because no colors are shown.
      if (OutputWriter.Verbosity == OutputVerbosity.Verbose && !IsPlain)
      {
        string heading = ResourceDispenser.GetString("VISUALIZER_KEY_TO_COLORS");

        System.Console.WriteLine(heading);
        System.Console.WriteLine("".PadRight(heading.Length, '='));

        WriteKeyEntry(ConsoleColor.Gray, ResourceDispenser.GetString("VISUALIZER_SINGLE_VERSION"));
        WriteKeyEntry(ConsoleColor.Green, ResourceDispenser.GetString("VISUALIZER_MULTIPLE_VERSIONS_FIXED_PROJECT_FILE"));
        WriteKeyEntry(ConsoleColor.Yellow, ResourceDispenser.GetString("VISUALIZER_MULTIPLE_VERSIONS_FIXED_BINDING_REDIRECT"));
        WriteKeyEntry(ConsoleColor.Red, ResourceDispenser.GetString("VISUALIZER_MULTIPLE_VERSIONS_NOT_RESOLVED"));
        System.Console.WriteLine();
      }
    }

    /// <summary>
    /// Prints a two-space swatch in the given background color and restores the previous background
    /// before writing the label.
    /// </summary>
    private static void WriteKeyEntry(ConsoleColor backgroundColor, string label)
    {
      var oldColor = System.Console.BackgroundColor;
      System.Console.BackgroundColor = backgroundColor;
      System.Console.Write(KEY_BLOCK);
      System.Console.BackgroundColor = oldColor;
      System.Console.WriteLine(" " + label);
    }
  }
}
