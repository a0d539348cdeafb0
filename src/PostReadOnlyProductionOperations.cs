/*
 * Runs the fixed chain of post-recovery steps for a read-only production restore, most of them
 * inherited from PostCommonOperations, and returns false at the first checked step that fails.
 */
namespace CSRecoveryAssistant
{
    public class PostReadOnlyProductionOperations : PostCommonOperations
    {
        public bool DoWork()
        {
            Logger.debug("Performing post readonly production operations");
            if (false == ForceSyncUpAtServiceStartup())
                return false;
            if (false == DisableSchedules())
                return false;
            if (false == SuspendRunningJobs())
                return false;
            if (false == EnableRestoreOnlyCSActivity())
                return false;
            if (false == SyncAdditionalRegistries())
                return false;
            if (false == SyncSQLCredentialsWithRegisteries())
                return false;
            // The MongoDB settings save is not checked, so it never stops the chain, and the CS
            // GUID replacement still runs after it.
            SaveMongoDBSettingsInCSFromRegistry();
            if (false == ReplaceCSGUID())
                return false;
            
            Logger.debug("Successfully completed post recovery operations");
            return true;
        }
    }
}
