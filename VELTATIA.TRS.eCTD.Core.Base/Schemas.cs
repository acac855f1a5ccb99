/*
 * Holds the pair of schemas for one submission: the ICH index schema and a regional schema. The
 * pair is built either from two configuration entries or from two templates. Index and Regional
 * each create their schema on first read: they ask the agent application for the matching package
 * and call its schema factory with the configuration entry if there is one, else with the
 * template. GetSchemas and both Create methods look up configuration entries by name and version
 * and pass them to the injected CreateSchemas factory. UtilChecksums joins the checksums of both
 * schemas.
 */
using System;
using System.Linq;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    public class Schemas : Interface.ISchemas
    {
        /// <summary>
        /// Receives the index entry first and the regional entry second. GetSchemas may pass null
        /// for either one when no entry matches.
        /// </summary>
        [global::Unity.Dependency]
        public Func<Common.Configuration.Interface.ISchema, Common.Configuration.Interface.ISchema, Interface.ISchemas> CreateSchemas { get; set; }
        
        /// <summary>
        /// Called on the first read of Index and of Regional to locate the package that builds each
        /// schema.
        /// </summary>
        [global::Unity.Dependency]
        public Func<Agent.Interface.IAgentApplication> CreateAgentApplication { get; set; }

        private readonly Common.Configuration.Interface.ISchema _indexSchema = null;

        private readonly Common.Core.Interface.ITemplate _indexTemplate = null;

        private Interface.ISchema _index = null;

        private readonly Common.Configuration.Interface.ISchema _regionalSchema = null;

        private readonly Common.Core.Interface.ITemplate _regionalTemplate = null;

        private Interface.ISchema _regional = null;

        /// <summary>
        /// Constructor used by the container. It leaves both sources unset, so Index and Regional
        /// need one of the other constructors.
        /// </summary>
        [global::Unity.InjectionConstructor]
        public Schemas()
        {
        }

        /// <summary>
        /// Built from configuration entries. In that case the templates stay null, and Index and
        /// Regional look up the package from the configuration entries instead.
        /// </summary>
        public Schemas(Common.Configuration.Interface.ISchema index, Common.Configuration.Interface.ISchema regional)
        {
            if (index == null) throw new ArgumentNullException("index");
            if (regional == null) throw new ArgumentNullException("regional");

            this._indexSchema = index;
            this._regionalSchema = regional;
        }

        /// <summary>
        /// Built from templates. The configuration entries stay null, so Index and Regional build
        /// their schemas with CreateTemplateSchema.
        /// </summary>
        public Schemas(Common.Core.Interface.ITemplate index, Common.Core.Interface.ITemplate regional)
        {
            if (index == null) throw new ArgumentNullException("index");
            if (regional == null) throw new ArgumentNullException("regional");

            this._indexTemplate = index;
            this._regionalTemplate = regional;
        }

        /// <summary>
        /// Takes the index version and the regional name and version from the two documents'
        /// schemas.
        /// </summary>
        internal Interface.ISchemas Create(Interface.Xml.IXmlDocument index, Interface.Xml.IXmlDocument regional)
        {
            var indexVersion = index.Schema.Version;
            var regionalName = regional.Schema.Name;
            var regionalVersion = regional.Schema.Version;

            return GetSchemas(indexVersion, regionalName, regionalVersion);
        }

        /// <summary>
        /// Reads the configured schemas on every call and throws when there are none. The index
        /// entry must be named ICH with indexVersion, and the regional entry must match region and
        /// regionalVersion, all compared ignoring case. FirstOrDefault returns the first match or
        /// null, and either value goes to the factory as is.
        /// </summary>
        public virtual Interface.ISchemas GetSchemas(string indexVersion, string region, string regionalVersion)
        {
            var configurations = new Common.Configuration.Base.Configuration().Schemas;
            if (!configurations.Any())
                throw new Exception($"Schema did not found!");

            var indexSchema = configurations?.FirstOrDefault(s => s.Name.Equals("ICH", StringComparison.InvariantCultureIgnoreCase) && s.Version.Equals(indexVersion, StringComparison.InvariantCultureIgnoreCase));
            var regionSchema = configurations?.FirstOrDefault(s => s.Name.Equals(region, StringComparison.InvariantCultureIgnoreCase) && s.Version.Equals(regionalVersion, StringComparison.InvariantCultureIgnoreCase));

            return this.CreateSchemas(indexSchema, regionSchema);
        }

        /// <summary>
        /// Like the two-document Create, but the regional name and version come from the index
        /// document's Regional document.
        /// </summary>
        public Interface.ISchemas Create(Interface.Xml.IIndexXmlDocument index)
        {
            var indexVersion = index.Schema.Version;
            var regionalName = index.Regional.Schema.Name;
            var regionalVersion = index.Regional.Schema.Version;

            return GetSchemas(indexVersion, regionalName, regionalVersion);
        }

        public virtual Interface.ISchema Index
        {
            get
            {
                // Built once. The package is found by the template's version when a template was
                // given, otherwise by the configuration entry's version.
                if (_index == null)
                {
                    // The package is chosen by the template's version, or by the configuration
                    // entry's version when no template was given.
                    var controller = (this._indexTemplate != null
                        ? this.CreateAgentApplication().FindIchMefPackage(this._indexTemplate.Version)
                        : this.CreateAgentApplication().FindIchMefPackage(this._indexSchema.Version)) as Common.ICH.Package.Interface.IServerMefPackage;

                    // A configuration entry takes precedence: the template path is used only when
                    // no entry was supplied.
                    if (this._indexSchema == null)
                        _index = controller.EctdIchDtd.CreateTemplateSchema(this._indexTemplate);
                    else
                        _index = controller.EctdIchDtd.CreateConfigurationSchema(this._indexSchema);
                }

                return _index;
            }
        }

        public virtual Interface.ISchema Regional
        {
            get
            {
                // Built once. The region package is found by template Type and Version, or by
                // entry Name and Version when no template was given.
                if (_regional == null)
                {
                    var controller = (this._regionalTemplate != null
                        ? this.CreateAgentApplication().FindRegionMefPackage(this._regionalTemplate.Type, this._regionalTemplate.Version)
                        : this.CreateAgentApplication().FindRegionMefPackage(this._regionalSchema.Name, this._regionalSchema.Version)) as Common.Region.Core.Package.Interface.IServerMefPackage;

                    // As with Index, a configuration entry takes precedence over a template.
                    if (this._regionalSchema == null)
                        _regional = controller.EctdRegionDtd.CreateTemplateSchema(this._regionalTemplate);
                    else
                        _regional = controller.EctdRegionDtd.CreateConfigurationSchema(this._regionalSchema);
                }

                return _regional;
            }
        }

        public virtual Common.Configuration.Interface.IUtilChecksum[] UtilChecksums
        {
            get
            {
                // Index checksums come first, then regional ones; a null array from either side is
                // skipped.
                System.Collections.ArrayList result = new System.Collections.ArrayList();

                Common.Configuration.Interface.IUtilChecksum[] ichUtilChecksums = this.Index.UtilChecksums;
                if (ichUtilChecksums != null)
                    result.AddRange(ichUtilChecksums);

                var regUtilChecksums = this.Regional.UtilChecksums;
                if (regUtilChecksums != null)
                    result.AddRange(regUtilChecksums);

                // Converted to the concrete UtilChecksum array type, so every collected element
                // must be that type or ToArray throws InvalidCastException.
                var elements = (Common.Configuration.Base.eCTD.UtilChecksum[])result.ToArray(typeof(Common.Configuration.Base.eCTD.UtilChecksum));

                return elements;
            }
        }
    }
}
