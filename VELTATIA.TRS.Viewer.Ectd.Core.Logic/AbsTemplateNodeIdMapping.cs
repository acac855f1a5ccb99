/*
 * Builds per-language lookups of template nodes for a regional template when the object is
 * constructed, and separately reads submission types and a document matrix from region files. The
 * constructor first loads the region locales, then for each locale scans the XML files in that
 * locale's folder and records every titled element under each file's body, keyed by its
 * templatenodeid. The lookup methods turn a language code into a known locale, falling back to the
 * default language, and then read that language's dictionary. The locale list must be loaded
 * before the mappings, because the mapping load iterates it.
 */
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;

namespace VELTATIA.TRS.Viewer.Ectd.Core.Logic
{
    /// <summary>
    /// Class for get data of submission type 
    /// </summary>
    public abstract class AbsTemplateNodeIdMapping
    {
        /// <summary>
        /// Outer key is the language code, inner key is the templatenodeid attribute. A language is
        /// stored only the first time it is loaded, so a later load for the same code is dropped.
        /// </summary>
        protected Dictionary<string, Dictionary<string, TemplateNode>> _templateNodeIds = 
            new Dictionary<string, Dictionary<string, TemplateNode>>();

        /// <summary>
        /// Fallback code for unknown or empty language codes; its templates sit directly in the
        /// template version folder rather than under region-locales.
        /// </summary>
        protected string _defaultLanguage = "en";
        private static ILog _log = LogManager.GetLogger(typeof(AbsTemplateNodeIdMapping));

        /// <summary>
        /// Working dictionary that BuildTemplateNode writes into. LoadTemplateNodeIdMapping
        /// replaces it at the start of each language and then stores it in _templateNodeIds, so
        /// BuildTemplateNode only fills the right language during that load.
        /// </summary>
        private Dictionary<string, TemplateNode> _tempTemplateNodeId = new Dictionary<string, TemplateNode>();
        /// <summary>
        /// Main template file path per language code. Entries are added with Add, so each language
        /// code may be loaded only once; a repeated code throws ArgumentException.
        /// </summary>
        private Dictionary<string, string> _mainTemplatePaths = new Dictionary<string, string>();

        /// <summary>
        /// Stays null until LoadRegionLocales runs in the constructor, after which it is always a
        /// list, possibly empty.
        /// </summary>
        public List<RegionLocale> _regionLocales = null;

        public AbsTemplateNodeIdMapping(string templateName, string templateVersion)
        {
            // Order matters: LoadTemplateNodeIdMappings does nothing while _regionLocales is null.
            LoadRegionLocales(templateName, templateVersion);
            LoadTemplateNodeIdMappings(templateName, templateVersion);
        }

        /// <summary>
        /// Get main template path of the regionl template
        /// </summary>
        /// <param name="langcode">language code</param>
        /// <returns></returns>
        public virtual string MainTemplatePath(string langcode = "")
        {
            // An empty or unlisted code resolves to the default language, so for example "xx"
            // reads the "en" entry.
            langcode = RetrieveLanguageLocale(langcode).Code;

            return _mainTemplatePaths[langcode];
        }

        /// <summary>
        /// Get Id of templates
        /// </summary>
        /// <param name="langcode">Country code</param>
        /// <returns></returns>
        public virtual Dictionary<string, TemplateNode> GetTemplateNodeIds(string langcode)
        {
            langcode = RetrieveLanguageLocale(langcode).Code;
            // Returns a new dictionary, so adding or removing entries does not change the stored
            // mapping, although the TemplateNode objects themselves are shared.
            return new Dictionary<string, TemplateNode>(this._templateNodeIds[langcode]);
        }

        /// <summary>
        /// Get lanugage local by language code
        /// </summary>
        /// <param name="code">Country code</param>
        /// <returns></returns>
        public virtual RegionLocale RetrieveLanguageLocale(string code)
        {
            // Matching is exact and case-sensitive on Code, and the first listed locale with that
            // code wins.
            RegionLocale regionLocale = !string.IsNullOrEmpty(code) ? _regionLocales.Where(locale => locale.Code == code).FirstOrDefault() : null;
            // The fallback is a new locale that carries only the default code.
            return regionLocale ?? new RegionLocale { Code = _defaultLanguage };
        }

