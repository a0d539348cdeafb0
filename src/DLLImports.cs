/*
 * Wraps native shared-library entry points, plus one external stop command, behind static helpers
 * that return true or false for the recovery steps. Each wrapper passes the instance name from
 * ProductDetails to the native side, catches what the call throws (a missing library or entry
 * point surfaces this way), logs it and turns the native status into a bool. Success codes differ
 * by import: SyncCacheAndDB_2 succeeds on non-zero, while InstallCSLicense, the install-manager
 * calls and chmod succeed on zero. The license wrappers always set the focus first and collect
 * native error text in a StringBuilder that is returned through errMsg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace CSRecoveryAssistant
{
    public class DLLImports
    {
        #region Patch Manager
        [DllImport("libCVPatchesUpdateDbServer.so", EntryPoint = "SyncCacheAndDB_2")]
        public static extern int SyncCacheAndDB_2(string focus, bool cacheValid, int syncUpMode);
        #endregion

        #region Name Change
        [DllImport("libCVNameChange.so", EntryPoint = "DoCommServeNameChange")]
        public static extern bool DoCommServeNameChange(string newClientName, string oldClientName, string newHostName, string oldHostName);
        #endregion

        #region LIC0
        /// <summary>
        /// Selects the instance that the following license calls act on; each license wrapper below
        /// calls it immediately before its query.
        /// </summary>
        [DllImport("libCvLicenseMgr.so", EntryPoint = "LicSetFocus2")]
        private static extern void LicSetFocus2(string focus);

        /// <summary>
        /// The native side writes its error text into errorMsg; a StringBuilder is marshalled as a
        /// writable buffer sized by its capacity.
        /// </summary>
        [DllImport("libCvLicenseMgr.so", EntryPoint = "IsInstalledLicenseValid")]
        private static extern bool IsInstalledLicenseValid(System.Text.StringBuilder errorMsg);

        /// <summary>
        /// Read as success only when it returns 0; removeKey is passed by reference so the native
        /// side can write a value back.
        /// </summary>
        [DllImport("libCvLicenseMgr.so", EntryPoint = "InstallCSLicense")]
        private static extern uint InstallCSLicense(string licFilePath, ref UInt64 removeKey, StringBuilder errorMsg);

        [DllImport("libCvLicenseMgr.so", EntryPoint = "ApplyCSIDLicense")]
        private static extern bool ApplyCSIDLicense(StringBuilder errorMsg);
        #endregion

        #region Conversion Tool
        /// <summary>
        /// The install-manager imports return 0 on success; phyNodes is the comma-joined node list
        /// built in ConvertToCluster.
        /// </summary>
        [DllImport("libCVInstallManager.so", EntryPoint = "MigrateStandAloneToClusterCS_2")]
        private static extern int MigrateStandAloneToClusterCS_2(string focus, string csHostName, string phyNodes);

        [DllImport("libCVInstallManager.so", EntryPoint = "MarkDeleteAllCSPhysicalClients")]
        private static extern int MarkDeleteAllCSPhysicalClients(string focus, string csHostName);

        [DllImport("libCVInstallManager.so", EntryPoint = "MigrateClusterToNewCluster_2")]
        private static extern int MigrateClusterToNewCluster_2(string focus, string csHostName, string phyNodes);
        #endregion

        #region File permissions
        /// <summary>
        /// POSIX chmod returns 0 on success and -1 on failure; mode is the numeric permission bits,
        /// so callers pass octal modes as decimal, such as 504 for 0770.
        /// </summary>
        [DllImport("libc", SetLastError = true, EntryPoint = "chmod")]
        private static extern int chmod(string pathname, int mode);
        #endregion

        /// <summary>
        /// Launches the stop command for the current instance with the arguments '-instance
        /// &lt;InstanceName&gt; stop'. It returns true only when UtilAPIs.ExecuteProcess reports
        /// success; an exception, for example while reading the instance name, is logged and yields
        /// false.
        /// </summary>
        public static bool StopServices()
        {
            Logger.debug("Stopping the services ...");
            try
            {
                string runCVLaunchExecutablePath = "pelvevel";
                string runCVLaunchArguments = "-instance " + ProductDetails.Instance.InstanceName + " stop";
                Logger.debug("Launching {0} {1}", runCVLaunchExecutablePath, runCVLaunchArguments);
                if (!UtilAPIs.ExecuteProcess(runCVLaunchExecutablePath, runCVLaunchArguments, true, 0, 0))
                {
                    Logger.error("Failed to launch GxAdmin");
                    return false;
                }
                Logger.debug("Successfully stopped the services");
                return true;
            }
            catch (Exception e)
            {
                Logger.error(e.Message);
            }

            return false;
        }

        public static bool SyncSoftwareCacheAndDB()
        {
            Logger.debug("Synchronize software cache information in database");
            bool result = false;
            try
            {
                // Convert.ToBoolean maps 0 to false and any other value to true, so a native 1
                // counts as success; if the call throws, result stays false and the failure
                // message is logged.
                result = Convert.ToBoolean(SyncCacheAndDB_2(ProductDetails.Instance.InstanceName, true, 3));
            }
            catch (Exception e)
            {
                Logger.error(e.Message);
            }

            if (result)
                Logger.debug("Successfully synchronized software cache information in database");
            else
                Logger.error("Failed to synchronize software cache information in database");

            return result;
        }

        /// <summary>
        /// The managers print a step label with WriteToConsole and then finish that same console
        /// line with Done. or Failed. through WriteToConsoleLine.
        /// </summary>
        public static void WriteToConsoleLine(string message)
        {
            Console.WriteLine(message);
        }

        public static void WriteToConsole(string message)
        {
            Console.Write(message);
        }

        /// <summary>
        /// Returns the native validity verdict for this instance's installed license. errMsg
        /// receives the native text, or on an exception the exception description, and isValid then
        /// stays false.
        /// </summary>
        public static bool IsCSLicenseValid(ref string errMsg)
        {
            bool isValid = false;
            System.Text.StringBuilder errMsgBuilder = new System.Text.StringBuilder(2048);
            try
            {
                LicSetFocus2(ProductDetails.Instance.InstanceName);
                isValid = IsInstalledLicenseValid(errMsgBuilder);
                errMsg = errMsgBuilder.ToString();
            }
            catch (Exception ex)
            {
                errMsg = "Exception received when making calls to licensing module. " + ex.ToString();
                Logger.error("Exception received when making calls to licensing module. " + ex.ToString());
            }

            return isValid;
        }

        /// <summary>
        /// Installs the license file for this instance. iReturnStatus starts at 1, so only a native
        /// return of 0 gives true, and an exception gives false with errMsg set to the exception
        /// text.
        /// </summary>
        public static bool ActivateLicense(string licenseFile, ref string errMsg)
        {
            UInt32 iReturnStatus = 1;
            System.UInt64 ullRemoveKey = 0;
            System.Text.StringBuilder errMsgBuilder = new System.Text.StringBuilder(2048);
            try
            {
                LicSetFocus2(ProductDetails.Instance.InstanceName);
                iReturnStatus = InstallCSLicense(licenseFile, ref ullRemoveKey, errMsgBuilder);
                errMsg = errMsgBuilder.ToString();
            }
            catch (Exception ex)
            {
                errMsg = "Exception received when making calls to licensing module. " + ex.ToString();
                Logger.error("Exception received when making calls to licensing module. " + ex.ToString());
            }

            if (iReturnStatus != 0) return false;
            return true;
        }

        /// <summary>
        /// Same focus-then-call pattern as IsCSLicenseValid, returning ApplyCSIDLicense's bool; an
        /// exception leaves it false.
        /// </summary>
        public static bool ApplyIPChangeLicense(ref string errMsg)
        {
            bool applySuccess = false;
            System.Text.StringBuilder errMsgBuilder = new System.Text.StringBuilder(2048);
            try
            {
                LicSetFocus2(ProductDetails.Instance.InstanceName);
                applySuccess = ApplyCSIDLicense(errMsgBuilder);
                errMsg = errMsgBuilder.ToString();
            }
            catch (Exception ex)
            {
                errMsg = "Exception received when making calls to licensing module. " + ex.ToString();
                Logger.error("Exception received when making calls to licensing module. " + ex.ToString());
            }

            return applySuccess;
        }

        /// <summary>
        /// Passes the instance name and the CommServe host name from CVRegistry. The status starts
        /// at 1, so an exception counts as failure and only a native 0 is success.
        /// </summary>
        public static bool ConvertToNonCluster()
        {
            int returnStatus = 1;
            try
            {
                returnStatus = MarkDeleteAllCSPhysicalClients(ProductDetails.Instance.InstanceName, CVRegistry.Instance.CommServeHostName);
            }
            catch(Exception ex)
            {
                Logger.error("Exception received when making calls to CVInstallManager module. " + ex.ToString());
            }

            if (returnStatus != 0) return false;
            return true;
        }

        /// <summary>
        /// clusterToClusterConversion picks MigrateClusterToNewCluster_2, otherwise
        /// MigrateStandAloneToClusterCS_2. Both receive the same instance, host and node arguments,
        /// and only a return of 0 is success.
        /// </summary>
        public static bool ConvertToCluster(List<string> phyNodes, bool clusterToClusterConversion)
        {
            // For example ["nodeA", "nodeB"] becomes "nodeA,nodeB" and an empty list gives an
            // empty string; the join runs before the try, so phyNodes must not be null.
            string nodes = string.Join(",", phyNodes);

            Logger.debug("Nodes sent as argument : [{0}]", nodes);

            int returnStatus = 1;
            try
            {
                if (clusterToClusterConversion)
                    returnStatus = MigrateClusterToNewCluster_2(ProductDetails.Instance.InstanceName, CVRegistry.Instance.CommServeHostName, nodes);
                else
                    returnStatus = MigrateStandAloneToClusterCS_2(ProductDetails.Instance.InstanceName, CVRegistry.Instance.CommServeHostName, nodes);
            }
            catch(Exception ex)
            {
                Logger.error("Exception received when making calls to CVInstallManager module. " + ex.ToString());
            }

            if (returnStatus != 0) return false;
            return true;
        }

        /// <summary>
        /// Thin wrapper over libc chmod that returns true when chmod returns 0;
        /// AppendDBNameToDBFile uses it to set a new directory's mode.
        /// </summary>
        public static bool chmodSetPermission(string path, int permission)
        {
            Logger.debug("Setting permission for path [{0}], permission {1}.", path, permission);
            int returnStatus = 0;

            try
            {
                returnStatus = chmod(path, permission);
            }
            catch(Exception ex)
            {
                Logger.error("Exception received when making calls to chmod module. " + ex.ToString());
            }

            if (returnStatus != 0)
                return false;

            return true;
        }
    }
}
