/*
 * Describes CTD publishing options as string properties, with printer settings held in a nested
 * AutoPrinterOptions object. It maps option names onto XML paths parent/CtdOptions/name or
 * parent/CtdOptions/PrinterOptions/name. Lookup and creation try the CtdOptions level first, then
 * the printer level, and an optional container name limits which level is used.
 */
using System;
using System.Xml;

namespace VELTATIA.TRS.Job.Logic.Automation
{
    public class AutoCtdOptions
    {
        /// <summary>
        /// Element name of this level in the XML, and the value a caller passes as
        /// selectedContainer to restrict work to this level.
        /// </summary>
        public static readonly String ContainerName = "CtdOptions";

        public AutoCtdOptions()
        {
            PrinterOptions = new AutoPrinterOptions();
        }

        public string Priority { get; set; }
        public string Printer { get; set; }
        public string PrinterUnit { get; set; }
        public string AttributeMapping { get; set; }
        public string PDFOnly { get; set; }
        public string TabsOnly { get; set; }
        public string ExcludeSpecialSheets { get; set; }
        public string Plex { get; set; }
        public AutoPrinterOptions PrinterOptions { get; set; }

        /// <summary>
        /// With selectedContainer "CtdOptions" only the first lookup can succeed, because the
        /// printer level rejects other container names. With "PrinterOptions" the first lookup is
        /// skipped. With none, both levels are tried in order.
        /// </summary>
        public System.Xml.XmlNode GetXmlNode(XmlDocument xmlDocument, string name, string parentName, string selectedContainer)
        {
            var node = ((!string.IsNullOrEmpty(selectedContainer) && !string.Equals(ContainerName, selectedContainer))) ? null :
              xmlDocument.SelectSingleNode(parentName + "/" + ContainerName + "/" + name);
            if (node != null)
                return node;
            else
                return this.PrinterOptions.GetXmlNode(xmlDocument, name, parentName + "/" + ContainerName, selectedContainer);
        }

        /// <summary>
        /// The name is matched case-insensitively against this object's declared properties first.
        /// "Plex" is created under parentPath/CtdOptions, while "TabColor" falls through to
        /// parentPath/CtdOptions/PrinterOptions.
        /// </summary>
        public XmlNode CreateNewNode(XmlDocument xmlDocument, string name, string value, string parentPath, string selectedContainer)
        {
            var node = AutoPublishingOptionsUtil.CreateNewNode(this, ContainerName, xmlDocument, name, value, parentPath, selectedContainer);
            if (node != null)
                return node;
            else
                return AutoPublishingOptionsUtil.CreateNewNode(this.PrinterOptions, AutoPrinterOptions.ContainerName, xmlDocument, name, value, parentPath + "/" + ContainerName, selectedContainer);
        }
    }

    public class AutoPrinterOptions
    {
        public static readonly String ContainerName = "PrinterOptions";

        public AutoPrinterOptions()
        {

        }

        public string UseAgent { get; set; }
        public string XRXVersion { get; set; }
        public string XPIFDTD { get; set; }
        public string JDFSchema { get; set; }
        public string PublicationWeight { get; set; }
        public string Drilled { get; set; }
        public string HoleType { get; set; }
        public string CoverWeight { get; set; }
        public string TabWidth { get; set; }
        public string TabCut { get; set; }
        public string TabColor { get; set; }
        public string SlipWeight { get; set; }
        public string TabWeight { get; set; }

        /// <summary>
        /// Returns null when another container is selected or when no element exists at
        /// parentName/PrinterOptions/name.
        /// </summary>
        public XmlNode GetXmlNode(XmlDocument xmlDocument, string name, string parentName, string selectedContainer)
        {
            return ((!string.IsNullOrEmpty(selectedContainer) && !string.Equals(ContainerName, selectedContainer))) ? null :
              xmlDocument.SelectSingleNode(parentName + "/" + ContainerName + "/" + name);
        }
    }
}
