/*
 * Builds the rows of an eCTD 4 dossier tree view, one level at a time, from a submission's
 * content. BuildNodeForSubmission picks the child titles of the current node from the submission's
 * TreeNodeTitleList and builds a row for each through BuildNodeByNodeId: Ectd4NodeContent becomes
 * a folder row and Ectd4Leaf becomes a document row. A folder whose name already has a row in the
 * caller's list is merged into that row instead of being added again. When workflows are shown,
 * each row gets a status looked up in a shared cache. In the TOC view, a folder that carries an
 * ich_keyword_type_8 reference takes a different path: BuildTocTree groups its leaves under nested
 * keyword rows built from each leaf's reference objects. The caller's lists are changed in place,
 * so calls for several submissions add up in the same tree.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Ectd.Logic;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Utilities;

namespace VELTATIA.TRS.Viewer.Ectd4.Logic
{
    /// <summary>
    /// Uses inherited helpers from NodeBuilderBase (GetOrderString, CanAccessModule,
    /// GetDossierEntityWithPriviledge) for folder ordering and for access checks on referenced
    /// documents.
    /// </summary>
    public class Ectd4NodeBuilderBase : NodeBuilderBase, IEctdNodeBuilder
    {
        /// <summary>
        /// Label prefixes that GetDisplayText puts before a keyword value. A key matches when it
        /// appears anywhere in a reference's KeyReference, ignoring case, so "ich_species_2" also
        /// picks up the "Species" label.
        /// </summary>
        private Dictionary<string, string> Type_Description = new Dictionary<string, string>
        {
            {"ich_species", "Species"},
            {"ich_route", "Route of Admin"},
            {"ich_duration", "Duration"},
            {"ich_type_of_control", "Type Of Control"}
        };

        /// <summary>
        /// BuildTocTree walks these keys in enumeration order. Each keyword found on a leaf adds
        /// one grouping level below the previous one, so this order is the nesting order. The
        /// Species and DocumentType entries are each expanded by CreateTocNode into several
        /// keywords combined into a single row.
        /// </summary>
        private Dictionary<string, TocNodeType> tocTrees = new Dictionary<string, TocNodeType>()
        {
            {"ich_species", TocNodeType.Species},
            {"ich_type_of_control", TocNodeType.OptionalEctdModule},
            {"ich_document_type", TocNodeType.DocumentType},
            {"ich_keyword_type_11", TocNodeType.ModuleChapterOrSection},
        };

        /// <summary>
        /// Sort keys returned by GetMetadataSortString. The numbering starts again at "01" for the
        /// 3.2 names, so the keys only order siblings within one parent; for example "ich_2.3.s"
        /// gets "02" and sorts after "ich_2.3.i" with "01".
        /// </summary>
        private Dictionary<string, string> _nodeNameSortOrder = new Dictionary<string, string> {
            {"ich_2.3.i", "01"},
            {"ich_2.3.s", "02"},
            {"ich_2.3.p", "03"},
            {"ich_2.3.a", "04"},
            {"ich_3.2.s", "01"},
            {"ich_3.2.p", "02"},
            {"ich_3.2.a", "03"},
            {"ich_3.2.r", "04"}
        };

        public Ectd4NodeBuilderBase(TrsVwrUser currentUser) : base(currentUser) { }

        /// <summary>
        /// Passes treeNodes as the TOC list as well, so any keyword grouping rows land in the same
        /// list as the folder rows.
        /// </summary>
        public void BuildNodeForSubmission(Submission submission, string view, bool isTOCView, List<LeafNode> treeNodes, LeafNode currentNode,
            Dictionary<string, WorkflowStatus> wfCacheDict)
        {
            BuildNodeForSubmission(submission, view, isTOCView, treeNodes, treeNodes, currentNode, wfCacheDict);
        }

        public void BuildNodeForSubmission(Submission submission, string view, bool isTOCView, List<LeafNode> treeNodes,
            List<LeafNode> tocChildrent, LeafNode currentNode, Dictionary<string, WorkflowStatus> wfCacheDict)
        {
            // Null when there is no current node, in which case the top-level branch below is used
            // and this value is never read.
            var titleItems = currentNode?.FullPath.Split('.');
            // Child titles are exactly one level deeper than the current node. For a current path
            // "m2.m2-3" (2 segments), "m2.m2-3.x" qualifies and "m2.m2-3.x.y" does not. With no
            // current node, only single-segment titles (the modules) qualify.
            var childNodeTitles = currentNode == null ?
                submission.TreeNodeTitleList.Where(t => t.Split('.').Length == 1).ToList() :
                submission.TreeNodeTitleList.Where(t => t.StartsWith(currentNode.FullPath + ".") && t.Split('.').Length == titleItems.Length + 1).ToList();
            // Takes the first Ectd4NodeContent stored under the current node's path. It is null
            // when there is no current node or the path has no content.
            var curNodeContent = currentNode != null && submission.AllNodeContent.ContainsKey(currentNode.FullPath)
                ? submission.AllNodeContent[currentNode.FullPath].FirstOrDefault(c => c is Ectd4NodeContent)
                : null;
            var folderContent = curNodeContent as Ectd4NodeContent;

            // Workflows are shown only outside the TOC view and the RelatedSequenceView, and only
            // when a cache is supplied. The later uses of wfCacheDict all sit behind this flag.
            var isShowWorkflows = !isTOCView && view != "RelatedSequenceView" && wfCacheDict != null;
            var submissionKey = submission.SequenceNumber;
            // For a grouped submission that has a primary, the workflow keys use the primary's
            // sequence number, so every member of the group looks up the same cache entries.
            if (submission is IGroupSubmission && (submission as IGroupSubmission)?.PrimarySubmission != null)
                submissionKey = (submission as IGroupSubmission)?.PrimarySubmission?.SequenceNumber;

            // Only in the TOC view, and only when the current folder has an ich_keyword_type_8
            // reference, are the current node's leaves grouped by keyword. Otherwise the normal
            // folder-then-leaf listing is built.
            if (isTOCView && folderContent != null && folderContent.ReferenceObjects != null && folderContent.ReferenceObjects.Any(n => n.KeyReference == "ich_keyword_type_8"))
            {
                BuildTocTree(submission, tocChildrent, currentNode);
            }
            else
            {
                foreach (var childNodeTitle in childNodeTitles)
                {
                    // The indexer expects every title in TreeNodeTitleList to be a key in
                    // AllNodeContent; a missing key throws KeyNotFoundException.
                    foreach (var ectd3NodeContent in submission.AllNodeContent[childNodeTitle]
                        .Where(n => n is Ectd4NodeContent))
                    {
                        var nodeContent = (Ectd4NodeContent)ectd3NodeContent;
                        // Rows are matched by NodeName against the content Name, so a folder that
                        // already came from another submission is merged into its existing row
                        // instead of being duplicated.
                        var parentUxNode = treeNodes.FirstOrDefault(n => n.NodeName == nodeContent.Name);
                        // For inaccessible submissions, only folders already in treeNodes are
                        // processed. Otherwise parentUxNode stays null and the node is added as a
                        // new one below.
                        if (!submission.CanAccess && parentUxNode == null)
                            continue;

                        // When both the existing row and the new content are NoWhere-typed, the
                        // row keeps the smaller of the two sort orders by string comparison. For
                        // example, an existing "05" is replaced by an incoming "03".
                        if (nodeContent.NodeType == NodeType.NoWhereNodeType.ToString() && parentUxNode != null &&
                            parentUxNode.NodeType == NodeType.NoWhereNodeType.ToString())
                        {
                            if (!string.IsNullOrEmpty(nodeContent.SortOrder) &&
                                nodeContent.SortOrder.CompareTo(parentUxNode.SortOrder) < 0)
                            {
                                parentUxNode.SortOrder = nodeContent.SortOrder;
                            }
                        }
                        // Built even when the folder is merged, because its workflow status is
                        // still needed to update the existing row.
                        var node = BuildNodeByNodeId(nodeContent, submission, isTOCView, currentNode);

                        if (node != null && isShowWorkflows)
                        {
                            // The key has the form "sequence#path", e.g. "0003#m2.m2-3". The
                            // Module type depends only on FullPath having a single segment. The
                            // level is 2 only when the whole key, sequence number included,
                            // contains no dot, e.g. "0003#m2"; otherwise it is 3.
                            var wfKey = submissionKey + "#" + node.FullPath;
                            node.WorkflowKey = node.FullPath;
                            node.WorkflowType = WorkflowType.Node;
                            if (node.FullPath.Split('.').Length == 1)
                                node.WorkflowType = WorkflowType.Module;
                            var wfLevel = 3;
                            if (wfKey.Split('.').Length == 1)
                            {
                                wfLevel = 2;
                            }
                            node.WorkflowStatus = WorkflowUtil.GetWorkflowStatus(wfKey, "eCTD4", submissionKey, wfCacheDict, wfLevel, "").Status;
                        }
                            
                        if (node != null)
                        {
                            // A new folder is appended. An existing row is changed only when
                            // workflows are shown: its status is combined with the new one through
                            // CompileStatus, and the sequence is added to its comma list, so
                            // "0001" becomes "0001,0002".
                            if (parentUxNode == null)
                            {
                                treeNodes.Add(node);
                            }
                            else if (isShowWorkflows)
                            {
                                //refresh
                                parentUxNode.WorkflowStatus = WorkflowUtil.CompileStatus(parentUxNode.WorkflowStatus, node.WorkflowStatus);
                                parentUxNode.Submission = parentUxNode.Submission + "," + submission.SequenceNumber;
                            }
                        }
                    }
                }

                // After the child folders, the documents stored directly under the current node
                // are listed. Only Ectd4Leaf entries are used, and unlike the folders they are
                // added without the CanAccess check.
                if (currentNode != null && submission.AllNodeContent.ContainsKey(currentNode.FullPath))
                {
                    foreach (var ectd3NodeContent in submission.AllNodeContent[currentNode.FullPath].Where(n => n is Ectd4Leaf))
                    {
                        var node = BuildNodeByNodeId(ectd3NodeContent, submission, isTOCView, currentNode);
                        var leaf = ectd3NodeContent as Leaf;
                        if (node != null)
                        {
                            // Leaf workflow keys have the form "sequence#parentPath/fileName",
                            // e.g. "0003#m2.m2-3/doc.pdf", and WorkflowKey is the same key without
                            // the sequence prefix.
                            var wfKey = submissionKey + "#" + leaf.TreeParentFullPath + "/" + Path.GetFileName(leaf.FullPath);
                            node.WorkflowKey = leaf.TreeParentFullPath + "/" + Path.GetFileName(leaf.FullPath);
                            node.WorkflowType = WorkflowType.Leaf;
                            // For a delete operation the LeafId is appended to both keys, which
                            // keeps them apart from a live leaf with the same file name.
                            if (leaf.Operation == "delete")
                            {
                                wfKey = wfKey + "/" + leaf.LeafId;
                                node.WorkflowKey = node.WorkflowKey + "/" + leaf.LeafId;
                            }

                            if (isShowWorkflows)
                            {
                                // Uses level 4 and passes the parent folder's "sequence#path" key
                                // as the last argument.
                                node.WorkflowStatus =
                                    WorkflowUtil.GetWorkflowStatus(wfKey, "eCTD4", submissionKey, wfCacheDict, 4,
                                        submissionKey + "#" + leaf.TreeParentFullPath).Status;
                                // A leaf is marked as inheriting when it has no cache entry of its
                                // own but a status other than NoWhere still came back.
                                if (!wfCacheDict.ContainsKey(wfKey) && node.WorkflowStatus != WorkflowStatus.NoWhereWorkflowStatus)
                                    node.IsInheritWorkflow = true;
                                else
                                    node.IsInheritWorkflow = false;
                            }

                            treeNodes.Add(node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the builder by content type: folder content goes to BuildFolderNode and any Leaf
        /// goes to BuildLeafNode as an Ectd4Leaf. Content of any other type yields a blank LeafNode
        /// rather than null.
        /// </summary>
        protected virtual LeafNode BuildNodeByNodeId(IContent contentNode, Submission submission, bool isTOCView,
            LeafNode currentNode)
        {
            var lfNode = new LeafNode();

            if (contentNode is Ectd4NodeContent)
            {
                var folderNode = contentNode as Ectd4NodeContent;
                return BuildFolderNode(folderNode, submission, currentNode);
            }

            if (contentNode is Leaf)
            {
                var leafNode = contentNode as Ectd4Leaf;
                return BuildLeafNode(leafNode, submission, currentNode);
            }

            return lfNode;
        }

        /// <summary>
        /// Matches titles by prefix, so the current node and every descendant at any depth are
        /// covered, and all their leaves are flattened into one keyword-grouped list.
        /// </summary>
        protected virtual void BuildTocTree(Submission submission, List<LeafNode> tocChildrent, LeafNode currentNode)
        {
            var tocTitles = submission.TreeNodeTitleList.Where(t => t.StartsWith(currentNode.FullPath));
            foreach (var t in tocTitles)
            {
                var leaves = submission.AllNodeContent[t].Where(c => c is Ectd4Leaf).Cast<Ectd4Leaf>().ToList();
                foreach (var leaf in leaves)
                {
                    // Starts at the top level for each leaf. BuildTocNode moves this reference one
                    // level down for each keyword the leaf has, so keywords a leaf lacks add no
                    // level.
                    LeafNode parentNode = null;
                    foreach (var keyword in tocTrees.Keys)
                        BuildTocNode(leaf, keyword, tocTrees[keyword], ref parentNode, tocChildrent, currentNode);

                    //build leaf node
                    var lfUxNode = BuildLeafNode(leaf, submission, currentNode);
                    // A leaf with none of the keywords has no grouping row and is added directly
                    // under the current node.
                    if (parentNode != null)
                    {
                        parentNode.HasChildren = true;
                        lfUxNode.ParentNodeId = parentNode.Id;
                        parentNode.Children.Add(lfUxNode);
                    }
                    else
                    {
                        lfUxNode.ParentNodeId = currentNode.Id;
                        tocChildrent.Add(lfUxNode);
                    }
                }
            }
        }

        /// <summary>
        /// Finds or creates the row for one keyword at the level given by parentNode, matching by
        /// FullTitle, then points parentNode at it. For example, two leaves whose species row reads
        /// "Species: Rat" share one top-level row.
        /// </summary>
        private void BuildTocNode(Ectd4Leaf leaf, string keyword, TocNodeType nodeType, ref LeafNode parentNode,
            List<LeafNode> tocChildrent, LeafNode currentNode)
        {
            var node = CreateTocNode(leaf, currentNode, nodeType, keyword);
            if (node == null)
                return;

            if (parentNode == null)
            {
                // At the top level the match runs over the whole TOC list, which may also hold
                // leaf rows added earlier.
                parentNode = tocChildrent.FirstOrDefault(l => l != null && l.FullTitle == node.FullTitle);
                if (parentNode == null)
                {
                    tocChildrent.Add(node);
                    parentNode = node;
                }
            }
            else
            {
                // Below the top level only the children of the current grouping row are searched,
                // so equal titles under different parents stay separate.
                var newSecondLeaveParentNode = parentNode.Children?.FirstOrDefault(l => l.FullTitle == node.FullTitle);
                if (newSecondLeaveParentNode == null)
                {
                    newSecondLeaveParentNode = node;
                    parentNode.Children.Add(newSecondLeaveParentNode);
                    parentNode.HasChildren = true;
                }

                parentNode = newSecondLeaveParentNode;
            }
        }

        /// <summary>
        /// Returns the first display name's description. When the key reference contains one of the
        /// Type_Description keys, the label is put in front, so "Rat" under ich_species becomes
        /// "Species: Rat".
        /// </summary>
        private string GetDisplayText(Ectd4ReferenceObject objRef)
        {
            var descriptionTitle = objRef.DisplayNames.FirstOrDefault();

            var typeKey = Type_Description.Keys.FirstOrDefault(k => objRef.KeyReference.IndexOf(k, System.StringComparison.OrdinalIgnoreCase) >= 0);
            if (string.IsNullOrEmpty(typeKey) || descriptionTitle == null)
                return descriptionTitle?.Description;

            // The DisplayNames entry itself is rewritten. Once a colon is present no further
            // prefix is added, and a null description is left unchanged because the lifted
            // comparison is false.
            if (descriptionTitle.Description?.IndexOf(":") < 0)
                descriptionTitle.Description = Type_Description[typeKey] + ": " + descriptionTitle.Description;

            return descriptionTitle.Description;
        }

        /// <summary>
        /// FullPath is set to the content Name, not to the tree path. Because
        /// BuildNodeForSubmission matches folders on this Name, these two values must stay
        /// consistent.
        /// </summary>
        protected virtual LeafNode BuildFolderNode(Ectd4NodeContent folderNode, Submission submission,
            LeafNode currentNode)
        {
            var node = new LeafNode();

            node.HasChildren = true;
            node.FullTitle = folderNode.Title;
            node.TemplateNodeId = folderNode.Name;
            node.NodeName = folderNode.Name;

            node.NodeType = folderNode.NodeType;

            node.ParentId = folderNode.TreeParentFullPath;
            node.FullPath = folderNode.Name;

            node.ToolTip = StringHelper.GetInnerText(folderNode.Title);

            // Uses the updated titles only when some reference object other than
            // ich_keyword_type_11 is flagged as updated and the updated list is non-empty;
            // otherwise the original titles are kept.
            node.DescriptionTitle = folderNode.ReferenceObjects.Any(e =>
             e.IsUpdatedTitle && e.KeyReference != "ich_keyword_type_11") && folderNode.UpdatedDescriptionTitle != null &&
             folderNode.UpdatedDescriptionTitle.Count > 0
               ? folderNode.UpdatedDescriptionTitle
               : folderNode.DescriptionTitle;

            // An explicit SortOrder on the content wins; otherwise the order is derived by
            // GetOrderString from the title.
            node.SortOrder = !string.IsNullOrEmpty(folderNode.SortOrder)? folderNode.SortOrder : GetOrderString(node.FullTitle, folderNode);
            node.ModuleNumber = folderNode.Module;
            node.Submission = submission.SequenceNumber;
            node.ParentNodeId = currentNode?.Id;

            // Every KeywordType folder gets the shared name "ich_keyword_type_11", which drives
            // the title check below.
            node.Name = node.NodeType == NodeType.KeywordType.ToString() ? "ich_keyword_type_11" : node.NodeName;

            node.UpdatedDescriptionTitle = folderNode.UpdatedDescriptionTitle != null &&
                                           folderNode.UpdatedDescriptionTitle.Count > 0
                ? folderNode.UpdatedDescriptionTitle
                : folderNode.DescriptionTitle;

            // The default updated title is the plain-text title, replaced below when updated
            // titles exist.
            node.UpdatedTitle = node.ToolTip;
            if (folderNode.UpdatedDescriptionTitle != null && folderNode.UpdatedDescriptionTitle.Count > 0)
            {
                // Takes the "en" entry, or the first one when no English entry exists.
                var englishTitle = folderNode.UpdatedDescriptionTitle.FirstOrDefault(e => e.Code == "en") ?? folderNode.UpdatedDescriptionTitle.First();
                node.UpdatedTitle = StringHelper.GetInnerText(englishTitle.Description);

                var isChangeTitle = true;
                // For keyword folders, the title change is accepted only when a matching reference
                // has a SequenceTitleUpdated and an updated display name equal, after stripping
                // markup and trimming, to the new title. If that reference is not itself flagged
                // as updated, the change is still dropped when the dossier has exactly one
                // submission.
                if (node.Name == "ich_keyword_type_11")
                {
                    var seqObjRef = folderNode.ReferenceObjects.FirstOrDefault(e =>
                        e.KeyReference == node.Name &&
                        !string.IsNullOrEmpty(e.SequenceTitleUpdated) &&
                        e.UpdatedDisplayNames != null && e.UpdatedDisplayNames.Count > 0 &&
                        e.UpdatedDisplayNames.Any(a => StringHelper.GetInnerText(a.Value).Trim() == node.UpdatedTitle.Trim()));

                    if (seqObjRef == null)
                        isChangeTitle = false;
                    else if (!seqObjRef.IsUpdatedTitle)
                    {
                        if (submission.Dossier.Submissions != null && submission.Dossier.Submissions.Count == 1)
                            isChangeTitle = false;
                    }
                    if (isChangeTitle)
                        node.DescriptionTitle = folderNode.UpdatedDescriptionTitle;
                }

                if (isChangeTitle)
                {
                    // Takes the highest SequenceTitleUpdated in descending string order, e.g.
                    // "0004" over "0002".
                    if (folderNode.ReferenceObjects.Any(e => !string.IsNullOrEmpty(e.SequenceTitleUpdated)))
                        node.SequenceTitleUpdated = folderNode.ReferenceObjects.Where(e => !string.IsNullOrEmpty(e.SequenceTitleUpdated)).OrderByDescending(e => e.SequenceTitleUpdated).FirstOrDefault().SequenceTitleUpdated;
                }
            }

            return node;
        }

        protected virtual LeafNode BuildLeafNode(Ectd4Leaf leafNode, Submission submission, LeafNode currentNode)
        {
            var node = new LeafNode();

            node.HasChildren = false;
            // The sequence is appended to the title, e.g. "Report (0003)", and the same suffix is
            // added to UpdatedTitle further down.
            node.FullTitle = leafNode.Title + " (" + leafNode.SequenceNumber + ")";
            node.TemplateNodeId = leafNode.LeafName;
            node.NodeName = leafNode.LeafName;
            node.Name = leafNode.Title;
            node.NodeType = NodeType.Leaf.ToString();
            node.IsLeaf = true;

            node.ParentId = leafNode.TreeParentFullPath;
            node.FullPath = leafNode.FullPath;
            node.ModuleNumber = leafNode.Module;
            node.LeafId = leafNode.LeafId;

            node.SubmissionKey = submission.SubmissionKey;
            node.CouCode = leafNode.EctdAttributes["code"];
            node.XlinkHref = leafNode.XlinkHref;
            node.Submission = submission.SequenceNumber;

            // The extension is lower-cased and its dot removed, so ".PDF" becomes "pdf". A delete
            // operation gets the marker "delete" instead.
            var extension = Path.GetExtension(leafNode.FullPath).ToLower();
            if (extension != null && leafNode.Operation != "delete")
                node.Extension = extension.TrimStart('.');
            else
                node.Extension = "delete";

            node.ReferenceDocumentId = leafNode.ReferenceDocumentId;
            node.LifeCycleStatus = leafNode.Operation;
            node.ModifiedLeafId = leafNode.ModifiedLeafId;

            node.IntegrityCheck = leafNode.IntegrityCheck;
            node.IsReference = leafNode.IsReferenceLeaf;

            node.DocName = leafNode.LeafName;
            node.DocTitle = leafNode.Title;

            // Rows of NDA-grouped submissions also carry the primary submission's sequence,
            // dossier key and submission key.
            if (submission.GroupedSubmissionType == GroupedSubmissionType.NDA)
            {
                var group = submission as IGroupSubmission;
                node.Submission = submission.SequenceNumber;
                node.PrimarySequenceNumber = group.PrimarySubmission.SequenceNumber;
                node.PrimaryDossierKey = group.PrimarySubmission.DossierKey;
                node.PrimarySubmissionKey = group.PrimarySubmission.SubmissionKey;
            }

            node.Groupedsubmissiontype = submission.GroupedSubmissionType.ToString();
            node.ParentNodeId = currentNode?.Id;
            node.CanAccessReferenceDoc = true;

            var isReferenceOutsideEctdApp = false;
            // A reference into another dossier applies when ReferenceDossier is set and differs
            // from this dossier's name, and a ReferenceSequence is given. That dossier is loaded
            // for just the one sequence.
            if (!string.IsNullOrEmpty(leafNode.ReferenceDossier) && leafNode.ReferenceDossier != submission.Dossier.Name && !string.IsNullOrEmpty(leafNode.ReferenceSequence))
            {
                string[] seqNumbers = { leafNode.ReferenceSequence };
                var dossier = GetDossierEntityWithPriviledge(submission.Dossier.Repository, leafNode.ReferenceDossier, seqNumbers);
                // Access is denied when the referenced sequence is loaded but is not accessible,
                // or when its module, upper-cased, fails CanAccessModule.
                if (dossier != null && dossier.Submissions.ContainsKey(leafNode.ReferenceSequence)
                    && (!dossier.Submissions[leafNode.ReferenceSequence].CanAccess || !CanAccessModule(dossier.Submissions[leafNode.ReferenceSequence], leafNode.ReferenceModule.ToUpper())))
                {
                    node.CanAccessReferenceDoc = false;
                }
                // For NDA groups the check is stricter: a referenced sequence missing from the
                // loaded dossier also denies access.
                if (leafNode.Submission.GroupedSubmissionType == GroupedSubmissionType.NDA)
                {
                    var refSequence = dossier?.Submissions.Values.FirstOrDefault(s => s != null && s.SequenceNumber == leafNode.ReferenceSequence);
                    if (!(refSequence != null && refSequence.CanAccess)
                        || !CanAccessModule(refSequence, leafNode.ReferenceModule.ToUpper()))
                        node.CanAccessReferenceDoc = false;
                }
                // This flag stops ReferenceSubmissionKey from replacing the SubmissionKey at the
                // end of the method.
                isReferenceOutsideEctdApp = true;
            }
            else
            {
                // For same-dossier references the submissions already held in memory are checked
                // first. Only when that check does not deny access is the dossier loaded by key
                // and checked again.
                if (!string.IsNullOrEmpty(leafNode.ReferenceSequence) &&
                    submission.Dossier.Submissions.ContainsKey(leafNode.ReferenceSequence) &&
                    (!submission.Dossier.Submissions[leafNode.ReferenceSequence].CanAccess || !CanAccessModule(submission.Dossier.Submissions[leafNode.ReferenceSequence], leafNode.ReferenceModule.ToUpper())))
                {
                    node.CanAccessReferenceDoc = false;
                }
                else
                {
                    var dossier = GetDossierEntityWithPriviledge(submission.Dossier.DossierKey, new[] { leafNode.ReferenceSequence });
                    if (!string.IsNullOrEmpty(leafNode.ReferenceSequence) && dossier != null && dossier.Submissions.ContainsKey(leafNode.ReferenceSequence) &&
                         (!dossier.Submissions[leafNode.ReferenceSequence].CanAccess || !CanAccessModule(dossier.Submissions[leafNode.ReferenceSequence], leafNode.ReferenceModule.ToUpper())))
                        node.CanAccessReferenceDoc = false;
                }

                // For a reference leaf, SubmissionKey points at the referenced sequence's
                // submission. It comes from memory when present and otherwise from a lookup of the
                // reference dossier.
                if (leafNode.IsReferenceLeaf)
                {
                    if (submission.Dossier.Submissions.ContainsKey(leafNode.ReferenceSequence))
                        node.SubmissionKey = submission.Dossier.Submissions[leafNode.ReferenceSequence].SubmissionKey;
                    else
                    {
                        string[] seqNumbers = { leafNode.ReferenceSequence };
                        var dossier = GetDossierEntityWithPriviledge(submission.Dossier.Repository, leafNode.ReferenceDossier, seqNumbers);
                        node.SubmissionKey = dossier.Submissions[leafNode.ReferenceSequence].SubmissionKey;
                    }
                    // Writes the key back onto the input leaf when it has none, so later builds of
                    // the same leaf reuse it.
                    if (leafNode.ReferenceSubmissionKey == 0)
                        leafNode.ReferenceSubmissionKey = node.SubmissionKey;
                }
            }

            // SortOrder and Index share the leaf's PriorityNumber, or "1000000" when it has none.
            node.SortOrder = node.Index = !string.IsNullOrEmpty(leafNode.PriorityNumber)
                ? leafNode.PriorityNumber
                : "1000000";

            if (!string.IsNullOrEmpty(leafNode.UpdateMode))
            {
                node.PriorityNumberUpdateBy = leafNode.UpdatePriorityNumber;
            }


            node.IsChangeTitle = leafNode.IsChangeTitle;
            node.UpdatedTitle = !string.IsNullOrEmpty(leafNode.UpdatedTitle) ? leafNode.UpdatedTitle + " (" + leafNode.SequenceNumber + ")" : node.FullTitle;
            node.SequenceTitleUpdated = leafNode.SequenceTitleUpdated;
            node.DocUpdatedTitle = !string.IsNullOrEmpty(leafNode.UpdatedTitle) ? leafNode.UpdatedTitle : node.DocTitle;


            // A stored reference key takes over the SubmissionKey only for references that stay
            // inside this dossier.
            if (leafNode.ReferenceSubmissionKey != 0 && !isReferenceOutsideEctdApp)
            {
                node.SubmissionKey = leafNode.ReferenceSubmissionKey;
            }

            return node;
        }

        /// <summary>
        /// Only Ectd4NodeContent with a name listed in _nodeNameSortOrder gets a key; every other
        /// content gets "".
        /// </summary>
        public override string GetMetadataSortString(string description, IContent content)
        {
            var c = content as Ectd4NodeContent;
            if (c == null || string.IsNullOrEmpty(c.Name)) return "";

            if (_nodeNameSortOrder.ContainsKey(c.Name))
            {
                return _nodeNameSortOrder[c.Name];
            }

            return "";
        }

        /// <summary>
        /// Inner join by language Code, so only codes present in both lists survive. Descriptions
        /// are joined with " - " and stripped of spaces and hyphens at both ends, giving "Rat -
        /// Oral" for "Rat" and "Oral", and "Rat" when the second is empty.
        /// </summary>
        private List<DescriptionTitle> JoinDescriptionTitle(List<DescriptionTitle> list1, List<DescriptionTitle> list2)
        {
            var joinedList = list1.Join(
                  list2,
                  item1 => item1.Code,
                  item2 => item2.Code,
                  (item1, item2) => {
                      DescriptionTitle item = new DescriptionTitle();
                      item.Code = item1.Code;
                      item.KeywordDefinitionCode = item1.KeywordDefinitionCode;
                      item.Description = (item1.Description + " - " + item2.Description).Trim(new char[] { ' ', '-' });
                      item.Order = item1.Order;
                      item.Value = item1.Value;
                      return item;
                  }).ToList();
            return joinedList;

        }

        private void BuildTOCDocumentTypeDescription(TocNodeType nodeType, List<DescriptionTitle> descriptionTitles)
        {
            //Set the description to Document Type and Document Type Number which will display accordingly

            if (nodeType == TocNodeType.DocumentType && descriptionTitles != null && descriptionTitles.Count > 0)
            {
                foreach (var item in descriptionTitles)
                {
                    if (string.IsNullOrEmpty(item.Description))
                        continue;
                    // Keeps only the text before the first colon, so "Report: 12" becomes
                    // "Report". This runs in CreateTOCLeafNode before the display text is built.
                    item.Description = (item.Description.Contains(":") ? item.Description.Split(':')?.FirstOrDefault() : item.Description);
                }
            }
        }

        /// <summary>
        /// The first keyword the leaf has becomes the head row, and each later one found is merged
        /// into the head's titles. For species Rat, route Oral and duration 4 weeks, the title
        /// reads "Species: Rat - Route of Admin: Oral - Duration: 4 weeks". The result is null when
        /// none are present.
        /// </summary>
        private LeafNode CreateTOCNodeMultiValues(Ectd4Leaf leaf, LeafNode currentNode,
            Dictionary<string, TocNodeType> keywords)
        {
            // Initial head node
            LeafNode headNode = null;

            foreach (var keyword in keywords)
            {
                var node = CreateTOCLeafNode(currentNode, keyword.Value, leaf, keyword.Key);
                if (node == null)
                    continue;

                if (headNode == null)
                {
                    headNode = node;
                }
                else
                {
                    var descriptionTitles = node.DescriptionTitle;
                    var joinedDescriptionTitles = JoinDescriptionTitle(headNode.DescriptionTitle, descriptionTitles);
                    headNode.DescriptionTitle = joinedDescriptionTitles;
                    headNode.FullTitle = (headNode.FullTitle + " - " + node.FullTitle).Trim(new char[] { ' ', '-' });
                    headNode.ToolTip = (headNode.ToolTip + " - " + node.ToolTip).Trim(new char[] { ' ', '-' });
                    headNode.UpdatedTitle = (headNode.UpdatedTitle + " - " + node.UpdatedTitle).Trim(new char[] { ' ', '-' });
                    headNode.UpdatedDescriptionTitle = JoinDescriptionTitle(headNode.UpdatedDescriptionTitle, node.UpdatedDescriptionTitle);
                }
            }

            return headNode;
        }

        private LeafNode CreateTOCLeafNode(LeafNode currentNode, TocNodeType nodeType, Ectd4Leaf leaf, string keyword)
        {
            // A reference matches when its KeyReference equals the keyword, ignoring case, or
            // contains the keyword followed by "_". For example, "ich_species_2" matches
            // "ich_species".
            var objRef = leaf.ReferencesObjects?.FirstOrDefault(r => string.Compare(r.KeyReference, keyword, true) == 0 || r.KeyReference.IndexOf(keyword + "_", System.StringComparison.OrdinalIgnoreCase) >= 0);
            if (objRef == null)
                return null;

            var displayNames = objRef.DisplayNames?.ToList();
            BuildTOCDocumentTypeDescription(nodeType, displayNames);

            // The grouping row takes the current node's FullPath and Id, so every grouping level
            // points back to the folder being expanded.
            var node = new LeafNode
            {
                Name = objRef.Code,
                Submission = leaf.SequenceNumber,
                ModuleNumber = leaf.Module,
                FullTitle = GetDisplayText(objRef),
                NodeType = nodeType.ToString(),
                Children = new List<LeafNode>(),
                DescriptionTitle = displayNames,
                ParentNodeId = currentNode.Id,
                IsExpand = true,
                FullPath = currentNode.FullPath
            };
            node.ToolTip = StringHelper.GetInnerText(node.FullTitle);
            BuildTocNodeGetUpdatedDescriptionTitle(node, objRef);

            return node;
        }

        /// <summary>
        /// Species and DocumentType expand into several keywords combined into one row; every other
        /// type builds a single keyword row.
        /// </summary>
        private LeafNode CreateTocNode(Ectd4Leaf leaf, LeafNode currentNode, TocNodeType nodeType, string keyword)
        {
            LeafNode node = null;
            switch (nodeType)
            {
                case TocNodeType.Species:
                    var mutilTypeKeywordList = new Dictionary<string, TocNodeType>
                    {
                        { "ich_species" , TocNodeType.Species },
                        { "ich_route" , TocNodeType.RouteOfAdmin },
                        { "ich_duration" , TocNodeType.Duration },
                    };
                    node = CreateTOCNodeMultiValues(leaf, currentNode, mutilTypeKeywordList);
                    break;
                case TocNodeType.DocumentType:
                    var typereadingKeywordList = new Dictionary<string, TocNodeType>
                    {
                        { "ich_document_type" , TocNodeType.DocumentType },
                        { "ich_keyword_type_10" , TocNodeType.ModuleIndex}
                    };
                    node = CreateTOCNodeMultiValues(leaf, currentNode, typereadingKeywordList);
                    break;
                default :
                    node = CreateTOCLeafNode(currentNode, nodeType, leaf, keyword);
                    break;
            }
            return node;
        }

        /// <summary>
        /// Prefers the updated display names and falls back to the originals. The first English
        /// entry then becomes the row's UpdatedTitle as plain text, along with the reference's
        /// SequenceTitleUpdated when it has one.
        /// </summary>
        public void BuildTocNodeGetUpdatedDescriptionTitle(LeafNode parentNode, Ectd4ReferenceObject objRef)
        {
            parentNode.UpdatedDescriptionTitle = objRef.UpdatedDisplayNames != null && objRef.UpdatedDisplayNames.Count > 0
               ? objRef.UpdatedDisplayNames
               : objRef.DisplayNames;
            if (parentNode.UpdatedDescriptionTitle != null && parentNode.UpdatedDescriptionTitle.Count > 0)
            {
                // Takes the English entry. If there is no "en" code, the first entry is used.
                var englishTitle = parentNode.UpdatedDescriptionTitle.FirstOrDefault(e => e.Code == "en") ?? parentNode.UpdatedDescriptionTitle.First();
                parentNode.UpdatedTitle = StringHelper.GetInnerText(englishTitle.Description);
                if (!string.IsNullOrEmpty(objRef.SequenceTitleUpdated))
                    parentNode.SequenceTitleUpdated = objRef.SequenceTitleUpdated;
            }
        }
    }
}
