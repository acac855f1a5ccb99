/*
 * Opens and creates the ICH index XML document of a submission. Opening combines the submission
 * path with the index file name from the server DTD, opens that file through a new file service
 * instance, and wraps it with an injected factory. Creating builds an in-memory document with an
 * empty backbone root.
 */
using VELTATIA.TRS.eCTD.Core.Base.Xml;
using System;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using System.Xml;
using XmlDocument = System.Xml.XmlDocument;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.ICH.Base.Interface.Xml;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic.Xml
{
    public class XmlServices : Core.Base.Xml.XmlServices
    {
        [global::Unity.Dependency]
        public Func<IXmlSubmission, IFile, IIchIndexXmlDocument> CreateIndexXmldocument { get; set; }

        [global::Unity.Dependency]
        public Func<IConfigurationSettings, IFile, DocumentType, IIchIndexXmlDocument> CreateIndexXmldocumentWithDocumentType { get; set; }

        [global::Unity.Dependency]
        public Func<IFile> FileService { get; set; }

        /// <summary>
        /// Lazy, so the DTD is resolved on first use.
        /// </summary>
        [global::Unity.Dependency]
        public Lazy<IServerIchDtd> IchDtd { get; set; }

        [global::Unity.Dependency]
        public Func<IXmlSubmission, XmlDocument, ISchema, IIchIndexXmlDocument> CreateIndexXmlDocumentInstant { get; set; }

        public override IIndexXmlDocument OpenIndexXmlDocument(IConfigurationSettings settings, IDirectoryPath submissionPath, DocumentType documentType)
        {
            // This overload takes settings and document type from the caller. The other overload
            // derives both from the submission's application and settings.
            var path = submissionPath.Combine(this.IchDtd.Value.IndexFileName, true, documentType, null);
            var file = this.FileService().Open(settings, path);
            return this.CreateIndexXmldocumentWithDocumentType(settings, file, documentType);
        }
        public override IIndexXmlDocument OpenIndexXmlDocument(IXmlSubmission xmlSubmission, IDirectoryPath submissionPath)
        {
            var documentType = xmlSubmission.Application.DocumentType;
            var settings = xmlSubmission.Settings;
            var path = submissionPath.Combine(this.IchDtd.Value.IndexFileName, true, documentType);

            var file = this.FileService().Open(settings, path);

            return this.CreateIndexXmldocument(xmlSubmission, file);
        }

        public override IIndexXmlDocument CreateEmptyIndexXmlDocument(IXmlSubmission xmlSubmission, ISchema schema)
        {
            // The document holds only an XML declaration and an empty backbone element, with no
            // namespace or DTD reference. The factory receives it together with the given schema.
            var document = new XmlDocument();
            var sb = new System.Text.StringBuilder();
            sb.Append("<?xml version=\"1.0\"?>");
            sb.Append("\r\n");
            sb.Append("<backbone></backbone>");

            document.LoadXml(sb.ToString());
            return this.CreateIndexXmlDocumentInstant(xmlSubmission, document, schema); ;
        }

        public override void Dispose()
        {
            base.Dispose();
            // After Dispose the open methods cannot be used, as the cleared factories are invoked
            // without null checks.
            this.FileService = null;
            this.CreateIndexXmldocumentWithDocumentType = null;
            this.CreateIndexXmldocument = null;
        }
    }
}
