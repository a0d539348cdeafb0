/*
 * Holds T-SQL text as string constants for a tool that prepares a database after it is restored
 * from a backup. The constants read file and backup metadata, rewrite client, password, host name
 * and URL rows, switch schedules and job activity on or off, suspend or resume jobs, and install
 * CLR assemblies. The class has no methods. Callers take a constant, put their own values into its
 * {0}, {1} or {2} slots, and send the text to SQL Server. Most templates name no database, so the
 * connection's current database decides which tables are changed.
 */
using System.Linq;
namespace CSRecoveryAssistant
{
	  /// <summary>
	  /// Every member is a const string. The values are fixed when the code is built, and the class
	  /// holds no state that calls could share or change.
	  /// </summary>
	  public class SQLScripts
    {
        /// <summary>
        /// sys.filegroups gives a NULL filegroup_guid only for the PRIMARY filegroup, so the filter
        /// keeps just that filegroup's files. The inner join also drops log files, because log
        /// files have no filegroup row. The query runs against the current database.
        /// </summary>
        public const string QueryDBPrimaryFilePath = @"SELECT physical_name FROM sys.database_files a 
INNER JOIN sys.filegroups b ON a.data_space_id = b.data_space_id 
WHERE filegroup_guid IS NULL
";
        /// <summary>
        /// SINGLE_USER WITH ROLLBACK IMMEDIATE rolls back open transactions and disconnects other
        /// sessions. MULTI_USER then reopens the database. {0} and {1} are separate slots, so both
        /// must name the same database for the pair to have this effect.
        /// </summary>
        public const string CloseAllDBTransactions = @"ALTER DATABASE {0} SET SINGLE_USER WITH ROLLBACK IMMEDIATE 
ALTER DATABASE {1} SET MULTI_USER 
";
        public const string QueryDbNameFromBackupHeader = @"SET NOCOUNT ON    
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
bt		smallint,                                                                        
edt		datetime,                                                                        
comp	tinyint,                                                                             
pos		smallint,                                                                        
dt		tinyint,                                                                         
uname nvarchar(128),                                                                       
sname nvarchar(128),                                                                       
dbname	nvarchar(128),                                                                   
dbver int,                                                                                 
dbcdt datetime,                                                                            
bkupsize	numeric(20,0),                                                                   
flsn		numeric(25,0),                                                                   
llsn		numeric(25,0),                                                                   
cplsn		numeric(25,0),                                                                   
dbbup		numeric(25,0),                                                                   
bupdt		datetime,                                                                        
bupfdt		datetime,                                                                    
so		smallint,                                                                    
cp		smallint,                                                                    
locid 	int,                                                                             
cs		int,                                                                         
complev		tinyint,                                                                     
vid		int,                                                                         
svmaj 	int,                                                                             
svmin 	int,                                                                             
svb		int,                                                                         
mname 	nvarchar(128),                                                                   
flags 	int,                                                                             
bid		uniqueidentifier,                                                            
rid		uniqueidentifier,                                                            
coll 	nvarchar(128),                                                                   
fguid 	uniqueidentifier,                                                                
hbld 	bit,                                                                             
issnap		bit,                                                                         
isro 	bit,                                                                             
issing		bit,                                                                         
hbcs 	bit,                                                                             
isdam 	bit,                                                                             
blc		bit,                                                                         
himd 	bit,                                                                             
ifo		bit,                                                                         
isco 	bit,                                                                             
frfid 	uniqueidentifier,                                                                
fplns 	numeric(25,0),                                                                   
recmodel  nvarchar(60),                                                                    
dblsn 	numeric(25,0),                                                                   
dbguid	uniqueidentifier,                                                            
btd		nvarchar(60),                                                                
bsguid	uniqueidentifier,                                                            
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
                                                                                           
IF OBJECT_ID('tempdb.dbo.#tblDBDumpHeader') IS NOT NULL DROP TABLE #tblDBDumpHeader        ";

