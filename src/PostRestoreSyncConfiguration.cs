/*
 * Synchronizes settings between the CommServe and a freshly restored database by running seven
 * database updates through SQLWrapper in a fixed order, and tracks progress in a bindable state
 * property. DoWork drives the sequence, and each private step logs, calls one SQLWrapper method
 * and returns whether it succeeded. Any failure marks the state Failed and ends the run. The one
 * exception is a CLR function creation failure during a staging operation, which is turned into a
 * warning. Errors are kept in an ErrorStore and are logged and echoed to the console when set.
 */
using System.Linq;

namespace CSRecoveryAssistant
{
    public class PostRestoreSyncConfiguration : ViewModelBase
    {
        ErrorStore errorStore = new ErrorStore();
        EnumSyncConfigurationState m_SyncConfigurationState;
        /// <summary>
        /// Raises a change notification on every set so bound views can follow the run through
        /// Running, Failed, Stopped or StoppedWithWarning.
        /// </summary>
        public EnumSyncConfigurationState SyncConfigurationState
        {
            get
            {
                return m_SyncConfigurationState;
            }
            set
            {
                m_SyncConfigurationState = value;
                OnPropertyChanged("SyncConfigurationState");
            }
        }
        /// <summary>
        /// Setting a non-empty value also writes it to the error log and the console, while an
        /// empty or null value only clears the store and notifies.
        /// </summary>
        public string ErrorMessage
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

