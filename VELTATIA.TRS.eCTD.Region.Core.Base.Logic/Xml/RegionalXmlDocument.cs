/*
 * Regional XML document that builds its schema and template on first read and caches them in the
 * base fields. Its constructors pass straight to the core document, and the parameterless one is
 * the constructor Unity is told to use. Schema is looked up first by the handle's document type
 * and then by the regional name. Template needs both Schema and the injected CreateTemplate
 * factory, so it can only be read after injection.
 */
using System;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using System.Xml;


using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.WCF.DMS.Domain;
using Unity;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Xml
{
    public class RegionalXmlDocument : eCTD.Core.Base.Xml.RegionalXmlDocument, Interface.Xml.IRegionalXmlDocument
    {
        #region C o n s t r u c t o r
        [InjectionConstructor]
        public RegionalXmlDocument()
        {
        }
        public RegionalXmlDocument(IXmlSubmission xmlSubmission) : base(xmlSubmission)
        {
        }
        public RegionalXmlDocument(IXmlSubmission xmlSubmission, IFile regional) : base(xmlSubmission, regional)
        {
        }
        public RegionalXmlDocument(IConfigurationSettings settings, IFile regional, DocumentType documentType) : base(settings, regional, documentType) { }

        public RegionalXmlDocument(IXmlSubmission xmlSubmission, XmlDocument xmlDocument, ISchema schema) : base(xmlSubmission, xmlDocument, schema)
        {
        }
        [Dependency]
        public Func<IConfigurationSettings, ISchema, ITemplate> CreateTemplate { get; set; }

        #endregion C o n s t r u c t o r
        public override ISchema Schema
        {
            get
            {
                if (_schema == null)
                {
                    var docType = this.Handle?.DocumentType;
                    // With no handle or no document type, the document-type lookup is skipped, and
                    // the name-based lookup below runs instead.
                    _schema = docType == null ? null : GetSchemaService().CreateInstance(docType, SchemaVersion);
                    if (_schema == null)
                    {
                        // Also runs when the document-type lookup returns null; if this returns
                        // null too, the next read tries both lookups again.
                        _schema = GetSchemaService().CreateInstance(RegionalName, SchemaVersion);
                    }
                }
                return _schema;
            }
        }
        public override string Type
        {
            get
            {
                return "regional";
            }
        }
        public override ITemplate Template
        {
            get
            {
                // Reading Schema here may run its own lookup first; a CreateTemplate left unset by
                // the container makes this line throw.
                if (_template == null)
                    _template = CreateTemplate(Settings, Schema);
                return _template;
            }
        }
        public override string FileName
        {
            get
            {
                // The name comes from the server region settings, not from this document's handle.
                return Settings.ServerRegion.FilePath;
            }
        }

        public override string BackboneFile => GetBackboneFile(XmlSubmission.Settings);
    }
}
