/*
 * Keeps two SQL Server connections, one to the CommServ database and one to Master, behind a
 * singleton that is created on first use, and runs recovery-time reads and updates against them.
 * Init reads the instance name and auth type from CVRegistry, decrypts the stored admin login, and
 * builds both connection strings; ReInit repeats this after the database is replaced. Most
 * operations build a T-SQL batch, usually with string.Format and values escaped by
 * EscapeSqlLiteral, and pass it to one of the two ExecQuery overloads. Each overload opens the
 * chosen shared connection, runs the batch with a 300-second timeout and closes the connection
 * again, so calls must run one at a time. Results come back as a bool, with details sent to
 * Logger, and reads return their values through ref parameters taken from the first result row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

namespace CSRecoveryAssistant
{
    class SQLWrapper
    {
        /// <summary>
        /// Format for SQL logins, where {0} is the user, {1} the password, {2} the server or
        /// instance and {3} the database; Init fills it once for CommServ and once for Master.
        /// </summary>
        string m_SqlConnectionTemplate = "user id={0};password={1};server={2};database={3};Trusted_Connection=no;";
        /// <summary>
        /// Integrated-security format used when the registry auth type is 1, where {0} is the
        /// server and {1} the database; it carries no user or password.
        /// </summary>
        string m_sqlConnectionWinAuthModeTemplate = "server={0};database={1};Trusted_Connection=Yes;";

        /// <summary>
        /// Default login name, which InitCVSQLAdminUserInformation overwrites whenever decryption
        /// succeeds.
        /// </summary>
        string m_CVSQLAdminUser = "sqladmin_cv";
        /// <summary>
        /// Both connections are built by Init and reused by every ExecQuery call, which opens and
        /// closes them around each batch instead of holding them open.
        /// </summary>
        SqlConnection m_CommServConnection;
        SqlConnection m_MasterConnection;
        static SQLWrapper _instance;

        /// <summary>
        /// Filled from the decrypted registry value and placed only into the SQL-login connection
        /// strings.
        /// </summary>
        string m_CVSQLAdminPassWord;
        string m_SQLInstance;
        public static SQLWrapper Instance
        {
            get
            {
                // The instance is created on first access, and its constructor runs Init, so the
                // registry reads and the credential decryption happen at that moment.
                if (_instance == null)
                {
                    _instance = new SQLWrapper();
                }
                return _instance;
            }
        }

        private SQLWrapper()
        {
            // Init's result is dropped here. If decryption fails, both connection fields stay
            // null, and the first ExecQuery catches the NullReferenceException from Open, logs it
            // and returns false.
            Init();
        }

        public string CVSQLAdminUser
        {
            get { return m_CVSQLAdminUser; }
            set { m_CVSQLAdminUser = value; }
        }

        public string CVSQLAdminPassWord
        {
            get { return m_CVSQLAdminPassWord; }
            set { m_CVSQLAdminPassWord = value; }
        }

        public string SQLInstance
        {
            get { return m_SQLInstance; }
            set { m_SQLInstance = value; }
        }

        /// <summary>
        /// Splits the decrypted registry value into a login and a password, using a leading decimal
        /// length prefix for the login. For example, "4userpass" gives numbers[0] = "4", so the
        /// user is Substring(1, 4) = "user" and the password is Substring(5) = "pass".
        /// </summary>
        private bool InitCVSQLAdminUserInformation()
        {
            string decryptedStr = String.Empty;
            // On failure the user and password fields keep their previous values, and Init stops
            // before building any connection.
            if (!UtilAPIs.Decrypt(CVRegistry.Instance.SQLPassword, out decryptedStr))
            {
                Logger.error("Failed to decrypt sql admin information");
                return false;
            }

            // Splitting on runs of non-digits makes numbers[0] the digits at the very start of the
            // string, or an empty string when the string begins with a non-digit.
            var numbers = Regex.Split(decryptedStr, @"\D+");
            if(numbers.Length == 0)
            {
                Logger.error("Failed to read the decrypted sql admin information");
                return false;
            }

            int userLength = 0;
            var strUserLength = numbers[0];
            // With no leading digits, userLength stays 0, so the user becomes empty and the whole
            // string becomes the password.
            if (!string.IsNullOrEmpty(strUserLength))
            {
                userLength = int.Parse(strUserLength);
            }
            // If the prefix claims more characters than remain, Substring throws
            // ArgumentOutOfRangeException, and nothing in this class catches it.
            CVSQLAdminUser = decryptedStr.Substring(numbers[0].Length, userLength);
            CVSQLAdminPassWord = decryptedStr.Substring(numbers[0].Length + userLength);
            return true;
        }

        /// <summary>
        /// Rebuilds both connection objects from the current registry values. It returns false only
        /// when credential decryption fails, and in that case both connection fields keep whatever
        /// they held before.
        /// </summary>
        bool Init()
        {
            SQLInstance = CVRegistry.Instance.SQLInstance;
            var authType = CVRegistry.Instance.SQLAuthType;
            // The credentials are decrypted before the auth type is checked, so a decryption
            // failure stops even a Windows-auth setup from getting connections.
            if (!InitCVSQLAdminUserInformation())
            {
                return false;
            }

            // Only the value 1 selects integrated security; any other auth type falls through to
            // the SQL-login branch.
            if (authType == 1)
            {
                // Windows Auth Mode
                var connection = string.Format(m_sqlConnectionWinAuthModeTemplate, SQLInstance, "CommServ");
                // The SqlConnection is only constructed here; it is not opened until ExecQuery
                // runs.
                m_CommServConnection = new SqlConnection(connection);
                connection = string.Format(m_sqlConnectionWinAuthModeTemplate, SQLInstance, "Master");
                m_MasterConnection = new SqlConnection(connection);
            }
            else
            {
                // sql auth mode
                var connection = string.Format(m_SqlConnectionTemplate, CVSQLAdminUser, CVSQLAdminPassWord, SQLInstance, "CommServ");
                m_CommServConnection = new SqlConnection(connection);
                connection = string.Format(m_SqlConnectionTemplate, CVSQLAdminUser, CVSQLAdminPassWord, SQLInstance, "Master");
                m_MasterConnection = new SqlConnection(connection);
            }
            return true;
        }

        // Reiniting with latest credential info after CSDB is restored
        public bool ReInit()
        {
            // Rereads the registry and replaces both connection fields with new objects, so later
            // queries pick up credentials or an instance name that changed with the restored
            // database.
            if (!Init())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal; for example, it's
        /// becomes it''s. A null stays null, and string.Format then renders it as an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public bool ExecQuery(string sql, ref DataTable dataTable, bool useMaster = false, params SqlParameter[] parameters)
        {
            SqlConnection connection;
            SqlCommand command;
            SqlDataReader dataReader;
            
            try
            {
                // The connection is a shared field, so if it is already open from an overlapping
                // call, Open throws and the first catch returns false.
                if (useMaster)
                {
                    connection = m_MasterConnection;
                }
                else
                {
                    connection = m_CommServConnection;
                }
                // A failure here, including a null connection when Init did not finish, is
                // reported as a connection failure for the chosen database.
                connection.Open();
            }
            catch (Exception ex)
            {
                Logger.error("Failed to connect to database [{0}] on sql server instance [{1}]", (useMaster)?"Master":"CommServ", SQLInstance);
                Logger.error(ex.Message);
                return false;
            }
            
            try
            {                
                command = new SqlCommand(sql, connection);
                // With no parameters, params gives an empty array and AddRange adds nothing.
                command.Parameters.AddRange(parameters);
                // 300 seconds allows long batches such as the backup-header read; a timeout raises
                // an exception that the catch below turns into false.
                command.CommandTimeout = 300;
                System.Diagnostics.Stopwatch queryWatch = System.Diagnostics.Stopwatch.StartNew();
                dataReader = command.ExecuteReader();
                // Load adds the rows to whatever the table already holds, and the schema comes
                // from the first result set the reader returns.
                dataTable.Load(dataReader);
                queryWatch.Stop();
                // Slow batches over 10 seconds are reported on the console, not through Logger,
                // together with the full SQL text.
                if (queryWatch.Elapsed.TotalSeconds > 10)
                {
                    Console.WriteLine("SQL Query[{0}] is taking more than 10 secs: TimeTaken [{1} secs]", sql, queryWatch.Elapsed.TotalSeconds);
                }               
            }
            catch (Exception ex)
            {                
                // The connection is closed so the next call can open it again; the logged text is
                // the same connection message as the first catch, even though this failure
                // happened while executing.
                connection.Close();
                Logger.error("Failed to connect to database [{0}] on sql server instance [{1}]", (useMaster) ? "Master" : "CommServ", SQLInstance);
                Logger.error(ex.Message);
                return false;
            }
            // On success the connection is closed before the reader is closed and the command
            // disposed.
            connection.Close();
            dataReader.Close();
            command.Dispose();
            return true;
        }
        /// <summary>
        /// Runs a batch that returns no rows. A call such as ExecQuery(sql) or ExecQuery(sql, true)
        /// binds to this overload, because the other overload needs a ref DataTable.
        /// </summary>
        public bool ExecQuery(string sql, bool useMaster = false)
        {
            SqlConnection connection;
            SqlCommand command;

            try
            {
                
                if (useMaster)
                {
                    connection = m_MasterConnection;
                }
                else
                {
                    connection = m_CommServConnection;
                }
                connection.Open();
            }
            catch (Exception ex)
            {
                Logger.error("Failed to connect to database [{0}] on sql server instance [{1}]", (useMaster) ? "Master" : "CommServ", SQLInstance);
                Logger.error(ex.Message);
                return false;
            }

            try
            {
                command = new SqlCommand(sql, connection);
                command.CommandTimeout = 300;
                System.Diagnostics.Stopwatch queryWatch = System.Diagnostics.Stopwatch.StartNew();
                // The affected-row count is discarded, so an UPDATE that matches no rows still
                // returns true.
                command.ExecuteNonQuery();
                queryWatch.Stop();
                if (queryWatch.Elapsed.TotalSeconds > 10)
                {
                    Console.WriteLine("SQL Query[{0}] is taking more than 10 secs: TimeTaken [{1} secs]", sql, queryWatch.Elapsed.TotalSeconds);
                }
            }
            catch (Exception ex)
            {
                // Unlike the reader overload, this overload logs the full SQL text of the failing
                // batch.
                Logger.error("There was an exception running the sql query [{0}]", sql);
                Logger.error(ex.Message);
                connection.Close();
                return false;
            }
            command.Dispose();
            connection.Close();
            return true;
        }

        /// <summary>
        /// Gets the folder that holds the CommServ primary data file and then trims it back above
        /// any supported database folder. It works only when the query returns at least one row.
        /// </summary>
        public bool GetCommServeDBFilePath(ref string dbFilePath)
        {
            // In sys.filegroups, filegroup_guid is NULL for the PRIMARY filegroup, so the query
            // returns the physical paths of the primary-filegroup files of the connection's
            // database.
            string sql = @"SELECT physical_name FROM sys.database_files a 
INNER JOIN sys.filegroups b ON a.data_space_id = b.data_space_id 
WHERE filegroup_guid IS NULL
";

            DataTable dataTable = new DataTable();
            if (!ExecQuery(sql, ref dataTable))
            {
                return false;
            }

            // Only the first row is used; an empty result makes Rows[0] throw
            // IndexOutOfRangeException, which is not caught here.
            string csPrimaryFilePath = dataTable.Rows[0]["physical_name"].ToString();
            Logger.debug("Retrieved CommServ DB primary file path [{0}]", csPrimaryFilePath);

            dbFilePath = Path.GetDirectoryName(csPrimaryFilePath);

            // Each supported database name is searched as "\name", ignoring case, and the path is
            // cut at the first match. For example, "D:\Data\XYZ\Sub" becomes "D:\Data" if XYZ is
            // in the list. Only backslash separators are matched, and the check is a substring
            // test, so "\XYZabc" also matches.
            foreach (string installedDb in ApplicationDefines.SupportedDatabases)
            {
                string subDBName = "\\" + installedDb;
                int subDBIndex = dbFilePath.IndexOf(subDBName, StringComparison.OrdinalIgnoreCase);
                if (subDBIndex >= 0)
                {
                    dbFilePath = dbFilePath.Substring(0, subDBIndex);
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the database name stored in a backup file. It runs RESTORE HEADERONLY on the
        /// server and takes the first distinct dbname from that output.
        /// </summary>
        public bool GetDBNameFromBackupFile(string dmpFilePath, ref string dbName)
        {
            // The path ends up inside two nested literals, the outer batch and then the dynamic
            // RESTORE, so each quote becomes four. For example, a'b becomes a''''b in the batch,
            // a''b in @sqlQuery, and a'b in the RESTORE statement. Because this text goes through
            // string.Format, any literal brace added to the batch must be doubled.
            string sql = string.Format(
@"SET NOCOUNT ON    
IF OBJECT_ID('tempdb.dbo.#tblDBDumpHeader') IS NOT NULL DROP TABLE #tblDBDumpHeader        
DECLARE @sqlQuery    nvarchar(max)                                                         
SET  @sqlQuery = 'restore headeronly from disk = ''{0}'''                                  
                                                                                           
DECLARE @SQL_version int = 0                                                               
DECLARE @SQL_build_version int   = 0                                                       
                                                                                           
DECLARE @versionPart varchar(25)                                                           
SELECT  @versionPart = SUBSTRING(@@version, CHARINDEX(' - ', @@version)+3, 20)             
--The version received in the previous stmt contains string separated by space. get rid of it   
SELECT  @versionPart = SUBSTRING(@versionPart, 1, CHARINDEX(' ', @versionPart))            
                                                                                           
DECLARE @X xml                                                                             
SELECT @X = CONVERT(xml,'<root><s>' + REPLACE(@versionPart,'.','</s><s>') + '</s></root>') 
                                                                                           
DECLARE @sqlVersionTable TABLE (id int not null identity(1,1), versionId INT)              
                                                                                           
INSERT INTO @sqlVersionTable(versionId)                                                    
SELECT [Value] = CAST(T.c.value('.','varchar(20)') AS int)                                 
FROM @X.nodes('/root/s') T(c)                                                              
                                                                                           
select @SQL_version = versionId from @sqlVersionTable where id=1                           
select @SQL_build_version = versionId from @sqlVersionTable where id=3                     
                                                                                           
CREATE TABLE #tblDBDumpHeader (                                                            
bname nvarchar(128),                                                                       
bdes  nvarchar(128),                                                                       
bt        smallint,                                                                        
edt       datetime,                                                                        
comp  tinyint,                                                                             
pos       smallint,                                                                        
dt        tinyint,                                                                         
uname nvarchar(128),                                                                       
sname nvarchar(128),                                                                       
dbname    nvarchar(128),                                                                   
dbver int,                                                                                 
dbcdt datetime,                                                                            
bkupsize  numeric(20,0),                                                                   
flsn      numeric(25,0),                                                                   
llsn      numeric(25,0),                                                                   
cplsn     numeric(25,0),                                                                   
dbbup     numeric(25,0),                                                                   
bupdt     datetime,                                                                        
bupfdt        datetime,                                                                    
so            smallint,                                                                    
cp            smallint,                                                                    
locid     int,                                                                             
cs            int,                                                                         
complev       tinyint,                                                                     
vid           int,                                                                         
svmaj     int,                                                                             
svmin     int,                                                                             
svb           int,                                                                         
mname     nvarchar(128),                                                                   
flags     int,                                                                             
bid           uniqueidentifier,                                                            
rid           uniqueidentifier,                                                            
coll      nvarchar(128),                                                                   
fguid     uniqueidentifier,                                                                
hbld      bit,                                                                             
issnap        bit,                                                                         
isro      bit,                                                                             
issing        bit,                                                                         
hbcs      bit,                                                                             
isdam     bit,                                                                             
blc           bit,                                                                         
himd      bit,                                                                             
ifo           bit,                                                                         
isco      bit,                                                                             
frfid     uniqueidentifier,                                                                
fplns     numeric(25,0),                                                                   
recmodel  nvarchar(60),                                                                    
dblsn     numeric(25,0),                                                                   
dbguid        uniqueidentifier,                                                            
btd           nvarchar(60),                                                                
bsguid        uniqueidentifier,                                                            
compressedBkpSize bigint                                                                   
)                                                                                          
IF (@SQL_version = 11) OR ((@SQL_version = 12 AND @SQL_build_version < 4100)) -- SQL 2012  OR SQL 2014 
BEGIN                                                                                      
    ALTER TABLE #tblDBDumpHeader ADD containment tinyint                                   
END                                                                                        
ELSE IF @SQL_version >= 12 -- SQL 2014 SP1 or hisgher                                      
BEGIN                                                                                      
    ALTER TABLE #tblDBDumpHeader ADD containment tinyint                                   
    ALTER TABLE #tblDBDumpHeader ADD KeyAlgorithm nvarchar(32)                             
    ALTER TABLE #tblDBDumpHeader ADD EncryptorThumbprint varbinary(20)                     
    ALTER TABLE #tblDBDumpHeader ADD EncryptorType nvarchar(32)                            
END                                                                                        
IF @SQL_version >= 16 -- SQL 2022 or higher: three more header columns                     
BEGIN                                                                                      
    ALTER TABLE #tblDBDumpHeader ADD LastValidRestoreTime datetime                         
    ALTER TABLE #tblDBDumpHeader ADD TimeZone nvarchar(32)                                 
    ALTER TABLE #tblDBDumpHeader ADD CompressionAlgorithm nvarchar(32)                     
END                                                                                        
                                                                                           
insert #tblDBDumpHeader                                                                    
EXEC sp_executesql @sqlQuery                                                               
                                                                                           
select distinct dbname from #tblDBDumpHeader                                               
                                                                                           
IF OBJECT_ID('tempdb.dbo.#tblDBDumpHeader') IS NOT NULL DROP TABLE #tblDBDumpHeader        ", dmpFilePath == null ? null : dmpFilePath.Replace("'", "''''"));

            // The INSERT ... EXEC fails unless the temp table has exactly the columns RESTORE
            // HEADERONLY returns on this server. The batch decides the extra columns from
            // @@version: for example, "12.0.5000.0" gives major 12 and build 5000, which takes the
            // second branch and adds four columns.
            DataTable dataTable = new DataTable();
            if (!ExecQuery(sql, ref dataTable))
            {
                return false;
            }
            // A file with no header rows makes Rows[0] throw; with several databases in the file,
            // the first distinct name wins.
            DataRow row = dataTable.Rows[0];
            dbName = row["dbname"].ToString();

            Logger.debug("Retrieved database name [{0}] from file [{1}]", dbName, dmpFilePath);
            return true;
        }

        /// <summary>
        /// Forces every other session out of the named database, rolling back their open
        /// transactions, and then reopens the database to all users.
        /// </summary>
        public bool CloseAllDBTransactions(string dbName)
        {
            // Closing brackets are doubled so the name stays valid inside [..] identifier quoting;
            // for example, a]b becomes a]]b.
            string quotedDbName = dbName == null ? null : dbName.Replace("]", "]]");
            string sql = string.Format(@"ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE 
ALTER DATABASE [{1}] SET MULTI_USER 
", quotedDbName, quotedDbName);

            // This batch goes to the Master connection and not to CommServ.
            bool useMaster = true;
            if (!ExecQuery(sql, useMaster))
            {
                return false;
            }

            Logger.debug("Successfully closed all the DB connections.");
            return true;
        }
        
        /// <summary>
        /// Sets inSyncWithCS to 0 on every PatchUpdateAgentInfo row in CommServ, if the table has
        /// any rows.
        /// </summary>
        public bool UpdatePatchUpdateAgentInfoTbl()
        {
            string sql = @"IF EXISTS (SELECT 1 from PatchUpdateAgentInfo) 
BEGIN 
UPDATE PatchUpdateAgentInfo SET inSyncWithCS=0 
END 
";
            if (!ExecQuery(sql))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reinstalls the CLR assemblies from the data path in the registry. A null path throws on
        /// Length, and an empty path returns false before any SQL runs.
        /// </summary>
        public bool ExecuteCSSetupScripts()
        {
            string galaxyHomePath = CVRegistry.Instance.CSDBDataPath;
            if (galaxyHomePath.Length <= 0)
            {
                Logger.error("Received empty GalaxyHome folder.");
                return false;
            }

            // The batch turns on 'show advanced options' only if it was off, turns off 'clr strict
            // security' if it was on, and turns 'show advanced options' off again only when it
            // turned it on. It then runs DbclrInstall_1_Init, strips one trailing '/', creates
            // dbclr and timezoneclr from the clr subfolder with PERMISSION_SET SAFE, and runs
            // DbclrInstall_3_CommservProc. The paths are joined with '/'.
            string sql = string.Format(@"DECLARE @dllPath NVARCHAR(256) = '{0}'  
	DECLARE @finalPath NVARCHAR(MAX) = '' 
	DECLARE @sqlQuery NVARCHAR(MAX) = ''  
	DECLARE @saoEnabled TINYINT = 0        
	IF EXISTS(SELECT 1 FROM master.sys.configurations WITH(NOLOCK) WHERE name = 'show advanced options' AND CAST(value_in_use AS INT) = 0) 
	BEGIN 
        EXEC('USE MASTER; EXEC sp_configure ''show advanced options'', 1; RECONFIGURE WITH OVERRIDE;') 
        SET @saoEnabled = 1 
    END 
	-- Would like to test a Linux configuration with enabled(1), to see if the Commserver works in CLR Strict Security mode. 
    IF EXISTS(SELECT 1 FROM master.sys.configurations WITH(NOLOCK) WHERE name = 'clr strict security' AND CAST(value_in_use AS INT) = 1) 
	BEGIN 
        EXEC('USE MASTER; EXEC sp_configure ''clr strict security'', 0; RECONFIGURE;') 
    END 
    IF(@saoEnabled = 1) 
    BEGIN 
		-- only disable if this script enabled it. 
        EXEC('USE MASTER; EXEC sp_configure ''show advanced options'', 0; RECONFIGURE WITH OVERRIDE;')  
	END 
    EXEC DbclrInstall_1_Init; 
	
	IF LEN(@dllPath) > 0 
	BEGIN 
        SELECT @dllPath = CASE WHEN RIGHT(@dllPath, 1) = '/' THEN SUBSTRING(@dllPath, 1, LEN(@dllPath) - 1 ) ELSE @dllPath END 
        SET @finalPath = @dllPath + '/clr/cv_dbclr_safe.dll' 
		SET @sqlQuery = 'CREATE ASSEMBLY dbclr FROM N''' + @finalPath + ''' WITH PERMISSION_SET = SAFE; ' 
		EXECUTE sp_executeSql @sqlQuery 
        SET @finalPath = @dllPath + '/clr/cv_dbclr_timezone_safe.dll'
		SET @sqlQuery = 'CREATE ASSEMBLY timezoneclr FROM N''' + @finalPath + ''' WITH PERMISSION_SET = SAFE; ' 
		EXECUTE sp_executeSql @sqlQuery 
    END 
    ELSE 
    BEGIN 
        RAISERROR('Error to access clr binaries', -1, -1) 
    END 
    EXEC DbclrInstall_3_CommservProc;", EscapeSqlLiteral(galaxyHomePath));
            if (!ExecQuery(sql))
            {
                return false;
            }
            return true; 
        }

        /// <summary>
        /// Copies the registry's PCntInfo value into the client_password of APP_client row 2. This
        /// is the row that GetCommServeGUID, GetCommServeHostName and GetCommServeClientName also
        /// read.
        /// </summary>
        public bool UpdateCSClientPwd()
        {
            string csInfo = CVRegistry.Instance.PCntInfo;
            if (csInfo.Length <= 0)
            {
                Logger.error("Received empty client pCntInfo from registry");
                return false;
            }
            string sql = string.Format(@"UPDATE APP_client SET client_password = '{0}' WHERE id = 2", EscapeSqlLiteral(csInfo));
            if (!ExecQuery(sql))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The GUID is cast to NVARCHAR in SQL, so row[0].ToString() yields its text form; an empty
        /// result makes Rows[0] throw.
        /// </summary>
        public bool GetCommServeGUID(ref string csGUID)
        {
            string sql = @"select CAST(GUID AS NVARCHAR(100)) from APP_Client where id = 2";
            DataTable dataTable = new DataTable();
            if (!ExecQuery(sql, ref dataTable))
            {
                return false;
            }
            DataRow row = dataTable.Rows[0];
            csGUID = row[0].ToString();

            Logger.debug("Retrieved CommServe GUID [{0}] from database", csGUID);
            return true;
        }

        /// <summary>
        /// Writes the CommServe GUID from the registry into APP_Client row 2. It returns false,
        /// without touching the database, if the registry read throws or yields an empty string.
        /// </summary>
        public bool UpdateCommServeGUIDFromRegistry()
        {
            string csGUID = string.Empty;
            try
            {
                csGUID = CVRegistry.Instance.CommServeGUID;
            }
            catch (Exception ex)
            {
                Logger.error("Failed to fetch the CommServe GUID from the registry: {0}", ex.Message);
                return false;
            }

            if (csGUID.Length <= 0)
            {
                Logger.error("Received empty CommServe GUID from registry");
                return false;
            }

            string sql = string.Format(@"UPDATE APP_Client SET GUID = '{0}' WHERE id = 2", EscapeSqlLiteral(csGUID));
            if (!ExecQuery(sql))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the ROMSStatus global parameter to '0'. If that row does not exist the batch
        /// changes nothing and still returns true.
        /// </summary>
        public bool DisableROMSAgent()
        {
            string sql = @"UPDATE GXGlobalParam SET value = '0' WHERE name = 'ROMSStatus'";
            return ExecQuery(sql);
        }

        /// <summary>
        /// Copies the registry job results folder into row 2 of APP_client; an empty value returns
        /// false with an error logged.
        /// </summary>
        public bool UpdateJobResultsDir()
        {
            string jobResDir = CVRegistry.Instance.JobResultsDir;
            if (jobResDir.Length <= 0)
            {
                Logger.error("Received empty job results folder from registry");
                return false;
            }
            string sql = string.Format(@"UPDATE APP_client SET jobResultDir = '{0}' WHERE id = 2", EscapeSqlLiteral(jobResDir));
            return ExecQuery(sql);
        }

        /// <summary>
        /// Copies the software cache path, user and password from the registry into three
        /// GXGlobalParam rows. Only the path must be non-empty; the user and password may be empty
        /// and are written as they are.
        /// </summary>
        public bool UpdateSoftwareCacheInformation()
        {
            string softwareCache = CVRegistry.Instance.SoftwareCachePath;
            if(softwareCache.Length <= 0)
            {
                // This failure is logged at debug level, unlike the error-level logs for the other
                // empty registry values.
                Logger.debug("Failed to get software cache path from the registry");
                return false;
            }

            string softwareCacheUser = CVRegistry.Instance.SoftwareCacheUser;
            string softwareCachePwd = CVRegistry.Instance.SoftwareCachePwd;
            // The three UPDATEs run as one batch; an exception in any of them makes ExecQuery
            // return false, but earlier statements in the batch are not rolled back by this code.
            string sql = string.Format(@"UPDATE GXGlobalParam SET value = '{0}' WHERE name='Patch Directory' 
UPDATE GXGlobalParam SET value = '{1}' WHERE name='Patch Directory UserName' 
UPDATE GXGlobalParam SET value = '{2}'  WHERE name='Patch Directory Password' 
", EscapeSqlLiteral(softwareCache), EscapeSqlLiteral(softwareCacheUser), EscapeSqlLiteral(softwareCachePwd));
            return ExecQuery(sql);
        }

        /// <summary>
        /// Renames the existing 'admin' login by appending _STAGING, then gives the 'admin' login
        /// and the password literal in the statement to one user whose flags have bit 0x40 set.
        /// </summary>
        public bool UpdateAdminPassword()
        {
            // The rename has to run first, or two rows would end up with login 'admin'. TOP(1) has
            // no ORDER BY, so when several users have the flag, which one becomes admin is not
            // fixed.
            string sql = @"UPDATE UMUsers set login += '_STAGING' WHERE login = 'admin' 
UPDATE TOP(1) UMUSERS SET login = 'admin', password = 'ADMIN_PASSWORD_PLACEHOLDER' where(flags&0x40)<>0 ";
            return ExecQuery(sql);
        }

        /// <summary>
        /// The integer is formatted straight into the EXEC call, so no escaping is needed.
        /// </summary>
        public bool ExecuteCSRAPerformOperations(int spOpType)
        {
            string sql = string.Format(@"EXEC CSRAPerformOperations {0}", spOpType);
            return ExecQuery(sql);
        }

        /// <summary>
        /// Sets bit 1 of status on every notification rule except those with alertTypeId 49.
        /// </summary>
        public bool DisableAlerts()
        {
            string sql = @"UPDATE NTNotificationRule SET status = status | 1 WHERE alertTypeId <> 49";
            return ExecQuery(sql);
        }
        /// <summary>
        /// Sets action to 2 when enable is true and to 1 when it is false, on the client 1 / media
        /// agent 1 opType 28 rows whose application type is 1000; DisableSchedules and
        /// EnableSchedules pass false and true.
        /// </summary>
        public bool ControlSchedules(bool enable)
        {
            string sql = string.Format(@"UPDATE JMJobAction SET action={0} WHERE clientId=1 AND appType=0 AND opType=28 AND mediaAgentID=1 
AND appId IN (SELECT Id FROM App_Application WHERE appTypeId=1000)", enable ? 2 : 1);
            return ExecQuery(sql);
        }

        public bool DisableSchedules()
        {
            return ControlSchedules(false);
        }

        public bool EnableSchedules()
        {
            return ControlSchedules(true);
        }

        /// <summary>
        /// Sets action 1 on the opType 4 JMJobAction rows of every client except client 1.
        /// </summary>
        public bool DisableClients()
        {
            string sql = @"UPDATE JMJobAction SET action = 1 WHERE appType = 0 AND opType = 4 AND clientId != 1";
            return ExecQuery(sql);
        }

        /// <summary>
        /// Sets MmHostEnabled to 0 on every MMHost row with a positive ClientID.
        /// </summary>
        public bool DisableMediaAgents()
        {
            string sql = @"UPDATE MMHost SET MmHostEnabled = 0 WHERE ClientID>0";
            return ExecQuery(sql);
        }

        /// <summary>
        /// Sets bit 1 of flags on every workflow definition, with no filter.
        /// </summary>
        public bool DisableWorkflows()
        {
            string sql = @"UPDATE WF_Definition SET flags = flags | 1";
            return ExecQuery(sql);
        }

        /// <summary>
        /// Sets status 1 on the certificates of every client with an id above 2.
        /// </summary>
        public bool RevokeAllClientCertificates()
        {
            string sql = @"UPDATE App_ClientCerts SET status=1 where clientId > 2";
            return ExecQuery(sql);
        }

        /// <summary>
        /// Deletes every row of APP_CACerts.
        /// </summary>
        public bool DeleteCACertificate()
        {
            string sql = @"DELETE FROM APP_CACerts";
            return ExecQuery(sql);
        }

        /// <summary>
        /// Appends _disabled to the host name of every client with an id above 2; running it twice
        /// appends the suffix twice.
        /// </summary>
        public bool DisableAllClientHostNames()
        {
            string sql = @"UPDATE APP_Client SET net_hostname=net_hostname + '_disabled' where id > 2";
            return ExecQuery(sql);
        }

        /// <summary>
        /// Same as DisableAllClientHostNames, but skips clients that belong to any group named in
        /// the comma-separated list. A null list throws in Split.
        /// </summary>
        public bool DisableAllClientHostNamesExceptClientGroup(string clientGroupName)
        {
            string[] clientGroups = clientGroupName.Split(',');
            string clientGroupNames = "";
            foreach (var clientGroup in clientGroups)
            {
                // Empty and whitespace-only entries are skipped, but kept entries are not trimmed,
                // so "a, b" looks for the groups 'a' and ' b'.
                if (!string.IsNullOrEmpty(clientGroup) && !string.IsNullOrWhiteSpace(clientGroup))
                {
                    if (!string.IsNullOrEmpty(clientGroupNames))
                        clientGroupNames += ",";
                    clientGroupNames += "'" + EscapeSqlLiteral(clientGroup) + "'";
                }
            }
            // If every entry was skipped, clientGroupNames is empty, IN () is a syntax error, and
            // ExecQuery returns false without changing any row.
            string sql = string.Format(@"UPDATE APP_Client SET net_hostname = net_hostname + '_disabled' 
where id > 2 and id not in 
(select ga.clientid from APP_ClientGroupAssoc ga, APP_ClientGroup cg where cg.name IN ({0}) and ga.clientGroupId = cg.id)", clientGroupNames);
            return ExecQuery(sql);
        }

        /// <summary>
        /// Sets the client_password literal in the statement on every client with an id above 2,
        /// inside the trigger handling explained below.
        /// </summary>
        public bool UpdateAllNetworkPasswords()
        {
            // The APP_Client_IntegrityAfterUpdate trigger is disabled only if it exists, around
            // the bulk UPDATE, and is enabled again afterwards in the same batch.
            string sql = @"IF EXISTS (SELECT 1 FROM sys.triggers WHERE object_id = OBJECT_ID('APP_Client_IntegrityAfterUpdate')) 
BEGIN 
DISABLE TRIGGER APP_Client_IntegrityAfterUpdate ON APP_CLIENT 
END 
UPDATE CommServ..APP_Client SET client_password='CLIENT_PASSWORD_PLACEHOLDER' where id > 2 
IF EXISTS (SELECT 1 FROM sys.triggers WHERE object_id = OBJECT_ID('APP_Client_IntegrityAfterUpdate')) 
BEGIN 
ENABLE TRIGGER APP_Client_IntegrityAfterUpdate ON APP_CLIENT 
END 
";
            return ExecQuery(sql);
        }

        /// <summary>
        /// Combines UpdateAllNetworkPasswords with the group exclusion of
        /// DisableAllClientHostNamesExceptClientGroup; an all-empty list gives IN (), which fails
        /// the same way.
        /// </summary>
        public bool UpdateAllNetworkPasswordsExceptClientGroup(string clientGroupName)
        {
            // The list is parsed exactly as in DisableAllClientHostNamesExceptClientGroup, so the
            // same trimming and empty-list rules apply.
            string[] clientGroups = clientGroupName.Split(',');
            string clientGroupNames = "";
            foreach (var clientGroup in clientGroups)
            {
                if (!string.IsNullOrEmpty(clientGroup) && !string.IsNullOrWhiteSpace(clientGroup))
                {
                    if (!string.IsNullOrEmpty(clientGroupNames))
                        clientGroupNames += ",";
                    clientGroupNames += "'" + EscapeSqlLiteral(clientGroup) + "'";
                }
            }
            string sql = string.Format(@"IF EXISTS (SELECT 1 FROM sys.triggers WHERE object_id = OBJECT_ID('APP_Client_IntegrityAfterUpdate')) 
BEGIN 
DISABLE TRIGGER APP_Client_IntegrityAfterUpdate ON APP_CLIENT 
END 
UPDATE CommServ..APP_Client SET client_password='CLIENT_PASSWORD_PLACEHOLDER' where id > 2 
AND id NOT IN 
(SELECT ga.clientid FROM APP_ClientGroupAssoc ga, APP_ClientGroup cg WHERE cg.name IN ({0}) AND ga.clientGroupId = cg.id) 
IF EXISTS (SELECT 1 FROM sys.triggers WHERE object_id = OBJECT_ID('APP_Client_IntegrityAfterUpdate')) 
BEGIN 
ENABLE TRIGGER APP_Client_IntegrityAfterUpdate ON APP_CLIENT 
END 
", clientGroupNames);
            return ExecQuery(sql);
        }

        /// <summary>
        /// Replaces the client 1 / opType 1 JMJobAction row with a single row holding action 1.
        /// Deleting first keeps repeated calls from leaving duplicate rows.
        /// </summary>
        public bool DisableAllCSActivity()
        {
            string sql = @"IF EXISTS (SELECT * FROM JMJobAction WHERE clientId=1 and mediaAgentID=1 and appType=0 and opType=1 AND appId=1 and clientGroupId=0) 
BEGIN 
DELETE FROM JMJobAction WHERE clientId=1 and mediaAgentID=1 and appType=0 and opType=1 AND appId=1 and clientGroupId=0 
END 
INSERT INTO JMJobAction (clientId, mediaAgentID, appType, opType, action, appId, clientGroupId, enableTimeZone, enableTime, UNCenableTime, instanceID) VALUES (1,1,0,1,1,1,0,0,0,0,1)";
            return ExecQuery(sql);
        }

        /// <summary>
        /// Sets action 1 on every client 1 operation row except opTypes 5 and 1, which get action
        /// 2, and then adds an opType 100 row with action 1.
        /// </summary>
        public bool EnableRestoreOnlyCSActivity()
        {
            // The opType 100 check includes action=1, so an existing opType 100 row with action 2,
            // as ControlDDBActivity(true) writes, does not stop a second row from being inserted.
            string sql = @"UPDATE JMJobAction 
SET action = 1  WHERE 
clientId = 1 AND appType = 0 AND opType NOT IN (5,1) AND mediaAgentID = 1 AND clientGroupId = 0 
and appid = (SELECT top 1 id FROM APP_Application WHERE apptypeid = 1000) 
UPDATE JMJobAction 
SET ACTION = 2  WHERE 
clientId = 1 AND appType = 0 AND opType = 5 AND mediaAgentID = 1 AND clientGroupId = 0 
and appid = (select top 1 id from APP_Application where apptypeid = 1000) 
UPDATE JMJobAction 
SET ACTION = 2  WHERE 
clientId = 1 AND appType = 0 AND opType = 1 AND mediaAgentID = 1 AND clientGroupId = 0 
and appid = (select top 1 id from APP_Application where apptypeid = 1000) 
IF NOT EXISTS (SELECT 1 FROM JMJobAction WHERE clientId=1 AND mediaAgentID=1 AND appType=0 AND opType=100 AND action=1 AND appId=1) 
BEGIN 
INSERT INTO JMJobAction (clientId, mediaAgentID, appType, opType, action, appId, clientGroupId, enableTimeZone, enableTime, UNCenableTime, instanceID) 
            VALUES (1,1,0,100,1,1,0,0,0,0,1) 
END";
            return ExecQuery(sql);
        }

        /// <summary>
        /// Uses the same delete-then-insert pattern as DisableAllCSActivity on the opType 100 row,
        /// with action 2 for enable and 1 for disable. The delete ignores action, so any earlier
        /// row of either state is replaced.
        /// </summary>
        public bool ControlDDBActivity(bool enable)
        {
            string sql = string.Format(@"IF EXISTS (SELECT * FROM JMJobAction WHERE clientId=1 and mediaAgentID=1 and appType=0 and opType=100 AND appId=1 and clientGroupId=0) 
BEGIN 
DELETE FROM JMJobAction WHERE clientId=1 and mediaAgentID=1 and appType=0 and opType=100 AND appId=1 and clientGroupId=0 
END 
INSERT INTO JMJobAction (clientId, mediaAgentID, appType, opType, action, appId, clientGroupId, enableTimeZone, enableTime, UNCenableTime, instanceID) VALUES (1,1,0,100,{0},1,0,0,0,0,1)", enable ? 2 : 1);
            return ExecQuery(sql);
        }

        public bool EnableDDBActivity()
        {
            return ControlDDBActivity(true);
        }

        public bool DisableDDBActivity()
        {
            return ControlDDBActivity(false);
        }

        /// <summary>
        /// Sets state and displayState to 5 on every JMJobInfo row, whatever state each row had.
        /// </summary>
        public bool SuspendRunningJobs()
        {
            string sql = @"UPDATE JMJobInfo SET state=5, displayState=5";
            return ExecQuery(sql);
        }

        /// <summary>
        /// Sets state 1 only on rows where both state and displayState are 5, so jobs that were in
        /// other states before SuspendRunningJobs also come back as 1.
        /// </summary>
        public bool ResumeSuspendedJobs()
        {
            string sql = @"UPDATE JMJobInfo SET state = 1, displayState = 1 WHERE state = 5 AND displayState = 5";
            return ExecQuery(sql);
        }

        /// <summary>
        /// Blanks the values of the five DOWNLOAD_CENTER global parameters; rows that are missing
        /// are simply not touched.
        /// </summary>
        public bool ResetDownloadCenterURL()
        {
            string sql = @"UPDATE GXGlobalParam SET value = '' WHERE name IN ('DOWNLOAD_CENTER_CLIENT_ID','DOWNLOAD_CENTER_BASE_PORT','DOWNLOAD_CENTER_HOST','DOWNLOAD_CENTER_URL', 'DOWNLOAD_CENTER_CORE_NAME') ";
            return ExecQuery(sql);
        }

        /// <summary>
        /// Reads net_hostname from row 2; with no such row, Rows[0] throws
        /// IndexOutOfRangeException, which is not caught here.
        /// </summary>
        public bool GetCommServeHostName(ref string csHostName)
        {
            string sql = @"SELECT net_hostname from APP_Client WHERE id=2";
            DataTable dataTable = new DataTable();
            if (!ExecQuery(sql, ref dataTable))
            {
                return false;
            }
            DataRow row = dataTable.Rows[0];
            csHostName = row[0].ToString();

            Logger.debug("Retrieved CommServe host name [{0}] from database", csHostName);
            return true;
        }

        /// <summary>
        /// Reads the name of row 2, with the same behavior on an empty result as
        /// GetCommServeHostName.
        /// </summary>
        public bool GetCommServeClientName(ref string csName)
        {
            string sql = @"SELECT name from APP_Client WHERE id=2";
            DataTable dataTable = new DataTable();
            if (!ExecQuery(sql, ref dataTable))
            {
                return false;
            }
            DataRow row = dataTable.Rows[0];
            csName = row[0].ToString();

            Logger.debug("Retrieved CommServe client name [{0}] from database", csName);
            return true;
        }

        /// <summary>
        /// Sets csClustered from the 'Virtual Client' property of component 2 and returns false
        /// only when the query itself fails.
        /// </summary>
        public bool CheckCommServeClustered(ref bool csClustered)
        {
            string sql = @"select cast(attrVal AS INT) from APP_ClientProp where attrName = 'Virtual Client' and componentNameId =2";
            DataTable dataTable = new DataTable();
            bool retVal = ExecQuery(sql, ref dataTable);
            if(!retVal)
            {
                return false;
            }
            // Without a Virtual Client property the CommServe is not clustered
            if (dataTable.Rows.Count == 0)
            {
                csClustered = false;
                return retVal;
            }
            DataRow row = dataTable.Rows[0];
            // Convert.ToBoolean treats any nonzero int as true; a NULL attrVal arrives as DBNull
            // and throws InvalidCastException. Only the first row is read.
            csClustered = Convert.ToBoolean(row[0]);

            return retVal;
        }

        /// <summary>
        /// Reads the release value from the simAllGalaxyRel row with the highest id.
        /// </summary>
        public bool GetCurrentDBRelease(ref int releaseId)
        {
            string sql = @"SELECT TOP 1 release FROM simAllGalaxyRel ORDER BY id DESC";
            DataTable dataTable = new DataTable();
            if (!ExecQuery(sql, ref dataTable))
            {
                return false;
            }
            DataRow row = dataTable.Rows[0];
            // The value goes through double so decimal release strings can be parsed;
            // Convert.ToInt32 then rounds, so "11.0" gives 11 and "11.6" gives 12.
            releaseId = Convert.ToInt32(Convert.ToDouble(row[0].ToString()));

            Logger.debug("Retrieved release Id [{0}] from database", releaseId);
            return true; 
        }

        /// <summary>
        /// Appends each supported database that exists on the server to installedDBs, which must
        /// already exist; entries already in the list are kept.
        /// </summary>
        public bool GetInstalledSupportDatabases(ref List<string> installedDBs)
        {
            // The names are joined into one quoted IN list without escaping, so the list {A,B}
            // gives IN ('A','B') and an empty list gives IN (''), which matches nothing.
            string sql = string.Format(@"select name from sys.databases where name in ('{0}') 
", String.Join("','", ApplicationDefines.SupportedDatabases));
            DataTable dataTable = new DataTable();
            if (!ExecQuery(sql, ref dataTable))
            {
                return false;
            }
            foreach (DataRow row in dataTable.Rows)
            {
                installedDBs.Add(row[0].ToString());
            }
            return true;
        }

        /// <summary>
        /// Queues one work request for client 2 with work token 6 and a creation time from
        /// dbo.GetUnixTime(GetUTCDate()); each call adds another row.
        /// </summary>
        public bool InsertWorkTokenForAdditionalRegistrySync()
        {
            string sql = @"INSERT INTO APP_WorkQueueRequest(clientId,remoteClient,workToken,workTokenParams,createTime,lastUpdateTime,retryCount,flag) VALUES(2, -1, 6, '', dbo.GetUnixTime(GetUTCDate()), 0, 0, 0)";
            return ExecQuery(sql);
        }

        /// <summary>
        /// Runs APPCCSDRSetClientLOADState only if an object with that name exists, so when it is
        /// missing the method still returns true.
        /// </summary>
        public bool SetCCSClientDRSync()
        {
            string sql = @"IF EXISTS (SELECT 1 FROM sys.sysobjects WITH(NOLOCK) WHERE name = 'APPCCSDRSetClientLOADState') 
BEGIN 
EXEC APPCCSDRSetClientLOADState 
END 
";
            return ExecQuery(sql);
        }

        /// <summary>
        /// Rewrites the WebConsoleURL and WebURL properties of component 2 with the registry host
        /// name. The text CLIENTNAME stays in the first URL as literal text.
        /// </summary>
        public bool UpdateHostNameInMetricsURL()
        {
            // LIKE without wildcards matches the whole attrName, but a '_' in the pattern would
            // still match any single character.
            string sql = string.Format(@"UPDATE App_ClientProp SET attrVal = 'http://{0}/webconsole/clientDetails/fsDetails.do?clientName=CLIENTNAME' WHERE attrName like 'WebConsoleURL' AND componentNameId = 2 
UPDATE App_ClientProp SET attrVal = 'http://{0}/webconsole' WHERE attrName like 'WebURL' AND componentNameId = 2 
", EscapeSqlLiteral(CVRegistry.Instance.CommServeHostName));
            return ExecQuery(sql);
        }
        /// <summary>
        /// Runs SimFixCSClientInImportedDB and reads one row of three columns: a cross-OS flag, an
        /// error code and an error text. A dump from another OS is accepted only when the
        /// /tmp/EnableCrossOSCSDump file exists.
        /// </summary>
        public bool HandleCrossOSCSDBRestore()
        {
            // isWinCS is fixed at 0 and is passed as the procedure's only argument.
            int isWinCS = 0;
            DataTable dataTable = new DataTable();
            string sql = string.Format(@"EXEC SimFixCSClientInImportedDB  {0}", isWinCS);
            if (!ExecQuery(sql, ref dataTable))
            {
                Logger.debug("Failed to Execute SimFixCSClientInImportedDB [isWinCS:{0}]", isWinCS);
                return false;
            }
            if(dataTable.Rows.Count <= 0)
            {
                Logger.debug("Zero rows returned by SimFixCSClientInImportedDB [isWinCS:{0}]", isWinCS);
                return false;
            }
            DataRow row = dataTable.Rows[0];
            try
            {
                // Non-numeric values make int.Parse throw, and the catch below turns that into
                // false; an error code above 0 takes priority over the cross-OS flag.
                int crossOS = int.Parse(row[0].ToString());
                int error = int.Parse(row[1].ToString());
                string errorString = row[2].ToString();
                if (error > 0)
                {
                    Logger.debug("SimFixCSClientInImportedDB [isWinCS:{0}], returned error{1}, errorString{2}", isWinCS, error, errorString);
                    return false;
                }
                else if (crossOS > 0)
                {
                    // The file is checked only after the procedure has already run, so a false
                    // return here comes after the procedure's own work.
                    if(!File.Exists("/tmp/EnableCrossOSCSDump"))
                    {
                        Logger.debug("CS dump from different OS is not allowed.");
                        return false;
                    }
                    Logger.debug("Cross OS CSDB Restore fixed");
                }
                else
                {
                    Logger.debug("Same OS restore, does not require any extran handling");
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.debug("Exception while checking for cross OS CSDB restore: {0} {1}", ex.Message, ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Returns the value of the first GxGlobalParam row whose name matches. It returns false
        /// both when the query fails and when no row matches.
        /// </summary>
        public bool GetGXGlobalParam(string paramName, ref string value)
        {
            DataTable dataTable = new DataTable();
            // The name is a LIKE pattern, so '%' or '_' in paramName act as wildcards and may
            // match a different row first.
            string sql = string.Format(@"SELECT value FROM GxGlobalParam WHERE name like '{0}'", EscapeSqlLiteral(paramName));
            bool retVal = ExecQuery(sql, ref dataTable);
            if (!retVal)
            {
                Logger.debug("Failed to fetch GxGlobalParam[{0}]", paramName);
                return false;
            }
            if(dataTable.Rows.Count <= 0)
            {
                Logger.debug("GxGlobalParam[{0}] does not exist in DB",paramName);
                return false;
            }
            DataRow row = dataTable.Rows[0];
            value = row[0].ToString();
            Logger.debug("Retrieved GxGlobalParam[{0}]:[{1}] from database", paramName, value);
            return retVal;
        }
        /// <summary>
        /// Swaps the host inside the stored WebConsoleURL for the registry CommServe host name; it
        /// returns false when the parameter cannot be read.
        /// </summary>
        public bool UpdateWebConsoleURL()
        {
            string webConsoleURL = "";
            if (!GetGXGlobalParam("WebConsoleURL", ref webConsoleURL))
            {
                return false;
            }
            // new Uri throws UriFormatException for a value that is not an absolute URI, and that
            // exception is not caught here.
            Uri url = new Uri(webConsoleURL);
            string oldHost = url.Host;
            string sql = string.Format(@"UPDATE GXGlobalParam SET value = REPLACE(value, '{0}', '{1}') WHERE name = 'WebConsoleURL'", EscapeSqlLiteral(oldHost), EscapeSqlLiteral(CVRegistry.Instance.CommServeHostName));
            return ExecQuery(sql);
        }
        /// <summary>
        /// Reads the SQLCredentialsForCSDB global parameter through GetGXGlobalParam, with its
        /// false-on-missing rule.
        /// </summary>
        public bool getSqlCredentials(ref string sqlPassword)
        {
            return GetGXGlobalParam("SQLCredentialsForCSDB", ref sqlPassword);
        }
        public bool getSqlExecCredentials(ref string sqlExecPassword)
        {
            return GetGXGlobalParam("SQLExecCredentialsForCSDB", ref sqlExecPassword);
        }

        /// <summary>
        /// Passes the given password to UpdateSQLLoginCredentials as a quoted literal after quote
        /// escaping.
        /// </summary>
        public bool SPExecuteUpdateSQLLoginCredentials(string sqlPassword)
        {
            string sql = string.Format(@"EXEC UpdateSQLLoginCredentials '{0}'", EscapeSqlLiteral(sqlPassword));
            return ExecQuery(sql);
        }
        /// <summary>
        /// Calls AppSetMongoConnectionString for client 2 with three bound parameters, then reads a
        /// result row of an error code and a message; only code 0 counts as success.
        /// </summary>
        public bool SPExecuteAppSetMongoConnectionString(string nMongoPort, string sMongoInstance, string pMongoAccess)
        {
            DataTable dataTable = new DataTable();
            string sql = @"EXEC AppSetMongoConnectionString 2, @nMongoPort, @sMongoInstance, @pMongoAccess";

            // These values are bound as SqlParameter objects instead of formatted into the text,
            // so they need no quote escaping; each call creates new parameter objects because each
            // command gets its own collection.
            if (!ExecQuery(sql, ref dataTable, false, new SqlParameter("@nMongoPort", nMongoPort), new SqlParameter("@sMongoInstance", sMongoInstance), new SqlParameter("@pMongoAccess", pMongoAccess)))
            {
                Logger.debug("Failed to execute {0} ", "AppSetMongoConnectionString");
                return false;
            }

            if (dataTable.Rows.Count <= 0)
            {
                Logger.debug("Query [{0}] returned zero rows ", "AppSetMongoConnectionString");
                return false;
            }
            DataRow row = dataTable.Rows[0];

            // A non-numeric error code makes int.Parse throw out of this method, since no catch
            // surrounds it.
            int errorCode = int.Parse(row[0].ToString());
            string msgToDisplay = row[1].ToString();
            if (errorCode == 0)
            {
                Logger.debug("Finished writing MongoDB settings in database.");
                return true;
            }
            else
            {
                Logger.debug("Error in writing settings to DB. Error code: [{0}], Error message:[{1}]", errorCode, msgToDisplay);
                return false;
            }
        }
    }
}
