/*
 * Extends the shared client package base with settable service properties for the ELNEREN DTD. It
 * overrides Configuration so that each concrete package type reads the application configuration
 * file that TypeToAppConfigFile derives from its runtime type. The opened file is kept in a field
 * after the first successful load. Unity registration does nothing here.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using Unity;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;
using System.Configuration;
using System.IO;

namespace VELTATIA.TRS.Common.ELNEREN.Package.Logic
{
    public class ClientMefPackage : Common.Package.Logic.ClientMefPackage, IClientMefPackage
    {
        public IElnerenFuncDtd CommonElnerenFuncDtd { get; set; }

        public ILeafObject LeafObject { get; set; }

        public IFolderObject FolderObject { get; set; }

        public IDocViewDocument DocViewDocument { get; set; }

        /// <summary>
        /// Virtual so a derived package can supply its own DTD object; RegisterAllElnerenDTD stops
        /// with an exception if this is still null after BuildUp.
        /// </summary>
        public virtual VELTATIA.TRS.eCTD.ELNEREN.Base.Interface.IClientElnerenDtd EctdElnerenDtd { get; set; }

        public IEctdTemplate EctdTemplate { get; set; }


        private System.Configuration.Configuration configuration = null;
        public override System.Configuration.Configuration Configuration
        {
            get
            {
                // If the file is missing, the field stays null, so every read checks the disk
                // again and returns null until the file appears.
                if (configuration == null)
                {
                    string configFile = TypeToAppConfigFile(GetType());

                    if (File.Exists(configFile))
                    {
                        ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                        map.ExeConfigFilename = configFile;
                        configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);                        
                    }
                }

                return configuration;
            }
        }


        public override void FluentUnityRegistration(IUnityContainer container)
        {
           
        }
    }
}
