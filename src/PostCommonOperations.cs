/*
 * Provides the individual follow-up steps, each returning a bool, that post-restore sequences call
 * after a database restore. Each step reads DatabaseRestoreInformation.Instance to decide whether
 * it applies, then works through the CVRegistry and SQLWrapper singletons, so registry and
 * connection state are shared with every other caller of those singletons. A step that does not
 * apply returns true. Failures are logged and returned as false rather than thrown.
 */
using System;

namespace CSRecoveryAssistant
{
    /// <summary>
    /// Class for performing common post operations
    /// </summary>
    public class PostCommonOperations
    {
        /// <summary>
        /// Forces Registry settings on CS to be syncup at services startup
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        public bool ForceSyncUpAtServiceStartup()
        {
            // Staging is skipped; every other operation type writes the key.
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Staging)
            {
                Logger.debug("Skipping enabling of force syncup at service startup for staging mode");
                return true;
            }
            Logger.debug("Enabling force syncup at service startup");
            // The registry singleton receives the key directly, and the step always returns true
            // afterwards.
            CVRegistry.Instance.CSSyncupKey = "";
            Logger.debug("Successfully enabled force syncup at service startup");
            return true;
        }
        /// <summary>
        /// Tries to suspend any of the running jobs
        /// </summary>
        /// <returns></returns>
        public bool SuspendRunningJobs()
        {
            // Staging and Maintenance always suspend jobs, regardless of the SuspendAllRunningJobs
            // option; other operation types suspend only when that option is set.
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Staging || 
                DatabaseRestoreInformation.Instance.SuspendAllRunningJobs || DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance)
            {
                Logger.debug("Suspend running jobs");
                if (!SQLWrapper.Instance.SuspendRunningJobs())
                {
                    Logger.debug("Failed to suspend running jobs");
                    return false;
                }
                Logger.debug("Successfully suspended running jobs");
            }
            return true;
        }
        /// <summary>
        /// Disables schedules
        /// </summary>
        /// <returns></returns>
        public bool DisableSchedules()
        {
            // Staging and Maintenance always disable schedules; other operation types disable them
            // only when DisableAllSchedules is set.
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Staging || 
                DatabaseRestoreInformation.Instance.DisableAllSchedules || 
                DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance)
            {
                Logger.debug("Disable schedules");
                if (!SQLWrapper.Instance.DisableSchedules())
                {
                    Logger.debug("Failed to disable schedules");
                    return false;
                }
                Logger.debug("Successfully disabled schedules");
            }
            return true;
        }
        /// <summary>
        /// Disables the username login and backend integrity check activity
        /// </summary>
        /// <returns></returns>
        public bool EnableRestoreOnlyCSActivity()
        {
            // Only Maintenance and ReadOnlyProduction pass this test; every other operation type
            // returns true untouched.
            if (DatabaseRestoreInformation.Instance.OperationType != EnumOperationType.Maintenance && DatabaseRestoreInformation.Instance.OperationType != EnumOperationType.ReadOnlyProduction)
            {
                Logger.debug("Skipping enabling of restore only activity for non-maintenance/non-ReadOnlyProduction mode");
                return true;
            }
            Logger.debug("Enable restore only activity");
            if (!SQLWrapper.Instance.EnableRestoreOnlyCSActivity())
            {
                Logger.debug("Failed to enable restore only activity");
                return false;
            }
            Logger.debug("Successfully enabled restore only activity");
            return true;
        }
        /// <summary>
        /// Sync additional Registry 
        /// </summary>
        /// <returns></returns>
        public bool SyncAdditionalRegistries()
        {
            Logger.debug("Inserting Work token to update additional setting");
            // Runs for every operation type, with no option check.
            if (!SQLWrapper.Instance.InsertWorkTokenForAdditionalRegistrySync())
            {
                Logger.error("Failed to insert Work token to update additional setting");
                return false;
            }
            Logger.debug("Successfully inserted Work token to update additional setting");
            return true;
        }

        /// <summary>
        /// Clean up cached registry after DR
        /// </summary>
        /// <returns></returns>
        public bool CleanupCachedRegistries()
        {
            // The registry call's result is returned as this step's result.
            return CVRegistry.Instance.deleteCachedInformation();
        }
        /// <summary>
        /// Runs two rounds, one for the regular login and one for the exec login. Each round reads
        /// the credential from the database, writes it to four registry values, calls
        /// SPExecuteUpdateSQLLoginCredentials, then re-initialises SQLWrapper. Failing to read a
        /// credential returns true, as the log notes a later CVD restart handles it; only a failed
        /// ReInit returns false. If the first read fails, the exec round never runs.
        /// </summary>
        public bool SyncSQLCredentialsWithRegisteries()
        {
            string login = "";
            if (!SQLWrapper.Instance.getSqlCredentials(ref login)) {
                Logger.debug("Failed to update sql credentials, CVD restart will update it");
                return true;
            }
            CVRegistry.Instance.UpdateDataBasePassword("pACCESS",login);
            CVRegistry.Instance.UpdateDataBasePassword("pDM2ACCESS", login);
            CVRegistry.Instance.UpdateDataBasePassword("pWFACCESS", login);
            CVRegistry.Instance.UpdateDataBasePassword("pCLOUDACCESS", login);
            SQLWrapper.Instance.SPExecuteUpdateSQLLoginCredentials(login);
            // ReInit follows the registry writes, so the exec credential read below goes through
            // the re-initialised connection.
            if (!SQLWrapper.Instance.ReInit()) {
                Logger.debug("Failed to reinit DB Connection, after registry updadte");
                return false;
            }
            string execLogin = "";
            if (!SQLWrapper.Instance.getSqlExecCredentials(ref execLogin)) {
                Logger.debug("Failed to get sql exec credentials, CVD restart will update it");
                return true;
            }
            CVRegistry.Instance.UpdateDataBasePassword("pEXECACCESS",execLogin);
            CVRegistry.Instance.UpdateDataBasePassword("pWFEXECACCESS", execLogin);
            CVRegistry.Instance.UpdateDataBasePassword("pDM2EXECACCESS", execLogin);
            CVRegistry.Instance.UpdateDataBasePassword("pCLOUDEXECACCESS", execLogin);
            SQLWrapper.Instance.SPExecuteUpdateSQLLoginCredentials(execLogin);
            if (!SQLWrapper.Instance.ReInit()) {
                Logger.debug("Failed to reinit DB Connection, after registry updadte");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Saves MongoDB setting in CS DB from CS Registry
        /// </summary>
        /// <returns></returns>
        public bool SaveMongoDBSettingsInCSFromRegistry()
        {
            // Set the registry values in CS database
            string nMongoPort = CVRegistry.Instance.MongoDBPort;
            // Reads port, instance and access values from the registry. When all three are
            // non-empty, they are stored in the database through
            // SPExecuteAppSetMongoConnectionString; otherwise it returns true without a database
            // call.
            string sMongoInstance = CVRegistry.Instance.MongoDBInstance;
            string pMongoAccess = CVRegistry.Instance.MongoDBAccess;
            string pDecryptedAccess = "";

            // The access value is masked as "****" in the log whenever it is non-empty.
            Logger.debug("Registry values [nMongoPort={0}] [sMongoInstance={1}] [pMongoAccess={2}].", nMongoPort, sMongoInstance, string.IsNullOrEmpty(pMongoAccess) ? "" : "****");

            AppMgrCppSharp.CVPasswordCppSharp pwdUtil = new AppMgrCppSharp.CVPasswordCppSharp();

            // ConvertV8ToV3 signals success with 1. On any other code, the failure is logged and
            // the unconverted registry value is passed to the database instead.
            int returnCode = pwdUtil.ConvertV8ToV3(pMongoAccess, ref pDecryptedAccess);
            if(returnCode != 1)
            {
                Logger.error("Failed to convert V8 password [{0}] with error code [{1}]", "****", returnCode);
                pDecryptedAccess = pMongoAccess;
            }

            if ("" != nMongoPort && "" != sMongoInstance && "" != pDecryptedAccess)
            {
                return SQLWrapper.Instance.SPExecuteAppSetMongoConnectionString(nMongoPort, sMongoInstance, pDecryptedAccess);
            }
            else
            {
                Logger.debug("MongoDB settings aren't present in the registry.");
                return true;
            }
        }

        /// <summary>
        /// Perform CS GUID replacement operation depending on the operation
        /// </summary>
        /// <returns>True for success, False otherwise</returns>
        public bool ReplaceCSGUID()
        {
            // In case of regular recovery, read CS GUID from database and replace in registry
            if ((DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Recovery)
                || (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance)
                || (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.ReadOnlyProduction))
            {
                // Maintenance and ReadOnlyProduction take the same direction as Recovery, so the
                // registry adopts the restored database's GUID.
                return ReplaceCSGUIDInRegistry();
            }

            // In case of driver recovery/staging, set the registry GUID to database
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Staging)
            {
                return ReplaceCSGUIDInDatabase();
            }

            // Any other operation type leaves both GUIDs untouched and reports success.
            return true;
        }

        /// <summary>
        /// Perform CS GUID replacement operation in the registry
        /// </summary>
        /// <returns>True for success, False otherwise</returns>
        private bool ReplaceCSGUIDInRegistry()
        {
            Logger.debug("Replacing CommServe GUID in registry from database");
            string csGUID = string.Empty;
            // The registry is written only after the read succeeds, so a failed read leaves the
            // registry GUID unchanged.
            if (!SQLWrapper.Instance.GetCommServeGUID(ref csGUID))
            {
                Logger.error("Failed to fetch CommServe GUID from database");
                return false;
            }
            try
            {
                // Any exception from the registry write is logged and converted to false, keeping
                // this step in the bool-returning chain.
                CVRegistry.Instance.CommServeGUID = csGUID;
            }
            catch (Exception ex)
            {
                Logger.error("Failed to set the CommServe GUID in the registry: {0}", ex.Message);
                return false;
            }
            Logger.debug("Successfully replaced CommServe GUID in registry from database");
            return true;
        }

        /// <summary>
        /// Perform CS GUID replacement operation in the database
        /// </summary>
        /// <returns>True for success, False otherwise</returns>
        private bool ReplaceCSGUIDInDatabase()
        {
            Logger.debug("Replacing CommServe GUID in database from registry");
            // No GUID string passes through this class; UpdateCommServeGUIDFromRegistry takes no
            // argument.
            if (!SQLWrapper.Instance.UpdateCommServeGUIDFromRegistry())
            {
                Logger.error("Failed to fetch CommServe GUID from database");
                return false;
            }
            Logger.debug("Successfully replaced CommServe GUID in database from registry");
            return true;
        }
    }
}
