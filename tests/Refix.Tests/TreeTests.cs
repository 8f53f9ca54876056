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
        Assert.Equal(0, rfx.Run("vis", "--plain", "--verbose"));
        Assert.EndsWith("\nVisualizing Assemblies in 'Sol.sln'\n"
                        + "+--P1.csproj\n|  \\--A (1.0.0.0 => 2.0.0.0)\n"
                        + "\\--P2.csproj\n   +--P1.csproj\n   |  \\--A (1.0.0.0 => 2.0.0.0)\n   \\--B (1.0.0.0)\n      \\--A (2.0.0.0)\n\n", rfx.Output);

        Assert.Equal(0, rfx.Run("visualize", "--verbose"));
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
        Assert.Contains("|  \\--A (1.0.0.0 => ????)\n", rfx.Output);
        Assert.Contains("      \\--A (2.0.0.0 => ????)\n", rfx.Output);
      }
    }
  }
}
