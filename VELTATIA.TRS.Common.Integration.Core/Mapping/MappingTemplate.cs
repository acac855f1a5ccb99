/*
 * Builds an XML mapping skeleton from a set of regional eCTD metadata templates and fills its
 * source attributes from caller dictionaries. Generation fetches the METADATA templates for Type
 * and Version and starts at the template whose parent node id is empty. It walks that template's
 * body: folder nodes become mapgroup elements by finding the template whose ParentTemplateNodeID
 * matches their node id, and ${name} placeholders in attributes and text become map elements.
 * GetRegionalMappingTemplate caches the unfilled skeleton in MemoryCache for twenty minutes under
 * category-type-version, then fills a copy on each call.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Integration.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Unity;


namespace VELTATIA.TRS.Common.Integration.Core.Mapping
{
    public class MappingTemplate : IMappingTemplate
    {
        protected string Category { get; set; }
        protected string Type { get; set; }

        protected string Version { get; set; }
        /// <summary>
        /// Every element and attribute below is both built and looked up through these virtual
        /// names, so a subclass that renames one stays consistent between generation and filling.
        /// </summary>
        public virtual string RootElementName => "mappings";

        public virtual string MappingElementName => "mapping";
        public virtual string MappingRegionAttribute => "region";
        public virtual string MapGroupElementName => "mapgroup";
        public virtual string MapGroupTemplateNodeIdAttribute => "templatenodeid";
        public virtual string MapGroupSourceAttribute => "source";
        public virtual string MapGroupCountryAttribute => "country";
        public virtual string MapGroupTitleAttribute => "title";
        public virtual string MapElementName => "map";
        public virtual string MapSourceAttribute => "source";
        public virtual string MapNameAttribute => "name";
        public virtual string NodeType => "nodetype";
        public virtual string TemplateRootPath => "/ectdxpress-template/body";

        /// <summary>
        /// MemoryCache.Default is shared by the whole process, so every instance with the same
        /// category, type and version uses the same entry.
        /// </summary>
        protected readonly ObjectCache templateCaching = MemoryCache.Default;

        public MappingTemplate(string category, string type, string version)
        {
            Category = category;
            Type = type;
            Version = version;
        }

        private IServiceHelper _serviceHelper = null;
        [Dependency]
        protected Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// The injected factory is called on first access only, and later reads reuse that result.
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper is null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;

            }
        }
        public virtual XDocument GenerateRegionalMappingTemplate()
        {
            // The literal "METADATA" is passed in place of Category, which here only forms the
            // cache key. This calls the factory directly rather than going through the
            // ServiceHelper property.
            var templateGroup = GetServiceHelper().TemplateManager.GetEctdTemplatesByCategory<EctdTemplate>("METADATA", Type, Version);
            XDocument xdoc = new XDocument(new XElement(RootElementName));
            XElement xSourceGroup = new XElement(MappingElementName, new XAttribute(MappingRegionAttribute, Type + "-" + Version));
            GetMapGroup(templateGroup, xSourceGroup, string.Empty);
            xdoc.Root.Add(xSourceGroup);
            return xdoc;
        }

        public virtual void ProcessRegionalMappingTemplate(XElement xe, Dictionary<string, string> groupMapping, Dictionary<string, string> metadataMapping)
        {
            // A bare element name as XPath selects only direct mapgroup children, and the
            // recursive call at the end of the loop descends into nested groups.
            foreach (var x in xe.XPathSelectElements(MapGroupElementName))
            {
                var tNodeId = x.Attribute(MapGroupTemplateNodeIdAttribute)?.Value;
                // A null dictionary skips the lookup through ?? false. A group with no matching
                // key keeps the empty source it got in the skeleton.
                if (groupMapping?.ContainsKey(tNodeId) ?? false)
                {
                    x.SetAttributeValue(MapGroupSourceAttribute, groupMapping[tNodeId]);
                }
                foreach (var s in x.XPathSelectElements(MapElementName))
                {
                    var xn = s.Attribute(MapNameAttribute)?.Value;
                    // Only direct map children of this group are filled, so a name shared by
                    // several groups is written into each of them.
                    if (metadataMapping?.ContainsKey(xn) ?? false)
                    {
                        s.SetAttributeValue(MapSourceAttribute, metadataMapping[xn]);
                    }
                }
                ProcessRegionalMappingTemplate(x, groupMapping, metadataMapping);
            }
        }

        public virtual XElement GetRegionalMappingTemplate(Dictionary<string, string> groupMapping, Dictionary<string, string> metadataMapping)
        {
            // The key leaves out both mapping dictionaries, so the cache holds only the unfilled
            // skeleton, and each call applies its own mappings to a copy of it.
            var cachingKey = Category + "-" + Type + "-" + Version;
            var cacheTMPL = templateCaching.Get(cachingKey) as XElement;
            var xe = cacheTMPL is null ? null : new XElement(cacheTMPL);

            if (cacheTMPL is null)
            {
                var xdoc = GenerateRegionalMappingTemplate();
                var rgEleName = Type + "-" + Version;
                // Picks the mapping element whose region equals Type-Version, the same value
                // GenerateRegionalMappingTemplate wrote on it.
                xe = xdoc.XPathSelectElement("/" + RootElementName + "/" + MappingElementName + "[@" + MappingRegionAttribute + "='" + rgEleName + "']");
                // The expiry is absolute, so the entry drops twenty minutes after it is added,
                // however often it is read.
                templateCaching.Add(cachingKey, new XElement(xe), DateTimeOffset.Now.AddMinutes(20));
            }
            ProcessRegionalMappingTemplate(xe, groupMapping, metadataMapping);


            return xe;
        }

        private void GetMap(IEnumerable<IEctdTemplate> templateGroup, XElement currentXNode, XmlElement xeTemplateNode)
        {
            // A folder child opens a new group by using its templatenodeid as the parent id to
            // look up the next template. Its own children are not walked here. A non-folder child
            // adds its placeholders to the current group and is walked with that same group, so
            // nested non-folder elements flatten into one mapgroup.
            foreach (var xeTemplate in xeTemplateNode.ChildNodes.OfType<XmlElement>())
            {
                if (this.GetNodeType(xeTemplate) == FolderType.Folder)
                    GetMapGroup(templateGroup, currentXNode, xeTemplate.GetAttribute(this.MapGroupTemplateNodeIdAttribute));
                else
                {
                    GetMetadataVariable(currentXNode, xeTemplate);
                    GetMap(templateGroup, currentXNode, xeTemplate);
                }
            }
        }

        private void GetMapGroup(IEnumerable<IEctdTemplate> templateGroup, XElement parentXNode, string parentTemplateNodeId)
        {
            // When several templates share a parent id, only the first one is used.
            var template = templateGroup.FirstOrDefault(x => x.ParentTemplateNodeID == parentTemplateNodeId);
            // Only the first element under the template body becomes this group.
            var xe = GetTemplateRootElement(template).FirstOrDefault();
            if (xe == null)
                return;

            XElement sourceGroupNode = null;
            // The country attribute is copied only when the template node has it. Both branches
            // start source empty for ProcessRegionalMappingTemplate to fill.
            if (xe.HasAttribute(MapGroupCountryAttribute))
            {
                sourceGroupNode = new XElement(MapGroupElementName,
                    new XAttribute(MapGroupTemplateNodeIdAttribute, xe.GetAttribute(MapGroupTemplateNodeIdAttribute)),
                    new XAttribute(MapGroupSourceAttribute, ""),
                    new XAttribute(MapGroupCountryAttribute, xe.GetAttribute(MapGroupCountryAttribute)),
                    new XAttribute(MapGroupTitleAttribute, xe.GetAttribute(MapGroupTitleAttribute)));
            }
            else
            {
                sourceGroupNode = new XElement(MapGroupElementName,
                    new XAttribute(MapGroupTemplateNodeIdAttribute, xe.GetAttribute(MapGroupTemplateNodeIdAttribute)),
                    new XAttribute(MapGroupSourceAttribute, ""),
                    new XAttribute(MapGroupTitleAttribute, xe.GetAttribute(MapGroupTitleAttribute)));
            }

            parentXNode.Add(sourceGroupNode);
            // Placeholders on the group's own element are collected before its children are
            // walked.
            GetMetadataVariable(sourceGroupNode, xe);
            GetMap(templateGroup, sourceGroupNode, xe);
        }

        private IEnumerable<XmlElement> GetTemplateRootElement(IEctdTemplate template)
        {
            var templateRootNode = template.XmlDocument.SelectSingleNode(TemplateRootPath);
            if (templateRootNode != null)
            {
                return templateRootNode.ChildNodes.OfType<XmlElement>();
            }
            return new XmlElement[0];
        }

        private void GetMetadataVariable(XElement currentXNode, XmlElement xe)
        {
            // Lookbehind and lookahead keep the delimiters out of the match, so "${a}-${b}" yields
            // "a" and "b".
            var pattern = @"(?<=\${)[^}]+(?=})";
            var metadataVar = new List<string>();
            foreach (XmlAttribute attr in xe.Attributes)
            {
                if (attr.Value.IndexOf("${") >= 0)
                {
                    metadataVar.Add(attr.Value);

                }
            }

            // Only direct text children are read here. Text in deeper elements is picked up when
            // GetMap reaches them.
            metadataVar.AddRange(xe.ChildNodes.OfType<XmlText>().Select(x => x.InnerText));
            foreach (var item in metadataVar)
            {
                foreach (Match match in Regex.Matches(item, pattern))
                {
                    var name = match.Value;
                    // One map per name per group. Mapgroup children have no name attribute, so
                    // they never match.
                    if (!currentXNode.Elements().Any(x => x.Attribute(MapNameAttribute)?.Value == name))
                    {
                        var xn = new XElement(MapElementName, new XAttribute(MapNameAttribute, name), new XAttribute(MapSourceAttribute, ""));
                        currentXNode.Add(xn);
                    }
                }
            }
        }

        private FolderType GetNodeType(XmlElement xmlElement)
        {
            string nodeType = xmlElement.GetAttribute(this.NodeType);
            // A missing or empty nodetype counts as a file. Other values parse case-insensitively,
            // and an unknown value makes Enum.Parse throw ArgumentException.
            if (String.IsNullOrEmpty(nodeType))
                return FolderType.File;

            return (FolderType)Enum.Parse(typeof(FolderType), nodeType, true);
        }
    }

}
