/*
 * Runs the recovery follow-up sequence after a restore. It combines its own steps (software cache
 * sync, DDB activity toggles, enabling schedules, resuming jobs, client reload requests) with the
 * shared steps inherited from PostCommonOperations. DoWork calls them in a fixed order and stops
 * at the first step that returns false. Most steps act only when the matching
 * DatabaseRestoreInformation option is set and otherwise return true.
 */
using System.Collections.Generic;

namespace CSRecoveryAssistant
{
    /// <summary>
    /// Class for performing DR
    /// </summary>
    public class PostRecoveryOperations : PostCommonOperations
    {
        /// <summary>
        /// Updates and Syncs Software cache information
        /// </summary>
        /// <returns></returns>
        private bool UpdateAndSyncSoftwareCacheInformation()
        {
            if (DatabaseRestoreInformation.Instance.SkipSWCacheSync)
            {
                Logger.debug("Software Cache Sync is marked for skipped");
                return true;
            }
            Logger.debug("Updating and syncing software cache information");
            // The database update runs before the sync and must succeed for the sync to start. A
            // failed sync returns false without a log line of its own here.
            if (!SQLWrapper.Instance.UpdateSoftwareCacheInformation())
            {
                Logger.error("Failed updating the software cache information in the database");
                return false;
            }
            // Now do the sync
            if (!DLLImports.SyncSoftwareCacheAndDB())
            {
                return false;
            }
            Logger.debug("Successfully updated and synced software cache information");
            return true;
        }
        /// <summary>
        /// Enables DDB Activity
        /// </summary>
        /// <returns></returns>
        private bool EnableDDBActivity()
        {
            // Enabling and disabling are separate options. DoWork calls this first, so if both are
            // set, DisableDDBActivity runs afterwards.
            if (DatabaseRestoreInformation.Instance.EnableDDBActivity) 
            {
                Logger.debug("Enabling DDB activity");
                if (!SQLWrapper.Instance.EnableDDBActivity())
                {
                    Logger.error("Failed to enable DDB activity");
                    return false;
                }
                Logger.debug("Successfully enabled DDB activity");
            }
            return true;
        }
        /// <summary>
        /// Disables DDB Activity
        /// </summary>
        /// <returns></returns>
        private bool DisableDDBActivity()
        {
            if (DatabaseRestoreInformation.Instance.DisableDDBActivity) 
            {
                Logger.debug("Disabling DDB activity");
                if (!SQLWrapper.Instance.DisableDDBActivity())
                {
                    Logger.error("Failed to disable DDB activity");
                    return false;
                }
                Logger.debug("Successfully disabled DDB activity");
            }
            return true;
        }
        /// <summary>
        /// Resumes suspended jobs
        /// </summary>
        /// <returns></returns>
        public bool ResumeSuspendedJobs()
        {
            // DoWork resumes jobs before calling SuspendRunningJobs, which during Recovery runs
            // only when SuspendAllRunningJobs is set.
            if (DatabaseRestoreInformation.Instance.ResumeAllSuspendedJobs)
            {
                Logger.debug("Resuming suspended jobs");
                if (!SQLWrapper.Instance.ResumeSuspendedJobs())
                {
                    Logger.debug("Failed to resume jobs");
                    return false;
                }
                Logger.debug("Successfully resumed jobs");
            }
            return true;
        }
        /// <summary>
        /// Enables schedules
        /// </summary>
        /// <returns></returns>
        public bool EnableSchedules()
        {
            // DoWork enables schedules before calling DisableSchedules, which during Recovery runs
            // only when DisableAllSchedules is set.
            if (DatabaseRestoreInformation.Instance.EnableAllSchedules)
            {
                Logger.debug("Enable schedules");
                if (!SQLWrapper.Instance.EnableSchedules())
                {
                    Logger.debug("Failed to enable schedules");
                    return false;
                }
                Logger.debug("Successfully enabled schedules");
            }
            return true;
        }
        /// <summary>
        /// Requests online CCS laptop clients to reload their database
        /// </summary>
        /// <returns></returns>
        public bool UpdateCCSClientDRSync()
        {
            Logger.debug("Updating Online CCS Laptop Clients to Reload CCSDb");
            // Runs on every recovery, with no option check.
            if (!SQLWrapper.Instance.SetCCSClientDRSync())
            {
                Logger.debug("Failed to create CCS LOAD Work Queue Request");
                return false;
            }
            Logger.debug("Successfully created CCS LOAD Work Queue Request");
            return true;
        }
        /// <summary>
        /// Performs the operations
        /// </summary>
        /// <returns>True for success. False otherwise</returns>
        public bool DoWork()
        {
            Logger.debug("Performing post recovery operations");

            // The software cache step runs first, and each later step starts only if every earlier
            // one returned true.
            if (!UpdateAndSyncSoftwareCacheInformation())
            {
                return false;
            }
            if (!ForceSyncUpAtServiceStartup())
            {
                return false;
            }
            if (!EnableDDBActivity())
            {
                return false;
            }
            if (!DisableDDBActivity())
            {
                return false;
            }
            if (!EnableSchedules())
            {
                return false;
            }
            if (!DisableSchedules())
            {
                return false;
            }
            if (!ResumeSuspendedJobs())
            {
                return false;
            }
            if (!SuspendRunningJobs())
            {
                return false;
            }
            if (!UpdateCCSClientDRSync())
            {
                return false;
            }
            if (!SyncAdditionalRegistries())
            {
                return false;
            }
            if (!CleanupCachedRegistries())
            {
                return false;
            }

            // Credential sync runs before the Mongo and GUID steps, so those use the
            // re-initialised connection.
            if (!SyncSQLCredentialsWithRegisteries())
            {
                return false;
            }
            // The result is ignored, so a failure here does not stop the GUID replacement.
            SaveMongoDBSettingsInCSFromRegistry();
            // Replace the CS GUID stored in the Registry with the GUID in the database
            if (!ReplaceCSGUID())
            {
                return false;
            }
            Logger.debug("Successfully completed post recovery operations");
            return true;
        }
    }
}
