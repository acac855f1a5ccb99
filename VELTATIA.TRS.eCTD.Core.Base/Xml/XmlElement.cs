using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;
using IAttribute = VELTATIA.TRS.eCTD.Core.Interface.Xml.IAttribute;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
using IPropertyCollection = VELTATIA.TRS.eCTD.Core.Interface.IPropertyCollection;
using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
    /// <summary>
    /// Wraps an element of a backbone XML document. Folder names, template node ids and the DMS
    /// file of a leaf are worked out from the owning document and its template.
    /// </summary>
    public class XmlElement : IXmlElement
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string LeafName = "leaf";
        private const string NodeExtensionName = "node-extension";
        private const string TitleName = "title";
        private const string HRefAttribute = "xlink:href";
        private static readonly string[] NonFolderNames = { LeafName, TitleName, "property", "link-text", "xref" };

        [Dependency] public Func<IFile> GetFileService { get; set; }
        [Dependency] public Func<IAttributeNameConverter> GetAttributeNameConverter { get; set; }

        protected IXmlDocument _document;
        protected global::System.Xml.XmlElement _element;
        protected readonly IMetaData _metadata;
        private string[] _aliases;

        [InjectionConstructor]
        public XmlElement()
        {
        }

        public XmlElement(IXmlDocument xmlDocument, global::System.Xml.XmlElement xmlElement)
        {
            _document = xmlDocument;
            _element = xmlElement;
        }

        public XmlElement(IXmlDocument xmlDocument, global::System.Xml.XmlElement xmlElement, IMetaData metadata) : this(xmlDocument, xmlElement)
        {
            _metadata = metadata;
        }

        public virtual global::System.Xml.XmlElement Handle => _element;

        public virtual IXmlDocument Document => _document;

        public virtual global::System.Xml.XmlDocument OwnerDocument => _element.OwnerDocument;

        public virtual IConfigurationSettings Settings => _document?.Settings;

        public virtual string Name => _element.Name;

        /// <summary>
        /// Position among the element children of the parent, starting at 0.
        /// </summary>
        public virtual int Index
        {
            get
            {
                int index = 0;
                for (XmlNode node = _element.PreviousSibling; node != null; node = node.PreviousSibling)
                {
                    if (node is global::System.Xml.XmlElement) index++;
                }
                return index;
            }
        }

        public virtual XmlAttributeCollection Attributes => _element.Attributes;

        public virtual XmlNodeList ChildNodes => _element.ChildNodes;

        public virtual IEnumerable<IXmlElement> ChildElements
        {
            get
            {
                return _element.ChildNodes.OfType<global::System.Xml.XmlElement>().Select(Wrap).ToList();
            }
        }

        public virtual IXmlElement ParentElement => Wrap(_element.ParentNode as global::System.Xml.XmlElement);

        public virtual IXmlElement NextSibling
        {
            get
            {
                XmlNode node = _element.NextSibling;
                while (node != null && !(node is global::System.Xml.XmlElement)) node = node.NextSibling;
                return Wrap(node as global::System.Xml.XmlElement);
            }
        }

        public virtual IXmlElement LastChild
        {
            get
            {
                XmlNode node = _element.LastChild;
                while (node != null && !(node is global::System.Xml.XmlElement)) node = node.PreviousSibling;
                return Wrap(node as global::System.Xml.XmlElement);
            }
        }

        /// <summary>
        /// The nearest ancestor that is a folder; null at the document element.
        /// </summary>
        public virtual IXmlElement ParentFolder
        {
            get
            {
                for (var parent = _element.ParentNode as global::System.Xml.XmlElement; parent != null; parent = parent.ParentNode as global::System.Xml.XmlElement)
                {
                    if (IsFolderElement(parent)) return Wrap(parent);
                }
                return null;
            }
        }

        /// <summary>
        /// A folder is any element that is neither a leaf nor part of one (title, property, ...).
        /// </summary>
        public virtual bool IsFolder => IsFolderElement(_element);

        public virtual bool IsRegional => _document != null && _document.IsRegional;

        public virtual string RegionName => IsRegional ? _document.RegionalName : null;

        /// <summary>
        /// The folder names from below the document element down to this element, joined by '/'.
        /// </summary>
        public virtual string LeafPath
        {
            get
            {
                var names = new List<string>();
                var root = _element.OwnerDocument?.DocumentElement;
                for (var e = _element; e != null && e != root; e = e.ParentNode as global::System.Xml.XmlElement)
                {
                    if (IsFolderElement(e)) names.Insert(0, e.Name);
                }
                return string.Join("/", names);
            }
        }

        /// <summary>
        /// The element name first, then the template node ids mapped to it.
        /// </summary>
        public virtual string[] Aliases
        {
            get
            {
                if (_aliases == null)
                {
                    var list = new List<string> { Name };
                    foreach (string id in GetTemplateNodeIds())
                    {
                        if (!string.IsNullOrEmpty(id) && !list.Contains(id, StringComparer.OrdinalIgnoreCase)) list.Add(id);
                    }
                    _aliases = list.ToArray();
                }
                return _aliases;
            }
        }

        /// <summary>
        /// The first template node id mapped to the element name, or null when none is.
        /// </summary>
        public virtual string TemplateNodeId => GetTemplateNodeIds().FirstOrDefault();

        public virtual bool HasTemplateNodeId(string templateNodeId)
        {
            if (string.IsNullOrEmpty(templateNodeId)) return false;
            if (string.Equals(Name, templateNodeId, StringComparison.OrdinalIgnoreCase)) return true;
            return GetTemplateNodeIds().Any(id => string.Equals(id, templateNodeId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True when the template says which of its nodes are holders, so that holder and
        /// non-holder elements can be told apart.
        /// </summary>
        public virtual bool HasNodeType
        {
            get
            {
                var holders = HolderNodeIds;
                return holders != null && holders.Count > 0;
            }
        }

        public virtual bool IsTemplateHolder
        {
            get
            {
                var holders = HolderNodeIds;
                if (holders == null) return false;
                return GetTemplateNodeIds().Any(id => holders.Contains(id, StringComparer.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// The attributes of this element, then those of each ancestor up to the document element.
        /// </summary>
        public virtual IEnumerable<XmlAttribute> RecursiveAttribute
        {
            get
            {
                for (var e = _element; e != null; e = e.ParentNode as global::System.Xml.XmlElement)
                {
                    foreach (XmlAttribute attribute in e.Attributes) yield return attribute;
                }
            }
        }

        public virtual Operation Operation
        {
            get
            {
                string value = _element.GetAttribute("operation");
                if (string.IsNullOrEmpty(value)) return Operation.NONE;
                return Enum.TryParse(value, true, out Operation operation) ? operation : Operation.NONE;
            }
            set { _element.SetAttribute("operation", value.ToString().ToLowerInvariant()); }
        }

        public virtual string Checksum
        {
            get { return _element.GetAttribute("checksum"); }
            set { _element.SetAttribute("checksum", value); }
        }

        public virtual string ChecksumType
        {
            get { return _element.GetAttribute("checksum-type"); }
            set { _element.SetAttribute("checksum-type", value); }
        }

        public virtual DocumentType DmsDocumentType => _document.DmsDocumentType;

        /// <summary>
        /// Opens the DMS file the element's href points at, resolved against the folder of the
        /// backbone document. Null when there is no href, no DMS path or no such file.
        /// </summary>
        public virtual IFile OpenDmsFile()
        {
            string href = _element.GetAttribute(HRefAttribute);
            if (string.IsNullOrEmpty(href)) return null;
            var parentPath = _document?.DmsPath?.Parent;
            if (parentPath == null) return null;
            try
            {
                var path = parentPath.Combine(href, true, DmsDocumentType, null);
                return GetFileService().Open(Settings, path);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to open the DMS file '{href}' of element '{Name}'.", ex);
                return null;
            }
        }

        public virtual string GetAttribute(string name) => _element.GetAttribute(name);

        public virtual void SetAttribute(string name, string value) => _element.SetAttribute(name, value);

        public virtual bool HasAttribute(string name) => _element.HasAttribute(name);

        public virtual void RemoveAttribute(string name) => _element.RemoveAttribute(name);

        public virtual IAttribute GetAttributeNode(string name) => Wrap(_element.GetAttributeNode(name));

        public virtual string GetAttribute(AttributeName name) => _element.GetAttribute(ToXmlName(name));

        public virtual void SetAttribute(AttributeName name, string value) => _element.SetAttribute(ToXmlName(name), value);

        public virtual bool HasAttribute(AttributeName name) => _element.HasAttribute(ToXmlName(name));

        public virtual IAttribute GetAttributeNode(AttributeName name) => Wrap(_element.GetAttributeNode(ToXmlName(name)));

        public virtual void RemoveAttribute(AttributeName name) => _element.RemoveAttribute(ToXmlName(name));

        /// <summary>
        /// The text of the first child element with the given name, or null.
        /// </summary>
        public virtual string GetTextValue(string name)
        {
            var child = _element.ChildNodes.OfType<global::System.Xml.XmlElement>().FirstOrDefault(e => e.Name == name);
            return child?.InnerText;
        }

        /// <summary>
        /// The text of every node the XPath selects, in document order.
        /// </summary>
        public virtual string[] GetTextValues(string xpath)
        {
            return _element.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        /// <summary>
        /// The folders at or below this element that hold no leaf at any depth; below such a
        /// folder nothing more is listed.
        /// </summary>
        public virtual IXmlElement[] GetNoneLeafBackboneElements()
        {
            var elements = new List<IXmlElement>();
            if (!IsFolder) return elements.ToArray();
            if (_element.SelectSingleNode(".//" + LeafName) == null)
            {
                elements.Add(this);
                return elements.ToArray();
            }
            foreach (var child in ChildElements.Where(c => c.IsFolder))
                elements.AddRange(child.GetNoneLeafBackboneElements());
            return elements.ToArray();
        }

        /// <summary>
        /// The folders at or below this element that the template does not know: neither a
        /// node-extension nor an element mapped to a template node.
        /// </summary>
        public virtual IXmlElement[] GetInvalidElements()
        {
            var elements = new List<IXmlElement>();
            if (!IsFolder) return elements.ToArray();
            bool isRoot = _element == _element.OwnerDocument?.DocumentElement;
            if (!isRoot && Name != NodeExtensionName && TemplateNodeId == null)
                elements.Add(this);
            foreach (var child in ChildElements.Where(c => c.IsFolder))
                elements.AddRange(child.GetInvalidElements());
            return elements.ToArray();
        }

        public virtual XmlNodeList SelectNodes(string xpath) => _element.SelectNodes(xpath);

        public virtual IEnumerable<IXmlElement> SelectElements(string xpath)
        {
            return _element.SelectNodes(xpath).OfType<global::System.Xml.XmlElement>().Select(Wrap).ToList();
        }

        public virtual IXmlElement SelectSingleElement(string xpath) => Wrap(_element.SelectSingleNode(xpath) as global::System.Xml.XmlElement);

        /// <summary>
        /// The node-extension children whose title is the given one.
        /// </summary>
        public virtual IEnumerable<IXmlElement> SelectNodeExtensions(string title)
        {
            return ChildElements.Where(e => e.Name == NodeExtensionName && string.Equals(e.GetTextValue(TitleName), title, StringComparison.Ordinal)).ToList();
        }

        public virtual IXmlElement AppendChild(IXmlElement newChild)
        {
            if (newChild == null) return null;
            return Wrap((global::System.Xml.XmlElement)_element.AppendChild(Import(newChild)));
        }

        public virtual IXmlElement PrependChild(IXmlElement newChild)
        {
            if (newChild == null) return null;
            return Wrap((global::System.Xml.XmlElement)_element.PrependChild(Import(newChild)));
        }

        public virtual IXmlElement InsertAfter(IXmlElement newChild, IXmlElement refChild)
        {
            if (newChild == null) return null;
            return Wrap((global::System.Xml.XmlElement)_element.InsertAfter(Import(newChild), refChild?.Handle));
        }

        public virtual IXmlElement InsertBefore(IXmlElement newChild, IXmlElement refChild)
        {
            if (newChild == null) return null;
            return Wrap((global::System.Xml.XmlElement)_element.InsertBefore(Import(newChild), refChild?.Handle));
        }

        public virtual IXmlElement RemoveChild(IXmlElement oldChild)
        {
            if (oldChild == null) return null;
            _element.RemoveChild(oldChild.Handle);
            return oldChild;
        }

        public virtual IXmlElement ReplaceChild(IXmlElement newChild, IXmlElement oldChild)
        {
            if (newChild == null || oldChild == null) return null;
            _element.ReplaceChild(Import(newChild), oldChild.Handle);
            return oldChild;
        }

        /// <summary>
        /// Removes, depth first, every folder below this element that holds no leaf.
        /// </summary>
        public virtual void RemoveEmptyFolder()
        {
            foreach (var child in _element.ChildNodes.OfType<global::System.Xml.XmlElement>().Where(IsFolderElement).ToList())
            {
                Wrap(child).RemoveEmptyFolder();
                if (child.SelectSingleNode(".//" + LeafName) == null) _element.RemoveChild(child);
            }
        }

        #region INode

        ITemplate INode.Template => _document?.Template;

        /// <summary>
        /// Leaves and node-extensions go into folders only.
        /// </summary>
        bool INode.CanHaveLeaf => IsFolder;

        bool INode.CanHaveNodeExtension => IsFolder;

        IEnumerable<INode> INode.Children => ChildElements.Where(e => e.IsFolder).Cast<INode>().ToList();

        /// <summary>
        /// The attributes of the element.
        /// </summary>
        IPropertyCollection INode.Properties
        {
            get
            {
                var properties = _element.Attributes.Cast<XmlAttribute>().Select(a => (Interface.IProperty)new Property(a));
                return new PropertyCollection(properties);
            }
        }

        INode INode.Parent => ParentElement;

        /// <summary>
        /// The child folder that shares a name or template node id with the node; among several,
        /// the first whose attributes are compatible with the node's properties.
        /// </summary>
        INode INode.SelectNode(INode node)
        {
            var found = ((INode)this).Children
                .Where(child => child.Aliases.Intersect(node.Aliases, StringComparer.OrdinalIgnoreCase).Any())
                .ToList();
            if (found.Count == 1) return found[0];
            return found.FirstOrDefault(child => child.Properties.IsCompatible(node.Properties));
        }

        #endregion

        public override string ToString() => Name;

        protected virtual IXmlElement Wrap(global::System.Xml.XmlElement element)
        {
            if (element == null) return null;
            if (element == _element) return this;
            return _document != null ? _document.GetXmlElement(element) : new XmlElement(null, element);
        }

        protected virtual IAttribute Wrap(XmlAttribute attribute) => attribute == null ? null : new Attribute(attribute);

        /// <summary>
        /// An element from another document is imported into this one before it is inserted.
        /// </summary>
        protected virtual XmlNode Import(IXmlElement element)
        {
            var node = element.Handle;
            if (node.OwnerDocument != _element.OwnerDocument) node = (global::System.Xml.XmlElement)_element.OwnerDocument.ImportNode(node, true);
            return node;
        }

        protected virtual IList<string> GetTemplateNodeIds()
        {
            try
            {
                return _document?.Template?.Mappings?.GetTemplateNodeId(Name) ?? new List<string>();
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to get the template node ids of element '{Name}'.", ex);
                return new List<string>();
            }
        }

        /// <summary>
        /// The name written into the XML. The second spellings of AttributeName are first turned
        /// into the value the converter knows.
        /// </summary>
        protected virtual string ToXmlName(AttributeName name)
        {
            AttributeName canonical;
            switch (name)
            {
                case AttributeName.HRef:
                case AttributeName.Href: canonical = AttributeName.XLink_Href; break;
                case AttributeName.ID: canonical = AttributeName.Id; break;
                case AttributeName.DocumentID: canonical = AttributeName.docId; break;
                case AttributeName.DocumentName: canonical = AttributeName.docName; break;
                case AttributeName.AnyDetails: canonical = AttributeName.anyDetails; break;
                case AttributeName.BusinessEntityName: canonical = AttributeName.businessEntityName; break;
                case AttributeName.DocCreationDate: canonical = AttributeName.docCreationDate; break;
                case AttributeName.DocValidityDate: canonical = AttributeName.docValidityDate; break;
                case AttributeName.DrugAttributeEnumText: canonical = AttributeName.drugAttributeEnumText; break;
                case AttributeName.DrugRegistrationDocCode: canonical = AttributeName.drugRegistrationDocCode; break;
                case AttributeName.DrugRegistrationDocName: canonical = AttributeName.drugRegistrationDocName; break;
                case AttributeName.DrugRegistrationFileCode: canonical = AttributeName.drugRegistrationFileCode; break;
                case AttributeName.DrugRegistrationFileName: canonical = AttributeName.drugRegistrationFileName; break;
                case AttributeName.RegistrationFileIndicator: canonical = AttributeName.registrationFileIndicator; break;
                case AttributeName.applicationVersion: canonical = AttributeName.ApplicationVersion; break;
                case AttributeName.xlink_Type: canonical = AttributeName.XLink_Type; break;
                case AttributeName.xmllang: canonical = AttributeName.XML_Lang; break;
                default: canonical = name; break;
            }
            IAttributeNameConverter converter = GetAttributeNameConverter?.Invoke() ?? new AttributeNameConverter();
            return converter.ToString(canonical);
        }

        /// <summary>
        /// The element names a region accepts as content of its backbone; regions with an admin
        /// root of their own add it.
        /// </summary>
        protected virtual List<string> ValidElements => new List<string>() { TitleName, LeafName };

        private IList<string> HolderNodeIds => _document?.Template?.Handle?.TemplateHolderNodeIDs;

        private static bool IsFolderElement(global::System.Xml.XmlElement element)
        {
            for (var e = element; e != null; e = e.ParentNode as global::System.Xml.XmlElement)
            {
                if (NonFolderNames.Contains(e.Name)) return false;
            }
            return true;
        }
    }
}
