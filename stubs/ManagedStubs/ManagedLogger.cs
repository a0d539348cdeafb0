// Stand-in for the setup's managed logging library (ManagedLogging), which can't be had here.
// Appends one line per call to $CSRA_LOG_DIR/<appName>.log (current folder when unset).
using System;
using System.Diagnostics;
using System.IO;

namespace ManagedLogging
{
    /// <summary>
    /// Formats each message with its arguments, or joins them with spaces when formatting fails,
    /// and appends it under a lock with time, process id, job id and method. Levels and size
    /// settings are ignored, and failures are swallowed.
    /// </summary>
    public class ManagedLogger
    {
        private string m_AppName = "application";
        private readonly object m_Lock = new object();

        public ulong JobId { get; set; }
        public string Focus { get; set; }

        public void Initialize(string appName, bool unused)
        {
            m_AppName = appName;
        }

        public void setLoggingParameters(int maxLogFiles, int maxLogFilesDefault, int logFileSize, int logFileSizeDefault)
        {
        }

        public void Log(string message, params object[] args)
        {
            Write(JobId, null, message, args);
        }

        public void Log(int level, string message, params object[] args)
        {
            Write(JobId, null, message, args);
        }

        public void LogFunction(string method, ulong jobId, string message, params object[] args)
        {
            Write(jobId, method, message, args);
        }

        public void LogFunction(int level, string method, ulong jobId, string message, params object[] args)
        {
            Write(jobId, method, message, args);
        }

        private void Write(ulong jobId, string method, string message, object[] args)
        {
            try
            {
                string text = message;
                if (args != null && args.Length > 0)
                {
                    try { text = string.Format(message, args); }
                    catch (FormatException) { text = message + " " + string.Join(" ", args); }
                }
                string folder = Environment.GetEnvironmentVariable("CSRA_LOG_DIR");
                string path = Path.Combine(string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder, m_AppName + ".log");
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} {3}{4}", DateTime.Now, Environment.ProcessId, jobId,
                    method == null ? "" : method + "() ", text);
                lock (m_Lock)
                {
                    File.AppendAllText(path, line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // logging never throws
            }
        }
    }
}
