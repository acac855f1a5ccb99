/*
 * A server-side package base that loads a per-type application configuration file on demand and
 * holds the services a server package uses. LeafObject, EctdElnerenDtd and SchemaServices carry
 * [Dependency], so Unity fills them when the package is built up. The other properties are not
 * injected by attribute. SchemaPath is read through the DTD object only when that object
 * implements IServerElneren.
 */
using Unity;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;
using System.Configuration;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using System.IO;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using Unity;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Package.Logic
{
    public class ServerMefPackage : Common.Package.Logic.ServerMefPackage, IServerMefPackage
    {
        private System.Configuration.Configuration configuration = null;
        public override System.Configuration.Configuration Configuration
        {
            get
            {
                // Only a successful load is cached. A missing file leaves the field null, so the
                // next read checks the disk again.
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

        public IXmlServices XmlServices { get; set; }


        [Dependency]
        public ILeafObject LeafObject { get; set; }

        public IEctdTemplate EctdTemplate { get; set; }

        [Dependency]
        public IServerElnerenDtd EctdElnerenDtd { get; set; }

        public IElnerenFuncDtd CommonElnerenFuncDtd { get; set; }

        [Dependency]
        public ISchemaService SchemaServices { get; set; }

        /// <summary>
        /// The schema configuration file of the package's ELNEREN DTD; null when the DTD does not
        /// read one.
        /// </summary>
        public string SchemaPath => (EctdElnerenDtd as VELTATIA.TRS.eCTD.ELNEREN.Base.Interface.IServerElneren)?.SchemaConfigurationPath;

        /// <summary>
        /// This class adds no registrations of its own; a derived package overrides this method to
        /// put its services into the container it is given.
        /// </summary>
        public override void FluentUnityRegistration(IUnityContainer container)
        {
        }
    }
}
