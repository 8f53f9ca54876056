/*
 * Runs resolve and prebuild on small solutions built by the Rfx fixture and checks the exit code,
 * the written text and the generated .refix files: an alternative applied, the highest fitting
 * version with a binding redirect, failures on conflicts or missing entries, and clean undoing
 * prebuild.
 */
using System.IO;
using Xunit;

namespace Refix.Tests
{
  public class ResolveTests
  {
    private const string ResolvedA = "<Reference Include=\"A, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null\">\n      <ResolvedVersion>2.0.0.0</ResolvedVersion>";

    [Fact]
    public void ResolveAppliesAnAlternativeThatALaterRoundNeeds()
    {
      using (var rfx = new Rfx())
      {
        rfx.AddVersion("A", "1.0.0.0", alternatives: "2.0.0.0");
        rfx.AddVersion("A", "2.0.0.0");
        rfx.ArrangeSolution();

        Assert.Equal(0, rfx.Run("res", "--verbose"));
        Assert.Contains("Round 2.\nConflicting versions for Assembly 'A'.\nVersion mapping for 'A' from '1.0.0.0' to '2.0.0.0' applied.\n", rfx.Output);
        Assert.Contains("The assembly analysis required 3 rounds.\n", rfx.Output);
        Assert.Contains(ResolvedA, rfx.Read("P1/P1.csproj.refix"));
        Assert.Contains("<ResolvedVersion>1.0.0.0</ResolvedVersion>", rfx.Read("P2/P2.csproj.refix"));
        Assert.DoesNotContain("AssemblyBindingRedirect", rfx.Read("P2/P2.csproj.refix"));
      }
    }

    [Fact]
    public void ResolveChoosesTheHighestFittingVersionAndRedirectsTheDependencies()
    {
      using (var rfx = new Rfx())
      {
        rfx.ArrangeSolutionWithThreeVersionsOfA();

        Assert.Equal(0, rfx.Run("resolve"));
        Assert.Contains("<ResolvedVersion>3.0.0.0</ResolvedVersion>", rfx.Read("P1/P1.csproj.refix"));
        Assert.Contains("<AssemblyBindingRedirect Include=\"A, Version=2.0.0.0, Culture=neutral, PublicKeyToken=null\">\n      <ResolvedVersion>3.0.0.0</ResolvedVersion>",
                        rfx.Read("P2/P2.csproj.refix"));
      }
    }

    [Fact]
    public void ResolveWritesNothingWhereNoVersionSettlesAConflict()
    {
      using (var rfx = new Rfx())
      {
        rfx.AddVersion("A", "1.0.0.0", alternatives: "3.0.0.0");
        rfx.AddVersion("A", "2.0.0.0", alternatives: "4.0.0.0");
        rfx.AddVersion("A", "3.0.0.0");
        rfx.ArrangeSolution();

        Assert.Equal(2, rfx.Run("resolve"));
        Assert.Equal("No compatible set of assemblies was found for assembly 'A'.\n"
                     + "Assemblies with conflicting dependencies to 'A-v1.0.0.0' were found.\n"
                     + "Assemblies with conflicting dependencies to 'A-v2.0.0.0' were found.\n", rfx.Output);
        Assert.False(File.Exists(Path.Combine(rfx.Folder, "P1", "P1.csproj.refix")));
      }
    }

    [Fact]
    public void ResolveReportsAMissingAssemblyOrVersion()
    {
      using (var rfx = new Rfx())
      {
        // A is not in the repository at all; the failure is still printed under --quiet.
        rfx.WriteProject("P1", "A/1.0.0.0");
        rfx.WriteSolution("Sol.sln", "P1");
        Assert.Equal(2, rfx.Run("resolve", "--quiet"));
        Assert.Equal("The assembly 'A' was not found in the repository.\n", rfx.Output);

        rfx.AddVersion("A", "1.0.0.0", "B/1.0.0.0");
        rfx.AddVersion("B", "2.0.0.0");
        Assert.Equal(2, rfx.Run("resolve"));
        Assert.Equal("No version '1.0.0.0' for assembly 'B' was found in repository.\n", rfx.Output);
        Assert.False(File.Exists(Path.Combine(rfx.Folder, "P1", "P1.csproj.refix")));
      }
    }

    [Fact]
    public void PrebuildResolvesAndInjectsAndCleanUndoesIt()
    {
      using (var rfx = new Rfx())
      {
        rfx.AddVersion("A", "1.0.0.0", alternatives: "2.0.0.0");
        rfx.AddVersion("A", "2.0.0.0");
        rfx.ArrangeSolution();
        // The text of every file outside the repository before prebuild runs.
        string before = rfx.Snapshot();

        Assert.Equal(0, rfx.Run("pre"));
        Assert.Contains(ResolvedA, rfx.Read("P1/P1.csproj.refix"));
        Assert.Contains("A, Version=2.0.0.0", rfx.Read("P1/P1.csproj"));
        Assert.Equal("A 2.0.0.0", rfx.Read(".refix/A.dll"));

        // clean --all must restore every file's text and remove every added file, which the equal
        // snapshots prove.
        Assert.Equal(0, rfx.Run("clean", "--all"));
        Assert.Equal(before, rfx.Snapshot());
      }
    }
  }
}
