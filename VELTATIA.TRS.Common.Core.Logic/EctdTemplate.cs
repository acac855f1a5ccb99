using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using EctdTemplateModel = VELTATIA.TRS.Common.Data.Domain.EctdTemplate;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// An eCTD template: a row of the template table whose XML (an ectdxpress-template document)
    /// holds a header (specification, template-info) and a body of template nodes. Child
    /// templates attach at the body's include nodes; lookups of other templates go through the
    /// template manager's cache.
    /// </summary>
    [Serializable]
    public class EctdTemplate : IdObject, IEctdTemplate
    {
        private const string TemplateInfoXPath = "/ectdxpress-template/header/template-info";
        private const string BodyXPath = "/ectdxpress-template/body";
        private static readonly Regex VariablePattern = new Regex(@"\$\{([^}]+)\}");

        private XmlDocument _xmlDocument;
        private ITemplateNode[] _rootNodes;
        private IEctdTemplate _parent;
        private bool? _isAdvancedTemplate;
        private string _sectionName;

        public EctdTemplateModel DataModel { get; set; } = new EctdTemplateModel();

        [Dependency]
        public Func<IServiceHelper> GetEctdTemplateServiceHelper { get; set; }

        [Dependency]
        public Func<IDBEctdTemplateRepository> GetDBEctdTemplateRepository { get; set; }

        [Dependency]
        public Func<INodeGroup> CreateNewNodeGroup { get; set; }

        [Dependency]
        public Func<IEctdTemplate> CreateNewEctdTemplate { get; set; }

        [InjectionConstructor]
        public EctdTemplate()
        {
        }

        protected ITemplateManager TemplateManager => GetEctdTemplateServiceHelper().TemplateManager;

        #region Properties

        public override long ID
        {
            get { return DataModel.TemplateKey; }
            set { DataModel.TemplateKey = value; }
        }

        public string Name
        {
            get { return DataModel.TemplateName; }
            set { DataModel.TemplateName = value; }
        }

        public string Description { get; set; }

        public string Category => DataModel.Category;

        public string Type => DataModel.Type;

        public string Version => DataModel.Version;

        /// <summary>
        /// The template's specification version is the DTD version it was written for.
        /// </summary>
        public string DTDVersion => DataModel.Version;

        public string ParentTemplateNodeID
        {
            get { return DataModel.ParentTemplateNodeId; }
            set { DataModel.ParentTemplateNodeId = value; }
        }

        public string ParentTemplateNodeId => ParentTemplateNodeID;

        /// <summary>
        /// Setting the XML drops what was parsed from the previous one.
        /// </summary>
        public string TemplateXml
        {
            get { return DataModel.TemplateXml; }
            set
            {
                DataModel.TemplateXml = value;
                _xmlDocument = null;
                _rootNodes = null;
            }
        }

        /// <summary>
        /// The parsed template XML, or null when the template has none.
        /// </summary>
        public XmlDocument XmlDocument
        {
            get
            {
                if (_xmlDocument == null && !string.IsNullOrEmpty(TemplateXml))
                {
                    var xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(TemplateXml);
                    _xmlDocument = xmlDocument;
                }
                return _xmlDocument;
            }
        }

        /// <summary>
        /// Version of the template format, the root element's version attribute; "1.0" when absent.
        /// </summary>
        public string FormatVersion
        {
            get
            {
                var version = XmlDocument?.DocumentElement?.GetAttribute("version");
                return string.IsNullOrEmpty(version) ? "1.0" : version;
            }
        }

        public bool IsNodeExtension => StringHelper.Equals(Type, "NODE EXTENSION", true, true, true);

        /// <summary>
        /// The title given in the template-info header, else the template name.
        /// </summary>
        public string Title
        {
            get
            {
                var title = ReadHeaderTemplateInfo(XmlDocument, "title");
                return string.IsNullOrEmpty(title) ? Name : title;
            }
        }

        /// <summary>
        /// Advanced when the template-info header says level="advanced", unless set otherwise.
        /// </summary>
        public bool IsAdvancedTemplate
        {
            get
            {
                return _isAdvancedTemplate ?? StringHelper.Equals(ReadHeaderTemplateInfo(XmlDocument, "level"), "advanced");
            }
            set { _isAdvancedTemplate = value; }
        }

        /// <summary>
        /// The metadata section of the template-info header, unless set otherwise.
        /// </summary>
        public string SectionName
        {
            get { return _sectionName ?? ReadHeaderTemplateInfo(XmlDocument, "section"); }
            set { _sectionName = value; }
        }

        /// <summary>
        /// Names of the ${...} metadata variables used in the titles of the template's nodes, each
        /// once, in document order.
        /// </summary>
        public StringCollection MetadataVariables
        {
            get
            {
                var variables = new StringCollection();
                var elements = XmlDocument?.SelectNodes(BodyXPath + "//*[@title]");
                if (elements == null)
                {
                    return variables;
                }

                foreach (XmlElement element in elements)
                {
                    foreach (Match match in VariablePattern.Matches(element.GetAttribute("title")))
                    {
                        var name = match.Groups[1].Value;
                        if (!variables.Contains(name))
                        {
                            variables.Add(name);
                        }
                    }
                }
                return variables;
            }
        }

        /// <summary>
        /// Ids of the include nodes of the body, where child templates attach.
        /// </summary>
        public IList<string> TemplateHolderNodeIDs
        {
            get
            {
                var ids = new List<string>();
                var elements = XmlDocument?.SelectNodes(BodyXPath + "//*[@nodetype]");
                if (elements == null)
                {
                    return ids;
                }

                foreach (XmlElement element in elements)
                {
                    if (StringHelper.Equals(element.GetAttribute("nodetype"), FolderType.Include.ToString(), true, true, true))
                    {
                        ids.Add(element.GetAttribute("templatenodeid"));
                    }
                }
                return ids;
            }
        }

        /// <summary>
        /// The template whose include nodes hold this one; null for a root template.
        /// </summary>
        public IEctdTemplate Parent
        {
            get { return _parent ?? (_parent = TemplateManager.GetParent(this)); }
            set { _parent = value; }
        }

        public ITemplate[] ChildTemplates => TemplateManager.GetChildren(this).Cast<ITemplate>().ToArray();

        public CollectionBase Templates
        {
            get
            {
                var templates = new EctdTemplateCollection();
                foreach (IEctdTemplate child in TemplateManager.GetChildren(this))
                {
                    templates.Add(child);
                }
                return templates;
            }
        }

        /// <summary>
        /// Nodes of the template body; include nodes there expand into their child templates'
        /// nodes when their parent's children are read.
        /// </summary>
        public ITemplateNode[] RootNodes
        {
            get
            {
                if (_rootNodes == null)
                {
                    var nodes = new List<ITemplateNode>();
                    var body = XmlDocument?.SelectSingleNode(BodyXPath);
                    if (body != null)
                    {
                        foreach (XmlNode child in body.ChildNodes)
                        {
                            if (child is XmlElement element)
                            {
                                nodes.Add(new TemplateNode(element, this));
                            }
                        }
                    }
                    _rootNodes = nodes.ToArray();
                }
                return _rootNodes;
            }
        }

        #endregion

        #region Template XML

        /// <summary>
        /// An attribute of the template-info header; empty when the header or the attribute is
        /// missing.
        /// </summary>
        public string ReadHeaderTemplateInfo(XmlDocument xmlDoc, string attrName)
        {
            var templateInfo = xmlDoc?.SelectSingleNode(TemplateInfoXPath) as XmlElement;
            return templateInfo?.GetAttribute(attrName) ?? string.Empty;
        }

        /// <summary>
        /// The templatenodeid of the element the XPath selects; null when nothing is selected.
        /// </summary>
        public string GetTemplateNodeId(string xPath)
        {
            var element = XmlDocument?.SelectSingleNode(xPath) as XmlElement;
            return element?.GetAttribute("templatenodeid");
        }

        /// <summary>
        /// Name of the element carrying the template node id; null when no element carries it.
        /// </summary>
        public string GetElementName(string templateNodeId)
        {
            var elements = XmlDocument?.SelectNodes("//*[@templatenodeid]");
            if (elements == null)
            {
                return null;
            }

            foreach (XmlElement element in elements)
            {
                if (element.GetAttribute("templatenodeid") == templateNodeId)
                {
                    return element.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// The template node the folder node stands for, found by following the element names from
        /// the root down; null when the path leaves the template.
        /// </summary>
        public ITemplateNode GetNode(IFolderNode folderNode)
        {
            var path = new Stack<string>();
            for (var node = folderNode; node != null; node = node.Parent)
            {
                path.Push(node.Name);
            }

            ITemplateNode current = null;
            IEnumerable<ITemplateNode> candidates = RootNodes;
            while (path.Count > 0)
            {
                var name = path.Pop();
                current = candidates.FirstOrDefault(n => n.Name == name);
                if (current == null)
                {
                    return null;
                }
                candidates = current.ChildNodes;
            }
            return current;
        }

        #endregion

        #region Template lookups

        /// <summary>
        /// Highest version among the REGIONAL templates of the region (their type); "0.0" when
        /// there is none.
        /// </summary>
        public virtual string GetLastestRegionalTemplateVersion(string region)
        {
            var versionNumberHelper = new VersionNumberHelper();
            var version = "0.0";
            foreach (var template in TemplateManager.GetEctdTemplatesByCategory<EctdTemplate>("REGIONAL"))
            {
                if (template.Type == region && versionNumberHelper.Compare(template.Version, version) > 0)
                {
                    version = template.Version;
                }
            }
            return version;
        }

        public IEnumerable<IEctdTemplate> GetEctdTemplatesByCategory(string category, string type, string version)
        {
            return TemplateManager.GetEctdTemplatesByCategory<EctdTemplate>(category, type, version);
        }

        public IEnumerable<IEctdTemplate> GetEctdTemplates(string templateType, string version, string parentTemplateNodeId)
        {
            return TemplateManager.GetEctdTemplates<EctdTemplate>(templateType, version, parentTemplateNodeId);
        }

        public IEnumerable<IEctdTemplate> GetEctdTemplates(string templateType, string version)
        {
            return TemplateManager.GetEctdTemplates<EctdTemplate>(templateType, version);
        }

        public IEctdTemplate GetEctdTemplateById(long id)
        {
            return TemplateManager.GetEctdTemplateById<EctdTemplate>(id);
        }

        public IEctdTemplate GetEctdTemplate(string category, string templateName, IEctdTemplate parentTemplate)
        {
            return TemplateManager.GetEctdTemplate<EctdTemplate>(category, templateName, parentTemplate);
        }

        public IEctdTemplate GetEctdTemplate(string category, string templateName, string type, string version)
        {
            return TemplateManager.GetEctdTemplate<EctdTemplate>(category, templateName, type, version);
        }

        public IEctdTemplate GetNodeExtensionTemplate()
        {
            return TemplateManager.GetNodeExtensionTemplate<EctdTemplate>();
        }

        /// <summary>
        /// Whether node groups of the named template belong to a group submission; a package's
        /// template overrides this, the base knows none.
        /// </summary>
        public virtual bool IsTemplateForGroupSubmission(string templateName)
        {
            return false;
        }

        /// <summary>
        /// A new node group of this template.
        /// </summary>
        public INodeGroup CreateNodeGroup()
        {
            var nodeGroup = CreateNewNodeGroup();
            nodeGroup.Template = this;
            return nodeGroup;
        }

        #endregion

        #region Db Access

        public void InsertDb()
        {
            ID = GetDBEctdTemplateRepository().AddNew(DataModel).Value;
        }

        public void UpdateDb()
        {
            GetDBEctdTemplateRepository().Update(DataModel);
        }

        public void DeleteDb()
        {
            GetDBEctdTemplateRepository().Delete(ID);
        }

        public void Db2Object(DataRow row)
        {
            DataModel = Data2Object(row);
            _xmlDocument = null;
            _rootNodes = null;
        }

        public Hashtable Object2Db()
        {
            var ht = new Hashtable();
            ht["TEMPLATE_KEY"] = ID;
            ht["TEMPLATE_NAME"] = Name;
            ht["CATEGORY"] = Category;
            ht["TYPE"] = Type;
            ht["VERSION"] = Version;
            ht["PARENT_TEMPLATE_NODE_ID"] = ParentTemplateNodeID;
            ht["TEMPLATE_XML"] = TemplateXml;
            return ht;
        }

        public EctdTemplateModel Data2Object(DataRow row)
        {
            return row.ConvertToModel<EctdTemplateModel>();
        }

        #endregion

        /// <summary>
        /// A copy over a copy of the data row; parsed XML and cached relatives are not shared.
        /// </summary>
        public object Clone()
        {
            var clone = (EctdTemplate)MemberwiseClone();
            clone.DataModel = new EctdTemplateModel
            {
                TemplateKey = DataModel.TemplateKey,
                TemplateName = DataModel.TemplateName,
                Category = DataModel.Category,
                Type = DataModel.Type,
                Version = DataModel.Version,
                ParentTemplateNodeId = DataModel.ParentTemplateNodeId,
                TemplateXml = DataModel.TemplateXml
            };
            clone._xmlDocument = null;
            clone._rootNodes = null;
            clone._parent = null;
            return clone;
        }

        /// <summary>
        /// Templates order by name, ignoring case.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as IEctdTemplate;
            return other == null ? 1 : string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