        /// <summary>
        /// The UPDATE has no WHERE clause, so it clears inSyncWithCS on every row. The EXISTS check
        /// only skips the statement when the table is empty.
        /// </summary>
        public const string QueryUpdatePatchUpdateAgentInfo = @"IF EXISTS (SELECT 1 from PatchUpdateAgentInfo) 
BEGIN 
UPDATE PatchUpdateAgentInfo SET inSyncWithCS=0 
END 
";
        /// <summary>
        /// 'clr strict security' is an advanced option, so 'show advanced options' is switched on
        /// first, and only turned off again if this script switched it on. Strict security is
        /// turned off before the CREATE ASSEMBLY statements and is not turned back on. A trailing
        /// '/' is trimmed from {0}: '/opt/x/' becomes '/opt/x', which gives
        /// '/opt/x/clr/cv_dbclr_safe.dll'. If {0} is empty, no assembly is created and a message is
        /// raised instead. The call to DbclrInstall_3_CommservProc follows both branches.
        /// </summary>
        public const string QueryExecuteCSSetupScripts = @"DECLARE @dllPath NVARCHAR(256) = '{0}'  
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
    EXEC DbclrInstall_3_CommservProc;";

        /// <summary>
        /// The APP_Client row with id 2 is the single row changed here. Several other constants in
        /// this class also read or write that row by id = 2.
        /// </summary>
        public const string QueryUpdateCSClientPwd = @"UPDATE APP_client SET client_password = '{0}' WHERE id = 2";

        public const string QueryCommServeGUID = @"select CAST(GUID AS NVARCHAR(100)) from APP_Client where id = 2";

        /// <summary>
        /// This is the writing side of QueryCommServeGUID. {0} sits inside quotes, so the caller
        /// passes the GUID text without quotes.
        /// </summary>
        public const string QueryUpdateCommServeGUID = @"UPDATE APP_Client SET GUID = '{0}' WHERE id = 2";

        /// <summary>
        /// The value is stored as the string '0', not as a number, matching how the other
        /// GXGlobalParam updates here write text values.
        /// </summary>
        public const string QueryDisableROMSAgent = @"UPDATE GXGlobalParam SET value = '0' WHERE name = 'ROMSStatus'";

        public const string QueryUpdateCSJobResultsDir = @"UPDATE APP_client SET jobResultDir = '{0}' WHERE id = 2";

        /// <summary>
        /// Three statements set three parameters by name, in the order {0}, {1}, {2}. A name with
        /// no matching row changes nothing and raises no error.
        /// </summary>
        public const string QueryUpdateSoftwareCacheInformation = @"UPDATE GXGlobalParam SET value = '{0}' WHERE name='Patch Directory' 
UPDATE GXGlobalParam SET value = '{1}' WHERE name='Patch Directory UserName' 
UPDATE GXGlobalParam SET value = '{2}'  WHERE name='Patch Directory Password' 
";
        /// <summary>
        /// The order of the two statements matters. The current 'admin' login is renamed first
        /// (e.g. 'admin' becomes 'admin_STAGING'), so the name is free before one row with flag bit
        /// 0x40 set takes it. Reversing the order would leave two logins named 'admin'.
        /// </summary>
        public const string QueryUpdateAdminPassword = @"UPDATE UMUsers set login += '_STAGING' WHERE login = 'admin' 
UPDATE TOP(1) UMUSERS SET login = 'admin', password = '<ADMIN_PASSWORD_PLACEHOLDER>' where(flags&0x40)<>0 ";

        /// <summary>
        /// OR-ing 1 sets the lowest status bit and keeps the other bits, so running the statement
        /// again changes nothing further. Rows with alertTypeId 49 keep their status.
        /// </summary>
        public const string QueryDisableAlerts = @"UPDATE NTNotificationRule SET status = status | 1 WHERE alertTypeId <> 49";

