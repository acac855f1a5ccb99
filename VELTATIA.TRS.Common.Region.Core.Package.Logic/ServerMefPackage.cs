using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using Unity;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.Common.Package.Logic;
using log4net;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

namespace VELTATIA.TRS.Common.Region.Core.Package.Logic
{
    //Generic Server MEFPackage 
    public class ServerMefPackage : VELTATIA.TRS.Common.Package.Logic.ServerMefPackage, IServerMefPackage
    {
        public virtual string SpecialHRefToSubmissionPatternFillter { get; set; } = string.Empty;

        IServerRegionDtd _EctdRegionDtd;
        public IServerRegionDtd EctdRegionDtd
        {
            get
            {
                return _EctdRegionDtd;
            }
            set
            {
                _EctdRegionDtd = value;
            }
        }
      
       
        public IXmlServices XmlServices { get; set; }

        public ISchemaService SchemaServices { get; set; }

        public Func<IXmlSubmission, IImportApplication> CreateImportApplication { get; set; }

        public VELTATIA.TRS.Common.Core.Interface.ILeafObject LeafObject { get; set; }
        public IEctdTemplate EctdTemplate { get; set; }

        public Func<ISubmissionBase, VELTATIA.TRS.Common.Core.Interface.ILeafObject, ILeaf> CreateCompileLeaf { get; set; }
        
        public virtual IEnumerable<ISpecialFolderDefinition> SpecialFolderDefinitions { get; set; } = new List<ISpecialFolderDefinition>();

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

        public VELTATIA.TRS.Pub.Region.Core.Base.Interface.IServerRegionDtd PubRegionDtd { get; set; }

        public virtual IProfile Profile { get; set; }

        /// <summary>
        /// Nothing is registered by default; the regional server packages add their own.
        /// </summary>
        public override void FluentUnityRegistration(IUnityContainer container)
        {
        }
      
    }
}
