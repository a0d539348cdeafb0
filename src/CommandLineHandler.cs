/*
 * Parses the recovery tool's command line into settings, checks and completes them, and then runs
 * the recovery steps in order. The caller builds the handler with the raw arguments, which the
 * constructor logs, and then calls Read. Read parses the options into trimmed properties and ends
 * by calling Init. Init maps the operation name to an enum, writes every setting into the shared
 * DatabaseRestoreInformation object, and fills in default database file and log paths. Execute
 * then runs database recovery, name change and license work, and cluster conversion in that order,
 * stopping at the first step that reports failure. A help option sets a flag that makes Read, Init
 * and Execute return true without doing further work.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CSRecoveryAssistant
{
    public class CommandLineHandler
    {
        /// <summary>
        /// Set only by Read when it meets a help option. Once set, Init and Execute return true
        /// straight away without doing any work.
        /// </summary>
        private bool m_CmdLineHelpMode = false;
        /// <summary>
        /// The raw argument array as received. LogCommandLine and Read both walk it; neither
        /// changes it.
        /// </summary>
        private String[] m_CommandLineOptions;
        
        private string m_OperationType;
        private string m_ClientGroupName;
        private bool m_SkipDumpRestore;

        private string m_DBDumpLocation;
        private string m_DBFileLocation;
        private string m_DBLogFileLocation;

        private string m_LicenseFile;

        private bool m_ConvertToCluster = false;
        private bool m_ConvertToNonCluster = false;

        private bool m_RestoreDBOnly = false;        

        private bool m_EnableDDBActivity = false;
        private bool m_DisableDDBActivity = false;

        private bool m_SuspendAllRunningJobs = false;
        private bool m_ResumeAllSuspendedJobs = false;

        private bool m_DisableAllSchedules = false;
        private bool m_EnableAllSchedules = false;

        /// <summary>
        /// Starts as an empty list so that Execute's node loop does nothing when -tocluster was
        /// never given. -tocluster replaces the whole list, so only the last -tocluster on the line
        /// counts.
        /// </summary>
        private List<string> m_PhyNodesList = new List<string>();
        /// <summary>
        /// Trims surrounding whitespace. Calling Trim on null throws a NullReferenceException, so
        /// ClientGroupName's setter checks for null before calling this and keeps the old value
        /// when given null.
        /// </summary>
        private string ConvertTrim(String value) { return (value.Trim()); }
        /// <summary>
        /// Returns its argument unchanged. The operation-name comparisons in Init that use it are
        /// therefore exact and case-sensitive.
        /// </summary>
        private string ConvertLower(String value) { return (value); }

        private string m_FloatingHostname;

        private bool m_SkipSWCacheSync;

        /// <summary>
        /// The object returned by DatabaseRestoreInformation.Instance. Init writes the parsed
        /// settings into it and reads back its validity checks.
        /// </summary>
        DatabaseRestoreInformation dbRestoreInformation = DatabaseRestoreInformation.Instance;

        /// <summary>
        /// Only stores and logs the arguments. Nothing is parsed until Read is called.
        /// </summary>
        public CommandLineHandler(String[] args)
        {
            m_CommandLineOptions = args;

            LogCommandLine();
        }

        /// <summary>
        /// The stored value is trimmed but keeps its case, and Init matches it against the mode
        /// names exactly.
        /// </summary>
        public string OperationType
        {
            get
            {
                return m_OperationType;
            }
            set
            {
                m_OperationType = ConvertTrim (value);
            }
        }

        public string ClientGroupName
        {
            get
            {
                return m_ClientGroupName;
            }
            set
            {
                if (value != null)
                    m_ClientGroupName = ConvertTrim (value);
            }
        }

        public bool SkipDumpRestore
        {
            get
            {
                return m_SkipDumpRestore;
            }
            set
            {
                m_SkipDumpRestore = value;
            }
        }

        public string DBDumpLocation
        {
            get
            {
                return m_DBDumpLocation;
            }
            set
            {
                m_DBDumpLocation = ConvertTrim (value);
            }
        }

        public string DBFileLocation
        {
            get
            {
                return m_DBFileLocation;
            }
            set
            {
                m_DBFileLocation = ConvertTrim (value);
            }
        }

        public string DBLogFileLocation
        {
            get
            {
                return m_DBLogFileLocation;
            }
            set
            {
                m_DBLogFileLocation = ConvertTrim (value);
            }
        }

        public string LicenseFile
        {
            get
            {
                return m_LicenseFile;
            }
            set
            {
                m_LicenseFile = ConvertTrim (value);
            }
        }

        public bool ConvertToCluster
        {
            get
            {
                return m_ConvertToCluster;
            }
            set
            {
                m_ConvertToCluster = value;
            }
        }

        public bool ConvertToNonCluster
        {
            get
            {
                return m_ConvertToNonCluster;
            }
            set
            {
                m_ConvertToNonCluster = value;
            }
        }

        public bool RestoreDBOnly
        {
            get
            {
                return m_RestoreDBOnly;
            }
            set
            {
                m_RestoreDBOnly = value;
            }
        }

        public bool EnableDDBActivity
        {
            get
            {
                return m_EnableDDBActivity;
            }
            set
            {
                m_EnableDDBActivity = value;
            }
        }

        public bool DisableDDBActivity
        {
            get
            {
                return m_DisableDDBActivity;
            }
            set
            {
                m_DisableDDBActivity = value;
            }
        }

        public bool SuspendAllRunningJobs
        {
            get
            {
                return m_SuspendAllRunningJobs;
            }
            set
            {
                m_SuspendAllRunningJobs = value;
            }
        }

        public bool ResumeAllSuspendedJobs
        {
            get
            {
                return m_ResumeAllSuspendedJobs;
            }
            set
            {
                m_ResumeAllSuspendedJobs = value;
            }
        }

        public bool DisableAllSchedules
        {
            get
            {
                return m_DisableAllSchedules;
            }
            set
            {
                m_DisableAllSchedules = value;
            }
        }

        public bool EnableAllSchedules
        {
            get
            {
                return m_EnableAllSchedules;
            }
            set
            {
                m_EnableAllSchedules = value;
            }
        }

        public string FloatingHostName
        {
            get
            {
                return m_FloatingHostname;
            }
            set
            {
                // Trims the value directly. Read always passes the argument that follows
                // -floatinghostname.
                m_FloatingHostname = value.Trim();
            }
        }

        public bool SkipSWCacheSync
        {
            get
            {
                return m_SkipSWCacheSync;
            }
            set
            {
                m_SkipSWCacheSync = value;
            }
        }

        /// <summary>
        /// Called only at the end of Read, once an operation was given. It returns false on an
        /// unknown mode or when any dump or path check on dbRestoreInformation fails; the console
        /// line for a failed check is not printed here.
        /// </summary>
        private bool Init ()
        {
            if (m_CmdLineHelpMode)
                return true;

            // Example: "-operation ' Recovery '" is trimmed to "Recovery" and matches this chain.
            // "-operation recovery" matches no branch and falls through to the invalid-mode
            // message.
            if (this.OperationType == ConvertLower ("Staging"))
            {
                dbRestoreInformation.OperationType = EnumOperationType.Staging;
            }
            else if (this.OperationType == ConvertLower ("Recovery"))
            {
                dbRestoreInformation.OperationType = EnumOperationType.Recovery;
            }
            else if (this.OperationType == ConvertLower ("StandbyOff"))
            {
                dbRestoreInformation.OperationType = EnumOperationType.StandbyOff;
            }
            else if (this.OperationType == ConvertLower ("Maintenance"))
            {
                dbRestoreInformation.OperationType = EnumOperationType.Maintenance;
            }
            else if (this.OperationType == ConvertLower ("ReadOnlyProduction"))
            {
                dbRestoreInformation.OperationType = EnumOperationType.ReadOnlyProduction;
            }
            else
            {
                string outputToConsoleLine = String.Format("Invalid operation mode [{0}] specified", this.OperationType);
                Logger.debug(outputToConsoleLine);
                DLLImports.WriteToConsoleLine (outputToConsoleLine);
                return false;
            }

            // The flags are copied as they are, with no cross-check here. For example, giving both
            // -enableddbactivity and -disableddbactivity passes both as true.
            dbRestoreInformation.RestoreDatabaseOnly = this.RestoreDBOnly;
            dbRestoreInformation.DatabaseDumpAlreadyRestored = this.SkipDumpRestore;
            dbRestoreInformation.ClientGroupName = ClientGroupName;
            dbRestoreInformation.EnableDDBActivity = EnableDDBActivity;
            dbRestoreInformation.DisableDDBActivity = DisableDDBActivity;
            dbRestoreInformation.EnableAllSchedules = EnableAllSchedules;
            dbRestoreInformation.DisableAllSchedules = DisableAllSchedules;
            dbRestoreInformation.SuspendAllRunningJobs = SuspendAllRunningJobs;
            dbRestoreInformation.ResumeAllSuspendedJobs = ResumeAllSuspendedJobs;
            dbRestoreInformation.SkipSWCacheSync = SkipSWCacheSync;

            // With -skipdump, none of the three location settings is written to
            // dbRestoreInformation, even when they were supplied.
            if (!this.SkipDumpRestore)
            {                
                // The dump location must be set before ValidDump is read, because that check runs
                // against the object's current state.
                dbRestoreInformation.DatabaseDumpLocation = this.DBDumpLocation;
                if (!dbRestoreInformation.ValidDump)
                    return false;

                // Copied into a local so that the value can be passed by ref. When no
                // -dbfilelocation was given, SQLWrapper fills it in.
                string dbfilelocation = this.DBFileLocation;
                if (string.IsNullOrEmpty(dbfilelocation) || string.IsNullOrWhiteSpace(dbfilelocation))
                {
                   SQLWrapper.Instance.GetCommServeDBFilePath(ref dbfilelocation);                   
                }

                // The resolved path, whether given or filled in by SQLWrapper, is stored before
                // the log path is worked out, because the log path may reuse it.
                dbRestoreInformation.DBFilePath = dbfilelocation;
                if (!dbRestoreInformation.ValidDBFilePath)
                    return false;

                // With no -dblogfilelocation, the log file goes to the same folder as the database
                // files. For example, "-dbfilelocation D:\Data" alone makes both paths D:\Data.
                if (string.IsNullOrEmpty (this.DBLogFileLocation) || string.IsNullOrWhiteSpace(this.DBLogFileLocation))
                        this.DBLogFileLocation = dbfilelocation;

                dbRestoreInformation.DBLogFilePath = this.DBLogFileLocation;
                if (!dbRestoreInformation.ValidDBLogFilePath)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the tool's work after a successful Read. It relies on the properties Read filled in
        /// and does not check for itself that Read succeeded. It returns false as soon as any step
        /// reports failure, so later steps do not run.
        /// </summary>
        public bool Execute()
        {
            if (m_CmdLineHelpMode)
                return true;
            
            DLLImports.WriteToConsoleLine("");

            // Nothing from this object is passed to RecoveryHandler here; it is only constructed
            // before the license check and then run.
            RecoveryHandler recoveryHandler = new RecoveryHandler ();

            NameChangeAndLicenseManager nameChgAndLicMgr = new NameChangeAndLicenseManager();
            // The license path and floating hostname are set before ValidLicenseFilePath is read.
            // A bad license path therefore fails the run before any recovery work starts.
            nameChgAndLicMgr.LicenseFilePath = this.LicenseFile;
            nameChgAndLicMgr.FloatingHostName = this.FloatingHostName;
            if (!nameChgAndLicMgr.ValidLicenseFilePath)
                return false;

            if (!recoveryHandler.DoWork())
                return false;

            // With -restoreonly the run ends after the database step, skipping the name change,
            // license and cluster conversion stages.
            if (RestoreDBOnly)
                return true;

            // This check runs before the license flags below are set. When a license file was
            // given, the two flags are then set to fixed values ahead of DoWork.
            nameChgAndLicMgr.CheckNameChangeAndOrLicenseRequired();

            // A whitespace-only -license value has already been trimmed to empty by the setter, so
            // it counts as no license here.
            if (!string.IsNullOrEmpty(LicenseFile) && !string.IsNullOrWhiteSpace(LicenseFile))
            {
                nameChgAndLicMgr.IPChangeLicenseWillBeAppliedAutomatically = false;
                nameChgAndLicMgr.ApplyLicenseSelected = true;
            }

            if (!nameChgAndLicMgr.DoWork())
                return false;

            // The cluster stage runs on every full run. Whether anything changes depends on the
            // two flags and on the converter's own check.
            ClusterNonClusterConverter clusterConverter = new ClusterNonClusterConverter();
            clusterConverter.ConvertToCluster = this.ConvertToCluster;
            clusterConverter.ConvertToNonCluster = this.ConvertToNonCluster;
            clusterConverter.CheckClusterNonClusterConversionRequired();
            // Only the first four list entries map to PhysicalNode1 through PhysicalNode4; any
            // further entries are ignored. The nodes are assigned after
            // CheckClusterNonClusterConversionRequired runs. Example: "-tocluster a,b" sets only
            // PhysicalNode1 to "a" and PhysicalNode2 to "b".
            for (int i = 0; i < m_PhyNodesList.Count; i++)
            {
                if (i == 0)
                    clusterConverter.PhysicalNode1 = m_PhyNodesList[i];
                if (i == 1)
                    clusterConverter.PhysicalNode2 = m_PhyNodesList[i];
                if (i == 2)
                    clusterConverter.PhysicalNode3 = m_PhyNodesList[i];
                if (i == 3)
                    clusterConverter.PhysicalNode4 = m_PhyNodesList[i];
            }
            if (!clusterConverter.DoWork())
                return false;

            return true;
        }
        
        /// <summary>
        /// Prints the help text. Read calls it when it meets -?, -h or -help. Any change to the
        /// options in Read's switch needs a matching change here.
        /// </summary>
        public void Usage()
        {
            DLLImports.WriteToConsoleLine ("Usage");
            DLLImports.WriteToConsoleLine ("Recovers (or stages) a CommServe setup given a database dump\n");
            DLLImports.WriteToConsoleLine ("CSRecoveryAssistant.exe -operation <operation mode> -skipdump -dbdumplocation <db dump location> [-dbfilelocation <path to extract db files>] [-dblogfilelocation <path to extract db LOG file>] [-license <path to license file >] [-tononcluster] [-tocluster <physical node names>]");
            DLLImports.WriteToConsoleLine("\n");
            DLLImports.WriteToConsoleLine("\toperation \t Operations that can be performed");
            DLLImports.WriteToConsoleLine("\t\t\t Staging");
            DLLImports.WriteToConsoleLine("\t\t\t Recovery");
            DLLImports.WriteToConsoleLine("\t\t\t StandbyOff");
            DLLImports.WriteToConsoleLine("\t\t\t Maintenance");
            DLLImports.WriteToConsoleLine("\t\t\t ReadOnlyProduction");
            DLLImports.WriteToConsoleLine("\n");
            DLLImports.WriteToConsoleLine("\tskipdump \t [Optional] Indicates the database dump is already restored on the setup");
            DLLImports.WriteToConsoleLine("\n");
            DLLImports.WriteToConsoleLine("\trestoreonly \t [Optional] Indicates the database dump will be restored only on the setup and quit");
            DLLImports.WriteToConsoleLine("\n");
            DLLImports.WriteToConsoleLine("\tenableddbactivity \t [Optional] Enable DDB activity. Supported with recovery operation mode");
            DLLImports.WriteToConsoleLine("\n");
            DLLImports.WriteToConsoleLine("\tdisableddbactivity \t [Optional] Disable DDB activity. Supported with recovery operation mode");
            DLLImports.WriteToConsoleLine("\n");
            DLLImports.WriteToConsoleLine("\tenableallschedules \t [Optional] Enable all schedules. Supported with recovery operation mode");
            DLLImports.WriteToConsoleLine("\n");
            DLLImports.WriteToConsoleLine("\tdisableallschedules \t [Optional] Disable all schedules. Supported with recovery operation mode");
            DLLImports.WriteToConsoleLine("\n");
            DLLImports.WriteToConsoleLine("\tresumealljobs \t [Optional] Resume all jobs. Supported with recovery operation mode");
            DLLImports.WriteToConsoleLine("\n");
            DLLImports.WriteToConsoleLine("\tsuspendalljobs \t [Optional] Suspend all jobs. Supported with recovery operation mode");
            DLLImports.WriteToConsoleLine("\n");
            DLLImports.WriteToConsoleLine("\tdbdumplocation \t [Optional] Folder with database dumps");
            DLLImports.WriteToConsoleLine ("\t\t\t e.g., C:\\DB");
            DLLImports.WriteToConsoleLine ("\n");
            DLLImports.WriteToConsoleLine ("\tdbfilelocation \t [Optional] Folder to extract the database files");
            DLLImports.WriteToConsoleLine ("\t\t\t e.g., C:\\Data");
            DLLImports.WriteToConsoleLine ("\n");
            DLLImports.WriteToConsoleLine ("\tdblogfilelocation \t [Optional] Folder to extract the database LOG file");
            DLLImports.WriteToConsoleLine ("\t\t\t e.g., E:\\DBLog");
            DLLImports.WriteToConsoleLine ("\n");
            DLLImports.WriteToConsoleLine ("\tlicense \t [Optional] License file to apply");
            DLLImports.WriteToConsoleLine ("\t\t\t e.g., C:\\License\\licensefile.xml");
            DLLImports.WriteToConsoleLine ("\n");
            DLLImports.WriteToConsoleLine("\ttononcluster \t [Optional] Converts the cluster setup to non-cluster");
            DLLImports.WriteToConsoleLine("\n");
            DLLImports.WriteToConsoleLine("\ttocluster \t [Optional] Converts the non-cluster setup to cluster");
            DLLImports.WriteToConsoleLine("\t\t\t Also needs comma separated physical node hostnames");
            DLLImports.WriteToConsoleLine("\t\t\t Max 4 nodes can be specified ");
            DLLImports.WriteToConsoleLine("\t\t\t e.g., p1.com,p2.com");
            DLLImports.WriteToConsoleLine("\n");
            DLLImports.WriteToConsoleLine("\tgroupname \t [Optional] Specify comma separated client groups");
            DLLImports.WriteToConsoleLine("\t\t\t Works only with maintenance mode");
            DLLImports.WriteToConsoleLine("\t\t\t Except for the clients in group rest all are disabled");
            DLLImports.WriteToConsoleLine("\t\t\t e.g., cg1,cg2");
            DLLImports.WriteToConsoleLine("\n");
            DLLImports.WriteToConsoleLine("\tfloatinghostname \t [Optional] Specify if the CommCell uses a floating hostname");
            DLLImports.WriteToConsoleLine("\t\t\t e.g., name.domain.company.com");
            DLLImports.WriteToConsoleLine("\n");
        }

        /// <summary>
        /// Joins the arguments with a space after each one. For example, ["-operation", "Recovery"]
        /// is logged as "-operation Recovery " with a trailing space. Values such as paths and the
        /// floating hostname appear in the log as typed.
        /// </summary>
        void LogCommandLine()
        {
            string commandLineArgs = String.Empty;
            if (m_CommandLineOptions.Length > 0)
            {
                for (int i = 0; i < m_CommandLineOptions.Length; i++)
                {
                    commandLineArgs += m_CommandLineOptions[i] + " ";
                }
            }
            Logger.debug ("Command line arguments received : {0}", commandLineArgs);
        }

        /// <summary>
        /// Parses the arguments left to right, so a later option overrides an earlier one that sets
        /// the same field. It returns false on an unknown option, a value option at the end of the
        /// line, a missing -operation, or a failed Init. It returns true without calling Init when
        /// help was asked for.
        /// </summary>
        public bool Read()
        {
            int optionIndex = 0;
            bool operationSpecified = false;

            // optionIndex moves past each option here. Value-taking options advance it once more
            // inside the switch so that their value is skipped.
            while (optionIndex < m_CommandLineOptions.Length)
            {
                string commandArgument = m_CommandLineOptions[optionIndex];

                // Blank or whitespace-only arguments are skipped rather than reported as invalid
                // options.
                if (string.IsNullOrEmpty(commandArgument) || string.IsNullOrWhiteSpace(commandArgument))
                {
                    optionIndex++;
                    continue;
                }

                // Only one leading '-' or '/' is removed, and a bare word works as well. For
                // example, "/H" becomes "h" and means help, "operation" is accepted like
                // "-operation", and "--help" becomes "-help" and is rejected by the default
                // branch.
                if (commandArgument[0] == '-' || commandArgument[0] == '/')
                {
                    commandArgument = commandArgument.Substring(1);
                }

                // Option names are matched without regard to case. The values that follow them
                // keep their case.
                commandArgument = commandArgument.ToLower();

                switch (commandArgument)
                {
                    // Each value-taking option takes the next argument whatever it looks like. For
                    // example, "-operation -skipdump" sets the operation to "-skipdump", which
                    // Init later rejects as an invalid mode.
                    case "operation":
                        optionIndex++;
                        if (optionIndex >= m_CommandLineOptions.Length)
                        {
                            string outputToConsoleLine = String.Format ("Missing parameter for the command option [{0}]", commandArgument);
                            Logger.debug(outputToConsoleLine);
                            DLLImports.WriteToConsoleLine(outputToConsoleLine);
                            return false;
                        }
                        this.OperationType = m_CommandLineOptions[optionIndex];
                        // This flag, not the property's value, is what the check after the loop
                        // tests, so an operation given as a blank value still counts as specified.
                        operationSpecified = true;
                        break;

                    case "skipdump":
                        this.SkipDumpRestore = true;
                        break;

                    case "dbdumplocation":
                        optionIndex++;
                        if (optionIndex >= m_CommandLineOptions.Length)
                        {
                            string outputToConsoleLine = String.Format ("Missing parameter for the command option [{0}]", commandArgument);
                            Logger.debug(outputToConsoleLine);
                            DLLImports.WriteToConsoleLine(outputToConsoleLine);
                            return false;
                        }
                        this.DBDumpLocation = m_CommandLineOptions[optionIndex];
                        break;

                    case "dbfilelocation":
                        optionIndex++;
                        if (optionIndex >= m_CommandLineOptions.Length)
                        {
                            string outputToConsoleLine = String.Format ("Missing parameter for the command option [{0}]", commandArgument);
                            Logger.debug(outputToConsoleLine);
                            DLLImports.WriteToConsoleLine(outputToConsoleLine);
                            return false;
                        }
                        this.DBFileLocation = m_CommandLineOptions[optionIndex];
                        break;

                    case "dblogfilelocation":
                        optionIndex++;
                        if (optionIndex >= m_CommandLineOptions.Length)
                        {
                            string outputToConsoleLine = String.Format ("Missing parameter for the command option [{0}]", commandArgument);
                            Logger.debug(outputToConsoleLine);
                            DLLImports.WriteToConsoleLine(outputToConsoleLine);
                            return false;
                        }
                        this.DBLogFileLocation = m_CommandLineOptions[optionIndex];
                        break;

                    case "license":
                        optionIndex++;
                        if (optionIndex >= m_CommandLineOptions.Length)
                        {
                            string outputToConsoleLine = String.Format ("Missing parameter for the command option [{0}]", commandArgument);
                            Logger.debug(outputToConsoleLine);
                            DLLImports.WriteToConsoleLine(outputToConsoleLine);
                            return false;
                        }
                        this.LicenseFile = m_CommandLineOptions[optionIndex];
                        break;

                    // -tononcluster and -tocluster clear each other's flag, so whichever comes
                    // last wins. The node list from an earlier -tocluster is kept and still handed
                    // to the converter.
                    case "tononcluster":
                        this.ConvertToNonCluster = true;
                        this.ConvertToCluster = false;
                        break;

                    case "tocluster":
                        optionIndex++;
                        if (optionIndex >= m_CommandLineOptions.Length)
                        {
                            string outputToConsoleLine = String.Format ("Missing parameter for the command option [{0}]", commandArgument);
                            Logger.debug(outputToConsoleLine);
                            DLLImports.WriteToConsoleLine(outputToConsoleLine);
                            return false;
                        }
                        // Only the whole value is trimmed before splitting on commas; the parts
                        // are not trimmed and empty parts are kept. For example, "p1, p2" gives
                        // "p1" and " p2", and "p1,,p2" gives three entries including an empty one.
                        m_PhyNodesList = m_CommandLineOptions[optionIndex].Trim().Split(new Char[] { ',' }).ToList();
                        this.ConvertToCluster = true;
                        this.ConvertToNonCluster = false;
                        break;

                    // -restoreonly clears ConvertToCluster but leaves ConvertToNonCluster and the
                    // node list as they are. Execute stops before the cluster step in that case
                    // anyway.
                    case "restoreonly":
                        this.RestoreDBOnly = true;
                        this.ConvertToCluster = false;
                        break;

                    case "groupname":
                        optionIndex++;
                        if (optionIndex >= m_CommandLineOptions.Length)
                        {
                            string outputToConsoleLine = String.Format("Missing parameter for the command option [{0}]", commandArgument);
                            Logger.debug(outputToConsoleLine);
                            DLLImports.WriteToConsoleLine(outputToConsoleLine);
                            return false;
                        }
                        this.ClientGroupName = m_CommandLineOptions[optionIndex];
                        break;

                    case "enableddbactivity":
                        this.EnableDDBActivity = true;
                        break;

                    case "disableddbactivity":
                        this.DisableDDBActivity = true;
                        break;

                    case "enableallschedules":
                        this.EnableAllSchedules = true;
                        break;

                    case "disableallschedules":
                        this.DisableAllSchedules = true;
                        break;

                    case "resumealljobs":
                        this.ResumeAllSuspendedJobs = true;
                        break;

                    case "suspendalljobs":
                        this.SuspendAllRunningJobs = true;
                        break;

                    case "floatinghostname":
                        optionIndex++;
                        if (optionIndex >= m_CommandLineOptions.Length)
                        {
                            string outputToConsoleLine = String.Format ("Missing parameter for the command option [{0}]", commandArgument);
                            Logger.debug(outputToConsoleLine);
                            DLLImports.WriteToConsoleLine(outputToConsoleLine);
                            return false;
                        }
                        this.FloatingHostName = m_CommandLineOptions[optionIndex];
                        break;

                    case "skipswcachesync":
                        this.SkipSWCacheSync = true;
                        break;

                    // Help stops parsing at once, so options after it are never checked. An
                    // invalid option before it still makes Read return false first.
                    case "?":
                    case "h":
                    case "help":
                        m_CmdLineHelpMode = true;
                        Usage();
                        return true;

                    // Any unrecognized option fails the whole parse immediately. The message shows
                    // the name after prefix removal and lowercasing, not the original text.
                    default:
                        {
                            string outputToConsoleLine = String.Format("Invalid option [{0}] specified", commandArgument);
                            Logger.debug(outputToConsoleLine);
                            DLLImports.WriteToConsoleLine(outputToConsoleLine);
                            return false;
                        }
                }

                optionIndex++;
            }

            // Read returns at the help case, so this line is reached only if the flag was already
            // set before the loop ran.
            if (m_CmdLineHelpMode)
                return true;

            if (!operationSpecified)
            {
                string outputToConsoleLine = "Command option [-operation <operation mode>] not specified";
                Logger.debug(outputToConsoleLine);
                DLLImports.WriteToConsoleLine (outputToConsoleLine);
                return false;
            }

            // Init runs only after the whole line has parsed, so every property it reads holds the
            // last value given for it.
            if (!Init())
                return false;

            return true;
        }
    }
}