        /// <summary>
        /// {0} is placed unquoted into action, so the caller supplies a number.
        /// </summary>
        public const string QueryControlSchedules = @"UPDATE JMJobAction SET action={0} WHERE clientId=1 AND appType=0 AND opType=28 AND mediaAgentID=1 
AND appId IN (SELECT Id FROM App_Application WHERE appTypeId=1000)";

        /// <summary>
        /// The rows with clientId 1 are left out. Every other matching row gets action 1.
        /// </summary>
        public const string QueryDisableClients = @"UPDATE JMJobAction SET action = 1 WHERE appType = 0 AND opType = 4 AND clientId != 1";

        public const string QueryDisableMediaAgents = @"UPDATE MMHost SET MmHostEnabled = 0 WHERE ClientID>0";

        /// <summary>
        /// Like the alert update, this sets bit 1 of flags and keeps the rest, so repeating it is
        /// harmless.
        /// </summary>
        public const string QueryDisableWorkflows = @"UPDATE WF_Definition SET flags = flags | 1";

        public const string QueryDeleteCACertificate = @"DELETE FROM APP_CACerts";

        /// <summary>
        /// The condition id &gt; 2 leaves client ids 1 and 2 untouched. Status 1 is written to the
        /// certificate rows of every other client.
        /// </summary>
        public const string QueryRevokeAllClientCertificates = @"UPDATE App_ClientCerts SET status=1 where clientId > 2";

        /// <summary>
        /// The suffix is appended each time the statement runs, so two runs turn "host" into
        /// "host_disabled_disabled".
        /// </summary>
        public const string QueryDisableAllClientHostNames = @"UPDATE APP_Client SET net_hostname=net_hostname + '_disabled' where id > 2";

        /// <summary>
        /// {0} goes directly inside IN (...), so the caller passes a quoted, comma-separated list
        /// such as 'GroupA','GroupB'. Clients in any of those groups keep their host name.
        /// </summary>
        public const string QueryDisableAllClientHostNamesSkipClientGroup = @"UPDATE APP_Client SET net_hostname = net_hostname + '_disabled' 
where id > 2 and id not in 
(select ga.clientid from APP_ClientGroupAssoc ga, APP_ClientGroup cg where cg.name IN ({0}) and ga.clientGroupId = cg.id)";

        /// <summary>
        /// The trigger is disabled around the UPDATE so that it does not fire for these rows, then
        /// enabled again. Each step checks that the trigger exists, so the script also runs where
        /// the trigger is absent. The table is named with an explicit database, unlike the trigger
        /// lookup.
        /// </summary>
        public const string QueryUpdateAllNetworkPasswords = @"IF EXISTS (SELECT 1 FROM sys.triggers WHERE object_id = OBJECT_ID('APP_Client_IntegrityAfterUpdate')) 
BEGIN 
DISABLE TRIGGER APP_Client_IntegrityAfterUpdate ON APP_CLIENT 
END 
UPDATE CommServ..APP_Client SET client_password='<NETWORK_PASSWORD_PLACEHOLDER>' where id > 2 
IF EXISTS (SELECT 1 FROM sys.triggers WHERE object_id = OBJECT_ID('APP_Client_IntegrityAfterUpdate')) 
BEGIN 
ENABLE TRIGGER APP_Client_IntegrityAfterUpdate ON APP_CLIENT 
END 
";

        /// <summary>
        /// This matches QueryUpdateAllNetworkPasswords, except that clients in the groups listed in
        /// {0} are skipped. The list uses the same quoted, comma-separated form as
        /// QueryDisableAllClientHostNamesSkipClientGroup.
        /// </summary>
        public const string QueryUpdateAllNetworkPasswordsExceptClientGroup = @"IF EXISTS (SELECT 1 FROM sys.triggers WHERE object_id = OBJECT_ID('APP_Client_IntegrityAfterUpdate')) 
BEGIN 
DISABLE TRIGGER APP_Client_IntegrityAfterUpdate ON APP_CLIENT 
END 
UPDATE CommServ..APP_Client SET client_password='<NETWORK_PASSWORD_PLACEHOLDER>' where id > 2 
AND id NOT IN 
(SELECT ga.clientid FROM APP_ClientGroupAssoc ga, APP_ClientGroup cg WHERE cg.name IN ({0}) AND ga.clientGroupId = cg.id) 
IF EXISTS (SELECT 1 FROM sys.triggers WHERE object_id = OBJECT_ID('APP_Client_IntegrityAfterUpdate')) 
BEGIN 
ENABLE TRIGGER APP_Client_IntegrityAfterUpdate ON APP_CLIENT 
END 
";