        /// <summary>
        /// Get TemplateNode from a Xml node name
        /// </summary>
        /// <param name="xmlNodeName">Node name</param>
        /// <returns></returns>
        public virtual TemplateNode GetTemplateNode(string xmlNodeName,string langcode = "")
        {
            langcode = RetrieveLanguageLocale(langcode).Code;
            // Takes the first node in dictionary enumeration order whose NodeName matches ignoring
            // case, or null when none does.
            var node = _templateNodeIds[langcode].Values.FirstOrDefault(e => string.Equals(e.NodeName, xmlNodeName, StringComparison.InvariantCultureIgnoreCase));
            return node != null ? node : null;
        }

        /// <summary>
        /// Get TemplateNode from a Xml node name (attribute templatenodeid)
        /// </summary>
        /// <param name="xmlNodeName">Node name</param>
        /// <returns></returns>
        public virtual List<TemplateNode> GetTemplateNodes(string xmlNodeName, string langcode = "")
        {
            langcode = RetrieveLanguageLocale(langcode).Code;
            // Where never yields null, so a name with no match gives an empty list.
            var nodes = _templateNodeIds[langcode].Values.Where(e => string.Equals(e.NodeName, xmlNodeName, StringComparison.InvariantCultureIgnoreCase));
            return nodes != null ? nodes.ToList() : null;
        }

        /// <summary>
        /// Get the TemplateNode from a template node id
        /// </summary>
        /// <param name="tempId">Template node id</param>
        /// <returns></returns>
        public virtual TemplateNode GetTemplateNodeFromId(string tempId, string langcode = "")
        {
            langcode = RetrieveLanguageLocale(langcode).Code;
            // An unknown id gives null instead of a KeyNotFoundException.
            if (!_templateNodeIds[langcode].ContainsKey(tempId))
                return null;

            return _templateNodeIds[langcode][tempId];
        }

        /// <summary>
        /// Load all template node id mapping of regional templates.
        /// </summary>
        protected virtual void LoadTemplateNodeIdMappings(string templateName, string templateVersion)
        {
            // After LoadRegionLocales this list is non-null, so one of the two branches always
            // runs.
            if (this._regionLocales != null)
            {
                if (this._regionLocales.Count == 0)
                {
                    // With no locales listed, only the default language is loaded, and it is then
                    // added to the list so that RetrieveLanguageLocale can find it.
                    LoadTemplateNodeIdMapping(templateName, templateVersion, _defaultLanguage);
                    this._regionLocales.Add(new RegionLocale() { Code = _defaultLanguage });
                }
                else
                {
                    foreach (var locale in this._regionLocales)
                    {
                        LoadTemplateNodeIdMapping(templateName, templateVersion, locale.Code);
                    }
                }
            }
        }

        /// <summary>
        /// Build template node id mapping from the sub template files of a template version and language
        /// </summary>
        /// <param name="templateName">Template name</param>
        /// <param name="templateVersion">Template version</param>
        /// <param name="langcode">Language code</param>
        protected virtual void LoadTemplateNodeIdMapping(string templateName, string templateVersion, string langcode)
        {
            this._tempTemplateNodeId = new Dictionary<string, TemplateNode>();

            if (!string.IsNullOrEmpty(templateName) && !string.IsNullOrEmpty(templateVersion))
            {
                string regionLanCodPath = string.Empty;
                // The comparison ignores case. For templateName "eu", templateVersion "3.0.4" and
                // langcode "en" the folder is "eu\3.0.4" and the main template is
                // "eu\3.0.4\eu304.xml", with the dots removed from the version.
                if (langcode.ToLower() == _defaultLanguage.ToLower())
                {
                    regionLanCodPath = templateName + "\\" + templateVersion;
                }
                else
                {
                    // For langcode "fr" the same inputs give "eu\3.0.4\region-locales\fr" and a
                    // main template of "eu\3.0.4\region-locales\fr\eu304.xml".
                    regionLanCodPath = templateName + "\\" + templateVersion + "\\region-locales\\" + langcode;
                }

                //Get main template path
                this._mainTemplatePaths.Add(langcode, regionLanCodPath + "\\" + templateName + templateVersion.Replace(".", string.Empty) + ".xml");

                //Get all of the sub template folder paths
                var templatePaths = this.GetAllSubTemplatePaths(TemplatePath.EctdConfigsPath + "\\"  + regionLanCodPath);
            
                // Each XML file found in the folder is read; files that are missing or have no
                // body element are skipped. Every direct child of body starts a new node path.
                foreach (var templatePath in templatePaths)
                {
                    var bodyNode = this.GetTemplateXmlNode(templatePath);
                    if (bodyNode != null)
                    {
                        foreach (XElement node in bodyNode.Elements())
                        {
                            this.BuildTemplateNode(node, string.Empty, string.Empty, langcode);
                        }
                    }
                }
            }

            // This also runs when the name or version is empty, so the language still gets an
            // empty dictionary and later lookups for it do not throw.
            if (!this._templateNodeIds.ContainsKey(langcode))
            {
                this._templateNodeIds.Add(langcode, this._tempTemplateNodeId);
            }
        }

