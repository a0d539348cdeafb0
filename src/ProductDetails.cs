/*
 * Holds one lazily created ProductDetails whose InstanceName is read once, on first access, from a
 * galaxy_vm properties file located relative to the running assembly.
 */
using System;
using System.Reflection;
using System.IO;
using CvDotNetCoreStub;

namespace CSRecoveryAssistant
{
    class ProductDetails
    {
        #region Singleton implementation
        private static ProductDetails _instance;
        private ProductDetails()
        {
            InitInstanceName();
        }
        public static ProductDetails Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProductDetails();
                }
                return _instance;
            }
        }
        #endregion
        #region Initialization
        /// <summary>
        /// The path is the folder of the executing assembly's first module plus "/../../galaxy_vm",
        /// which is two levels up. The file is parsed as key=value pairs, and GALAXY_VM supplies
        /// the name.
        /// </summary>
        void InitInstanceName()
        {
            if (InstanceName == null)
            {
                String galaxy_vm = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "/../../galaxy_vm";
                CvProperties properties = new CvProperties(galaxy_vm, "=");
                InstanceName = properties.GetValue("GALAXY_VM");
            }
        }
        #endregion
        #region Properties
        string m_InstanceName;
        public String InstanceName
        {
            get
            {
                return m_InstanceName;
            }
            set
            {
                m_InstanceName = value;
            }
        }
        #endregion
    }
}