        /// <summary>
        /// Deleting any matching row before the INSERT leaves exactly one row for this key, with
        /// action 1, whether or not a row existed before.
        /// </summary>
        public const string QueryDisableAllCSActivity = @"IF EXISTS (SELECT * FROM JMJobAction WHERE clientId=1 and mediaAgentID=1 and appType=0 and opType=1 AND appId=1 and clientGroupId=0) 
BEGIN 
DELETE FROM JMJobAction WHERE clientId=1 and mediaAgentID=1 and appType=0 and opType=1 AND appId=1 and clientGroupId=0 
END 
INSERT INTO JMJobAction (clientId, mediaAgentID, appType, opType, action, appId, clientGroupId, enableTimeZone, enableTime, UNCenableTime, instanceID) VALUES (1,1,0,1,1,1,0,0,0,0,1)";

        /// <summary>
        /// Three updates change existing rows. opTypes other than 1 and 5 get action 1, and opTypes
        /// 5 and 1 each get action 2. Only rows that already exist are updated. The final block
        /// adds an opType 100 row with action 1 when one is missing.
        /// </summary>
        public const string QueryEnableRestoreOnlyCSActivity = @"UPDATE JMJobAction 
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

        /// <summary>
        /// This uses the same delete-then-insert pattern as QueryDisableAllCSActivity, applied to
        /// opType 100. {0} is the unquoted numeric action for the single remaining row.
        /// </summary>
        public const string QueryControlDDBActivity = @"IF EXISTS (SELECT * FROM JMJobAction WHERE clientId=1 and mediaAgentID=1 and appType=0 and opType=100 AND appId=1 and clientGroupId=0) 
BEGIN 
DELETE FROM JMJobAction WHERE clientId=1 and mediaAgentID=1 and appType=0 and opType=100 AND appId=1 and clientGroupId=0 
END 
INSERT INTO JMJobAction (clientId, mediaAgentID, appType, opType, action, appId, clientGroupId, enableTimeZone, enableTime, UNCenableTime, instanceID) VALUES (1,1,0,100,{0},1,0,0,0,0,1)";

        /// <summary>
        /// There is no WHERE clause, so every row, including finished jobs, gets state 5.
        /// </summary>
        public const string QuerySuspendRunningJobs = @"UPDATE JMJobInfo SET state=5, displayState=5";

        /// <summary>
        /// Only rows with both fields at 5 return to state 1. A row that was at state 3 before
        /// suspension therefore ends at 1, not 3.
        /// </summary>
        public const string QueryResumeSuspendedJobs = @"UPDATE JMJobInfo SET state = 1, displayState = 1 WHERE state = 5 AND displayState = 5";

        public const string QueryCommServeHostName = @"SELECT net_hostname from APP_Client WHERE id=2";

        public const string QueryCommServeClientName = @"SELECT name from APP_Client WHERE id=2";

        /// <summary>
        /// Each matching property row returns one value. The CAST fails if attrVal holds text that
        /// is not a number.
        /// </summary>
        public const string QueryCheckCSClustered = @"select cast(attrVal AS INT) from APP_ClientProp where attrName = 'Virtual Client' and componentNameId =2";

