/*
 * Runs the program through Setup and checks its exit code and output text. A fresh Setup already
 * holds one run's exit code and output, and each Run replaces them. Every bad command line must
 * fail with its own message before "Stopping services" is printed.
 */
namespace CSRecoveryAssistant.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void Help_PrintsUsageAndSucceeds()
        {
            Setup setup = new Setup();
            // These are asserted before any Run call, so they come from the run that the Setup
            // constructor makes.
            Assert.Equal(0, setup.ExitCode);
            Assert.Contains("Usage", setup.Output);
            setup.Run("/H");
            Assert.Equal(0, setup.ExitCode);
            Assert.Contains("-operation <operation mode>", setup.Output);
        }

        [Fact]
        public void CommandLineChecks_PrintTheirMessageAndFailBeforeAnyServiceStops()
        {
            Setup setup = new Setup();
            // empty exists with no files, dumps holds one copied dump, and missing is never
            // created, so each location check has a case.
            string empty = Directory.CreateDirectory(Path.Combine(setup.Home, "empty")).FullName;
            string dumps = Directory.CreateDirectory(Path.Combine(setup.Home, "dumps")).FullName;
            File.Copy(Path.Combine(Setup.Root, "stubs", "dumps", "CommServ_FULL.dmp"), Path.Combine(dumps, "CommServ_FULL.dmp"));
            string missing = Path.Combine(setup.Home, "missing");
            // The cases are ordered so that only the last option in each one is wrong. The unknown
            // option is echoed lower-cased as [bogus], while the bad mode keeps its case.
            var cases = new (string[] Args, string Message)[]
            {
                (new[] { "-skipdump" }, "Command option [-operation <operation mode>] not specified"),
                (new[] { "-operation", "Recovery", "-Bogus" }, "Invalid option [bogus] specified"),
                (new[] { "-operation", "Recovery", "-dbdumplocation" }, "Missing parameter for the command option [dbdumplocation]"),
                (new[] { "-operation", "Bogus", "-skipdump" }, "Invalid operation mode [Bogus] specified"),
                (new[] { "-operation", "Recovery", "-dbdumplocation", missing }, "ErrorDatabaseDumpLocationDoesNotExist"),
                (new[] { "-operation", "Recovery", "-dbdumplocation", empty }, "ErrorNoDumpPresent"),
                (new[] { "-operation", "Recovery", "-dbdumplocation", dumps, "-dbfilelocation", missing }, "ErrorDatabaseFileLocationDoesNotExist"),
                (new[] { "-operation", "Recovery", "-dbdumplocation", dumps, "-dbfilelocation", empty, "-dblogfilelocation", missing }, "ErrorDatabaseLogFileLocationDoesNotExist"),
            };
            foreach (var check in cases)
            {
                setup.Run(check.Args);
                Assert.NotEqual(0, setup.ExitCode);
                Assert.Contains(check.Message, setup.Output);
                // Checked for every case, so no validation failure may come after services begin
                // to stop.
                Assert.DoesNotContain("Stopping services", setup.Output);
            }
        }
    }
}
