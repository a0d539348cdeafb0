using System.Runtime.InteropServices;
using SqlServerStandIn;

namespace CSRecoveryAssistant.Tests
{
    // Job 11 lies behind the license step, which always refuses: the converter runs in-process on
    // the laid-out setup, as CommandLineHandler.Execute drives it.
    public class ClusterConversionTests
    {
        [Fact]
        public void Conversion_IsChosenFromTheOptionAndTheRestoredDatabase()
        {
            Setup setup = new Setup();
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "..", "..", "galaxy_vm"), "GALAXY_VM=Instance001\n");
            Environment.SetEnvironmentVariable("CSRA_REGISTRY", Path.Combine(setup.Home, "registry"));
            Environment.SetEnvironmentVariable("CSRA_SQL_DATA", Path.Combine(setup.Home, "sqldata"));
            Environment.SetEnvironmentVariable("CSRA_LOG_DIR", Path.Combine(setup.Home, "log"));
            // Port 0 lets the system pick a free port, so the Port read below is only meaningful
            // after Start has bound the listener.
            TdsServer server = new TdsServer(0, "sqladmin_cv", "S3cret");
            server.Start();
            setup.SetRegistry("Database", "sINSTANCE", "127.0.0.1," + server.Port);
            string log = Path.Combine(setup.Home, "log", "application.log");

            // Without the install manager's entry points, each conversion fails rather than passing as done
            bool installManagerMissing = true;
            // The lambda captures installManagerMissing, so clearing it below changes later
            // resolutions; returning IntPtr.Zero hands the name back to the runtime's default
            // loading.
            NativeLibrary.SetDllImportResolver(typeof(DLLImports).Assembly, (name, assembly, path) =>
                name == "libCVInstallManager.so" && installManagerMissing ? NativeLibrary.Load("libc.so.6") : IntPtr.Zero);
            foreach (string clustered in new[] { "0", "1" })
            {
                // The value goes into attrVal of row 0, and the converter is only built after the
                // change, so its check sees the new value.
                setup.ChangeDatabase(db => Setup.Table(db, "APP_ClientProp", 0)["attrVal"] = clustered);
                ClusterNonClusterConverter failing = new ClusterNonClusterConverter { ConvertToCluster = clustered == "0", ConvertToNonCluster = clustered == "1", PhysicalNode1 = "n1.example.com" };
                failing.CheckClusterNonClusterConversionRequired();
                Assert.False(failing.DoWork());
                Assert.Equal(EnumClusterConversionProgressState.Failed, failing.ConversionState);
            }
            installManagerMissing = false;

            // The mode comes from the option and the stored value together: for example, "1" with
            // ToCluster gives ClusterToCluster, while ToNonCluster on "0" needs nothing.
            var cases = new (string Clustered, bool ToCluster, bool ToNonCluster, EnumClusterNonClusterConversionMode Mode)[]
            {
                ("0", true, false, EnumClusterNonClusterConversionMode.NonClusterToCluster),
                ("1", true, false, EnumClusterNonClusterConversionMode.ClusterToCluster),
                ("1", false, true, EnumClusterNonClusterConversionMode.ClusterToNonCluster),
                ("0", false, true, EnumClusterNonClusterConversionMode.NotRequired),
                ("1", false, false, EnumClusterNonClusterConversionMode.NotRequired),
            };
            foreach (var check in cases)
            {
                setup.ChangeDatabase(db => Setup.Table(db, "APP_ClientProp", 0)["attrVal"] = check.Clustered);
                // The log is removed each time, so the node check below sees only this case's
                // lines.
                File.Delete(log);
                ClusterNonClusterConverter converter = new ClusterNonClusterConverter { ConvertToCluster = check.ToCluster, ConvertToNonCluster = check.ToNonCluster };
                converter.CheckClusterNonClusterConversionRequired();
                // The nodes are set after the check and before DoWork; only to-cluster runs log
                // them.
                converter.PhysicalNode1 = "n1.example.com";
                converter.PhysicalNode2 = "n2.example.com";
                Assert.Equal(check.Mode, converter.ConversionMode);
                Assert.True(converter.DoWork());
                string logged = File.Exists(log) ? File.ReadAllText(log) : "";
                Assert.Equal(check.ToCluster, logged.Contains("Nodes sent as argument : [n1.example.com,n2.example.com]"));
                // NotRequired cases never start, and every other case ends Stopped.
                Assert.Equal(check.Mode == EnumClusterNonClusterConversionMode.NotRequired ? EnumClusterConversionProgressState.NotStarted : EnumClusterConversionProgressState.Stopped, converter.ConversionState);
            }

            // A CommServe without the Virtual Client property is not clustered
            setup.ChangeDatabase(db => db["tables"]["APP_ClientProp"].AsArray().Clear());
            ClusterNonClusterConverter standalone = new ClusterNonClusterConverter { ConvertToCluster = true };
            Assert.True(standalone.CheckClusterNonClusterConversionRequired());
            Assert.Equal(EnumClusterNonClusterConversionMode.NonClusterToCluster, standalone.ConversionMode);
        }
    }
}
