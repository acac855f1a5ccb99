/*
 * Base MEF package for validation regions. It adds lazily loaded configuration and a cached
 * directory lookup to ClientMefPackage, plus settable slots for the region DTD and the validation
 * profile.
 */
using System.Configuration;
using System.IO;
using VELTATIA.TRS.Validation.Region.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Package.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using log4net;

namespace VELTATIA.TRS.Validation.Region.Core.Base
{
    public abstract class ValidationMefPackage : ClientMefPackage, IValClientMefPackage
    {
        #region "Virtual Member"
        private Configuration configuration = null;
        public override Configuration Configuration
        {
            get
            {
                // The config file path comes from TypeToAppConfigFile. When the file is absent,
                // the property returns null and checks again on the next access, so a file added
                // later is picked up.
                if (configuration == null)
                {
                    string file = TypeToAppConfigFile(GetType());
                    if (File.Exists(file))
                    {
                        ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
                        configMap.ExeConfigFilename = file;
                        configuration = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
                    }
                }
                return configuration;
            }
        }

        private string directoryPath = null;
        public override string DirectoryPath
        {
            get
            {
                if (directoryPath == null)
                {
                    // Cached after the first read: the folder holding the assembly that defines
                    // the concrete package type.
                    directoryPath = Path.GetDirectoryName(GetType().Assembly.Location);
                }
                return directoryPath;
            }
        }
        public virtual IValClientRegionDtd EctdRegionDtd { get; set; }
        #endregion
        public virtual IProfile Profile { get; set; }
    }
}
