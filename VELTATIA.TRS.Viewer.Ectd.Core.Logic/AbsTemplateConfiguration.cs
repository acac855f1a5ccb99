using System;
using System.Xml;
using System.Xml.Linq;

namespace VELTATIA.TRS.Viewer.Ectd.Core.Logic
{
    /// <summary>
    /// Define description of sequence, application or submission type
    /// </summary>
    public abstract class AbsTemplateConfiguration
    {
        /// <summary>
        /// Held as given; GetTemplate builds a new XmlDocument on each call from this instance.
        /// </summary>
        private XDocument _xmlDoc;

        protected virtual XDocument Template
        {
            get { return this._xmlDoc; }
        }

        /// <summary>
        /// Contructor for instantiate a template configuration.
        /// </summary>
        /// <param name="xDocument">The template document.</param>
        protected AbsTemplateConfiguration(XDocument xDocument)
        {
            this._xmlDoc = xDocument;
        }

        /// <summary>
        /// To get all xml element from source file
        /// </summary>
        /// <returns>XmlDocument</returns>
        public virtual XmlDocument GetTemplate()
        {
            // XmlReader from an XDocument does not report the XML declaration, so the loaded
            // XmlDocument would lack it without the step below.
            using (XmlReader reader = _xmlDoc.CreateReader())
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(reader);

                if (_xmlDoc.Declaration != null)
                {
                    // The standalone value is passed as empty, so the rebuilt declaration carries
                    // only version and encoding.
                    XmlDeclaration xmldecl = xml.CreateXmlDeclaration(_xmlDoc.Declaration.Version, _xmlDoc.Declaration.Encoding, String.Empty);
                    xml.InsertBefore(xmldecl, xml.FirstChild);
                }

                return xml;
            }
        }
    }
}
