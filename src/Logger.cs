/*
 * Static facade over one ManagedLogger instance shared by the whole program. Initialize sets the
 * focus to the instance name, sets the job id and starts the logger. The lowercase helpers write
 * plain lines, with error adding an Error: prefix at LOG_NORMAL. The capitalised helpers go
 * through LogFunction with the method name and the current job id, at LOG_LOW, LOG_TRACE,
 * LOG_NORMAL or a caller-supplied level.
 */
using System;
using System.Globalization;
using ManagedLogging;

namespace CSRecoveryAssistant
{
    class Logger
    {
        internal static readonly CultureInfo EngCulture = CultureInfo.CreateSpecificCulture("en-US");

        public const Int32 LOG_NORMAL = 1;
        public const Int32 LOG_LOW = 2;
        public const Int32 LOG_TRACE = 5;
        private static ManagedLogger _logger = new ManagedLogger();

        /// <summary>
        /// Returns without change if the app name or instance is empty or a non-zero job id is
        /// already set, so only the first call with a non-zero lJobID takes effect. A non-zero
        /// SetJobId beforehand turns this into a no-op, while a job id of 0 lets a later call
        /// initialize again.
        /// </summary>
        public static void Initialize(String sAppName, String sInstance, Int64 lJobID)
        {
            if (sAppName.Length == 0)
                return;
            else if (sInstance.Length == 0)
                return;
            else if (_logger.JobId != 0)
                return;
            _logger.Focus = sInstance;
            _logger.JobId = (UInt64)lJobID;
            _logger.Initialize(sAppName, false);
        }

        /// <summary>
        /// Changes the job id that later LogFunction calls include, and also the value the
        /// Initialize guard checks.
        /// </summary>
        public static void SetJobId(Int64 lJobID)
        {
            _logger.JobId = (UInt64)lJobID;
        }

        /// <summary>
        /// Writes a blank line and a BEGIN banner before the formatted message; exitApplication
        /// mirrors it with the EXIT banner after.
        /// </summary>
        public static void startApplication(String sMessage, params Object[] argList)
        {
            if (_logger == null)
                return;
            sMessage = sMessage.ToString(EngCulture);
            _logger.Log(" ");
            _logger.Log("*******************B E G I N***************************");
            _logger.Log(sMessage, argList);
        }

        public static void exitApplication(String sMessage, params Object[] argList)
        {
            if (_logger == null)
                return;
            sMessage = sMessage.ToString(EngCulture);
            _logger.Log(sMessage, argList);
            _logger.Log("*********************E X I T***************************");
        }

        public static void debug(String sMessage, params Object[] argList)
        {
            if (_logger == null)
                return;
            sMessage = sMessage.ToString(EngCulture);
            _logger.Log(sMessage, argList);
        }

        /// <summary>
        /// Logs at LOG_LOW, whereas debug calls Log without a level.
        /// </summary>
        public static void debugLow(String sMessage, params Object[] argList)
        {
            if (_logger == null)
                return;
            _logger.Log(Logger.LOG_LOW, sMessage, argList);
        }

        public static void debugLvl(Int32 iDebugLevel, String sMessage, params Object[] argList)
        {
            if (_logger == null)
                return;
            _logger.Log(iDebugLevel, sMessage, argList);
        }

        public static void Debug(String sMethodName, String sMessage, params Object[] argList)
        {
            if (_logger == null)
                return;
            _logger.LogFunction(sMethodName, _logger.JobId, sMessage, argList);
        }

        public static void DebugLow(String sMethodName, String sMessage, params Object[] argList)
        {
            if (_logger == null)
                return;
            _logger.LogFunction(Logger.LOG_LOW, sMethodName, _logger.JobId, sMessage, argList);
        }

        public static void Debug(Int32 iDebugLevel, String sMethodName, String sMessage, params Object[] argList)
        {
            if (_logger == null)
                return;
            _logger.LogFunction(iDebugLevel, sMethodName, _logger.JobId, sMessage, argList);
        }

        public static void DebugLvl(Int32 iDebugLevel, String sMethodName, String sMessage, params Object[] argList)
        {
            if (_logger == null)
                return;
            _logger.LogFunction(iDebugLevel, sMethodName, _logger.JobId, sMessage, argList);
        }

        public static void Trace(String sMethodName, String sMessage, params Object[] argList)
        {
            if (_logger == null)
                return;
            _logger.LogFunction(Logger.LOG_TRACE, sMethodName, _logger.JobId, sMessage, argList);
        }

        /// <summary>
        /// Prefixes Error: and logs at LOG_NORMAL; Error does the same through LogFunction with the
        /// method name and job id.
        /// </summary>
        public static void error(String sMessage, params Object[] argList)
        {
            if (_logger == null)
                return;
            sMessage = "Error: " + sMessage.ToString(EngCulture);
            _logger.Log(Logger.LOG_NORMAL, sMessage, argList);
        }

        public static void Error(String sMethodName, String sMessage, params Object[] argList)
        {
            if (_logger == null)
                return;
            sMessage = "Error: " + sMessage.ToString(EngCulture);
            _logger.LogFunction(Logger.LOG_NORMAL, sMethodName, _logger.JobId, sMessage, argList);
        }

        /// <summary>
        /// Passed through unchanged to ManagedLogger.setLoggingParameters.
        /// </summary>
        public static void SetLogParameters(Int32 maxLogFiles, Int32 maxLogFilesDefault, Int32 logFileSize, Int32 logFileSizeDefault)
        {
            if (_logger == null)
                return;
            _logger.setLoggingParameters(maxLogFiles, maxLogFilesDefault, logFileSize, logFileSizeDefault);
        }

        /// <summary>
        /// Returns the focus Initialize set, which is the instance name.
        /// </summary>
        public static String GetFocus()
        {
            return _logger.Focus;
        }

    }
}
