/*
 * Reads an eCTD index XML to find the regional XML path, derive a region name, and collect version
 * values from referenced XML files. XPaths and attribute names are virtual properties, so
 * subclasses can retarget them. GetRegionalName builds on GetRegionalXmlPathFromIndex.
 * GetElnerenVersions loads each referenced file through a loader supplied by the caller and reads
 * its version with GetDtdVersion, which searches depth-first for the first version attribute.
 * Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using log4net;
using System.Reflection;

using VELTATIA.TRS.eCTD.Core.Interface;

using VELTATIA.TRS.Common.Win.IO;


namespace VELTATIA.TRS.eCTD.Core.Base
{
    public class DataProcessor : IDataProcessor, IDisposable
    {
        #region Members

        private ILog _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public virtual string RegionalContainerNodeXPath { get; set; } = "m1-administrative-information-and-prescribing-information/leaf";
        public virtual string XlinkAttributeName { get; set; } = "xlink:href";
        public virtual IList<string> VersionAttributeNames { get; set; } = new List<string> { "dtd-version", "schema-version"};
        public virtual string ElnerenVersionXPath { get; set; } = "//leaf";
        public virtual string ElnerenDocumentElementName { get; set; } = "ectd:study";
        #endregion
        #region Public Methods

        /// <summary>
        /// Takes the first node matching the container XPath under the root and joins its href with
        /// the index file's directory. If the document, node or attribute is missing, the result is
        /// an empty string.
        /// </summary>
        public virtual string GetRegionalXmlPathFromIndex(XmlDocument indexXmlDocument, string indexXmlPath)
        {
            string regionalXmlPath = string.Empty;

            if (indexXmlDocument != null && indexXmlDocument.DocumentElement != null)
            {
                XmlNode regionalXmlNode = indexXmlDocument.DocumentElement.SelectSingleNode(RegionalContainerNodeXPath);

                if (regionalXmlNode?.Attributes != null && regionalXmlNode.Attributes[XlinkAttributeName] != null)
                {
                    string regionalXmlRelativePath = regionalXmlNode.Attributes[XlinkAttributeName].Value;
                    regionalXmlPath = Path.Combine(Path.GetDirectoryName(indexXmlPath), regionalXmlRelativePath);
                }
            }

            // Forward slashes from the href are turned into the platform separator.
            regionalXmlPath = regionalXmlPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            return regionalXmlPath;
        }

        /// <summary>
        /// The region name is the uppercased name of the regional file's directory. If the file
        /// name does not start with that name in lowercase, the part before its first hyphen is
        /// used instead. For example, "xx/us-regional.xml" gives "US", while "eu/eu-regional.xml"
        /// stays "EU".
        /// </summary>
        public virtual string GetRegionalName(XmlDocument indexXml, string indexXmlPath)
        {
            string regionName = string.Empty;

            string regionalXmlPath = GetRegionalXmlPathFromIndex(indexXml, indexXmlPath);

            if (!string.IsNullOrEmpty(regionalXmlPath))
            {
                regionalXmlPath = regionalXmlPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

                string directory = Path.GetDirectoryName(regionalXmlPath);
                int regionDirectoryStartIndex = directory.LastIndexOf(Path.DirectorySeparatorChar);

                // A directory with no separator gives -1 here, and the region name stays empty.
                if (regionDirectoryStartIndex >= 0 && regionDirectoryStartIndex < directory.Length)
                {
                    regionName = directory.Substring(regionDirectoryStartIndex + 1).ToUpper();
                }

                string regionalFileNameWithoutExtension = Path.GetFileNameWithoutExtension(regionalXmlPath);

                if (!string.IsNullOrEmpty(regionalFileNameWithoutExtension) && !string.IsNullOrEmpty(regionName))
                {
                    if (!regionalFileNameWithoutExtension.StartsWith(regionName.ToLower()))
                    {
                        int regionFileNameEndIndex = regionalFileNameWithoutExtension.IndexOf("-");

                        // A hyphen at position 0, or no hyphen at all, keeps the directory-based
                        // name.
                        if (regionFileNameEndIndex > 0)
                        {
                            regionName = regionalFileNameWithoutExtension.Substring(0, regionFileNameEndIndex).ToUpper();
                        }
                    }
                }
            }

            return regionName;
        }

        public virtual string GetDtdVersion(XmlDocument xmlDocument)
        {
            if (xmlDocument == null)
                throw new ArgumentNullException(nameof(xmlDocument));

            string dtdVersion = GetDtdVersionRecur(xmlDocument.DocumentElement);

            return dtdVersion;
        }

        /// <summary>
        /// Every match of the version XPath is checked, and matched attributes are mapped back to
        /// their element. Leaves under the m1 regional container are skipped, as are hrefs not
        /// ending in ".xml" (a case-sensitive check). Load failures are logged and skipped. Only
        /// documents whose root is named ElnerenDocumentElementName count. Empty versions are
        /// dropped and duplicates removed.
        /// </summary>
        public virtual IEnumerable<string> GetElnerenVersions(XmlDocument indexXmlDocument, string indexFilePath, Func<string, XmlDocument> loadElnerenXml)
        {
            List<string> dtdVersions = new List<string>();

            XmlNodeList leafNodes = indexXmlDocument.SelectNodes(ElnerenVersionXPath);

            foreach (object nodeOrAttribute in leafNodes)
            {
                XmlNode indexLeaf;

                if (nodeOrAttribute is XmlAttribute)
                {
                    indexLeaf = ((XmlAttribute)nodeOrAttribute).OwnerElement;
                }
                else
                {
                    indexLeaf = nodeOrAttribute as XmlNode;
                }

                if (indexLeaf?.Attributes != null && indexLeaf.Attributes[XlinkAttributeName] != null && indexLeaf.ParentNode.Name != "m1-administrative-information-and-prescribing-information")
                {
                    string elnerenFileRelativePath = indexLeaf.Attributes[XlinkAttributeName].Value;

                    string elnerenPath = Path.Combine(Path.GetDirectoryName(indexFilePath), elnerenFileRelativePath);

                    if (!elnerenPath.EndsWith(".xml"))
                    {
                        continue;
                    }

                    XmlDocument elnerenDocument = null;

                    try
                    {
                        elnerenDocument = loadElnerenXml(elnerenPath);
                    }
                    catch(Exception ex)
                    {
                        _log.Error($"Could not load elneren xml file. Path: {elnerenPath}", ex);
                        continue;
                    }

                    if (elnerenDocument != null)
                    {
                        if (elnerenDocument.DocumentElement.Name == ElnerenDocumentElementName)
                        {
                            string dtdVersion = GetDtdVersion(elnerenDocument);

                            if (!string.IsNullOrEmpty(dtdVersion))
                            {
                                dtdVersions.Add(dtdVersion);
                            }
                        }
                    }

                    
                }
            }
            
            return dtdVersions.Distinct();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// A pre-order depth-first search. Text nodes give an empty string. A node's own attributes
        /// are checked first, in document order, against VersionAttributeNames. Then its children
        /// are searched in order, and the first non-empty result wins. No match anywhere gives an
        /// empty string.
        /// </summary>
        protected virtual string GetDtdVersionRecur(XmlNode xmlNode)
        {
            if (xmlNode == null)
                throw new ArgumentNullException(nameof(xmlNode));

            if (xmlNode.NodeType == XmlNodeType.Text)
            {
                return string.Empty;
            }
            
            foreach (XmlAttribute attribute in xmlNode.Attributes?.Cast<XmlAttribute>() ?? Enumerable.Empty<XmlAttribute>())
            {
                if (VersionAttributeNames.Contains(attribute.Name))
                {
                    return attribute.Value;
                }
            }
            
            if (!xmlNode.HasChildNodes)
            {
                return string.Empty;
            }

            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                string childNodeVersion = GetDtdVersionRecur(childNode);

                if (childNodeVersion.Length > 0)
                {
                    return childNodeVersion;
                }
            }

            return string.Empty;
        }

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Nothing is held, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
            
        }

        #endregion
    }
}