        /// <summary>
        /// Generate a templated node id from a xml node from template xml file
        /// </summary>
        /// <param name="xmlNode">Xml element</param>
        /// <param name="tempNodeId">parent tempalte node id</param>
        protected virtual void BuildTemplateNode(XElement xmlNode, string tempNodeId, string nodePath, string langcode)
        {
            // Only elements with a non-empty title attribute are recorded. When the same
            // templatenodeid appears twice, the first element met keeps the entry.
            string tempNoId = Util.GetAttributeValueInXmlNode(xmlNode, "templatenodeid");

            var title = Util.GetAttributeValueInXmlNode(xmlNode, "title");
            var leaffPath = Util.GetAttributeValueInXmlNode(xmlNode, "leafpath");
            var tagName = Util.GetXmlNodeName(xmlNode);
            // The path joins tag names from the body child downward, so an element "m1-regional"
            // under "m1" gets the path "m1/m1-regional".
            nodePath = string.IsNullOrEmpty(nodePath) ? tagName : nodePath + "/" + tagName;
            if (!string.IsNullOrEmpty(title))
            {
                if (!this._tempTemplateNodeId.ContainsKey(tempNoId))
                {
                    this._tempTemplateNodeId.Add(tempNoId, new TemplateNode() { NodeName = tagName, Title = title, NodePath = nodePath, NodeId = tempNoId, LeafPath = leaffPath });
                }
            }

            // Recursion continues through untitled elements as well, so titled descendants of
            // untitled parents are still recorded. The parent id and language are passed down
            // unchanged.
            foreach (XElement element in xmlNode.Elements())
            {
                BuildTemplateNode(element, tempNodeId, nodePath, langcode);
            }
        }

        #region Get submission type from document-matrix.xml

        /// <summary>
        /// Get value of submission type from document-matrix.xml of region template
        /// </summary>
        /// <returns>The value of submission type.</returns>
        public virtual List<SubmissionTypeMatrixItem> GetselectedSubmissionTypesParent(string region, string version, bool latestVersion = true)
        {
            // Reads the submission-types and submission-type-mappings blocks from the region file
            // and drops blocks whose expired date is before today. A missing or unparsable
            // valid-from counts as the earliest date, and a missing or unparsable expired date
            // means the block never expires.
            string subTypesPath = TemplatePath.GetTemplateRegionPath(region, version);
            var doc = XDocument.Load(subTypesPath);
            var subTypesParent = doc.Root.Elements("submission-types").ToList();
            var subTypeMapping = doc.Root.Elements("submission-type-mappings").ToList();
            var today = DateTime.Now.Date;
            // Blocks are sorted newest valid-from first, so the newest block is read first.
            var ordered = subTypesParent
            .Select(p => new
            {
                Parent = p,
                ValidFrom = DateTime.TryParse(p.Attribute("valid-from")?.Value, out var vf) ? vf : DateTime.MinValue,
                Expired = DateTime.TryParse(p.Attribute("expired")?.Value, out var ex) ? ex : DateTime.MaxValue
            })
            .Where(_ => _.Expired >= DateTime.Now.Date)
            .OrderByDescending(x => x.ValidFrom)
            .ToList();
            var map = new Dictionary<string, string>();

            // The first description found for a value is kept. If a newer block and an older block
            // both define the same value, the newer block's text wins.
            foreach (var elder in ordered)
            {
                if (elder.Expired < today)
                    continue;
                foreach (var el in elder.Parent.Elements("submission-type"))
                {
                    var value = el.Attribute("value")?.Value;
                    if (!string.IsNullOrWhiteSpace(value) && !map.ContainsKey(value))
                    {
                        map[value] = el.Value;
                    }
                }
            }

            var ordered2 = subTypeMapping
                         .Select(p => new
                         {
                             Parent = p,
                             ValidFrom = DateTime.TryParse(p.Attribute("valid-from")?.Value, out var vf) ? vf : DateTime.MinValue,
                             Expired = DateTime.TryParse(p.Attribute("expired")?.Value, out var ex) ? ex : DateTime.MaxValue
                         })
                         .Where(_ => _.Expired >= today)
                         .OrderByDescending(x => x.ValidFrom)
                         .ToList();
            // Only the single newest non-expired mapping block is used; older mapping blocks are
            // ignored.
            var firstSubTypeMapping = ordered2.FirstOrDefault()?.Parent;
            Dictionary<string, List<string>> constrainMap;
            if (firstSubTypeMapping == null)
                constrainMap = null;
            else
            {
                // Groups the mapping entries by their value attribute and keeps their distinct,
                // non-blank texts. Every entry needs a value attribute, because ToDictionary
                // throws on a null key.
                constrainMap = firstSubTypeMapping
                         .Elements("submission-type-mapping")
                         .GroupBy(m => m.Attribute("value")?.Value)
                         .ToDictionary(
                             g => g.Key,
                             g => g.Select(m => m.Value)
                                   .Where(v => !string.IsNullOrWhiteSpace(v))
                                   .Distinct()
                                   .ToList());
            }
            // With no active mapping block, every submission type gets an empty constraint list.
            if (constrainMap == null)
            {
                constrainMap = new Dictionary<string, List<string>>();
            }
            // build output exactly in 'value' order
            var output = new List<SubmissionTypeMatrixItem>();
            foreach (var kv in map)
            {
                var item = new SubmissionTypeMatrixItem
                {
                    sequenceType = kv.Key,
                    description = kv.Value,
                    constrains = new List<Constrain>()
                };

                // A constraint is kept only when its target is itself an active submission type,
                // and its description is taken from that type. For example, a mapping from "a" to
                // "b" and "z" yields only "b" if "z" is not in map.
                if (constrainMap.ContainsKey(kv.Key))
                {
                    foreach (var child in constrainMap[kv.Key])
                    {
                        if (map.ContainsKey(child))
                        {
                            item.constrains.Add(new Constrain
                            {
                                sequenceType = child,
                                description = map[child]
                            });
                        }
                    }
                }

                output.Add(item);
            }

            return output;
        }

