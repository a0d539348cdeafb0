/*
 * Decides whether the restored database's client and host names differ from the registry, or from
 * a supplied floating host name, and whether the installed license is still valid. It then
 * performs the name change and applies either a license file or an IP change license. Callers set
 * FloatingHostName and, optionally, LicenseFilePath, then call
 * CheckNameChangeAndOrLicenseRequired. That call fills NameChangeRequired, the old and new display
 * names, and the license flags and messages, which DoWork later reads. DoWork runs the name change
 * before the license step and stops at the first failure, recording the outcome in
 * NameAndLicenseState. ErrorMessage lives in the shared errorStore, and any non-empty message is
 * also logged and written to the console.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace CSRecoveryAssistant
{
    /// <summary>
    /// Class for performing Name Change and License activation operations
    /// </summary>
    public class NameChangeAndLicenseManager : ViewModelBase
    {
        /// <summary>
        /// Tracks the current name and license operation state
        /// </summary>
        private EnumNameAndLicenseState m_NameAndLicenseState;
        /// <summary>
        /// The current name and license state
        /// </summary>
        public EnumNameAndLicenseState NameAndLicenseState
        {
            get
            {
                return m_NameAndLicenseState;
            }
            set
            {
                // DoWork moves this to Running and then to Stopped or Failed; nothing resets it
                // before a new run.
                m_NameAndLicenseState = value;
                OnPropertyChanged("NameAndLicenseState");
            }
        }
        
        /// <summary>
        /// Tracks whether name change is required
        /// </summary>
        private bool m_NameChangeRequired = false;
        /// <summary>
        /// Gets or sets if name change is required
        /// </summary>
        public bool NameChangeRequired
        {
            get
            {
                return m_NameChangeRequired;
            }
            set
            {
                // Written by CheckNameChangeRequired, which clears it before comparing.
                // DoNameChange does nothing while it is false, and ShowProcessing reads it.
                m_NameChangeRequired = value;
                OnPropertyChanged("NameChangeRequired");
            }
        }

        /// <summary>
        /// String to hold original CommServe name
        /// </summary>
        private string m_OldCommServeName = string.Empty;

        /// <summary>
        /// Gets or sets original CommServe Name
        /// </summary>
        public string OldCommServeName
        {
            get
            {
                return m_OldCommServeName;
            }
            set
            {
                // Formatted as "client [host]" from the database client name and the old host name
                // chosen in CheckNameChangeRequired. For example, "cs1 [node1]". This class only
                // logs it.
                m_OldCommServeName = value;
                OnPropertyChanged("OldCommServeName");
            }
        }

        /// <summary>
        /// String to hold new CommServe name
        /// </summary>
        private string m_NewCommServeName = string.Empty;
        /// <summary>
        /// Gets or sets new CommServe Name
        /// </summary>
        public string NewCommServeName
        {
            get
            {
                return m_NewCommServeName;
            }
            set
            {
                // Formatted as the registry client name with the floating host name when one is
                // set, otherwise the registry host name. For example, "cs2 [vip]".
                m_NewCommServeName = value;
                OnPropertyChanged("NewCommServeName");
            }
        }

        /// <summary>
        /// String to hold the CommServe name to update
        /// </summary>
        private string m_CommServeNameToUpdate = string.Empty;
        
        /// <summary>
        /// Gets or sets the CommServe Name to update
        /// </summary>
        public string CommServeNameToUpdate
        {
            get
            {
                return m_CommServeNameToUpdate;
            }
            set
            {
                // Recovery, Maintenance and ReadOnlyProduction keep the database client name,
                // while Staging takes the registry client name; both pair it with the new host
                // name. Any other operation type leaves the previous value in place.
                m_CommServeNameToUpdate = value;
                OnPropertyChanged("CommServeNameToUpdate");
            }
        }

        /// <summary>
        /// Get/Set the floating host name
        /// </summary>
        private string m_FloatingHostName = string.Empty;
        /// <summary>
        /// No change notification is raised here. When non-empty, it replaces the registry host
        /// name as the target host in both CheckNameChangeRequired and DoNameChange, so it only
        /// takes effect if set before those run.
        /// </summary>
        public string FloatingHostName
        {
            get
            {
                return m_FloatingHostName;
            }
            set
            {
                m_FloatingHostName = value;
            }
        }

        /// <summary>
        /// Track whether license file exists
        /// </summary>
        private bool m_ValidLicenseFilePath;
        /// <summary>
        /// Gets or sets valid or invalid license file path
        /// </summary>
        public bool ValidLicenseFilePath
        {
            get
            {
                return m_ValidLicenseFilePath;
            }
            set
            {
                // Assigned on every LicenseFilePath change from the result of
                // ValidateLicenseFilePath.
                m_ValidLicenseFilePath = value;
                OnPropertyChanged("ValidLicenseFilePath");
            }
        }

        /// <summary>
        /// Member variable to track license file path
        /// </summary>
        private string m_LicenseFilePath;
        /// <summary>
        /// Gets or sets license file path
        /// </summary>
        public string LicenseFilePath
        {
            get
            {
                return m_LicenseFilePath;
            }
            set
            {
                m_LicenseFilePath = value;
                // Validation runs on each assignment, so ErrorMessage is cleared or replaced every
                // time the path changes, before the path's own change notification fires.
                ValidLicenseFilePath = ValidateLicenseFilePath();
                OnPropertyChanged("LicenseFilePath");
            }
        }
        /// <summary>
        /// Validates the licesne file path
        /// </summary>
        /// <returns>True on success. False otherwise</returns>
        public bool ValidateLicenseFilePath()
        {
            // An empty or whitespace path counts as valid here. Whether a missing file is an error
            // is decided later by DoWork and ApplyLicense from the license flags.
            ErrorMessage = string.Empty;
            if (String.IsNullOrEmpty(LicenseFilePath) || String.IsNullOrWhiteSpace(LicenseFilePath))
            {
                return true;
            }
            // File.Exists also returns false for paths that cannot be accessed, so those report
            // the same error as a missing file.
            if (!File.Exists(LicenseFilePath))
            {
                ErrorMessage = "ErrorLicenseFileDoesNotExist";
                return false;
            }
            // The extension check is case-insensitive through ToLower, so "lic.XML" passes. A name
            // such as "lic.xml.bak" has extension ".bak" and fails.
            if (Path.GetExtension(LicenseFilePath).ToLower() != ".xml")
            {
                ErrorMessage = "ErrorInvalidLicenseFile";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Track whether applying a license is selected or not
        /// </summary>
        private bool m_ApplyLicenseSelected = false;
        /// <summary>
        /// Gets or sets apply license selected
        /// </summary>
        public bool ApplyLicenseSelected
        {
            get
            {
                return m_ApplyLicenseSelected;
            }
            set
            {
                // Also written by the LicenseActivationRequired and StagingLicenseOption setters,
                // so whichever assignment comes last decides the value.
                m_ApplyLicenseSelected = value;
                OnPropertyChanged("ApplyLicenseSelected");
            }
        }
        /// <summary>
        /// Track whether license activation is required or not
        /// </summary>
        private bool m_LicenseActivationRequired = false;
        /// <summary>
        /// Track the message to display in UI for licensing requirement
        /// </summary>
        private string m_ProvideLicenseMessage = string.Empty;
        /// <summary>
        /// Gets / sets the message to display in UI for licensing requirement
        /// </summary>
        public string ProvideLicenseMessage
        {
            get
            {
                return m_ProvideLicenseMessage;
            }
            set
            {
                // Built by CheckLicenseActivationRequired from a base text plus a "Why" or
                // "[Optional]" suffix.
                m_ProvideLicenseMessage = value;
                OnPropertyChanged("ProvideLicenseMessage");
            }
        }

        /// <summary>
        /// Gets/Sets the message to display to user when checkbox is clicked
        /// </summary>
        private string m_WhyLicenseActivationRequired = string.Empty;
        public string WhyLicenseActivationRequired
        {
            get
            {
                return m_WhyLicenseActivationRequired;
            }
            set
            {
                // Holds the error text returned by the license validity check, or empty when the
                // license is valid.
                m_WhyLicenseActivationRequired = value;
                OnPropertyChanged("WhyLicenseActivationRequired");
            }
        }
        /// <summary>
        /// Gets or sets license activation required or not
        /// </summary>
        public bool LicenseActivationRequired
        {
            get
            {
                return m_LicenseActivationRequired;
            }
            set
            {
                m_LicenseActivationRequired = value;
                // Mirroring the value into ApplyLicenseSelected means that requiring activation
                // ticks the apply option, and clearing it unticks it, overriding any earlier
                // choice.
                ApplyLicenseSelected = value;
                OnPropertyChanged("LicenseActivationRequired");
            }
        }

        /// <summary>
        /// Tracks the valid license being applied automatically on IP change
        /// </summary>
        private bool m_IPChangeLicenseWillBeAppliedAutomatically = false;
        /// <summary>
        /// Gets or sets IP change license will be applied automatically
        /// </summary>
        public bool IPChangeLicenseWillBeAppliedAutomatically
        {
            get
            {
                return m_IPChangeLicenseWillBeAppliedAutomatically;
            }
            set
            {
                // When true, ApplyLicense and DoWork ignore LicenseFilePath and apply the IP
                // change license instead.
                m_IPChangeLicenseWillBeAppliedAutomatically = value;
                OnPropertyChanged("IPChangeLicenseWillBeAppliedAutomatically");
            }
        }
        /// <summary>
        /// Error store instance for maintaining any error messages
        /// </summary>
        public ErrorStore errorStore = new ErrorStore();
        
        /// <summary>
        /// Tracks whether production license is detected not valid
        /// </summary>
        private bool m_ProductionInvalidLicenseDetected;
/// <summary>
/// Gets or sets production license detected is not valid
/// </summary>
        public bool ProductionInvalidLicenseDetected
        {
            get
            {
                return m_ProductionInvalidLicenseDetected;
            }
            set
            {
                    // Set by CheckLicenseActivationRequired when the license check fails for any
                    // operation type other than Staging and Maintenance.
                    m_ProductionInvalidLicenseDetected = value;
                OnPropertyChanged("ProductionInvalidLicenseDetected");
            }
        }

        /// <summary>
        /// Tracks whether staging license is detected not valid
        /// </summary>
        private bool m_StagingInvalidLicenseDetected;
        /// <summary>
        /// Gets or sets staging license detected is not valid
        /// </summary>
        public bool StagingInvalidLicenseDetected
        {
            get
            {
                return m_StagingInvalidLicenseDetected;
            }
            set
            {
                // Set by CheckLicenseActivationRequired when the license check fails during
                // Staging or Maintenance.
                m_StagingInvalidLicenseDetected = value;
                OnPropertyChanged("StagingInvalidLicenseDetected");
            }
        }

        /// <summary>
        /// Tracks staging license option
        /// </summary>
        private EnumStagingLicenseOption m_StagingLicenseOption;
        /// <summary>
        /// Gets or sets staging license option
        /// </summary>
        public EnumStagingLicenseOption StagingLicenseOption
        {
            get
            {
                return m_StagingLicenseOption;
            }
            set
            {
                m_StagingLicenseOption = value;
                // Choosing IPChange turns on the automatic IP change license and unticks
                // ApplyLicenseSelected; any other value does the opposite. Because
                // CheckLicenseActivationRequired assigns LicenseFile first and may then assign
                // IPChange, the final flags follow the last assignment.
                if (StagingLicenseOption == EnumStagingLicenseOption.IPChange)
                {
                    IPChangeLicenseWillBeAppliedAutomatically = true;
                    ApplyLicenseSelected = false;
                }
                else     // License file
                {
                    IPChangeLicenseWillBeAppliedAutomatically = false;
                    ApplyLicenseSelected = true;
                }
                OnPropertyChanged("StagingLicenseOption");
            }
        }

        /// <summary>
        /// Leaves every flag at its default, so until CheckNameChangeAndOrLicenseRequired runs,
        /// DoWork sees no name change and no required license.
        /// </summary>
        public NameChangeAndLicenseManager()
        {
        }

        private bool Init()
        {
            CheckNameChangeRequired();
            CheckLicenseActivationRequired();
            return true;
        }

        /// <summary>
        /// Check name change and or license required
        /// </summary>
        public bool CheckNameChangeAndOrLicenseRequired()
        {
            // The license check runs even if the name check fails, and true is always returned.
            // Callers read the outcome from NameChangeRequired, ErrorMessage and the license
            // properties instead.
            CheckNameChangeRequired();
            CheckLicenseActivationRequired();
            return true;
        }
        /// <summary>
        /// Check name change
        /// </summary>
        /// <returns></returns>
        private bool CheckNameChangeRequired()
        {
            // Compares the registry host and client names with those in the restored database,
            // case-insensitively, and then with FloatingHostName when one is given; any difference
            // sets NameChangeRequired. If either pair cannot be read or is blank, it returns false
            // with ErrorMessage set and leaves the display names unchanged.
            ErrorMessage = String.Empty;
            NameChangeRequired = false;
            string sCSHostName = CVRegistry.Instance.CommServeHostName;
            string dbCSHostName = string.Empty;
            string oldName = string.Empty;
            bool bResult = SQLWrapper.Instance.GetCommServeHostName(ref dbCSHostName);
            // oldName starts as the database host name and is replaced only in the floating host
            // branch below.
            oldName = dbCSHostName;
            // A missing registry host name or a blank database host name is treated as a read
            // failure, not as a name difference.
            if (!bResult || (String.IsNullOrEmpty(sCSHostName)) || (String.IsNullOrWhiteSpace(dbCSHostName)))
            {
                ErrorMessage = "ErrorRetrievingCSNameFromRestoredDatabase";
                NameChangeRequired = false;
                return false;
            }
            else
            {
                // For example, registry "Srv-A" and database "srv-a" match after ToLower, so the
                // host names alone flag no change.
                if (sCSHostName.ToLower() != dbCSHostName.ToLower())
                {
                    NameChangeRequired = true;
                }
            }
            string sCSName = CVRegistry.Instance.CommServeClientName;
            string dbCSName = string.Empty;
            bResult = SQLWrapper.Instance.GetCommServeClientName(ref dbCSName);
            if (!bResult || (String.IsNullOrEmpty(sCSName)) || (String.IsNullOrWhiteSpace(dbCSName)))
            {
                ErrorMessage = "ErrorRetrievingCSNameFromRestoredDatabase";
                NameChangeRequired = false;
                return false;
            }
            else
            {
                if (sCSName.ToLower() != dbCSName.ToLower())
                {
                    NameChangeRequired = true;
                }
            }
            if (!String.IsNullOrEmpty(FloatingHostName))
            {
                // The database host is compared first, as DoNameChange does. If it differs, oldName
                // becomes the database host; only when the database already matches is the registry
                // host compared, and then oldName becomes the registry host. For example, floating
                // "vip", registry "node1" and database "node2" give oldName "node2".
                if (dbCSHostName.ToLower() != FloatingHostName.ToLower())
                {
                    NameChangeRequired = true;
                    oldName = dbCSHostName;
                }
                else if (sCSHostName.ToLower() != FloatingHostName.ToLower())
                {
                    NameChangeRequired = true;
                    oldName = sCSHostName;
                }
            }
            string sNewHostName = !String.IsNullOrEmpty(FloatingHostName) ? FloatingHostName : sCSHostName;
            // For example, database client "cs1", registry client "cs2", oldName "node1" and new
            // host "vip" give "cs1 [node1]" and "cs2 [vip]".
            OldCommServeName = String.Format("{0} [{1}]", dbCSName, oldName);
            NewCommServeName = String.Format("{0} [{1}]", sCSName, sNewHostName);
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Recovery
               || DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance
               || DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.ReadOnlyProduction)
            {
                CommServeNameToUpdate = String.Format("{0} [{1}]", dbCSName, sNewHostName);
            }
            else if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Staging)
            {
                CommServeNameToUpdate = String.Format("{0} [{1}]", sCSName, sNewHostName);
            }
            if (NameChangeRequired)
            {
                Logger.debug("Name change required. New name to use [{0}]. Name from restored database / registry [{1}]", NewCommServeName, OldCommServeName);
            }
            return true;
        }

        /// <summary>
        /// Checks whether license activation is required or not
        /// </summary>
        /// <returns></returns>
        private bool CheckLicenseActivationRequired()
        {
            // Resets all license flags and messages before checking, so a repeated call keeps
            // nothing from an earlier run. Returns true when activation is required and false when
            // the installed license is valid.
            ProvideLicenseMessage = "PleaseProvideLicenseFile";
            string errorMessage = String.Empty;
            WhyLicenseActivationRequired = String.Empty;
            // Through the StagingLicenseOption setter, this clears the automatic IP change flag
            // and ticks ApplyLicenseSelected. The later LicenseActivationRequired assignment then
            // overwrites ApplyLicenseSelected again.
            StagingLicenseOption = EnumStagingLicenseOption.LicenseFile;
            StagingInvalidLicenseDetected = false;
            ProductionInvalidLicenseDetected = false;
            if (!DLLImports.IsCSLicenseValid(ref errorMessage))
            {
                Logger.debug("CommServe license validity check failed. Error [{0}]", errorMessage);
                LicenseActivationRequired = true;
                WhyLicenseActivationRequired = errorMessage;
                // Staging and Maintenance switch to the IP change license, ending with the
                // automatic flag true and ApplyLicenseSelected false. Every other operation type
                // keeps a license file required, with ApplyLicenseSelected true.
                if ((DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Staging)
                || (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance))
                {
                    StagingInvalidLicenseDetected = true;
                    StagingLicenseOption = EnumStagingLicenseOption.IPChange;
                    ProvideLicenseMessage = String.Format(@"{0}. {1}", "ApplyIPChangeLicense", "Why");
                }
                else
                {
                    ProductionInvalidLicenseDetected = true;
                    ProvideLicenseMessage = String.Format(@"{0}. {1}", ProvideLicenseMessage, "Why");
                }
                return true;
            }
            Logger.debug("CommServe installed license is valid.");
            LicenseActivationRequired = false;
            // With a valid license, ApplyLicenseSelected ends false and the message becomes
            // "PleaseProvideLicenseFile [Optional]".
            ProvideLicenseMessage = String.Format("{0} [{1}]", ProvideLicenseMessage, "Optional");
            return false;
        }
        
        /// <summary>
        /// Gets/Sets error message
        /// </summary>
        /// <value>
        /// Error message
        /// </value> 
        public string ErrorMessage
        {
            get
            {
                // The text is stored in errorStore rather than in a field of this class, so anyone
                // holding that same ErrorStore instance reads the same text.
                return errorStore.ErrorMessage;
            }

            set
            {
                errorStore.ErrorMessage = value;
                OnPropertyChanged("ErrorMessage");
                // Assigning an empty string clears the message without logging. Any other value is
                // logged and echoed to the console on every assignment, so setting the same text
                // twice repeats the output.
                if (!String.IsNullOrEmpty(value))
                {
                    Logger.error(ErrorMessage);
                    DLLImports.WriteToConsoleLine(ErrorMessage);
                }
            }
        }
        /// <summary>
        /// Tracks whether show processing or not
        /// </summary>
        public bool ShowProcessing
        {
            get
            {
                // True when a name change is pending or a license file path is given. No change
                // notification is raised, so it reflects current values only when read.
                return (NameChangeRequired || !(String.IsNullOrEmpty(LicenseFilePath))) ? true : false;
            }
        }

        /// <summary>
        /// Calls SetPreImagedNames utility
        /// </summary>
        /// <param name="newHostName"></param>
        /// <param name="oldHostName"></param>
        /// <returns>bool</returns>
        private bool CallSetPreImagedNames(string newHostName, string oldHostName)
        {
            var appName = "SetPreImagedNames.exe";
            string appArgs = $"CSNAME -instance {ProductDetails.Instance.InstanceName} -hostname {newHostName} {oldHostName}";
            if (!UtilAPIs.ExecuteProcess(appName, appArgs, true, 0, 0))
            {
                Logger.debug("Failed to call SetPreImagedNames. Check SetPreImagedNames.log for details");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Do the name change
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        private bool DoNameChange()
        {
            // Returns true at once when no difference was found. Otherwise it reads the client and
            // host names again rather than reusing the strings built by CheckNameChangeRequired,
            // then passes the new and old pairs to DLLImports.DoCommServeNameChange.
            if (!NameChangeRequired)
            {
                Logger.debug("Name change not required. Skipping");
                return true;
            }
            Logger.debug("Doing name change");
            DLLImports.WriteToConsole("Doing name change ...");
            string newCommcellName = string.Empty;
            string oldCommcellName = string.Empty;

            // Recovery, Maintenance and ReadOnlyProduction rename to the client name in the
            // restored database, replacing the registry name. Staging goes the other way, keeping
            // the registry name and replacing the database one. For any other operation type, both
            // client names stay empty.
            if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Recovery
                || DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Maintenance
                || DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.ReadOnlyProduction)
            {
                oldCommcellName = CVRegistry.Instance.CommServeClientName;
                if (!SQLWrapper.Instance.GetCommServeClientName(ref newCommcellName))
                {
                    return false;
                }
            }
            else if (DatabaseRestoreInformation.Instance.OperationType == EnumOperationType.Staging)
            {
                newCommcellName = CVRegistry.Instance.CommServeClientName;
                if (!SQLWrapper.Instance.GetCommServeClientName(ref oldCommcellName))
                {
                    return false;
                }
            }
            string newHostName = !string.IsNullOrEmpty(FloatingHostName) ? FloatingHostName : CVRegistry.Instance.CommServeHostName;
            string oldHostName = string.Empty;
            if (!SQLWrapper.Instance.GetCommServeHostName(ref oldHostName))
            {
                return false;
            }
            // The database host is checked first here. If it differs from the floating name, it is
            // the old host; otherwise the registry host is used when that differs. For example,
            // floating "vip", database "vip" and registry "node1" give oldHostName "node1".
            if (!String.IsNullOrEmpty(FloatingHostName))
            {
                string dbCSHostName = oldHostName;
                string registryCSHostName = CVRegistry.Instance.CommServeHostName;
                if (dbCSHostName.ToLower() != FloatingHostName.ToLower())
                {
                    oldHostName = dbCSHostName;
                }
                else if (FloatingHostName.ToLower()!=registryCSHostName.ToLower())
                {
                    oldHostName = registryCSHostName;
                }
            }
            Logger.debug(String.Format("newClientName=[{0}], oldClientName=[{1}], newHostName=[{2}], oldHostName=[{3}]", newCommcellName, oldCommcellName, newHostName, oldHostName));
            bool bResult = DLLImports.DoCommServeNameChange(newCommcellName, oldCommcellName, newHostName, oldHostName);
            // On failure, the native call is logged with a pointer to CvNameChange.log, reported
            // on the console and in ErrorMessage; bResult is returned in both branches.
            if (!bResult)
            {
                Logger.error("Failed to do the name change. Check CvNameChange.log for details");
                DLLImports.WriteToConsoleLine("Failed");
                ErrorMessage = "ErrorNameChangeFailed";
                return bResult;
            }
            Logger.debug("Name change successful");
            DLLImports.WriteToConsoleLine("Done");
            return bResult;
        }

        /// <summary>
        /// Applies license
        /// </summary>
        /// <returns></returns>
        private bool ApplyLicense()
        {
            // These checks apply only when no IP change license is pending. An unticked
            // ApplyLicenseSelected means success with nothing done. A ticked one with no path
            // fails, and ErrorLicenseActivationRequired takes precedence over
            // ErrorApplyLicenseSelected.
            if (!IPChangeLicenseWillBeAppliedAutomatically)
            {
                if (!ApplyLicenseSelected)
                {
                    Logger.debug("License file option is not selected. Skipping");
                    return true;
                }
                if (string.IsNullOrEmpty(LicenseFilePath))
                {
                    if (LicenseActivationRequired)
                    {
                        ErrorMessage = "ErrorLicenseActivationRequired";
                        return false;
                    }
                    if (ApplyLicenseSelected)
                    {
                        ErrorMessage = "ErrorApplyLicenseSelected";
                        return false;
                    }
                    Logger.debug("License file not provided. Skipping");
                    return true;
                }
            }
            string errorMessage = string.Empty;
            // Exactly one license action runs: the IP change license when the automatic flag is
            // set, otherwise activation of the file at LicenseFilePath.
            if (IPChangeLicenseWillBeAppliedAutomatically)
            {
                Logger.debug("Applying IP change license");
                DLLImports.WriteToConsole("Applying IP change license ...");
                if (!DLLImports.ApplyIPChangeLicense(ref errorMessage))
                {
                    // The native error text goes only to the log, while ErrorMessage receives a
                    // fixed key.
                    Logger.error("Failed to apply IP change license. Error [{0}]", errorMessage);
                    DLLImports.WriteToConsoleLine("Failed");
                    ErrorMessage = "ErrorIPChangeLicenseApplyFailed";
                    return false;
                }
                Logger.debug("IP change license applied");
            }
            else
            {
                Logger.debug("Activating license");
                DLLImports.WriteToConsole("Activating license ...");
                if (!DLLImports.ActivateLicense(LicenseFilePath, ref errorMessage))
                {
                    Logger.error("Failed to activate license. Error [{0}]", errorMessage);
                    DLLImports.WriteToConsoleLine("Failed");
                    ErrorMessage = "ErrorLicenseActivationFailed";
                    return false;
                }
                Logger.debug("License activated");
            }
            DLLImports.WriteToConsoleLine("Done");
            return true;
        }

        /// <summary>
        /// Performs the work
        /// </summary>
        /// <returns>True on success. False otherwise</returns>
        public bool DoWork()
        {
            // Clears any earlier error, then repeats ApplyLicense's missing-file checks up front.
            // This way a required but absent license file fails the call before the name change
            // starts and before NameAndLicenseState changes.
            ErrorMessage = String.Empty;
            if (!IPChangeLicenseWillBeAppliedAutomatically && string.IsNullOrEmpty(LicenseFilePath))
            { 
                if (LicenseActivationRequired)
                {
                    ErrorMessage = "ErrorLicenseActivationRequired";
                    return false;
                }
                if (ApplyLicenseSelected)
                {
                    ErrorMessage = "ErrorApplyLicenseSelected";
                    return false;
                }
            }
            NameAndLicenseState = EnumNameAndLicenseState.Running;
            // The license step is attempted only after the name change succeeds. A failure in
            // either step sets Failed and returns false, while Stopped marks a full success.
            if (!DoNameChange())
            {
                NameAndLicenseState = EnumNameAndLicenseState.Failed;
                return false;
            }
            if (!ApplyLicense())
            {
                NameAndLicenseState = EnumNameAndLicenseState.Failed;
                return false;
            }
            NameAndLicenseState = EnumNameAndLicenseState.Stopped;
            return true;
        }
    }
}
