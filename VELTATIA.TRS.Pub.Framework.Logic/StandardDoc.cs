/*
 * Builds an in-memory XML description of a publication. The constructor creates a Publication root
 * with default attributes and nine empty section elements. The section properties find those
 * elements again by XPath, and the Create methods append keyed child elements to them. Most keys
 * are one more than the section's current child count and are returned as strings. Other records
 * link to those keys: a DmsVersion stores a DmsDocument key and a DmsRendition stores a DmsVersion
 * key, so documents are created before versions and versions before renditions.
 */
using System;
using VELTATIA.TRS.Pub.Framework.Interface;

using System.Xml;

namespace VELTATIA.TRS.Pub.Framework.Logic
{
    public class StandardDoc : IStandardDoc
    {
		/// <summary>
		/// The document is created once in the constructor, and the getter exposes that same
		/// instance, so edits made through it change what every section property and Create method
		/// sees.
		/// </summary>
		private XmlDocument _xmlDoc;
		public XmlDocument XmlDoc
		{
			get { return _xmlDoc; }
		}

        /// <summary>
        /// Zero doubles as the not-yet-counted marker; see NodesCount.
        /// </summary>
        private int _nodesCount = 0;

        public StandardDoc()
		{
			CreateStandardTemplate();
		}

		#region Properties

		/// <summary>
		/// Each section property runs an XPath query on every read rather than caching the element;
		/// the constructor creates every element these queries look for.
		/// </summary>
		public XmlNode CoverPagesNode
		{
			get { return _xmlDoc.SelectSingleNode("/Publication/CoverPages"); }
		}

		public XmlNode DocumentsNode
		{
			get { return _xmlDoc.SelectSingleNode("/Publication/Documents"); }
		}

		public XmlNode DmsDocumentsNode
		{
			get { return _xmlDoc.SelectSingleNode("/Publication/DmsDocuments"); }
		}

		public XmlNode DmsVersionsNode
		{
			get { return _xmlDoc.SelectSingleNode("/Publication/DmsVersions"); }
		}

		public XmlNode DmsRenditionsNode
		{
			get { return _xmlDoc.SelectSingleNode("/Publication/DmsRenditions"); }
		}

		public int NodesCount
		{
			get 
            {
                // Because zero marks not-yet-counted, a document with no Node elements is queried
                // again on every read. Once a nonzero count is stored, it is returned unchanged
                // even if Node elements are added later. The //Node path counts Node elements at
                // any depth, not only direct children of Nodes.
                if (_nodesCount == 0)
                    _nodesCount = _xmlDoc.SelectNodes("//Node").Count; 
                
                return _nodesCount;
            }
		}

		public XmlNode NodesNode
		{
			get { return _xmlDoc.SelectSingleNode("/Publication/Nodes"); }
		}

		public XmlNode PublicationNode
		{
			get { return _xmlDoc.SelectSingleNode("/Publication"); }
		}
    
		public XmlNode TemplatesNode
		{
			get { return _xmlDoc.SelectSingleNode("/Publication/Templates"); }
		}

        public XmlNode TOCsNode
        {
            get { return _xmlDoc.SelectSingleNode("/Publication/TOCs"); }
        }

		public XmlNode VolumesNode
		{
			get { return _xmlDoc.SelectSingleNode("/Publication/Volumes"); }
		}
		#endregion

