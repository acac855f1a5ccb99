using System;
using System.Linq;
using System.Xml.Linq;

namespace VELTATIA.TRS.Viewer.Ectd4.Logic
{
    /// <summary>
    /// Reads eCTD 4 message elements by local name, whatever namespace the message declares.
    /// </summary>
    public static class XElementExtensions
    {
        public static string GetXmlNodeName(this XElement element)
        {
            return element?.Name.LocalName ?? string.Empty;
        }

        /// <summary>
        /// The value of the element's attribute of that local name; empty when the element or the
        /// attribute is missing.
        /// </summary>
        public static string GetAttributeValueInXmlNode(this XElement element, string attributeName)
        {
            var attribute = element?.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, attributeName, StringComparison.Ordinal));
            return attribute?.Value ?? string.Empty;
        }
    }
}
