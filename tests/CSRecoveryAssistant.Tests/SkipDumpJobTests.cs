/*
 * Runs the program in each mode with -skipdump on the setup's own database. It checks which steps
 * ran through their progress lines on output, the tool calls on standard error and the SQL text
 * gathered in the journal. Each test first edits CommServ.json or a registry file, then calls Run
 * once, then compares; Output and Journal therefore belong to that single run. Theories vary one
 * input per row, such as the database release, a registry flag, a stored procedure's result or a
 * command-line option.
 */
using System.Text.Json.Nodes;

namespace CSRecoveryAssistant.Tests
{
    // Jobs 5 to 10, run on the setup's current database with -skipdump
    public class SkipDumpJobTests
    {
        [Fact]
        public void AlreadyRestored_StopsServicesAndReadsNoDump()
        {
            // StandbyOff only stops services: no dump header is read, no post operations run and
            // no job statements reach the journal.
            Setup setup = new Setup().Run("-operation", "StandbyOff", "-skipdump");
            Assert.Contains("Stopping services ...Stopped.", setup.Output);
            Assert.Contains("pelvevel: services of instance [Instance001] stopped", setup.Errors);
            Assert.DoesNotContain("Initializing information from the database dump", setup.Output);
            Assert.DoesNotContain("headeronly", setup.Journal);
            Assert.DoesNotContain("Performing post", setup.Output);
            Assert.DoesNotContain("JMJobAction", setup.Journal);
        }

        /// <summary>
        /// The upgrade runs for Recovery at release 12, for Staging at 10 with
        /// nAllowStagingUpgradeServicePack 0 and for StandbyOff at 11 with it 1. It does not run
        /// for Staging at 11 with the flag 0, nor at 12 even with the flag 1.
        /// </summary>
        [Theory]
        [InlineData("Recovery", 12, "0", true)]
        [InlineData("Staging", 10, "0", true)]
        [InlineData("StandbyOff", 11, "1", true)]
        [InlineData("Staging", 11, "0", false)]
        [InlineData("Staging", 12, "1", false)]
        public void DatabaseUpgrade_FollowsModeReleaseAndRegistry(string mode, int dbRelease, string allowServicePack, bool upgraded)
        {
            Setup setup = new Setup();
            setup.ChangeDatabase(db => Setup.Table(db, "simAllGalaxyRel", 0)["release"] = dbRelease);
            setup.SetRegistry("Database", "nAllowStagingUpgradeServicePack", allowServicePack);
            setup.Run("-operation", mode, "-skipdump");
            // The upgrade tool's command line on errors and the progress line on output must both
            // agree with the expected outcome.
            Assert.Equal(upgraded, setup.Errors.Contains("DatabaseUpgrade -phasename All -instance Instance001 -productname CommServer"));
            Assert.Equal(upgraded, setup.Output.Contains("Upgrading database ...Done"));
        }

