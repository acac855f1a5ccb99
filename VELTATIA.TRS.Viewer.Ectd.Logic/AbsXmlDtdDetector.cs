/*
 * Reads two values from an XML document that arrives as an untyped object: an attribute on the
 * root element, and the text of an element found by a tag name that each subclass supplies. Both
 * lookups return an empty string when the source is not an XDocument or the target is absent. Any
 * exception is logged and also turns into an empty string.
 */
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using System;
using System.Reflection;
using System.Xml.Linq;


namespace VELTATIA.TRS.Viewer.Ectd.Logic
{
    public abstract class AbsXmlDtdDetector
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Virtual so that a subclass can read the version from a root attribute with a different
        /// name.
        /// </summary>
        protected virtual string DtdAttributeName
        {
            get
            {
                return "dtd-version";
            }
        }

        protected abstract string FirstElementName { get; }

        protected abstract string SubmissionTagName { get; }

        /// <summary>
        /// Reads only the root element; an object that is not an XDocument, or a document with no
        /// root, yields an empty string.
        /// </summary>
        public virtual string GetDtdVersion(object source)
        {
            string dtd = string.Empty;
            try
            {
                XDocument xmlDoc = source as XDocument;
                if (xmlDoc != null)
                {
                    XElement firstXmlElement = xmlDoc.Root;
                    if (firstXmlElement != null)
                    {
                        dtd = firstXmlElement.GetAttributeValueInXmlNode(DtdAttributeName);
                    }
                }
            }
            catch (Exception exx)
            {
                _log.Error(exx);
            }

            return dtd;
        }

        /// <summary>
        /// An element whose text is empty counts the same as a missing one, so callers only ever
        /// get non-empty text or an empty string.
        /// </summary>
        public virtual string GetSubmissionName(object source)
        {
            try
            {
                XDocument xmlDoc = source as XDocument;
                if (xmlDoc != null)
                {
                    XElement element = xmlDoc.GetElement(this.SubmissionTagName);
                    if (element != null && !string.IsNullOrEmpty(element.Value))
                    {
                        return element.Value;
                    }
                }
            }
            catch (Exception exx)
            {
                _log.Error(exx);
            }

            return string.Empty;
        }
    }
}
