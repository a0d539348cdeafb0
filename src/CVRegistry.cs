/*
 * Lazily builds a single object that reads and writes named values through
 * AppMgrCppSharp.CVPlatformInfoCppSharp, grouped under keys such as Database, Base, Session,
 * CommServe, Machines, SoftwareCache and EventManager. Init runs once, on the first read of
 * Instance. It takes the instance name from ProductDetails, sets the instance focus, and settles
 * the client name used in Machines/<client> keys. Each property then creates a fresh
 * CVPlatformInfoCppSharp and passes its key and value name straight through, so only the instance
 * name and machine client name are kept in fields. Some getters catch exceptions and return an
 * empty string or a fixed default; the rest let failures reach the caller.
 */
using System;

namespace CSRecoveryAssistant
{
    public class CVRegistry
    {
        #region Private Members

        /// <summary>
        /// Shared object created on the first read of Instance; the constructor is private, so
        /// Instance is the only way to get one.
        /// </summary>
        private static CVRegistry _instance;
        /// <summary>
        /// Set once in Init and used to build the "../&lt;instance&gt;" key read by Init's fallback
        /// and by ProductVersion.
        /// </summary>
        private string m_InstanceName;
        /// <summary>
        /// Key names passed as the first argument to getValue and setValue; nothing in this class
        /// assigns them after initialization.
        /// </summary>
        private string m_DatabaseKeyName = "Database";
        private string m_BaseKeyName = "Base";
        private string m_SessionKeyName = "Session";
        private string m_CommServeKeyName = "CommServe";
        private string m_MachinesKeyName = "Machines";
        private string m_SoftwareCacheKeyName = "SoftwareCache";
        private string m_EventManagerKeyName = "EventManager";
        /// <summary>
        /// Client part of the Machines/&lt;client&gt; key used by JobResultsDir and the
        /// CommServeGUID setter; if Init throws before assigning it, it stays empty and those keys
        /// become "Machines/".
        /// </summary>
        private string m_MachinesClientName = "";

        #endregion

        #region Construction

        private CVRegistry()
        {
            Init();
        }

        private void Init()
        {
            try
            {
                // Must come first: the focus call and the "../" fallback key below both depend on
                // the instance name.
                InstanceName = ProductDetails.Instance.InstanceName;
                // Focus is set before any value is read here; JobResultsDir sets it again from
                // ProductDetails before its own read.
                AppMgrCppSharp.CVFocusCppSharp.setInstanceFocus(InstanceName);
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                // Uses the CommServe/sCSCLIENTNAME getter; for example, a value of "cs01" makes
                // the per-machine key "Machines/cs01".
                string strValue = CommServeClientName;

                // Only an empty or null client name triggers the fallback to sPhysicalNodeName
                // under the instance's own key.
                if (string.IsNullOrEmpty(strValue))
                {
                    cvPlatformInfoCppSharp.getValue("../" + m_InstanceName, "sPhysicalNodeName", ref strValue);
                }
                
                m_MachinesClientName = strValue;
            }
            catch(Exception e)
            {
                // The exception is logged and swallowed, so the singleton is still created and
                // later calls run with whatever fields were set before the failure.
                Logger.error("Exception when accessing the registry. {0}", e.Message);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Lazily creates the single object on first read, which is also when Init talks to the
        /// platform layer.
        /// </summary>
        public static CVRegistry Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CVRegistry();
                }
                return _instance;
            }
        }

        public string InstanceName
        {
            get => m_InstanceName;
            set => m_InstanceName = value;
        }

        public string SQLPassword
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                // strValue starts empty and is returned as getValue leaves it through the ref
                // argument; this getter has no exception handling, so a failure reaches the
                // caller.
                string strValue = "";
                cvPlatformInfoCppSharp.getValue(m_DatabaseKeyName, "pACCESS", ref strValue);

