/*
 * Loads EAEU template XML files from the configuration folder into one static dictionary, and
 * answers lookups against it. LoadTemplate must run before the lookups. Until then every lookup
 * finds nothing and returns an empty string, the input code or the folder title. Each template
 * file becomes an EAEUTemplateItem with its nodes keyed by Code and a map from document type to
 * node code. GetICHMetadataFolderTitle reads format strings from nodes in the OutlineTree
 * template, fills them with metadata values, and falls back to the folder's own title.
 */
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VELTATIA.TRS.Viewer.EAEU.Logic
{

    /// <summary>
    /// Stands for one template XML file. A file without a Nodes element still yields an item, with
    /// a null TemplateName and empty maps.
    /// </summary>
    public class EAEUTemplateItem
    {
        public string TemplateName { get; set; }
        public Dictionary<string, EAEUTemplateNode> TemplateNodes { get; set; }
        /// <summary>
        /// Maps each DocType text to the Code of the node that listed it. The first node to list a
        /// document type keeps it.
        /// </summary>
        public Dictionary<string, string> DocumentTypes { get; set; }
    }


    /// <summary>
    /// Description is keyed by the lang attribute, with "en" when that attribute is missing. Format
    /// is the raw Format element, either plain format text or nested original or advanced elements
    /// with substance or product-name children.
    /// </summary>
    public class EAEUTemplateNode
    {
        public string Code { get; set; }
        public Dictionary<string, string> Description { get; set; }
        public string LeafPath { get; set; }
        public string TemplateNodeId { get; set; }
        public XElement Format { get; set; }
    } 

    public class EAEUTemplateIds
    {
        /// <summary>
        /// These ids are matched against TemplateNodeId in GetICHMetadataFolderTitle to choose how
        /// a folder title is built.
        /// </summary>
        protected const string ICH_M2_3_S = "ich-m2-3-s";
        protected const string ICH_M2_3_P = "ich-m2-3-p";
        protected const string ICH_M2_7_3 = "ich-m2-7-3";
        protected const string ICH_M3_2_A_1 = "ich-m3-2-a-1";
        protected const string ICH_M3_2_A_2 = "ich-m3-2-a-2";
        protected const string ICH_M3_2_A_3 = "ich-m3-2-a-3";
        protected const string ICH_M3_2_S = "ich-m3-2-s";
        protected const string ICH_M3_2_P = "ich-m3-2-p";
        protected const string ICH_M3_2_P_4 = "ich-m3-2-p-4";
        protected const string ICH_M5_3_5 = "ich-m5-3-5";
 
        /// <summary>
        /// These are the child element names inside Format, chosen by the isOriginal flag.
        /// </summary>
        protected const string ORIGINAL = "original";
        protected const string ADVANCED = "advanced";
        
        /// <summary>
        /// NULL_VALUE is the TemplateNodeId of the node whose Format text replaces the NULL
        /// placeholder in metadata values.
        /// </summary>
        protected const string NULL_VALUE = "null-value";
        protected const string NULL = "[NULL]";

        private static readonly ILog _log = LogManager.GetLogger(typeof(EAEUTemplateIds));

        /// <summary>
        /// This dictionary is static, so every instance shares it and loaded templates stay for the
        /// life of the process. Keys take the form templateName_subfolder.
        /// </summary>
        private static Dictionary<string, List<EAEUTemplateItem>> _templateIds = new Dictionary<string, List<EAEUTemplateItem>>();

        public Dictionary<string, List<EAEUTemplateItem>> TemplateIds
        {
            get { return _templateIds; }
        }

        /// <summary>
        /// Empty Constructor
        /// </summary>
        public EAEUTemplateIds()
        {
        }

        /// <summary>
        /// Every subfolder of the template folder is one key, and every XML file in it is one item.
        /// Example: templateName "EAEU" with subfolders "a" and "b" gives the keys "EAEU_a" and
        /// "EAEU_b".
        /// </summary>
        public void LoadTemplate(string templateName)
        {
            // Folders are joined with a backslash. Directory.GetDirectories throws when the folder
            // does not exist.
            string[] dirs = Directory.GetDirectories(TemplatePath.EAEUConfigsPath + "\\" + templateName);
            foreach (var dir in dirs)
            {
                string templateDir = templateName + "_" + Path.GetFileName(dir);
                // A subfolder whose key already exists makes the whole method return, so the
                // remaining subfolders in this listing are not visited either.
                if (TemplateIds.ContainsKey(templateDir)) return;
                TemplateIds.Add(templateDir, new List<EAEUTemplateItem>());
                string[] files = Directory.GetFiles(dir, "*.xml");
                // A subfolder with no XML files keeps its key with an empty list.
                if (files == null || files.Length == 0)
                {
                    continue;
                }
                foreach (var file in files)
                {
                    EAEUTemplateItem templateItem = new EAEUTemplateItem();
                    templateItem.TemplateNodes = new Dictionary<string, EAEUTemplateNode>();
                    templateItem.DocumentTypes = new Dictionary<string, string>();
                    // The item is added before the file is parsed. If XDocument.Load throws, an
                    // empty item stays in the list.
                    TemplateIds[templateDir].Add(templateItem);

                    XDocument doc = XDocument.Load(file);
                    XElement nodes = doc.Root.Element("Nodes");
                    if (nodes == null)
                    {
                        continue;
                    }
                    templateItem.TemplateName = doc.Root.Element("Name")?.Value;
                    foreach (var node in nodes.Elements("Node"))
                    {
                        EAEUTemplateNode templateNode = new EAEUTemplateNode() {Description = new Dictionary<string, string>()};
                        templateNode.Code = node.Element("Code")?.Value;
                        templateNode.LeafPath = node.Element("LeafPath")?.Value;
                        templateNode.TemplateNodeId = node.Element("TemplateNodeId")?.Value;
                        templateNode.Format = node.Element("Format");
                        var descriptions = node.Elements("Description");
                        foreach (var description in descriptions)
                        {
                            string lang = description.Attribute("lang")?.Value;
                            // Only the first description for each language is kept.
                            if (string.IsNullOrEmpty(lang)) lang = "en";
                            if (!templateNode.Description.ContainsKey(lang)) templateNode.Description.Add(lang, description.Value);

                            // Document types are read inside the description loop. A node with no
                            // Description element adds no document types, and repeated passes are
                            // harmless because of the ContainsKey check.
                            XElement docTypes = node.Element("DocTypes");
                            if (docTypes != null)
                            {
                                foreach (var datType in docTypes.Elements("DocType"))
                                {
                                    string docTypeCode = datType.Value;
                                    if (!string.IsNullOrEmpty(docTypeCode) && !templateItem.DocumentTypes.ContainsKey(docTypeCode))
                                        templateItem.DocumentTypes.Add(docTypeCode, templateNode.Code);
                                }
                            }
                        }
                        // A null Code or a Code repeated within one file makes Dictionary.Add
                        // throw, which stops the load.
                        templateItem.TemplateNodes.Add(templateNode.Code, templateNode);
                    }
                }

            }
        }

        /// <summary>
        /// In each list this takes the first item with the given template name. If that item lacks
        /// the code, the search moves on to the next list. When the language is missing it returns
        /// the first stored description, and null if the node has none. Example: stored en
        /// "Quality" and requested "fr" gives "Quality".
        /// </summary>
        public string GetTemplateDescription(string code, string langCode, string templateName)
        {
            if (string.IsNullOrEmpty(code))
                return string.Empty;

            foreach (var templateIdList in TemplateIds.Values)
            {
                var mi = templateIdList.FirstOrDefault(e => e.TemplateName == templateName);
                if (mi == null)
                    continue;

                if (mi.TemplateNodes.ContainsKey(code))
                {
                    EAEUTemplateNode mn = mi.TemplateNodes[code];
                    return mn.Description.ContainsKey(langCode) ? mn.Description[langCode] : mn.Description.Values.FirstOrDefault();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Turns a document type code into the node code registered for it. An unknown code comes
        /// back unchanged, and null or empty input gives an empty string.
        /// </summary>
        public string GetTranslationCode(string code)
        {
            if (string.IsNullOrEmpty(code))
                return string.Empty;

            foreach (var templateIdList in TemplateIds.Values)
            {
                foreach (var mi in templateIdList)
                {
                    if (mi.DocumentTypes.ContainsKey(code))
                    {
                        return mi.DocumentTypes[code];
                    }
                }
            }
            return code;
        }

        /// <summary>
        /// A known code whose node has no LeafPath returns an empty string, while an unknown code
        /// returns the code itself.
        /// </summary>
        public string GetLeafPath(string code)
        {
            if (string.IsNullOrEmpty(code))
                return string.Empty;

            foreach (var templateIdList in TemplateIds.Values)
            {
                foreach (var mi in templateIdList)
                {
                    EAEUTemplateNode mn = null;
                    if (mi.TemplateNodes.ContainsKey(code))
                    {
                        mn = mi.TemplateNodes[code];
                        return !string.IsNullOrEmpty(mn.LeafPath) ? mn.LeafPath : "";
                    }
                }
            }
            return code;
        }

        /// <summary>
        /// Each case gets a format string from the node with that TemplateNodeId and fills its
        /// positional placeholders with metadata values. Example: format "{0} ({1})" with substance
        /// "X" and manufacturer "Y" gives "X (Y)". A format that uses more placeholders than the
        /// arguments given makes string.Format throw a FormatException.
        /// </summary>
        public string GetICHMetadataFolderTitle(MetadataFolder metadataFolder, string templateNodeId, bool isSubstance, bool isOriginal, string languageCode)
        {
            string folderTitle = string.Empty;
            string formatString = string.Empty;

            switch (templateNodeId)
            {
                case ICH_M2_3_S:
                    formatString = GetICHMetadataFormat(ICH_M2_3_S, languageCode);
                    if (string.IsNullOrEmpty(formatString)) break;
                    folderTitle = string.Format(formatString, GetMetadataValue(metadataFolder, "substance", languageCode), GetMetadataValue(metadataFolder, "manufacturer", languageCode));
                    break;
                case ICH_M2_3_P:
                    formatString = GetICHMetadataFormat(ICH_M2_3_P, languageCode);
                    if (string.IsNullOrEmpty(formatString)) break;
                    folderTitle = string.Format(formatString, GetMetadataValue(metadataFolder, "product-name", languageCode), GetMetadataValue(metadataFolder, "dosageform", languageCode), GetMetadataValue(metadataFolder, "manufacturer", languageCode));
                    break;
                case ICH_M2_7_3:
                    formatString = GetICHMetadataFormat(ICH_M2_7_3, languageCode);
                    if (string.IsNullOrEmpty(formatString)) break;
                    folderTitle = string.Format(formatString, GetMetadataValue(metadataFolder, "indication", "en"), languageCode);
                    break;
                case ICH_M3_2_A_1:
                    // The format comes from Format/original or Format/advanced and then its
                    // substance or product-name child. The argument order depends on isSubstance:
                    // the substance case starts with substance and manufacturer, and the product
                    // case starts with product name and dosage form.
                    formatString = GetICHMetadataFormat(ICH_M3_2_A_1, isSubstance, isOriginal, languageCode);
                    if (!string.IsNullOrEmpty(formatString) & isSubstance)
                    {
                        folderTitle = string.Format(formatString, GetMetadataValue(metadataFolder, "substance", languageCode), GetMetadataValue(metadataFolder, "manufacturer", languageCode),
                        GetMetadataValue(metadataFolder, "product-name", languageCode), GetMetadataValue(metadataFolder, "dosageform", languageCode));
                    }
                    else if (!string.IsNullOrEmpty(formatString) && !isSubstance)
                    {
                        folderTitle = string.Format(formatString, GetMetadataValue(metadataFolder, "product-name", languageCode), GetMetadataValue(metadataFolder, "dosageform", languageCode),
                        GetMetadataValue(metadataFolder, "manufacturer", languageCode), GetMetadataValue(metadataFolder, "substance", languageCode));
                    }
                    break;
                case ICH_M3_2_A_2:
                    formatString = GetICHMetadataFormat(ICH_M3_2_A_2, isSubstance, isOriginal, languageCode);
                    if (!string.IsNullOrEmpty(formatString) & isSubstance)
                    {
                        folderTitle = string.Format(formatString, GetMetadataValue(metadataFolder, "substance", languageCode), GetMetadataValue(metadataFolder, "manufacturer", languageCode),
                            GetMetadataValue(metadataFolder, "product-name", languageCode), GetMetadataValue(metadataFolder, "dosageform", languageCode));
                    }
                    else if (!string.IsNullOrEmpty(formatString) && !isSubstance)
                    {
                        // For the product case, the A_2 format only has to exist. The title is
                        // built from the A_1 product format instead.
                        formatString = GetICHMetadataFormat(ICH_M3_2_A_1, false, isOriginal, languageCode);
                        folderTitle = string.Format(formatString, GetMetadataValue(metadataFolder, "product-name", languageCode), GetMetadataValue(metadataFolder, "dosageform", languageCode),
                            GetMetadataValue(metadataFolder, "manufacturer", languageCode), GetMetadataValue(metadataFolder, "substance", languageCode));
                    }
                    break;
                case ICH_M3_2_A_3:
                    formatString = GetICHMetadataFormat(ICH_M3_2_A_3, languageCode);
                    if (string.IsNullOrEmpty(formatString)) break;
                    folderTitle = string.Format(formatString, GetMetadataValue(metadataFolder, "novel-excipient", languageCode));
                    break;
                case ICH_M3_2_S:
                    formatString = GetICHMetadataFormat(ICH_M3_2_S, languageCode);
                    if (string.IsNullOrEmpty(formatString)) break;
                    folderTitle = string.Format(formatString, GetMetadataValue(metadataFolder, "substance", languageCode), GetMetadataValue(metadataFolder, "manufacturer", languageCode));
                    break;
                case ICH_M3_2_P:
                    formatString = GetICHMetadataFormat(ICH_M3_2_P, languageCode);
                    if (string.IsNullOrEmpty(formatString)) break;
                    folderTitle = string.Format(formatString, GetMetadataValue(metadataFolder, "product-name", languageCode), GetMetadataValue(metadataFolder, "dosageform", languageCode),
                                          GetMetadataValue(metadataFolder, "manufacturer", languageCode));
                    break;
                case ICH_M3_2_P_4:
                    formatString = GetICHMetadataFormat(ICH_M3_2_P_4, languageCode);
                    if (string.IsNullOrEmpty(formatString)) break;
                    folderTitle = string.Format(formatString, GetMetadataValue(metadataFolder, "excipient", languageCode));
                    break;
                case ICH_M5_3_5:
                    formatString = GetICHMetadataFormat(ICH_M5_3_5, languageCode);
                    if (string.IsNullOrEmpty(formatString)) break;
                    folderTitle = string.Format(formatString, GetMetadataValue(metadataFolder, "indication", languageCode));
                    break;
                default:
                    break;
            }
            // Any id without a case, a missing format, or a format that produces an empty string
            // leaves the folder's own title.
            if (string.IsNullOrEmpty(folderTitle)) folderTitle = metadataFolder.Title;
            return folderTitle;
        }

        /// <summary>
        /// Takes the first metadata entry whose name matches exactly, with case counted. The NULL
        /// placeholder inside it is replaced by the NULL_VALUE text when that text exists. Example:
        /// "[NULL] mg" with null text "n/a" gives "n/a mg". With no matching entry the result is
        /// the null text, or "[NULL]" when that is empty.
        /// </summary>
        private string GetMetadataValue(MetadataFolder metadataFolder, string metadataName, string langCode="en")
        {
            string nullValue = GetICHMetadataFormat(NULL_VALUE, langCode);
            foreach (Metadata md in metadataFolder.MetadataGroup.MetaList)
            {
                if (md.Name.Equals(metadataName))
                {
                    return md.Value.Contains(NULL) && !string.IsNullOrEmpty(nullValue)? md.Value.Replace(NULL, nullValue) : md.Value;
                }
            }
            return !string.IsNullOrEmpty(nullValue) ? nullValue : NULL;
        }

        /// <summary>
        /// Example: isOriginal false and isSubstance true read Format/advanced/substance. A missing
        /// path gives an empty string, never null.
        /// </summary>
        private string GetICHMetadataFormat(string metadataName, bool isSubstance, bool isOriginal, string langCode, string templateName = null)
        {
            templateName = templateName == null ? EAEUConstants.TemplateNameOutlineTree : templateName;

            var modeElem = isOriginal ? ORIGINAL : ADVANCED;
            var typeElem = isSubstance ? "substance" : "product-name";

            // FirstOrDefault takes the value from the first matching node only. If that node lacks
            // the child element the result is empty, even when a later node has it.
            var value = TemplateIds.Values
                 .SelectMany(list => list)
                 .Where(item => item.TemplateName == templateName)
                 .SelectMany(item => item.TemplateNodes.Values)
                 .Where(node => node.TemplateNodeId == metadataName)
                 .Select(node => node.Format)
                 .Select(fmt => fmt?.Element(modeElem)?.Element(typeElem)?.Value)
                 .FirstOrDefault();

            return value ?? string.Empty;
        }

        /// <summary>
        /// This returns the combined text of the whole Format element, or null when no node
        /// matches, so callers test with IsNullOrEmpty.
        /// </summary>
        private string GetICHMetadataFormat(string metadataName, string langCode, string templateName = null)
        {
            templateName = templateName == null ? EAEUConstants.TemplateNameOutlineTree : templateName;

            var value = TemplateIds.Values
                .SelectMany(list => list)
                .Where(item => item.TemplateName == templateName)
                .SelectMany(item => item.TemplateNodes.Values)
                .Where(node => node.TemplateNodeId == metadataName)
                .Select(node => node.Format?.Value)
                .FirstOrDefault();

            return value;
        }

        /// <summary>
        /// The result is a description text, not a code. The first node across all templates whose
        /// LeafPath contains leafPath wins, matched without regard to case and with backslashes
        /// read as forward slashes. Example: "m3\32" matches a LeafPath of "m3/32-body-data/x".
        /// </summary>
        public string GetCodebyLeafPath(string leafPath, string langCode, string templateName = null)
        {
            if (string.IsNullOrEmpty(templateName)) templateName = EAEUConstants.TemplateNameOutlineTree;

            if (string.IsNullOrWhiteSpace(leafPath)) return "";

            leafPath = leafPath.Replace("\\", "/");

            var nodes = TemplateIds.Values.SelectMany(list => list).SelectMany(item => item.TemplateNodes.Values);

            var sectionCode = nodes.FirstOrDefault(n =>
                n != null &&
                !string.IsNullOrEmpty(n.LeafPath) &&
                n.LeafPath.Replace("\\", "/").IndexOf(leafPath, StringComparison.OrdinalIgnoreCase) >= 0);

            if (sectionCode == null || sectionCode.Description == null) return "";

            var dict = sectionCode.Description;

            // The fallback order is the requested language, then "en", then any description that
            // is not blank, and finally a single space.
            if (!string.IsNullOrWhiteSpace(langCode) && dict.TryGetValue(langCode, out var lang) && !string.IsNullOrWhiteSpace(lang))
                return lang;

            if (dict.TryGetValue("en", out var en) && !string.IsNullOrWhiteSpace(en))
                return en;

            var anyVal = dict.Values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
            return string.IsNullOrWhiteSpace(anyVal) ? " " : anyVal;
        }

        /// <summary>
        /// Maps given code to TemplateNodeId.
        /// </summary>
        public string GetTemplateNodeIdFromCode(string code, string templateName)
        {
            // This needs an item with the given name that holds the code with a non-empty
            // TemplateNodeId. Otherwise the code is returned unchanged.
            if (string.IsNullOrEmpty(code))
                return string.Empty;

            foreach (var templateIdList in TemplateIds.Values)
            {
                var mi = templateIdList.FirstOrDefault(e => e.TemplateName == templateName && e.TemplateNodes.ContainsKey(code) && !string.IsNullOrEmpty(e.TemplateNodes[code].TemplateNodeId));
                if (mi != null)
                {
                    return mi.TemplateNodes[code].TemplateNodeId;
                }
            }
            return code;
        }
    }
}
