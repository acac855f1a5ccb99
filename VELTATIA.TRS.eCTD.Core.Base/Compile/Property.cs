/*
 * Renders a leaf's site identifier as a property XML element. A subclass supplies the template
 * text. XmlElement fills the template's placeholders with the escaped site id, the fixed property
 * name and an info type read from the schema's valid-values file, then parses the result and wraps
 * it with an injected factory. Both members log failures instead of throwing, falling back to "us"
 * and to null respectively.
 */
using log4net;
using Unity;
using System;
using System.Reflection;
using System.Security;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;
using IProperty = VELTATIA.TRS.eCTD.Core.Interface.Compile.IProperty;

namespace VELTATIA.TRS.eCTD.Core.Base.Compile
{
    public abstract class Property : IProperty
    {
        #region Fields

        public const string TemplateNodeId = "elneren-sd-dc-p";
        protected const string PropertyXPath = "/ectdxpress-template/body/property";
        protected const string Name = "site-identifier";

        protected readonly IConfigurationSettings _settings = null;
        protected readonly ILeafObject _leaf = null;
        protected readonly ISchema _schema = null;
        protected readonly IDocContent _docContent = null;

        #endregion

        #region Abstract and Virtual Members

        protected abstract IEctdTemplate Template { get; }

        /// <summary>
        /// Finds the site-identifier entry in the schema's valid-values file and reads the
        /// attribute named by InfoTypeName. A missing file, entry or attribute, or any error,
        /// yields "us".
        /// </summary>
        public virtual string InfoType
        {
            get
            {
                string infoType = "";
                try
                {
                    string validValues = _schema.ValidValuesXml;
                    if (System.IO.File.Exists(validValues))
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.Load(validValues);
                        XmlNode xmlValidValue = xmlDocument.DocumentElement.SelectSingleNode("property/valid-value[@value=\"site-identifier\"]");
                        infoType = xmlValidValue != null ? xmlValidValue.Attributes[_schema.InfoTypeName]?.Value : null;
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception);
                }

                if (string.IsNullOrEmpty(infoType)) infoType = "us";
                return infoType;
            }
        }
        #endregion


        ///////////////////////////////////////
        //             Dependancy            //
        ///////////////////////////////////////

        [Dependency]
        public System.Func<IXmlSubmission, XmlDocument, ISchema, IXmlDocument>
            CreateXmlDocument3ParamsXmlSubmissionXmlDocumentSchema
        {
            get; set;
        }

        #region Constructor
        public Property(IDocContent docContent, ILeafObject leaf, ISchema schema)
        {
            _docContent = docContent;
            // The submission's Application must be an ApplicationBase; otherwise the cast throws
            // InvalidCastException.
            _settings = ((ApplicationBase)_docContent.Submission.Application).Settings;
            _leaf = leaf;
            _schema = schema;
        }
        #endregion


        #region Methods

        public virtual IXmlElement XmlElement
        {
            get
            {
                try
                {
                    // SecurityElement.Escape turns XML special characters into entities; for
                    // example, "A&B" becomes "A&amp;B".
                    string siteId = SecurityElement.Escape(_leaf.SiteId);
                    string property = SecurityElement.Escape(Name);
                    string xmlProperty = Template.TemplateXml;
                    // Placeholders are replaced as plain text, and any other ${...} text in the
                    // template is left as is.
                    xmlProperty = xmlProperty.Replace("${Value}", siteId);
                    xmlProperty = xmlProperty.Replace("${Property}", property);
                    xmlProperty = xmlProperty.Replace("${Info Type}", InfoType);
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlProperty);
                    // The factory is injected by Unity and must be set before this getter runs.
                    IXmlDocument xmlDocument = CreateXmlDocument3ParamsXmlSubmissionXmlDocumentSchema(_docContent.Submission.XmlSubmission, xmlDoc, _schema);
                    // Only the node at PropertyXPath is returned, so the template must contain
                    // that path.
                    return xmlDocument.DocumentElement.SelectSingleElement(PropertyXPath);
                }
                catch (Exception exception)
                {
                    // Any failure, including malformed template XML, is logged, and null is
                    // returned.
                    Log.Error(exception);
                }

                return null;
            }
        }
        #endregion

        #region Variables
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
