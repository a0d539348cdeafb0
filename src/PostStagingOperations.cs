/*
 * Prepares a restored CommServe database for staging or maintenance use by running a long, fixed
 * sequence of database changes, most through SQLWrapper and some inherited from
 * PostCommonOperations. DoWork calls each step in order and returns false at the first checked one
 * that reports failure, so later steps are not attempted. Many steps read the shared
 * DatabaseRestoreInformation singleton. In Maintenance mode several of them skip their work and
 * report success, while two narrow their change to spare a named client group.
 */
using System;

namespace CSRecoveryAssistant
{
    public class PostStagingOperations : PostCommonOperations
    {
        /// <summary>
        /// Maintenance mode returns before the registry check, so the password is never changed
        /// there. Otherwise AllowUpdateAdminPassword, converted to a bool, must be true for
        /// SQLWrapper to run the update, and a skip in either case counts as success.
        /// </summary>
        bool UpdateAdminPassword()
        {
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance)
            {
                Logger.debug("Skipping Update admin password for maintenance mode");
                return true;
            }
            Logger.debug("Update admin password");
            if (System.Convert.ToBoolean(CVRegistry.Instance.AllowUpdateAdminPassword) == false)
            {
                Logger.debug("Skipping admin password update as per registry hook");
                return true;
            }
            if ( false == SQLWrapper.Instance.UpdateAdminPassword() )
            {
                Logger.error("Failed to update admin password");
                return false;
            }
            Logger.debug("Successfully updated admin password");
            return true;
        }
        bool ExecuteCSRAPerformOperations()
        {
            // The enum is cast to its integer value and passed to SQL, so renumbering or
            // reordering EnumOperationType changes what the database call receives.
            int iOperationType = (int)DatabaseRestoreInformation.Instance.OperationType;
            Logger.debug("Executing CSRAPerformOperations {0}", iOperationType);
            if (false == SQLWrapper.Instance.ExecuteCSRAPerformOperations(iOperationType))
            {
                Logger.error("Failed to execute CSRAPerformOperations");
                return false;
            }
            // Only the log text depends on the mode here, since the SQL call above ran the same
            // way for both modes, with the mode carried in its argument.
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance)
            {
                Logger.debug("Maintenance Mode: Skipping reset of various passwords");
            }
            else
            {
                Logger.debug("Successfully resetted all passwords");
            }
            Logger.debug("Successfully resetted mail server information");
            Logger.debug("Successfully resetted emails");
            return true;
        }
        /// <summary>
        /// Unlike UpdateAdminPassword, this step and every one after it logs failures at debug
        /// level, not error level.
        /// </summary>
        bool DisableAlerts()
        {
            Logger.debug("Disable alerts");
            if (false == SQLWrapper.Instance.DisableAlerts())
            {
                Logger.debug("Failed to disable alerts");
                return false;
            }
            Logger.debug("Successfully disabled alerts");

            return true;
        }
        /// <summary>
        /// Clients, MediaAgents, certificates and all-activity disabling are skipped in Maintenance
        /// mode, while alerts and workflows are disabled in every mode.
        /// </summary>
        bool DisableClients()
        {
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance)
            {
                Logger.debug("Skipping disabling of clients for maintenance mode");
                return true;
            }
            Logger.debug("Disable clients");
            if (false == SQLWrapper.Instance.DisableClients())
            {
                Logger.debug("Failed to disable clients");
                return false;
            }
            Logger.debug("Successfully disabled clients");
            return true;
        }
        bool DisableMediaAgents()
        {
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance)
            {
                Logger.debug("Skipping disabling of MediaAgents for maintenance mode");
                return true;
            }
            Logger.debug("Disable MediaAgents");
            if (false == SQLWrapper.Instance.DisableMediaAgents())
            {
                Logger.debug("Failed to disable MediaAgents");
                return false;
            }
            Logger.debug("Successfully disabled MediaAgents");
            return true;
        }
        bool DisableWorkflows()
        {
            Logger.debug("Disable Workflows");
            if (false == SQLWrapper.Instance.DisableWorkflows())
            {
                Logger.debug("Failed to disable Workflows");
                return false;
            }
            Logger.debug("Successfully disabled Workflows");
            return true;
        }
        bool RevokeAllClientCertificates()
        {
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance)
            {
                Logger.debug("Skip the revocation of certificates for maintenance mode");
                return true;
            }
            Logger.debug("Revoke all client certificates");
            if (false == SQLWrapper.Instance.RevokeAllClientCertificates())
            {
                Logger.debug("Failed to revoke all client certificates");
                return false;
            }
            Logger.debug("Successfully revoked all client certificates");
            return true;
        }
        /// <summary>
        /// Runs after RevokeAllClientCertificates, so client certificates are revoked before the CA
        /// certificate is deleted, and both are skipped together in Maintenance mode.
        /// </summary>
        bool DeleteCACertificate()
        {
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance)
            {
                Logger.debug("Skip the deletion of CA certificate for maintenance mode");
                return true;
            }
            Logger.debug("Delete CA certificate");
            if (false == SQLWrapper.Instance.DeleteCACertificate())
            {
                Logger.debug("Failed to delete CA certificate");
                return false;
            }
            Logger.debug("Successfully deleted CA certificate");
            return true;
        }
        /// <summary>
        /// The client-group exception applies only when the mode is Maintenance and ClientGroupName
        /// is non-empty. Example: Maintenance with group "GroupA" disables every hostname except
        /// that group's, while Maintenance with an empty group name falls through and disables all
        /// hostnames, the same as Staging.
        /// </summary>
        bool DisableAllClientHostNames()
        {
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance && !string.IsNullOrEmpty(DatabaseRestoreInformation.Instance.ClientGroupName))
            {
                Logger.debug("Disable all client hostnames except for clientgroup {0}", DatabaseRestoreInformation.Instance.ClientGroupName);
                if (false == SQLWrapper.Instance.DisableAllClientHostNamesExceptClientGroup(DatabaseRestoreInformation.Instance.ClientGroupName))
                {
                    Logger.debug("Failed to disable the client hostnames for maintenance mode");
                    return false;
                }
                Logger.debug("Successfully disabled all client hostnames except for clientgroup {0}", DatabaseRestoreInformation.Instance.ClientGroupName);
                return true;
            }
            Logger.debug("Disable all client hostnames");
            if (false == SQLWrapper.Instance.DisableAllClientHostNames())
            {
                Logger.debug("Failed to disable all client hostnames");
                return false;
            }
            Logger.debug("Successfully disabled all client hostnames");
            return true;
        }
        /// <summary>
        /// Uses the same rule as DisableAllClientHostNames: a Maintenance run with a named client
        /// group keeps that group's network passwords, and any other case updates all of them.
        /// </summary>
        bool UpdateAllNetworkPasswords()
        {
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance && !string.IsNullOrEmpty(DatabaseRestoreInformation.Instance.ClientGroupName))
            {
                Logger.debug("Update all network passwords except for clientgroup {0}", DatabaseRestoreInformation.Instance.ClientGroupName);
                if (false == SQLWrapper.Instance.UpdateAllNetworkPasswordsExceptClientGroup(DatabaseRestoreInformation.Instance.ClientGroupName))
                {
                    Logger.debug("Failed to update all network passwords for maintenance mode");
                    return false;
                }
                Logger.debug("Successfully updated all network passwords except for clientgroup {0}", DatabaseRestoreInformation.Instance.ClientGroupName);
                return true;
            }
            Logger.debug("Update all network passwords");
            if (false == SQLWrapper.Instance.UpdateAllNetworkPasswords())
            {
                Logger.debug("Failed to update all network passwords");
                return false;
            }
            Logger.debug("Successfully updated all network passwords");
            return true;
        }
        /// <summary>
        /// DoWork runs EnableRestoreOnlyCSActivity immediately after this step, so keep that order
        /// and the broad disable will not come after the restore-only change.
        /// </summary>
        bool DisableAllCSActivity()
        {
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance)
            {
                Logger.debug("Skipping disabling of all activities for maintenance mode");
                return true;
            }
            Logger.debug("Disable all activities");
            if (false == SQLWrapper.Instance.DisableAllCSActivity())
            {
                Logger.debug("Failed to disable all activities");
                return false;
            }
            Logger.debug("Successfully disabled all activities");
            return true;
        }
        bool ResetDownloadCenterURL()
        {
            Logger.debug("Reset download center url");
            if (false == SQLWrapper.Instance.ResetDownloadCenterURL())
            {
                Logger.debug("Failed to reset download center url");
                return false;
            }
            Logger.debug("Successfully reset download center url");
            return true;
        }
        /// <summary>
        /// DoWork ignores this result, so a failed web console URL update is only logged and the
        /// remaining steps still run.
        /// </summary>
        bool UpdateWebConsoleURL()
        {
            Logger.debug("Updating GXGlobalParam For WebConsoleURL");
            if (!SQLWrapper.Instance.UpdateWebConsoleURL())
            {
                Logger.debug("Failed to Update GXGlobalParam For WebConsoleURL");
                return false;
            }
            Logger.debug("Successfully Updated GXGlobalParam For WebConsoleURL");
            return true;
        }
        /// <summary>
        /// Returns true only when every checked step succeeds. The order is fixed: admin password
        /// and SQL-side resets first, then disabling alerts, schedules, clients, MediaAgents and
        /// workflows, then certificate cleanup, hostname and network password changes, activity
        /// control and job suspension, and finally URL, registry, credential, MongoDB and GUID
        /// updates.
        /// </summary>
        public bool DoWork()
        {
            Logger.debug("Performing post staging operations");

            if (false == UpdateAdminPassword())
                return false;
            if (false == ExecuteCSRAPerformOperations())
                return false;
            if (false == DisableAlerts())
                return false;
            if (false == DisableSchedules())
                return false;
            if (false == DisableClients())
                return false;
            if (false == DisableMediaAgents())
                return false;
            if (false == DisableWorkflows())
                return false;
            if (false == RevokeAllClientCertificates())
                return false;
            if (false == DeleteCACertificate())
                return false;
            if (false == DisableAllClientHostNames())
                return false;
            if (false == UpdateAllNetworkPasswords())
                return false;
            if (false == DisableAllCSActivity())
                return false;
            if (false == EnableRestoreOnlyCSActivity())
                return false;
            if (false == SuspendRunningJobs())
                return false;
            if (false == ResetDownloadCenterURL())
                return false;
            // Here the sync-up and registry cleanup run near the end, after jobs are suspended,
            // whereas the read-only production path starts with the sync-up.
            if (false == ForceSyncUpAtServiceStartup())
                return false;
            if (false == CleanupCachedRegistries())
                return false;
            UpdateWebConsoleURL();
            if (false == SyncSQLCredentialsWithRegisteries())
                return false;
            // Called without a result check, so ReplaceCSGUID is reached whether or not the
            // MongoDB settings save worked.
            SaveMongoDBSettingsInCSFromRegistry();

            if (false == ReplaceCSGUID())
                return false;
            

            Logger.debug("Successfully completed post staging operations");

            return true;
        }
    }
}
