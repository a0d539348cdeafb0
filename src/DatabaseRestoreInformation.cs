/*
 * Holds the choices gathered for a database restore in one lazily created object that raises
 * PropertyChanged so a bound view can follow it: operation type, dump folder, database and log
 * folders, SQL instance and job and schedule flags. Setting a path property runs its validator at
 * once and stores the result in a matching Valid flag. Validators first clear ErrorMessage, then
 * set it to a message key on failure, which also logs the key and writes it to the console. Dump
 * validation scans the folder for .dmp files and builds the list to restore, plus a summary list
 * joined into DumpFiles that also names the full dump behind each chosen differential.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace CSRecoveryAssistant
{
    /// <summary>
    /// Minimal INotifyPropertyChanged base; derived setters pass the property name as a string
    /// literal, so the string must match the property name for listeners to match it.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying to a local means the null check and the call use the same delegate even if a
            // handler is removed in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    public class DatabaseRestoreInformation : ViewModelBase
    {
        #region Private Members
        private EnumOperationType m_OperationType;
        private string m_OperationTypeString;
        private string m_ClientGroupName;
        private static DatabaseRestoreInformation instance;
        private bool m_ValidOperationType;
        /// <summary>
        /// Backing store for ErrorMessage; the property wraps it to add notification and logging.
        /// </summary>
        public ErrorStore errorStore = new ErrorStore();
        private bool m_ValidDump;
        private string m_DatabaseDumpLocation;
        private bool m_DatabaseDumpAlreadyRestored;
        private bool m_RestoreDatabaseOnly;
        private List<KeyValuePair<string, string>> m_DumpInformation = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Files chosen for restore, rebuilt by each dump validation; m_DBDumpFileListForSummary
        /// also lists the full dump paired with each chosen differential.
        /// </summary>
        private List<string> m_DBDumpFileList = new List<string>();
        private List<string> m_DBDumpFileListForSummary = new List<string>();
        private string m_DumpFiles;

        private string m_DBFilePath;
        private bool m_ValidDBFilePath;
        private string m_SQLInstance;
        private bool m_EnableDDBActivity;
        private bool m_DisableDDBActivity;
        private bool m_SuspendAllRunningJobs;
        private bool m_ResumeAllSuspendedJobs;
        private bool m_DisableAllSchedules;
        private bool m_EnableAllSchedules;

        private string m_DBLogFilePath;
        private bool m_ValidDBLogFilePath;

        private bool m_SkipSWCacheSync;
        #endregion

        #region Public Parameters

        public EnumOperationType OperationType
        {
            get { return m_OperationType; }
            // The five listed types set both the display string and the valid flag; any other
            // value, such as None from the constructor, sets the flag false and leaves
            // OperationTypeString at its previous value.
            set
            {
                m_OperationType = value;
                if (m_OperationType == EnumOperationType.Staging)
                {
                    OperationTypeString = "Staging";
                    // The ValidOperationType getter recomputes from m_OperationType, so assigning
                    // it here matters mainly for the change notification it raises.
                    this.ValidOperationType = true;
                }
                else if (m_OperationType == EnumOperationType.Recovery)
                {
                    OperationTypeString = "Recovery";
                    this.ValidOperationType = true;
                }
                else if (m_OperationType == EnumOperationType.StandbyOff) {
                    OperationTypeString = "StandbyOff";
                    this.ValidOperationType = true;
                }
                else if (m_OperationType == EnumOperationType.Maintenance)
                {
                    OperationTypeString = "Maintenance";
                    this.ValidOperationType = true;
                }
                else if (m_OperationType == EnumOperationType.ReadOnlyProduction)
                {
                    OperationTypeString = "ReadOnlyProduction";
                    this.ValidOperationType = true;
                }
                else
                {
                    this.ValidOperationType = false;
                }
                OnPropertyChanged("OperationType");
            }
        }
        public string OperationTypeString
        {
            get { return m_OperationTypeString; }
            set
            {
                m_OperationTypeString = value;
                OnPropertyChanged("OperationTypeString");
            }
        }

        public string ClientGroupName
        {
            get { return m_ClientGroupName; }
            set { m_ClientGroupName = value; }
        }

        #endregion

        #region Construction
        private DatabaseRestoreInformation()
        {
            // Runs through the OperationType setter, so a new object starts with
            // ValidOperationType false and OperationTypeString null.
            this.OperationType = EnumOperationType.None;
        }

        public static DatabaseRestoreInformation Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DatabaseRestoreInformation();
                }

                return instance;
            }
        }
        #endregion

        public bool ValidOperationType
        {
            // Recomputes from the current operation type on every read and overwrites the stored
            // field, so a value set directly does not persist past the next read.
            get
            {
                if ((m_OperationType == EnumOperationType.Staging) ||
                    (m_OperationType == EnumOperationType.Recovery) ||
                    (m_OperationType == EnumOperationType.StandbyOff) ||
                    (m_OperationType == EnumOperationType.Maintenance) ||
                    (m_OperationType == EnumOperationType.ReadOnlyProduction))
                {
                    m_ValidOperationType = true;
                }
                else
                {
                    m_ValidOperationType = false;
                }

                return m_ValidOperationType;
            }
            set
            {
                m_ValidOperationType = value;
                OnPropertyChanged("ValidOperationType");
            }
        }
        public bool ValidDump
        {
            get { return m_ValidDump; }
            set
            {
                m_ValidDump = value;
                OnPropertyChanged("ValidDump");
            }
        }
        public string DatabaseDumpLocation
        {
            get { return m_DatabaseDumpLocation; }
            // Setting the location immediately rescans the folder; the result replaces ValidDump
            // and, on failure, ErrorMessage.
            set
            {
                m_DatabaseDumpLocation = value;
                OnPropertyChanged("DatabaseDumpLocation");
                ValidDump = ValidateDumpLocation();
            }
        }

        public string DatabaseDumpLocationSummary
        {
            get
            {
                // Returns a fixed message key instead of a path when restoring from a dump has
                // been skipped.
                if (DatabaseDumpAlreadyRestored)
                {
                    return "DatabaseDumpAlreadyRestored";
                }
                return DatabaseDumpLocation;
            }
        }

        public bool DatabaseDumpAlreadyRestored
        {
            get { return m_DatabaseDumpAlreadyRestored; }
            set {
                m_DatabaseDumpAlreadyRestored = value;
                OnPropertyChanged("DatabaseDumpAlreadyRestored");
                // Unsetting it checks again a dump location that was taken as valid
                if (m_DatabaseDumpAlreadyRestored || ValidDump)
                {
                    ValidDump = ValidateDumpLocation();
                }
            }
        }

        public bool NotDatabaseDumpAlreadyRestored
        {
            get { return (!DatabaseDumpAlreadyRestored); }
        }

        public bool RestoreDatabaseOnly
        {
            get { return m_RestoreDatabaseOnly; }
            set {
                m_RestoreDatabaseOnly = value;
                OnPropertyChanged("RestoreDatabaseOnly");
            }
        }

        public string ErrorMessage
        {
            get { return errorStore.ErrorMessage; }
            set {
                errorStore.ErrorMessage = value;
                OnPropertyChanged("ErrorMessage");

                // Assigning an empty value clears the message without logging anything; only a
                // non-empty message is logged and written to the console.
                if (!string.IsNullOrEmpty(value))
                {
                    Logger.error(ErrorMessage);
                    DLLImports.WriteToConsoleLine(ErrorMessage);
                }
            }
        }
        public List<KeyValuePair<string, string>> DumpInformation
        {
            get { return m_DumpInformation; }
            set { m_DumpInformation = value; }
        }
        /// <summary>
        /// Checks run in order: skipped restore, then missing text, then missing folder, then no
        /// dump files. DumpFiles is updated only on success, so a failing check leaves the previous
        /// text in place.
        /// </summary>
        public bool ValidateDumpLocation()
        {
            ErrorMessage = string.Empty;

            if (DatabaseDumpAlreadyRestored)
            {
                return true;
            }

            // IsNullOrWhiteSpace already covers the null and empty cases; this failure only logs
            // and leaves ErrorMessage empty.
            if (string.IsNullOrEmpty(DatabaseDumpLocation) || string.IsNullOrWhiteSpace(DatabaseDumpLocation))
            {
                Logger.error("Database dump location not specified");
                return false;
            }

            if (!Directory.Exists(DatabaseDumpLocation))
            {
                ErrorMessage = "ErrorDatabaseDumpLocationDoesNotExist";
                return false;
            }

            IdentifyAndIncludeDiffAndFullDumps();
            
            // Because of the fallback at the end of the scan, the list is empty here only when the
            // folder has no .dmp files at all.
            if (DBDumpFileList.Count <= 0)
            {
                ErrorMessage = "ErrorNoDumpPresent";
                return false;
            }

            DumpFiles = string.Join(", ", m_DBDumpFileListForSummary.ToArray());
            return true;
        }

        public List<string> DBDumpFileList
        {
            get { return m_DBDumpFileList; }
        }

        /// <summary>
        /// For each supported database, picks the differential with the highest number whose
        /// matching full dump exists. If none is found and any CommServ differential is present, it
        /// takes that database's first full dump instead. If nothing is chosen, it falls back to
        /// every .dmp file.
        /// </summary>
        private void IdentifyAndIncludeDiffAndFullDumps()
        {
            m_DBDumpFileList.Clear();
            m_DBDumpFileListForSummary.Clear();

            bool commservDiffDumpsPresent = false;

            // Keeps only file names, not full paths; later existence checks combine them with
            // DatabaseDumpLocation again.
            List<string> files = Directory.GetFiles(DatabaseDumpLocation, "*.dmp").Select(path => Path.GetFileName(path)).ToList();

            String[] diffFiles = files.Where(name => Regex.Match(name, "_DIFF_", RegexOptions.IgnoreCase).Success).ToArray();

            if(diffFiles.Length > 0)
            {
                string diffFilesString = string.Join(",", diffFiles);
                Logger.debug("Differential dump files persent in the given folder are [{0}]", diffFilesString);
                // A differential with "commserv" anywhere in its name turns on full-dump-only
                // inclusion for databases that have no usable differential.
                string[] commservDiffFiles = diffFiles.Where(name => Regex.Match(name, "commserv", RegexOptions.IgnoreCase).Success).ToArray();
                if (commservDiffFiles.Length > 0)
                {
                    commservDiffDumpsPresent = true;
                }
            }

            

            foreach (string dbName in ApplicationDefines.SupportedDatabases)
            {
                int maxDiffVal = 0;
                    
                // A differential belongs to a database only if its name starts with the database
                // name, compared without regard to case.
                string[] diffFilesForDB = diffFiles.Where(name => { return name.IndexOf(dbName, StringComparison.OrdinalIgnoreCase) == 0; } ).ToArray();
                string maxDiffFileName = string.Empty;

                foreach (var diffFileForDB in diffFilesForDB)
                {
                    // For Abc_DIFF_12.dmp, startIndex is 3+6=9 and endIndex is 11, so the text
                    // parsed below is "12".
                    int startIndex = diffFileForDB.IndexOf("_DIFF_", StringComparison.OrdinalIgnoreCase) + "_DIFF_".Length;
                    int endIndex = diffFileForDB.LastIndexOf(".dmp", StringComparison.OrdinalIgnoreCase);
                    int diffVal;
                    // A non-numeric suffix is skipped; since maxDiffVal starts at 0, a suffix of 0
                    // or below is never chosen.
                    if (!int.TryParse(diffFileForDB.Substring(startIndex, endIndex - startIndex), out diffVal))
                        continue;

                    // Strictly greater, so on a tie the first file found is kept.
                    if (diffVal > maxDiffVal)
                    {
                        maxDiffVal = diffVal;
                        maxDiffFileName = diffFileForDB;
                    }
                }

                if(maxDiffFileName.Length > 0)
                {
                    int indexOfDiffInName = maxDiffFileName.IndexOf("_DIFF_", StringComparison.OrdinalIgnoreCase);
                    // Replaces everything from _DIFF_ onward, so Abc_DIFF_12.dmp pairs with
                    // Abc_FULL.dmp.
                    string fullFileName = maxDiffFileName.Substring(0, indexOfDiffInName) + "_FULL.dmp";

                    if (!File.Exists(Path.Combine(DatabaseDumpLocation, fullFileName)))
                    {
                        Logger.debug("For the differential dump file [{0}] corresponding full dump file [{1}] does not exist in the dump location [{2}]. Therefore will be not considered for restore.", maxDiffFileName, fullFileName, DatabaseDumpLocation);
                        // Skips to the next database, so the full-dump-only branch below is not
                        // tried for this database either.
                        continue;                        
                    }
                    // The restore list gets only the differential; the summary list shows the full
                    // dump and then the differential.
                    m_DBDumpFileList.Add(maxDiffFileName);
                    m_DBDumpFileListForSummary.Add(fullFileName);
                    m_DBDumpFileListForSummary.Add(maxDiffFileName);
                    Logger.debug("Latest differential dump for [{0}] db is [{1}]", dbName, maxDiffFileName);
                }
                else if (commservDiffDumpsPresent)
                {
                    // Here dbName may appear anywhere in the name and is used as a regex pattern,
                    // unlike the prefix match used for differentials.
                    string[] filesOfDB = files.Where(name => Regex.Match(name, dbName, RegexOptions.IgnoreCase).Success).ToArray();
                    if(filesOfDB.Length > 0)
                    {
                        string[] fullFilesOfDB = filesOfDB.Where(name => Regex.Match(name, "_FULL", RegexOptions.IgnoreCase).Success).ToArray();
                        if (fullFilesOfDB.Length > 0)
                        {
                            // Takes the first matching _FULL file in the order GetFiles returned
                            // them.
                            string fullFileForDB = fullFilesOfDB[0];
                            m_DBDumpFileList.Add(fullFileForDB);
                            m_DBDumpFileListForSummary.Add(fullFileForDB);
                            Logger.debug("Including full dump file [{0}] from the dump location [{1}].", fullFileForDB, DatabaseDumpLocation);
                        }
                    }
                    
                }
            }

            if (m_DBDumpFileList.Count <= 0)
            {
                // Replaces both list objects rather than filling them, so a reference obtained
                // earlier from DBDumpFileList no longer reflects the current list.
                m_DBDumpFileList = Directory.GetFiles(DatabaseDumpLocation, "*.dmp").Select(path => Path.GetFileName(path)).ToList();
                m_DBDumpFileListForSummary = new List<string>(m_DBDumpFileList);
            }
        }

        public string DumpFiles
        {
            get { return m_DumpFiles; }
            set
            {
                m_DumpFiles = value;
                OnPropertyChanged("DumpFiles");
            }
        }


        public string DBFilePath
        {
            get
            {
                return m_DBFilePath;
            }
            set
            {
                m_DBFilePath = value;
                // Validation runs before the path's own notification, so listeners see
                // ValidDBFilePath change first.
                ValidDBFilePath = ValidateDBFilesLocation();
                OnPropertyChanged("DBFilePath");
            }
        }
        public bool ValidDBFilePath
        {
            get
            {
                return m_ValidDBFilePath;
            }
            set
            {
                m_ValidDBFilePath = value;
                OnPropertyChanged("ValidDBFilePath");
            }
        }

        /// <summary>
        /// Unlike dump validation, an empty path here sets ErrorLocationNotProvided.
        /// </summary>
        public bool ValidateDBFilesLocation()
        {
            ErrorMessage = string.Empty;

            if (string.IsNullOrEmpty(DBFilePath) || string.IsNullOrWhiteSpace(DBFilePath))
            {
                ErrorMessage = "ErrorLocationNotProvided";
                return false;
            }

            if (!Directory.Exists(DBFilePath))
            {
                ErrorMessage = "ErrorDatabaseFileLocationDoesNotExist";
                return false;
            }

            return true;
        }

        public string SQLInstance
        {
            get
            {
                return m_SQLInstance;
            }
            set
            {
                m_SQLInstance = value;
                OnPropertyChanged("SQLInstance");
            }
        }
        /// <summary>
        /// These flags and SkipSWCacheSync raise no PropertyChanged, so a bound view does not see
        /// changes made in code.
        /// </summary>
        public bool EnableDDBActivity { get {return m_EnableDDBActivity;} set { m_EnableDDBActivity = value;} }
        public bool DisableDDBActivity { get { return m_DisableDDBActivity; } set { m_DisableDDBActivity = value; } }
        
        public bool SuspendAllRunningJobs { get { return m_SuspendAllRunningJobs; } set { m_SuspendAllRunningJobs = value; } }
        public bool ResumeAllSuspendedJobs { get { return m_ResumeAllSuspendedJobs; } set { m_ResumeAllSuspendedJobs = value; } }

        public bool DisableAllSchedules { get { return m_DisableAllSchedules; } set { m_DisableAllSchedules = value; } }
        public bool EnableAllSchedules { get { return m_EnableAllSchedules; } set { m_EnableAllSchedules = value; } }

        public string DBLogFilePath
        {
            get
            {
                return m_DBLogFilePath;
            }
            set
            {
                m_DBLogFilePath = value;
                // Same order as DBFilePath: the valid flag is updated and notified before the path
                // itself.
                ValidDBLogFilePath = ValidateDBLogFileLocation();
                OnPropertyChanged("DBLogFilePath");
            }
        }
        public bool ValidDBLogFilePath
        {
            get
            {
                return m_ValidDBLogFilePath;
            }
            set
            {
                m_ValidDBLogFilePath = value;
                OnPropertyChanged("ValidDBLogFilePath");
            }
        }
        public bool SkipSWCacheSync { get { return m_SkipSWCacheSync; } set { m_SkipSWCacheSync = value; } }

        /// <summary>
        /// Same checks as ValidateDBFilesLocation, but a missing folder reports
        /// ErrorDatabaseLogFileLocationDoesNotExist.
        /// </summary>
        public bool ValidateDBLogFileLocation()
        {
            ErrorMessage = string.Empty;

            if (string.IsNullOrEmpty(DBLogFilePath) || string.IsNullOrWhiteSpace(DBLogFilePath))
            {
                ErrorMessage = "ErrorLocationNotProvided";
                return false;
            }

            if (!Directory.Exists(DBLogFilePath))
            {
                ErrorMessage = "ErrorDatabaseLogFileLocationDoesNotExist";
                return false;
            }

            return true;
        }
    }
}
