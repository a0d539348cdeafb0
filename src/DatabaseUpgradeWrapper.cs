/*
 * Decides whether databases need an upgrade and, if so, runs the external DatabaseUpgrade program
 * on each of them in ApplicationDefines.SupportedDatabases order. The list comes from the dump
 * information the restore step published or, if that is empty, from the supported databases
 * SQLWrapper finds installed. DoWork sets DBUpgradeState to Running, then to Stopped on success or
 * Failed at the first database whose upgrade fails. When CheckUpgradeNeeded says no, it sets
 * Stopped and returns true without running anything.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CSRecoveryAssistant
{
    public class DatabaseUpgradeWrapper : ViewModelBase
    {
        private EnumDatabaseUpgradeState m_DBUpgradeState;
        public EnumDatabaseUpgradeState DBUpgradeState
        {
            get { return m_DBUpgradeState; }
            set
            {
                m_DBUpgradeState = value;
                OnPropertyChanged("DBUpgradeState");
            }
        }

        /// <summary>
        /// Moves restored names found in SupportedDatabases to the front in SupportedDatabases
        /// order, keeping other names after them. With supported A, B, C and restored C, X, A, B: C
        /// stays at 0, B moves to the front, then A, giving A, B, C, X. Moved entries take the
        /// SupportedDatabases spelling.
        /// </summary>
        private void OrderDatabaseForUpgrade(ref List<string> restoredDBs)
        {
            for (int i= ApplicationDefines.SupportedDatabases.Length -1; i >= 0; i--)
            {
                int index = restoredDBs.FindIndex(n => n.Equals(ApplicationDefines.SupportedDatabases[i], StringComparison.OrdinalIgnoreCase));
                // index > 0 leaves an entry already at the front in place; every later move
                // inserts ahead of it, so the final order still follows SupportedDatabases.
                if(index > 0)
                {
                    restoredDBs.RemoveAt(index);
                    restoredDBs.Insert(0, ApplicationDefines.SupportedDatabases[i]);
                }
            }
        }
        private bool UpgradeDatabase()
        {
            string baseHome = CVRegistry.Instance.BaseHome;
            string csUpgradeDir = Path.Combine(baseHome, "DBUpgrade");
            string logDir = CVRegistry.Instance.LogFiles;
            string backupDir = CVRegistry.Instance.JobResultsDir;
            string dbUpgradeExe = Path.Combine(baseHome, "./DatabaseUpgrade");
            
            List<string> restoredDBs = new List<string>();
            foreach (KeyValuePair<string,string> kvp in DatabaseRestoreInformation.Instance.DumpInformation)
            {
                restoredDBs.Add(kvp.Key);
            }
           
            // An empty list means nothing was restored in this run, so the installed supported
            // databases are upgraded instead.
            if (restoredDBs.Count <= 0)
            {
                Logger.debug("No database has been upgraded in this session. Identifying the installed databases.");
                SQLWrapper.Instance.GetInstalledSupportDatabases(ref restoredDBs);
            }

            OrderDatabaseForUpgrade(ref restoredDBs);

            foreach (string restoredDB in restoredDBs)
            {
                string dbName = string.Empty;
                Logger.debug("Upgrading database {0}", restoredDB);
                // Compared case-insensitively: CommServ is passed to the upgrade program as
                // product name CommServer, and any other name passes unchanged.
                if (string.Compare(restoredDB, "CommServ", true) == 0)
                {
                    dbName = "CommServer";
                }
                else
                {
                    dbName = restoredDB;
                }

                string args = string.Format("-phasename All -instance {0} -productname {1} -oemId 1 -DBUpgradeDir \"{2}\" -DBBackupDir \"{3}\" -log \"{4}\" ", ProductDetails.Instance.InstanceName, dbName, csUpgradeDir, backupDir, logDir);
                Logger.debug("Launching {0} {1}", dbUpgradeExe, args);
                if (!UtilAPIs.ExecuteProcess(dbUpgradeExe, args, true, 0, 101))
                {
                    Logger.error("Failed upgrading database {0}. Check DatabaseUpgrade.log for more information", restoredDB);
                    return false;
                }
                Logger.debug("Successfully upgraded database {0}", restoredDB);
            }

            return true;
        }

        /// <summary>
        /// Recovery, Maintenance and ReadOnlyProduction always upgrade. Otherwise the major version
        /// is the part of ProductVersion before the first dot, so for 11.32.5 it is 11. A database
        /// release of 10 then upgrades, 11 upgrades only when AllowStagingUpgradeServicePack is 1,
        /// and 12 does not. A failed release lookup means no upgrade.
        /// </summary>
        private bool CheckUpgradeNeeded()
        {
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Recovery ||
                DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance ||
                DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.ReadOnlyProduction)
            {
                return true;
            }

            // remove minor versions
            string[] versionArray = CVRegistry.Instance.ProductVersion.Split('.');
            if (versionArray.Length == 0)
            {
                return false;
            }

            // A non-numeric first segment makes Convert.ToInt32 throw, which is not caught here.
            int setupVersion = Convert.ToInt32(versionArray[0]);
            
            int dbRelease = 0;
            if(!SQLWrapper.Instance.GetCurrentDBRelease(ref dbRelease))
            {
                return false;
            }

            if (dbRelease < setupVersion)
            {
                Logger.debug("The current setup release [{0}] is lesser than the restored database release [{1}]", setupVersion, dbRelease);
                Logger.debug("The database(s) restored will be upgraded");
                return true;
            }

            int allowStagingSPUpgrade = CVRegistry.Instance.AllowStagingUpgradeServicePack;
            if(dbRelease == setupVersion && allowStagingSPUpgrade == 1)
            {
                Logger.debug("The reg key is present to allow service pack upgrade in staging mode.");
                Logger.debug("The database(s) restored will be upgraded");
                return true;
            }

            return false;
        }
        
        public bool DoWork()
        {
            if (!CheckUpgradeNeeded())
            {
                DBUpgradeState = EnumDatabaseUpgradeState.Stopped;
            }

            if(DBUpgradeState == EnumDatabaseUpgradeState.Stopped)
            {
                return true;
            }

            DLLImports.WriteToConsole("Upgrading database ...");
            DBUpgradeState = EnumDatabaseUpgradeState.Running;

            if (!UpgradeDatabase())
            {
                DLLImports.WriteToConsoleLine("Failed.");
                DBUpgradeState = EnumDatabaseUpgradeState.Failed;
                return false;
            }

            DLLImports.WriteToConsoleLine("Done");
            DBUpgradeState = EnumDatabaseUpgradeState.Stopped;
            return true;
        }
    }
}