		/// <summary>
		/// Builds the skeleton: the Publication root with its attribute defaults, then the nine
		/// empty section elements that the section properties look up by path.
		/// </summary>
		private void CreateStandardTemplate()
		{
			_xmlDoc = new XmlDocument();

			// create root node
			XmlNode pubNode = _xmlDoc.CreateNode(XmlNodeType.Element, "Publication", "");
			_xmlDoc.AppendChild(pubNode);
			CreateAttribute(pubNode, "pubType", "");
			CreateAttribute(pubNode, "product", "");
			CreateAttribute(pubNode, "category", "");
			CreateAttribute(pubNode, "name", "");
			CreateAttribute(pubNode, "volumeSize", "");
			CreateAttribute(pubNode, "paperSize", "");
			CreateAttribute(pubNode, "paperWidth", "");
			CreateAttribute(pubNode, "paperHeight", "");
			CreateAttribute(pubNode, "paperUnit", "");
			CreateAttribute(pubNode, "outputType", "");
			// Key attributes default to "-1". Generated keys start at "1", so "-1" never equals a
			// key made by the Create methods.
			CreateAttribute(pubNode, "masterPageKey", "-1");
			CreateAttribute(pubNode, "coverPageKey", "-1");
			CreateAttribute(pubNode, "tabTemplateKey", "-1");
			CreateAttribute(pubNode, "tabMasterPageKey", "-1");
			// Flags default to the lowercase string "false".
			CreateAttribute(pubNode, "tabIsFaceOut", "false");
			CreateAttribute(pubNode, "tabUseNodeNumber", "false");
			CreateAttribute(pubNode, "xRefFont", "");
			CreateAttribute(pubNode, "xRefFormatString", "");
			CreateAttribute(pubNode, "xRefPattern", "");
			CreateAttribute(pubNode, "xRefMargin", "");
            CreateAttribute(pubNode, "xRefAddSuperScript", "false");
            CreateAttribute(pubNode, "xRefNoStampIfInSameVol", "false");
            CreateAttribute(pubNode, "outputLocation", "");
            CreateAttribute(pubNode, "tocLocation", "");
            CreateAttribute(pubNode, "tocLocationKey", "");
            CreateAttribute(pubNode, "outputLocationKey", "");


			// create nodes node
			XmlNode childNode = _xmlDoc.CreateNode(XmlNodeType.Element, "Nodes", "");
			// Sections are appended in this order, so this is their order in the document.
			pubNode.AppendChild(childNode);

			// create volume node
			childNode = _xmlDoc.CreateNode(XmlNodeType.Element, "Volumes", "");
			pubNode.AppendChild(childNode);

			// create documents node
			childNode = _xmlDoc.CreateNode(XmlNodeType.Element, "Documents", "");
			pubNode.AppendChild(childNode);

            // create dms documents node
            childNode = _xmlDoc.CreateNode(XmlNodeType.Element, "DmsDocuments", "");
            pubNode.AppendChild(childNode);

            // create dms versions node
            childNode = _xmlDoc.CreateNode(XmlNodeType.Element, "DmsVersions", "");
            pubNode.AppendChild(childNode);

            // create dms renditions node
            childNode = _xmlDoc.CreateNode(XmlNodeType.Element, "DmsRenditions", "");
            pubNode.AppendChild(childNode);

			// create templates node
			childNode = _xmlDoc.CreateNode(XmlNodeType.Element, "Templates", "");
			pubNode.AppendChild(childNode);

			// create cover page node
			childNode = _xmlDoc.CreateNode(XmlNodeType.Element, "CoverPages", "");
			pubNode.AppendChild(childNode);

            // create tocs node
            childNode = _xmlDoc.CreateNode(XmlNodeType.Element, "TOCs", "");
            pubNode.AppendChild(childNode);
		}

		/// <summary>
		/// The attribute is created by _xmlDoc, so standardNode must belong to that same document;
		/// XmlAttributeCollection.Append throws ArgumentException for a node from another
		/// XmlDocument. Appending a name that is already present replaces the existing attribute.
		/// </summary>
		public void CreateAttribute(XmlNode standardNode, string attrName, string attrValue)
		{
			XmlAttribute attr = _xmlDoc.CreateAttribute(attrName);
			attr.Value = attrValue;
			standardNode.Attributes.Append(attr);
		}

