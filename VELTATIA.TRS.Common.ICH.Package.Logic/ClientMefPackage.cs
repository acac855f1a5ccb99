/*
 * Extends the shared client MEF package base with two lookups tied to the concrete package type,
 * plus a set of settable dependencies. Configuration is read from the config file that
 * TypeToAppConfigFile maps from the runtime type, and DirectoryPath is the folder of the assembly
 * that defines that type. RegisterAllIchDTD calls FluentUnityRegistration on a per-package child
 * container, registers the package, then builds it up. It then requires EctdIchDtd to be set and
 * reads the "OutdatedDTD" app setting from Configuration.
 */
using System;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface.Services;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Logic;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using VELTATIA.TRS.eCTD.Placeholder.Logic;
using VELTATIA.TRS.Pub.ICH.Base.Interface;
using Unity;

namespace VELTATIA.TRS.Common.ICH.Package.Logic
{
    /// <summary>
    /// Client MEF package base for ich DTD packages.
    /// </summary>
    public class ClientMefPackage : global::VELTATIA.TRS.Common.Package.Logic.ClientMefPackage, IClientMefPackage
    {
        /// <summary>
        /// Caches the loaded configuration; it stays null until a mapped config file is found.
        /// </summary>
        private System.Configuration.Configuration configuration = null;
        public override System.Configuration.Configuration Configuration
        {
            get
            {
                // A missing file leaves the field null, so each get checks the disk again and
                // returns null until the file exists.
                if (configuration == null)
                {
                    // GetType() gives the derived package's type, so each plugin gets its own
                    // config file rather than one shared by this base class.
                    string filePath = TypeToAppConfigFile(this.GetType());
                    if (System.IO.File.Exists(filePath))
                    {
                        ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap();
                        configFileMap.ExeConfigFilename = filePath;
                        configuration = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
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
                    // Taken from the derived type's assembly, so it is the plugin DLL's folder
                    // rather than this library's folder.
                    directoryPath = Path.GetDirectoryName(this.GetType().Assembly.Location);
                }
                return directoryPath;
            }
        }

        /// <summary>
        /// ICH metadata interface method.
        /// </summary>
        public Func<IMetaDataService> MetaDataService { get; set; }

        /// <summary>
        /// RegisterAllIchDTD throws NotImplementedException if this is still null after build-up,
        /// and reads IchDtdVersion from it.
        /// </summary>
        public eCTD.ICH.Base.Interface.IClientIchDtd EctdIchDtd { get; set; }

        public ISummaryView SummaryViewLogic { get; set; }

        public VELTATIA.TRS.eCTD.Placeholder.Logic.Common PlaceHolderCommon { get; set; }

        public eCTD.Core.Interface.IAddNodeExtensionCommandLogic AddNodeExtensionCommandLogic { get; set; }

        public eCTD.Core.Interface.IEditNodeExtensionCommandLogic EditNodeExtensionCommandLogic { get; set; }

        public Common.Core.Interface.ILeafObject LeafObject { get; set; }

        public Common.Core.Interface.IEctdTemplate EctdTemplate { get; set; }

        public ISM.ICH.Base.Interface.IListViewItemComparerLogic IsmListViewItemComparerLogic { get; set; }

        public IIchImportEctdLogic PubIchImportEctdLogic { get; set; }

        public Core.Interface.IPubFromEctdWorker PubFromEctdWorkerLogic { get; set; }

        public Core.Interface.IPubAppSummary PubAppSummaryLogic { get; set; }

        public Func<IClientIchMetadata> PubIchMetadata { get; set; }

        /// <summary>
        /// Registers nothing here; an override can add registrations to the child container before
        /// the package is registered and built up.
        /// </summary>
        public override void FluentUnityRegistration(IUnityContainer container)
        {
            return;
        }
    }
}
