/*
 * Resolves the schema of a study tagging XML document, uses its version to load an element-name
 * mapping, and answers queries by building '//parent/child' XPath strings from those names. Schema
 * comes first: Mappings reads Schema.Version, and each name property reads Mappings once and
 * caches the name it gets. The query properties build their XPath and select from DocumentElement
 * on every call, caching nothing. The injected services and factories must be set before the first
 * name or schema access, because the lazy members call them directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using log4net;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Base.Exceptions;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using Unity;
using System;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using IServerMefPackage = VELTATIA.TRS.Common.ELNEREN.Package.Interface.IServerMefPackage;

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
    /// <summary>
    /// Reads a study tagging file. Element names come from the ELNEREN template mapping for the schema
    /// version, or from fixed defaults when no mapping can be loaded.
    /// </summary>
    public class ElnerenXmlDocument : XmlDocument, IElnerenXmlDocument
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Lazy<ISchemaService> SchemaService { get; set; }
        [Dependency]
        public Lazy<IMappingCollection> MappingCollectionService { get; set; }
        [Dependency]
        public Lazy<IServiceHelper> ServiceHelper { get; set; }

        /// <summary>
        /// Builds the template that MappingCollectionService opens, from the settings, the resolved
        /// schema and the chosen ELNEREN template.
        /// </summary>
        [Dependency]
        public Func<IConfigurationSettings, ISchema, IEctdTemplate, VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate>
           CreateTemplate3Param { get; set; }
        [Dependency]
        public Func<IAgentApplication>
            CreateAgentApplication { get; set; }

        private readonly ILeaf _leaf = null;
        private readonly ILeafElement _xmlLeaf = null;
        private ILogger _logger = null;
        protected IMappingCollection _mappings = null;
        /// <summary>
        /// The same leaf element object is cast to ILeaf to reach its submission, so it must
        /// implement both interfaces. That submission must be an IXmlSubmission, or the cast throws
        /// InvalidCastException. The other constructors leave Leaf and XmlLeaf null.
        /// </summary>
        public ElnerenXmlDocument(ILeafElement xmlLeaf, IFile file) : base((IXmlSubmission)((ILeaf)xmlLeaf).Submission, file)
        {
            _leaf = xmlLeaf;
            _xmlLeaf = xmlLeaf;
        }
        public ElnerenXmlDocument(IXmlSubmission xmlSubmission, System.Xml.XmlDocument xmlDocument, ISchema schema) : base(xmlSubmission, xmlDocument, schema)
        {
        }
        public ElnerenXmlDocument(IXmlSubmission xmlSubmission) : base(xmlSubmission)
        {
        }

        /// <summary>
        /// Looks up the MEF package for the schema version through a new agent application and
        /// takes its ELNEREN template. It then opens a mapping collection from a template built
        /// with the settings and schema. If no package or template is found, _mappings stays null
        /// and the whole lookup runs again on the next read. A SchemaNotFoundException is logged
        /// and swallowed, while other exceptions propagate.
        /// </summary>
        protected virtual IMappingCollection Mappings
        {
            get
            {
                if (_mappings == null)
                {
                    try
                    {
                        var version = Schema.Version;

                        var agentApplication = CreateAgentApplication();
                        // 'as' yields null for a package that is not an IServerMefPackage, and the
                        // null-conditional chain then leaves ectdTemplate null instead of
                        // throwing.
                        var mefPackage = agentApplication.FindElnerenMefPackage(version) as IServerMefPackage;
                        // Takes the first ELNEREN template whose stage equals the schema version.
                        var ectdTemplate = mefPackage?.EctdTemplate
                            ?.GetEctdTemplatesByCategory("ELNEREN", "ELNEREN", version)
                            .FirstOrDefault();

                        if (ectdTemplate != null)
                        {
                            var template = CreateTemplate3Param(Settings, Schema, ectdTemplate);
                            _mappings = MappingCollectionService.Value.Open(template);
                        }
                    }
                    catch (SchemaNotFoundException snfEx)
                    {
                        Log.Info($"Can't find the schema.\n\tFullName:\t{DmsPath.FullName}", snfEx);
                    }
                }

                return _mappings;
            }
        }

        protected string _studyIdentifier = null;

        /// <summary>
        /// Cached on first read: the default name is used when Mappings is null, otherwise the
        /// mapped name for key 'elneren-si'. Once cached it is not recomputed, even if mappings
        /// become available later. The other name properties follow the same pattern with their own
        /// key and default.
        /// </summary>
        protected virtual string StudyIdentifier 
        {
            get
            {
                if (_studyIdentifier == null)
                {
                    _studyIdentifier = Mappings == null ? "study-identifier" : Mappings.GetElementName("elneren-si");
                }
                return _studyIdentifier;
            }
        }

        protected string _studyIdName = null;

        protected virtual string StudyIdName
        {
            get
            {
                if (_studyIdName == null)
                {
                    _studyIdName = Mappings == null ? "study-id" : Mappings.GetElementName("elneren-si-si");
                }
                return _studyIdName;
            }
        }

        protected string _studyDocument = null;

        protected virtual string StudyDocument
        {
            get
            {
                if (_studyDocument == null)
                {
                    _studyDocument = Mappings == null ? "study-document" : Mappings.GetElementName("elneren-sd");
                }
                return _studyDocument;
            }
        }

        protected string _titleName = null;

        protected virtual string TitleName
        {
            get
            {
                if (_titleName == null)
                {
                    _titleName = Mappings == null ? "title" : Mappings.GetElementName("elneren-si-t");
                }
                return _titleName;
            }
        }

        protected string _categoryName = null;

        protected virtual string CategoryName
        {
            get
            {
                if (_categoryName == null)
                {
                    _categoryName = Mappings == null ? "category" : Mappings.GetElementName("elneren-si-c");
                }
                return _categoryName;
            }
        }

        protected string _docContentName = null;

        protected virtual string DocContentName
        {
            get
            {
                if (_docContentName == null)
                {
                    _docContentName = Mappings == null ? "doc-content" : Mappings.GetElementName("elneren-sd-dc");
                }
                return _docContentName;
            }
        }

        protected string _contentBlockName = null;

        /// <summary>
        /// Unlike the other names, this one is always the fixed 'content-block' and never consults
        /// Mappings.
        /// </summary>
        protected virtual string ContentBlockName
        {
            get
            {
                if (_contentBlockName == null)
                {
                    _contentBlockName = "content-block";
                }
                return _contentBlockName;
            }
        }

        protected string _fileTagName = null;

        protected virtual string FileTagName
        {
            get
            {
                if (_fileTagName == null)
                {
                    _fileTagName = Mappings == null ? "file-tag" : Mappings.GetElementName("elneren-sd-dc-ft");
                }
                return _fileTagName;
            }
        }

        /// <summary>
        /// With default names this reads the text value at '//study-identifier/title', a title
        /// under a study-identifier element anywhere in the document.
        /// </summary>
        public virtual string Title
        {
            get
            {
                string sqlXpathTitle = string.Format("//{0}/{1}", StudyIdentifier, TitleName);
                return DocumentElement.GetTextValue(sqlXpathTitle);
            }
        }

        public virtual string StudyId
        {
            get
            {
                string sqlXpathStudyId = string.Format("//{0}/{1}", StudyIdentifier, StudyIdName);
                return DocumentElement.GetTextValue(sqlXpathStudyId);
            }
        }

        public virtual IEnumerable<IXmlElement> Categories
        {
            get 
            {
                string sqlXpathCategory = string.Format("//{0}/{1}", StudyIdentifier, CategoryName);
                return DocumentElement.SelectElements(sqlXpathCategory);
            }
        }

        /// <summary>
        /// With default names the XPath is '//study-document/doc-content'. When debug logging is
        /// on, Count() walks the result once more just to log its size.
        /// </summary>
        public virtual IEnumerable<IXmlElement> DocContents
        {
            get 
            {
                string sqlXpathDocContent = string.Format("//{0}/{1}", StudyDocument, DocContentName);
                Log.DebugFormat("XPath for DocContent: {0}", sqlXpathDocContent);
                IEnumerable<IXmlElement> docContents = DocumentElement.SelectElements(sqlXpathDocContent);
                if (Log.IsDebugEnabled) Log.DebugFormat("DocContents.Count: {0}",docContents.Count());
                return docContents;
            }
        }

        public virtual IEnumerable<IXmlElement> ContentBlocks
        {
            get
            {
                string sqlXpathContentBlock = string.Format("//{0}/{1}", StudyDocument, ContentBlockName);
                Log.DebugFormat("XPath for ContentBlock: {0}", sqlXpathContentBlock);
                IEnumerable<IXmlElement> contentBlocks = DocumentElement.SelectElements(sqlXpathContentBlock);
                if (Log.IsDebugEnabled) Log.DebugFormat("ContentBlock.Count: {0}", contentBlocks.Count());
                return contentBlocks;
            }
        }

        public override string FileName
        {
            get { return DmsPath.Name; }
        }

        #region ElnerenXmlDocument
        /// <summary>
        /// Matches file tag elements at any depth, not only inside doc-content, since the XPath has
        /// no parent step.
        /// </summary>
        public virtual IEnumerable<IXmlElement> FileTags
        {
            get { return DocumentElement.SelectElements(string.Format("//{0}", FileTagName)); }
        }

        #endregion

        #region XmlDocument overrides
        /// <summary>
        /// Tries the handle's document type with SchemaVersion first. When there is no handle, no
        /// document type or no schema for it, the version is guessed from content: no
        /// study-document element gives ELNEREN 2.0, one or more gives 2.2. The guess uses the
        /// literal name rather than StudyDocument, because that property reads Mappings, which
        /// reads Schema and would recurse while _schema is still null. The result is cached in
        /// _schema.
        /// </summary>
        public override ISchema Schema
        {
            get
            {
                if (_schema == null)
                {
                    XmlDocumentType documentType = Handle?.DocumentType;
                    _schema = (documentType == null) ? null : SchemaService.Value.CreateInstance(documentType, SchemaVersion);
                    if (_schema == null)
                    {
                        var schemaVersion = DocumentElement.SelectSingleElement("//study-document") == null ? "2.0" : "2.2";
                        _schema = SchemaService.Value.CreateInstance("elneren", schemaVersion);
                    }
                }
                return _schema;
            }
        }

        /// <summary>
        /// With useDefault, a missing schema gives a fresh ELNEREN 2.2 schema. That result is not
        /// stored in _schema, so a later Schema access throws again.
        /// </summary>
        public virtual ISchema GetSchema(bool useDefault)
        {
            try
            {
                return Schema;
            }
            catch (SchemaNotFoundException e)
            {
                // Only SchemaNotFoundException is handled here. With useDefault false it is
                // rethrown with its original stack trace, and other exceptions always pass
                // through.
                if (useDefault)
                {
                    Log.Info($"Can't find the schema.\n\tFullName:\t{DmsPath.FullName}", e);
                    return SchemaService.Value.CreateInstance("elneren", "2.2");
                }
                else
                {
                    throw;
                }
            }
        }

        public virtual void Validate()
        {
        }

        #endregion

        #region Not used properties ... to be removed

        public virtual ILeaf Leaf
        {
            get { return _leaf; }
        }

        public virtual ILeafElement XmlLeaf
        {
            get { return _xmlLeaf; }
        }

        public ILogger Logger
        {
            get { return _logger; }
            set { _logger = value; }
        }

        #endregion
    }
}
