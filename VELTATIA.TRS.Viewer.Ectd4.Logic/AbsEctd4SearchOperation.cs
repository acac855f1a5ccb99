/*
 * Searches the loaded eCTD 4 submissions for a text and turns each hit into a
 * SearchingContentResult for display. DoSearch first gathers the node contents of the chosen
 * sequences through RetrieveNodeContents. That call also fills the shared templateIds map with
 * each sequence's region and ICH template items, which the Convert helpers and GetSectionName
 * later read to turn a dotted tree path into section names, code paths and title paths. LangCode,
 * set by DoSearch, picks the language of those titles, and exceptions are caught so a failing item
 * is dropped instead of ending the search.
 */
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Viewer.Ectd4.Logic
{
    /// <summary>
    /// State lives in the protected fields at the end of the class; until _eCTDApplication holds an
    /// application, DoSearch finds nothing.
    /// </summary>
    public class AbsEctd4SearchOperation
    {
        /// <summary>
        /// 当前选中的sequence列表,此属性为做横断查询时准备。
        /// </summary>
        protected virtual List<string> SequenceList { get; set; }
        protected virtual bool IsCrossVersion { get; set; }
        /// <summary>
        /// 执行查询。
        /// 1.搜索Leaf的Title的内容（ICH的Tag<Title>）
        /// 2.对于灰色Node的内容,检查它页面上显示的内容,如果包含搜索内容,就返回（这次只搜索ICH的tag<DescriptionTitle>）,比如module node中的section名字。
        /// 3.灰色的Parent里的Parameters里面的类似於Item的东西
        /// 4.STF的文件名
        /// </summary>
        /// <param name="sequences"></param>
        /// <param name="mode"></param>
        /// <param name="searchedContent"></param>
        /// <param name="langcode"></param>
        /// <returns></returns>
        protected virtual List<SearchingContentResult> DoSearch(List<string> sequences, EctdViewMode mode, string searchedContent, string langcode = "")
        {
            List<SearchingContentResult> result = new List<SearchingContentResult>();
            try
            {
                // LangCode is kept on the instance because GetSectionName and the title path
                // methods read it rather than taking it as a parameter.
                LangCode = langcode;
                // Copying the list throws when sequences is null; the catch below then returns an
                // empty result.
                SequenceList = new List<string>(sequences);
                // This call must run before the searches, because besides collecting contents it
                // adds the template mappings that the result conversions look up.
                List<IContent> nodeContentsList = RetrieveNodeContents(sequences, mode, langcode);
                //搜索灰色的或者非灰色的
                result.AddRange(SearchLeafNodes(nodeContentsList, searchedContent, mode));
                //搜索STF的文件名
                result.AddRange(SearchElnerenLeaves(nodeContentsList, searchedContent));
            }
            catch (Exception)
            {

            }
            // Leaf and node hits come before ELNEREN hits; if collecting the contents fails, the
            // list is empty.
            return result;
        }

        /// <summary>
        /// 取出Content的列表
        /// </summary>
        /// <param name="sequences"></param>
        /// <returns></returns>
        protected virtual List<IContent> RetrieveNodeContents(List<string> sequences, EctdViewMode mode, string langcode = "")
        {
            List<IContent> result = new List<IContent>();
            // A missing application or a null or empty sequence list yields an empty list and
            // leaves templateIds untouched.
            if (_eCTDApplication != null && sequences != null && sequences.Count > 0)
            {
                // Sequences are visited in ascending string order, so the contents of "0001" come
                // before those of "0002" in the result and in the hits.
                foreach (var sequence in sequences.OrderBy(e => e))
                {
                    // Sequence numbers not loaded in the application are skipped silently.
                    if (_eCTDApplication.Submissions.ContainsKey(sequence))
                    {
                        result.AddRange(_eCTDApplication.Submissions[sequence].AllNodeContent.GetAllNodeContents());

                        //构造Node Parameter的Mapping
                        BuildRegionNodeTemplateMapping(_eCTDApplication.Submissions[sequence].RegionInformation, langcode);
                        // Both mapping builders ignore keys already present, so a region or ICH
                        // version shared by several sequences is added only once.
                        BuildICHNodeTemplateMapping(_eCTDApplication.Submissions[sequence].IchVersion, langcode);
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// 对于Leaf的Title进行搜索(Leaf，Node,Folder)
        /// </summary>
        /// <param name="nodeContents"></param>
        /// <param name="searchedContent"></param>
        /// <param name="viewMode"></param>
        /// <returns></returns>
        protected virtual List<SearchingContentResult> SearchLeafNodes(List<IContent> nodeContents, string searchedContent, EctdViewMode viewMode)
        {
            List<SearchingContentResult> result = new List<SearchingContentResult>();
            foreach (var content in nodeContents)
            {
                // The try is per item, so a failing content drops only its own hits, and hits it
                // added before the failure remain.
                try
                {
                    // Both casts are tried on every content; a content of neither type is passed
                    // over.
                    Ectd4Leaf leaf = content as Ectd4Leaf;
                    Ectd4NodeContent node = content as Ectd4NodeContent;
                    SearchingContentResult temp = null;

                    // Only leaves whose LeafType is Leaf are matched, case-insensitively through
                    // ToLower; Title, LeafName and UpdatedTitle are tried in turn and any match
                    // builds the same result. A null searchedContent throws and the catch skips
                    // the item.
                    if (leaf != null && leaf.LeafType == LeafTypes.Leaf)
                    {
                        //如果Leaf有Title，比如New Region的ICH，那么先
                        if (!string.IsNullOrEmpty(leaf.Title) && leaf.Title.ToLower().Contains(searchedContent.ToLower()))
                        {
                            temp = ConvertLeafToSearchingContentResult(leaf);
                        }
                        else if (!string.IsNullOrEmpty(leaf.LeafName) && (leaf.LeafName).ToLower().Contains(searchedContent.ToLower()))
                        {
                            temp = ConvertLeafToSearchingContentResult(leaf);
                        }
                        else if (viewMode != EctdViewMode.REVISIONSONLY && !string.IsNullOrEmpty(leaf.UpdatedTitle) && leaf.UpdatedTitle.ToLower().Contains(searchedContent.ToLower()))
                        {
                            // UpdatedTitle is searched only outside REVISIONSONLY view mode.
                            temp = ConvertLeafToSearchingContentResult(leaf);
                        }


                    }

                    if (node != null)
                    {
                        // Node titles are compared after FormatDisplayTitle strips tags and line
                        // breaks, so a search for "Module 2" finds "<b>Module 2</b>"; the
                        // comparison is ordinal and ignores case.
                        var title = node.DescriptionTitle.FirstOrDefault(x => FormatDisplayTitle(x.Description).IndexOf(searchedContent, StringComparison.OrdinalIgnoreCase) >= 0);
                        //观察Node是否包括了指定的内容
                        if (title != null)
                        {
                            temp = ConvertEctd4NodeContentToSearchingContentResult(node);
                            // Node hits are added here directly, while leaf hits wait for the
                            // check at the end of the loop body.
                            result.Add(temp);
                        }
                        else if (viewMode != EctdViewMode.REVISIONSONLY)
                        {
                            // Updated titles are tried only when no current title matched and the
                            // view mode is not REVISIONSONLY.
                            title = node.UpdatedDescriptionTitle.FirstOrDefault(x => FormatDisplayTitle(x.Description).IndexOf(searchedContent, StringComparison.OrdinalIgnoreCase) >= 0);
                            if (title != null)
                            {
                                temp = ConvertEctd4NodeContentToSearchingContentResult(node);
                                result.Add(temp);
                            }
                        }
                        //观察Node的ReferenceObject是否包括了指定的内容
                        var refObject = node.ReferenceObjects.Where(refobject => refobject.DisplayNames.FirstOrDefault(x => x.Description.IndexOf(searchedContent, StringComparison.OrdinalIgnoreCase) >= 0) != null).FirstOrDefault();
                        // Reference object display names are compared raw, without
                        // FormatDisplayTitle, and this check runs even when a title already
                        // matched, so such a node yields a second result object.
                        if (refObject != null)
                        {
                            temp = ConvertEctd4NodeContentToSearchingContentResult(node);
                            result.Add(temp);
                        }

                    }

                    // For node hits temp is already in the list, so this check adds only leaf
                    // hits; Contains uses SearchingContentResult's equality.
                    if (temp != null)
                    {
                        if (!result.Contains(temp))
                            result.Add(temp);
                    }
                }
                catch (Exception)
                {

                }
            }
            return result;
        }

        /// <summary>
        /// 将特定的字符串转义
        /// </summary>
        /// <param name="displayTitle"></param>
        /// <returns></returns>
        protected virtual string FormatDisplayTitle(string displayTitle)
        {
            string result = string.Empty;
            // Null or empty input returns an empty string.
            if (string.IsNullOrEmpty(displayTitle))
            {
                return result;
            }
            Regex reg = new Regex(@"<[^>]+>|[\n\r]", RegexOptions.Singleline);
            // Tags and the characters \n and \r are removed without leaving a space, so
            // "Module\n2" becomes "Module2". Example: "<p>Quality  Overall</p>\r\n" becomes
            // "Quality  Overall" here, and the run of two spaces then becomes one: "Quality
            // Overall".
            result = reg.Replace(displayTitle, string.Empty).Trim();

            // 将多个空格转化为单个空格（包含&nbsp; \n \r）
            result = Regex.Replace(result, @"\s+", " ");
            return result;
        }

        /// <summary>
        /// Same as the leaf search, but for ELNEREN entries. The match order is Title, then LeafName,
        /// then the title of any file tag. Each ELNEREN gives at most one result.
        /// </summary>
        protected virtual List<SearchingContentResult> SearchElnerenLeaves(List<IContent> nodeContents, string searchedContent)
        {
            List<SearchingContentResult> result = new List<SearchingContentResult>();
            foreach (var content in nodeContents)
            {
                try
                {
                    // Contents that are not ELNEREN are passed over; leaf and node hits come from
                    // SearchLeafNodes.
                    ELNEREN elneren = content as ELNEREN;
                    SearchingContentResult temp = null;
                    if (elneren != null)
                    {
                        if (!string.IsNullOrEmpty(elneren.Title) && elneren.Title.ToLower().Contains(searchedContent.ToLower()))
                            temp = ConvertELNERENToSearchingContentResult(elneren);
                        else if (!string.IsNullOrEmpty(elneren.LeafName) && (elneren.LeafName).ToLower().Contains(searchedContent.ToLower()))
                            temp = ConvertELNERENToSearchingContentResult(elneren);
                        else
                        {
                            // Doc contents without a FileTag or with an empty FileTag title are
                            // passed over; a null DocContents throws and the catch drops the item.
                            var x = elneren.DocContents.FirstOrDefault(e => e.FileTag != null && !string.IsNullOrEmpty(e.FileTag.Title) && e.FileTag.Title.ToLower().Contains(searchedContent.ToLower()));
                            if (x != null)
                                temp = ConvertELNERENToSearchingContentResult(elneren);
                        }
                    }

                    if (temp != null)
                    {
                        // Each ELNEREN builds at most one result, so this only guards against an
                        // equal result already in the list.
                        if (!result.Contains(temp))
                            result.Add(temp);
                    }
                }
                catch (Exception)
                {

                }
            }
            return result;
        }

        /// <summary>
        /// The sequence number comes from the ELNEREN itself rather than its Submission, and LeafId
        /// and FullPath stay unset.
        /// </summary>
        protected virtual SearchingContentResult ConvertELNERENToSearchingContentResult(ELNEREN elneren)
        {
            SearchingContentResult result = new SearchingContentResult();
            result.ModuleName = elneren.Module;
            result.SequenceNumber = elneren.SequenceNumber;
            result.SectionName = GetSectionName(elneren);
            // The ELNEREN overload passes no content, so the leaf-specific branch in
            // ConvertToTemplateNodeIdPath is not used.
            result.TemplateNodeIdPath = ConvertToTemplateNodeIdPath(elneren.TreeParentFullPath);

            // The title path walks the submission's tree titles for each prefix of
            // TreeParentFullPath.
            result.TemplateNodeTitlePath = ConvertToTemplateNodeTitlePath(elneren);

            result.LeafTitle = elneren.Title;
            result.LinkHref = elneren.XlinkHref;
            return result;
        }

        /// <summary>
        /// 搜索完成后的结构转换为适用于前台界面的
        /// </summary>
        /// <param name="leaf"></param>
        /// <returns></returns>
        protected virtual SearchingContentResult ConvertLeafToSearchingContentResult(Leaf leaf)
        {
            SearchingContentResult result = new SearchingContentResult();
            result.ModuleName = leaf.Module;
            // Unlike the ELNEREN variant, the sequence number is read through leaf.Submission.
            result.SequenceNumber = leaf.Submission.SequenceNumber;
            result.SectionName = GetSectionName(leaf);
            // Passing the leaf lets ConvertToTemplateNodeIdPath return the raw parent path when
            // the leaf belongs to a node content.
            result.TemplateNodeIdPath = ConvertToTemplateNodeIdPath(leaf.TreeParentFullPath, leaf);

            result.TemplateNodeTitlePath = ConvertToTemplateNodeTitlePath(leaf);

            // The cast assumes an Ectd4Leaf, which holds for the hits from SearchLeafNodes; a
            // non-empty UpdatedTitle takes precedence over Title.
            result.LeafTitle = !string.IsNullOrEmpty((leaf as Ectd4Leaf).UpdatedTitle) ? (leaf as Ectd4Leaf).UpdatedTitle : leaf.Title;
            result.LinkHref = leaf.XlinkHref;
            result.LeafId = leaf.LeafId;
            result.FullPath = leaf.FullPath;
            return result;
        }

        /// <summary>
        /// 搜索完成后的结构转换为适用于前台界面的
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        protected virtual SearchingContentResult ConvertExtNodeToSearchingContentResult(ExtensionFolder folder)
        {
            // Same mapping as for a leaf, but without title, link, id or full path.
            SearchingContentResult result = new SearchingContentResult();
            result.ModuleName = folder.Module;
            result.SequenceNumber = folder.Submission.SequenceNumber;
            result.SectionName = GetSectionName(folder);
            result.TemplateNodeIdPath = ConvertToTemplateNodeIdPath(folder.TreeParentFullPath);

            result.TemplateNodeTitlePath = ConvertToTemplateNodeTitlePath(folder);

            return result;
        }

        /// <summary>
        /// 根据Content获得搜索
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        protected virtual string GetSectionName(IContent content)
        {
            string result = string.Empty;
            // Null content or an empty parent path gives an empty name.
            if (content != null && !string.IsNullOrEmpty(content.TreeParentFullPath))
            {
                // The content's sequence number must be a key in Submissions for this lookup.
                var submission = _eCTDApplication.Submissions[content.Submission.SequenceNumber];
                var path = content.TreeParentFullPath;
                // Dropping the last dotted segment makes the search start at the parent of the
                // tree path; a path without a dot makes Substring throw, which reaches the
                // caller's catch.
                path = path.Substring(0, path.LastIndexOf("."));

                // Only an Ectd4Leaf or Ectd4NodeContent whose full parent path has a tree title in
                // the submission gets a section name; anything else keeps the empty string.
                if (submission != null && submission.TreeNodeTitleIdList.ContainsKey(content.TreeParentFullPath)
                    && content != null && (content is Ectd4Leaf || content is Ectd4NodeContent))
                {
                    while (path.Length > 0)
                    {
                        foreach (var templatename in templateIds.Values)
                        {
                            // Each template mapping is searched for an item whose SimpleCodeList
                            // has the current path as a key; the first mapping that has one wins.
                            var temp = templatename.Values.FirstOrDefault(e => e.SimpleCodeList != null && e.SimpleCodeList.Any(w => path == w.Key));
                            if (temp == null)
                            {
                                continue;
                            }
                            else
                            {
                                var simpleItem = temp.SimpleCodeList.FirstOrDefault(w => path == w.Key).Value;
                                // Prefers the description in LangCode and otherwise takes the
                                // first description present.
                                result = simpleItem.Description.ContainsKey(LangCode) ? simpleItem.Description[LangCode] : simpleItem.Description.FirstOrDefault().Value;
                                // This break leaves only the foreach; an empty description still
                                // lets the while move up a level.
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(result))
                        {
                            // Line feeds and tags are removed before the name is returned.
                            result = Regex.Replace(result.Replace("\n", ""), "<.*?>", string.Empty).Trim();
                            break;
                        }
                        // Once the path has no dot, the root level has been tried and the walk
                        // ends.
                        if (!path.Contains("."))
                        {
                            break;
                        }
                        path = path.Substring(0, path.LastIndexOf("."));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 显示Node的TreeParent的Id路径
        /// </summary>
        /// <returns></returns>
        protected virtual string ConvertToTemplateNodeIdPath(string nodeElementPath, Content content = null)
        {
            StringBuilder sb = new StringBuilder();
            // With no template mappings loaded or an empty path, the path is returned unchanged.
            if (templateIds.Count > 0 && !string.IsNullOrEmpty(nodeElementPath))
            {
                var positionSequenceList = nodeElementPath.Split('.');
                string path = nodeElementPath;
                // For an Ectd4Leaf the content's own parent path replaces the argument.
                if (content != null && content is Ectd4Leaf)
                {
                    var leaf = content as Ectd4Leaf;
                    var belongNode = leaf?.BelongNodeContent;
                    if (belongNode != null)
                    {
                        // A leaf inside a node content gets its raw TreeParentFullPath, not
                        // template codes.
                        return sb.Append(content.TreeParentFullPath).ToString();
                    }
                    else
                    {
                        path = content.TreeParentFullPath;
                    }
                }
                // Every mapping and every item is checked for an exact key match, so matches in
                // several templates join as "codeA/codeB"; an item without a Code contributes the
                // path itself, and no match at all gives an empty string.
                foreach (var templateItems in templateIds.Values)
                {
                    foreach (var items in templateItems.Values)
                    {
                        var item = items.SimpleCodeList != null ? items.SimpleCodeList.FirstOrDefault(w => w.Key == path).Value : null;
                        if (item != null)
                        {
                            sb.AppendFormat("{0}/", item.Code != null ? item.Code : path);
                        }
                    }
                }
            }
            else
                sb.Append(nodeElementPath);
            // TrimEnd removes the slash left after the last segment.
            return sb.ToString().TrimEnd('/');
        }


        /// <summary>
        /// 显示Node的TreeParent的路径
        /// </summary>
        /// <returns></returns>
        protected virtual string ConvertToTemplateNodeTitlePath(IContent content)
        {
            string result = "";
            if (content != null && !string.IsNullOrEmpty(content.TreeParentFullPath))
            {
                // Dropping the last segment and splitting the rest makes the loop visit "1" and
                // "1.2" for "1.2.3"; as in GetSectionName, a path without a dot throws.
                var nodePath = content.TreeParentFullPath.Substring(0, content.TreeParentFullPath.LastIndexOf(".")).Split('.');
                var treeNodeTitles = content.Submission.TreeNodeTitleIdList;
                for (int i = 0; i < nodePath.Length; i++)
                {
                    string tempDesc = string.Join(".", nodePath.Take(i + 1));
                    var titles = treeNodeTitles.ContainsKey(tempDesc) ? treeNodeTitles[tempDesc] : null;
                    // Titles are looked up in LangCode first, then "en"; with neither, the segment
                    // shows the dotted prefix itself.
                    var title = titles?.FirstOrDefault(x => x.Code == LangCode)?.Description;
                    if (string.IsNullOrEmpty(title))
                        title = titles?.FirstOrDefault(x => x.Code == "en")?.Description;
                    var desc = Regex.Replace((title ?? string.Empty).Replace("\n", ""), "<.*?>", string.Empty).Trim();
                    // Tags and line feeds are stripped, and "&nbsp" and double spaces become
                    // single spaces, before the title is used as a segment.
                    string segment = "/" + (!string.IsNullOrEmpty(title) ? desc.Replace("  ", " ").Replace("&nbsp", " ") : tempDesc);
                    // When a segment contains the whole path built so far, that path is dropped
                    // and restarts at this segment: "/Module 2" followed by "/Module 2 Summary"
                    // leaves only "/Module 2 Summary". On the first pass result is empty, which
                    // every segment contains.
                    if (segment.Contains(result))
                        result = string.Empty;
                    result += segment;
                }
            }
            // Leading and trailing slashes are removed.
            return result.Trim('/');
        }


        /// <summary>
        /// 构造Node Parameter的Mapping
        /// </summary>
        /// <param name="iRegionInformation"></param>
        protected virtual void BuildRegionNodeTemplateMapping(IRegion iRegionInformation, string langcode = "")
        {
            // A null region adds nothing.
            if (iRegionInformation != null)
            {
                // The key joins region name and DTD version, so region "R" with version "1.0"
                // gives "R_1.0".
                var key = iRegionInformation.RegionName + "_" + iRegionInformation.DTDVersion;
                // A key missing from the shared Ectd4TemplateIds instance yields a default pair
                // whose Value is null, so nothing is added.
                var templateItemValue = Ectd4TemplateIds.GetInstance().TemplateIds.FirstOrDefault(w => w.Key == key).Value;
                if (templateItemValue != null)
                {
                    // Keys already loaded are kept as they are; templateIds only grows and is not
                    // cleared between searches.
                    if (templateIds.ContainsKey(key))
                        return;
                    templateIds.Add(key, templateItemValue);
                }
            }
        }
        /// <summary>
        /// 构造Node Parameter的Mapping
        /// </summary>
        /// <param name="ichVersion"></param>
        protected virtual void BuildICHNodeTemplateMapping(string ichVersion, string langcode = "")
        {
            if (!string.IsNullOrEmpty(ichVersion))
            {
                // ICH mappings are keyed "ICH_" plus the version string.
                var key = "ICH_" + ichVersion;
                var templateItemValue = Ectd4TemplateIds.GetInstance().TemplateIds.FirstOrDefault(w => w.Key == key).Value;
                if (templateItemValue != null)
                {
                    // As with region mappings, each key is added once.
                    if (templateIds.ContainsKey(key))
                        return;
                    templateIds.Add(key, templateItemValue);
                }
            }
        }

        /// <summary>
        /// 检索到的ectd node content转换成结果
        /// </summary>
        /// <param name="node"></param>
        private SearchingContentResult ConvertEctd4NodeContentToSearchingContentResult(Ectd4NodeContent node)
        {
            // Node results carry no leaf title or link and use the NodeContent variants of the
            // path methods.
            SearchingContentResult result = new SearchingContentResult();
            //设置ModuleName
            result.ModuleName = node.Module;
            result.SequenceNumber = node.Submission.SequenceNumber;
            //设置SectionName
            result.SectionName = GetSectionName(node);
            result.TemplateNodeIdPath = ConvertToTemplateNodeIdPathNodeContent(node);
            result.TemplateNodeTitlePath = ConvertToTemplateNodeTitlePathNodeContent(node);
            return result;
        }


        /// <summary>
        /// 显示Node的TreeParent的Id路径
        /// </summary>
        /// <returns></returns>
        protected virtual string ConvertToTemplateNodeIdPathNodeContent(IContent content)
        {
            string result = string.Empty;
            if (content != null && !string.IsNullOrEmpty(content.TreeParentFullPath))
            {
                var submission = _eCTDApplication.Submissions[content.Submission.SequenceNumber];
                var path = content.TreeParentFullPath;
                // Starts at the parent of the tree path; as in GetSectionName, a path without a
                // dot throws.
                path = path.Substring(0, path.LastIndexOf("."));

                // Same eligibility test as GetSectionName: the full parent path must have a tree
                // title and the content must be an Ectd4Leaf or Ectd4NodeContent.
                if (submission != null && submission.TreeNodeTitleIdList.ContainsKey(content.TreeParentFullPath)
                    && content != null && (content is Ectd4Leaf || content is Ectd4NodeContent))
                {
                    // Walks toward the root like GetSectionName, but returns the Code of the
                    // nearest level whose template item has a non-empty Code.
                    while (path.Length > 0)
                    {
                        foreach (var templatename in templateIds.Values)
                        {
                            var temp = templatename.Values.FirstOrDefault(e => e.SimpleCodeList != null && e.SimpleCodeList.Any(w => path == w.Key));
                            if (temp == null)
                            {
                                continue;
                            }
                            else
                            {
                                var simpleItem = temp.SimpleCodeList.FirstOrDefault(w => path == w.Key).Value;

                                // An item with an empty Code does not end the search; the next
                                // mapping and then the next level up are tried.
                                if (!string.IsNullOrEmpty(simpleItem?.Code))
                                {
                                    result = simpleItem?.Code;
                                    // Clearing path makes the dot check below end the while loop
                                    // once the foreach breaks.
                                    path = "";
                                    break;
                                }
                            }
                        }
                        if (!path.Contains("."))
                        {
                            break;
                        }
                        path = path.Substring(0, path.LastIndexOf("."));
                    }
                }
            }
            // Empty when no level has a coded item.
            return result;
        }

        protected virtual string ConvertToTemplateNodeTitlePathNodeContent(IContent content)
        {
            string result = "";
            if (content != null && !string.IsNullOrEmpty(content.TreeParentFullPath))
            {
                // Same prefixes as ConvertToTemplateNodeTitlePath, but titles come from the
                // template items, not the submission's tree titles.
                var nodePath = content.TreeParentFullPath.Substring(0, content.TreeParentFullPath.LastIndexOf(".")).Split('.');
                var treeNodeTitles = content.Submission.TreeNodeTitleIdList;
                for (int i = 0; i < nodePath.Length; i++)
                {
                    string tempDesc = string.Join(".", nodePath.Take(i + 1));

                    // Only the first mapping holding the prefix contributes, and prefixes found in
                    // no mapping are left out, so for "1" and "1.2" with only "1.2" mapped the
                    // result is that one description.
                    foreach (var templatename in templateIds.Values)
                    {
                        var temp = templatename.Values.FirstOrDefault(e => e.SimpleCodeList != null && e.SimpleCodeList.Any(w => tempDesc == w.Key));
                        if (temp == null)
                        {
                            continue;
                        }
                        else
                        {
                            var simpleItem = temp.SimpleCodeList.FirstOrDefault(w => tempDesc == w.Key).Value;
                            if (simpleItem != null)
                            {
                                // Uses the description in LangCode or else the first one; unlike
                                // the other title path, tags are not stripped here.
                                result += (simpleItem.Description.ContainsKey(LangCode) ? simpleItem.Description[LangCode] : simpleItem.Description.FirstOrDefault().Value) + "/";
                                break;
                            }
                        }
                    }
                }
            }
            return result.Trim('/');
        }

        /// <summary>
        /// When null, RetrieveNodeContents returns nothing and every search is empty;
        /// GetSectionName and ConvertToTemplateNodeIdPathNodeContent index its Submissions
        /// directly.
        /// </summary>
        protected EctdApplication _eCTDApplication = null;
        protected Dictionary<string, TemplateNode> _templateNodeMapping = null;
        /// <summary>
        /// Language code of the current search, set by DoSearch.
        /// </summary>
        protected string LangCode = "";

        /// <summary>
        /// The outer key is the region name and DTD version or "ICH_" plus the version; the inner
        /// values hold SimpleCodeList entries keyed by dotted tree path, which the path and section
        /// lookups read.
        /// </summary>
        protected Dictionary<string, Dictionary<string, Ectd4TemplateItem>> templateIds = new Dictionary<string, Dictionary<string, Ectd4TemplateItem>>();
    }
}
