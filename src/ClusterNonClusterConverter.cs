/*
 * Works out whether the CommServe has to be switched between clustered and non-clustered
 * operation, and carries that switch out. CheckClusterNonClusterConversionRequired turns the two
 * request flags and SQLWrapper's answer on whether the CommServe is clustered now into a
 * ConversionMode. DoWork acts on the mode that the check left and hands the conversion to
 * DLLImports, writing progress to the console. While a conversion runs, ConversionState goes to
 * Running and then to Stopped on success or Failed on failure. Both properties raise change
 * notifications through OnPropertyChanged.
 */
using System.Collections.Generic;
using System.Linq;

namespace CSRecoveryAssistant
{
    public class ClusterNonClusterConverter : ViewModelBase
    {
        EnumClusterConversionProgressState m_ConversionState;
        public EnumClusterConversionProgressState ConversionState
        {
            get
            {
                return m_ConversionState;
            }
            set
            {
                m_ConversionState = value;
                OnPropertyChanged("ConversionState");
            }
        }
        EnumClusterNonClusterConversionMode m_ConversionMode;
        public EnumClusterNonClusterConversionMode ConversionMode
        {
            get
            {
                return m_ConversionMode;
            }
            set
            {
                m_ConversionMode = value;
                OnPropertyChanged("ConversionMode");
            }
        }
        public bool ConvertToCluster { get; set; }
        public bool ConvertToNonCluster { get; set; }
        public string PhysicalNode1 { get; set; }
        public string PhysicalNode2 { get; set; }
        public string PhysicalNode3 { get; set; }
        public string PhysicalNode4 { get; set; }

        public bool CheckClusterNonClusterConversionRequired()
        {
            // The mode is reset first. A failed cluster query, or a request that fits no case
            // below, then leaves NotRequired, and DoWork skips the conversion.
            ConversionMode = EnumClusterNonClusterConversionMode.NotRequired;
            // True here means there is nothing to do, not a failure; false comes only from the
            // failed cluster query below.
            if (!ConvertToCluster && !ConvertToNonCluster)
                return true;

            bool csClustered = false;
            if (!SQLWrapper.Instance.CheckCommServeClustered(ref csClustered))
            {
                Logger.error("Failed to check whether the CommServe is clustered");
                return false;
            }
            // When both flags are set on a clustered CommServe, the conversion to non-cluster
            // wins. When both are set on a non-clustered one, the mode falls through to
            // NonClusterToCluster. ConvertToNonCluster alone on a non-clustered CommServe stays
            // NotRequired.
            if (ConvertToNonCluster && csClustered)
                ConversionMode = EnumClusterNonClusterConversionMode.ClusterToNonCluster;
            else if (ConvertToCluster)
                ConversionMode = csClustered ? EnumClusterNonClusterConversionMode.ClusterToCluster : EnumClusterNonClusterConversionMode.NonClusterToCluster;
            Logger.debug("CommServe clustered [{0}]. Conversion mode [{1}]", csClustered, ConversionMode);
            return true;
        }

        public bool DoWork()
        {
            if (ConversionMode == EnumClusterNonClusterConversionMode.NotRequired)
            {
                Logger.debug("Cluster conversion not required. Skipping");
                return true;
            }
            ConversionState = EnumClusterConversionProgressState.Running;
            bool bResult;
            if (ConversionMode == EnumClusterNonClusterConversionMode.ClusterToNonCluster)
            {
                DLLImports.WriteToConsole("Converting cluster to non-cluster ...");
                bResult = DLLImports.ConvertToNonCluster();
            }
            else
            {
                DLLImports.WriteToConsole("Converting to cluster ...");
                // Blank or null node names are dropped and the order is kept. For example, "a",
                // "", null, "b" pass the list ["a", "b"].
                List<string> nodes = new[] { PhysicalNode1, PhysicalNode2, PhysicalNode3, PhysicalNode4 }.Where(node => !string.IsNullOrWhiteSpace(node)).ToList();
                // The flag tells the conversion whether the CommServe is already clustered.
                bResult = DLLImports.ConvertToCluster(nodes, ConversionMode == EnumClusterNonClusterConversionMode.ClusterToCluster);
            }
            if (!bResult)
            {
                DLLImports.WriteToConsoleLine("Failed.");
                ConversionState = EnumClusterConversionProgressState.Failed;
                return false;
            }
            DLLImports.WriteToConsoleLine("Done.");
            ConversionState = EnumClusterConversionProgressState.Stopped;
            return true;
        }
    }
}
