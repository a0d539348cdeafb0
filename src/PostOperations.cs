/*
 * Runs the post-restore step set that matches DatabaseRestoreInformation's operation type:
 * Recovery uses PostRecoveryOperations, Staging and Maintenance share PostStagingOperations, and
 * ReadOnlyProduction uses PostReadOnlyProductionOperations. Console output shows progress, and
 * PostOperationsState tracks it for any bound view.
 */
namespace CSRecoveryAssistant
{
    /// <summary>
    /// Class for common post operations
    /// This will be the base class for different post operations that we perform
    /// </summary>
    public class PostOperations : ViewModelBase
    {
        /// <summary>
        /// Post operations state
        /// </summary>
        private EnumPostOperationsState m_PostOperationsState;
        /// <summary>
        /// Gets or sets the post operations state
        /// </summary>
        public EnumPostOperationsState PostOperationsState
        {
            get
            {
                return m_PostOperationsState;
            }
            set
            {
                m_PostOperationsState = value;
                OnPropertyChanged("PostOperationsState");
            }
        }

        /// <summary>
        /// Performs the Post operations
        /// </summary>
        /// <returns>True on success. False otherwise</returns>
        public bool DoWork()
        {
            // Stopped is set only after a successful pass, so a second call returns true without
            // repeating the steps. A Failed state does not block a retry.
            if (PostOperationsState == EnumPostOperationsState.Stopped)
            {
                return true;
            }
            PostOperationsState = EnumPostOperationsState.Running;
            // Do post recovery operations
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Recovery)
            {
                DLLImports.WriteToConsole("Performing post recovery operations ...");
                // A new helper is created per call, so no step state carries over between
                // attempts.
                PostRecoveryOperations prOps = new PostRecoveryOperations();
                if (!prOps.DoWork())
                {
                    DLLImports.WriteToConsoleLine("Failed.");
                    PostOperationsState = EnumPostOperationsState.Failed;
                    return false;
                }
                DLLImports.WriteToConsoleLine("Done");
            }
            else if ((DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Staging) ||
                (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance))
            {
                // Staging and Maintenance share one step set; that set reads the operation type
                // itself where the two differ.
                DLLImports.WriteToConsole("Performing post staging operations ...");
                PostStagingOperations psOps = new PostStagingOperations();
                if (!psOps.DoWork())
                {
                    DLLImports.WriteToConsoleLine("Failed.");
                    PostOperationsState = EnumPostOperationsState.Failed;
                    return false;
                }
                DLLImports.WriteToConsoleLine("Done");
            }
            else if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.ReadOnlyProduction)
            {
                DLLImports.WriteToConsole("Performing post readOnlyProduction operations ...");
                PostReadOnlyProductionOperations prOps = new PostReadOnlyProductionOperations();
                if (!prOps.DoWork())
                {
                    DLLImports.WriteToConsoleLine("Failed.");
                    PostOperationsState = EnumPostOperationsState.Failed;
                    return false;
                }
                DLLImports.WriteToConsoleLine("Done");
            }
            // An operation type matching none of the branches still ends in Stopped and returns
            // true.
            PostOperationsState = EnumPostOperationsState.Stopped;
            return true;
        }
    }
}