        /// <summary>
        /// Five parameters are cleared to the empty string, not deleted, so their rows remain.
        /// </summary>
        public const string QueryResetDownloadCenterURL = @"UPDATE GXGlobalParam SET value = '' WHERE name IN ('DOWNLOAD_CENTER_CLIENT_ID','DOWNLOAD_CENTER_BASE_PORT','DOWNLOAD_CENTER_HOST','DOWNLOAD_CENTER_URL', 'DOWNLOAD_CENTER_CORE_NAME') ";

        /// <summary>
        /// TOP 1 with ORDER BY id DESC returns the release from the row with the highest id. An
        /// empty table returns no row.
        /// </summary>
        public const string QueryCurrentDBRelease = @"SELECT TOP 1 release FROM simAllGalaxyRel ORDER BY id DESC";

        /// <summary>
        /// A single request is inserted for clientId 2. createTime comes from the database function
        /// dbo.GetUnixTime applied to the current UTC time, and the remaining counters start at 0.
        /// </summary>
        public const string QueryInsertWorkTokenForAdditionalRegistrySync = @"INSERT INTO APP_WorkQueueRequest(clientId,remoteClient,workToken,workTokenParams,createTime,lastUpdateTime,retryCount,flag) VALUES(2, -1, 6, '', dbo.GetUnixTime(GetUTCDate()), 0, 0, 0)";

        /// <summary>
        /// {0} is already wrapped in quotes, so several names must be joined as a','b, which gives
        /// IN ('a','b').
        /// </summary>
        public const string QueryInstalledSupportedDatabases = @"select name from sys.databases where name in ('{0}') 
"; 
        /// <summary>
        /// The procedure is looked up by name first, so the script runs without error on databases
        /// where the procedure does not exist.
        /// </summary>
        public const string QueryExecuteCCSDRLoadState = @"IF EXISTS (SELECT 1 FROM sys.sysobjects WITH(NOLOCK) WHERE name = 'APPCCSDRSetClientLOADState') 
BEGIN 
EXEC APPCCSDRSetClientLOADState 
END 
";

        public const string QueryUpdateMetricsURL = @"UPDATE App_ClientProp SET attrVal = 'http://{0}/webconsole/clientDetails/fsDetails.do?clientName=CLIENTNAME' WHERE attrName like 'WebConsoleURL' AND componentNameId = 2 
UPDATE App_ClientProp SET attrVal = 'http://{0}/webconsole' WHERE attrName like 'WebURL' AND componentNameId = 2 
";

        /// <summary>
        /// LIKE lets the caller pass % patterns in {0}. Several rows can come back when the pattern
        /// matches more than one name.
        /// </summary>
        public const string QueryGetGxGlobalParam = @"SELECT value FROM GxGlobalParam WHERE name like '{0}'";
        public const string UpdateWebConsoleURLInGxGlobalParam = @"UPDATE GXGlobalParam SET value = REPLACE(value, '{0}', '{1}') WHERE name = 'WebConsoleURL'";
        /// <summary>
        /// The first argument is fixed at 2. {0} is unquoted, so it must be a number or an
        /// expression, while {1} and {2} are passed as quoted strings.
        /// </summary>
        public const string QueryExecuteAppSetMongoConnectionString = @"EXEC AppSetMongoConnectionString 2, {0}, '{1}', '{2}'";

        /// <summary>
        /// {0} is unquoted, so the caller adds quotes itself if the procedure expects a string.
        /// </summary>
        public const string QueryExecuteCSRAPerformOperations =
            @"EXEC CSRAPerformOperations {0}";
        /// <summary>
        /// {0} is quoted, so the caller passes the raw text without quotes.
        /// </summary>
        public const string QuerySPExecuteUpdateSQLLoginCredentials = @"EXEC UpdateSQLLoginCredentials '{0}'";
        /// <summary>
        /// {0} is unquoted, as in QueryExecuteCSRAPerformOperations.
        /// </summary>
        public const string QueryExecuteSimFixCSClientInImportedDB = @"EXEC SimFixCSClientInImportedDB  {0}";
    }
}