                return strValue;
            }
        }

        public string SQLInstance
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                string strValue = "";
                cvPlatformInfoCppSharp.getValue(m_DatabaseKeyName, "sINSTANCE", ref strValue);

                return strValue;
            }
        }

        /// <summary>
        /// Read with the string overload, so the port comes back as text and callers must parse it
        /// themselves.
        /// </summary>
        public string MongoDBPort
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                string strValue = "";
                cvPlatformInfoCppSharp.getValue(m_DatabaseKeyName, "nMongoPort", ref strValue);
                return strValue;
            }
        }

        public string MongoDBInstance
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                string strValue = "";
                cvPlatformInfoCppSharp.getValue(m_DatabaseKeyName, "sMongoInstance", ref strValue);
                return strValue;
            }
        }

        public string MongoDBAccess
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                string strValue = "";
                cvPlatformInfoCppSharp.getValue(m_DatabaseKeyName, "pMongoAccess", ref strValue);
                return strValue;
            }
        }

        public string GalaxyHome
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                string strValue = "";
                cvPlatformInfoCppSharp.getValue(m_BaseKeyName, "dGALAXYHOME", ref strValue);
                return strValue;
            }
        }

        public string PCntInfo
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                string strValue = "";
                cvPlatformInfoCppSharp.getValue(m_SessionKeyName, "pCntInfo", ref strValue);

                return strValue;
            }
        }

        /// <summary>
        /// Read live on every call; Init and ClusterCommServe both depend on it.
        /// </summary>
        public string CommServeClientName
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                string strValue = "";
                cvPlatformInfoCppSharp.getValue(m_CommServeKeyName, "sCSCLIENTNAME", ref strValue);

                return strValue;
            }
        }

        public string CommServeHostName
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                string strValue = "";
                cvPlatformInfoCppSharp.getValue(m_CommServeKeyName, "sCSHOSTNAME", ref strValue);

                return strValue;
            }
        }

        /// <summary>
        /// The getter reads only CommServe/sCSGUID, but the setter writes the same value to two
        /// places.
        /// </summary>
        public string CommServeGUID
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                string strValue = "";
                cvPlatformInfoCppSharp.getValue(m_CommServeKeyName, "sCSGUID", ref strValue);

                return strValue;

            }
            set
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                cvPlatformInfoCppSharp.setValue(m_CommServeKeyName, "sCSGUID", value);
                // Also writes sGUID under Machines/<m_MachinesClientName>, so the machine entry
                // carries the same value as the CommServe entry.
                cvPlatformInfoCppSharp.setValue(m_MachinesKeyName + "/" + m_MachinesClientName, "sGUID", value);
            }
        }

        /// <summary>
        /// Failures in both accessors are logged at debug level; the getter returns an empty string
        /// and the setter drops the write without rethrowing.
        /// </summary>
        public string CSSyncupKey
        {
            get
            {
                try
                {
                    AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                    string strValue = "";
                    cvPlatformInfoCppSharp.getValue(m_CommServeKeyName, "sCSSyncupKey", ref strValue);

                    return strValue;
                }
                catch (Exception ex)
                {
                    Logger.debug("sCSSyncupKey is not set. {0}", ex.Message);
                    return string.Empty;
                }
            }
            set
            {
                try
                {
                    AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                    cvPlatformInfoCppSharp.setValue(m_CommServeKeyName, "sCSSyncupKey", value);
                }
                catch (Exception ex)
                {
                    Logger.debug("sCSSyncupKey is not set. {0}", ex.Message);
                }
            }
        }
        
        public string JobResultsDir
        {
            get
            {
                // Refocuses on ProductDetails' current instance name on every read, which can
                // differ from InstanceName if that property was set later.
                AppMgrCppSharp.CVFocusCppSharp.setInstanceFocus(ProductDetails.Instance.InstanceName);
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                string strValue = "";
                cvPlatformInfoCppSharp.getValue(m_MachinesKeyName + "/" + m_MachinesClientName, "dJOBRESULTSDIR", ref strValue);

                return strValue;
            }
        }
        
        /// <summary>
        /// Returns false only when getValue sets strValue to null; because it starts as
        /// string.Empty, an empty stored value still returns true, and an exception from getValue
        /// reaches the caller.
        /// </summary>
        public bool IsValueNameExists(string keyName, string valueName)
        {
            string strValue = string.Empty;
            AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
            cvPlatformInfoCppSharp.getValue(keyName, valueName, ref strValue);

            if (strValue == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The three SoftwareCache getters log failures at error level and return an empty string,
        /// so callers cannot tell a missing value from a failed read.
        /// </summary>
        public string SoftwareCachePath
        {
            get
            {
                try
                {
                    AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                    string strValue = "";
                    cvPlatformInfoCppSharp.getValue(m_SoftwareCacheKeyName, "dHOME", ref strValue);

                    return strValue;
                }
                catch (Exception ex)
                {
                    Logger.error("SoftwareCache path is not set. {0}", ex.Message);
                    return string.Empty;
                }
            }
        }

        public string SoftwareCacheUser
        {
            get
            {
                try
                {
                    AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                    string strValue = "";
                    cvPlatformInfoCppSharp.getValue(m_SoftwareCacheKeyName, "sUser", ref strValue);

                    return strValue;
                }
                catch (Exception ex)
                {
                    Logger.error("SoftwareCache user is not set. {0}", ex.Message);
                    return string.Empty;
                }
            }
        }

        public string SoftwareCachePwd
        {
            get
            {
                try
                {
                    AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                    string strValue = "";
                    cvPlatformInfoCppSharp.getValue(m_SoftwareCacheKeyName, "pAccess", ref strValue);

                    return strValue;
                }
                catch (Exception ex)
                {
                    Logger.error("SoftwareCache pwd is not set. {0}", ex.Message);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Uses the ulong overload and an unchecked cast to int; a stored 4294967295 would come
        /// back as -1. If the read throws, it returns 1.
        /// </summary>
        public int AllowUpdateAdminPassword
        {
            get
            {
                try
                {
                    AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                    ulong uiValue = 0;
                    cvPlatformInfoCppSharp.getValue(m_DatabaseKeyName, "nAllowUpdateAdminPassword", ref uiValue);

                    return (int)uiValue;
                }
                catch (Exception ex)
                {
                    Logger.error("nAllowUpdateAdminPassword is not set in the registry. {0}", ex.Message);
                    return 1;
                }
            }
        }

        /// <summary>
        /// Builds its key from the live CommServeClientName, not from m_MachinesClientName, so the
        /// physical-node fallback from Init does not apply here.
        /// </summary>
        public bool ClusterCommServe
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                ulong uiValue = 0;
                // For a client named "cs01" this gives "Machines/cs01"; any nonzero
                // bVIRTUALMACHINE value becomes true through Convert.ToBoolean.
                string attributeName = m_MachinesKeyName + "/" + CommServeClientName;
                cvPlatformInfoCppSharp.getValue(attributeName, "bVIRTUALMACHINE", ref uiValue);

                return Convert.ToBoolean(uiValue);
            }
        }

        public string BaseHome
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                string strValue = "";
                cvPlatformInfoCppSharp.getValue(m_BaseKeyName, "dBASEHOME", ref strValue);

                return strValue;
            }
        }

        public string BaseTempDirectory
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                string strValue = "";
                cvPlatformInfoCppSharp.getValue(m_BaseKeyName, "dGALAXYTEMPDIR", ref strValue);

                return strValue;
            }
        }

        public string LogFiles
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                string strValue = "";
                cvPlatformInfoCppSharp.getValue(m_EventManagerKeyName, "dEVLOGDIR", ref strValue);

                return strValue;
            }
        }

        public string CSDBDataPath
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                string strValue = "";
                cvPlatformInfoCppSharp.getValue(m_DatabaseKeyName, "sCVDBDATAPATH", ref strValue);

                return strValue;
            }
        }

        /// <summary>
        /// Reads from the same "../&lt;instance&gt;" key that Init uses for the physical node name.
        /// </summary>
        public string ProductVersion
        {
            get
            {
                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                string strValue = "";
                string attributeName = "../" + m_InstanceName;
                cvPlatformInfoCppSharp.getValue(attributeName, "sProductVersion", ref strValue);

                return strValue;
            }
        }

        /// <summary>
        /// Returns 1 if the read throws, logging only at debug level; SQLAuthType follows the same
        /// pattern with a default of 0.
        /// </summary>
        public int AllowStagingUpgradeServicePack
        {
            get
            {
                int defaultvalue = 1;

                try
                {
                    AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                    ulong uiValue = 0;
                    cvPlatformInfoCppSharp.getValue(m_DatabaseKeyName, "nAllowStagingUpgradeServicePack", ref uiValue);

                    return (int)uiValue;
                }
                catch (Exception ex)
                {
                    Logger.debug("AllowStagingUpgradeServicePack is not set in the registry. {0}", ex.Message);
                    return defaultvalue;
                }
            }
        }

        public int SQLAuthType
        {
            get
            {
                int defaultvalue = 0;

                try
                {
                    AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                    ulong uiValue = 0;
                    cvPlatformInfoCppSharp.getValue(m_DatabaseKeyName, "nSQLAuthType", ref uiValue);

                    return (int)uiValue;
                }
                catch (Exception ex)
                {
                    Logger.debug("nSQLAuthType is not set in the registry. {0}", ex.Message);
                    return defaultvalue;
                }
            }
        }
        
        /// <summary>
        /// Converts the given password to V8 form and writes it under Database/&lt;key&gt;, but
        /// only if that value already exists and differs.
        /// </summary>
        public void UpdateDataBasePassword(string key, string v3Password)
        {
            #region Password conversion

            string v8Pwd = "";
            #region V3 to V8 Password Conversion

            try
            {
                AppMgrCppSharp.CVPasswordCppSharp pwdUtil = new AppMgrCppSharp.CVPasswordCppSharp();
                int returnCode = pwdUtil.ConvertV3ToV8(v3Password, ref v8Pwd);
                // Any return code other than 1 is treated as a failure, and the unconverted input
                // is used instead.
                if (returnCode != 1)
                {
                    Logger.error("Failed to convert V3 password with error code [{0}]", returnCode);
                    v8Pwd = v3Password;
                }
            }
            catch (Exception ex)
            {
                Logger.error("Failed to convert V3 password with exception [{0}]", ex.Message);
                v8Pwd = v3Password;
            }

            #endregion V3 to V8 Password Conversion

            #endregion

            AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
            string strValue = "";
            cvPlatformInfoCppSharp.getValue(m_DatabaseKeyName, key, ref strValue);
            // An empty current value means nothing is written, so this never creates a missing
            // entry; an equal value skips a redundant write.
            if (strValue  != "" && (strValue != v8Pwd))
            {
                cvPlatformInfoCppSharp.setValue(m_DatabaseKeyName, key, v8Pwd);
                Logger.debug("Updated DataBase Registry : {0}", key);
            }
        }

        /// <summary>
        /// A null key counts as success with nothing done. An ArgumentException is treated as "not
        /// found" and also returns true; only other exceptions return false.
        /// </summary>
        private bool deleteRegistry(string keyName, string valueToDelete)
        {
            try
            {
                if (keyName == null)
                {
                    return true;
                }

                AppMgrCppSharp.CVPlatformInfoCppSharp cvPlatformInfoCppSharp = new AppMgrCppSharp.CVPlatformInfoCppSharp();
                cvPlatformInfoCppSharp.deleteField(keyName, valueToDelete);

                Logger.debug("Registry[{0}] deleted successfully", valueToDelete);
                return true;
            }
            catch (ArgumentException ex)
            {
                Logger.debug("Registry[{0}] not found:{1}", valueToDelete, ex.Message);
                return true;
            }
            catch (Exception ex)
            {
                Logger.debug("Registry[{0}] deletion failed due to :{1}", valueToDelete, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes nine values under __Cache one by one; each deleteRegistry result is ignored and
        /// the method returns true regardless.
        /// </summary>
        public bool deleteCachedInformation()
        {
            string __Cache = "__Cache";

            deleteRegistry(__Cache, "hostnameListCRC32");
            deleteRegistry(__Cache, "ipAddressListCRC32");
            deleteRegistry(__Cache, "nLastClientUninstalledTime");
            deleteRegistry(__Cache, "nLow_LastPullTime");
            deleteRegistry(__Cache, "nPushCRL");
            deleteRegistry(__Cache, "szComputerDescription");
            deleteRegistry(__Cache, "szComputerName");
            deleteRegistry(__Cache, "szCurrentSerialNo");
            deleteRegistry(__Cache, "szCurrentTimeZone");

            return true;
        }

        #endregion

    }
}
