/*
 * Extends the shared server MEF package base with a Configuration loaded from the file that
 * TypeToAppConfigFile maps from the concrete runtime type. It also exposes settable service and
 * template properties for whoever builds the package. EctdIchDtd and Indication are virtual so
 * derived packages can replace them. FluentUnityRegistration registers nothing at this level.
 */
using System;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Logic;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using Unity;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

namespace VELTATIA.TRS.Common.ICH.Package.Logic
{
    public class ServerMefPackage : global::VELTATIA.TRS.Common.Package.Logic.ServerMefPackage, IServerMefPackage
    {
        public IXmlServices XmlServices { get; set; }

        private System.Configuration.Configuration configuration = null;
        public override System.Configuration.Configuration Configuration
        {
            get
            {
                // If no mapped file exists, null is returned and not cached, so each later get
                // checks the disk again.
                if (configuration == null)
                {
                    // Uses the derived type, giving each server package its own config file.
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

        public ISchemaService SchemaServies { get; set; }

        public virtual VELTATIA.TRS.eCTD.ICH.Base.Interface.IServerIchDtd EctdIchDtd { get; set; }

        public virtual IIndication Indication { get; set; }

        public IEctdTemplate EctdTemplate { get; set; }

        public ILeafObject LeafObject { get; set; }

        /// <summary>
        /// A factory that takes a submission and a leaf object and returns a compile leaf; it stays
        /// null unless assigned.
        /// </summary>
        public Func<ISubmissionBase, ILeafObject, ILeaf> CreateCompileLeaf { get; set; }

        /// <summary>
        /// Left empty so derived packages can add their own container registrations by overriding.
        /// </summary>
        public override void FluentUnityRegistration(IUnityContainer container)
        {
            return;
        }
    }
}
