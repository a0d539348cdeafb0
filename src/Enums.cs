/*
 * Declares the state and mode enumerations the assistant uses to track its operations. Most state
 * enums share NotStarted, Running, Stopped and Failed, and the sync configuration state adds
 * StoppedWithWarning. The file also holds the operation type, the staging license option and the
 * conversion mode.
 */
namespace CSRecoveryAssistant
{
    public enum EnumOperationsState { NotStarted, Running, Stopped, Failed };
    public enum EnumPostOperationsState { NotStarted, Running, Stopped, Failed };
    public enum EnumOperationType { None, Staging, Recovery, Maintenance, StandbyOff, ReadOnlyProduction };
    public enum EnumStagingLicenseOption { IPChange, LicenseFile};
    public enum EnumSyncConfigurationState { NotStarted, Running, Stopped, Failed, StoppedWithWarning };
    public enum EnumNameAndLicenseState { NotStarted, Running, Stopped, Failed };
    public enum EnumServiceState { NotStarted, Running, Stopped, Failed };
    public enum EnumClusterConversionProgressState { NotStarted, Running, Stopped, Failed };
    public enum EnumDatabaseUpgradeState { NotStarted, Running, Stopped, Failed };
    public enum EnumDatabaseRestoreState { NotStarted, Running, Stopped, Failed };
    /// <summary>
    /// Each member is a distinct power of two, so modes can be combined with bitwise OR;
    /// NotRequired is zero, the empty combination.
    /// </summary>
    [System.Flags]
    public enum EnumClusterNonClusterConversionMode
    {
        NotRequired = 0,
        ClusterToNonCluster = 1,
        NonClusterToCluster = 2,
        ClusterToCluster = 4
    };
}
