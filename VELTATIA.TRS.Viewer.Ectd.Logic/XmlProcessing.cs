/*
 * Runs XPath queries on LINQ to XML elements whose document may declare a default namespace.
 * ValidateSource accepts only an XDocument and calls InitializeNamespace, which maps the prefix
 * "ns" to the root's xmlns value. When that map exists, each query helper rewrites its path
 * through GetPathWithNamespace to add the prefix to every step; otherwise the path runs unchanged.
 * The map is instance state, so every query follows the document most recently initialized.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Collections;
using System.Xml.XPath;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;

namespace VELTATIA.TRS.Viewer.Ectd.Logic
{
    public class XmlProcessing
    {
        /// <summary>
        /// Null means the current document has no default namespace and paths are used as given.
        /// </summary>
        protected XmlNamespaceManager _nsmgr = null;
        protected readonly string _prefix = "ns";


        /// <summary>
        /// Returns null rather than an empty sequence when the parent is null.
        /// </summary>
        protected virtual IEnumerable<XElement> GetXmlNodes(XElement parentXmlNode, string xPath)
        {
            if (parentXmlNode == null)
            {
                return null;
            }

            IEnumerable<XElement> elements = null;
            if (_nsmgr != null)
            {
                elements = parentXmlNode.XPathSelectElements(GetPathWithNamespace(xPath), _nsmgr);
            }
            else
            {
                elements = parentXmlNode.XPathSelectElements(xPath);
            }
            return elements;
        }

        /// <summary>
        /// Adds the prefix to every step, e.g. "a/b" gives "ns:a/ns:b", "/a/b" gives "/ns:a/ns:b"
        /// and "//a/b" gives "//ns:a/ns:b". A bare "//" is returned unchanged.
        /// </summary>
        protected virtual string GetPathWithNamespace(string xPath)
        {
            string pathWithNamespace = string.Format("/{0}:", _prefix);
            if (xPath.StartsWith("//") && xPath.Trim().Length == 2)
            {
                return xPath;
            }
            if (xPath.StartsWith("//"))
            {
                // The leading "//" is first reduced to one slash so the replace adds a single prefix,
                // later "//" steps are kept, and the leading slash is then put back.
                xPath = xPath.Substring(1).Replace("/", pathWithNamespace).Replace(pathWithNamespace + pathWithNamespace, "/" + pathWithNamespace);
                xPath = "/" + xPath;
            }
            else if (!xPath.StartsWith("/"))
            {
                xPath = xPath.Replace("/", pathWithNamespace);
                xPath = _prefix + ":" + xPath;
            }
            else
            {
                xPath = xPath.Replace("/", pathWithNamespace);
            }
            return xPath;
        }

        /// <summary>
        /// An empty path returns the parent's own text. Otherwise only the first match is read, and
        /// no match gives an empty string.
        /// </summary>
        protected virtual string GetXmlNodeText(XElement parentXmlNode, string xPath)
        {
            if (parentXmlNode == null)
            {
                return string.Empty;
            }

            if (xPath.Length == 0)
            {
                return parentXmlNode.Value;
            }

            XElement element = null;
            if (_nsmgr != null)
            {
                element = parentXmlNode.XPathSelectElement(GetPathWithNamespace(xPath), _nsmgr);
            }
            else
            {
                element = parentXmlNode.XPathSelectElement(xPath);
            }

            if (element == null)
            {
                return string.Empty;
            }

            return element.Value;

        }

        /// <summary>
        /// An empty path reads the attribute from the parent itself instead of querying a child.
        /// </summary>
        protected virtual string GetXmlNodeAttribute(XElement parentXmlNode, string xPath, string attributeName)
        {
            if (parentXmlNode == null)
            {
                return string.Empty;
            }
            XElement element = null;
            if (xPath.Length == 0)
            {
                element = parentXmlNode;
            }
            else
            {
                if (_nsmgr != null)
                {
                    element = parentXmlNode.XPathSelectElement(GetPathWithNamespace(xPath), _nsmgr);
                }
                else
                {
                    element = parentXmlNode.XPathSelectElement(xPath);
                }
            }

            if (element == null)
            {
                return string.Empty;
            }

            return element.GetAttributeValueInXmlNode(attributeName);
        }

        protected virtual string GetXmlNodeAttribute(XElement node, string attributeName)
        {
            return node.GetAttributeValueInXmlNode(attributeName);
        }

        /// <summary>
        /// The namespace map is cleared before the check, so a document without a default namespace
        /// drops the previous document's prefix. A null document leaves the existing state as it
        /// is.
        /// </summary>
        protected void InitializeNamespace(XDocument xmlDoc)
        {
            if (xmlDoc != null)
            {
                _nsmgr = null;
                string targetNamespace = this.TargetNamespace(xmlDoc);
                if (xmlDoc.Root != null && !string.IsNullOrEmpty(targetNamespace))
                {
                    // The reader is used only for its name table.
                    XmlReader reader = xmlDoc.CreateReader();
                    _nsmgr = new XmlNamespaceManager(reader.NameTable);
                    _nsmgr.AddNamespace(_prefix, targetNamespace);
                }
            }
        }

        /// <summary>
        /// Reads only the default xmlns declaration on the root, so a root whose namespace comes
        /// from a prefixed declaration yields null and its paths are not rewritten.
        /// </summary>
        protected virtual string TargetNamespace(XDocument xmlDoc)
        {
            if (xmlDoc == null || xmlDoc.Root == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(xmlDoc.Root.Name.NamespaceName))
            {
                return null;
            }

            XAttribute xNameSpace = xmlDoc.Root.Attribute(XName.Get("xmlns"));
            return xNameSpace?.Value;
        }

        /// <summary>
        /// Any source other than an XDocument returns false and leaves the namespace state
        /// untouched.
        /// </summary>
        protected virtual bool ValidateSource(object source)
        {
            bool validateSource = false;
            if (source is XDocument)
            {
                validateSource = true;
                this.InitializeNamespace(source as XDocument);
            }
            return validateSource;
        }
    }
}
