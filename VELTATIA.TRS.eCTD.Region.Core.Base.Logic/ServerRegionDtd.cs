/*
 * Adds DTD-based schema details to the server region. The DTD version is exposed through
 * RegionDTDVersion, which each subclass must supply. Schemas are read from the inherited
 * SchemaConfigurationPath. Injected factories convert configuration schemas and templates into
 * eCTD schemas.
 */
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Configuration.Interface;
using IEctdSchema = VELTATIA.TRS.eCTD.Core.Interface.ISchema;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using System;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public abstract class ServerRegionDtd : ServerRegion, Interface.IServerRegionDtd
    {
        #region Instance Properties

        /// <summary>
        /// Virtual default; a region overrides it to report its own value.
        /// </summary>
        public virtual int GuidanceNumber { get { return 100; } }

        /// <summary>
        /// Simply passes through RegionDTDVersion.
        /// </summary>
        public virtual string DTDSchemaVersion
        { get { return RegionDTDVersion; } }

        public abstract string RegionDTDVersion { get; }

        #endregion

        #region Instance Dependency Properties

        [Dependency]
        public Func<IAgentsMatchScore> AgentsMatchScore { get; set; }

        [Dependency]
        public Func<ISchema, IEctdSchema> CreateConfigurationSchema
        { get; set; }

        [Dependency]
        public Func<Common.Core.Interface.ITemplate, IEctdSchema> CreateTemplateSchema
        { get; set; }

        #endregion

        #region Instance Methods

        public virtual ISchema[] ReadXmlSchema()
        {
            Configuration cfg = new Configuration();
            // The "as" cast yields null if the reader returns something other than an ISchema
            // array.
            return cfg.ReadXmlSchema(SchemaConfigurationPath) as ISchema[];
        }

        #endregion

        #region Constructors

        protected ServerRegionDtd() { }

        #endregion
    }
}
