/*
 * Restores the supported databases found in the dump location and reports progress through
 * DBRestoreState. DoWork drives a fixed order. InitializeDumpInformation maps each dump file to
 * the database name read from it, and CloseAllDBTransactions closes connections to those
 * databases. RestoreDatabase then works through each database: the CommServeDR helper writes an
 * option file listing its data and log files, those paths are rewritten to the user-chosen
 * directories, and the restore runs with that file. A failing step sets Failed and ends the chain;
 * full success reinitializes SQLWrapper and sets Stopped. The name-to-dump list is also published
 * on DatabaseRestoreInformation for the upgrade step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data.SqlClient;

namespace CSRecoveryAssistant
{
    public class DatabaseRestoreManager : ViewModelBase
    {
        private EnumDatabaseRestoreState m_DBRestoreState;
        /// <summary>
        /// The setter raises OnPropertyChanged on every assignment, even with an unchanged value,
        /// so a bound view sees each transition DoWork makes.
        /// </summary>
        public EnumDatabaseRestoreState DBRestoreState
        {
            get { return m_DBRestoreState; }
            set 
            { 
                m_DBRestoreState = value;
                OnPropertyChanged("DBRestoreState"); 
            }
        }

        public List<KeyValuePair<string,string>> DumpInformation
        {
            get { return m_DumpInformation; }
            set { m_DumpInformation = value; }
        }

        /// <summary>
        /// Key is the database name read from the dump and Value the full dump file path.
        /// InitializeDumpInformation appends to it without clearing, and RestoreDatabase processes
        /// it in that order.
        /// </summary>
        List<KeyValuePair<string, string>> m_DumpInformation = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Walks DBDumpFileList, joins each name to DatabaseDumpLocation, asks SQLWrapper for the
        /// database inside the dump, and keeps only supported databases. It returns false on the
        /// first dump whose name cannot be read, leaving pairs already added in the list.
        /// </summary>
        private bool InitializeDumpInformation()
        {
            string dumpLocation = DatabaseRestoreInformation.Instance.DatabaseDumpLocation;
            Logger.debug("Fetching the dump(s) and its database name from the database dump location [{0}]", dumpLocation);
            foreach (string dump in DatabaseRestoreInformation.Instance.DBDumpFileList)
            {
               string dumpFilePath = Path.Combine(dumpLocation, dump);
                string dbName = string.Empty;
                if(!SQLWrapper.Instance.GetDBNameFromBackupFile(dumpFilePath, ref dbName))
                {
                    return false;
                }

                // The name is lowercased before an exact Contains, so it matches only entries
                // stored in lowercase; the pair itself keeps the spelling read from the dump.
                if (ApplicationDefines.SupportedDatabases.Contains(dbName.ToLower()))
                {
                    DumpInformation.Add(new KeyValuePair<string, string>(dbName, dumpFilePath));
                }
                else
                {
                    Logger.debug("Database [{0}] is not supported for restore. Skipping it.", dbName);
                }
            }
            // List is a reference type, so the DatabaseRestoreInformation entry and this property
            // point at the same list, which DatabaseUpgradeWrapper later reads to choose what to
            // upgrade.
            DatabaseRestoreInformation.Instance.DumpInformation = DumpInformation;
            return true;
        }

        /// <summary>
        /// Stops at the first database whose connections cannot be closed; databases earlier in the
        /// list have already had theirs closed.
        /// </summary>
        private bool CloseAllDBTransactions()
        {
            foreach (KeyValuePair<string,string> kvp in DumpInformation)
            {
                if (!SQLWrapper.Instance.CloseAllDBTransactions(kvp.Key))
                {
                    Logger.error("Failed to close all the connection to database {0}", kvp.Key);
                    return false;
                }
                Logger.debug("Successfully closed all the connection to database {0}", kvp.Key);
            }
            return true;
        }

        /// <summary>
        /// Ignores the incoming dbFilePath value and starts from the configured DBFilePath, or
        /// DBLogFilePath when useDBLogFile is true. It appends the database name as a subfolder
        /// unless already present, and makes sure that directory exists.
        /// </summary>
        private bool AppendDBNameToDBFile(string dbName, ref string dbFilePath, bool useDBLogFile = false)
        {
            if(useDBLogFile)
            {
                dbFilePath = DatabaseRestoreInformation.Instance.DBLogFilePath;
            }
            else
            {
                dbFilePath = DatabaseRestoreInformation.Instance.DBFilePath;
            }
            
            string partOfDBPath = "/" + dbName + "/";
            // The trailing slash is added only for the test, so a path ending in the name also
            // counts. With dbName CommServ, /data/sql becomes /data/sql/CommServ, while
            // /data/CommServ and /data/CommServ/extra are left as they are; the match ignores
            // case.
            if ((dbFilePath.TrimEnd('/') + "/").IndexOf(partOfDBPath, StringComparison.OrdinalIgnoreCase) < 0)
            {
                dbFilePath = dbFilePath + "/" + dbName;
            }

            // Create directory if does not exists
            if (Directory.Exists(dbFilePath))
                return true;

            // Create the directory
            const int S_IRWXU = 448;
            const int S_IRGRP = 32;
            const int S_IWGRP = 16;
            const int S_IXGRP = 8;

            try
            {
                Directory.CreateDirectory(dbFilePath);
                // CreateDirectory also creates missing parents. chmod then sets the mode directly,
                // unaffected by the process umask: 448|32|16|8 = 504, octal 0770, which is read,
                // write and execute for owner and group and nothing for others.
                DLLImports.chmodSetPermission(dbFilePath, S_IRWXU | S_IRGRP | S_IWGRP | S_IXGRP);
            }
            catch (Exception ex)
            {
                Logger.debug("Exception received when creating the directory [{0}]. Error [{1}]", dbFilePath, ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns one file name per line of the option file. Each name is taken from the text
        /// between the last '[' on the line and the end, with any directory part cut at the last
        /// '/' or, failing that, the last backslash.
        /// </summary>
        private string[] GetAllDBFileNames(string[] lines)
        {
            string[] dbFiles = new string[lines.Count()];

            for (int i = 0; i < lines.Count(); i++)
            {
                string line = lines[i];
                // A line without '[' makes LastIndexOf return -1 and Substring throw; the caller's
                // catch turns that into false.
                string temp = line.Substring(line.LastIndexOf("["));
                // Substring(1, k), with k the index of ']', keeps the bracket:
                // [/data/CommServ.mdf] gives /data/CommServ.mdf] and then CommServ.mdf]. The
                // search and replacement paths built from these names carry the same bracket, so
                // it survives the rewrite.
                temp = temp.Substring(1, temp.LastIndexOf("]"));
                if (temp.LastIndexOf("/") != -1)
                    temp = temp.Substring(temp.LastIndexOf("/") + 1);
                else
                    temp = temp.Substring(temp.LastIndexOf("\\") + 1);

                dbFiles[i] = temp;
            }

            return dbFiles;
        }

        /// <summary>
        /// Rewrites the data and log file paths inside the option file so the restore puts the
        /// files under the user's chosen directories. Every line but the last is taken as a data
        /// file and the last line as the log file. The original directories come from the first and
        /// last lines. Each old full path is found in the file text and replaced by the target
        /// directory plus the same file name, and the result is written back over the file.
        /// </summary>
        private bool ReplaceDBFilePathInOptionFile(string dbName, string optionFileAbsPath)
        {
            try
            {
                string[] lines = File.ReadLines(optionFileAbsPath).ToArray();
                string fileText = File.ReadAllText(optionFileAbsPath);
                // Fetch the name of the files
                string[] fileNames = GetAllDBFileNames(lines);

                // An empty option file yields no names and skips the rewrite, and the method still
                // returns true.
                if (lines.Count() > 0)
                {
                    // The separator used to rebuild the old paths is chosen from the first line
                    // alone: if that path has no '/', backslashes are assumed for every line.
                    bool useBackSlash = false;
                    string firstLine = lines[0];
                    string lastLine = lines[lines.Count() - 1];

                    // find the path and replace it with the cached value
                    string temp = firstLine.Substring(firstLine.LastIndexOf("["));
                    // Example: [/var/sql/data/CommServ.mdf] yields the directory /var/sql/data.
                    temp = temp.Substring(1, temp.LastIndexOf("]"));
                    if (temp.LastIndexOf("/") != -1)
                        temp = temp.Substring(0, temp.LastIndexOf("/"));
                    else
                    {
                        temp = temp.Substring(0, temp.LastIndexOf("\\"));
                        useBackSlash = true;
                    }
                    string replacableDatabaseFilePath = temp;
                    Logger.debug("DB file path from option file is [{0}]", replacableDatabaseFilePath);

                    // For log file
                    temp = lastLine.Substring(lastLine.LastIndexOf("["));
                    temp = temp.Substring(1, temp.LastIndexOf("]"));
                    if (temp.LastIndexOf("/") != -1)
                        temp = temp.Substring(0, temp.LastIndexOf("/"));
                    else
                        temp = temp.Substring(0, temp.LastIndexOf("\\"));
                    string replacableLogFilePath = temp;
                    Logger.debug("Log file path from option file is [{0}]", replacableLogFilePath);

                    // Append dbname to db log/data file path
                    string userDefinedDBFilePath = DatabaseRestoreInformation.Instance.DBFilePath;
                    // AppendDBNameToDBFile replaces the passed value anyway and creates the
                    // directory; the log directory follows below with useDBLogFile set.
                    if(!AppendDBNameToDBFile(dbName, ref userDefinedDBFilePath))
                    {
                        return false;
                    }
                    Logger.debug("User specified DB file path [{0}] after appending db name", userDefinedDBFilePath);
                    
                    string userDefinedLogPath = DatabaseRestoreInformation.Instance.DBLogFilePath;
                    if (!AppendDBNameToDBFile(dbName, ref userDefinedLogPath, true))
                    {
                        return false;
                    }
                    Logger.debug("User specified log file path [{0}] after appending db name", userDefinedLogPath);
                    
                    // Take both paths into consideration while doing replacement in option file
                    for (int i = 0; i < fileNames.Count(); i++)
                    {
                        string replacableFilePath;
                        string replacablePath;
                        
                        // With three names, indexes 0 and 1 map from the data directory to
                        // userDefinedDBFilePath, and index 2, the last line, maps from the log
                        // directory to userDefinedLogPath.
                        if (i < fileNames.Count() - 1)
                        {
                            if (useBackSlash)
                                replacableFilePath = replacableDatabaseFilePath + "\\" + fileNames[i];   
                            else
                                replacableFilePath = replacableDatabaseFilePath + "/" + fileNames[i];

                            // Target paths always use '/', whichever separator the option file
                            // used.
                            replacablePath = userDefinedDBFilePath + "/" + fileNames[i];
                        }
                        else
                        {
                            if(useBackSlash)
                                replacableFilePath = replacableLogFilePath + "\\" + fileNames[i];
                            else
                                replacableFilePath = replacableLogFilePath + "/" + fileNames[i];

                            replacablePath = userDefinedLogPath + "/" + fileNames[i];
                        }

                        // Only the first case-insensitive occurrence is replaced; a path that does
                        // not appear in the text is skipped silently.
                        int index = fileText.IndexOf(replacableFilePath, StringComparison.OrdinalIgnoreCase);
                        if (index >= 0)
                        {
                            fileText = fileText.Remove(index, replacableFilePath.Length);
                            fileText = fileText.Insert(index, replacablePath);
                        }
                    }

                    // The file written here is the temporary copy made by GenerateOptionFile, not
                    // the one in the dump location.
                    File.WriteAllText(optionFileAbsPath, fileText);
                    Logger.debug("Replaced db file path [{0}] of restored database with [{1}]", replacableDatabaseFilePath, userDefinedDBFilePath);
                    Logger.debug("Replaced log file path [{0}] of restored database with [{1}]", replacableLogFilePath, userDefinedLogPath);
                }
            }
            catch (Exception e)
            {
                Logger.error("Exception received in ReplaceDBFilePathInOptionFile. Error [{0}]", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs CommServeDR in -fileinfo mode against the dump and expects it to leave
        /// &lt;dbName&gt;.opt in the dump location. That file is copied, overwriting any earlier
        /// one, to CSRecoveryAssistant under the base temp directory, and optionFileAbsPath
        /// receives the copy's path.
        /// </summary>
        private bool GenerateOptionFile(string dbName, string dumpFilePath, ref string optionFileAbsPath)
        {
            SQLWrapper sqlWrapper = SQLWrapper.Instance;
           
            string runCommServeExecutablePath = Path.Combine(CVRegistry.Instance.BaseHome, "./CommServeDR");
           
            Logger.debug("Getting option file for database {0} : dump {1}", dbName, dumpFilePath);
            string runCommServeArguments = string.Format("-fileinfo \"{0}\" -metadata -vm {1} -DB {2} -S {3} -U {4}",
                    /* Backup set file path */ dumpFilePath,
                    /* Virtual machine */       ProductDetails.Instance.InstanceName,
                    /* Database name */         dbName,
                    /* SQL Instance */          sqlWrapper.SQLInstance,
                    /* Sql User */              sqlWrapper.CVSQLAdminUser);

            Logger.debug("Launching {0} {1}", runCommServeExecutablePath, runCommServeArguments);
            // The password goes in the helper's environment, out of its argument list that any user can read
            if (!UtilAPIs.ExecuteProcess(runCommServeExecutablePath, runCommServeArguments, true, 0, 0, new Dictionary<string, string> { { "SQLCMDPASSWORD", sqlWrapper.CVSQLAdminPassWord } }))
            {
                Logger.error("Failed to the get the db file info from the dump {0}. Check CommServeDR.log", dumpFilePath);
                return false;
            }
            // For dbName CommServ and dump location /backup, this is /backup/CommServ.opt.
            string optionFile = DatabaseRestoreInformation.Instance.DatabaseDumpLocation + "/" + dbName + ".opt";
            if (!File.Exists(optionFile))
            {
                Logger.error("Failed to the generate the option file {0} from the dump {1}. Check CommServeDR.log", optionFile, dumpFilePath);
                return false;
            }

            // CreateDirectory and File.Copy are outside any try, so their exceptions propagate out
            // of DoWork instead of returning false.
            Directory.CreateDirectory(CVRegistry.Instance.BaseTempDirectory + "/CSRecoveryAssistant");
            optionFileAbsPath = CVRegistry.Instance.BaseTempDirectory + "/CSRecoveryAssistant/" + dbName + ".opt";

            File.Copy(optionFile, optionFileAbsPath, true);
            if (!File.Exists(optionFileAbsPath))
            {
                Logger.error("Failed to copy option file to temp location {0} from the dump {1}. Check CommServeDR.log", optionFileAbsPath, dumpFilePath);
                return false;
            }
                
            Logger.debug("Successfully retrieved the db file info from the dump", dumpFilePath);

            return true;
        }

        /// <summary>
        /// Both steps must succeed; a false from either stops before the restore of this database.
        /// </summary>
        private bool GenerateOptionFileAndReplaceDBFilePath(string dbName, string dumpFilePath, ref string optionFileAbsPath)
        {
            if(!GenerateOptionFile(dbName, dumpFilePath, ref optionFileAbsPath))
            {
                return false;
            }

            if(!ReplaceDBFilePathInOptionFile(dbName, optionFileAbsPath))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works through the dump pairs in list order. For each it prepares the rewritten option
        /// file, then runs CommServeDR -restore, passing that file with -rename and the SQL
        /// password in SQLCMDPASSWORD as GenerateOptionFile does.
        /// </summary>
        private bool RestoreDatabase()
        {
            SQLWrapper sqlWrapper = SQLWrapper.Instance;
            string runCommServeExecutablePath = Path.Combine(CVRegistry.Instance.BaseHome, "./CommServeDR");

            foreach(KeyValuePair<string,string> kvp in DumpInformation)
            {
                string optionFileAbsPath = string.Empty;
                if(!GenerateOptionFileAndReplaceDBFilePath(kvp.Key, kvp.Value, ref optionFileAbsPath))
                {
                    return false;
                }
                
                Logger.debug("Restoring database {0}", kvp.Key);
                string runCommServeArguments = string.Format("-restore \"{0}\" -metadata -vm {1} -DB {2} -S {3} -rename \"{4}\" -U {5}",
                        /* Backup set file path */ kvp.Value,
                        /* Virtual machine */       ProductDetails.Instance.InstanceName,
                        /* Database name */         kvp.Key,
                        /* SQL Instance */          sqlWrapper.SQLInstance,
                        /* Option file */           optionFileAbsPath,
                        /* Sql User */              sqlWrapper.CVSQLAdminUser);

                Logger.debug("Launching {0} {1}", runCommServeExecutablePath, runCommServeArguments);
                // Stops at the first failed restore; databases restored earlier in the loop stay
                // restored.
                if (!UtilAPIs.ExecuteProcess(runCommServeExecutablePath, runCommServeArguments, true, 0, 0, new Dictionary<string, string> { { "SQLCMDPASSWORD", sqlWrapper.CVSQLAdminPassWord } }))
                {
                    Logger.error("Failed restoring database {0}", kvp.Key);
                    return false;
                }
                Logger.debug("Successfully restored database {0}", kvp.Key);
            }
            return true;
        }
        
        /// <summary>
        /// Returns true without doing anything when the dump is already marked restored or the
        /// state is already Stopped. Otherwise it runs the three steps in order, writing a progress
        /// label before each and Done. or Failed. after it.
        /// </summary>
        public bool DoWork()
        {
            if(DatabaseRestoreInformation.Instance.DatabaseDumpAlreadyRestored)
            {
                DBRestoreState = EnumDatabaseRestoreState.Stopped;
            }

            if(DBRestoreState == EnumDatabaseRestoreState.Stopped)
            {
                return true;
            }

            DLLImports.WriteToConsole("Initializing information from the database dump ...");

            DBRestoreState = EnumDatabaseRestoreState.Running;

            // Fill DumpInformation - Database : Dumpfile
            if (!InitializeDumpInformation())
            {
                DLLImports.WriteToConsoleLine("Failed.");
                DBRestoreState = EnumDatabaseRestoreState.Failed;
                return false;
            }
            
            DLLImports.WriteToConsoleLine("Done.");
            DLLImports.WriteToConsole("Close all database connections ...");
          
            // Close all existing connections
            if (!CloseAllDBTransactions())
            {
                DLLImports.WriteToConsoleLine("Failed.");
                DBRestoreState = EnumDatabaseRestoreState.Failed;
                return false;
            }

            DLLImports.WriteToConsoleLine("Done.");
            DLLImports.WriteToConsole("Restoring database ...");
          
            // Start restore
            if (!RestoreDatabase())
            {
                DLLImports.WriteToConsoleLine("Failed.");
                DBRestoreState = EnumDatabaseRestoreState.Failed;
                return false;
            }

            DLLImports.WriteToConsoleLine("Done.");

            // Reached only when all three steps succeeded.
            SQLWrapper.Instance.ReInit();

            DBRestoreState = EnumDatabaseRestoreState.Stopped;
            return true;
        }
    }
}
