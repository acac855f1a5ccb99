using System;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using ISubmissionBase = VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase;
using IProperty = VELTATIA.TRS.eCTD.Core.Interface.Compile.IProperty;

namespace VELTATIA.TRS.eCTD.Core.Base.Compile
{
    /// <summary>
    /// A doc-content of an ELNEREN study in the compiled study XML: an element named as the
    /// template maps "elneren-sd-dc", pointing at the leaf's file and titled like the leaf, with
    /// the leaf's properties (the site identifier) below it.
    /// </summary>
    public class DocContent : IDocContent
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const string TemplateNodeId = "elneren-sd-dc";
        protected const string DefaultElementName = "doc-content";
        protected const string XLinkNamespace = "http://www.w3.org/1999/xlink";

        protected readonly ISubmissionBase _submission;
        protected readonly Common.ELNEREN.Base.Interface.IElneren _elneren;
        protected readonly ILeaf _leaf;
        protected readonly ISchema _schema;

        [Dependency]
        public Func<IXmlSubmission, System.Xml.XmlDocument, ISchema, IXmlDocument> CreateXmlDocument3ParamsXmlSubmissionXmlDocumentSchema { get; set; }

        [Dependency]
        public Func<IDocContent, ILeafObject, ISchema, IProperty> CreateProperty { get; set; }

        public DocContent(ISubmissionBase submission, Common.ELNEREN.Base.Interface.IElneren elneren, ILeaf leaf, ISchema schema)
        {
            _submission = submission;
            _elneren = elneren;
            _leaf = leaf;
            _schema = schema;
        }

        public virtual ISubmissionBase Submission => _submission;

        public virtual ILeafObject LeafObject => _leaf.Handle;

        /// <summary>
        /// A new element for the doc-content, in a document of the submission built on the
        /// schema; null (and logged) when it cannot be built.
        /// </summary>
        public virtual IXmlElement XmlElement
        {
            get
            {
                try
                {
                    var xml = new System.Xml.XmlDocument();
                    var element = xml.CreateElement(ElementName);
                    var href = xml.CreateAttribute("xlink", "href", XLinkNamespace);
                    href.Value = _leaf.HRef;
                    element.Attributes.Append(href);
                    var title = xml.CreateElement("title");
                    title.InnerText = _leaf.Title;
                    element.AppendChild(title);
                    xml.AppendChild(element);

                    IXmlDocument document = CreateXmlDocument3ParamsXmlSubmissionXmlDocumentSchema(_submission.XmlSubmission, xml, _schema);
                    return document.DocumentElement;
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }
                return null;
            }
        }

        /// <summary>
        /// Adds the element of the leaf's property to the doc-content element.
        /// </summary>
        public virtual void ProcessProperty(IXmlElement docContentElement)
        {
            IXmlElement property = CreateProperty?.Invoke(this, LeafObject, _schema)?.XmlElement;
            if (property != null) docContentElement.AppendChild(property);
        }

        protected virtual string ElementName
        {
            get
            {
                try
                {
                    string name = _submission?.Template?.Mappings?.GetElementName(TemplateNodeId);
                    return string.IsNullOrEmpty(name) ? DefaultElementName : name;
                }
                catch (Exception exception)
                {
                    Log.Warn($"No element name is mapped for '{TemplateNodeId}'.", exception);
                    return DefaultElementName;
                }
            }
        }
    }
}
