/*
 * Drives the whole recovery run: it stops services, restores the database, upgrades it,
 * synchronizes configuration, runs post operations and restarts IIS, each through a component it
 * creates and exposes for binding. A shared success flag lets each step run only if all earlier
 * ones succeeded. OperationsState reports Running, then Stopped or Failed.
 */
using System;

namespace CSRecoveryAssistant
{
    public class RecoveryHandler : ViewModelBase
    {
        ErrorStore errorStore = new ErrorStore();
        EnumOperationsState m_OperationsState;
        public EnumOperationsState OperationsState
        {
            get
            {
                return m_OperationsState;
            }
            set
            {
                m_OperationsState = value;
                OnPropertyChanged("OperationsState");
            }
        }
        ServiceWrapper m_serviceWrapper = new ServiceWrapper();
        public ServiceWrapper serviceWrapper
        {
            get
            {
                return m_serviceWrapper;
            }
        }
        DatabaseRestoreManager m_DBRestore = new DatabaseRestoreManager();
        public DatabaseRestoreManager DBRestore
        {
            get
            {
                return m_DBRestore;
            }
        }
        PostRestoreSyncConfiguration m_SyncConfiguration = new PostRestoreSyncConfiguration();
        public PostRestoreSyncConfiguration SyncConfiguration
        {
            get
            {
                return m_SyncConfiguration;
            }
        }
        PostOperations m_PostOperations = new PostOperations();
        public PostOperations PostOperations
        {
            get
            {
                return m_PostOperations;
            }
        }
        DatabaseUpgradeWrapper m_DatabaseUpgradeWrapper = new DatabaseUpgradeWrapper();
        public DatabaseUpgradeWrapper DBUpgradeWrapper
        {
            get
            {
                return m_DatabaseUpgradeWrapper;
            }
        }
        /// <summary>
        /// Non-empty values are logged and written to the console as they are set.
        /// </summary>
        public  string ErrorMessage
        {
            get
            {
                return errorStore.ErrorMessage;
            }
            set
            {
                errorStore.ErrorMessage = value;
                OnPropertyChanged("ErrorMessage");
                if (string.IsNullOrEmpty(value) == false)
                {
                    Logger.error(ErrorMessage);
                    DLLImports.WriteToConsoleLine(ErrorMessage);
                }
            }
        }

        /// <summary>
        /// Each condition tests bSuccess first, so after the first failure the remaining calls are
        /// skipped by short-circuit evaluation and the method falls through to set Failed.
        /// </summary>
        public bool DoWork()
        {
            bool bSuccess = true;
            string sErrorMessage = string.Empty;

            
            // Set before any step so bound views show progress, and every exit path below replaces
            // it with Stopped or Failed.
            OperationsState = EnumOperationsState.Running;
            if (bSuccess && serviceWrapper.StopCVServices() == false)
                bSuccess = false;
            if (bSuccess && serviceWrapper.StopIISService() == false)
                bSuccess = false;
            if (bSuccess && DBRestore.DoWork() == false)
                bSuccess = false;
            // Only checked when the restore succeeded. It then returns true with state Stopped
            // before the upgrade, sync, post operations and IIS start, so IIS stays stopped.
            if (bSuccess && DatabaseRestoreInformation.Instance.RestoreDatabaseOnly)
            {
                Console.WriteLine("User has chosen to restore database only.");
                OperationsState = EnumOperationsState.Stopped;
                return true;
            }
            if (bSuccess && DBUpgradeWrapper.DoWork() == false)
                bSuccess = false;
            sErrorMessage = string.Empty;
            if (bSuccess && SyncConfiguration.DoWork(ref sErrorMessage) == false)
                bSuccess = false;
            // Assigned on every path that reaches here. A skipped sync leaves an empty string,
            // which clears the stored error without logging, while a staging CLR warning is logged
            // and shown again through this setter.
            ErrorMessage = sErrorMessage;
            if (bSuccess && PostOperations.DoWork() == false)
                bSuccess = false;
            if (bSuccess && serviceWrapper.StartIISService() == false)
                bSuccess = false;

            if(bSuccess == false)
            {
                OperationsState = EnumOperationsState.Failed;
            }
            else
            {
                OperationsState = EnumOperationsState.Stopped;
            }

            return bSuccess;
            
        }
    }
}
