/*
 * Edits the license's XML document in memory: finds or creates a module element under
 * product-info, finds or creates a feature element under it, and sets its enabled and options
 * attributes. Nothing is persisted here; LicenseService saves the file and reloads it after each
 * call.
 */
using System.Xml;
using GARVANEX.License.Implementation;

namespace VELTATIA.TRS.Common.Core.Utility
{
    public class LicenseUtility : License
    {
        public LicenseUtility() : base() { }

        /// <summary>
        /// Creates the module and the feature if missing, otherwise overwrites enabled and options.
        /// Does nothing when the document lacks /velvovo-license-file/product-info.
        /// </summary>
        public void UpdateFeatureSupported(string module, string feature, bool enable, string option)
        {
            XmlNode nodeProductInfo = LicenseDocument.SelectSingleNode("/velvovo-license-file/product-info");
            if (nodeProductInfo == null) return;

            // XPath attribute equality is case-sensitive, so module names must match exactly, and
            // a missing module is created.
            XmlNode nodeModule = nodeProductInfo.SelectSingleNode(string.Format("module[@name=\"{0}\"]", module));
            if (nodeModule == null)
            {
                nodeModule = LicenseDocument.CreateElement("module");
                XmlAttribute attbute = LicenseDocument.CreateAttribute("name");
                attbute.InnerText = module;
                nodeModule.Attributes.Append(attbute);
                nodeProductInfo.AppendChild(nodeModule);
            }

            XmlNode nodeFeature = null;
            foreach (XmlNode node in nodeModule.SelectNodes("feature"))
            {
                // Feature names match case-insensitively, and the first match wins.
                if (string.Compare(node.Attributes["name"].InnerText, feature, true) == 0)
                {
                    nodeFeature = node;
                    break;
                }
            }
            if (nodeFeature == null)
            {
                nodeFeature = LicenseDocument.CreateElement("feature");

                XmlAttribute attbute = LicenseDocument.CreateAttribute("name");
                attbute.InnerText = feature;
                nodeFeature.Attributes.Append(attbute);

                attbute = LicenseDocument.CreateAttribute("enabled");
                attbute.InnerText = enable ? "True" : "False";
                nodeFeature.Attributes.Append(attbute);

                attbute = LicenseDocument.CreateAttribute("options");
                attbute.InnerText = option == null ? string.Empty : option;
                nodeFeature.Attributes.Append(attbute);

                nodeModule.AppendChild(nodeFeature);
            }
            else
            {
                // Existing features must already carry enabled and options attributes; a null
                // option is stored as an empty string.
                nodeFeature.Attributes["enabled"].InnerText = enable ? "True" : "False";
                nodeFeature.Attributes["options"].InnerText = option == null ? string.Empty : option;
            }
        }


    }
}
