/*
 * Searches the selected sequences of an EAEU application for a piece of text and returns one
 * result per matching document or folder. DoSearch keeps a copy of the sequences, gathers the node
 * contents of each sequence that the application holds, and registers that sequence's region and
 * ICH template sets in the shared templateIds dictionary. It then runs three passes in turn:
 * leaves by title or name, metadata folders by cleaned display title, and extension folders by
 * cleaned extension title. Each match becomes a SearchingContentResult. Its section name and title
 * path come from looking up dotted codes in one shared EAEUTemplateIds instance with the "en"
 * language code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using Content = VELTATIA.TRS.Viewer.Ectd.Entity.Content;

namespace VELTATIA.TRS.Viewer.EAEU.Logic
{
    public class AbsEAEUSearchOperation
    {
        /// <summary>
        /// Language code passed to every template description and leaf path lookup in this class.
        /// </summary>
        private string _languageCode = "en";
        protected EctdApplication _eCTDApplication = null;
        /// <summary>
        /// Map from node name to TemplateNode, written by AddNodeTemplateMapping; it starts as null
        /// and must be assigned before that method runs.
        /// </summary>
        protected Dictionary<string, TemplateNode> _templateNodeMapping = null;
        protected virtual List<string> SequenceList { get; set; }

        /// <summary>
        /// Template item sets keyed as "RegionName_DTDVersion" or "ICH_version", each added once by
        /// the Build methods; while it is empty ConvertToTemplateNodeIdPath returns its input
        /// unchanged.
        /// </summary>
        private Dictionary<string, List<EAEUTemplateItem>> templateIds = new Dictionary<string, List<EAEUTemplateItem>>();
        protected virtual bool IsCrossVersion { get; set; }

        /// <summary>
        /// Single lookup instance shared by section name, id path and title path conversions.
        /// </summary>
        private EAEUTemplateIds _eaeuTemplateIds = new EAEUTemplateIds();
        protected EAEUTemplateIds EAEUTemplateNodeIdMapping
        {
            get
            {
                return _eaeuTemplateIds;
            }
        }

        /// <summary>
        /// Results from the three passes are appended in order: leaves, then metadata folders, then
        /// extension folders; duplicates across passes are not merged. Any exception is swallowed,
        /// so the caller gets whatever passes finished before it. A null sequences list throws at
        /// the copy and yields an empty list.
        /// </summary>
        protected virtual List<SearchingContentResult> DoSearch(List<string> sequences, Entity.EctdViewMode mode, string searchedContent, string langcode = "")
        {
            List<SearchingContentResult> searchedResult = new List<SearchingContentResult>();

            try
            {
                SequenceList = new List<string>(sequences);
                var nodeContents = RetrieveNodeContents(sequences, mode, langcode);

                // search leaf nodes
                searchedResult.AddRange(SearchLeafNodes(nodeContents, searchedContent));

                // search metadata folder nodes
                searchedResult.AddRange(SearchMetadataFolder(nodeContents, searchedContent));

                // search extension folder
                searchedResult.AddRange(SearchExtensionFolders(nodeContents, searchedContent));
            }
            catch (Exception)
            {

            }

            return searchedResult;
        }

        /// <summary>
        /// Because FormatDisplayTitle removes all spaces from the title, spaces are also stripped
        /// from the search text; "&lt;font&gt;Quality Data&lt;/font&gt;" becomes "QualityData" and
        /// matches "quality data". An empty search text matches every folder whose cleaned title is
        /// non-empty.
        /// </summary>
        protected virtual List<SearchingContentResult> SearchExtensionFolders(List<IContent> nodeContents, string searchedContent)
        {
            List<SearchingContentResult> searchedResult = new List<SearchingContentResult>();
            foreach (IContent node in nodeContents)
            {
                ExtensionFolder folder = node as ExtensionFolder;
                SearchingContentResult element = null;

                if (folder != null)
                {
                    var cleanedTitle = FormatDisplayTitle(folder.NodeExtensionTitle);
                    if (!string.IsNullOrEmpty(cleanedTitle) && cleanedTitle.ToLower().Contains(searchedContent.Replace(" ", string.Empty).ToLower())
                        && !searchedResult.Any(rs => rs.TemplateNodeIdPath ==folder.TreeParentFullPath))
                        element = ConvertExtNodeToSearchingContentResult(folder);
                }

                if (element != null)
                {
                    if (!(searchedResult.Contains(element)))
                        searchedResult.Add(element);
                }
            }

            return searchedResult;
        }

        /// <summary>
        /// Sets no leaf fields; the id path is the longest prefix of the tree path that has a known
        /// template code.
        /// </summary>
        protected virtual SearchingContentResult ConvertExtNodeToSearchingContentResult(ExtensionFolder folder)
        {
            SearchingContentResult result = new SearchingContentResult();
            result.ModuleName = folder.Module;
            result.SequenceNumber = folder.Submission.SequenceNumber;
            result.SectionName = GetSectionName(folder);
            result.TemplateNodeIdPath = ConvertToTemplateNodeIdPaths(folder.TreeParentFullPath);
            result.TemplateNodeTitlePath = ConvertToTemplateNodeTitlePath(folder);

            return result;
        }
        /// <summary>
        /// Tries prefixes of the dotted path from longest to shortest and returns the first prefix
        /// (not its description) that has a template description. When a prefix contains "_", only
        /// its last segment is looked up, with "_" turned into ".": for "a.b_c.d" the codes tried
        /// are "d", then "b.c", then "a". If nothing matches, the last lookup result is returned,
        /// which is empty or null.
        /// </summary>
        protected virtual string ConvertToTemplateNodeIdPaths(string nodeElementPath)
        {
            string template_nodeid = string.Empty;
            var arrOriginCode = nodeElementPath.Split('.');
            for (int index = arrOriginCode.Length; index >= 1; index--)
            {
                var code = string.Join(".", arrOriginCode, 0, index);
                var tmpcode = (code.Contains("_") ? code.Split('.').LastOrDefault()?.Replace('_', '.') : code);
                template_nodeid = EAEUTemplateNodeIdMapping.GetTemplateDescription(tmpcode, _languageCode, EAEUConstants.TemplateNameOutlineTree);
                if (string.IsNullOrEmpty(template_nodeid))
                {
                    continue;
                }
                return code;
            }
            return template_nodeid;
        }

        /// <summary>
        /// Sequences are visited in ascending string order, and numbers missing from the
        /// application are skipped. With no application or an empty list the result is empty and no
        /// template sets are registered.
        /// </summary>
        protected virtual List<IContent> RetrieveNodeContents(List<string> sequences, Entity.EctdViewMode mode, string langcode = "")
        {
            List<IContent> result = new List<IContent>();

            if (_eCTDApplication != null && sequences != null && sequences.Count > 0)
            {
                // Retrieve all node contents
                foreach (string sequenceNumber in sequences.OrderBy(e => e))
                {
                    if (_eCTDApplication.Submissions.ContainsKey(sequenceNumber))
                    {
                        result.AddRange(_eCTDApplication.Submissions[sequenceNumber]
                                        .AllNodeContent.GetAllNodeContents());

                        // Create template  mapping
                        BuildRegionNodeTemplateMapping(_eCTDApplication.Submissions[sequenceNumber].RegionInformation, langcode);

                        // Build ICH node id - mapping 
                        BuildICHNodeTemplateMapping(_eCTDApplication.Submissions[sequenceNumber].IchVersion, langcode);

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only Leaf nodes whose LeafType is Leaf are matched, case-insensitively: first on Title,
        /// then on LeafName. Unlike the folder passes, spaces are kept on both sides, and a null
        /// search text throws.
        /// </summary>
        protected virtual List<SearchingContentResult> SearchLeafNodes(List<IContent> nodeContents, string searchedContent)
        {
            List<SearchingContentResult> searchedResult = new List<SearchingContentResult>();
            foreach (IContent node in nodeContents)
            {
                Leaf leaf = node as Leaf;
                SearchingContentResult element = null;

                if (leaf != null)
                {
                    if (leaf.LeafType == LeafTypes.Leaf)
                    {
                        if (!string.IsNullOrEmpty(leaf.Title) && leaf.Title.ToLower().Contains(searchedContent.ToLower()))
                            element = ConvertLeafToSearchingContentResult(leaf);
                        else if (!string.IsNullOrEmpty(leaf.LeafName) && leaf.LeafName.ToLower().Contains(searchedContent.ToLower()))
                            element = ConvertLeafToSearchingContentResult(leaf);
                    }
                }

                if (element != null)
                {
                    if (!(searchedResult.Contains(element)))
                        searchedResult.Add(element);
                }
            }

            return searchedResult;
        }

        /// <summary>
        /// Both the display title and the search text pass through FormatDisplayTitle, so font tags
        /// and spaces are ignored on both sides. An empty search text cleans to "" and therefore
        /// matches every folder with a non-empty cleaned title.
        /// </summary>
        protected virtual List<SearchingContentResult> SearchMetadataFolder(List<IContent> nodeContents, string searchedContent)
        {
            List<SearchingContentResult> searchedResult = new List<SearchingContentResult>();
            foreach (IContent node in nodeContents.Where(e => e is MetadataFolder))
            {
                MetadataFolder folder = node as MetadataFolder;
                var cleanedTitle = FormatDisplayTitle(folder.DisplayTitle);
                SearchingContentResult element = null;
                if (!string.IsNullOrEmpty(cleanedTitle) && cleanedTitle.ToLower().Contains(FormatDisplayTitle(searchedContent).ToLower()))
                {
                    element = ConvertMetadataFolderToSearchingContentResult(folder);
                }
                if (element != null)
                {
                    if (!(searchedResult.Contains(element)))
                        searchedResult.Add(element);
                }
            }

            return searchedResult;
        }


        /// <summary>
        /// TemplateNodeIdPath holds the raw tree path here, unlike extension folder results.
        /// </summary>
        protected virtual SearchingContentResult ConvertLeafToSearchingContentResult(Leaf leaf)
        {
            SearchingContentResult result = new SearchingContentResult();
            result.ModuleName = leaf.Module;
            result.SequenceNumber = leaf.Submission.SequenceNumber;
            result.SectionName = GetSectionName(leaf);
            result.TemplateNodeIdPath = leaf.TreeParentFullPath;
            result.TemplateNodeTitlePath = ConvertToTemplateNodeTitlePath(leaf);
            result.LeafTitle = leaf.Title;
            result.LinkHref = leaf.XlinkHref;
            result.LeafId = leaf.LeafId;
            result.FullPath = leaf.FullPath;

            return result;
        }

        /// <summary>
        /// The section name is found differently for each content type, and any other type gives an
        /// empty string. A metadata folder's tree path is looked up directly, or only by its last
        /// segment if it contains "_". An EAEU leaf uses the folder names in its link. An extension
        /// folder uses the longest matching prefix.
        /// </summary>
        protected virtual string GetSectionName(Ectd.Entity.Content content)
        {
            string sectionName = string.Empty;
            if (content is Ectd.Entity.MetadataFolder)
            {
                if (content != null && !string.IsNullOrEmpty(content.TreeParentFullPath))
                {
                    var sectionNameId = content.TreeParentFullPath;
                    if (sectionNameId.Contains("_"))
                    {
                        // For example "m1.01_02" is looked up as "01.02".
                        sectionNameId = content.TreeParentFullPath.Split('.').LastOrDefault().Replace('_', '.');
                    }
                    sectionName = _eaeuTemplateIds.GetTemplateDescription(sectionNameId, _languageCode, EAEUConstants.TemplateNameOutlineTree);
                }
            }
            else if (content is Ectd.Entity.EAEU.EAEULeaf leafContent)
            {
                if (leafContent != null && !string.IsNullOrEmpty(leafContent.XlinkHref))
                {
                    // The folders of the link are tried from deepest to shallowest, and the first
                    // folder name that resolves wins; for "m1/01.01/doc.pdf", "01.01" is tried
                    // before "m1".
                    string cleanedFilePath = System.IO.Path.GetDirectoryName(leafContent.XlinkHref).Replace("\\", "/");
                    string[] sections = cleanedFilePath.Split('/');
                    for (int i = sections.Length - 1; i >= 0; i--)
                    {
                        var leafCode = sections[i];
                        sectionName = _eaeuTemplateIds.GetCodebyLeafPath(leafCode, _languageCode, EAEUConstants.TemplateNameOutlineTree);
                        if (!string.IsNullOrEmpty(sectionName))
                            break;
                    }
                }
            }
            else if (content is ExtensionFolder extFolder)
            {
                {
                    // The prefixes are searched as in ConvertToTemplateNodeIdPaths, but this
                    // returns the description instead of the prefix.
                    var arrOriginCode = extFolder.TreeParentFullPath.Split('.');
                    for (int index = arrOriginCode.Length; index >= 1; index--)
                    {
                        var code = string.Join(".", arrOriginCode, 0, index);
                        var tmpcode = (code.Contains("_") ? code.Split('.').LastOrDefault()?.Replace('_', '.') : code);
                        sectionName = _eaeuTemplateIds.GetTemplateDescription(tmpcode, _languageCode, EAEUConstants.TemplateNameOutlineTree);
                        if (string.IsNullOrEmpty(sectionName))
                        {
                            continue;
                        }
                        return sectionName;
                    }
                }
            }
            return sectionName;
        }

        /// <summary>
        /// The path is split on "/" and "\" and each part is looked up by key in every registered
        /// template set. The node's Code, or the part itself when Code is null, is appended once
        /// per set that holds it. Parts found in no set are dropped. The trailing "/" is trimmed at
        /// the end.
        /// </summary>
        protected virtual string ConvertToTemplateNodeIdPath(string nodeElementPath)
        {
            StringBuilder path = new StringBuilder();
            if (templateIds.Count > 0 && !string.IsNullOrEmpty(nodeElementPath))
            {
                var ids = nodeElementPath.Split(new string[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);
                if (ids != null)
                {
                    foreach (var item in ids)
                    {
                        foreach (var collection in templateIds.Values)
                        {
                            foreach (var innerItem in collection)
                            {
                                var templateNode = innerItem?.TemplateNodes.FirstOrDefault(w => w.Key == item).Value;
                                if (templateNode != null)
                                {
                                    path.AppendFormat("{0}/", ((templateNode.Code != null) ? templateNode.Code : item));
                                }
                            }
                        }
                    }
                }
            }
            else
                path.Append(nodeElementPath);

            return path.ToString().TrimEnd('/');
        }

        /// <summary>
        /// Builds a "/"-joined list of titles, one for each dotted prefix from shortest to longest.
        /// Prefixes whose lookup code is blank, contains a space or has no description add nothing.
        /// For "a.b_c", "a" is looked up, then "b.c". Null content or an empty tree path gives "".
        /// </summary>
        protected virtual string ConvertToTemplateNodeTitlePath(Ectd.Entity.Content content)
        {
            if (content == null || string.IsNullOrEmpty(content?.TreeParentFullPath))
                return string.Empty;

            var arr = content.TreeParentFullPath.Split('.');
            List<string> lstpath = new List<string>();
            for (int idx = 0; idx < arr.Length; idx++)
            {

                var code = string.Join(".", arr.Take(idx + 1));
                var tmpcode = (code.Contains("_") ? code.Split('.').LastOrDefault()?.Replace('_', '.') : code);
                if (string.IsNullOrWhiteSpace(tmpcode) || tmpcode.Contains(" "))
                    continue;
                var temptitle = _eaeuTemplateIds.GetTemplateDescription(tmpcode, _languageCode, EAEUConstants.TemplateNameOutlineTree);
                if (!string.IsNullOrEmpty(temptitle))
                    lstpath.Add(temptitle);
            }
            return string.Join("/", lstpath);
        }

        protected virtual void BuildRegionNodeTemplateMapping(IRegion iRegionInformation, string langcode = "")
        {
            if (iRegionInformation != null)
            {
                // A fresh EAEUTemplateIds is searched for this key. The set is stored only if it
                // exists and is not already present, so sequences that share a region and version
                // register it once.
                string key = iRegionInformation.RegionName + "_" + iRegionInformation.DTDVersion;
                var templateItems = new EAEUTemplateIds().TemplateIds.FirstOrDefault(w => w.Key == key).Value;
                if (templateItems != null)
                {
                    if (templateIds.ContainsKey(key))
                        return;
                    templateIds.Add(key, templateItems);
                }
            }
        }

        /// <summary>
        /// A later node with the same NodeName overwrites an earlier one.
        /// </summary>
        protected virtual void AddNodeTemplateMapping(ICollection<TemplateNode> valueCollection)
        {
            if (valueCollection != null && valueCollection.Count > 0)
            {
                foreach (var tmpNode in valueCollection)
                    _templateNodeMapping[tmpNode.NodeName] = tmpNode;
            }
        }

        /// <summary>
        /// Works like the region mapping, with the key "ICH_" followed by the version.
        /// </summary>
        protected virtual void BuildICHNodeTemplateMapping(string ichVersion, string langcode = "")
        {
            if(!string.IsNullOrEmpty(ichVersion))
            {
                var key = "ICH_" + ichVersion;
                var templateItems=new EAEUTemplateIds().TemplateIds.FirstOrDefault(w => w.Key == key).Value;
                if(templateItems!=null)
                {
                    if (templateIds.ContainsKey(key))
                        return;
                    templateIds.Add(key, templateItems);
                }
            }
        }
        
        /// <summary>
        /// Removes &lt;font ...&gt; and &lt;/font&gt; tags, trims the result, turns each run of
        /// whitespace into one space and then removes all spaces. For example "&lt;font
        /// color=red&gt;Module  1&lt;/font&gt;" becomes "Module1". Null or empty input gives "".
        /// </summary>
        protected virtual string FormatDisplayTitle(string displayTitle)
        {
            string result = string.Empty;
            if (string.IsNullOrEmpty(displayTitle))
            {
                return result;
            }
            System.Text.RegularExpressions.Regex regFont = new System.Text.RegularExpressions.Regex("<font[^>]*>|</font>", System.Text.RegularExpressions.RegexOptions.Singleline);
            result = regFont.Replace(displayTitle, string.Empty).Trim();
            result = System.Text.RegularExpressions.Regex.Replace(result, @"\s+", " ");
            result = result.Replace(" ", string.Empty);
            return result;
        }

        /// <summary>
        /// TemplateNodeIdPath holds the folder's raw tree path; no leaf fields are set.
        /// </summary>
        protected virtual SearchingContentResult ConvertMetadataFolderToSearchingContentResult(MetadataFolder folder)
        {
            SearchingContentResult result = new SearchingContentResult();
            result.ModuleName = folder.Module;
            result.SequenceNumber = folder.Submission.SequenceNumber;
            result.SectionName = GetSectionName(folder);
            result.TemplateNodeIdPath = folder.TreeParentFullPath;
            result.TemplateNodeTitlePath = ConvertToTemplateNodeTitlePath(folder);
            return result;
        }
    }
}
