using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;
using System.IO;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using log4net;
using VELTATIA.TRS.eCTD.Core.Base.Xml;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;
using Unity;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic.Xml
{
    public class RegionalXmlDocument : Region.Core.Base.Logic.Xml.RegionalXmlDocument
    {
        [Dependency]
        public Func<Region.Core.Base.Interface.IServerRegionDtd> GetServerRegion { get; set; }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType?.FullName);

        protected IServerRegionDtd _serverRegion;

        public virtual string eSubmissionIdentifierXPath => "//envelope/esub-id";
        public virtual string SequenceTypeXPath => "//envelope/sequence-type";
        public virtual string RegulatoryActivityLeadXPath => "//envelope/reg-activity-lead";
        public virtual string SequenceNumberXPath => "//envelope/sequence";
        public virtual string SequenceDescriptionXPath => "//envelope/seq-description";
        public virtual string RelatedSequenceNumberXPath => "//envelope/related-sequence";
        public virtual string LicenseeXPath => "//envelope/licensee";
        public virtual string InnXPath => "//envelope/inn";
        public virtual string ProductNameXPath => "//envelope/product-name";

        protected Lazy<string> _eSubmissionIdentifier;
        protected Lazy<string> _submissionType;
        protected Lazy<string> _regulatoryActivityLead;
        protected Lazy<string> _sequenceNumber;
        protected Lazy<string> _sequenceDescription;
        protected Lazy<string> _relatedSequenceNumber;
        protected Lazy<string> _licensee;
        protected Lazy<IEnumerable<string>> _inns;
        protected Lazy<IEnumerable<string>> _productNames;

        [InjectionConstructor]
        public RegionalXmlDocument() : base()
        {
        }

        protected RegionalXmlDocument(IXmlSubmission xmlSubmission) : base(xmlSubmission)
        {
        }

        protected RegionalXmlDocument(IXmlSubmission xmlSubmission, IFile regional)
            : base(xmlSubmission, regional)
        {
        }

        protected RegionalXmlDocument(IConfigurationSettings settings, IFile regional, DocumentType documentType)
            : base(settings, regional, documentType)
        {
        }

        protected RegionalXmlDocument(IXmlSubmission xmlSubmission, System.Xml.XmlDocument xmlDocument, ISchema schema)
            : base(xmlSubmission, xmlDocument, schema)
        {
        }

        public override bool HasAdminNode
        {
            get
            {
                var documentElement = DocumentElement;
                // Only the document element's direct envelope child is considered here, while the
                // value XPaths below search with //envelope anywhere.
                var adminElement = documentElement.SelectSingleElement("envelope");
                return adminElement != null;
            }
        }

        public virtual bool IsExistElement(string xpath)
        {
            return DocumentElement.SelectElements(xpath).Any();
        }

        public override string SchemaVersionName
        {
            get { return "schema-version"; }
        }

        public override string Pattern
        {
            get
            {
                // Matches the Thai regional XML path under a four-digit sequence folder,
                // optionally prefixed by repeated DD/ segments and followed by a fragment.
                return @"(DD/)*[0-9]{4}/m1/th/thEregionalDxml#[A-Za-z0-9]*";
            }
        }

        public override string RegionalName
        {
            get { return "TH"; }
        }

        public override void AddXmlMainElement(ISchema schema)
        {
            try
            {
                // Must not display "xmlns=""
                string outerXml = Handle.DocumentElement.OuterXml;
                // Load declares envelope and m1-th with an empty default namespace, which would
                // otherwise be written out as xmlns="".
                outerXml = outerXml.Replace("xmlns=\"\"", string.Empty);
                // Reloading from the element's outer XML drops the existing declaration and
                // processing instructions, so they are added back below.
                Handle.LoadXml(outerXml);

                XmlDeclaration firstNode = null;
                XmlDocumentType docType = null;
                XmlProcessingInstruction foundDocTypeProcesingInstruction = null;
                // After the reload only the document element is expected among the children, so
                // both searches normally find nothing and both nodes are recreated.
                foreach (XmlNode node in Handle.ChildNodes)
                {
                    if (node is XmlDeclaration)
                        firstNode = (XmlDeclaration)node;
                    else if (node is XmlProcessingInstruction)
                        foundDocTypeProcesingInstruction = (XmlProcessingInstruction)node;


                }
                //Check and Insert XML declaration(if any)
                if (firstNode == null)
                {
                    firstNode = Handle.CreateXmlDeclaration("1.0", "UTF-8", null);
                    // Inserting after null places the declaration first in the document.
                    XmlNode inertedFirstNode = Handle.InsertAfter(firstNode, null);
                    if (inertedFirstNode is XmlDeclaration)
                        firstNode = (XmlDeclaration)inertedFirstNode;
                }
                if (foundDocTypeProcesingInstruction == null)
                {
                    // This string will get created: <?xml-stylesheet type="text/xsl" href="{0}"?>
                    string refSchemaName = schema.StyleSheet;
                    string elementName = "xml-stylesheet";
                    string elementValue = string.Format("type=\"text/xsl\" href=\"{0}\"", refSchemaName);
                    foundDocTypeProcesingInstruction = Handle.CreateProcessingInstruction(elementName, elementValue);
                    // docType is never assigned here, so the stylesheet instruction always follows
                    // the declaration.
                    XmlNode previousNode = docType == null ? firstNode : docType;
                    XmlNode InsertedDocTypeNode = Handle.InsertAfter(foundDocTypeProcesingInstruction, previousNode);
                    if (InsertedDocTypeNode is XmlProcessingInstruction)
                        foundDocTypeProcesingInstruction = (XmlProcessingInstruction)InsertedDocTypeNode;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in AddXmlMainElement function", ex);
            }
        }

        public override IServerRegionDtd ServerRegion
        {
            get
            {
                // The injected factory is called at most once; while it stays null the property
                // returns null and retries on the next call.
                if (_serverRegion == null && GetServerRegion != null)
                {
                    _serverRegion = GetServerRegion();
                }
                return _serverRegion;
            }
        }

        public override void Load()
        {
            // A missing file leaves the document unloaded without raising an error.
            if (DmsFile != null && DmsFile.Exists)
            {
                try
                {
                    using (var textReader = Reader)
                    {
                        Handle.Load(textReader);
                    }
                    // Remove the xml:lang attribute (if any) on the document element (it is defined as an 
                    // empty string on all documents as a workaround to MS Word's inability to create XML documents without it).
                    // The presents of the xml:lang attribute on the document element is problematic when 
                    // generating a F7 (which as ... xml:lang=" "). If needed, this value can be changed back 
                    // so that the attribute is kept in all cases.
                    RemoveXmlLangAttributeFromRoot();
                    string fileContent = Handle.InnerXml;
                    // The literal text replacement only matches elements written without
                    // attributes, such as <envelope>; forms like <envelope xml:lang=...> are left
                    // as they are.
                    fileContent = fileContent.Replace("<envelope>", "<envelope xmlns=\"\">");
                    fileContent = fileContent.Replace("<m1-th>", "<m1-th xmlns=\"\">");

                    Handle.LoadXml(fileContent);
                }
                catch (XmlException ex)
                {
                    TrsException exception = new TrsException(ex);
                    exception.AddArgument("File Name", DmsPath.FullName);
                    throw exception;
                }
                catch (Exception ex)
                {
                    // Web or directory errors usually mean a DTD or stylesheet reference could not
                    // be resolved while loading, so they get their own message.
                    if (ex is WebException || ex is DirectoryNotFoundException)
                    {
                        throw new Exception("The referenced DTD and/or stylesheet file is not exists");
                    }
                    throw new Exception("An error occurs while loading Xml file.");
                }
            }
        }

        /// <summary>
        /// Each value is read once on first access and cached; a later Load does not refresh it. A
        /// missing element or document gives an empty string.
        /// </summary>
        public virtual string eSubmissionIdentifier => (_eSubmissionIdentifier
            ?? (_eSubmissionIdentifier = new Lazy<string>(() => DocumentElement?.GetTextValue(eSubmissionIdentifierXPath) ?? string.Empty))).Value;

        public virtual string SequenceType => (_submissionType
            ?? (_submissionType = new Lazy<string>(() => DocumentElement?.GetTextValue(SequenceTypeXPath) ?? string.Empty))).Value;

        public virtual string RegulatoryActivityLead => (_regulatoryActivityLead
            ?? (_regulatoryActivityLead = new Lazy<string>(() => DocumentElement?.GetTextValue(RegulatoryActivityLeadXPath) ?? string.Empty))).Value;

        public virtual string SequenceNumber => (_sequenceNumber
            ?? (_sequenceNumber = new Lazy<string>(() => DocumentElement?.GetTextValue(SequenceNumberXPath) ?? string.Empty))).Value;

        public virtual string SequenceDescription => (_sequenceDescription
            ?? (_sequenceDescription = new Lazy<string>(() => DocumentElement?.GetTextValue(SequenceDescriptionXPath) ?? string.Empty))).Value;

        public virtual string RelatedSequenceNumber => (_relatedSequenceNumber
            ?? (_relatedSequenceNumber = new Lazy<string>(() => DocumentElement?.GetTextValue(RelatedSequenceNumberXPath) ?? string.Empty))).Value;

        public virtual string Licensee => (_licensee
            ?? (_licensee = new Lazy<string>(() => DocumentElement?.GetTextValue(LicenseeXPath) ?? string.Empty))).Value;

        /// <summary>
        /// INNs and product names may repeat in the envelope, so all matches are returned; missing
        /// data gives an empty list, never null.
        /// </summary>
        public virtual IEnumerable<string> INNs => (_inns
            ?? (_inns = new Lazy<IEnumerable<string>>(() =>
                 DocumentElement?.GetTextValues(InnXPath)?.AsEnumerable() ?? new List<string>()))).Value;

        public virtual IEnumerable<string> ProductNames => (_productNames
            ?? (_productNames = new Lazy<IEnumerable<string>>(() =>
                DocumentElement?.GetTextValues(ProductNameXPath)?.AsEnumerable() ?? new List<string>()))).Value;
    }
}
