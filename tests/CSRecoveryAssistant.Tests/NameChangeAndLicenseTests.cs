/*
 * Runs the program in Staging, Recovery, Maintenance and ReadOnlyProduction modes, each time in a
 * fresh scratch home. It checks which old and new client and host names reach the name change, and
 * which message and license call each refused license produces. WithDatabaseNames edits the first
 * APP_Client row before any run so the name comparison starts from those values. Each test then
 * reads Output, Errors and ExitCode from the Setup that Run returns. License files are written
 * under the setup's home before their path is passed with -license.
 */
namespace CSRecoveryAssistant.Tests
{
    // Jobs 9 and 10: the name change and the license step, which the license stand-in always refuses
    public class NameChangeAndLicenseTests
    {
        /// <summary>
        /// Rewrites name and net_hostname in row 0 of APP_Client in the new setup's CommServ
        /// database, so the next Run starts from these names.
        /// </summary>
        static Setup WithDatabaseNames(string client, string host)
        {
            Setup setup = new Setup();
            setup.ChangeDatabase(db =>
            {
                Setup.Table(db, "APP_Client", 0)["name"] = client;
                Setup.Table(db, "APP_Client", 0)["net_hostname"] = host;
            });
            return setup;
        }

        [Fact]
        public void NameChange_PassesTheOldAndNewNamesThatTheModeCallsFor()
        {
            // In Staging the database names are the old ones and the setup's own cs01 names are
            // the new ones, as the asserted error line shows.
            Setup setup = WithDatabaseNames("prodcs", "prodcs.example.com").Run("-operation", "Staging", "-skipdump");
            Assert.Contains("Doing name change ...Done", setup.Output);
            Assert.Contains("DoCommServeNameChange newClientName=[cs01] oldClientName=[prodcs] newHostName=[cs01.example.com] oldHostName=[prodcs.example.com]", setup.Errors);

            string license = Path.Combine(setup.Home, "license.xml");
            File.WriteAllText(license, "<license/>");
            // Recovery on the same setup reverses only the client names (new prodcs, old cs01),
            // while the host pair reads the same as in Staging.
            setup.Run("-operation", "Recovery", "-skipdump", "-license", license);
            Assert.Contains("DoCommServeNameChange newClientName=[prodcs] oldClientName=[cs01] newHostName=[cs01.example.com] oldHostName=[prodcs.example.com]", setup.Errors);
        }

        [Fact]
        public void NameChange_IsNotCalledWhenTheNamesMatch()
        {
            // The database names differ from the setup's cs01 only in case, and that still counts
            // as a match: no name change is logged and the run reaches the license step.
            Setup setup = WithDatabaseNames("CS01", "CS01.example.com").Run("-operation", "Staging", "-skipdump");
            Assert.DoesNotContain("DoCommServeNameChange", setup.Errors);
            Assert.Contains("Applying IP change license", setup.Output);
        }

        /// <summary>
        /// The new host is always the floating name. The old host is the database host unless that
        /// already equals the floating name; then the registry's sCSHOSTNAME is used. For example,
        /// database vip with registry cs01 gives cs01, while database prodcs with registry vip
        /// gives prodcs.
        /// </summary>
        [Theory]
        [InlineData("vip.example.com", "cs01.example.com", "cs01.example.com")]
        [InlineData("prodcs.example.com", "cs01.example.com", "prodcs.example.com")]
        [InlineData("prodcs.example.com", "vip.example.com", "prodcs.example.com")]
        public void FloatingHostName_IsTheNewHostAndChoosesTheOldOne(string databaseHost, string registryHost, string oldHost)
        {
            Setup setup = WithDatabaseNames("cs01", databaseHost);
            setup.SetRegistry("CommServe", "sCSHOSTNAME", registryHost);
            setup.Run("-operation", "Staging", "-skipdump", "-floatinghostname", "vip.example.com");
            Assert.Contains("newHostName=[vip.example.com] oldHostName=[" + oldHost + "]", setup.Errors);
        }

        /// <summary>
        /// Staging and Maintenance with no file fail while applying the IP change license, and
        /// Recovery with no file fails the installed-license check. ReadOnlyProduction fails
        /// installing the given file. A missing file, or one with a .txt name, is refused before
        /// services are stopped, so no license call is checked for those rows.
        /// </summary>
        [Theory]
        [InlineData("Staging", null, "ErrorIPChangeLicenseApplyFailed", "ApplyCSIDLicense")]
        [InlineData("Maintenance", null, "ErrorIPChangeLicenseApplyFailed", "ApplyCSIDLicense")]
        [InlineData("Recovery", null, "ErrorLicenseActivationRequired", "IsInstalledLicenseValid")]
        [InlineData("ReadOnlyProduction", "license.xml", "ErrorLicenseActivationFailed", "InstallCSLicense")]
        [InlineData("Recovery", "missing.xml", "ErrorLicenseFileDoesNotExist", null)]
        [InlineData("Recovery", "license.txt", "ErrorInvalidLicenseFile", null)]
        public void License_IsRefusedWithTheProgramsMessage(string mode, string licenseFile, string message, string licenseCall)
        {
            Setup setup = new Setup();
            List<string> args = new List<string> { "-operation", mode, "-skipdump" };
            if (licenseFile != null)
            {
                // A name starting with "missing" is left unwritten so the path passed with
                // -license does not exist.
                if (!licenseFile.StartsWith("missing"))
                    File.WriteAllText(Path.Combine(setup.Home, licenseFile), "<license/>");
                args.AddRange(new[] { "-license", Path.Combine(setup.Home, licenseFile) });
            }
            setup.Run(args.ToArray());
            Assert.NotEqual(0, setup.ExitCode);
            Assert.Contains(message, setup.Output);
            if (licenseCall == null)
                Assert.DoesNotContain("Stopping services", setup.Output);
            else
                Assert.Contains(licenseCall + " focus=[Instance001]", setup.Errors);
        }
    }
}
