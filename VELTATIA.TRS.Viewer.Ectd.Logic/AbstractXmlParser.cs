/*
 * Builds the viewer's folder tree for a submission from an XML backbone held as XElement nodes.
 * ProcessNode picks a path from the current read mode and the expand key. From there
 * ProcessNodeAndContent, ProcessSubFolder, ProcessLeafsCurrentFolder or flat paging lead to
 * ProcessNodeContent, which sends each element to ProcessLeafNode, ProcessNodeExtension or the
 * subclass's ProcessSpecialNode. Results go into the Submission's AllNodeContent, keyed by parent
 * tree path, along with tree titles, href cross-references and leaf reference entries. Callers
 * must set the mode and language fields before processing. TemplateNodeIdMapping supplies node
 * ids, names and per-locale titles. Paging state passes between calls through submission.NextLeaf
 * and an expand cache entry per folder.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Utilities;
using static System.IO.Path;

namespace VELTATIA.TRS.Viewer.Ectd.Logic
{
    /// <summary>
    /// Base parser that derived parsers complete by supplying their special node names, special
    /// path segments, special node handling, metadata folder titles and the template node mapping
    /// that most path and title lookups depend on.
    /// </summary>
    public abstract class AbstractXmlParser : XmlProcessing
    {
        #region Constructors

        protected AbstractXmlParser() : base()
        {
        }

        #endregion Constructors

        #region Fields and Properties

        /// <summary>
        /// Read from configuration on first access, defaulting to true, then cached for the life of
        /// the instance. When false, no href references are recorded and GetFolderNodePath returns
        /// an empty path.
        /// </summary>
        public bool SupportCrossReference
        {
            get
            {
                if (!_supportCrossReference.HasValue)
                {
                    _supportCrossReference = ViewerAppSettings.GetConfigValue("SupportCrossReference", true);
                }
                return _supportCrossReference.Value;
            }
        }

        protected string _regionVersion = "";
        protected const string NODE_EXTENSION = "node-extension";
        protected const string TITLE = "title";
        /// <summary>
        /// A deleted-node title configured as exactly this placeholder (case-insensitive) tells
        /// GetLeafTitle to keep the leaf's own title.
        /// </summary>
        protected const string TITLE_CONFIGURATION = "${Title}";
        protected const string LEAF = "leaf";
        /// <summary>
        /// Prefixed attribute name passed to the Util attribute helpers; ProcessSearchLeaf resolves
        /// the href through the in-scope xlink namespace instead.
        /// </summary>
        protected const string XLINK_HREF = "xlink:href";
        protected const string M1_ELEMENT_NAME = "m1-administrative-information-and-prescribing-information";
        /// <summary>
        /// Returned by M1NodeName; GetParentpathBasedOnXmlElementName rewrites this segment to the
        /// standard M1 element name.
        /// </summary>
        private string _m1NodeName = "m1-regional";
        /// <summary>
        /// Aliases applied to "{name}" placeholders in template leaf paths in GetFolderNodePath, so
        /// a placeholder written as language or product resolves to the attribute names xml:lang
        /// and product-name.
        /// </summary>
        protected Dictionary<string, string> _specialMetaName = new Dictionary<string, string>() { { "language", "xml:lang" }, { "product", "product-name" } };
        protected const string NODE_3_2_R_1_2 = "3.2.R.1.2 Reference product/s (local and foreign)";
        protected const string NODE_3_2_R_6 = "3.2.R.6 Materials of animal and/or human origin";
        private const string M32A3 = "m3-2-a-3-excipients";
        protected const string NODE_REDUNDANT_3_2_R_1_1_PATH = "ich-m3/ich-m3-2/ich-m3-2-r/3.2.R.1 Pharmaceutical and Biological availability/3.2.R.1.2 Reference product";
        protected const string NODE_REDUNDANT_3_2_R_6_PATH = "ich-m3/ich-m3-2/ich-m3-2-r/3.2.R.6 Materials of animal and";
        protected Dictionary<string, bool> _xHrefs = new Dictionary<string, bool>();
        /// <summary>
        /// Selects which locale's template nodes are used for node ids, names and titles.
        /// SearchContentMetadata also compares it, case-insensitively, with each description's
        /// Code.
        /// </summary>
        protected string _languageCode = "en";
        /// <summary>
        /// Stored by ProcessNode on each call and read by ProcessSubFolder, which skips the
        /// metadata subfolder shortcut when the key carries "++".
        /// </summary>
        protected string _expandNode = "";
        /// <summary>
        /// Decides the branch in ProcessNode and whether ProcessLeafNode computes a parent path.
        /// </summary>
        protected ReadModeType _readMode = ReadModeType.None;
        /// <summary>
        /// Only affects ProcessNode. With FetchLeafInMemory, ExpandAllNode and ValidateSequence
        /// collect every relevant descendant in one flat, paged list.
        /// </summary>
        protected EctdProcessMode _processingMode = EctdProcessMode.Normal;
        private bool? _supportCrossReference;

        /// <summary>
        /// Local element names treated as special nodes: in GetSingleXPath, in SearchContent, in
        /// the workflow report and in the in-memory collection of ProcessNode.
        /// </summary>
        protected abstract List<string> SpecialNodes { get; }

        #endregion Fields and Properties

        #region Abstract Methods

        /// <summary>
        /// Path segment for a special node, used by GetSingleXPath through string interpolation, so
        /// a null result becomes an empty segment.
        /// </summary>
        protected abstract object GetSpecialPath(XElement xmlNode);

        /// <summary>
        /// Receives every element whose local name is neither leaf nor node-extension when
        /// ProcessNodeContent dispatches.
        /// </summary>
        protected abstract void ProcessSpecialNode(XElement xmlNode, Submission submission, string rootName,
                                                   ModuleType module, string xPath);

        /// <summary>
        /// Source of template nodes by name, by id and by locale, and of the _regionLocales list.
        /// AddTitleDictionary, ConvertToNodeId and the name and title converters check it for null;
        /// other callers dereference it directly.
        /// </summary>
        protected abstract VELTATIA.TRS.Viewer.Ectd.Core.Logic.AbsTemplateNodeIdMapping TemplateNodeIdMapping { get; set; }

        protected abstract ModuleType GetModule(XElement xmlNode);

        /// <summary>
        /// Per-locale titles for a special node. SearchContent matches the search text against
        /// these.
        /// </summary>
        protected abstract List<DescriptionTitle> GetMetadataFolderDisplayTitle(Submission submission,
                                                                                XElement xmlNode);

        #endregion Abstract Methods

        #region Methods

        /// <summary>
        /// Builds an extension folder without adding it to the submission. Title and
        /// NodeExtensionTitle both receive the given title.
        /// </summary>
        protected ExtensionFolder CreateExtensionNode(Submission submission, string title, string fullParentPath,
                                                      string module)
        {
            var extensionNode = new ExtensionFolder(submission) { NodeExtensionTitle = title };
            extensionNode.TreeParentFullPath = fullParentPath;
            extensionNode.Module = module;
            extensionNode.Title = title;
            return extensionNode;
        }

        /// <summary>
        /// Overridable M1 folder name. Only the path rewrite in GetParentpathBasedOnXmlElementName
        /// reads it.
        /// </summary>
        protected virtual string M1NodeName
        {
            get
            {
                return this._m1NodeName;
            }
        }

        /// <summary>
        /// Only an empty display title falls back to the title. A null display title is kept as
        /// null, because the comparison is with "".
        /// </summary>
        protected PlaceHolderFolder CreatePlaceHolderFolder(Submission submission, string title, string fullParentPath,
                                                      string module, string displayTitle = "")
        {
            displayTitle = displayTitle == "" ? title : displayTitle;
            return new PlaceHolderFolder(submission) { Title = title, DisplayTitle = displayTitle, TreeParentFullPath = fullParentPath, Module = module };
        }


        /// <summary>
        /// Page size for the paged loops in ProcessNode and ProcessLeafsCurrentFolder. It is
        /// re-read on every call with "800" as the default, and int.Parse throws FormatException if
        /// the configured value is not an integer.
        /// </summary>
        public int GetMaxNumberOfNodesToProccessing()
        {
            return int.Parse(ViewerAppSettings.GetViewerConfigValue("MaxNumberOfNodesToProccessing", "800"));
        }
        /// <summary>
        /// Only the first leaf found anywhere below the node is processed, not every leaf. This
        /// keeps the initial tree small.
        /// </summary>
        protected virtual void ProcessFirstNode(XElement xmlNode, Submission submission, string rootPath, bool isRegional, ModuleType module)
        {
            List<XElement> leafNodes = new List<XElement>();

            var leaf = GetDescendantsElements(xmlNode, LEAF).FirstOrDefault();
            if (leaf != null)
                leafNodes.Add(leaf);

            if (leafNodes != null && leafNodes.Count > 0)
            {
                foreach (XElement xelement in leafNodes)
                {
                    // The path passed is that of the leaf's parent, so it becomes the leaf's
                    // TreeParentFullPath.
                    var xPath = GetXPath(xelement.Parent, rootPath, submission);
                    ProcessLeafNode(xelement, submission, rootPath, isRegional, module, xPath);
                }
            }
        }
        /// <summary>
        /// Adds the leaves chosen by searchType, together with their node-extension ancestors, so a
        /// search hit can be shown with its folder chain. searchLeafId is an ID, a file path or a
        /// checksum, depending on the mode.
        /// </summary>
        public void ProcessSearchLeaf(XElement xmlNode, Submission submission, string rootPath, bool isRegional,
            ModuleType module, string searchLeafId, ReadModeType searchType)
        {
            List<XElement> leafNodes = new List<XElement>();

            switch (searchType)
            {
                case ReadModeType.SearchById:
                    // Every leaf whose ID attribute equals the key exactly is taken, so duplicate
                    // IDs yield several leaves.
                    leafNodes = GetDescendantsElements(xmlNode, LEAF).Where(n => n.Attributes().Any(lc => lc.Name.LocalName == "ID" && lc.Value == searchLeafId)).ToList();
                    break;
                case ReadModeType.SearchByHrefLink:
                    foreach (var n in GetDescendantsElements(xmlNode, LEAF))
                    {
                        var xlink = n.Attribute(n.GetNamespaceOfPrefix("xlink") + "href");
                        if (string.IsNullOrEmpty(xlink?.Value))
                        {
                            continue;
                        }
                        // Example: searchLeafId "C:\Dossier\0001\m1\a.pdf" becomes
                        // "c:/dossier/0001/m1/a.pdf". The href "../m1/a.pdf" becomes "m1/a.pdf",
                        // which is contained in it, so that leaf is taken.
                        var replacePath = xlink.Value;
                        // Containment check against the searched path, which is case-insensitive
                        // and backslash-tolerant. The href has its "../" prefixes removed first.
                        // The loop stops at the first match, so at most one leaf is returned.
                        if (searchLeafId.ToLower().Replace("\\", "/").Contains(replacePath.Replace("../", "").ToLower()))
                        {
                            leafNodes.Add(n);
                            break;
                        }
                    }
                    break;
                case ReadModeType.FetchAllLeaf:
                    // Every leaf that has an ID attribute is taken, whatever its value.
                    // searchLeafId plays no part in this mode.
                    leafNodes = GetDescendantsElements(xmlNode, LEAF).Where(n => n.Attributes().Any(lc => lc.Name.LocalName == "ID")).ToList();
                    break;
                case ReadModeType.SearchByChecksum:
                    // Checksum match is exact and case-sensitive, and all matching leaves are
                    // taken.
                    leafNodes = GetDescendantsElements(xmlNode, LEAF).Where(n => n.Attributes().Any(lc => lc.Name.LocalName == "checksum" && lc.Value == searchLeafId)).ToList();
                    break;
            }
            // An unmatched search type leaves the list empty, and nothing is added.
            if (leafNodes != null && leafNodes.Any())
            {
                Dictionary<XElement, string> xPathDict = new Dictionary<XElement, string>();
                foreach (XElement node in leafNodes)
                {
                    // Parent XPaths are cached per call, so sibling leaves compute them only once.
                    var xPath = node.Parent == null ? "" : BuildXPath(node, xPathDict, rootPath, submission);
                    // Every node-extension ancestor of a found leaf is also turned into a folder,
                    // so the leaf's parent path exists in the tree. One extension can be added
                    // once for each matched leaf below it.
                    for (XElement node1 = node; node1.Parent != null; node1 = node1.Parent)
                    {
                        if (node1.Parent.Name.LocalName == NODE_EXTENSION)
                        {
                            // The folder's own XPath is that of its parent, and is empty when the
                            // extension sits directly under the document root.
                            var extensionFolderXapth = node1.Parent.Parent == null ? "" : BuildXPath(node1.Parent, xPathDict, rootPath, submission);
                            ProcessNodeExtension(node1.Parent, submission, rootPath, module, extensionFolderXapth);
                        }
                    }
                    // The leaf is added after its extension ancestors, so its parent folders are
                    // already present in AllNodeContent.
                    ProcessLeafNode(node, submission, rootPath, isRegional, module, xPath);
                }
            }
        }

        /// <summary>
        /// True when a leaf whose operation is not delete has an ID not found as a substring of
        /// searchLeafId, or when a leaf whose operation is not replace has a modified-file with '#'
        /// whose part after the first '#' is not found in searchLeafId. A delete leaf can still
        /// reach the second test.
        /// </summary>
        private bool IsNotInLeafId(XElement node, string searchLeafId)
        {
            if (node.Attributes().Any(lc => lc.Name.LocalName == "operation" && string.Compare(lc.Value, "delete", true) != 0))
            {
                if (node.Attributes().Any(lc => lc.Name.LocalName == "ID" && !searchLeafId.Contains(lc.Value)))
                    return true;
            }

            if (node.Attributes().Any(lc => lc.Name.LocalName == "operation" && string.Compare(lc.Value, "replace", true) != 0))
            {
                if (node.Attributes().Any(lc => lc.Name.LocalName == "modified-file" && lc.Value.Contains("#") && !searchLeafId.Contains(lc.Value.Split('#')[1])))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// One entry is produced per leaf, node-extension or special descendant, at any depth. The
        /// title comes from ConvertToNodeTitle of the element's local name, which is empty when no
        /// template node id equals that name.
        /// </summary>
        protected List<LeafNode> ProcessNodeForWorkflowReport(XElement xmlNode, string submissionNumber)
        {
            List<LeafNode> leafNodes = new List<LeafNode>();

            var leafs = xmlNode.Descendants().Where(n => (n.Name.LocalName == LEAF) ||
                (n.Name.LocalName == NODE_EXTENSION) ||
                SpecialNodes.Contains(n.Name.LocalName));

            foreach (XElement xLeaf in leafs)
            {
                LeafNode l = new LeafNode();
                l.WorkflowKey = "";
                l.WorkflowTitle = ConvertToNodeTitle(xLeaf.Name.LocalName);
                leafNodes.Add(l);
            }

            return leafNodes;
        }

        /// <summary>
        /// Returns the first candidate whose attributes all match the parsed pairs, or null when
        /// metadataVal is empty, selNodes is empty or nothing matches.
        /// </summary>
        protected virtual XElement SearchMetaDataXmlNode(Submission submission, string nodeName, string metadataVal, List<XElement> selNodes)
        {
            XElement selNode = null;

            // metadataVal has the form "name::value__name::value". Pairs without "::" are ignored.
            if (metadataVal != null && !String.IsNullOrEmpty(metadataVal) && selNodes.Count > 0)
            {
                string[] metaNameValue = metadataVal.Split(new string[] { "__" }, StringSplitOptions.None);
                List<string> metaNames = new List<string>();
                List<string> metaValues = new List<string>();

                foreach (string item in metaNameValue)
                {
                    // Only the first two parts are used, so "a::b::c" yields name a and value b.
                    string[] metDetail = item.Split(new string[] { "::" }, StringSplitOptions.None);

                    if (metDetail.Length > 1)
                    {
                        // Example: "language::en__product::x" gives names [language, product] and
                        // values [en, x], so only candidates with exactly two attributes are
                        // considered.
                        metaNames.Add(metDetail[0]);
                        metaValues.Add(metDetail[1]);
                    }
                }

                foreach (XElement tempNode in selNodes)
                {
                    List<XAttribute> attrList = tempNode.Attributes().ToList();

                    // A candidate must have exactly as many attributes as parsed pairs. Each
                    // attribute's name and value are checked separately for membership in the
                    // lists, so a name from one pair combined with a value from another also
                    // counts.
                    if (attrList.Count != metaNames.Count)
                    {
                        continue;
                    }

                    int foundCnt = 0;

                    foreach (XAttribute ar in attrList)
                    {
                        if (metaNames.IndexOf(Util.GetXmlAttributeName(tempNode, ar)) >= 0 && metaValues.IndexOf(ar.Value) >= 0)
                        {
                            foundCnt++;
                        }
                    }

                    // If no pair parses, a candidate with no attributes matches with foundCnt 0,
                    // and the first such candidate is returned.
                    if (foundCnt == attrList.Count)
                    {
                        selNode = tempNode;
                        break;
                    }
                }
            }
            return selNode;
        }
        /// <summary>
        /// The namespace is taken from xmlNode's own name. The result is a lazy query that is
        /// enumerated again each time a caller iterates it.
        /// </summary>
        protected IEnumerable<XElement> GetDescendantsElements(XElement xmlNode, string name)
        {
            XNamespace ns = xmlNode.Name.Namespace;
            if (!String.IsNullOrEmpty(ns.NamespaceName))
            {
                IEnumerable<XElement> resultWithNamespace = xmlNode.Descendants(ns + name);
                // Falls back to non-namespaced names when the namespaced lookup finds nothing.
                // This happens with documents whose children are unqualified under a namespaced
                // root.
                if (resultWithNamespace is null || resultWithNamespace.Count() == 0)
                {
                    return xmlNode.Descendants(name);
                }
                // The namespaced query is returned only when it found at least one element;
                // Count() has already run it once.
                return xmlNode.Descendants(ns + name);
            }
            return xmlNode.Descendants(name);
        }
        /// <summary>
        /// Called for each descendant during a content search. Leaves, node-extensions and special
        /// nodes can match; other elements always return false.
        /// </summary>
        protected virtual bool SearchContent(XElement xmlNode, string contentSearch, string rootPath, Submission submission)
        {
            if (xmlNode.Name.LocalName == LEAF)
            {
                // A leaf matches on its title or on the file name of its href, in both cases as a
                // case-insensitive substring.
                if (GetDescendantsElements(xmlNode, TITLE).Any(lc => lc.Value.IndexOf(contentSearch, StringComparison.OrdinalIgnoreCase) >= 0)
                    || GetFileName(Util.GetAttributeValueInXmlNode(xmlNode, XLINK_HREF)).IndexOf(contentSearch, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            else if (xmlNode.Name.LocalName == NODE_EXTENSION)
            {
                // A localized description exists only for titles containing a "{{code}}" template.
                // Otherwise the raw title text is searched.
                List<DescriptionTitle> lstTitle = GetNodeExtensionDescription(submission, xmlNode);

                if (lstTitle != null && lstTitle.Count > 0)
                {
                    return SearchContentMetadata(lstTitle, contentSearch);
                }

                return GetDescendantsElements(xmlNode, TITLE).Any(lc => lc.Value.IndexOf(contentSearch, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            if (SpecialNodes.Contains(xmlNode.Name.LocalName))
            {
                List<DescriptionTitle> descriptionTitles = GetMetadataFolderDisplayTitle(submission, xmlNode);

                if (descriptionTitles != null && descriptionTitles.Count > 0)
                {
                    return SearchContentMetadata(descriptionTitles, contentSearch, xmlNode);
                }
            }

            return false;
        }
        /// <summary>
        /// Builds locale descriptions only, without adding anything to the submission. Example:
        /// title "{{abc}} Extra" with a template node "abc" whose title is "Cover letter: details"
        /// gives "Cover letter Extra" for that locale, with the raw title as Value.
        /// </summary>
        protected virtual List<DescriptionTitle> GetNodeExtensionDescription(Submission submission, XElement xmlNode)
        {
            List<DescriptionTitle> lstTitle = new List<DescriptionTitle>();
            ExtensionFolder tempNode = new ExtensionFolder(submission) { Title = GetXmlNodeText(xmlNode, TITLE), NodeExtensionTitle = GetXmlNodeText(xmlNode, TITLE) };
            ExtensionFolder folder = tempNode;
            // Matches the first "{{...}}" token. Each locale that has a template node yields one
            // description, with the token replaced by the part of the template title before the
            // first ':'.
            Regex regex = new Regex(@"\{\{(.*?)\}\}");
            Match match = regex.Match(folder.NodeExtensionTitle);
            string originalNodeExtensionTitle = folder.NodeExtensionTitle;
            if (match.Success)
            {
                string templateCode = match.Value;

                var regionLocales = this.TemplateNodeIdMapping._regionLocales;

                foreach (var itemLocale in regionLocales)
                {
                    // Every brace is stripped from the token, so "{{abc}}" is looked up as "abc"
                    // for each region locale.
                    var templateNode = this.TemplateNodeIdMapping.GetTemplateNode(templateCode.Replace("{", "").Replace("}", ""), itemLocale.Code);
                    if (templateNode != null)
                    {
                        string[] titleArr = templateNode.Title.Split(':');
                        // Each locale starts from the original title, so one locale's replacement
                        // never carries over into another's.
                        folder.NodeExtensionTitle = originalNodeExtensionTitle.Replace(templateCode, titleArr[0]);
                        lstTitle.Add(new DescriptionTitle
                        {
                            Code = itemLocale.Code,
                            Description = folder.NodeExtensionTitle,
                            Value = folder.Title
                        });
                    }
                }
            }

            return lstTitle;
        }

        /// <summary>
        /// Example: search "Module 1" becomes "module1". The description "&lt;font
        /// color='red'&gt;Module 1&lt;/font&gt; Admin" formats to "Module1Admin", which contains
        /// it, so the result is true if its Code equals the current language.
        /// </summary>
        protected virtual bool SearchContentMetadata(List<DescriptionTitle> descriptionTitles, string contentSearch, XElement xmlNode = null)
        {
            DescriptionTitle match = descriptionTitles.FirstOrDefault(title =>
            {
                string formattedDescription = FormatDisplayTitle(title.Description);
                // Spaces are removed from both sides, so "Module 1" matches "Module1". Only the
                // description for the current language code counts.
                string trimmedSearchContent = contentSearch.Replace(" ", string.Empty).ToLower();
                return formattedDescription.ToLower().Contains(trimmedSearchContent) && title.Code.ToLower() == this._languageCode.ToLower();
            });
            if (match != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Entry point for expanding a node. Depending on _readMode and expandNode it either
        /// expands the root directly, runs a flat paged pass over descendants, or finds the target
        /// elements by name, by extension title or by metadata before expanding each.
        /// </summary>
        protected void ProcessNode(XElement xmlNode, Submission submission, string rootPath, bool isRegional, ModuleType module, string expandNode, int nextLeaf)
        {
            // The whole key is used at first; "++" parsing below narrows it.
            string nodeName = expandNode;
            string displayTitle = "";
            List<XElement> elements = new List<XElement>();
            _expandNode = expandNode;

            // Search by ID skips name parsing and expands the given node directly, with the whole
            // key.
            if (_readMode == ReadModeType.SearchById)
            {
                // The whole key, "++" part included, goes on as the expand key. An empty key
                // therefore seeds the tree with the first leaf.
                ProcessNodeAndContent(xmlNode, submission, rootPath, isRegional, module, nodeName, nextLeaf);
                return;
            }

            // An expand key can carry a display title after "++", for example "node++title". The
            // part before "++" names the element and the part after it is passed on for metadata
            // matching.
            int indexCodeValue = nodeName.IndexOf("++");

            if (indexCodeValue != -1)
            {
                nodeName = expandNode.Substring(0, indexCodeValue);
                displayTitle = expandNode.Substring(indexCodeValue + 2);
            }
            if (_readMode == ReadModeType.SearchByContent
                 || ((_readMode == ReadModeType.ExpandAllNode || _readMode == ReadModeType.ValidateSequence) && _processingMode == EctdProcessMode.FetchLeafInMemory))
            {
                // Search mode matches any descendant whose text satisfies SearchContent. The
                // in-memory expand and validate modes instead collect every leaf, node-extension
                // and special node, whatever its depth.
                var leafElements = _readMode == ReadModeType.SearchByContent ? xmlNode.Descendants().Where(n => SearchContent(n, expandNode, rootPath, submission))
                    .ToList() : xmlNode.Descendants().Where(n => ((n.Name.LocalName == LEAF) ||
                        (n.Name.LocalName == NODE_EXTENSION) ||
                        SpecialNodes.Contains(n.Name.LocalName))).ToList();
                // Reset before paging so a value left from an earlier call is not taken as a
                // continuation point.
                submission.NextLeaf = -1;
                int reminingNode = this.GetMaxNumberOfNodesToProccessing();
                // A negative nextLeaf turns paging off: every collected element is processed in
                // one pass and NextLeaf stays -1.
                var processingNodes = leafElements;
                if (nextLeaf >= 0)
                {
                    // Clamps the page so Skip/Take never runs past the end. Example: with 800 per
                    // page, nextLeaf 1600 and 2000 elements, 1600 + 800 is not below 2000, so
                    // count = 2000 - 1600 = 400.
                    int count = ((nextLeaf + reminingNode) < leafElements.Count) ? reminingNode : leafElements.Count - nextLeaf;
                    processingNodes = leafElements.Skip(nextLeaf).Take(count).ToList();
                }

                var xPathDict = new Dictionary<XElement, string>();
                foreach (var element in processingNodes)
                {
                    if (element.Parent == null)
                    {
                        continue;
                    }
                    // BuildXPath returns the parent's path, cached in xPathDict, so siblings are
                    // computed once per call.
                    string xPath = BuildXPath(element, xPathDict, rootPath, submission);
                    ProcessNodeContent(element, submission, rootPath, isRegional, module, xPath);
                }

                // NextLeaf stays -1 when this page reached the end, which tells the caller there
                // is nothing more to fetch. With nextLeaf 0, 800 per page and 2000 elements,
                // NextLeaf becomes 800.
                if (nextLeaf >= 0 && (nextLeaf + reminingNode) < leafElements.Count)
                {
                    submission.NextLeaf = nextLeaf + reminingNode;
                }
                return;
            }

            // The key is used as an element name only when it is a valid XML name. Otherwise
            // Descendants would throw, so elements stays empty and the fallbacks below are tried.
            if ((string.IsNullOrEmpty(nodeName) || VerifyXElementName(nodeName)))
            {
                // An empty key or a key equal to the root's own local name selects the root
                // itself. Example: for an empty key the root is selected, the later metadata
                // search returns null, and the root is expanded with an empty key, which seeds it
                // with its first leaf.
                elements = (nodeName != xmlNode.Name.LocalName) && !string.IsNullOrEmpty(nodeName) ? GetDescendantsElements(xmlNode, nodeName).ToList() : new List<XElement> { xmlNode };
            }

            // When the root itself is named, case-insensitively, its direct children are shown
            // through ProcessSubFolder alone, without the leaf paging and cache of
            // ProcessNodeAndContent.
            if (string.Compare(Util.GetXmlNodeName(xmlNode), nodeName, ignoreCase: true) == 0)
            {
                string xPath = GetXPath(xmlNode, rootPath, submission);
                ProcessSubFolder(xPath, xmlNode, xmlNode.Elements().ToList(), submission, rootPath, isRegional, module);
            }
            else
            {
                // When no element has the requested name, the key may be a node-extension title
                // held in a child element's value. The excipient key is mapped to its fixed
                // element name instead.
                if (elements.Count == 0 && !string.IsNullOrEmpty(nodeName))
                {
                    if (nodeName.Contains("viewer-novel-exci-m3-2-a-3"))
                    {
                        elements = GetDescendantsElements(xmlNode, M32A3).ToList();
                    }
                    else
                        elements = GetDescendantsElements(xmlNode, NODE_EXTENSION).Where(e => e.Elements().FirstOrDefault(n => n.Value == nodeName) != null).ToList();
                }

                #region Workaround special case for MetaData SubFolder

                // The first pass matches the candidates themselves by metadata. If that fails, the
                // second pass looks among the children of the first candidate.
                var foundNode = SearchMetaDataXmlNode(submission, expandNode, displayTitle, elements);

                if (foundNode != null)
                {
                    elements = new List<XElement>() { foundNode };
                }
                else if (foundNode == null && !String.IsNullOrEmpty(displayTitle) && elements.Count > 0)
                {
                    // The second pass runs only when the key carried a "++" part and some
                    // candidate was found.
                    foundNode = SearchMetaDataXmlNode(submission, expandNode, displayTitle, elements[0].Elements().ToList());

                    if (foundNode != null)
                    {
                        elements = new List<XElement>() { foundNode };
                    }
                }

                #endregion Workaround special case for MetaData SubFolder

                foreach (XElement tempNode in elements)
                {
                    // Every remaining candidate is expanded in turn. Each expansion resets and
                    // sets submission.NextLeaf, so the last candidate's paging state is the one
                    // left.
                    ProcessNodeAndContent(tempNode, submission, rootPath, isRegional, module, nodeName, nextLeaf);
                }
            }
        }
        /// <summary>
        /// Returns the XPath of the node's parent, not of the node itself, and memoizes it by
        /// parent element. The node must have a parent, because a null key would throw.
        /// </summary>
        protected virtual string BuildXPath(XElement node, Dictionary<XElement, string> xPathDict, string rootPath, Submission submission)
        {
            string xPath = "";
            if (xPathDict.ContainsKey(node.Parent))
            {
                xPath = xPathDict[node.Parent];
            }
            else
            {
                xPath = GetXPath(node.Parent, rootPath, submission);
                // Later calls with a sibling element hit the cached parent path.
                xPathDict.Add(node.Parent, xPath);
            }
            return xPath;
        }

        /// <summary>
        /// Adds every leaf that has an attribute named operation, each with its parent's XPath. The
        /// name test compares the full XName, so only an operation attribute without a namespace
        /// counts.
        /// </summary>
        protected virtual void ProcessLifeCycleNodes(XElement xmlNode, Submission submission, string rootPath,
                                                     bool isRegional, ModuleType module)
        {
            var preOperationNodeName = $"{module}-";
            var operationElements = GetDescendantsElements(xmlNode, LEAF).Where(n => n.Attributes().FirstOrDefault(lc => lc.Name == "operation") != null);
            if (operationElements != null)
            {
                foreach (XElement xelement in operationElements)
                {
                    if (xelement is null)
                    {
                        continue;
                    }
                    var xPath = GetXPath(xelement.Parent, rootPath, submission);
                    ProcessLeafNode(xelement, submission, rootPath, isRegional, module, xPath);
                }
            }
        }

        /// <summary>
        /// elements are the folder's direct children, possibly a cached snapshot. Leaves among them
        /// are left out here, because ProcessLeafsCurrentFolder adds them with paging.
        /// </summary>
        protected virtual void ProcessSubFolder(string xPath, XElement xmlNode, List<XElement> elements, Submission submission,
            string rootPath, bool isRegional, ModuleType module)
        {
            List<XElement> subFolderElements = elements.Where(n => n.Name.LocalName != LEAF).ToList();
            // xPath is the folder's own path, so its last segment is what GetSingleXPath produced
            // for this element.
            var folders = xPath.Split('/');
            // A last path segment containing "&nbsp:&nbsp" marks a metadata subfolder. Unless the
            // key carries a "++" title, only that folder and its first leaf are shown.
            if (_expandNode.IndexOf("++") < 0 && folders.Length > 0 && folders[folders.Length - 1].IndexOf("&nbsp:&nbsp") >= 0)
            {
                List<XElement> processingElementList = ProcesMetadataSubFolder(xmlNode, submission);
                foreach (var element in processingElementList)
                {
                    if (element.Parent == null)
                    {
                        continue;
                    }
                    var leafParentXPath = GetXPath(element.Parent, rootPath, submission);
                    // The metadata folder and its first leaf are each added under their own
                    // parent's path.
                    ProcessNodeContent(element, submission, rootPath, isRegional, module, leafParentXPath);
                }
                return;
            }

            // For each non-leaf child, the folder is added with one sample leaf. This puts a
            // placeholder under the folder so it can be expanded.
            foreach (var element in subFolderElements)
            {
                // The child folder is added under the current folder's path. A child with no leaf
                // at any depth is added without a sample leaf.
                ProcessNodeContent(element, submission, rootPath, isRegional, module, xPath);
                XElement leafElement = GetDescendantsElements(element, LEAF).FirstOrDefault();
                if (leafElement != null)
                {
                    var leafParentXPath = GetXPath(leafElement.Parent, rootPath, submission);
                    ProcessLeafNode(leafElement, submission, rootPath, isRegional, module, leafParentXPath);
                }
            }
        }

        /// <summary>
        /// Returns the node followed by its first leaf, or nothing when it has no leaf, in which
        /// case the metadata folder itself is not added either.
        /// </summary>
        protected virtual List<XElement> ProcesMetadataSubFolder(XElement xmlNode, Submission submission)
        {
            XElement leafElement = GetDescendantsElements(xmlNode, LEAF).FirstOrDefault();
            if (leafElement != null)
                return new List<XElement>() { xmlNode, leafElement };
            return new List<XElement>();
        }

        /// <summary>
        /// Adds the folder's direct leaf children, all under xPath, one page at a time. A negative
        /// nextLeaf adds every leaf. A start beyond the end adds nothing: with 3 leaves and
        /// nextLeaf 5, count is 3 - 5 = -2, and Take(-2) yields no elements.
        /// </summary>
        protected virtual void ProcessLeafsCurrentFolder(string xPath, List<XElement> elements, Submission submission, string rootPath, bool isRegional, ModuleType module, int nextLeaf)
        {
            // Failures are swallowed here, so a paging error leaves the tree without these leaves
            // rather than aborting the expansion.
            try
            {
                var startLeafNodeIndex = nextLeaf;
                submission.NextLeaf = -1;
                int reminingNode = this.GetMaxNumberOfNodesToProccessing();

                var leafElements = elements.Where(n => n.Name.LocalName == LEAF).ToList();

                var processingNodes = leafElements;
                if (startLeafNodeIndex >= 0)
                {
                    int count = ((startLeafNodeIndex + reminingNode) < leafElements.Count) ? reminingNode : leafElements.Count - startLeafNodeIndex;
                    processingNodes = leafElements.Skip(startLeafNodeIndex).Take(count).ToList();
                }

                foreach (var element in processingNodes)
                {
                    if (element.Parent == null)
                    {
                        continue;
                    }
                    ProcessNodeContent(element, submission, rootPath, isRegional, module, xPath);
                }
                if (startLeafNodeIndex >= 0 && (startLeafNodeIndex + reminingNode) < leafElements.Count)
                {
                    // Example: 2000 leaves, 800 per page, nextLeaf 800: leaves 800 to 1599 are
                    // added and NextLeaf becomes 1600. For nextLeaf 1600 it stays -1.
                    submission.NextLeaf = startLeafNodeIndex + reminingNode;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Expands one folder element. An empty key seeds it with a single leaf. Otherwise its
        /// subfolders with sample leaves and a page of its direct leaves are added, using a child
        /// snapshot cached across pages.
        /// </summary>
        protected virtual void ProcessNodeAndContent(XElement xmlNode, Submission submission, string rootPath,
                                                     bool isRegional, ModuleType module, string expandNode, int nextLeaf)
        {
            if (xmlNode == null) return;
            // An empty expand key means the initial load, which reads only the first leaf to seed
            // the tree.
            if (string.IsNullOrEmpty(expandNode))
            {
                ProcessFirstNode(xmlNode, submission, rootPath, isRegional, module);
            }
            else
            {

                // The folder's own path, used only to build the cache key.
                var xPath = GetXPath(xmlNode, rootPath, submission);
                // The key is per dossier, sequence and XPath, so the child list captured on the
                // first page is reused by later pages of the same folder.
                var cacheId = $"Viewer_ExpandNode_{submission.DossierKey}_{submission.SequenceNumber}_{xPath}";

                // The cache manager is resolved from the DI container on every call under this
                // class's name. Entries therefore outlive the parser instance.
                ICacheManager cacheManager = DIContainerAccess.Instance.Resolve<ICacheFactory>().GetCacheManager("AbstractXmlParser", typeof(AbstractXmlParser).FullName);
                var cacheItem = cacheManager.GetData(cacheId) as ExpandCacheItem;
                if (cacheItem is null)
                {
                    cacheItem = new ExpandCacheItem()
                    {
                        XPath = GetXPath(xmlNode, rootPath, submission),
                        Elements = xmlNode.Elements().ToList()
                    };

                    cacheManager.AddOrUpdate(cacheId, cacheItem);
                }
            
                // ProcessLeafsCurrentFolder resets NextLeaf and sets it, so it must run after
                // ProcessSubFolder for the check below to reflect leaf paging.
                ProcessSubFolder(cacheItem.XPath, xmlNode, cacheItem.Elements, submission, rootPath, isRegional, module);
                ProcessLeafsCurrentFolder(cacheItem.XPath, cacheItem.Elements, submission, rootPath, isRegional, module, nextLeaf);
               
                // The entry is dropped once paging is complete (NextLeaf is -1). The next full
                // expansion then starts from fresh elements.
                if (submission.NextLeaf == -1)
                {
                    cacheManager.RemoveData(cacheId);
                }
            }
        }

        /// <summary>
        /// Dispatches on the local name. Any element that is neither leaf nor node-extension goes
        /// to ProcessSpecialNode, whether or not it is listed in SpecialNodes.
        /// </summary>
        protected virtual void ProcessNodeContent(XElement node, Submission submission, string rootPath,
                                                  bool isRegional, ModuleType module, string xPath)
        {
            switch (node.Name.LocalName)
            {
                case LEAF:
                    ProcessLeafNode(node, submission, rootPath, isRegional, module, xPath);
                    break;

                case NODE_EXTENSION:
                    ProcessNodeExtension(node, submission, rootPath, module, xPath);
                    break;

                default:
                    ProcessSpecialNode(node, submission, rootPath, module, xPath);
                    break;
            }
        }

        /// <summary>
        /// Joins the GetSingleXPath segment of every element from the document root down to xmlNode
        /// with "/". Template-mapped names, extension titles and special paths therefore appear in
        /// place of raw element names.
        /// </summary>
        protected virtual string GetXPath(XElement xmlNode, string rootPath, Submission submission)
        {
            if (xmlNode == null) return "";

            string xPath = string.Join("/", xmlNode.AncestorsAndSelf()
                .Reverse()
                .Select(e =>
                {
                    return GetSingleXPath(e);
                }));

            // Trim removes only surrounding whitespace, not slashes.
            xPath = xPath.Trim();

            // The path is cut to start at the first occurrence of rootPath, so an ancestor prefix
            // above the root is dropped. If rootPath is absent, the full path is kept.
            int rootPos = xPath.IndexOf(rootPath);
            // The match is a plain substring search, not a segment match. An empty rootPath is
            // found at 0, so the full path is returned.
            return rootPos < 0 ? xPath : xPath.Substring(rootPos);
        }

        /// <summary>
        /// Unlike AddLeafNodeToSubmission and ProcessNodeExtension, this does not register tree
        /// titles for a new parent path.
        /// </summary>
        protected void AddContentNodeToSubmission(Submission submission, IContent contentFolder)
        {
            // AllNodeContent groups children by parent path and creates the list on first use.
            if (submission.AllNodeContent.ContainsKey(contentFolder.TreeParentFullPath))
            {
                submission.AllNodeContent[contentFolder.TreeParentFullPath].Add(contentFolder);
            }
            else
            {
                submission.AllNodeContent.Add(contentFolder.TreeParentFullPath, new List<IContent>() { contentFolder });
            }
        }

        /// <summary>
        /// Maintains XHrefsReferences, which maps each normalized href to the distinct leaf IDs
        /// pointing at it. Any exception here, such as a null XlinkHref, is logged and leaves the
        /// map as it was.
        /// </summary>
        protected virtual void UpdateReferenceNode(Submission submission, Leaf leaf, XElement xmlNode)
        {
            try
            {
                // Cross-references are recorded only when enabled, and deleted leaves are never
                // recorded.
                if (!SupportCrossReference || leaf.Operation == "delete") { return; }

                // TrimStart with a char set strips every leading '.' and '/', not only "../"
                // groups. For example "../../m1/a.pdf" becomes "m1/a.pdf".
                var href = leaf.XlinkHref.TrimStart("../".ToCharArray());
                if (!submission.XHrefsReferences.ContainsKey(href))
                {
                    submission.XHrefsReferences.Add(href, new List<string> { leaf.LeafId });
                }
                else
                {
                    // The ID comparison is case-sensitive, so IDs differing only in case are both
                    // recorded.
                    var found = submission.XHrefsReferences[href].Any(a => string.Compare(leaf.LeafId, a) == 0);
                    if (!found)
                        submission.XHrefsReferences[href].Add(leaf.LeafId);
                }
            }
            catch (Exception ex)
            {
                _log.Error("There is an error when UpdateReferenceNode.", ex);
            }
        }
        /// <summary>
        /// Adds a leaf to the tree map under its parent path, after recording its href reference
        /// where that applies.
        /// </summary>
        protected void AddLeafNodeToSubmission(Submission submission, Leaf leaf, XElement xmlNode)
        {
            // Content that is an ElnerenDocContent is not added to the href reference map.
            if (!(leaf is ElnerenDocContent))
            {
                UpdateReferenceNode(submission, leaf, xmlNode);
            }
            if (submission.AllNodeContent.ContainsKey(leaf.TreeParentFullPath))
            {
                submission.AllNodeContent[leaf.TreeParentFullPath].Add(leaf);
            }
            else
            {
                // Tree titles are registered only when the parent path is first seen.
                AddTreeTitle(submission, leaf.TreeParentFullPath);
                submission.AllNodeContent.Add(leaf.TreeParentFullPath, new List<IContent>() { leaf });
            }
        }

        /// <summary>
        /// Adds a node-extension folder taken from its title child, with TreeParentFullPath set to
        /// xPath without leading slashes. A templated title also gets a DescriptionTitle entry for
        /// each locale that has the template node. The folder is added like a leaf but without any
        /// cross-reference.
        /// </summary>
        protected virtual void ProcessNodeExtension(XElement xmlNode, Submission submission, string rootName, ModuleType module, string xPath)
        {
            ExtensionFolder tempNode = new ExtensionFolder(submission) { Title = GetXmlNodeText(xmlNode, TITLE), NodeExtensionTitle = GetXmlNodeText(xmlNode, TITLE), TreeParentFullPath = xPath.TrimStart('/') };
            ExtensionFolder folder = tempNode;
            Regex regex = new Regex(@"\{\{(.*?)\}\}");
            Match match = regex.Match(folder.NodeExtensionTitle);
            if (match.Success)
            {
                string templateCode = match.Value;
                // Templated extensions take their title from the "name" child. If that child is
                // missing, the existing title is kept.
                string name = GetXmlNodeText(xmlNode, "name");
                if (!String.IsNullOrEmpty(name))
                    folder.Title = name;
                string originalNodeExtensionTitle = folder.NodeExtensionTitle;
                // Always true after a successful match, since the match includes at least the four
                // braces.
                if (!String.IsNullOrEmpty(templateCode))
                {

                    var regionLocales = this.TemplateNodeIdMapping._regionLocales;

                    foreach (var itemLocale in regionLocales)
                    {
                        var templateNode = this.TemplateNodeIdMapping.GetTemplateNode(templateCode.Replace("{", "").Replace("}", ""), itemLocale.Code);
                        if (templateNode != null)
                        {
                            string[] titleArr = templateNode.Title.Split(':');
                            // After the loop NextensionTitle holds the last matching locale's
                            // text; each locale's version is kept in DescriptionTitle.
                            folder.NodeExtensionTitle = originalNodeExtensionTitle.Replace(templateCode, titleArr[0]);
                            folder.DescriptionTitle.Add(new DescriptionTitle
                            {
                                Code = itemLocale.Code,
                                Description = folder.NodeExtensionTitle,
                                Value = folder.Title
                            });
                        }
                    }
                }
            }

            // ModuleType.None is stored as an empty module name.
            folder.Module = (module == ModuleType.None) ? "" : module.ToString();
            if (submission.AllNodeContent.ContainsKey(folder.TreeParentFullPath))
            {
                submission.AllNodeContent[folder.TreeParentFullPath].Add(folder);
            }
            else
            {
                AddTreeTitle(submission, folder.TreeParentFullPath);
                submission.AllNodeContent.Add(folder.TreeParentFullPath, new List<IContent>() { folder });
            }
        }
        /// <summary>
        /// Builds a Leaf from a leaf element: all its attributes, title, module, folder path and
        /// reference source. It then adds the leaf to the tree map and to the leaf reference table.
        /// </summary>
        protected virtual void ProcessLeafNode(XElement xmlNode, Submission submission, string rootName, bool isRegional, ModuleType module, string xPath)
        {
            Leaf leaf = new Leaf(submission, isRegional);
            leaf.SequenceNumber = submission.SequenceNumber;
            foreach (XAttribute a in xmlNode.Attributes())
            {
                string name = Util.GetXmlAttributeName(xmlNode, a);
                // Each attribute is stored under the name Util.GetXmlAttributeName gives for it.
                leaf.EctdAttributes.Add(name, a.Value);
            }
            leaf.TreeParentFullPath = xPath.TrimStart('/');
            leaf.Title = GetLeafTitle(leaf, xmlNode, submission.RegionInformation.RegionName);
            leaf.SequenceNumber = submission.SequenceNumber;
            leaf.Module = (module == ModuleType.None) ? "" : module.ToString();
            // Empty when cross-references are off or no template node is found above the leaf.
            leaf.FolderNodePath = GetFolderNodePath(submission, leaf.Module, rootName, xmlNode);
            // In full-expand and content-search modes the parent path is skipped and left empty.
            var parentpath = (_readMode == ReadModeType.ExpandAllNode || _readMode == ReadModeType.SearchByContent) ? "" : GetParentpathBasedOnXmlElementName(ConvertToNodeName(rootName), xmlNode, submission);
            leaf.ReferenceSource = new ReferenceSource("", parentpath);
            AddLeafNodeToSubmission(submission, leaf, xmlNode);
            // Runs after the leaf is added. A linked ELNEREN object found here replaces the
            // FolderNodePath just computed.
            UpdateLeafReferencesObject(submission, leaf);
        }

        /// <summary>
        /// Example key: LeafId "abc" under parent "m1/x" is stored as "abc_m1/x". A second leaf
        /// with the same key is appended to the existing LeafObjects list.
        /// </summary>
        protected virtual void UpdateLeafReferencesObject(Submission submission, Leaf leaf, string leafId = null)
        {
            // References are keyed by "leafId_parentPath", so the same leaf under two folders is
            // tracked separately. A linked ELNEREN object overrides the folder path.
            submission.Leafs.TryGetValue(leaf.LeafId + "_" + leaf.TreeParentFullPath, out var leafRef);

            if (leafRef != null)
            {
                if (leafRef.ElnerenObject != null) leaf.FolderNodePath = leafRef.ElnerenObject.FolderNodePath;
                leafRef.LeafObjects.Add(leaf);
            }
            else
            {
                submission.Leafs[leaf.LeafId + "_" + leaf.TreeParentFullPath] = new ElnerenLeafReference()
                {
                    LeafObjects = new List<Leaf> { leaf },
                    ElnerenObject = null
                };
            }
        }

        /// <summary>
        /// Example: if the region's configured title is "Removed", a leaf whose operation is
        /// delete, in any case, gets "Removed". If it is "${Title}" or not configured as anything
        /// else, the title child's text is used, with "Delete" applied when nothing is configured.
        /// </summary>
        protected virtual string GetLeafTitle(Leaf leaf, XElement xmlNode, string region)
        {
            var leafTitle = string.Empty;

            const string defaultDeletedTitle = "Delete";

            var deletedNodeTitle = DeletedNodeTitleConfiguration.Instance.GetDeletedNodeTitle(region);
            if (string.IsNullOrEmpty(deletedNodeTitle))
            {
                deletedNodeTitle = defaultDeletedTitle;
            }

            var nodeTitle = GetXmlNodeText(xmlNode, TITLE);

            // A deleted leaf shows the region's configured title, with "Delete" as the default. A
            // configured "${Title}" keeps the leaf's own title.
            if (leaf.Operation.Equals("delete", StringComparison.InvariantCultureIgnoreCase) &&
                !string.IsNullOrEmpty(deletedNodeTitle) && !deletedNodeTitle.Equals(TITLE_CONFIGURATION, StringComparison.InvariantCultureIgnoreCase))
            {
                leafTitle = deletedNodeTitle;
            }
            else
            {
                leafTitle = nodeTitle;
            }

            return leafTitle;
        }

        /// <summary>
        /// Builds a slash path of element names, with extension names or titles in place of
        /// extensions, from the leaf's parent up to rootName. Example, with GetXmlNodeName giving
        /// local names and rootName "ectd": a leaf in an extension titled X under m1-regional gives
        /// "ectd/m1-administrative-information-and-prescribing-information/X".
        /// </summary>
        protected virtual string GetParentpathBasedOnXmlElementName(string rootName, XElement xmlNode, Submission sub)
        {
            // The path is built only for non-hierarchical repositories, and otherwise it is empty.
            // The walk stops at rootName or at the top of the document. The M1 node name is mapped
            // to the standard M1 element.
            if (sub.Dossier != null && sub.Dossier.Repository != null && (!sub.Dossier.Repository.NonHierarchyStructure.HasValue || !sub.Dossier.Repository.NonHierarchyStructure.Value))
                return string.Empty;
            string xPath = string.Empty;
            string xName = string.Empty;
            XElement tempNode = xmlNode.Parent;

            if (tempNode != null)
            {
                xName = Util.GetXmlNodeName(tempNode);
            }

            while (xName != rootName)
            {
                if (xName == NODE_EXTENSION)
                {
                    // The name child is preferred, and the title child is used when name is
                    // missing or empty.
                    string title = GetXmlNodeText(tempNode, "name") ?? "";
                    if (String.IsNullOrEmpty(title)) title = GetXmlNodeText(tempNode, TITLE) ?? "";
                    xPath = title + "/" + xPath;
                }
                else
                {
                    xPath = xName + "/" + xPath;
                }
                tempNode = tempNode.Parent;
                if (tempNode != null)
                {
                    xName = Util.GetXmlNodeName(tempNode);
                }
                else
                {
                    break;
                }
            }
            // The name where the walk stopped, rootName or the topmost element, is prepended, so
            // the path starts with it.
            xPath = xName + "/" + xPath;

            xPath = xPath.Replace(M1NodeName + "/", "m1-administrative-information-and-prescribing-information/");

            // TrimEnd removes every trailing slash.
            xPath = xPath.EndsWith("/") ? xPath.TrimEnd('/') : xPath;

            return xPath;
        }

        /// <summary>
        /// One path segment per element: a special node uses GetSpecialPath, an extension uses its
        /// name or escaped title, and any other element uses its template node id.
        /// </summary>
        protected virtual string GetSingleXPath(XElement xElement)
        {
            string xElementName = Util.GetXmlNodeName(xElement);

            if (!SpecialNodes.Contains(xElementName))
            {
                if (xElementName == NODE_EXTENSION)
                {
                    xElementName = GetXmlNodeText(xElement, "name") ?? "";
                    if (String.IsNullOrEmpty(xElementName))
                    {
                        xElementName = GetXmlNodeText(xElement, TITLE) ?? "";
                        // Slashes inside an extension title are escaped as "&47;" and "&92;" so
                        // they do not split the path. AddTitleDictionary reverses this escaping.
                        xElementName = xElementName.Replace("/", "&47;").Replace("\\", "&92;");
                    }
                }
                else
                {
                    // Falls back to the element name itself when no template node is found.
                    xElementName = ConvertToNodeId(xElementName) ?? "";
                }
            }
            else
            {
                xElementName = $"{GetSpecialPath(xElement)}";
            }

            return xElementName;
        }

        /// <summary>
        /// Derives the leaf's physical folder from the first template node matched while walking up
        /// from its parent. The template LeafPath, with its "${...}" placeholders filled from the
        /// matched element's attributes, is optionally rooted under the submission path.
        /// </summary>
        protected virtual string GetFolderNodePath(Submission submission, string module, string rootName, XElement xmlNode, bool isIncludeFullpath = true)
        {
            if (!SupportCrossReference) return string.Empty;
            string path = string.Empty;
            var tempNode = xmlNode.Parent;
            string nodeName = Util.GetXmlNodeName(tempNode);
            TemplateNode foundTemplateNode = null;
            List<TemplateNode> templateNodes = null;
            var prevTempNode = tempNode;

            // The walk goes up from the leaf's parent until a template node is found. Any
            // node-extension ancestor makes the path empty. When one name maps to several template
            // nodes, the parent name chooses between them.
            while (foundTemplateNode == null && tempNode != null && nodeName != rootName)
            {
                // GetSpecialNodeName lets a subclass change the name used for lookup. The base
                // version returns it unchanged.
                nodeName = GetSpecialNodeName(tempNode, nodeName);

                if (nodeName == NODE_EXTENSION)
                {
                    return string.Empty;
                }
                prevTempNode = tempNode;
                var parentNodeName = Util.GetXmlNodeName(prevTempNode);
                if (prevTempNode.Parent != null)
                {
                    parentNodeName = Util.GetXmlNodeName(prevTempNode.Parent);
                }

                templateNodes = TemplateNodeIdMapping.GetTemplateNodes(nodeName, this._languageCode);
                if (templateNodes != null && templateNodes.Any())
                {
                    if (templateNodes.Count > 1)
                    {
                        foundTemplateNode = templateNodes.FirstOrDefault(t => t.NodeId.IndexOf(parentNodeName) >= 0);
                    }
                    else
                    {
                        foundTemplateNode = templateNodes[0];
                    }
                }
                if (prevTempNode.Parent != null && (foundTemplateNode != null || !string.IsNullOrEmpty(nodeName)))
                {
                    var parentNode = TemplateNodeIdMapping.GetTemplateNode(parentNodeName, this._languageCode);
                    if (parentNode != null)
                    {
                        // A combined "parentId-name" id, when present in the mapping, overrides
                        // the node found by name alone.
                        var nodename = $"{parentNode.NodeId}-{(foundTemplateNode != null ? foundTemplateNode.NodeName : nodeName)}";
                        if (TemplateNodeIdMapping.GetTemplateNodeIds(this._languageCode).ContainsKey(nodename))
                        {
                            foundTemplateNode = TemplateNodeIdMapping.GetTemplateNodeIds(this._languageCode)[nodename];
                        }
                    }
                }
                tempNode = tempNode.Parent;
                nodeName = Util.GetXmlNodeName(tempNode);

                if (foundTemplateNode == null)
                {
                    continue;
                }

                // "{name}" placeholders in the template path are lowercased and have their spaces
                // removed. The alias table then renames language to xml:lang and product to
                // product-name before the attribute values are filled in.
                path = foundTemplateNode.LeafPath.ToLower();
                // Example: LeafPath "M1/${Language}/Docs" is lowercased to "m1/${language}/docs".
                // The alias turns it into "m1/${xml:lang}/docs", which FormatFolderNodePath fills
                // from the matched element's attributes, for instance to "m1/en/docs".
                var matches = Regex.Matches(path, @"\{(.*?)\}");
                if (matches != null && matches.Count > 0)
                {
                    foreach (Match match in matches)
                    {
                        string oldPath = match.Groups[0].Value;
                        string specialTitle = match.Groups[1].Value;
                        oldPath = oldPath.Replace(" ", "");
                        if (_specialMetaName.ContainsKey(specialTitle))
                        {
                            oldPath = oldPath.Replace(specialTitle, _specialMetaName[specialTitle]);
                        }
                        path = path.Replace(match.Groups[0].Value, oldPath);
                    }
                }
                path = FormatFolderNodePath(rootName, path.Replace(" ", "-"), prevTempNode);
                // After the special-character cleanup, spaces in filled values also become '-',
                // and leading and trailing slashes are removed.
                path = Util.RemoveSpecialCharactersForPath(path)?.Replace(" ", "-")?.Trim('/');
            }
            if (isIncludeFullpath && !string.IsNullOrEmpty(path))
            {
                path = path.Replace("/", "\\");

                var subfolderPath = submission.SubmissionPath;
                // Only for this archive type with a non-hierarchical repository is the sequence
                // number appended to the base folder.
                if (submission.Dossier.ArchiveType == "TortenexVault" && submission.Dossier.Repository != null && submission.Dossier.Repository.NonHierarchyStructure.HasValue && submission.Dossier.Repository.NonHierarchyStructure.Value)
                {
                    subfolderPath = subfolderPath + "\\" + submission.SequenceNumber;
                }
                // Paths that start with a module folder are joined to the submission path
                // directly. Other paths go under a folder named after the module.
                if (path.StartsWith("m1\\") || path.StartsWith("m2\\") || path.StartsWith("m3\\") || path.StartsWith("m4\\") || path.StartsWith("m5\\"))
                    path = VELTATIA.TRS.Common.Win.IO.Path.Combine(subfolderPath, path);
                else
                    path = VELTATIA.TRS.Common.Win.IO.Path.Combine(subfolderPath + "\\" + module.ToLower(), path);
            }
            return path;
        }

        /// <summary>
        /// Fills only "${name}" placeholders, using untrimmed attribute values, lowercased. A path
        /// without any "{...}" is returned unchanged.
        /// </summary>
        protected virtual string FormatFolderNodePath(string rootName, string fullPath, XElement xmlNode)
        {
            if (!string.IsNullOrEmpty(fullPath))
            {
                MatchCollection matches = Regex.Matches(fullPath, @"\{(.*?)\}");
                if (matches.Count == 0)
                {
                    return fullPath;
                }
                List<Metadata> metadataList = GetMetadataList(xmlNode, false);
                foreach (Metadata meta in metadataList)
                {
                    // If the cleaned value is null, the placeholder is removed, because
                    // string.Replace treats a null replacement as empty.
                    fullPath = fullPath.Replace("${" + meta.Name + "}", Util.ReplaceSpecialCharactersExceptSpace(meta.Value)?.ToLower());
                }
            }
            return fullPath;
        }

        /// <summary>
        /// Hook applied at each step of GetFolderNodePath's walk. Returning NODE_EXTENSION makes
        /// that method return an empty path.
        /// </summary>
        protected virtual string GetSpecialNodeName(XElement tempNode, string nodeName)
        {
            return nodeName;
        }

        protected void AddTreeTitle(Submission submission, string leafParentTreePath)
        {
            // Each ancestor prefix of the path is registered once. For "a/b/c" that is "a/b/c",
            // then "a/b", then "a".
            while (leafParentTreePath.IndexOf(VELTATIA.TRS.Common.Win.IO.Path.AltDirectorySeparatorChar) >= 0)
            {
                if (!submission.TreeNodeTitleList.Contains(leafParentTreePath))
                {
                    submission.TreeNodeTitleList.Add(leafParentTreePath);
                    AddTitleDictionary(submission, leafParentTreePath);
                }
                leafParentTreePath = leafParentTreePath.Remove(leafParentTreePath.LastIndexOf(VELTATIA.TRS.Common.Win.IO.Path.AltDirectorySeparatorChar));
            }
            // The last remaining segment, or an empty path, is registered too.
            if (!submission.TreeNodeTitleList.Contains(leafParentTreePath))
            {
                submission.TreeNodeTitleList.Add(leafParentTreePath);
                AddTitleDictionary(submission, leafParentTreePath);
            }
        }

        /// <summary>
        /// Registers per-locale display titles for one tree path under its last segment. The title
        /// comes from the template node with that id, else from a sibling content whose description
        /// value equals the segment, else from the segment itself.
        /// </summary>
        protected virtual void AddTitleDictionary(Submission submission, string leafParentTreePath)
        {
            if (TemplateNodeIdMapping != null && !submission.TreeNodeTitleIdList.ContainsKey(leafParentTreePath))
            {
                // GetFileName takes the last path segment, and the escapes written by
                // GetSingleXPath are turned back into slashes.
                string description = GetFileName(leafParentTreePath).Replace("&47;", "/").Replace("&92;", "\\");

                var regionLocales = this.TemplateNodeIdMapping._regionLocales;

                foreach (var itemLocale in regionLocales)
                {
                    var templateNode = TemplateNodeIdMapping.GetTemplateNodeFromId(description, itemLocale.Code);
                    string nameDescription = "";
                    if (templateNode is null)
                    {
                        string path = leafParentTreePath.Contains(VELTATIA.TRS.Common.Win.IO.Path.AltDirectorySeparatorChar) ? leafParentTreePath.Remove(leafParentTreePath.LastIndexOf(VELTATIA.TRS.Common.Win.IO.Path.AltDirectorySeparatorChar)) : leafParentTreePath;
                        if (submission.AllNodeContent.ContainsKey(path))
                        {
                            // When no template node exists, the title is taken from a sibling
                            // whose description value equals the segment. It is then added once,
                            // with no per-locale entries.
                            IContent xlinkHrefDoClass = submission.AllNodeContent[path].Where(x => x.DescriptionTitle.Any(y => !string.IsNullOrEmpty(y.Value) && y.Value == description)).FirstOrDefault();
                            if (xlinkHrefDoClass != null)
                            {
                                if (!submission.TreeNodeTitleIdList.ContainsKey(leafParentTreePath))
                                {
                                    submission.TreeNodeTitleIdList.Add(leafParentTreePath, (xlinkHrefDoClass as Content).DescriptionTitle);
                                    // The break leaves the locale loop, and the sibling's list is
                                    // stored as the entry. This can happen only on the first
                                    // locale, since later locales find the key already present.
                                    break;
                                }
                            }
                        }
                    }

                    // Without a template node the raw segment serves as both description and
                    // value.
                    nameDescription = templateNode == null ? description : templateNode.Title;

                    if (!submission.TreeNodeTitleIdList.ContainsKey(leafParentTreePath))
                        submission.TreeNodeTitleIdList.Add(leafParentTreePath, new List<DescriptionTitle>());

                    submission.TreeNodeTitleIdList[leafParentTreePath].Add(new DescriptionTitle
                    {
                        Code = itemLocale.Code,
                        Description = nameDescription,
                        Value = description
                    });
                }
            }
        }

        /// <summary>
        /// Returns the first element matched by xPath below the parent, or null. When a namespace
        /// manager is set, the path is first rewritten by GetPathWithNamespace and resolved with
        /// that manager.
        /// </summary>
        protected virtual XElement GetXmlSingleNode(XElement parentXmlNode, string xPath)
        {
            if (parentXmlNode == null)
            {
                return null;
            }
            XElement xElement = null;
            if (_nsmgr != null)
            {
                xElement = parentXmlNode.XPathSelectElement(GetPathWithNamespace(xPath), _nsmgr);
            }
            else
            {
                xElement = parentXmlNode.XPathSelectElement(xPath);
            }
            return xElement;
        }

        /// <summary>
        /// Lists every attribute as Name/Value, trimmed unless isRemoveSpace is false, in the order
        /// Metadata.OrderMetadata returns.
        /// </summary>
        protected virtual List<Metadata> GetMetadataList(XElement tempNode, bool isRemoveSpace = true)
        {
            List<Metadata> metadataList = new List<Metadata>();
            // Attributes() is never null, so this check always passes.
            if (tempNode.Attributes() != null)
            {
                foreach (XAttribute attribute in tempNode.Attributes())
                {
                    string name = Util.GetXmlAttributeName(tempNode, attribute);
                    metadataList.Add(new Metadata() { Name = name, Value = isRemoveSpace ? attribute.Value.Trim() : attribute.Value });
                }
            }
            return Metadata.OrderMetadata(metadataList);
        }

        /// <summary>
        /// Like the other overload, but skips names in ignoredMetadata (exact match) and stamps
        /// each entry with the sequence parsed from the last descendant leaf's href. The sequence
        /// is empty when there is no leaf, no href or no successful parse.
        /// </summary>
        protected virtual List<Metadata> GetMetadataList(XElement tempNode, List<string> ignoredMetadata)
        {
            List<Metadata> metadataList = new List<Metadata>();
            if (tempNode.Attributes() != null)
            {
                string sequence = string.Empty;
                var lastLeaf = GetDescendantsElements(tempNode, LEAF).LastOrDefault();
                if (lastLeaf != null)
                {
                    var xlinkhref = GetXmlNodeAttribute(lastLeaf, XLINK_HREF);
                    if (!String.IsNullOrEmpty(xlinkhref))
                    {
                        // Slashes are turned into backslashes before the href is passed to the
                        // sequence parser.
                        var dossierInformation = StringHelper.ParseSequenceInformation(xlinkhref.Replace('/', '\\'), false);
                        if (dossierInformation != null && dossierInformation.Success)
                        {
                            sequence = dossierInformation.Sequence;
                        }
                    }
                }
                foreach (XAttribute attribute in tempNode.Attributes())
                {
                    string name = Util.GetXmlAttributeName(tempNode, attribute);
                    if (!ignoredMetadata.Contains(name))
                    {
                        metadataList.Add(new Metadata() { Name = name, Value = attribute.Value.Trim(), SequenceNumber = sequence });
                    }
                }
            }
            return Metadata.OrderMetadata(metadataList);
        }

        /// <summary>
        /// Maps an element name to its template node id for the current language. The name is
        /// returned unchanged when there is no mapping or no node.
        /// </summary>
        protected string ConvertToNodeId(string xmlNodeName)
        {
            string templateNodeId = xmlNodeName;

            if (TemplateNodeIdMapping != null)
            {
                TemplateNode templateNode = TemplateNodeIdMapping.GetTemplateNode(xmlNodeName, this._languageCode);
                if (templateNode != null)
                {
                    templateNodeId = templateNode.NodeId;
                }
            }

            return templateNodeId;
        }

        /// <summary>
        /// Example: "m1-1++en" is looked up as "m1-1". If that id maps to node name "abc", the
        /// result is "abc++en". An unmapped id returns the whole input.
        /// </summary>
        protected virtual string ConvertToNodeName(string templateNodeId)
        {
            // The "++suffix" is kept, with "++" included, and appended to the mapped node name.
            int indexCodeValue = templateNodeId.IndexOf("++");
            string leafId = templateNodeId;
            string code = "";
            if (indexCodeValue != -1)
            {
                leafId = templateNodeId.Substring(0, indexCodeValue);
                code = templateNodeId.Substring(indexCodeValue);
            }
            string nodeName = templateNodeId;

            if (TemplateNodeIdMapping != null)
            {
                var nodeIds = TemplateNodeIdMapping.GetTemplateNodeIds(this._languageCode);
                var tempNode = nodeIds.Where(nodeid => nodeid.Key == leafId).FirstOrDefault();
                // A missing key yields the default KeyValuePair, whose Value is null.
                if (tempNode.Value != null)
                {
                    nodeName = tempNode.Value.NodeName + code;
                }
            }

            return nodeName;
        }

        /// <summary>
        /// Same lookup as ConvertToNodeName but returns the template title, and "" when there is no
        /// mapping, no "++" handling is done, or the id is missing.
        /// </summary>
        protected string ConvertToNodeTitle(string templateNodeId)
        {
            string nodeName = string.Empty;

            if (TemplateNodeIdMapping == null)
            {
                return nodeName;
            }

            var nodeIds = TemplateNodeIdMapping.GetTemplateNodeIds(this._languageCode);
            var tempNode = nodeIds.Where(nodeid => nodeid.Key == templateNodeId).FirstOrDefault();
            if (tempNode.Value != null)
            {
                nodeName = tempNode.Value.Title;
            }

            return nodeName;
        }

        /// <summary>
        /// Example: "m1-regional" is valid, while "3.2.R.1" is not, because an XML name cannot
        /// start with a digit and cannot contain spaces.
        /// </summary>
        protected bool VerifyXElementName(string name)
        {
            try
            {
                // VerifyName throws on an invalid name. The exception is turned into false.
                XmlConvert.VerifyName(name);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Example: "&lt;font color='red'&gt;Module 1&lt;/font&gt;  Admin" becomes "Module1Admin".
        /// Null or empty input returns "".
        /// </summary>
        protected virtual string FormatDisplayTitle(string displayTitle)
        {
            string formattedSearchTitle = string.Empty;
            if (string.IsNullOrEmpty(displayTitle))
            {
                return formattedSearchTitle;
            }
            // Font tags are removed and all whitespace is stripped, so the title can be compared
            // with a search that has its spaces removed.
            var fontRegex = new Regex(@"<font[^>]*>|</font>", RegexOptions.Singleline);
            formattedSearchTitle = fontRegex.Replace(displayTitle, String.Empty).Trim();
            formattedSearchTitle = System.Text.RegularExpressions.Regex.Replace(formattedSearchTitle, @"\s+", " ");
            formattedSearchTitle = formattedSearchTitle.Replace(" ", string.Empty);
            return formattedSearchTitle;
        }

        /// <summary>
        /// Example: Name "language" with Value "en/us" gives "language:en_us ", including the
        /// trailing space.
        /// </summary>
        protected virtual string BuildMetadataFolderPath(Metadata metadata)
        {
            if (metadata == null) return string.Empty;
            // This changes the caller's metadata object in place, replacing '/' with '_'.
            metadata.Value = metadata.Value.Replace(@"/", "_");

            return $"{metadata.Name}:{metadata.Value} ";
        }

        #endregion Methods


        /// <summary>
        /// Static logger shared by all instances, written to by UpdateReferenceNode when recording
        /// a reference fails.
        /// </summary>
        private static log4net.ILog _log = LogManager.GetLogger(typeof(AbstractXmlParser));

    }
}