        /// <summary>
        /// The key is one more than the current number of Document elements: with two present, the
        /// new key is "3". The key is computed before the element is appended, and the returned
        /// string is that key read back from the new node. All other values are stored as given.
        /// </summary>
        public string CreateDocument(string dms, string volume, string fileID, string contentType, string referencePath, string bindVersion, string pageCount, string createDate, string updateDate)
        {
            XmlNode docNode = _xmlDoc.CreateNode(XmlNodeType.Element, "Document", "");
            CreateAttribute(docNode, "key", Convert.ToString(DocumentsNode.ChildNodes.Count + 1));
            CreateAttribute(docNode, "dms", dms);
            CreateAttribute(docNode, "volume", volume);
            CreateAttribute(docNode, "fileID", fileID);
            CreateAttribute(docNode, "contentType", contentType);
            CreateAttribute(docNode, "referencePath", referencePath);
            CreateAttribute(docNode, "bindVersion", bindVersion);
            CreateAttribute(docNode, "pageCount", pageCount);
            CreateAttribute(docNode, "createDate", createDate);
            CreateAttribute(docNode, "updateDate", updateDate);

            DocumentsNode.AppendChild(docNode);
            return docNode.Attributes["key"].Value;
        }

        public string CreateDmsDocument(string dms, string volume, string fileID, string referencePath, string createDate)
        {
            XmlNode docNode = _xmlDoc.CreateNode(XmlNodeType.Element, "DmsDocument", "");
            CreateAttribute(docNode, "key", Convert.ToString(DmsDocumentsNode.ChildNodes.Count + 1));
            // This element uses capitalized attribute names such as Dms and InitialId, unlike the
            // camelCase names on Document, so readers must match these exact names.
            CreateAttribute(docNode, "Dms", dms);
            CreateAttribute(docNode, "Volume", volume);
            CreateAttribute(docNode, "InitialId", fileID);
            CreateAttribute(docNode, "ReferencePath", referencePath);
            CreateAttribute(docNode, "CreationDate", createDate);

            DmsDocumentsNode.AppendChild(docNode);
            return docNode.Attributes["key"].Value;
        }

        public string CreateDmsVersion(string dmsDocumentKey, string versionId, string versionLabel, string updatedDate)
        {
            XmlNode docNode = _xmlDoc.CreateNode(XmlNodeType.Element, "DmsVersion", "");
            CreateAttribute(docNode, "key", Convert.ToString(DmsVersionsNode.ChildNodes.Count + 1));
            // dmsDocumentKey is stored as given and is not checked against the DmsDocuments
            // section; pass a key returned by CreateDmsDocument so the version links to an
            // existing document.
            CreateAttribute(docNode, "DmsDocumentKey", dmsDocumentKey);
            CreateAttribute(docNode, "VersionId", versionId);
            CreateAttribute(docNode, "VersionLabel", versionLabel);
            CreateAttribute(docNode, "UpdatedDate", updatedDate);

            DmsVersionsNode.AppendChild(docNode);
            return docNode.Attributes["key"].Value;
        }

        /// <summary>
        /// Unlike the other Create methods, this overload takes the key from the caller, so whether
        /// keys are unique among DmsRendition elements depends on the ids supplied.
        /// </summary>
        public string CreateDmsRendition(string dmsVersionKey, string contentType, string pageCount, string isPrimaryRendition, string id)
        {
            XmlNode docNode = _xmlDoc.CreateNode(XmlNodeType.Element, "DmsRendition", "");
            CreateAttribute(docNode, "key", id);
            CreateAttribute(docNode, "DmsVersionKey", dmsVersionKey);
            CreateAttribute(docNode, "ContentType", contentType);
            CreateAttribute(docNode, "PageCount", pageCount);
            CreateAttribute(docNode, "IsPrimaryRendition", isPrimaryRendition);

            DmsRenditionsNode.AppendChild(docNode);
            return docNode.Attributes["key"].Value;
        }

        public string CreateDmsRendition(string dmsVersionKey, string contentType, string pageCount, string isPrimaryRendition)
        {
            // Derives the key as one more than the current DmsRendition count, for example "4"
            // when three exist, then delegates to the explicit-id overload.
            return CreateDmsRendition(dmsVersionKey, contentType, pageCount, isPrimaryRendition, Convert.ToString(DmsRenditionsNode.ChildNodes.Count + 1));

        }

