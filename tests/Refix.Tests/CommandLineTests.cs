/*
 * Checks rfx's command line through the Rfx fixture, by exit code and printed text: without a
 * configured repository, for version and help, for faulty arguments, and for the quiet and verbose
 * switches.
 */
using Xunit;

namespace Refix.Tests
{
  public class CommandLineTests
  {
    [Fact]
    public void WithoutTheLocalRepositoryTheProgramAsksForItsConfiguration()
    {
      using (var rfx = new Rfx())
      {
        // RunProgram starts a separate process with the repository variable set to empty; the run
        // must end with code 3 and name the variable it needs.
        Assert.Equal(3, rfx.RunProgram("", "version"));
        Assert.Contains("REFIX_LOCAL_REPOSITORY", rfx.Output);
      }
    }

    [Fact]
    public void VersionPrintsTheProgramsNameAndVersion()
    {
      using (var rfx = new Rfx())
      {
        Assert.Equal(0, rfx.RunProgram(rfx.RepositoryFolder, "ver"));
        Assert.Equal("'rfx' v1.0.0.0\n", rfx.Output);
      }
    }

    [Fact]
    public void AFaultyCommandLineFailsValidation()
    {
      using (var rfx = new Rfx())
      {
        // Each faulty line must end with code 1; every Run replaces Output, so each Contains
        // checks only the text of the run just before it.
        Assert.Equal(1, rfx.Run());
        Assert.Contains("No command specified.", rfx.Output);
        Assert.Equal(1, rfx.Run("frobnicate"));
        Assert.Contains("'frobnicate' is unknown", rfx.Output);
        Assert.Equal(1, rfx.Run("version", "--bogus"));
        Assert.Contains("'--bogus' is not valid", rfx.Output);
        Assert.Equal(1, rfx.Run("view", "A", "--repository"));
        Assert.Contains("'--repository' is not valid", rfx.Output);
        Assert.Equal(1, rfx.Run("version", "--verbose", "--quiet"));
        Assert.Contains("can't be combined", rfx.Output);
      }
    }

    [Fact]
    public void HelpPrintsTheUsagePageOrOneCommandsHelp()
    {
      using (var rfx = new Rfx())
      {
        // The detailed prebuild line is absent from the plain usage page and appears once
        // --verbose is given.
        Assert.Equal(0, rfx.Run("help"));
        Assert.StartsWith("Refix 1.0.0.0\nUsage: rfx <command>", rfx.Output);
        Assert.DoesNotContain("Runs resolve, then inject.", rfx.Output);
        Assert.Equal(0, rfx.Run("--help", "fix"));
        Assert.StartsWith("Usage: rfx fix [solution] [--all]", rfx.Output);
        Assert.Equal(0, rfx.Run("help", "--verbose"));
        Assert.Contains("prebuild | pre [solution]\n      Runs resolve, then inject.", rfx.Output);
      }
    }

    [Fact]
    public void QuietAndVerboseSetWhatIsWritten()
    {
      using (var rfx = new Rfx())
      {
        rfx.AddVersion("A", "1.0.0.0");
        rfx.AddVersion("A", "2.0.0.0");
        // With --quiet nothing is printed; get prints nothing by default, and only --verbose
        // reports the find.
        Assert.Equal(0, rfx.Run("alt", "A", "1.0.0.0", "2.0.0.0", "--quiet"));
        Assert.Equal("", rfx.Output);
        Assert.Equal(0, rfx.Run("get", "A", "1.0.0.0"));
        Assert.Equal("", rfx.Output);
        Assert.Equal(0, rfx.Run("get", "A", "1.0.0.0", "--verbose"));
        Assert.Equal("The assembly was found in the local repository.\n", rfx.Output);
      }
    }
  }
}