        bool UpdatePatchUpdateAgentInfoTbl()
        {
            Logger.debug("Updating PatchUpdateAgentInfo table");
            if (false == SQLWrapper.Instance.UpdatePatchUpdateAgentInfoTbl())
            {
                Logger.error("Failed updating PatchUpdateAgentInfo table");
                return false;
            }
            Logger.debug("Successfully updated PatchUpdateAgentInfo table");
            return true;
        }
        bool CreateCSCLRFunctions()
        {
            Logger.debug("Creating CommServe CLR functions");
            if (false == SQLWrapper.Instance.ExecuteCSSetupScripts())
            {
                Logger.error("Failed creating CommServe CLR functions");
                return false;
            }
            Logger.debug("Successfully created CommServe CLR functions");
            return true;
        }
        bool ReplaceClientInfoInCSDBFromRegistry()
        {
            Logger.debug("Replacing client information in CommServe database from registry");
            if (false == SQLWrapper.Instance.UpdateCSClientPwd())
            {
                Logger.error("Failed updating client information in CommServe database.");
                return false;
            }
            Logger.debug("Successfully replaced client information in CommServe database from registry");
            return true;
        }
        bool DisableROMSAgent()
        {
            Logger.debug("Disabling ROMS Agent");
            if (false == SQLWrapper.Instance.DisableROMSAgent())
            {
                Logger.error("Failed disabling ROMS Agent");
                return false;
            }
            Logger.debug("Successfully disabled ROMS Agent");
            return true;
        }
        bool ReplaceJobResultsDirInCSDBFromRegistry()
        {
            Logger.debug("Replacing job results folder in CommServe database from registry");
            if (false == SQLWrapper.Instance.UpdateJobResultsDir())
            {
                Logger.error("Failed to replace job results folder in CommServe database from registry");
                return false;
            }
            Logger.debug("Successfully replaced job results folder in CommServe database from registry");
            return true;
        }
        /// <summary>
        /// Always records the error text, then decides whether it is fatal. For a Staging operation
        /// it prefixes the text and returns true so DoWork continues, and otherwise it returns
        /// false. In staging the setter runs twice, so both the plain and the prefixed text are
        /// logged, and the caller gets "Warning: ErrorPossibleBinaryAndDBMisMatch" back through the
        /// ref parameter.
        /// </summary>
        bool HandleCSCLRFunctionFailure(ref string errorMessage)
        {
            ErrorMessage = errorMessage = "ErrorPossibleBinaryAndDBMisMatch";
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Staging)
            {
                ErrorMessage = errorMessage = "Warning: " + errorMessage;
                Logger.debug("The error will be ignored for staging");
                return true;
            }
            return false;
        }
        bool UpdateHostNameInMetricsURLInCSDBFromRegistry()
        {
            Logger.debug("Updating host name in Metrics URL in CommServe database from registry");
            if (false == SQLWrapper.Instance.UpdateHostNameInMetricsURL())
            {
                Logger.error("Failed to update host name Metrics URL in CommServe database from registry");
                return false;
            }
            Logger.debug("Successfully replaced host name in Metrics URL in CommServe database from registry");
            return true;
        }
        /// <summary>
        /// Unlike the other steps, a failure here writes no error of its own to the log, and only
        /// the caller's console output marks it.
        /// </summary>
        bool handleCrossOSCSDBRestore()
        {
            Logger.debug("Handling Cross OS CSDB restore");
            if (false == SQLWrapper.Instance.HandleCrossOSCSDBRestore())
            {
                return false;
            }
            Logger.debug("Successfully handled cross OS CSDB restore");
            return true;
        }
        /// <summary>
        /// Returns true on success or when only a tolerated warning occurred, and false otherwise.
        /// errorMessage is reset first and carries text back only from the CLR function failure
        /// path.
        /// </summary>
        public bool DoWork(ref string errorMessage)
        {
            errorMessage = string.Empty;
            bool bHadWarning = false;

            // Stopped is the state left by a clean finish, so calling again after success returns
            // true at once without repeating the database updates.
            if (SyncConfigurationState == EnumSyncConfigurationState.Stopped)
            {
                return true;
            }
            Logger.debug("Synchronizing configuration between CommServe and restored database");
            // The console line is left open here, and each outcome below completes it with
            // "Failed.", "Done." or "Done with warning.".
            DLLImports.WriteToConsole("Synchronizing configuration between CommServe and restored database ...");
            SyncConfigurationState = EnumSyncConfigurationState.Running;
            // The patch agent table update comes first and has no tolerance, so its failure stops
            // the run before any CLR functions are created.
            if (false == UpdatePatchUpdateAgentInfoTbl())
            {
                DLLImports.WriteToConsoleLine("Failed.");
                SyncConfigurationState = EnumSyncConfigurationState.Failed;
                return false;
            }
            if (false == CreateCSCLRFunctions())
            {
                // A CLR function failure is the only tolerated failure, and bHadWarning records it
                // so the run can end in StoppedWithWarning instead of Stopped.
                if (false == HandleCSCLRFunctionFailure(ref errorMessage))
                {
                    DLLImports.WriteToConsoleLine("Failed.");
                    SyncConfigurationState = EnumSyncConfigurationState.Failed;
                    return false;
                }
                bHadWarning = true;
            }
            // The remaining five updates each stop the run on failure, in this order, and leave
            // the later ones unattempted.
            if (false == ReplaceClientInfoInCSDBFromRegistry())
            {
                DLLImports.WriteToConsoleLine("Failed.");
                SyncConfigurationState = EnumSyncConfigurationState.Failed;
                return false;
            }
            if (false == DisableROMSAgent())
            {
                DLLImports.WriteToConsoleLine("Failed.");
                SyncConfigurationState = EnumSyncConfigurationState.Failed;
                return false;
            }
            if (false == ReplaceJobResultsDirInCSDBFromRegistry())
            {
                DLLImports.WriteToConsoleLine("Failed.");
                SyncConfigurationState = EnumSyncConfigurationState.Failed;
                return false;
            }
            if (false == UpdateHostNameInMetricsURLInCSDBFromRegistry())
            {
                DLLImports.WriteToConsoleLine("Failed.");
                SyncConfigurationState = EnumSyncConfigurationState.Failed;
                return false;
            }
            if (false == handleCrossOSCSDBRestore())
            {
                DLLImports.WriteToConsoleLine("Failed.");
                SyncConfigurationState = EnumSyncConfigurationState.Failed;
                return false;
            }
            // Example: a staging run where only CLR creation failed ends here with
            // StoppedWithWarning and returns true, whereas a non-staging run with the same failure
            // has already returned false above.
            if (bHadWarning)
            {
                SyncConfigurationState = EnumSyncConfigurationState.StoppedWithWarning;
                Logger.debug("Synchronized configuration between CommServe and restored database with warning");
                DLLImports.WriteToConsoleLine("Done with warning.");
            }
            else
            {
                SyncConfigurationState = EnumSyncConfigurationState.Stopped;
                Logger.debug("Successfully synchronized configuration between CommServe and restored database");
                DLLImports.WriteToConsoleLine("Done.");
            }
            return true;
        }
    }
}
