/*
 * Abstract ICH DTD server that adds schema reading, a DTD version each subclass must supply, and
 * injected factories for match scoring and for wrapping configuration or template schemas as core
 * schemas.
 */
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using Unity;
using System;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// abstract class for server ich dtd.
    /// </summary>
    public abstract class ServerIchDtd : ServerIch, IServerIchDtd
    {
        [Dependency]
        public Func<IAgentsMatchScore> AgentsMatchScore { get; set; }

        /// <summary>
        /// Each concrete server supplies its own DTD version string.
        /// </summary>
        public abstract string IchDtdVersion { get; }

        /// <summary>
        /// Reads the XML schema.
        /// </summary>
        /// <returns>schemas</returns>
        public virtual ISchema[] ReadXmlSchema()
        {
            // A new Configuration reader is created on each call and reads from
            // SchemaConfigurationPath.
            Configuration config = new Configuration();
            return config.ReadXmlSchema(this.SchemaConfigurationPath);
        }

        [Dependency]
        public Func<ISchema, Core.Interface.ISchema> CreateConfigurationSchema { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Interface.ITemplate, Core.Interface.ISchema> CreateTemplateSchema { get; set; }
    }
}
