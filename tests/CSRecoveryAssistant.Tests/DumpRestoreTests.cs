using System.Text.Json.Nodes;

namespace CSRecoveryAssistant.Tests
{
    // Jobs 3 and 4: dumps in the SQL stand-in's format, restored through CommServeDR
    public class DumpRestoreTests
    {
        /// <summary>
        /// Logical names are numbered from the database name, for example CommServ_0 and
        /// CommServ_1. The folder is returned so that callers can pass it straight on as
        /// -dbdumplocation.
        /// </summary>
        static string WriteDump(string folder, string fileName, string dbName, params string[] physicalNames)
        {
            Directory.CreateDirectory(folder);
            JsonObject dump = JsonNode.Parse(File.ReadAllText(Path.Combine(Setup.Root, "stubs", "dumps", "CommServ_FULL.dmp"))).AsObject();
            dump["name"] = dbName;
            dump["files"] = new JsonArray(physicalNames.Select((p, i) => (JsonNode)new JsonObject { ["logicalName"] = dbName + "_" + i, ["physicalName"] = p }).ToArray());
            // Writing the file name into the GUID column tags each dump with where it came from.
            Setup.Table(dump, "APP_Client", 0)["GUID"] = fileName;
            File.WriteAllText(Path.Combine(folder, fileName), dump.ToJsonString());
            return folder;
        }

        /// <summary>
        /// Reads the file list left by the last restore; it fails if no restore has written
        /// CommServ.json.
        /// </summary>
        static string[] RestoredFiles(Setup setup) =>
            JsonNode.Parse(File.ReadAllText(Path.Combine(setup.Home, "sqldata", "CommServ.json")))["files"].AsArray().Select(f => (string)f["physicalName"]).ToArray();

        [Fact]
        public void Restore_TakesTheLatestDiffAndMovesItsFilesIntoTheGivenFolders()
        {
            Setup setup = new Setup();
            string dumps = Path.Combine(setup.Home, "dumps"), data = Path.Combine(setup.Home, "data"), logs = Path.Combine(setup.Home, "logs");
            // There is one FULL dump and two DIFF dumps of CommServ, plus one dump of another
            // database that must be ignored.
            foreach (string name in new[] { "CommServ_FULL.dmp", "CommServ_DIFF_1.dmp", "CommServ_DIFF_2.dmp" })
                WriteDump(dumps, name, "CommServ", @"C:\SQL\DATA\CommServ.mdf", @"C:\SQL\LOG\CommServ_log.ldf");
            WriteDump(dumps, "Other_FULL.dmp", "OtherDB", @"C:\SQL\DATA\Other.mdf", @"C:\SQL\LOG\Other_log.ldf");
            Directory.CreateDirectory(data);
            Directory.CreateDirectory(logs);
            setup.Run("-operation", "Recovery", "-dbdumplocation", dumps, "-dbfilelocation", data, "-dblogfilelocation", logs);
            Assert.Contains("Restoring database ...Done.", setup.Output);
            // The path appears between doubled single quotes, so the statement ran inside a string
            // literal.
            Assert.Contains("restore headeronly from disk = ''" + dumps + "/CommServ_DIFF_2.dmp''", setup.Journal);
            Assert.Contains("ALTER DATABASE [CommServ] SET SINGLE_USER WITH ROLLBACK IMMEDIATE", setup.Journal);
            // The CommServeDR command line appears on the error stream; the checks below require
            // that it names neither the other database nor the login password.
            Assert.Contains("CommServeDR -restore " + dumps + "/CommServ_DIFF_2.dmp", setup.Errors);
            Assert.DoesNotContain("OtherDB", setup.Errors);
            Assert.DoesNotContain("S3cret", setup.Errors);
            // Each file keeps its own name and moves into a CommServ subfolder: the data file
            // under the data folder and the log file under the log folder.
            Assert.Equal(new[] { data + "/CommServ/CommServ.mdf", logs + "/CommServ/CommServ_log.ldf" }, RestoredFiles(setup));
            Assert.True(File.Exists(logs + "/CommServ/CommServ_log.ldf"));
            Assert.Contains("SELECT name from APP_Client WHERE id=2", setup.Journal);
            // The run goes on past the restore up to the license step, whose refusal makes the
            // exit code non-zero.
            Assert.Contains("ErrorLicenseActivationRequired", setup.Output);
            Assert.NotEqual(0, setup.ExitCode);
        }

