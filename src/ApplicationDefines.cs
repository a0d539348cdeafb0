namespace CSRecoveryAssistant
{
    public static class ApplicationDefines
    {
        // Lower-case names of the databases that are restored and upgraded, CommServ first
        public static readonly string[] SupportedDatabases = { "commserv" };
    }
}
