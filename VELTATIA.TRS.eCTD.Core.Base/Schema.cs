/*
 * Abstract base for an eCTD schema that serves its settings from a configuration schema entry
 * resolved on demand. Configuration asks the lazily created schema service for the entry matching
 * the template's Type and Version, and caches it; nearly every property then reads that entry, and
 * file-path properties are turned into absolute paths by the same service. Template is looked up
 * through the current context's template manager by Name and Version. The Open overloads search a
 * fresh Configuration and wrap the match with CreateConfigurationSchema, while Create wraps a
 * template with CreateTemplate. Dispose clears the factories and every cached value that Dispose
 * lists.
 */
using System;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    public abstract class Schema : Interface.ISchema, IDisposable
    {
        /// <summary>
        /// Cache for StyleSheet; filled with the default relative path on the first read.
        /// </summary>
        private string _styleSheet = null;
        /// <summary>
        /// When null, DocumentTypeName is built from Prefix and RootNodeName on every read.
        /// </summary>
        private string _documentTypeName = null;
        /// <summary>
        /// Built on the first read of LogLevels from the configuration entry's log levels, then
        /// reused until Dispose clears it.
        /// </summary>
        private Interface.ILogLevelCollection _logLevels = null;
        /// <summary>
        /// Built on the first read of ValidFileSizes from the configuration entry, then reused
        /// until Dispose clears it.
        /// </summary>
        private Interface.IValidFileSizeCollection _validFileSizes = null;

        /// <summary>
        /// Injected factory that Create uses to turn a template into a schema object.
        /// </summary>
        [global::Unity.Dependency]
        public Func<Common.Core.Interface.ITemplate, Interface.ISchema> CreateTemplate { get; set; }

        /// <summary>
        /// Injected factory that both Open overloads use to wrap the matched configuration entry.
        /// </summary>
        [global::Unity.Dependency]
        public Func<Common.Configuration.Interface.ISchema, Interface.ISchema> CreateConfigurationSchema { get; set; }

        /// <summary>
        /// Injected factory; GetSchemaService calls it only while no service is cached.
        /// </summary>
        [global::Unity.Dependency]
        public Func<Interface.ISchemaService> CreateSchemaService { get; set; }

        [global::Unity.Dependency]
        public Lazy<Common.Logging.Interface.ILogMessages> CreateLogMessage { get; set; }
        
        /// <summary>
        /// If set before the first property read, Configuration returns it directly and the schema
        /// service is not asked.
        /// </summary>
        public Common.Configuration.Interface.ISchema _schema;

        /// <summary>
        /// Configuration reads Type and Version from this to find its entry, so this or _schema
        /// must be set before the first property read; Template fills it on demand.
        /// </summary>
        public  Common.Core.Interface.ITemplate _template;

        private Interface.ISchemaService _schemaService;

        /// <summary>
        /// Creates the service once and caches it. While the factory is null it returns null and
        /// tries again on the next read.
        /// </summary>
        protected Interface.ISchemaService GetSchemaService
        {
            get
            {
                if (this._schemaService == null
                    && this.CreateSchemaService != null)
                {
                    this._schemaService = this.CreateSchemaService();
                }

                return this._schemaService;
            }
        }

        /// <summary>
        /// Resolved on the first read and cached. Almost every property here goes through it, so a
        /// SchemaNotFoundException here surfaces from whichever property was read first.
        /// </summary>
        protected Common.Configuration.Interface.ISchema Configuration
        {
            get
            {
                if (this._schema == null)
                {
                    this._schema = this.GetSchemaService.GetXmlSchema(this._template.Type, this._template.Version);

                    if (this._schema == null)
                    {
                        // The lookup returned nothing for this template's Type and Version, so no
                        // property can be served.
                        throw new Exceptions.SchemaNotFoundException(this._template.Type, this._template.Version);
                    }
                }

                return this._schema;
            }
        }

        /// <summary>
        /// Cached after the first lookup. The lookup key uses Name and Version, which read
        /// Configuration, so it relies on _schema or _template already being available.
        /// </summary>
        public virtual Common.Core.Interface.ITemplate Template
        {
            get
            {
                if (this._template == null)
                {
                    var schemaInfo = new Common.Region.Core.Base.Logic.SchemaInfo(this.Name, this.Version);
                    this._template = Context.CurrentContext.TemplateManager.GetRootTemplate(schemaInfo);
                }

                return this._template;
            }
        }

        #region ISchema Members

        public virtual string Name
        {
            get { return this.Configuration.Name; }
        }

        public virtual string Version
        {
            get { return this.Configuration.Version; }
        }

        public virtual bool Outdated
        {
            get { return this.Configuration.Outdated; }
        }

        public virtual Common.Configuration.Interface.IUtilChecksum[] UtilChecksums
        {
            get { return this.Configuration.UtilChecksums; }
        }

        /// <summary>
        /// Scans every configured schema entry. An entry matches when its document type name (from
        /// GetDocumentTypeName) equals the DOCTYPE name and its version equals version, both
        /// compared with the same StringHelper options. The first match is wrapped and returned; if
        /// none match, SchemaNotFoundException is thrown with the DOCTYPE name and version.
        /// </summary>
        public virtual Interface.ISchema Open(System.Xml.XmlDocumentType documentType, string version)
        {
            Common.Configuration.Base.Configuration configuration = new Common.Configuration.Base.Configuration();
            foreach (Common.Configuration.Interface.ISchema schema in configuration.Schemas)
            {
                if (Common.Utility.Helper.StringHelper.Equals(GetDocumentTypeName(schema), documentType.Name, true, true, true))
                    if (Common.Utility.Helper.StringHelper.Equals(schema.Version, version, true, true, true)) return CreateConfigurationSchema(schema);
            }

            throw new Exceptions.SchemaNotFoundException(documentType.Name, version);
        }

        /// <summary>
        /// Returns null for a null entry. Otherwise uses the entry's own DocumentTypeName and, only
        /// when that is null or empty, joins Prefix and RootNodeName with a colon, the same shape
        /// DocumentTypeName below produces.
        /// </summary>
        public virtual string GetDocumentTypeName(Common.Configuration.Interface.ISchema schema)
        {
            if (schema == null)
                return null;

            string result = schema.DocumentTypeName;
            if (Common.Utility.Helper.StringHelper.IsNullOrEmpty(result, true))
                result = Common.Utility.Helper.StringHelper.Join(":", true, true, new[] { schema.Prefix, schema.RootNodeName });

            return result;
        }

        /// <summary>
        /// Looks up the entry by name and version through a new Configuration. It throws
        /// SchemaNotFoundException when the lookup returns null, so a caller never receives a null
        /// schema.
        /// </summary>
        public virtual Interface.ISchema Open(string name, string version)
        {
            Common.Configuration.Base.eCTD.Schema schema = new Common.Configuration.Base.Configuration().GetSchema(name, version);
            if (schema == null) throw new Exceptions.SchemaNotFoundException(name, version);
            return CreateConfigurationSchema(schema);
        }

        /// <summary>
        /// Delegates straight to the injected factory; throws if Dispose has already cleared it.
        /// </summary>
        public virtual Interface.ISchema Create(Common.Core.Interface.IEctdTemplate template)
        {
            return this.CreateTemplate(template);
        }

        #endregion

        /// <summary>
        /// After this, GetSchemaService has no factory and returns null, so properties that need
        /// the service or a new Configuration lookup cannot rebuild their values.
        /// </summary>
        public virtual void Dispose()
        {
            this.CreateTemplate = null;

            this.CreateConfigurationSchema = null;

            this.CreateSchemaService = null;

            this._logLevels = null;

            this._schema = null;

            this._schemaService = null;

            this._template = null;

            this._validFileSizes = null;
        }

        #region Properties

        public virtual string XsdPath
        {
            // The configured path is relative; the schema service resolves it to an absolute path.
            get { return this.GetSchemaService.GetAbsolutePathFromRelativePath(this.Configuration.XsdPath); }
        }

        public virtual string DtdVersion
        {
            // Falls back to the schema Version when the entry gives no DTD version.
            get { return this.Configuration.DtdVersion ?? this.Version; }
        }

        public virtual string RootNodeName
        {
            get { return Configuration.RootNodeName; }
        }

        public virtual string Prefix
        {
            get { return this.Configuration.Prefix; }
        }

        public bool IsRegional
        {
            get { return this.Configuration.IsRegional; }
        }

        public virtual string Namespace
        {
            get { return this.Configuration.Namespace; }
        }

        public Common.Win.IO.FileInfo[] DtdFiles
        {
            // Each configured relative path is resolved. Paths the service resolves to null are
            // skipped, so the array can be shorter than the configured list, and an empty list
            // gives an empty array.
            get
            {
                var dtdfiles = new System.Collections.ArrayList(this.Configuration.DtdFiles.Length);

                foreach (string dtdFile in this.Configuration.DtdFiles)
                {
                    string path = this.GetSchemaService.GetAbsolutePathFromRelativePath(dtdFile);
                    if (path == null)
                        continue;

                    dtdfiles.Add(new Common.Win.IO.FileInfo(path));
                }

                return (Common.Win.IO.FileInfo[])dtdfiles.ToArray(typeof(Common.Win.IO.FileInfo));
            }
        }

        public virtual Common.Win.IO.FileInfo[] StyleSheetFiles
        {
            // Same resolution as DtdFiles: each entry is resolved, unresolvable ones are skipped,
            // and order is kept.
            get
            {
                System.Collections.ArrayList ssFiles = new System.Collections.ArrayList(this.Configuration.StyleSheetFiles.Length);

                foreach (string dtdFile in this.Configuration.StyleSheetFiles)
                {
                    string path = this.GetSchemaService.GetAbsolutePathFromRelativePath(dtdFile);
                    if (path == null)
                        continue;

                    ssFiles.Add(new Common.Win.IO.FileInfo(path));
                }

                return (Common.Win.IO.FileInfo[])ssFiles.ToArray(typeof(Common.Win.IO.FileInfo));
            }
        }

        public virtual bool DtdToRegional
        {
            get { return this.Configuration.DtdToRegional; }
        }

        public virtual bool StyleSheetToRegional
        {
            get { return this.Configuration.StyleSheetToRegional; }
        }

        public virtual bool StyleSheetToModule1
        {
            get { return this.Configuration.StyleSheetToModule1; }
        }

        public virtual string[] CountryNodeIds
        {
            get { return this.Configuration.CountryNodeIds; }
        }

        public virtual Common.Configuration.Interface.ISection[] SectionsSecuritySettingsAreAllowed
        {
            get { return this.Configuration.SectionsSecuritySettingsAreAllowed; }
        }

        public virtual bool HasDescription
        {
            get { return this.Configuration.HasDescription; }
        }

        public virtual bool HasVariation
        {
            get { return this.Configuration.HasVariation; }
        }

        public virtual bool HasPIM
        {
            get { return this.Configuration.HasPIM; }
        }

        public virtual bool HasEAF
        {
            get { return this.Configuration.HasEAF; }
        }

        public virtual string Header
        {
            get { return this.Configuration.Header; }
        }

        public virtual string XLinkNamespace
        {
            // A null or empty configured value falls back to a fixed XLink namespace string.
            get
            {
                var result = this.Configuration.XLinkNamespace;
                if (result == null || result.Length == 0)
                    return "http://www.w3c.org/1999/xlink";
                return result;
            }
        }

        public virtual string RelatedSequenceXPath
        {
            get { return this.Configuration.RelatedSequenceXPath; }
        }

        public virtual string[] ValidFileTypes
        {
            get { return this.Configuration.ValidFileTypes; }
        }
        
        public virtual string[] AdditionalMustSupportedFileTypesICH
        {
            get { return this.Configuration.AdditionalMustSupportedFileTypesICH; }
        }

        public virtual string[] MustSupportedFileTypesSPL
        {
            get { return this.Configuration.MustSupportedFileTypesSPL; }
        }

        public virtual string[] MustSupportedFileTypesM1_14
        {
            get { return this.Configuration.MustSupportedFileTypesM1_14; }
        }

        public virtual string[] MustSupportedFileTypesM1_15
        {
            get { return this.Configuration.MustSupportedFileTypesM1_15; }
        }

        public virtual string[] MustSupportedFileTypesM2_M5
        {
            get { return this.Configuration.MustSupportedFileTypesM2_M5; }
        }

        public virtual string[] MustSupportedFileTypesM3_M5
        {
            get { return this.Configuration.MustSupportedFileTypesM3_M5; }
        }

        public virtual string[] MustSupportedFileTypesM4_M5
        {
            get { return this.Configuration.MustSupportedFileTypesM4_M5; }
        }
        
        public virtual string Title
        {
            get { return this.Configuration.Title; }
        }
        
        public virtual string ValidValuesXml
        {
            // Resolved to an absolute path through the schema service, like XsdPath.
            get { return this.GetSchemaService.GetAbsolutePathFromRelativePath(this.Configuration.ValidValuesXml); }
        }

        public virtual string InfoTypeName
        {
            get { return Configuration.InfoTypeAttributeName; }
        }
        
        public virtual string StyleSheet
        {
            // When nothing is cached, the fixed default relative stylesheet path is stored and
            // returned, and later reads return that cached value.
            get
            {
                if (_styleSheet == null)
                {
                    var isnullOrEmpty = Common.Utility.Helper.StringHelper.IsNullOrEmpty(_styleSheet, true);
                    if (isnullOrEmpty)
                        _styleSheet = @"util/style/ectd-2-0.xsl";
                }

                return _styleSheet;
            }
        }
        
        public virtual string SystemId
        {
            get { return string.Empty; }
        }

        public string DocumentTypeName
        {
            // Example: Prefix "p" and RootNodeName "r" give "p:r", built through the same
            // StringHelper.Join call that GetDocumentTypeName uses.
            get { return _documentTypeName ?? Common.Utility.Helper.StringHelper.Join(":", true, true, new[] { Prefix, RootNodeName }); }
        }

        public virtual Interface.ILogLevelCollection LogLevels
        {
            // The collection is built once from the configuration entry; later reads return the
            // same instance.
            get { if (_logLevels == null) _logLevels = new LogLevelCollection(this.Configuration.LogLevels); return _logLevels; }
        }

        public virtual bool CommonEnvelope
        {
            get { return Configuration.CommonEnvelope; }
        }

        public virtual Interface.IValidFileSizeCollection ValidFileSizes
        {
            // Built once from the configuration entry and reused, like LogLevels.
            get { if (_validFileSizes == null) _validFileSizes = new ValidFileSizeCollection(this.Configuration.ValidFileSizes); return _validFileSizes; }
        }

        public virtual Common.Configuration.Interface.IReportConfig ReportConfiguration
        {
            get
            {
                return Configuration.ReportConfiguration;
            }
        }

        public virtual Common.Configuration.Interface.IReportConfig ValidationReportConfiguration
        {
            get
            {
                return Configuration.ValidationReportConfiguration;
            }
        }

        #endregion
    }
}