        /// <summary>
        /// Get a matrix document for generate submission type
        /// </summary>
        /// <returns></returns>
        public virtual DocumentMatrix GetDocumentMatrix(string region, string version)
        {
            // The loaded XDocument is turned into an XmlDocument so that the XPath queries below
            // can run on it.
            string matrixPath = TemplatePath.GetTemplateDocumentMatrixPath(region, version);

            XDocument doc = XDocument.Load(matrixPath);
            XmlDocument xmldoc = new XmlDocument();

            using (XmlReader reader = doc.CreateReader())
            {
                xmldoc.Load(reader);
            }

            var documentMatrix = new DocumentMatrix();

            // The first section that has subType children defines which submission type codes
            // appear in the matrix.
            XmlNode sectionNode = xmldoc.SelectSingleNode("//section[subType]");
            if (sectionNode != null)
            {
                // Select all subType nodes
                XmlNodeList subTypeNodes = sectionNode.SelectNodes("subType");

                // Each subType code becomes one entry, with its sections gathered from the whole
                // document by GetSections.
                foreach (XmlNode subTypeNode in subTypeNodes)
                {
                    // Access subType attributes and inner content
                    string code = subTypeNode.Attributes["code"]?.Value;
                    string displayName = subTypeNode.Attributes["displayName"]?.Value;

                    var subMatrix = new SubmissionTypeMapping
                    {
                        SequenceType = code,
                        Name = displayName,
                        Sections = this.GetSections(xmldoc, code),
                    };

                    documentMatrix.SubmissionTypes.Add(subMatrix);
                }

            }

            return documentMatrix;
        }

        /// <summary>
        /// Scans every subType in the document, not just one section, and compares code attributes
        /// exactly. A null code is treated as an empty string, so it matches only subTypes whose
        /// code attribute is present and empty.
        /// </summary>
        public virtual List<Section> GetSections(XmlDocument doc, string subTypeCode)
        {
            List<Section> sections = new List<Entity.Section>();
            string code = subTypeCode ?? string.Empty;
            XmlNodeList contents = doc.SelectNodes("//subType");
            foreach (XmlNode node in contents)
            {
                if (node.Attributes["code"]?.Value != code)
                    continue;

                var parentNode = node.ParentNode;
                string content = node.Attributes["content"]?.Value;
                // Only subTypes with non-empty content produce a Section. Its element name, number
                // and name are read from the parent element's attributes.
                if (!string.IsNullOrEmpty(content))
                {
                    var section = new Section
                    {
                        SectionName = parentNode.Attributes["elementName"]?.Value,
                        Number = parentNode.Attributes["number"]?.Value,
                        Name = parentNode.Attributes["name"]?.Value,
                        Content = content
                    };

                    sections.Add(section);
                }
            }


            return sections;
        }