        [Fact, System.Runtime.Versioning.SupportedOSPlatform("linux")]
        public void DatabaseUpgrade_FinishesWhenTheUpgradeWritesMoreThanAPipeHolds()
        {
            Setup setup = new Setup();
            string baseHome = Path.Combine(setup.Home, "base");
            Directory.CreateDirectory(baseHome);
            string upgrade = Path.Combine(baseHome, "DatabaseUpgrade");
            // The script writes 1,000,000 zero bytes, far more than a Linux pipe buffer holds, so
            // the run only finishes if the program drains the upgrade's output while it waits. The
            // timeout of 10 seconds bounds the writer.
            File.WriteAllText(upgrade, "#!/bin/sh\ntimeout 10 head -c 1000000 /dev/zero\n");
            File.SetUnixFileMode(upgrade, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // dBASEHOME is pointed at the folder that holds this DatabaseUpgrade script, so the
            // run starts it in place of any other.
            setup.SetRegistry("Base", "dBASEHOME", baseHome);
            setup.Run("-operation", "Recovery", "-skipdump");
            Assert.Contains("Upgrading database ...Done", setup.Output);
        }

        [Fact]
        public void ConfigurationSync_WritesRegistryValuesIntoTheDatabase()
        {
            // Recovery's sync writes values taken from the registry and the home, such as the
            // database and job result paths, the client password and the web console URL built
            // from the cs01 host.
            Setup setup = new Setup().Run("-operation", "Recovery", "-skipdump");
            Assert.Contains("Synchronizing configuration between CommServe and restored database ...Done.", setup.Output);
            string journal = setup.Journal;
            Assert.Contains("UPDATE PatchUpdateAgentInfo SET inSyncWithCS=0", journal);
            Assert.Contains("DECLARE @dllPath NVARCHAR(256) = '" + setup.Home + "/db'", journal);
            Assert.Contains("UPDATE APP_client SET client_password = 'clientS3cret' WHERE id = 2", journal);
            Assert.Contains("SET value = '0' WHERE name = 'ROMSStatus'", journal);
            Assert.Contains("UPDATE APP_client SET jobResultDir = '" + setup.Home + "/jobresults' WHERE id = 2", journal);
            Assert.Contains("attrVal = 'http://cs01.example.com/webconsole'", journal);
            Assert.Contains("EXEC SimFixCSClientInImportedDB  0", journal);
        }

        /// <summary>
        /// A negative crossOS stands for the procedure returning no rows. Only one row with crossOS
        /// 0 and error 0 lets both the sync and the post recovery operations go on.
        /// </summary>
        [Theory]
        [InlineData(0, 0, true)]
        [InlineData(0, 5, false)]
        [InlineData(1, 0, false)]
        [InlineData(-1, 0, false)]
        public void CrossOSCheck_AcceptsOnlyASameOSRestore(int crossOS, int error, bool accepted)
        {
            Setup setup = new Setup();
            // Replaces the recorded result of SimFixCSClientInImportedDB with an empty array or
            // one row.
            setup.ChangeDatabase(db => db["procedures"]["SimFixCSClientInImportedDB"] = crossOS < 0 ? new JsonArray()
                : new JsonArray(new JsonObject { ["crossOS"] = crossOS, ["error"] = error, ["errorString"] = "error text" }));
            setup.Run("-operation", "Recovery", "-skipdump");
            Assert.Equal(accepted, setup.Output.Contains("Synchronizing configuration between CommServe and restored database ...Done."));
            Assert.Equal(accepted, setup.Output.Contains("Performing post recovery operations"));
        }

        [Fact]
        public void RecoveryPostOperations_SyncCacheRegistryCredentialsAndGUID()
        {
            Setup setup = new Setup();
            // The GUID set here must come back in both the CommServe and Machines/cs01 registry
            // keys.
            setup.ChangeDatabase(db => Setup.Table(db, "APP_Client", 0)["GUID"] = "DB-GUID-0001");
            setup.Run("-operation", "Recovery", "-skipdump");
            Assert.Contains("Performing post recovery operations ...Done", setup.Output);
            Assert.Contains("SyncCacheAndDB_2 focus=[Instance001] cacheValid=[1] syncUpMode=[3]", setup.Errors);
            string journal = setup.Journal;
            Assert.Contains("UPDATE GXGlobalParam SET value = '" + setup.Home + "/swcache' WHERE name='Patch Directory'", journal);
            Assert.Contains("EXEC APPCCSDRSetClientLOADState", journal);
            Assert.Contains("INSERT INTO APP_WorkQueueRequest", journal);
            Assert.Contains("EXEC UpdateSQLLoginCredentials '11sqladmin_cvS3cret'", journal);
            Assert.Contains("EXEC AppSetMongoConnectionString 2, N'27017', N'localhost', N'mongoS3cret'", journal);
            Assert.DoesNotContain("JMJobInfo", journal);
            // sCSSyncupKey ends empty, the cache's hostnameListCRC32 is removed, and both access
            // passwords in the Database key take the value sent to UpdateSQLLoginCredentials.
            Assert.Equal("", setup.Registry("CommServe", "sCSSyncupKey"));
            Assert.Null(setup.Registry("__Cache", "hostnameListCRC32"));
            Assert.Equal("11sqladmin_cvS3cret", setup.Registry("Database", "pDM2ACCESS"));
            Assert.Equal("11sqladmin_cvS3cret", setup.Registry("Database", "pCLOUDEXECACCESS"));
            Assert.Equal("DB-GUID-0001", setup.Registry("CommServe", "sCSGUID"));
            Assert.Equal("DB-GUID-0001", setup.Registry("Machines/cs01", "sGUID"));
        }

        /// <summary>
        /// Each option must put the sent fragment into the journal and keep the notSent one out; an
        /// empty sent is found in any journal. The rows also show options matched regardless of
        /// case (-DisableAllSchedules) and with a slash prefix (/suspendalljobs). The two DDB
        /// activity options differ only in the fifth value of the VALUES list, 2 for enable and 1
        /// for disable.
        /// </summary>
        [Theory]
        [InlineData("-skipswcachesync", "", "Patch Directory")]
        [InlineData("-enableddbactivity", "VALUES (1,1,0,100,2,1,0,0,0,0,1)", "VALUES (1,1,0,100,1,")]
        [InlineData("-disableddbactivity", "VALUES (1,1,0,100,1,1,0,0,0,0,1)", "VALUES (1,1,0,100,2,")]
        [InlineData("-enableallschedules", "SET action=2 WHERE clientId=1 AND appType=0 AND opType=28", "SET action=1 WHERE clientId=1 AND appType=0 AND opType=28")]
        [InlineData("-DisableAllSchedules", "SET action=1 WHERE clientId=1 AND appType=0 AND opType=28", "SET action=2 WHERE clientId=1 AND appType=0 AND opType=28")]
        [InlineData("-resumealljobs", "UPDATE JMJobInfo SET state = 1, displayState = 1 WHERE state = 5", "SET state=5")]
        [InlineData("/suspendalljobs", "UPDATE JMJobInfo SET state=5, displayState=5", "SET state = 1")]
        public void RecoveryOptions_ChangeWhatIsSent(string option, string sent, string notSent)
        {
            Setup setup = new Setup().Run("-operation", "Recovery", "-skipdump", option);
            Assert.Contains("Performing post recovery operations ...Done", setup.Output);
            Assert.Contains(sent, setup.Journal);
            Assert.DoesNotContain(notSent, setup.Journal);
            // Only -skipswcachesync removes the SyncCacheAndDB_2 call.
            Assert.Equal(option != "-skipswcachesync", setup.Errors.Contains("SyncCacheAndDB_2"));
        }

        /// <summary>
        /// Fragments every Staging run must send. The CRLF in one entry is turned into LF on both
        /// sides before comparing, so the check holds whichever line ending the program writes.
        /// </summary>
        static readonly string[] StagingStatements =
        {
            "password = 'ADMIN_PASSWORD_PLACEHOLDER'", "UPDATE NTNotificationRule SET status = status | 1", "opType=28 AND mediaAgentID=1",
            "UPDATE JMJobAction SET action = 1 WHERE appType = 0 AND opType = 4", "UPDATE MMHost SET MmHostEnabled = 0",
            "UPDATE WF_Definition SET flags = flags | 1", "UPDATE App_ClientCerts SET status=1", "DELETE FROM APP_CACerts",
            "net_hostname=net_hostname + '_disabled' where id > 2", "client_password='CLIENT_PASSWORD_PLACEHOLDER' where id > 2 \r\nIF",
            "VALUES (1,1,0,1,1,1,0,0,0,0,1)", "UPDATE JMJobInfo SET state=5", "DOWNLOAD_CENTER_URL",
        };

        [Fact]
        public void StagingPostOperations_DisableTheCopyAndKeepTheSetupsGUID()
        {
            Setup setup = new Setup();
            // Row 0 of GXGlobalParam is given a URL on another host, so the replacement of
            // old.example.com by cs01.example.com in WebConsoleURL can be checked.
            setup.ChangeDatabase(db => Setup.Table(db, "GXGlobalParam", 0)["value"] = "https://old.example.com:443/webconsole");
            setup.Run("-operation", "Staging", "-skipdump");
            Assert.Contains("Performing post staging operations ...Done", setup.Output);
            string journal = setup.Journal.Replace("\r\n", "\n");
            foreach (string statement in StagingStatements)
                Assert.Contains(statement.Replace("\r\n", "\n"), journal);
            Assert.Contains("EXEC CSRAPerformOperations 1", journal);
            Assert.Contains("SET value = REPLACE(value, 'old.example.com', 'cs01.example.com') WHERE name = 'WebConsoleURL'", journal);
            Assert.Contains("UPDATE APP_Client SET GUID = '11111111-2222-3333-4444-555555555555' WHERE id = 2", journal);
            // The opType NOT IN (5,1) exception belongs to Maintenance and ReadOnlyProduction and
            // must be absent here.
            Assert.DoesNotContain("opType NOT IN (5,1)", journal);
            // Staging leaves sCSSyncupKey at 1, where Recovery and Maintenance leave it empty.
            Assert.Equal("1", setup.Registry("CommServe", "sCSSyncupKey"));
        }

        [Fact]
        public void MaintenancePostOperations_KeepTheirExceptionsAndTheGivenGroups()
        {
            // Group names arrive as one comma-separated argument; the single quote in g'2 must
            // come back doubled inside each IN list.
            Setup setup = new Setup().Run("-operation", "Maintenance", "-skipdump", "-groupname", "g1,g'2");
            Assert.Contains("Performing post staging operations ...Done", setup.Output);
            string journal = setup.Journal;
            // Maintenance passes 3 to CSRAPerformOperations where Staging passes 1, yet prints the
            // same post staging progress line.
            Assert.Contains("EXEC CSRAPerformOperations 3", journal);
            Assert.Contains("where id > 2 and id not in \n(select ga.clientid from APP_ClientGroupAssoc ga, APP_ClientGroup cg where cg.name IN ('g1','g''2')", journal.Replace("\r\n", "\n"));
            Assert.Contains("AND id NOT IN \n(SELECT ga.clientid FROM APP_ClientGroupAssoc ga, APP_ClientGroup cg WHERE cg.name IN ('g1','g''2')", journal.Replace("\r\n", "\n"));
            Assert.Contains("opType NOT IN (5,1)", journal);
            Assert.Contains("UPDATE JMJobInfo SET state=5", journal);
            // These Staging fragments (admin password, MMHost, certificates, the opType 4 action
            // and the schedule VALUES row) must not be sent in Maintenance.
            foreach (string skipped in new[] { "ADMIN_PASSWORD_PLACEHOLDER", "opType = 4", "MMHost", "App_ClientCerts", "APP_CACerts", "VALUES (1,1,0,1,1,1" })
                Assert.DoesNotContain(skipped, journal);
            Assert.Equal("", setup.Registry("CommServe", "sCSSyncupKey"));
        }

        [Fact]
        public void ReadOnlyProductionPostOperations_RunTheirShortSet()
        {
            Setup setup = new Setup();
            // ReadOnlyProduction copies this database GUID to sCSGUID, as Recovery does, but sends
            // none of the cache path, admin password, certificate, schedule or job statements.
            setup.ChangeDatabase(db => Setup.Table(db, "APP_Client", 0)["GUID"] = "DB-GUID-0002");
            setup.Run("-operation", "ReadOnlyProduction", "-skipdump");
            Assert.Contains("Performing post readOnlyProduction operations ...Done", setup.Output);
            string journal = setup.Journal;
            foreach (string sent in new[] { "opType NOT IN (5,1)", "INSERT INTO APP_WorkQueueRequest", "EXEC AppSetMongoConnectionString" })
                Assert.Contains(sent, journal);
            foreach (string skipped in new[] { "Patch Directory", "ADMIN_PASSWORD_PLACEHOLDER", "APP_CACerts", "opType=28", "JMJobInfo" })
                Assert.DoesNotContain(skipped, journal);
            Assert.Equal("DB-GUID-0002", setup.Registry("CommServe", "sCSGUID"));
        }
    }
}