        [Fact]
        public void RestoreOnly_EndsAfterTheRestoreInTheCurrentDatabaseFolder()
        {
            Setup setup = new Setup();
            string dumps = WriteDump(Path.Combine(setup.Home, "dumps"), "CommServ_FULL.dmp", "CommServ", "/var/sql/CommServ.mdf", "/var/sql/CommServ_log.ldf");
            setup.Run("-operation", "Recovery", "-dbdumplocation", dumps, "-restoreonly");
            Assert.Equal(0, setup.ExitCode);
            Assert.Contains("User has chosen to restore database only.", setup.Output);
            Assert.DoesNotContain("DatabaseUpgrade", setup.Errors);
            // With no -dbfilelocation, both files go to the db/CommServ folder under the setup's
            // home.
            Assert.Equal(new[] { setup.Home + "/db/CommServ/CommServ.mdf", setup.Home + "/db/CommServ/CommServ_log.ldf" }, RestoredFiles(setup));
        }

        /// <summary>
        /// With only -dbfilelocation, the log file follows the data files. A folder already ending
        /// in CommServ is not nested again: "data/CommServ" gives data/CommServ/CommServ.mdf.
        /// </summary>
        [Theory]
        [InlineData("/var/opt/mssql/data/CommServ.mdf|/var/opt/mssql/data/CommServ_2.ndf|/var/opt/mssql/log/CommServ_log.ldf", "data", "data/CommServ/CommServ.mdf|data/CommServ/CommServ_2.ndf|data/CommServ/CommServ_log.ldf")]
        [InlineData(@"D:\Data\CommServ.mdf|E:\Log\CommServ_log.ldf", "data/CommServ", "data/CommServ/CommServ.mdf|data/CommServ/CommServ_log.ldf")]
        public void OptionFile_PointsEveryFileIntoTheDatabaseFolder(string dumpFiles, string dataFolder, string restoredFiles)
        {
            Setup setup = new Setup();
            string dumps = WriteDump(Path.Combine(setup.Home, "dumps"), "CommServ_FULL.dmp", "CommServ", dumpFiles.Split('|'));
            Directory.CreateDirectory(Path.Combine(setup.Home, dataFolder));
            setup.Run("-operation", "Recovery", "-dbdumplocation", dumps, "-dbfilelocation", Path.Combine(setup.Home, dataFolder), "-restoreonly");
            Assert.Equal(0, setup.ExitCode);
            Assert.Equal(restoredFiles.Split('|').Select(f => setup.Home + "/" + f), RestoredFiles(setup));
        }

        /// <summary>
        /// Per the data, DIFF_10 beats DIFF_2, so the numbers are compared as numbers. A DIFF
        /// counts only when a FULL dump is present, and otherwise every .dmp is listed. DIFF_copy
        /// and DIFF_99999999999 are passed over, and notes.txt never counts.
        /// </summary>
        [Theory]
        [InlineData("CommServ_FULL.dmp|CommServ_DIFF_1.dmp|CommServ_DIFF_10.dmp|CommServ_DIFF_2.dmp", "CommServ_DIFF_10.dmp")]
        [InlineData("CommServ_DIFF_1.dmp|Other.dmp", "CommServ_DIFF_1.dmp|Other.dmp")]
        [InlineData("CommServ_FULL.dmp|CommServ_DIFF_2.dmp|CommServ_DIFF_copy.dmp|CommServ_DIFF_99999999999.dmp", "CommServ_DIFF_2.dmp")]
        [InlineData("CommServ_FULL.dmp|Other.dmp|notes.txt", "CommServ_FULL.dmp|Other.dmp")]
        public void DumpSelection_PrefersTheLatestDiffWithItsFullDump(string files, string chosen)
        {
            // The folder name is unique per run, so theory cases do not see each other's files.
            string folder = Path.Combine(Path.GetTempPath(), "csra-dumps-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in files.Split('|'))
                File.WriteAllText(Path.Combine(folder, file), "{}");
            DatabaseRestoreInformation information = DatabaseRestoreInformation.Instance;
            // Instance is shared, so the lock keeps other code that locks it from changing the
            // location between the set and the reads.
            lock (information)
            {
                information.DatabaseDumpLocation = folder;
                Assert.True(information.ValidDump);
                // The list is sorted ordinally first, so only which files are chosen matters, not
                // their order.
                Assert.Equal(chosen.Split('|'), information.DBDumpFileList.OrderBy(f => f, StringComparer.Ordinal));
            }
        }
    }
}
