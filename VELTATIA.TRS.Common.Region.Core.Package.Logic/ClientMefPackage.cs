using System;
using System.Configuration;
using System.IO;
using File = System.IO.File;
using System.Reflection;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Placeholder.Logic;
using Unity;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using log4net;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.ISM.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Package.Logic;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;

namespace VELTATIA.TRS.Common.Region.Core.Package.Logic
{
    public class ClientMefPackage : VELTATIA.TRS.Common.Package.Logic.ClientMefPackage, IClientMefPackage
    {
        public virtual IRemoveApplicationDlgLogic RemoveApplication { get; set; }

        public virtual IPrimarySubmissionLogic EctdPrimarySubmissionLogic { get; set; }

        public virtual VELTATIA.TRS.eCTD.Region.Core.Base.Interface.IClientRegionDtd EctdRegionDtd { get; set; }

        public virtual ICreateSpecialSubFoldersCommandLogic EctdCreateSpecialSubFoldersCommandLogic { get; set; }

        public virtual ILifeCycleCommandLogic EctdLifeCycleCommandLogic { get; set; }
        public virtual ICopyElementNameCommandLogic CopyElementNameCommandLogic { get; set; }
        public virtual IReactivateCommandLogic EctdReactivateCommandLogic { get; set; }

        public virtual ISummaryView SummaryViewLogic { get; set; }

        public virtual IRegionVersion EctdRegionVersion { get; set; }

        public virtual IImportPlaceholderTemplateLogic EctdImportPlaceholderTemplate { get; set; }

        public virtual ILeafObject LeafObject { get; set; }

        public virtual IFolderObject FolderObject { get; set; }

        public virtual IEctdTemplate EctdTemplate { get; set; }

        public virtual ICloneSettingLogic  CloneSettingLogic { get; set; }
        private System.Configuration.Configuration configuration = null;
        public override System.Configuration.Configuration Configuration
        {
            get
            {
                if (configuration == null)
                {
                    var appConfigFile = TypeToAppConfigFile(this.GetType());
                    if (File.Exists(appConfigFile))
                    {
                        var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = appConfigFile };
                        configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                    }
                }
                return configuration;
            }
        }
       
        public IAddNodeExtensionCommandLogic AddNodeExtensionCommandLogic { get; set; }
        public IEditNodeExtensionCommandLogic EditNodeExtensionCommandLogic { get; set; }
       
        public IDocViewDocument DocViewDocument { get; set; }
        public VELTATIA.TRS.eCTD.Placeholder.Logic.Common PlaceHolderCommon { get; set; }
        public FrameworkCommon FrameworkCommonLogic { get; set; }
        public Func<VELTATIA.TRS.eCTD.Region.Core.Base.Interface.IClientRegionalMetadata> RegionalMetadata { get; set; }
        public Func<IXMLNode> XMLNode { get; set; }

        public virtual VELTATIA.TRS.Pub.Region.Core.Base.Interface.IClientRegionDtd PubRegionDtd { get; set; }

        public virtual IImportEctdLogic PubImportEctdLogic { get; set; }


        public virtual IPubFromEctdWorker PubFromEctdWorkerLogic { get; set; }

        public Func<VELTATIA.TRS.Pub.Region.Core.Base.Interface.IClientRegionalMetadata> PubRegionalMetadata { get; set; }
        public virtual IIsmAttributeControlLogic IsmAttributeControlLogic { get; set; }
        public virtual IIsmAttributeControl IsmAttributeControl { get; set; }
        public virtual IListViewItemComparerLogic  IsmListViewItemComparerLogic { get; set; }
        public virtual IIsmHierarchy IsmHierarchy { get; set; }

        public virtual ISequenceTrackingReport SequenceTrackingReport { get; set; }

        public virtual ISyncTablesWorkerLogic IsmSyncTableWorker { get; set; }

        public virtual IProfile Profile { get; set; }

        private string directoryPath = null;
        public override string DirectoryPath
        {
            get
            {
                if (directoryPath == null)
                {
                    directoryPath = Path.GetDirectoryName(this.GetType().Assembly.Location);
                }
                return directoryPath;
            }
        }

        public override void FluentUnityRegistration(IUnityContainer container)
        {
        }
    }
}
