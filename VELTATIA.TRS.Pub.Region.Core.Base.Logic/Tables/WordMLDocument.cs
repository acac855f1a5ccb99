/*
 * Wraps a loaded WordprocessingML XmlDocument, works out which Word namespace it uses and
 * registers prefixes for it, then acts as the shared owner that the node wrappers go through.
 * InitializeWordMLDocument must run first, because it sets Document and NamespaceManager, which
 * every XPath query here and in the wrappers needs. Wrappers call GetChildElementWithType to find
 * or create a child element and get back an initialized wrapper, and GetAttributeWithName to find
 * or create an attribute. Reading through these helpers can therefore add elements and attributes
 * to the document. Tables and StyleIdList are computed on first access and cached.
 */
using System;
using Unity;
using System.Collections;
using System.Security.Cryptography;
using System.Xml;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	public class WordMLDocument
    {
        /// <summary>
        /// Holds the processor that GetWordXmlProcessor returns on first use. While the factory is
        /// unset, the WordXmlProcessor property returns null and tries again on each access.
        /// </summary>
        private WordXmlProcessor _wordXmlProcessor = null;
        /// <summary>
        /// Unity fills these factory properties when it builds this object. GetAllTables and
        /// GetChildElementWithType call them to create each wrapper, so on an instance made with
        /// new they stay null.
        /// </summary>
        [Dependency]
        public Func<WordXmlProcessor> GetWordXmlProcessor { get; set; }
        protected WordXmlProcessor WordXmlProcessor { get { if (_wordXmlProcessor is null && GetWordXmlProcessor is not null) _wordXmlProcessor = GetWordXmlProcessor(); return _wordXmlProcessor; } }
        [Dependency]
        public Func<WordMLTableNode> CreateWordMLTableNode { get; set; }
        /// <summary>
        /// GetChildElementWithType calls this with a wrapper type. The result must derive from
        /// WordMLNode, because the as cast yields null otherwise and Initialize is then called on
        /// null.
        /// </summary>
        [Dependency]
        public Func<Type, object> CreateInstance { get; set; }
        #region Properties

        /// <summary>
        /// XML Document file.
        /// </summary>
        public XmlDocument Document { get; set; } = null;

        /// <summary>
        /// Current URI of the Word namespace.
        /// </summary>
        public string CurrentWordUri { get; set; } = null;

        /// <summary>
        /// Word namespace manager (to be used when calling SelectNodes(...) and SelectSingleNode(...) methods of nodes).
        /// </summary>
        public XmlNamespaceManager NamespaceManager { get; set; } = null;

        /// <summary>
        /// Array of all tables in document.
        /// </summary>
        public WordMLTableNode[] Tables
        {
            get
            {
                // The array is built once on first access. Tables added to or removed from the XML
                // afterwards, or a later InitializeWordMLDocument call, do not refresh it.
                if (_tables == null)
                {
                    _tables = GetAllTables();
                }

                return _tables;
            }
        }
        #endregion

        #region Private variables

        /// <summary>
        /// Cache behind Tables; null until the first read.
        /// </summary>
        WordMLTableNode[] _tables = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public WordMLDocument()
        {
        }

        #endregion

        #region Method

        /// <summary>
        /// Initialize WordMLDocument object from an XML document.
        /// </summary>
        /// <param name="doc"></param>
        public void InitializeWordMLDocument(XmlDocument doc)
        {
            // Document must be set before GetWordNamespace runs, because that method reads it.
            Document = doc;

            // The manager shares the document's name table. The SelectNodes and SelectSingleNode
            // calls in these wrappers pass it so that the registered prefixes resolve.
            NamespaceManager = new XmlNamespaceManager(Document.NameTable);
            CurrentWordUri = GetWordNamespace();

            // The Word prefix is bound to whichever namespace was detected, so XPath written with
            // that prefix works for both the 2003 and the 2007 format.
            NamespaceManager.AddNamespace(WordXmlProcessor.WnsPref, CurrentWordUri);
            // A failure to register the auxiliary prefix is ignored, and only the Word prefix
            // stays registered. Queries that use the auxiliary prefix then fail with an
            // undefined-prefix error.
            try
            {
                NamespaceManager.AddNamespace(WordXmlProcessor.AuxNsPref, WordXmlProcessor.WordAuxNamespace);
            }
            catch { /* do nothing */ }
        }

        /// <summary>
        /// Gets the word namespace.
        /// </summary>
        /// <returns></returns>
        private string GetWordNamespace()
        {
            try
            {
                // First looks for a 2007-style root, meaning any element named document in the
                // OpenXml2007 namespace.
                XmlNodeList nodes = Document.GetElementsByTagName("document", WordXmlProcessor.OpenXml2007Namespace);

                if (nodes != null && nodes.Count > 0 && nodes[0] is not null)
                {
                    // Reads the attribute named by WordNamepspacePrefix from the first match. If
                    // that attribute is missing, GetNamedItem yields null, and the resulting
                    // exception is wrapped by the catch below.
                    string wnsUri = nodes[0].Attributes.GetNamedItem(WordXmlProcessor.WordNamepspacePrefix).Value;
                    if (wnsUri == WordXmlProcessor.OpenXml2007Namespace) return wnsUri;
                }
                else
                {
                    // When no such element exists, the attribute on the root element must equal
                    // the WordML 2003 namespace instead.
                    string wnsUri = Document.DocumentElement.GetAttribute(WordXmlProcessor.WordNamepspacePrefix);
                    if (wnsUri == WordXmlProcessor.WordMl2003Namespace) return wnsUri;
                }

                // Reached when the attribute holds any other namespace. Every failure, this one
                // included, surfaces as the single wrapped exception below.
                throw new Exception();
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot find a valid namespace... is this a valid Word XML document?", ex);
            }
        }

        /// <summary>
        /// Get all tables in document.
        /// </summary>
        /// <returns></returns>
        private WordMLTableNode[] GetAllTables()
        {
            // With Tag tbl, this selects every tbl descendant of the whole document in document
            // order, so tables nested inside cells become separate entries.
            string xpath = string.Format(".//{0}", string.Format("{0}:{1}", WordXmlProcessor.WnsPref, WordMLTableNode.Tag));
            XmlNodeList tables = Document.SelectNodes(xpath, NamespaceManager);

            // One wrapper is created per match; a document without tables yields an empty array,
            // not null.
            WordMLTableNode[] tbls = new WordMLTableNode[tables.Count];

            for (int i = 0; i < tables.Count; i++)
            {
                // Each wrapper comes from the injected factory and is bound to its node and to
                // this document before it is stored.
                tbls[i] = CreateWordMLTableNode();
                tbls[i].Initialize(tables[i], this);
            }

            return tbls;
        }

        /// <summary>
        /// Find child elements with Type, if not found, inserted it.
        /// </summary>
        /// <param name="node">Output</param>
        /// <param name="type"></param>
        /// <returns></returns>
        public object GetChildElementWithType(Type type, XmlNode node)
        {
            // Reads the type's static Tag property by reflection. Each wrapper subclass hides the
            // base Tag, which returns null, with its own element name.
            object element = type.GetProperty("Tag").GetValue(null, System.Reflection.BindingFlags.Static, null, null, System.Globalization.CultureInfo.CurrentCulture);

            // The .// axis finds the first matching descendant at any depth, not only a direct
            // child. For example, a paragraph lookup on a cell returns the first p anywhere below
            // that cell.
            XmlNode selectNode = node.SelectSingleNode(string.Format(".//{0}", string.Format("{0}:{1}", this.WordXmlProcessor.WnsPref, element.ToString())), NamespaceManager);
            if (selectNode is null)
            {
                // When nothing matches, an empty element is appended as the last child, in the
                // parent node's namespace rather than CurrentWordUri, so the lookup never comes
                // back empty.
                selectNode = node.AppendChild(Document.CreateElement(WordXmlProcessor.WnsPref, element.ToString()
                                                        , node.NamespaceURI));
            }

            // The wrapper is created by the injected factory and bound to the found or new element
            // and to this document.
            WordMLNode nodeObject = CreateInstance(type) as WordMLNode;
            nodeObject.Initialize(selectNode, this);
            return nodeObject;
        }



        /// <summary>
        /// Does the same find-or-append as the overload above, but with an explicit namespace and
        /// prefix. nsPrefix must be registered in NamespaceManager for the XPath to resolve.
        /// </summary>
        public object GetChildElementWithType(Type type, XmlNode node, string ns, string nsPrefix)
        {
            object element = type.GetProperty("Tag").GetValue(null, System.Reflection.BindingFlags.Static, null, null, System.Globalization.CultureInfo.CurrentCulture);

            XmlNode selectNode = node.SelectSingleNode(string.Format(".//{0}", string.Format("{0}:{1}", nsPrefix, element.ToString())), NamespaceManager);
            if (selectNode is null)
            {
                // A new element goes into the given namespace instead of the parent's.
                selectNode = node.AppendChild(Document.CreateElement(nsPrefix, element.ToString(), ns));
            }

            WordMLNode nodeObject = CreateInstance(type) as WordMLNode;
            nodeObject.Initialize(selectNode, this);
            return nodeObject;
        }

        /// <summary>
        /// Get node attribute value of WordXmlProcessor.WordMl2003Namespace by attribute name.
        /// </summary>
        /// <param name="node">Output</param>
        /// <param name="attribName"></param>
        /// <returns></returns>
        public XmlAttribute GetAttributeWithName(string attribName, XmlNode node)
        {
            // Looks up the attribute by local name in the WordML 2003 namespace, regardless of the
            // namespace detected at initialization.
            XmlAttribute attrib = node.Attributes[attribName, WordXmlProcessor.WordMl2003Namespace];
            if (attrib is null)
            {
                // A missing attribute is created empty and appended, so even a read through this
                // method adds the attribute to the document.
                attrib = node.Attributes.Append(Document.CreateAttribute(attribName, WordXmlProcessor.WordMl2003Namespace));
            }
            return attrib;
        }

        /// <summary>
        /// Works like the overload above, but a newly created attribute gets defaultValue as its
        /// text, so 0 becomes "0". An attribute that already exists keeps its value, even when that
        /// value is empty.
        /// </summary>
        public XmlAttribute GetAttributeWithName(string attribName, object defaultValue, XmlNode node)
        {
            XmlAttribute attrib = node.Attributes[attribName, WordXmlProcessor.WordMl2003Namespace];
            if (attrib is null)
            {
                attrib = node.Attributes.Append(Document.CreateAttribute(attribName, WordXmlProcessor.WordMl2003Namespace));
                attrib.Value = defaultValue.ToString();
            }
            return attrib;
        }

        /// <summary>
        /// Get node attribute value of specific namespace by attribute name.
        /// </summary>
        /// <param name="node">Output</param>
        /// <param name="attribName"></param>
        /// <returns></returns>
        public XmlAttribute GetAttributeWithName(string attribName, XmlNode node, string ns)
        {
            // Same find-or-create as the 2003 overloads, but in the namespace the caller supplies.
            XmlAttribute attrib = node.Attributes[attribName, ns];
            if (attrib is null)
            {
                attrib = node.Attributes.Append(Document.CreateAttribute(attribName, ns));
            }
            return attrib;
        }

        /// <summary>
        /// Find-or-create in the given namespace, writing defaultValue only when the attribute is
        /// newly created.
        /// </summary>
        public XmlAttribute GetAttributeWithName(string attribName, object defaultValue, XmlNode node, string ns)
        {
            XmlAttribute attrib = node.Attributes[attribName, ns];
            if (attrib is null)
            {
                attrib = node.Attributes.Append(Document.CreateAttribute(attribName, ns));
                attrib.Value = defaultValue.ToString();
            }
            return attrib;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the style id list that used in document.
        /// </summary>
        /// <value>
        /// The style id list.
        /// </value>
        public Hashtable StyleIdList
        {
            get
            {
                // The style map is built once on first access and not rebuilt after later edits.
                // If the document has no styles element, the style map is empty.
                if (_styleIdList == null)
                {
                    // Maps each lowercase style name, UI name and alias to that style's styleId.
                    _styleIdList = new System.Collections.Hashtable();
                    string xpath = string.Format(".//{0}", string.Format("{0}:styles", WordXmlProcessor.WnsPref));
                    // Only the first styles element in the document is read, and only its direct
                    // style children are used.
                    XmlNode stylesNode = Document.SelectSingleNode(xpath, NamespaceManager);
                    if (stylesNode is null) return _styleIdList;
                    xpath = string.Format("./{0}", string.Format("{0}:style", WordXmlProcessor.WnsPref));
                    XmlNodeList nodeStyles = stylesNode.SelectNodes(xpath, NamespaceManager);
                    foreach (XmlNode nodeStyle in nodeStyles)
                    {
                        //  word\styles.xml file is the definitive list of style names
                        XmlAttribute typeAttribute = nodeStyle.Attributes["styleId", WordXmlProcessor.WordMl2003Namespace];
                        // A style without a styleId attribute in the 2003 namespace adds nothing
                        // to the map.
                        if (typeAttribute == null)
                        {
                            continue;
                        }

                        // Collects every name this style is known by; ToLower uses the current
                        // culture.
                        var styles = new System.Collections.ArrayList();

                        xpath = string.Format( "./{0}", string.Format( "{0}:name", WordXmlProcessor.WnsPref ) );
                        XmlNode nameNode = nodeStyle.SelectSingleNode( xpath, NamespaceManager );

                        if ( nameNode is not null )
                        {
                            XmlAttribute valAttribute = nameNode.Attributes["val", WordXmlProcessor.WordMl2003Namespace];
                            if ( valAttribute != null )
                            {
                                styles.Add( valAttribute.Value.ToLower() );
                            }
                        }

                        xpath = string.Format( "./{0}", string.Format( "{0}:uiname", WordXmlProcessor.WnsPref ) );
                        nameNode = nodeStyle.SelectSingleNode( xpath, NamespaceManager );

                        if ( nameNode is not null )
                        {
                            XmlAttribute valAttribute = nameNode.Attributes["val", WordXmlProcessor.WordMl2003Namespace];
                            if ( valAttribute != null )
                            {
                                styles.Add( valAttribute.Value.ToLower() );
                            }
                        }

                        // Each direct aliases child adds its val, and an alias without val is
                        // skipped.
                        xpath = string.Format( "./{0}", string.Format( "{0}:aliases", WordXmlProcessor.WnsPref ) );
                        XmlNodeList aliasList = nodeStyle.SelectNodes( xpath, NamespaceManager );

                        if ( aliasList is not null && aliasList.Count > 0 )
                        {
                            foreach ( XmlNode alias in aliasList )
                            {
                                XmlAttribute valAttribute = alias.Attributes["val", WordXmlProcessor.WordMl2003Namespace];
                                if ( valAttribute != null )
                                {
                                    styles.Add( valAttribute.Value.ToLower() );
                                }
                            }
                        }

                        if ( styles.Count == 0 )
                        {
                            continue;
                        }

                        foreach ( var styleName in styles )
                        {
                            // The first style to claim a name keeps it. For example, a style with
                            // styleId Heading1, name heading 1 and UI name Heading 1 produces
                            // heading 1 twice, so a single entry heading 1 → Heading1 is stored
                            // and the duplicate is skipped.
                            if ( !_styleIdList.ContainsKey( styleName ) ) _styleIdList.Add( styleName, typeAttribute.Value );
                        }
                    }
                    
                }
                return _styleIdList;
            }
        }
        /// <summary>
        /// Cache behind StyleIdList; null until the first read.
        /// </summary>
        private Hashtable _styleIdList;

        #endregion

    }
}
