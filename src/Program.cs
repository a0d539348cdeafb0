/*
 * Entry point. It starts logging for the application and instance, reads the command line and
 * executes it only when the read succeeds, then exits with 0 on success and 1 on any failure.
 */
namespace CSRecoveryAssistant
{
    class Program
    {
        static int Main(string[] args)
        {
            Logger.Initialize(UtilAPIs.Instance.ApplicationName, ProductDetails.Instance.InstanceName, 0);
            Logger.startApplication("Starting {0}", UtilAPIs.Instance.ApplicationName);

            CommandLineHandler commandLineHandler = new CommandLineHandler(args);
            bool bSuccess = commandLineHandler.Read() && commandLineHandler.Execute();

            Logger.exitApplication("Exiting {0} with {1}", UtilAPIs.Instance.ApplicationName, bSuccess ? "success" : "failure");
            return bSuccess ? 0 : 1;
        }
    }
}
