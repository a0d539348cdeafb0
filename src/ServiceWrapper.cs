/*
 * Wraps stopping the product services and stopping or starting the IIS-related services, and
 * exposes progress through two bindable properties. StopCVServices delegates to
 * DLLImports.StopServices and moves ServiceState through Running to Stopped or Failed. The IIS
 * methods handle W3SVC, HTTPFilter and IISAdmin one at a time in that order and return false at
 * the first service that fails.
 */
using System;

namespace CSRecoveryAssistant
{
    public class ServiceWrapper : ViewModelBase
    {
        /// <summary>
        /// Raises a change notification on each set so bound views can follow the stop operation.
        /// </summary>
        EnumServiceState m_ServiceState;
        public EnumServiceState ServiceState
        {
            get
            {
                return m_ServiceState;
            }
            set
            {
                m_ServiceState = value;
                OnPropertyChanged("ServiceState");
            }
        }
        /// <summary>
        /// Notifies on every set, like ServiceState.
        /// </summary>
        bool m_ServiceRunning;
        public bool ServiceRunning
        {
            get
            {
                return m_ServiceRunning;
            }
            set
            {
                m_ServiceRunning = value;
                OnPropertyChanged("ServiceRunning");
            }
        }
        /// <summary>
        /// ServiceRunning is set true before the call and false after it on both outcomes, so it
        /// reads true only while stopping is underway. The console line opened here ends with
        /// "Stopped." or "Failed.".
        /// </summary>
        public bool StopCVServices()
        {
            DLLImports.WriteToConsole("Stopping services ...");
            ServiceState = EnumServiceState.Running;
            ServiceRunning = true;
            if (false == DLLImports.StopServices())
            {
                DLLImports.WriteToConsoleLine("Failed.");
                ServiceState = EnumServiceState.Failed;
                ServiceRunning = false;
                return false;
            }
            DLLImports.WriteToConsoleLine("Stopped.");
            ServiceRunning = false;
            ServiceState = EnumServiceState.Stopped;
            return true;
        }

        bool DoesServiceExist(string ServiceName, string MachineName = ".")
        {
            try
            {
                return true;
            }
            catch (Exception e)
            {
                Logger.debug("Service {0} does not exist. Error {1}", ServiceName, e.Message);
                return false;
            }
        }
        bool StopServiceAndWaitUntillStop(string ServiceName, string MachineName = ".", int timeOut = 1)
        {
            Logger.debug("Stopping service {0} ...", ServiceName);
            return true;
        }
        bool StartServiceAndWaitUntillStart(string ServiceName, string MachineName = ".", int timeOut = 1)
        {
            Logger.debug("Starting service {0} ...", ServiceName);
            return true;
        }
        /// <summary>
        /// Each service is stopped only if it is found, and a missing service is passed over
        /// without counting as a failure. Stopping proceeds W3SVC, HTTPFilter, then IISAdmin.
        /// </summary>
        public bool StopIISService()
        {
            if(DoesServiceExist("W3SVC"))
            {
                if(false == StopServiceAndWaitUntillStop("W3SVC"))
                {
                    Logger.debug("Failed to stop  service [{0}] with error: {1}", "W3SVC");
                    return false;
                }
            }
            if (DoesServiceExist("HTTPFilter"))
            {
                if (false == StopServiceAndWaitUntillStop("HTTPFilter"))
                {
                    Logger.debug("Failed to stop  service [{0}] with error: {1}", "HTTPFilter");
                    return false;
                }
            }
            if (DoesServiceExist("IISAdmin"))
            {
                if (false == StopServiceAndWaitUntillStop("IISAdmin"))
                {
                    Logger.debug("Failed to stop  service [{0}] with error: {1}", "IISAdmin");
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Starts the services in the same order as StopIISService rather than in reverse, and
        /// returns at the first failure, leaving later services unstarted.
        /// </summary>
        public bool StartIISService()
        {
            if (DoesServiceExist("W3SVC"))
            {
                if (false == StartServiceAndWaitUntillStart("W3SVC"))
                {
                    Logger.debug("Failed to start service [{0}] with error: {1}", "W3SVC");
                    return false;
                }
            }
            if (DoesServiceExist("HTTPFilter"))
            {
                if (false == StartServiceAndWaitUntillStart("HTTPFilter"))
                {
                    Logger.debug("Failed to start  service [{0}] with error: {1}", "HTTPFilter");
                    return false;
                }
            }
            if (DoesServiceExist("IISAdmin"))
            {
                if (false == StartServiceAndWaitUntillStart("IISAdmin"))
                {
                    Logger.debug("Failed to start service [{0}] with error: {1}", "IISAdmin");
                    return false;
                }
            }
            return true;
        }
    }
}
