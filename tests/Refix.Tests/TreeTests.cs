using Refix.Core.Structure;
using Xunit;

namespace Refix.Tests
{
  public class TreeTests
  {
    private static Rfx Solution(string alternativesOfA)
    {
      var rfx = new Rfx();
      rfx.AddVersion("A", "1.0.0.0", alternatives: alternativesOfA);
      rfx.AddVersion("A", "2.0.0.0");
      rfx.ArrangeSolution();
      return rfx;
    }

    [Fact]
    public void FindShowsTheProjectsThatUseAVersionAndWhatLeadsToIt()
    {
      using (Rfx rfx = Solution(""))
      {
        // The assembly name matches in either case; without --all, find leaves out P1 as reached
        // through P2 and shows only the direct paths.
        Assert.Equal(0, rfx.Run("find", "a", "2.0.0.0", "--plain"));
        Assert.Equal("\nVisualizing Assemblies in 'Sol.sln'\n\\--P2.csproj\n   \\--B (1.0.0.0)\n      \\--A (2.0.0.0)\n\n", rfx.Output);
        Assert.Equal(0, rfx.Run("find", "Sol.sln", "A", "1.0.0.0", "--plain"));
        Assert.Equal("\nVisualizing Assemblies in 'Sol.sln'\n\\--P1.csproj\n   \\--A (1.0.0.0)\n\n", rfx.Output);
        Assert.Equal(0, rfx.Run("find", "A", "1.0.0.0", "--plain", "--all"));
        Assert.Equal("\nVisualizing Assemblies in 'Sol.sln'\n+--P1.csproj\n|  \\--A (1.0.0.0)\n\\--P2.csproj\n   \\--P1.csproj\n      \\--A (1.0.0.0)\n\n", rfx.Output);
      }
    }

    [Fact]
    public void FindNeedsAnAssemblyAVersionAndOneSolution()
    {
      using (Rfx rfx = Solution(""))
      {
        // A missing version makes find return 1, while a solution problem (213 and 216) makes it
        // return 2.
        Assert.Equal(1, rfx.Run("find", "A"));
        Assert.Equal(2, rfx.Run("find", "Other.sln", "A", "1.0.0.0"));
        Assert.Equal("The solution file doesn't exist.\n", rfx.Output);
        rfx.WriteSolution("Other.sln", "P1");
        Assert.Equal(2, rfx.Run("find", "A", "1.0.0.0"));
        Assert.Equal("The current folder must hold exactly one solution file. Please name one.\n", rfx.Output);
      }
    }

    [Fact]
    public void VisualizeDrawsTheTreeWithTheResolvedVersions()
    {
      using (Rfx rfx = Solution("2.0.0.0"))
      {
        // The --plain option draws the tree with ASCII characters, and a resolved reference shows
        // as specified => resolved.
        Assert.Equal(0, rfx.Run("vis", "--plain", "--verbose"));
        Assert.EndsWith("\nVisualizing Assemblies in 'Sol.sln'\n"
                        + "+--P1.csproj\n|  \\--A (1.0.0.0 => 2.0.0.0)\n"
                        + "\\--P2.csproj\n   +--P1.csproj\n   |  \\--A (1.0.0.0 => 2.0.0.0)\n   \\--B (1.0.0.0)\n      \\--A (2.0.0.0)\n\n", rfx.Output);

        Assert.Equal(0, rfx.Run("visualize", "--verbose"));
        // Without --plain, the same tree is drawn with box-drawing characters and the output
        // includes a key to colors.
        Assert.Contains("└──P2.csproj\n   ├──P1.csproj\n   │  └──A (1.0.0.0 => 2.0.0.0)\n", rfx.Output);
        Assert.Contains("Key to colors\n=============\n", rfx.Output);
      }
    }

    [Fact]
    public void VisualizeMarksAConflictThatIsNotResolved()
    {
      using (Rfx rfx = Solution(""))
      {
        Assert.Equal(0, rfx.Run("visualize", "--plain"));
        Assert.Contains("No compatible set of assemblies was found for assembly 'A'.\n", rfx.Output);
        // An unresolved version shows ???? in place of the resolved one, in both projects.
        Assert.Contains("|  \\--A (1.0.0.0 => ????)\n", rfx.Output);
        Assert.Contains("      \\--A (2.0.0.0 => ????)\n", rfx.Output);
      }
    }
  
    [Fact]
    public void TheWalkPairsEachNodeAndTellsItsPositionAndWhetherAProjectHoldsIt()
    {
      var a = new BinaryReference { Name = "A" };
      var b = new BinaryReference { Name = "B", References = { new BinaryReference { Name = "C" }, new BinaryReference { Name = "D" } } };
      var solution = new Solution { Projects = { new Project { Name = "P1", References = { a } }, new Project { Name = "P2", ProjectReferences = { new Project { Name = "P1" } }, References = { b } } } };
      var recorder = new Recorder();
      solution.AcceptVisitor(recorder);
      // Traced log: P1 is not last, but P2 is; A, the only reference of P1, is last and held by a
      // project. Under P2, the P1 project reference comes before B and shows no children, because
      // that Project object has none of its own. B is last and project-held, while C and D are not
      // project-held, and D is last.
      Assert.Equal("S[P1[A*.[]]P2.[P1[]B*.[C[]D.[]]]]", recorder.Log);
    }

    /// <summary>
    /// Logs each node: * where ProjectParent is set, . where it is the last of its siblings;
    /// [ and ] are its Process and After calls.
    /// </summary>
    private class Recorder : IPositionAwareStructureVisitor
    {
      public string Log = "";

      /// <summary>
      /// Set by the walk before each Process call, so it is read there and not in the After calls.
      /// </summary>
      public Position NextPosition { get; set; }

      public bool ProjectParent { get; set; }

      public void ProcessSolution(Solution solution) { Log += "S["; }

      public void AfterProcessSolution() { Log += "]"; }

      public void ProcessProject(Project project) { Log += project.Name + (NextPosition == Position.Last ? "." : "") + "["; }

      public void AfterProcessProject() { Log += "]"; }

      public void ProcessBinaryReference(BinaryReference binaryReference)
      {
        Log += binaryReference.Name + (ProjectParent ? "*" : "") + (NextPosition == Position.Last ? "." : "") + "[";
      }

      public void AfterProcessBinaryReference() { Log += "]"; }
    }
  }
}
