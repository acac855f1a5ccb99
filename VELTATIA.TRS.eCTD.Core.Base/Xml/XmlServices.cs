/*
 * Base XML service whose index, regional and ELNEREN open, create and listing operations throw
 * NotImplementedException and are left to derived classes. The concrete work done here is building
 * starting XML documents. InitializeXmlTemplate makes an empty root element from a schema's
 * header, or from its root name, prefix and namespaces. InitializeR022XmlTemplate makes a fixed
 * R022 root element. CreateIndexR022XmlDocument falls back to that fixed template when given null,
 * then hands the document to the injected factory, so the container must set that factory before
 * the call.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using VELTATIA.TRS.Common.Win.IO;

using VELTATIA.TRS.eCTD.Core.Interface;

using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using IXmlSubmission = VELTATIA.TRS.eCTD.Core.Interface.Xml.IXmlSubmission;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using Unity;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;

#endregion

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
    public class XmlServices : IXmlServices
    {
        /// <summary>
        /// Factory for regional documents, filled by the container through property injection.
        /// </summary>
        [Dependency]
        public Func<IRegionalXmlDocument> GetRegionalXmlDocument { get; set; }

        /// <summary>
        /// Wraps a loaded XmlDocument as an IIndexR022XmlDocument. CreateIndexR022XmlDocument
        /// invokes it directly, so a null value there throws NullReferenceException.
        /// </summary>
        [Dependency]
        public Func<System.Xml.XmlDocument, IIndexR022XmlDocument> CreateIndexR022XmlDocumentInstance { get; set; }
        
        /// <summary>
        /// The container builds instances through this parameterless constructor and then fills the
        /// [Dependency] properties.
        /// </summary>
        [InjectionConstructor]
        public XmlServices() { }
        #region IXmlServices Members

        #region Open

        #region Open Index

        /// <summary>
        /// Left to derived classes; calling this base version throws NotImplementedException.
        /// </summary>
        public virtual IIndexXmlDocument OpenIndexXmlDocument(IConfigurationSettings settings, IDirectoryPath submissionPath, DocumentType documentType)
        {
            throw new NotImplementedException("Override in derived classes");
        }
        public virtual IIndexXmlDocument OpenIndexXmlDocument(IXmlSubmission xmlSubmission, IDirectoryPath submissionPath)
        {
            throw new NotImplementedException("Override in derived classes");
        }

        #endregion

        #region Create

        public virtual IRegionalXmlDocument CreateRegionalXmlDocument(IXmlSubmission xmlSubmission, ISchema schema)
        {
            throw new NotImplementedException("Override in derived classes");
        }
        public virtual IRegionalXmlDocument CreateRegionalXmlDocument(IIndexXmlDocument index)
        {
            throw new NotImplementedException("Override in derived classes");
        }
        /// <summary>
        /// Left to derived classes; this base version throws NotImplementedException without a
        /// message.
        /// </summary>
        public virtual IElnerenXmlDocument CreateElnerenDocument(IXmlSubmission xmlSubmission)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Open Regional

        public virtual IRegionalXmlDocument OpenRegionalXmlDocument(IXmlSubmission xmlSubmission, IDirectoryPath submissionPath, string pathRegionalFromIndexFile)
        {
            throw new NotImplementedException("Override in derived classes");
        }
        public virtual IRegionalXmlDocument OpenRegionalXmlDocument(IConfigurationSettings settings, IDirectoryPath submissionPath, DocumentType documentType)
        {
            throw new NotImplementedException("Override in derived classes");
        }
        public virtual IRegionalXmlDocument OpenRegionalXmlDocument(IXmlSubmission xmlSubmission, IDirectoryPath submissionPath)
        {
            throw new NotImplementedException("Override in derived classes");
        }
        public virtual IRegionalXmlDocument OpenRegionalXmlDocument(IXmlSubmission xmlSubmission)
        {
            throw new NotImplementedException("Override in derived classes");
        }
        public virtual IRegionalXmlDocument OpenRegionalXmlDocument(IXmlSubmission xmlSubmission, out Exception exception)
        {
            throw new NotImplementedException("Override in derived classes");
        }
        public virtual IElnerenXmlDocument OpenElnerenXmlDocument(IIndexXmlDocument index)
        {
            throw new NotImplementedException("Override in derived classes");
        }

        #endregion

        #endregion

        /// <summary>
        /// A non-empty schema Header is parsed as is. Otherwise a self-closing root is built. For
        /// example, prefix "p", root "r", namespace "urn:a" and xlink "urn:x" give &lt;p:r
        /// xmlns:p="urn:a" xmlns:xlink="urn:x"  /&gt;.
        /// </summary>
        public virtual System.Xml.XmlDocument InitializeXmlTemplate(ISchema schema)
        {
            string header = schema.Header;
            if (string.IsNullOrEmpty(header))
            {
                string rootnodename = schema.RootNodeName;
                string prefix = schema.Prefix;
                string Namespace = schema.Namespace;

                // A null or empty prefix makes the namespace the root's default namespace instead
                // of binding it to a prefix.
                if (prefix != null && prefix.Length > 0)
                {
                    header = "<" + prefix + ":" + rootnodename + " ";
                    header = header + "xmlns:" + prefix + "=\"" + Namespace + "\" ";
                }
                else
                {
                    header = "<" + rootnodename + " ";
                    header = header + "xmlns=\"" + Namespace + "\" ";
                }

                // The xlink namespace is declared on the root in both branches.
                header = header + "xmlns:xlink=\"" + schema.XLinkNamespace + "\" ";
                header += " />";
            }

            var xd = new System.Xml.XmlDocument();
            // Values are concatenated without escaping, so the schema must supply names and URIs
            // that form well-formed XML. Otherwise LoadXml throws XmlException.
            xd.LoadXml(header);
            return xd;
        }

        /// <summary>
        /// A null template is replaced by the fixed R022 template before the injected factory wraps
        /// it.
        /// </summary>
        public virtual IIndexR022XmlDocument CreateIndexR022XmlDocument(System.Xml.XmlDocument xmlTemplate)
        {
            if (xmlTemplate == null)
            {
                xmlTemplate = InitializeR022XmlTemplate();
            }
            return CreateIndexR022XmlDocumentInstance(xmlTemplate);
        }

        /// <summary>
        /// The root element, its namespace declarations and its schemaLocation are fixed in the
        /// string. Each call returns a new document with identical content.
        /// </summary>
        public virtual System.Xml.XmlDocument InitializeR022XmlTemplate()
        {
            StringBuilder sbHeader = new StringBuilder();
            sbHeader.Append("<doc:DrugRegistrationDocDossierContentDetails xmlns:bdt=\"urn:EEC:M:BaseDataTypes:v0.4.6\" xmlns:ccdo=\"urn:EEC:M:ComplexDataObjects:v0.4.6\" xmlns:csdo=\"urn:EEC:M:SimpleDataObjects:v0.4.6\" xmlns:hcsdo=\"urn:EEC:M:HC:SimpleDataObjects:v1.0.3\" xmlns:hccdo=\"urn:EEC:M:HC:ComplexDataObjects:v1.0.3\" xmlns:doc=\"urn:EEC:R:DrugRegistrationDocDossierContentDetails:v1.0.0\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"urn:EEC:R:DrugRegistrationDocDossierContentDetails:v1.0.0 EEC_R_DrugRegistrationDocDossierContentDetails_v1.0.0.xsd\">");
            // The line break puts whitespace between the tags, and LoadXml discards it unless
            // PreserveWhitespace is set.
            sbHeader.Append("\r\n");
            sbHeader.Append("</doc:DrugRegistrationDocDossierContentDetails>");
            var xd = new System.Xml.XmlDocument();
            xd.LoadXml(sbHeader.ToString());
            return xd;
        }

        /// <summary>
        /// Left to derived classes; this base version throws NotImplementedException.
        /// </summary>
        public virtual IEnumerable<IElnerenElement> GetElnerenElements(IIndexXmlDocument index) 
        {
            throw new NotImplementedException("Override in derived classes");
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Holds no resources of its own, so there is nothing to release here; derived classes may
        /// override.
        /// </summary>
        public virtual void Dispose()
        {
        }

        #endregion



        /// <summary>
        /// Left to derived classes; this base version throws NotImplementedException.
        /// </summary>
        public virtual IRegionalXmlDocument CreateEmptyRegionalXmlDocument(IXmlSubmission xmlSubmission, ISchema regional)
        {
            throw new NotImplementedException();
        }

        public virtual IIndexXmlDocument CreateEmptyIndexXmlDocument(IXmlSubmission xmlSubmission, ISchema regional)
        {
            throw new NotImplementedException();
        }
    }
}
