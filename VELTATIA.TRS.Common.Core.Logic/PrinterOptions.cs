/*
 * Converts a set of printer settings to and from a flat XML string. GetOptionsXml writes each
 * property as a child element of a PrinterOptions root. InitializeOptions reads those same element
 * names back into the properties, so the two methods round-trip one object. Properties are plain
 * mutable state, and reading XML only overwrites the values whose elements are present.
 */
using VELTATIA.TRS.Common.Logging.LogEntry;
using log4net;
using System;
using System.Xml;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class PrinterOptions : IPrinterOptions
    {
        #region Properties

        public bool UseAgent { get; set; } = true;  // set default as true
        public string XRXVersion { get; set; }
        public string JdfSchema { get; set; }
        public string XPIFDTD { get; set; }

        public string PublicationWeight { get; set; }

        public bool Drilled { get; set; }
        public string HoleType { get; set; }
        public string CoverWeight { get; set; }

        public string TabWeight { get; set; }
        public string TabColor { get; set; }
        public string TabCut { get; set; }
        public string TabWidth { get; set; }

        public string SlipWeight { get; set; }

        #endregion Properties

        #region Logger

        private ILog _logger = LogManager.GetLogger(typeof(PrinterOptions));

        #endregion Logger

        #region Constructors

        /// <summary>
        /// Leaves every string property null, Drilled false and UseAgent true until set or loaded.
        /// </summary>
        public PrinterOptions()
        {
        }

        /// <summary>
        /// Any XML parse or UseAgent conversion exception from InitializeOptions propagates out of
        /// this constructor.
        /// </summary>
        public PrinterOptions(string strOptionsXml)
        {
            InitializeOptions(strOptionsXml);
        }

        #endregion Constructors

        #region Interface Methods

        /// <summary>
        /// Element names here must match the XPath names in InitializeOptions; the property
        /// JdfSchema is written as element "JDFSchema", and both methods use that spelling.
        /// </summary>
        public string GetOptionsXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlNode node = doc.CreateNode(XmlNodeType.Element, "PrinterOptions", "");
            doc.AppendChild(node);

            node = doc.CreateNode(XmlNodeType.Element, "UseAgent", "");
            // bool.ToString gives "True" or "False", which Convert.ToBoolean in InitializeOptions
            // parses without regard to case, so the value round-trips.
            node.InnerText = this.UseAgent.ToString();
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateNode(XmlNodeType.Element, "XRXVersion", "");
            node.InnerText = this.XRXVersion;
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateNode(XmlNodeType.Element, "JDFSchema", "");
            node.InnerText = this.JdfSchema;
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateNode(XmlNodeType.Element, "XPIFDTD", "");
            node.InnerText = this.XPIFDTD;
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateNode(XmlNodeType.Element, "PublicationWeight", "");
            node.InnerText = this.PublicationWeight;
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateNode(XmlNodeType.Element, "Drilled", "");
            node.InnerText = this.Drilled.ToString();
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateNode(XmlNodeType.Element, "HoleType", "");
            node.InnerText = this.HoleType;
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateNode(XmlNodeType.Element, "CoverWeight", "");
            node.InnerText = this.CoverWeight;
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateNode(XmlNodeType.Element, "TabWeight", "");
            node.InnerText = this.TabWeight;
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateNode(XmlNodeType.Element, "TabColor", "");
            node.InnerText = this.TabColor;
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateNode(XmlNodeType.Element, "TabCut", "");
            node.InnerText = this.TabCut;
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateNode(XmlNodeType.Element, "TabWidth", "");
            node.InnerText = this.TabWidth;
            doc.DocumentElement.AppendChild(node);

            node = doc.CreateNode(XmlNodeType.Element, "SlipWeight", "");
            node.InnerText = this.SlipWeight;
            doc.DocumentElement.AppendChild(node);

            // OuterXml has no XML declaration, only the PrinterOptions element and its thirteen
            // children.
            return doc.OuterXml;
        }

        /// <summary>
        /// Method to initialize the Options
        /// </summary>
        /// <param name="strOptionsXml"></param>
        public void InitializeOptions(string strOptionsXml)
        {
            XmlDocument doc = new XmlDocument();

            // Null or empty input returns before parsing, so all current values, including the
            // UseAgent default of true, stay as they are.
            if (string.IsNullOrEmpty(strOptionsXml))
                return;
            else
                doc.LoadXml(strOptionsXml);


            // "//Name" matches an element of that name at any depth, not only directly under the
            // root. If the name appears more than once, the first one in document order wins. A
            // missing element leaves the property unchanged, so a second call merges into earlier
            // values rather than resetting them.
            if (doc.SelectSingleNode("//UseAgent") != null)
                this.UseAgent = System.Convert.ToBoolean(doc.SelectSingleNode("//UseAgent").InnerText);

            if (doc.SelectSingleNode("//XRXVersion") != null)
                this.XRXVersion = doc.SelectSingleNode("//XRXVersion").InnerText;

            if (doc.SelectSingleNode("//JDFSchema") != null)
                this.JdfSchema = doc.SelectSingleNode("//JDFSchema").InnerText;

            if (doc.SelectSingleNode("//XPIFDTD") != null)
                this.XPIFDTD = doc.SelectSingleNode("//XPIFDTD").InnerText;
            
            if (doc.SelectSingleNode("//PublicationWeight") != null)
                this.PublicationWeight = doc.SelectSingleNode("//PublicationWeight").InnerText;

            if (doc.SelectSingleNode("//Drilled") != null)
            {
                try
                {
                    // Wrapped so that unparsable text sets Drilled to false instead of throwing;
                    // for example "yes" yields false, while "TRUE" yields true.
                    this.Drilled = System.Convert.ToBoolean(doc.SelectSingleNode("//Drilled").InnerText);
                }
                catch
                {
                    this.Drilled = false;
                }
            }
            if (doc.SelectSingleNode("//HoleType") != null)
                this.HoleType = doc.SelectSingleNode("//HoleType").InnerText;

            if (doc.SelectSingleNode("//CoverWeight") != null)
                this.CoverWeight = doc.SelectSingleNode("//CoverWeight").InnerText;

            // The read order differs from the write order in GetOptionsXml; this does not matter,
            // because each element is looked up independently by name.
            if (doc.SelectSingleNode("//SlipWeight") != null)
                this.SlipWeight = doc.SelectSingleNode("//SlipWeight").InnerText;

            if (doc.SelectSingleNode("//TabWeight") != null)
                this.TabWeight = doc.SelectSingleNode("//TabWeight").InnerText;
            
            if (doc.SelectSingleNode("//TabWidth") != null)
                this.TabWidth = doc.SelectSingleNode("//TabWidth").InnerText;

            if (doc.SelectSingleNode("//TabColor") != null)
                this.TabColor = doc.SelectSingleNode("//TabColor").InnerText;

            if (doc.SelectSingleNode("//TabCut") != null)
                this.TabCut = doc.SelectSingleNode("//TabCut").InnerText;

            
        }
        #endregion Interface Methods
    }
}