        public string CreateVolume(string name, string isLocked, string coverPageKey, string masterPageKey, string outputLocationKey)
        {
            XmlNode volNode = _xmlDoc.CreateNode(XmlNodeType.Element, "Volume", "");
            CreateAttribute(volNode, "key", Convert.ToString(VolumesNode.ChildNodes.Count + 1));
            CreateAttribute(volNode, "name", name);
            CreateAttribute(volNode, "isLocked", isLocked);
            CreateAttribute(volNode, "coverPageKey", coverPageKey);
            CreateAttribute(volNode, "masterPageKey", masterPageKey);
			CreateAttribute(volNode, "outputLocationKey", outputLocationKey);

			VolumesNode.AppendChild(volNode);

            return volNode.Attributes["key"].Value;
        }

        /// <summary>
        /// The named volume must already exist: a name with no matching Volume element gives a null
        /// node, and reading its attributes then throws NullReferenceException.
        /// </summary>
        public string GetVolumeKey(string volumeName)
        {
            XmlNode volNode = _xmlDoc.SelectSingleNode(String.Format("/Publication/Volumes/Volume[@name='{0}']", volumeName));
            return volNode.Attributes["key"].Value;
        }

		/// <summary>
		/// Returns the new element rather than its key, so callers can change its attributes;
		/// documentKey starts at "-1".
		/// </summary>
		public XmlNode CreateTemplate(string name, string type)
		{
			XmlNode templateNode = _xmlDoc.CreateNode(XmlNodeType.Element, "Template", "");
			CreateAttribute(templateNode, "key", Convert.ToString(TemplatesNode.ChildNodes.Count + 1));
			CreateAttribute(templateNode, "name", name);
			CreateAttribute(templateNode, "type", type);
			CreateAttribute(templateNode, "documentKey", "-1");
        
			TemplatesNode.AppendChild(templateNode);

			return templateNode;
		}

        public XmlNode CreateCoverPage(bool countAsPage)
		{
			XmlNode coverPageNode = _xmlDoc.CreateNode(XmlNodeType.Element, "CoverPage", "");
			CreateAttribute(coverPageNode, "key", Convert.ToString(CoverPagesNode.ChildNodes.Count + 1));
			// bool.ToString gives the capitalized "True" or "False", unlike the lowercase "false"
			// defaults on the root.
			CreateAttribute(coverPageNode, "countAsPage", countAsPage.ToString());
            CreateAttribute(coverPageNode, "masterPageKey", "-1");
            CreateAttribute(coverPageNode, "documentKey", "-1");

			CoverPagesNode.AppendChild(coverPageNode);

			return coverPageNode;
		}

        public XmlNode CreateTable(string tocType, string tableContentType, string tableMatchRules, string formatString, bool useNodeNumber)
        {
            // TOC elements get no key attribute, so they are identified only by their position and
            // their attributes.
            XmlNode tableNode = _xmlDoc.CreateNode(XmlNodeType.Element, "TOC", "");

            CreateAttribute(tableNode, "tocType", tocType);
            CreateAttribute(tableNode, "tableContentType", tableContentType);
            CreateAttribute(tableNode, "formatString", formatString);
            CreateAttribute(tableNode, "useNodeNumber", useNodeNumber.ToString());
            CreateAttribute(tableNode, "tocTemplateKey", "-1");
            CreateAttribute(tableNode, "masterPageKey", "-1");

            // An empty rules string leaves out the tableMatchRules attribute entirely rather than
            // storing an empty value, so readers must handle its absence.
            if (tableMatchRules != String.Empty)
            {
                CreateAttribute(tableNode, "tableMatchRules", tableMatchRules);
            }
            TOCsNode.AppendChild(tableNode);

            return tableNode;
        }
    }
}