        #endregion

        /// <summary>
        /// Get a list of available template file path for a specific template version
        /// </summary>
        /// <param name="templatePath">Template path</param>
        /// <returns></returns>
        private List<string> GetAllSubTemplatePaths(string templatePath)
        {
            List<string> templatePaths = new List<string>();
            try
            {
                // The relative path is resolved against the application base directory.
                templatePath = TRS.Common.Win.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, templatePath);
                var templateFiles = TRS.Common.Win.IO.Directory.GetFiles(templatePath, "*.xml");
                if (templateFiles != null && templateFiles.Length > 0)
                    templatePaths.AddRange(templateFiles);
            }
            catch (Exception ex)
            {
                // Any failure is logged and an empty list is returned, so a missing folder leaves
                // that language with no nodes instead of stopping construction.
                _log.Error("There is an error while getting all files path", ex);
            }

            return templatePaths;
        }

        /// <summary>
        /// Get body element from a specific xml template file
        /// </summary>
        /// <param name="templatePath">Xml template file path</param>
        /// <returns></returns>
        private XElement GetTemplateXmlNode(string templatePath)
        {
            // A missing file, a missing root or a missing body gives null. Errors from
            // XDocument.Load are not caught here and reach the caller.
            string filePath = TRS.Common.Win.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, templatePath);
            if (TRS.Common.Win.IO.File.Exists(filePath))
            {
                XDocument doc = XDocument.Load(filePath);
                if (doc.Root != null)
                {
                    // Takes the first body element at any depth below the root.
                    var bodyNode = doc.Root.XPathSelectElement("descendant::body");
                    if (bodyNode != null)
                    {
                        return bodyNode;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Load all available region local langauge codes
        /// </summary>
        /// <param name="region"></param>
        /// <param name="regionVersion"></param>
        private void LoadRegionLocales(string region, string regionVersion)
        {
            // Runs only while the list is null. The list is created empty before any file is read,
            // so it is non-null even if reading fails.
            if (this._regionLocales == null)
            {
                this._regionLocales = new List<RegionLocale>();
                var langcodesFilePath = string.Empty;

                if (!string.IsNullOrEmpty(regionVersion) && !string.IsNullOrEmpty(region))
                {
                    var directoryName = TemplatePath.EctdConfigsPath + @"\" + region + @"\" + regionVersion + @"\region-locales";
                    var fileName = "region-locales.xml";
                    langcodesFilePath = directoryName + @"\" + fileName;
                }
                // When the region or version is empty, the path is empty, the logged path is empty
                // and no file is read.
                _log.DebugFormat("RegionalLocale file path is: {0}", langcodesFilePath);

                if (!string.IsNullOrEmpty(langcodesFilePath))
                {
                    // Parse or load errors are logged at debug level and leave the empty list,
                    // which makes the mapping load fall back to the default language.
                    try
                    {
                        if (TRS.Common.Win.IO.File.Exists(langcodesFilePath))
                        {
                            XDocument xDocument = XDocument.Load(langcodesFilePath);
                            this._regionLocales = new RegionLocaleParser().Parse(xDocument);
                        }
                    }
                    catch (Exception ex)
                    { _log.Debug(ex); }
                }
            }
        }

        public class DescriptiveObject
        {
            public string Name { get; set; }
            public string Description { get; set; }

            public string Version { get; set; }

            public string OldType { get; set; }
        }

        /// <summary>
        /// One result row from GetselectedSubmissionTypesParent: the type's value, its description,
        /// and the active types listed for it in the mapping block.
        /// </summary>
        public class SubmissionTypeMatrixItem
        {
            public string sequenceType { get; set; }
            public string description { get; set; }
            public List<Constrain> constrains { get; set; }
        }

        /// <summary>
        /// One allowed related submission type, holding the same value and description as its own
        /// row in the result.
        /// </summary>
        public class Constrain
        {
            public string sequenceType { get; set; }
            public string description { get; set; }
        }

        public class SubmissionTypeSimple
        {
            public string Value { get; set; }
            public string Description { get; set; }
        }
    }
}
