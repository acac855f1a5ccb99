/*
 * Builds the tree nodes that a dossier viewer shows for one eCTD submission, one level at a time.
 * BuildNodeForSubmission takes a node's full path and adds a folder node for each direct child
 * path in the submission's title list. It then adds the leaves stored under that path, either as
 * plain leaf nodes or, in TOC view, grouped under ELNEREN study nodes by BuildTOCModeTree.
 * BuildFolderNode and BuildLeafNode turn one path or one Leaf into a LeafNode, and BuildLeafNode
 * also resolves reference leaves to the submission they point at, which can mean loading another
 * dossier. In TOC view, deleted leaves get a rebuilt ELNEREN wrapper from BuildDeletedNodeTOCMode,
 * and leaves absent from the loaded content are reloaded by GetLeafByLeafId. The caller's
 * treeNodes list is both searched for existing nodes and appended to, so passing one list across
 * several sequences merges their folders and study groupings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Ectd.Region.US.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.Ectd.Logic
{
    using ELNEREN = VELTATIA.TRS.Viewer.Ectd.Entity.ELNEREN;
    /// <summary>
    /// Adds eCTD tree building to NodeBuilderBase; the static _specialNodes list at the end drives
    /// the IsShowCustomBlueColor flag set in BuildFolderNode.
    /// </summary>
    public class EctdNodeBuilderBase : NodeBuilderBase , IEctdNodeBuilder
    {
        
        public EctdNodeBuilderBase(TrsVwrUser currentUser) : base(currentUser)
        {
        }

        /// <summary>
        /// Expands one level below currentNode, where a null currentNode or an empty FullPath means
        /// the submission root. New nodes are appended to treeNodes rather than returned, and
        /// folder nodes already present for the same path are reused instead of duplicated.
        /// </summary>
        public virtual void BuildNodeForSubmission(Submission submission, string view, bool isTOCView,
            List<LeafNode> treeNodes, LeafNode currentNode)
        {
            // titleItems stays null at the root, but the ternary below reads it only on the
            // non-root branch.
            var titleItems = currentNode?.FullPath?.Split('/');
            
            
            // Direct children are the titles with exactly one more segment under the current path,
            // so for "m1/m1-2" (two parts) "m1/m1-2/m1-2-1" is kept but "m1/m1-2/m1-2-1/x" and
            // "m1/m1-20" are not. At the root only one-segment titles such as "m1" are kept.
            var contentIds = currentNode == null || string.IsNullOrEmpty(currentNode.FullPath) 
                ? submission.TreeNodeTitleList.Where(t => t.Split('/').Length == 1).ToList() 
                : submission.TreeNodeTitleList
                    .Where(t => t.Split('/').Length == titleItems.Length + 1 && t.StartsWith(currentNode.FullPath + "/"))
                    .ToList();
            
            // A current path missing from AllNodeContent gives no content, as the leaf branch
            // further down also checks ContainsKey.
            List<IContent> contentByFullpath = currentNode == null || string.IsNullOrEmpty(currentNode.FullPath) ||
                                               !submission.AllNodeContent.ContainsKey(currentNode.FullPath)
                ? null
                : submission.AllNodeContent[currentNode.FullPath];
            foreach (var nodeContentKey in contentIds)
            {
                // Create the Leaf Node base on Child Node 
                var existingNode = treeNodes.FirstOrDefault(n => n.NodeType != NodeType.Leaf.ToString() &&  n.FullPath == nodeContentKey);
                var descriptionTitle = submission.TreeNodeTitleIdList[nodeContentKey];
                // Only the English ("en") entry is used to find matching content; without it,
                // content stays null and the folder is built from titles alone.
                var descriptionValue = descriptionTitle?.FirstOrDefault(x => x.Code == "en")?.Value;
                // Content is matched to the folder by title, ignoring case and leading or trailing
                // spaces, so " Quality " matches "quality". The first match wins.
                var content = (contentByFullpath == null || string.IsNullOrEmpty(descriptionValue))
                    ? null
                    : contentByFullpath.FirstOrDefault(c =>
                        !string.IsNullOrEmpty(c.Title) &&
                        string.Compare(c.Title.Trim(), descriptionValue.Trim(), true) == 0);

                // The folder node is built even when the path already exists, because its titles
                // may replace those of the existing node.
                var newNode = BuildFolderNode(submission, nodeContentKey, currentNode, descriptionTitle, content);

                // The existing node's titles are replaced only when it came from another sequence,
                // its first title differs, both sequences have region information, the other
                // sequence is loaded in the dossier, and this sequence's DTDVersion string
                // compares greater, for example "3.3" against "2.01".
                if (existingNode != null && submission.SequenceNumber != existingNode.Submission && 
                    existingNode.DescriptionTitle[0].Description != descriptionTitle[0].Description && submission.RegionInformation != null && 
                    submission.Dossier.Submissions.ContainsKey(existingNode.Submission) && submission.Dossier.Submissions[existingNode.Submission].RegionInformation!=null
                    && string.Compare(submission.RegionInformation.DTDVersion,submission.Dossier.Submissions[existingNode.Submission].RegionInformation.DTDVersion)>0)
                {
                    // Only the two title fields change; the existing node keeps its submission,
                    // sort order and other properties.
                    existingNode.DescriptionTitle = newNode.DescriptionTitle;
                    existingNode.FullTitle = newNode.FullTitle;
                }

                // A path already in the list is never added twice, so the same folder seen in
                // several sequences shows as one node.
                if (existingNode == null && newNode != null)
                    treeNodes.Add(newNode);
            }

            // Leaves are only added below a real path that has stored content; the root level gets
            // folders only.
            if (isTOCView)
            {
                if (currentNode != null && !string.IsNullOrEmpty(currentNode.FullPath) &&
                    submission.AllNodeContent.ContainsKey(currentNode.FullPath))
                    BuildTOCModeTree(treeNodes, submission, currentNode);
            }
            else if (currentNode != null && !string.IsNullOrEmpty(currentNode.FullPath) &&
                     submission.AllNodeContent.ContainsKey(currentNode.FullPath))
            {
                // Non-TOC view lists every Leaf under the path as a flat child, including ELNEREN
                // leaves; non-Leaf content such as folders is skipped here because it was handled
                // as a folder above.
                foreach (var node in submission.AllNodeContent[currentNode.FullPath].Where(n => n is Leaf))
                {
                    var newNode = BuildLeafNode(node as Leaf, submission, currentNode, treeNodes);
                    if (newNode != null) treeNodes.Add(newNode);
                }
            }
        }

        /// <summary>
        /// Precondition: currentNode.FullPath must be a key of AllNodeContent, which
        /// BuildNodeForSubmission checks before calling. ELNEREN leaves become study groupings in
        /// treeNodes, and any leaf not placed inside a grouping is added as a plain leaf node
        /// afterwards.
        /// </summary>
        protected  void BuildTOCModeTree(List<LeafNode> treeNodes, Submission submission, LeafNode currentNode)
        {
            var leafs = submission.AllNodeContent[currentNode.FullPath].Where(n => n is Leaf).Cast<Leaf>().ToList();
            // The ELNEREN list is built before BuildDeletedNodeTOCMode runs, because that call
            // appends rebuilt ELNERENs to it and the loop below must see them.
            var elnerenLeafs = leafs.Where(n => n is ELNEREN).ToList();
            var otherLeaf = leafs.Where(n => !(n is ELNEREN)).ToList();
            // Collects the leaf IDs placed inside study groupings, so they can be removed from the
            // plain leaf list at the end.
            var elnerenLeafIds = new List<string>();
            //Build delete node 
            BuildDeletedNodeTOCMode(otherLeaf, elnerenLeafs);
            foreach (ELNEREN elneren in elnerenLeafs)
            {
                // ELNEREN nodes are found again by study ID across the whole list, so several STFs of
                // one study, from any sequence, merge into a single node.
                var elnerenLeafNode = treeNodes.FirstOrDefault(l => l.Name == elneren.StudyId);
                if (elnerenLeafNode == null)
                {
                    // The study node is named by study ID, and its FullPath is the ELNEREN's
                    // parent tree path, not a file path.
                    elnerenLeafNode = new LeafNode()
                    {
                        Name = elneren.StudyId,
                        FullTitle = $"{elneren.StudyTitle} [Study ID: {elneren.StudyId}]",
                        NodeType = EctdTocNodeType.Elneren.ToString(),
                        Submission = submission.SequenceNumber,
                        ModuleNumber = elneren.Module,
                        FullPath = elneren.TreeParentFullPath,
                        LeafId = elneren.LeafId,
                        LifeCycleStatus = elneren.Operation,
                        ParentNodeId = currentNode?.Id
                    };
                    // Study nodes go into the top-level list the caller passed in, not into
                    // currentNode's children.
                    treeNodes.Add(elnerenLeafNode);
                }

                // Node layout under each ELNEREN: a "Study Description" section holding the title and
                // category lines, then optional file-tag and site-tag groups holding the
                // documents. The SortOrder strings place the title ("0") before the categories
                // ("1") and the tag groups ("3").
                var levelOne = elnerenLeafNode.Children.FirstOrDefault(l =>
                    l.Name == "Study Description" && l.NodeType == EctdTocNodeType.SectionTitle.ToString());
                if (levelOne == null)
                {
                    // Created once per study node; later ELNERENs of the same study reuse it and
                    // only add missing title or category lines.
                    levelOne = new LeafNode()
                    {
                        Name = "Study Description",
                        FullTitle = "Study Description",
                        NodeType = EctdTocNodeType.SectionTitle.ToString(),
                        Submission = submission.SequenceNumber,
                        ModuleNumber = elneren.Module,
                        FullPath = elneren.TreeParentFullPath,
                        SortOrder = "1",
                        ParentNodeId = elnerenLeafNode?.Id
                    };
                    elnerenLeafNode.Children.Add(levelOne);
                }

                // Title lines are matched by title text, so the same study ID with a different
                // title gets a second title line.
                var levelTwo =
                    levelOne.Children.FirstOrDefault(d => d.Name == elneren.StudyTitle);
                if (levelTwo == null)
                {
                    levelTwo = new LeafNode()
                    {
                        Name = elneren.StudyTitle,
                        FullTitle = $"Title: {elneren.StudyTitle}",
                        Submission = submission.SequenceNumber,
                        ModuleNumber = elneren.Module,
                        NodeType = EctdTocNodeType.StudyTitle.ToString(),
                        IsLeaf = true,
                        FullPath = elneren.TreeParentFullPath,
                        SortOrder = "0",
                        ParentNodeId = levelOne?.Id
                    };
                    levelOne.Children.Add(levelTwo);
                }

                if (elneren.ElnerenCategories != null && elneren.ElnerenCategories.Any())
                {
                    foreach (var catalog in elneren.ElnerenCategories)
                    {
                        // A category already shown by an earlier ELNEREN of the same study is not
                        // added again. Instead, this sequence number is appended to every
                        // sibling's comma-separated Submission list.
                        var leafNode = levelOne.Children.FirstOrDefault(d => d.Name == catalog.Name);
                        if (leafNode == null)
                        {
                            // Category names are shown in title case with hyphens as spaces, so
                            // "study-type" becomes "Study Type", followed by the value in bold,
                            // for example "Study Type: <b>pivotal</b>". The node Name keeps the
                            // raw category name, which is what later lookups compare.
                            var textTitle = new CultureInfo("en-US", false).TextInfo;
                            var name = textTitle.ToTitleCase(catalog.Name.Replace("-", " "));
                            var fullTitle = name + ": " + $"<b>{catalog.Value}</b>";

                            leafNode = new LeafNode()
                            {
                                Name = catalog.Name,
                                FullTitle = fullTitle,
                                Submission = submission.SequenceNumber,
                                ModuleNumber = elneren.Module,
                                NodeType = EctdTocNodeType.StudyTitle.ToString(),
                                IsLeaf = true,
                                FullPath = elneren.TreeParentFullPath,
                                SortOrder = "1",
                                ParentNodeId = levelOne?.Id
                            };
                            levelOne.Children.Add(leafNode);
                        }
                        else
                        {
                            // For example, a sibling whose Submission is "0001" becomes
                            // "0001,0003" when sequence "0003" repeats the category; a sibling
                            // already containing "0003" and any sibling with a null Submission are
                            // left as they are.
                            var targetSeq = submission.SequenceNumber;
                            foreach (var l in levelOne.Children)
                            {
                                if (l.Submission == null || l.Submission.Contains(targetSeq)) continue;
                                l.Submission = l.Submission + "," + targetSeq;
                            }
                        }
                    }
                }

                // Each document goes under its file tag group, then its site group, when these
                // exist; otherwise it goes straight under the study node.
                foreach (var docContent in elneren.DocContents)
                {
                    var parentLeaf = elnerenLeafNode;
                    if (docContent.FileTag!=null && !string.IsNullOrEmpty(docContent.FileTag.Name))
                    {
                        // File tag groups are shared by name under the study node, so documents
                        // with the same tag collect in one group.
                        var fileTagNode = elnerenLeafNode.Children.FirstOrDefault(
                            d => d.NodeType == EctdTocNodeType.FileTag.ToString()
                                 && d.Name == docContent.FileTag.Name);
                        if (fileTagNode == null)
                        {
                            fileTagNode = new LeafNode()
                            {
                                Name = docContent.FileTag.Name,
                                FullTitle = docContent.FileTag.Title,
                                NodeType = EctdTocNodeType.FileTag.ToString(),
                                Submission = submission.SequenceNumber,
                                ModuleNumber = elneren.Module,
                                FullPath = elneren.TreeParentFullPath,
                                SortOrder = "3",
                                IsExpand = true,
                                ParentNodeId = elnerenLeafNode?.Id
                            };
                            elnerenLeafNode.Children.Add(fileTagNode);
                        }

                        parentLeaf = fileTagNode;
                    }

                    // A site group sits inside the file tag group when there is one, otherwise
                    // directly under the study node.
                    if (!string.IsNullOrEmpty(docContent.SiteId))
                    {
                        var siteTagNode = parentLeaf.Children.FirstOrDefault(d =>
                            d.NodeType == EctdTocNodeType.SiteTag.ToString() && d.Name == docContent.SiteId);
                        if (siteTagNode == null)
                        {
                            siteTagNode = new LeafNode
                            {
                                Name = docContent.SiteId,
                                FullTitle = "Site ID: " + docContent.SiteId,
                                NodeType = EctdTocNodeType.SiteTag.ToString(),
                                Submission = submission.SequenceNumber,
                                ModuleNumber = elneren.Module,
                                SortOrder = "3",
                                IsExpand = true,
                                ParentNodeId = parentLeaf?.Id,
                                FullPath = elneren.TreeParentFullPath
                            };
                            parentLeaf.Children.Add(siteTagNode);
                        }

                        parentLeaf = siteTagNode;
                    }

                    // The document is first looked up among this folder's leaves by ID. If it is
                    // not there, GetLeafByLeafId searches the whole submission and may reload it
                    // from storage.
                    var leaf = leafs.FirstOrDefault(l => l.LeafId == docContent.ElnerenLeafId);
                    if (leaf == null)
                    {
                        leaf = GetLeafByLeafId(submission, docContent.ElnerenLeafId);
                    }

                    if (leaf != null)
                    {
                        // parentLeaf is at least the study node here, so the document is always
                        // added to some grouping.
                        var leafNode = BuildLeafNode(leaf, submission, currentNode, parentLeaf.Children);
                        if (parentLeaf != null)
                        {
                            // Overrides the ParentNodeId that BuildLeafNode took from currentNode,
                            // so the document points at its group node.
                            leafNode.ParentNodeId = parentLeaf?.Id;
                            parentLeaf.Children.Add(leafNode);
                        }

                        // Documents placed under an ELNEREN are recorded so they are not listed a
                        // second time as plain leaves below.
                        elnerenLeafIds.Add(docContent.ElnerenLeafId);
                    }
                }
            }

            // For example, with plain leaves A, B and C and a study document pointing at B, only A
            // and C are added below. Deleted leaves wrapped by BuildDeletedNodeTOCMode carry their
            // own leaf ID, so they drop out here as well.
            if (elnerenLeafIds.Any() && otherLeaf.Any())
                otherLeaf = otherLeaf
                .Where(e => !elnerenLeafIds.Any(n => n.Equals(e.LeafId))).ToList();

            // The remaining leaves are added to the top-level list with no null check on the built
            // node.
            foreach (var leaf in otherLeaf)
            {
                var leafNode = BuildLeafNode(leaf, submission, currentNode, treeNodes);
                treeNodes.Add(leafNode);
            }
        }

        /// <summary>
        /// Appends to elnerenLeafs, which the caller owns; nothing is returned. Each deleted leaf
        /// yields at most one new ELNEREN holding a single document.
        /// </summary>
        private  void BuildDeletedNodeTOCMode(List<Leaf> leafs, List<Leaf> elnerenLeafs)
        {
            // A deleted leaf still has to show inside its study grouping. The ELNEREN in the sequence
            // it modified is found, and a one-document copy is rebuilt around the deleted leaf's
            // own ID and sequence.
            var deletedLeafs = leafs.Where(e => e.Operation == "delete").ToList();

            foreach (var leaf in deletedLeafs)
            {
                // Any missing link to the modified sequence, folder or ELNEREN silently skips that
                // leaf.
                if (leaf.Submission == null || leaf.Submission.Dossier == null ||
                    leaf.Submission.Dossier.Submissions == null) continue;
                // These name the sequence and the leaf ID that the delete operation replaces.
                var modifiedSequence = leaf.ModifiedLeafSequence;
                var modifiedLeafId = leaf.ModifiedLeafId;

                var application = leaf?.Submission?.Dossier;
                if (application == null)
                {
                    continue;
                }

                if (application.Submissions == null || !application.Submissions.ContainsKey(modifiedSequence))
                {
                    continue;
                }

                // The earlier ELNEREN is looked for under the same tree parent path as the deleted
                // leaf, in the modified sequence only.
                var submission = application.Submissions[modifiedSequence];
                if (submission == null ||
                    !submission.AllNodeContent.ContainsKey(leaf.TreeParentFullPath))
                {
                    continue;
                }

                // The first ELNEREN in that folder whose documents include the modified leaf ID is
                // used.
                var modifiedLeaf =
                    submission.AllNodeContent[leaf.TreeParentFullPath].FirstOrDefault(e =>
                        e is ELNEREN && (e as ELNEREN).DocContents.Any(n => n.ElnerenLeafId == modifiedLeafId));
                if (modifiedLeaf == null)
                {
                    continue;
                }

                // The Transit flag is passed to both constructors below, matching the dossier's
                // stage.
                var isTempView = application.Stage == DossierStage.Transit;

                // The copy belongs to the deleting sequence but takes study ID, title, module and
                // categories from the earlier ELNEREN, so BuildTOCModeTree groups it under the
                // same study node.
                var parentELNERENLeaf = new ELNEREN(leaf.Submission, isTempView)
                {
                    StudyId = (modifiedLeaf as ELNEREN).StudyId,
                    StudyTitle = (modifiedLeaf as ELNEREN).StudyTitle,
                    Module = (modifiedLeaf as ELNEREN).Module,
                    ElnerenCategories = (modifiedLeaf as ELNEREN).ElnerenCategories,
                    DocContents = new List<ElnerenDocContent>()
                };

                // This cannot be null, because the ELNEREN was chosen for holding a document with
                // this ID.
                var docContent =
                    (modifiedLeaf as ELNEREN).DocContents.FirstOrDefault(e => e.ElnerenLeafId == modifiedLeafId);

                // File tag, site and study come from the original document so the deleted entry
                // lands in the same groups. Sequence, leaf ID and module come from the deleted
                // leaf, so the lookup in BuildTOCModeTree finds the deleted leaf itself.
                var leafDocConent = new ElnerenDocContent(docContent.Submission, isTempView)
                {
                    FileTag = docContent.FileTag,
                    FileTagInforType = docContent.FileTagInforType,
                    SiteId = docContent.SiteId,
                    StudyId = docContent.StudyId,
                    SequenceNumber = leaf.SequenceNumber,
                    ElnerenLeafId = leaf.LeafId,
                    Module = leaf.Module
                };

                parentELNERENLeaf.DocContents.Add(leafDocConent);
                // Adding to elnerenLeafs, not to leafs, means the copy is processed by the study
                // loop in BuildTOCModeTree.
                elnerenLeafs.Add(parentELNERENLeaf);
            }
        }
        /// <summary>
        /// Turns one tree path into a folder node. Title and Name come from a MetadataFolder when
        /// one matched, the sort order from the content or from GetOrderString, and the module
        /// number from currentNode or from the first leaf found under the path.
        /// </summary>
        protected virtual LeafNode BuildFolderNode(Submission sub, string fullpath, LeafNode currentNode,
            List<DescriptionTitle> descriptionTitleList, IContent content)
        {
            var treeNode = new LeafNode();
            
            // For "m3/m3-2/m3-2-s" the node name is "m3-2-s" and the parent path "m3/m3-2"; a
            // one-segment path such as "m1" gives an empty parent path.
            var path = fullpath.Split('/');
            
            var nodeName = path[path.Length - 1];
            var parentPath = string.Join("/", path.Take(path.Length - 1));

            // The English Description is the default display title; a matched MetadataFolder
            // replaces it and also sets Name, which otherwise stays unset.
            var nodeTitle = descriptionTitleList.Where(x => x.Code == "en").FirstOrDefault()?.Description;
            if (content is MetadataFolder metadataFolder)
            {
                nodeTitle = metadataFolder.DisplayTitle;
                treeNode.Name = metadataFolder.NodeName;
            }
            treeNode.HasChildren = true;
            treeNode.TemplateNodeId = nodeName;
            treeNode.NodeName = nodeName;
            // Only ExtensionFolder content marks an extension folder; any other content, or none,
            // gives a plain folder.
            treeNode.NodeType = content is ExtensionFolder ? NodeType.ExtensionFolder.ToString() : NodeType.Folder.ToString();
            treeNode.ParentId = parentPath;
            treeNode.FullPath = fullpath;
            // The tooltip drops newlines and HTML tags, trims, collapses runs of spaces and closes
            // " )", so "<i>Drug  X </i>(a )" becomes "Drug X(a)". A null nodeTitle gives an
            // empty tooltip.
            treeNode.ToolTip = Regex.Replace(Regex.Replace((nodeTitle ?? string.Empty).Replace("\n", ""), "<.*?>", string.Empty).Trim(), "  +", " ").Replace(" )", ")");
            treeNode.ParentTemplateNodeId = parentPath;

            if (content != null && !string.IsNullOrEmpty(content.SortOrder))
            {
                // A sort order that fails to parse leaves order at 0 and gives "00.00"; "3.5"
                // gives "03.50", which then sorts before "12.00" as text.
                double.TryParse(content.SortOrder, out double order);
                treeNode.SortOrder = order.ToString("00.00");

            }
            else
            {
                // Without content sort order, the first title's Description is used, whatever its
                // language, together with the content, which may be null.
                treeNode.SortOrder =
                    GetOrderString(descriptionTitleList != null ? descriptionTitleList.FirstOrDefault()?.Description : null, content);
            }


            // The module number is inherited from currentNode. At the root, or when that is blank,
            // it is taken from the first Leaf of the first content entry, in dictionary order,
            // whose key starts with this path and holds a leaf. It stays null when none is found.
            var moduleNumber = currentNode?.ModuleNumber;
            if (currentNode == null || string.IsNullOrEmpty(moduleNumber))
            {
                var contents = sub.AllNodeContent
                    .FirstOrDefault(l => l.Key.StartsWith(fullpath) && l.Value.Any(v => v is Leaf)).Value;
                if (contents != null)
                {
                    var leafNode = contents.FirstOrDefault(l => l is Leaf);
                    if (leafNode != null)
                    {
                        moduleNumber = (leafNode as Leaf).Module;
                    }
                }
            }

            treeNode.Submission = sub.SequenceNumber;
            treeNode.ModuleNumber = moduleNumber;
            treeNode.ParentNodeId = currentNode?.Id;
            treeNode.DescriptionTitle = descriptionTitleList;
            // Highlighting applies only to the listed ICH node names and only when no
            // MetadataFolder supplied a Name.
            if(string.IsNullOrEmpty(treeNode.Name)&& _specialNodes.Contains(treeNode.NodeName)) treeNode.IsShowCustomBlueColor=true;
            return treeNode;
        }

        /// <summary>
        /// Turns one Leaf into a node. For reference leaves, it also finds the referenced
        /// submission, copies its keys when it is in the same dossier, and sets
        /// CanAccessReferenceDoc from access checks. This can load dossiers and can change the Leaf
        /// and its Submission.
        /// </summary>
        public virtual LeafNode BuildLeafNode(Leaf leafNode, Submission submission, LeafNode currentNode,
            List<LeafNode> treeNodes)
        {
            var treeNode = new LeafNode();
            treeNode.HasChildren = false;
            // The title carries the sequence, for example "Protocol (0003)".
            treeNode.FullTitle = leafNode.Title + " (" + submission.SequenceNumber + ")";
            treeNode.TemplateNodeId = leafNode.LeafName;
            treeNode.NodeName = leafNode.LeafName;
            treeNode.Name = leafNode.Title;
            treeNode.NodeType = NodeType.Leaf.ToString();
            treeNode.IsLeaf = true;
            treeNode.ParentId = leafNode.TreeParentFullPath;
            // Unlike folder nodes, a leaf's FullPath is a file path, and ParentId holds the tree
            // path instead.
            treeNode.FullPath = leafNode.FileUncPath;
            treeNode.ModuleNumber = leafNode.Module;
            treeNode.LeafId = leafNode.LeafId;
            treeNode.ModifiedFile = leafNode.ModifiedFile;
            treeNode.ModifiedSequence = leafNode.ModifiedLeafSequence;
            treeNode.ModifiedLeafId = leafNode.ModifiedLeafId;
            treeNode.SubmissionKey = submission.SubmissionKey;
            treeNode.XlinkHref = leafNode.XlinkHref;
            treeNode.Submission = submission.SequenceNumber;
            treeNode.ParentTemplateNodeId = leafNode.TreeParentFullPath;
            
            // Path.GetExtension throws on a null href, and the lower-cased extension loses its dot
            // ("x.PDF" becomes "pdf"). The ELNEREN and delete markers that follow override it, and
            // delete wins.
            var extension = Path.GetExtension(leafNode.XlinkHref).ToLower();
            if (!string.IsNullOrEmpty(extension))
                treeNode.Extension = extension.TrimStart('.');
            if (leafNode is ELNEREN) treeNode.Extension = "Elneren";
            if (leafNode.Operation == "delete") treeNode.Extension = "delete";
            treeNode.DocName = leafNode.LeafName;
            treeNode.DocTitle = leafNode.Title;
            // A leaf with no operation is shown as "new".
            treeNode.LifeCycleStatus = string.IsNullOrEmpty(leafNode.Operation) ? "new" : leafNode.Operation;
            treeNode.LeafStatus = leafNode.LeafStatus.ToString();
            treeNode.EctdSubmissionKey = submission.EctdSubmissionKey;
            treeNode.TrsLeafNodeId = leafNode.TrsLeafNodeId;

            
            // In Transit stage the reference source's path replaces the file path, but a non-empty
            // Destination sets it back to FileUncPath and marks the node as compiled.
            if (submission.Dossier.Stage == DossierStage.Transit)
            {
               
                if (leafNode.ReferenceSource != null)
                {
                    treeNode.FullPath = leafNode.ReferenceSource.FullPath;
                }


                var isCompiled = !string.IsNullOrEmpty(leafNode.Destination);
                if (isCompiled)
                {
                    treeNode.FullPath = leafNode.FileUncPath;
                }

                treeNode.IsCompiled = isCompiled;

            }

            treeNode.ParentNodeId = currentNode?.Id;
            treeNode.IsReference = leafNode.IsReferenceLeaf;
            Submission refSubmission = null;
            // Defaults to accessible; only reference leaves can clear this below.
            treeNode.CanAccessReferenceDoc = true;
            bool isNotSameDossier = false;
            // There are four cases. A named other dossier is loaded for a workspace primary or by
            // name. The same dossier is used through the workspace primary or from memory, and
            // loaded on demand when the sequence is not in memory.
            if (leafNode.IsReferenceLeaf)
            {
                if (!string.IsNullOrEmpty(leafNode.ReferenceDossier) &&
                    leafNode.ReferenceDossier != leafNode.Submission.ApplicationName)
                {
                    // For a workspace, the primary submission's dossier is loaded by key, for the
                    // primary's own sequence number, and its first loaded submission is used.
                    if (leafNode.Submission.GroupedSubmissionType == GroupedSubmissionType.Workspace)
                    {
                        var dossierKey = ((UsSubmission) leafNode.Submission).PrimarySubmission.DossierKey;
                        var seqNo = ((UsSubmission) leafNode.Submission).PrimarySubmission.SequenceNumber;

                        var dossierMallager = GetEctdManagerBusiness(leafNode.Submission.RegionName, "eCTD");
                        var refEctd = dossierMallager.GetEctdDossierByDossierKey(dossierKey, new[] {seqNo}, true);
                        if (refEctd != null)
                            refSubmission = refEctd.Submissions.Values.FirstOrDefault();
                    }
                    else
                    {
                        var arrSeq = new[] {leafNode.ReferenceSequence};
                        // Released dossiers are read from the repository and others from the
                        // connection, loading only the referenced sequence.
                        var curEcteApp = submission.Dossier.Stage == DossierStage.Release
                            ? GetDossierEntityWithPriviledge(submission.Dossier.Repository, leafNode.ReferenceDossier, arrSeq)
                            : GetDossierEntityWithPriviledge(submission.Dossier.Connection, leafNode.ReferenceDossier, arrSeq);
                        if (curEcteApp != null)
                            refSubmission = curEcteApp.Submissions.Values.FirstOrDefault();
                    }

                    // Set even when loading failed, so keys are never copied for another dossier's
                    // reference.
                    isNotSameDossier = true;
                }
                else
                {
                    if (leafNode.Submission.GroupedSubmissionType == GroupedSubmissionType.Workspace)
                    {
                        var primarySubmission = (leafNode.Submission as UsSubmission).PrimarySubmission;
                        var dossierMallager = GetEctdManagerBusiness(leafNode.Submission.RegionName, "eCTD");
                        // The primary's dossier is loaded for the referenced sequence. If its name
                        // differs from this dossier's, the leaf keeps the current submission key
                        // instead of the referenced one.
                        var refEctd = dossierMallager.GetEctdDossierByDossierKey(primarySubmission.DossierKey, new[] {leafNode.ReferenceSequence}, true);
                        if (refEctd != null && refEctd.Submissions.ContainsKey(leafNode.ReferenceSequence))
                        {
                            refSubmission = refEctd.Submissions[leafNode.ReferenceSequence];
                            if (leafNode.Submission.Dossier.Name != refEctd.Name)
                            {
                                isNotSameDossier = true;
                                leafNode.ReferenceSubmissionKey = submission.SubmissionKey;
                            }
                        }
                    }
                    else
                    {
                        // An already loaded sequence is used directly; otherwise it is loaded with
                        // privilege checks through the same repository or connection choice as
                        // above.
                        if (leafNode.Submission.Dossier.Submissions.ContainsKey(leafNode.ReferenceSequence))
                            refSubmission = leafNode.Submission.Dossier.Submissions[leafNode.ReferenceSequence];
                        else
                        {
                            var arrSequence = new[] {leafNode.ReferenceSequence};
                            var curEcteApp = submission.Dossier.Stage == DossierStage.Release
                                ? GetDossierEntityWithPriviledge(submission.Dossier.Repository, leafNode.Submission.Dossier.Name, arrSequence)
                                : GetDossierEntityWithPriviledge(submission.Dossier.Connection, leafNode.Submission.Dossier.Name, arrSequence);
                            if (curEcteApp != null)
                                refSubmission = curEcteApp.Submissions.Values.FirstOrDefault();
                        }
                    }
                }

                // For same-dossier references the node and leaf take the referenced submission's
                // keys, and the leaf's own Submission object is updated with the eCTD key too.
                if (refSubmission != null && !isNotSameDossier)
                {
                    treeNode.EctdSubmissionKey = refSubmission.EctdSubmissionKey != 0
                        ? refSubmission.EctdSubmissionKey
                        : 0;
                    treeNode.SubmissionKey = refSubmission.SubmissionKey;
                    leafNode.ReferenceSubmissionKey = refSubmission.SubmissionKey;
                    leafNode.Submission.EctdSubmissionKey = treeNode.EctdSubmissionKey;
                }

                // Access is denied when the referenced submission was not found, is not
                // accessible, or fails the module check; the module is upper-cased first, so "m5"
                // is checked as "M5".
                if (refSubmission == null || !refSubmission.CanAccess ||
                    !CanAccessModule(refSubmission, leafNode.ReferenceModule.ToUpper()))
                    treeNode.CanAccessReferenceDoc = false;
            }

            treeNode.Groupedsubmissiontype = submission.GroupedSubmissionType.ToString();
            return treeNode;
        }
        /// <summary>
        /// Finds a leaf by ID in the loaded content first. Otherwise it reloads this single
        /// sequence with the XML processed for that leaf and searches again. Any exception gives
        /// null, the same as not found.
        /// </summary>
        private Leaf GetLeafByLeafId(Submission submission, string leafId)
        {
            try
            {
                var node = submission?.AllNodeContent?.GetLeafContent(leafId, "");
                if (node != null)
                    return node;

                // Re processing when the Leaf is needed 
                var eCTDApp = GetEctdManagerBusiness(submission.Dossier.Region, "eCTD")
                    .GetEctdDossierByDossierKey(submission.Dossier.DossierKey, new[] {submission.SequenceNumber}, true);

                var readMode = ReadModeType.Lazy;
                // Released dossiers are re-processed in place by a processor resolved by a name
                // built from stage, upper-cased region and sentence-cased dossier type; other
                // stages get a new application from the XPress service.
                if (eCTDApp.Stage == DossierStage.Release)
                {
                    var eCtdRepo = GetEctdRepository(submission.Dossier.DossierType);
                    var eCTDProcessor = DIContainerAccess.Instance.Resolve<IEctdProcessor>(
                        $"{submission.Dossier.Stage}{submission.Dossier.Region.ToUpper()}{submission.Dossier.DossierType.ToSentenceCase()}Processor");
                    eCTDProcessor.Process(eCTDApp, eCtdRepo, EctdProcessMode.LoadXml, "", leafId, "", readMode,
                        processLeafId: true);
                }
                else
                {
                    eCTDApp = DIContainerAccess.Instance.ResolveFunc<eCTDXPress.Service.Contract.IEctdXPressService,
                        Entity.EctdApplication>(e =>
                        e.GetApplication(eCTDApp.Connection, eCTDApp, EctdProcessMode.LoadXml, leafId, "", "", true, readMode));

                }

                // The reloaded application may lack the sequence, in which case null is returned.
                if (eCTDApp != null && eCTDApp.Submissions != null &&
                    eCTDApp.Submissions.ContainsKey(submission.SequenceNumber))
                {
                    return eCTDApp.Submissions[submission.SequenceNumber]?.AllNodeContent?.GetLeafContent(leafId,"");
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Static and shared by all instances; BuildFolderNode checks node names against this list
        /// for the blue highlight.
        /// </summary>
        private static List<string> _specialNodes = new List<string>()
        {
            "ich-m2-3-s", 
            "ich-m2-3-p", 
            "ich-m2-7-3",
            "ich-m3-2-a", 
            "ich-m3-2-a-1", 
            "ich-m3-2-a-2", 
            "ich-m3-2-a-3", 
            "ich-m3-2-s", 
            "ich-m3-2-p", 
            "ich-m3-2-p-4",
            "ich-m5-3-5"
        };
        /// <summary>
        /// Each constant equals one entry of _specialNodes.
        /// </summary>
        private const string M23S = "ich-m2-3-s";
        private const string M23P = "ich-m2-3-p";
        private const string M273 = "ich-m2-7-3";
        private const string M32A = "ich-m3-2-a";
        private const string M32A1 = "ich-m3-2-a-1";
        private const string M32A2 = "ich-m3-2-a-2";
        private const string M32A3 = "ich-m3-2-a-3";
        private const string M32S = "ich-m3-2-s";
        private const string M32P = "ich-m3-2-p";
        private const string M32P4 = "ich-m3-2-p-4";
        private const string M535 = "ich-m5-3-5";
    }
}
