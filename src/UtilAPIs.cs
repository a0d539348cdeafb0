/*
 * Provides a lazily created singleton that records where the running assembly lives and its name
 * with and without extension, plus two static helpers that report outcome as a Boolean. Decrypt
 * hands text to the native password wrapper. ExecuteProcess launches a hidden child process from
 * the registry's base home, optionally with extra environment variables, and either returns after
 * launch or waits and classifies the exit code. Both helpers log their failures and turn them into
 * false.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using AppMgrCppSharp;


namespace CSRecoveryAssistant
{
    class UtilAPIs
    {
        private System.Reflection.Module m_Module;
        private String m_WorkingDirectory;
        private String m_ApplicationName;
        private String m_ApplicationNameWithExt;
       
        //**************************************************
        private static UtilAPIs _instance = null;
        //**************************************************

        public String WorkingDirectory
        {
            get { return m_WorkingDirectory; }
            set { m_WorkingDirectory = value; }
        }

        public String ApplicationName
        {
            get { return m_ApplicationName; }
            set { m_ApplicationName = value; }
        }
 
        public String ApplicationNameWithExt
        {
            get { return m_ApplicationNameWithExt; }
            set { m_ApplicationNameWithExt = value; }
        }
         
        //**************************************************
        private UtilAPIs()
        {
            Init();
        }

        private void Init()
        {         
            // The first module of the executing assembly supplies both the directory and the file
            // name, so WorkingDirectory is the folder holding the assembly file.
            m_Module = Assembly.GetExecutingAssembly().GetModules()[0];
            WorkingDirectory = Path.GetDirectoryName(m_Module.FullyQualifiedName);
            ApplicationNameWithExt = m_Module.Name;

            // Only the text after the last dot is dropped, so a module named a.b.exe yields
            // ApplicationName a.b.
            int lastIndexOfDot = ApplicationNameWithExt.LastIndexOfAny(new char[] { '.' });
            ApplicationName = ApplicationNameWithExt.Substring(0, lastIndexOfDot);
       }

        //**************************************************
        public static UtilAPIs Instance
        {
            get
            {
                // Created on first access; later reads return the same instance with the values
                // Init computed once.
                if (_instance == null)
                    { _instance = new UtilAPIs(); }
                return _instance;
            }
        }
        //**************************************************
           
        /// <summary>  Function to decrypt a given encrypted text </summary>
        public static Boolean Decrypt(string encryptedText, out string clearText)
        {                                      
            // Assigned before the call so the out parameter holds an empty string on every failure
            // path.
            clearText = "";

            try
            {
                int status = new CVPasswordCppSharp().decrypt(encryptedText,ref clearText);
                // The native call signals success with status zero; any other value is logged
                // along with the input and reported as false.
                if (status != 0)
                {
                    Logger.error("Failed to Decrypt [{0}] with error code {1}", encryptedText, status);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.error("Failed to Decrypt [{0}] with error {1}", encryptedText, ex.Message);
                return false;
            }           

            return true;
        }

        public static Boolean ExecuteProcess(String exePath, String args, Boolean wait = true, Int32 successExitCode = 0, Int32 warningExitCode = 0, IDictionary<String, String> environment = null)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;

                process.StartInfo.FileName = exePath;
                process.StartInfo.Arguments = args;
                // The child runs with the registry's base home as its current directory.
                process.StartInfo.WorkingDirectory = CVRegistry.Instance.BaseHome;
                if (environment != null)
                {
                    // Entries are written by key, so each one adds a variable or replaces the
                    // inherited value of the same name.
                    foreach (KeyValuePair<String, String> variable in environment)
                        process.StartInfo.Environment[variable.Key] = variable.Value;
                }
                
                Logger.debug("Executing process: [{0}]", process.StartInfo.FileName);

                if (!process.Start())
                {
                    Logger.error("Failed to launch process: [{0}]", process.StartInfo.FileName);
                    return false;
                }
                // Drains the redirected output, so that a child writing more than the pipe holds does not block
                process.BeginOutputReadLine();

                // Without waiting, the exit code is never examined, and a successful launch alone
                // returns true.
                if (wait == false)
                {
                    Logger.debug("Successfully launched process [{0}]", process.StartInfo.FileName);
                    return true;
                }

                process.WaitForExit();
                // Both expected codes default to zero, so by default only exit 0 succeeds; with
                // successExitCode 0 and warningExitCode 1, exit 1 returns true with a warning log
                // and exit 2 returns false.
                if (process.ExitCode == successExitCode)
                {
                    Logger.debug("Execution of process [{0}] completed successfully. Exit code [{1}]", process.StartInfo.FileName, process.ExitCode);
                }
                else if (process.ExitCode == warningExitCode)
                {
                    Logger.debug("Execution of process [{0}] completed with warnings. Exit code [{1}]", process.StartInfo.FileName, process.ExitCode);
                }
                else
                {
                    Logger.error("Execution of process [{0}] exited with code [{1}]", process.StartInfo.FileName, process.ExitCode);
                    return false;
                }               

                return true;
            }
            catch (Exception e)
            {
                // Exceptions from setup, launch or waiting all end here, so callers get false
                // rather than an exception.
                Logger.error("Failed to execute [{0}] with exception [{1}]", exePath, e.Message);               
                return false;
            }
        }     
    }     
}
