/*
 * Static helpers that read text, boolean and integer values from XML nodes, found by XPath or by
 * attribute name, and that create attributes and child elements. Most failures become defaults or
 * null instead of exceptions.
 */
using System;
using System.Linq;
using System.Xml;

namespace VELTATIA.TRS.Common.Core.Logic.ValidationEngine
{
    public class XmlFunctions
    {
        /// <summary>
        /// Get the inner text of the xml node
        /// </summary>
        /// <param name="node">the parent node</param>
        /// <param name="xPath">x path</param>
        public static string GetTextNodeValue(XmlNode node, string xPath)
        {
            // A node that is not found gives an empty string. InnerText joins the text of all
            // descendants, not only direct text.
            XmlNode databaseNode = node.SelectSingleNode(xPath);
            if (databaseNode != null)
            {
                return databaseNode.InnerText;
            }
            else
                return string.Empty;
        }
        /// <summary>
        /// Get the boolean value of the xml node
        /// </summary>
        /// <param name="node">the parent node</param>
        /// <param name="xPath">x path</param>
        public static Boolean GetBooleanNodeValue(XmlNode node, string xPath)
        {
            string value = GetTextNodeValue(node, xPath);
            Boolean result = false;
            // A failed parse leaves false. TryParse accepts "true" or "false" in any case, so "1"
            // or "yes" read as false.
            Boolean.TryParse(value, out result);
            return result;
        }
        /// <summary>
        /// Get the attribute value of the xml node
        /// </summary>
        public static string GetTextAttributeValue(XmlNode node, string attributeName)
        {
            string retValue = string.Empty;
            try
            {
                // A null node gives an empty string. An element without the attribute gives null
                // through ?.Value. A node with no attribute collection throws inside the try, and
                // the empty string is kept.
                if (node != null)
                {
                    retValue = node.Attributes[attributeName]?.Value;
                }
            }
            catch { }
            return retValue;
        }
        public static Boolean GetBooleanAttributeValue(XmlNode node, string name)
        {
            string value = GetTextAttributeValue(node, name);
            Boolean result = false;
            Boolean.TryParse(value, out result);
            return result;
        }
        public static int GetIntAttributeValue(XmlNode node, string name)
        {
            string value = GetTextAttributeValue(node, name);
            int result = 0;
            // Missing or non-integer text, such as "1.5", gives 0.
            int.TryParse(value, out result);
            return result;
        }

        public static XmlAttribute CreateAttribute(XmlNode node, string name, string value)
        {
            XmlAttribute retNode = null;
            try
            {
                // The attribute is created in the node's owner document. Appending it replaces any
                // existing attribute with the same name.
                retNode = node.OwnerDocument.CreateAttribute(name);
                retNode.Value = value;
                node.Attributes.Append(retNode);
            }
            catch (Exception)
            {
                // Returns null if creation failed, or the detached attribute if only the append
                // failed.
                return retNode;
            }
            return retNode;
        }
        public static XmlNode CreateNode(XmlNode node, string name)
        {
            XmlNode retNode = null;
            try
            {
                // The new element is added as the last child. On any failure, null or the
                // unattached element is returned.
                retNode = node.OwnerDocument.CreateElement(name);
                node.AppendChild(retNode);
            }
            catch (Exception)
            {
                return retNode;
            }
            return retNode;
        }

    }

}
