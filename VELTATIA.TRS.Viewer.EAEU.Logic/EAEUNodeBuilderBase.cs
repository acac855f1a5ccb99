/*
 * Builds the tree nodes for one EAEU submission in a dossier viewer: the folder, metadata-folder
 * and document nodes directly under a given node, or the top-level modules when no node is given.
 * BuildNodeForSubmission walks the submission's node title list and content map, and
 * BuildNodeByNodeId dispatches each content item to a folder, metadata-folder or leaf builder.
 * Folder nodes that already sit in the shared treeNodes list, for example from another sequence,
 * are merged rather than added again. When a workflow cache is supplied, workflow status is worked
 * out for folders and documents. GetOrderString supplies the sort keys that order the nodes.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity.EAEU;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Viewer.DmsUtility;
using System.IO;
using VELTATIA.TRS.Viewer.Ectd.Logic;
using System.Security.Cryptography;
using VELTATIA.TRS.Viewer.Plugin;

#pragma warning disable 1591

namespace VELTATIA.TRS.Viewer.EAEU.Logic
{
    public abstract class EAEUNodeBuilderBase : NodeBuilderBase, IEctdNodeBuilder
    {
        /// <summary>
        /// Node names shown with the custom blue colour flag; BuildFolderNode checks each folder's
        /// NodeName against this list.
        /// </summary>
        private static List<string> _specialNodes = new List<string>() { "2.3.S", "2.3.P", "2.7.3", "3.2.A", "3.2.A.1", "3.2.A.2", "3.2.A.3", "3.2.S", "3.2.P", "3.2.P.4", "5.3.5" };

        private const string M23S = "2.3.S";
        private const string M23P = "2.3.P";
        private const string M273 = "2.7.3";

        private const string M32A = "3.2.A";
        private const string M32A1 = "3.2.A.1";
        private const string M32A2 = "3.2.A.2";
        private const string M32A3 = "3.2.A.3";
        private const string M32S = "3.2.S";
        private const string M32P = "3.2.P";
        private const string M32P4 = "3.2.P.4";

        private const string M535 = "5.3.5";

        /// <summary>
        /// Maps CTD section letters to two-digit sort keys so that S, P, A and R sort in that order
        /// inside GetOrderString.
        /// </summary>
        private Dictionary<string, string> _nodeNameSortOrder = new Dictionary<string, string>() { { "S", "01" }, { "P", "02" }, { "A", "03" }, { "R", "04" } };

        public EAEUNodeBuilderBase(TrsVwrUser currentUser)
            : base(currentUser) { }


        /// <summary>
        /// Appends to treeNodes the children of currentNode for this submission, or the top-level
        /// modules when currentNode is null. Child folders come first, then the documents held
        /// directly at currentNode.FullPath. The same treeNodes list can be passed for several
        /// submissions, and folders with the same name are then merged.
        /// </summary>
        public void BuildNodeForSubmission(Ectd.Entity.Submission submission, string view, bool isTOCView, List<VELTATIA.TRS.Viewer.Entity.DossierView.LeafNode> treeNodes, VELTATIA.TRS.Viewer.Entity.DossierView.LeafNode currentNode, Dictionary<string, WorkflowStatus> wfCacheDict)
        {
            // Stays null for the root call; the direct-child test below uses the segment count.
            string[] parentPath = currentNode?.FullPath.Split('.');
            // At the root, only single-segment titles such as "3" are taken. Otherwise the titles
            // under "currentNode.FullPath." are taken, which still includes grandchildren.
            List<string> childNodeList = currentNode == null ? submission.TreeNodeTitleList.Where(t => t.Split('.').Length == 1).ToList() : submission.TreeNodeTitleList.Where(t => t.StartsWith($"{currentNode.FullPath}.")).ToList();
            string sequence = submission.SequenceNumber;
            // Workflow status is skipped for the TOC view, the related-sequence view, or when no
            // cache is passed.
            bool calculateWorkflowStatus = !isTOCView && view != "RelatedSequenceView" && wfCacheDict != null;
            foreach (string path in childNodeList)
            {
                string[] pathSegment = path.Split('.');
                // Keeps direct children only. For a parent "3.2", parentPath has 2 segments, so
                // "3.2.S" (3) is kept and "3.2.S.1" (4) is skipped.
                if (parentPath == null || pathSegment.Length == parentPath.Length + 1)
                {
                    // Only folder-like content is handled here; leaves are handled in the second
                    // loop below.
                    foreach (var contentList in submission.AllNodeContent[path].Where(n => n is EAEUNodeContent || n is MetadataFolder || n is ExtensionFolder))
                    {
                        string contentName = null;

                        // Each folder type carries its identifying name in a different property.
                        // The name is matched against existing nodes, so folders from different
                        // sequences merge by name.
                        if (contentList is EAEUNodeContent)
                            contentName = ((EAEUNodeContent)contentList).Name;
                        else if (contentList is MetadataFolder)
                            contentName = ((MetadataFolder)contentList).NodeName;
                        else if (contentList is ExtensionFolder)
                            contentName = ((ExtensionFolder)contentList).TreeParentFullPath;

                        // A match means the folder was already added, typically by an earlier
                        // submission passed to this method.
                        LeafNode parentNode = treeNodes.FirstOrDefault(n => n.NodeName == contentName);

                        // BuildNodeByNodeId never returns null for these three types, so the null
                        // checks below always pass here.
                        LeafNode leafNode = BuildNodeByNodeId(contentList, submission, currentNode, path);
                        if (leafNode != null && calculateWorkflowStatus) //Use Dossier level WF status cache and sequence WF status cache to calculate folder status for the same sequence.
                        {
                            // calculate the folder node status.
                            string workflowLookupKey = sequence + "#" + leafNode.FullPath;
                            // Folder workflow keys are the node path without the sequence. The
                            // lookup key prefixes "sequence#" so the cache is searched per
                            // sequence.
                            leafNode.WorkflowKey = leafNode.FullPath;
                            leafNode.WorkflowType = WorkflowType.EAEUFolder;
                            // A single-segment path such as "3" is a module root and gets the
                            // module workflow type instead of the folder type.
                            if (leafNode.FullPath.Split('.').Length == 1)
                                leafNode.WorkflowType = WorkflowType.EAEUModule;

                            int wfType = (int)WorkflowType.EAEUFolder;

                            if (workflowLookupKey.Split('.').Length == 1)
                            {
                                wfType = (int)WorkflowType.EAEUModule;
                            }

                            leafNode.WorkflowStatus = WorkflowUtil.GetWorkflowStatus(workflowLookupKey, "EAEU", sequence, wfCacheDict, wfType).Status;
                        }

                        if (leafNode != null)
                        {
                            // New folders are added. For existing folders, the existing node
                            // absorbs this sequence's status and sequence number. If no status is
                            // calculated, the new node is dropped.
                            if (parentNode == null)
                                treeNodes.Add(leafNode);
                            else if (calculateWorkflowStatus)
                            {
                                // Combines the existing folder status with this sequence's status,
                                // and appends the sequence to the comma-separated Submission list,
                                // e.g. "0001" becomes "0001,0002".
                                parentNode.WorkflowStatus = WorkflowUtil.CompileStatus(parentNode.WorkflowStatus, leafNode.WorkflowStatus);
                                parentNode.Submission = parentNode.Submission + "," + sequence;
                            }
                        }
                    }
                }

            }

            // Documents are only listed beneath a concrete node and only when the content map
            // holds an entry for its path.
            if (currentNode != null && submission.AllNodeContent.ContainsKey(currentNode.FullPath))
            {
                foreach (var leaf in submission.AllNodeContent[currentNode.FullPath].Where(n => n is Leaf || n is EAEULeaf))
                {
                    LeafNode leafNode = BuildNodeByNodeId(leaf, submission, currentNode, currentNode.FullPath);
                    // The workflow key lines below read properties through this cast, so each leaf
                    // here is expected to be a Leaf.
                    Leaf tempLeaf = leaf as Leaf;
                    if (leafNode != null) //Meet new leaf
                    {
                        string versionNumberKey = sequence;

                        // Document keys take the form "sequence#parentPath/fileName", e.g.
                        // "0002#3.2.S/doc.pdf".
                        string workflowLookKey = versionNumberKey + "#" + tempLeaf.TreeParentFullPath + "/" + System.IO.Path.GetFileName(tempLeaf.FullPath);
                        IGroupSubmission tempSubmission = submission as IGroupSubmission;

                        leafNode.WorkflowKey = tempLeaf.TreeParentFullPath + "/" + System.IO.Path.GetFileName(tempLeaf.FullPath);
                        leafNode.WorkflowType = WorkflowType.EAEUNode;
                        // A deleted leaf can share a parent path and file name with the document
                        // it removes. Appending LeafId gives the deletion its own key.
                        if (tempLeaf.Operation == "delete")
                        {
                            workflowLookKey = workflowLookKey + "/" + tempLeaf.LeafId;
                            leafNode.WorkflowKey = leafNode.WorkflowKey + "/" + tempLeaf.LeafId;
                        }

                        // The last argument is the parent folder key "sequence#parentPath", passed
                        // as a separate key alongside the document key.
                        WorkflowStatus workflowStatus = WorkflowUtil.GetWorkflowStatus(workflowLookKey, "EAEU", sequence, wfCacheDict, (int)WorkflowType.EAEUNode, versionNumberKey + "#" + ((Content)tempLeaf).TreeParentFullPath);

                        if (calculateWorkflowStatus)
                        {
                            leafNode.WorkflowModifiedDate = workflowStatus.ModifiedDate;
                            // The looked-up status is used if the document has its own cache
                            // entry, or if that status changed after the document was created. In
                            // the second case it is marked as inherited unless it is NoSubStatus.
                            if (wfCacheDict.ContainsKey(workflowLookKey) || workflowStatus.ModifiedDate > leafNode.CreatedDate)
                            {
                                leafNode.WorkflowStatus = workflowStatus.Status;
                                leafNode.IsInheritWorkflow = !wfCacheDict.ContainsKey(workflowLookKey) && leafNode.WorkflowStatus != WorkflowStatusEnum.NoSubStatus;
                            }
                            else if (!wfCacheDict.ContainsKey(workflowLookKey) && workflowStatus.ModifiedDate < leafNode.CreatedDate && workflowStatus.Status != WorkflowStatusEnum.NoSubStatus)
                            {
                                leafNode.IsInheritWorkflow = true;
                            }
                        }
                        treeNodes.Add(leafNode);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the builder by content type. EAEUNodeContent and ExtensionFolder become folders,
        /// MetadataFolder becomes a metadata folder, and EAEULeaf becomes a document. Any other
        /// type gets an empty LeafNode rather than null.
        /// </summary>
        protected virtual LeafNode BuildNodeByNodeId(IContent contentNode, Ectd.Entity.Submission submission, LeafNode currentNode, string fullpath)
        {
            LeafNode treeNode = new LeafNode();
            if (contentNode is EAEUNodeContent || contentNode is ExtensionFolder)
            {
                return BuildFolderNode(contentNode, currentNode, submission);
            }
            else if (contentNode is MetadataFolder)
            {
                MetadataFolder folderNode = contentNode as MetadataFolder;
                return BuildMetadataFolder(submission, fullpath, currentNode, folderNode.DescriptionTitle, folderNode);

            }
            else if (contentNode is EAEULeaf)
            {
                EAEULeaf leafNode = contentNode as EAEULeaf;
                return BuildLeafNode(leafNode, submission, currentNode);
            }
            else
                return treeNode;

        }

        /// <summary>
        /// Folder nodes always report HasChildren so the tree can expand them; their children are
        /// loaded by a later BuildNodeForSubmission call with this node as currentNode.
        /// </summary>
        protected virtual LeafNode BuildFolderNode(IContent folderNode, LeafNode currentNode, Ectd.Entity.Submission submission)
        {
            LeafNode treeNode = new LeafNode();
            treeNode.HasChildren = true;
            treeNode.FullTitle = folderNode.Title;
            treeNode.NodeType = NodeType.Folder.ToString();
            if (folderNode is EAEUNodeContent)
            {
                var node = folderNode as EAEUNodeContent;
                // For ordinary EAEU folders, the node Name is used as template id, display name
                // and path.
                treeNode.TemplateNodeId = node.Name;
                treeNode.NodeName = node.Name;
                treeNode.FullPath = node.Name;
                // A folder that carries metadata is typed FolderMetadata and uses its parent path
                // as template id instead of its own name.
                if (node.MetadataList != null)
                {
                    treeNode.TemplateNodeId = folderNode.TreeParentFullPath;
                    treeNode.NodeType = NodeType.FolderMetadata.ToString();
                }
                treeNode.ModuleNumber = node.Module;
            }
            else if (folderNode is ExtensionFolder)
            {
                // Extension folders have no separate name, so their TreeParentFullPath serves as
                // template id, name and path.
                var node = folderNode as ExtensionFolder;
                treeNode.NodeType = NodeType.ExtensionFolder.ToString();
                treeNode.ModuleNumber = node.Module;
                treeNode.TemplateNodeId = node.TreeParentFullPath;
                treeNode.NodeName = node.TreeParentFullPath;
                treeNode.FullPath = node.TreeParentFullPath;
            }
            treeNode.ParentId = folderNode.TreeParentFullPath;
            treeNode.ToolTip = StringHelper.GetInnerText(folderNode.Title);
            treeNode.ParentTemplateNodeId = folderNode.TreeParentFullPath;
            // The sort key is derived from the display title. For example, a title "3.2.S Drug
            // substance" gives "030201" when no metadata sort string applies.
            treeNode.SortOrder = GetOrderString(treeNode.FullTitle, folderNode);
            treeNode.ParentNodeId = currentNode?.Id;
            treeNode.Submission = submission.SequenceNumber;

            if (!string.IsNullOrEmpty(treeNode.NodeName) && _specialNodes.Contains(treeNode.NodeName))
                treeNode.IsShowCustomBlueColor = true;

            return treeNode;
        }
        /// <summary>
        /// Maps an EAEU leaf to a document node. It handles delete operations, publisher-stage file
        /// paths and access to documents referenced from another sequence.
        /// </summary>
        protected virtual LeafNode BuildLeafNode(EAEULeaf leafNode, Ectd.Entity.Submission submission, LeafNode currentNode)
        {
            LeafNode treeNode = new LeafNode();
            treeNode.HasChildren = false;
            // The sequence number is appended to the title, e.g. "Report (0003)", so the same
            // document in different sequences can be told apart.
            treeNode.FullTitle = leafNode.Title + " (" + submission.SequenceNumber + ")";
            treeNode.TemplateNodeId = leafNode.LeafName;
            treeNode.NodeName = leafNode.LeafName;
            treeNode.Name = leafNode.Title;
            treeNode.NodeType = NodeType.Document.ToString();
            treeNode.IsLeaf = true;
            treeNode.ParentId = leafNode.TreeParentFullPath;
            treeNode.FullPath = leafNode.FileUncPath;
            treeNode.ModuleNumber = leafNode.Module;
            treeNode.LeafId = leafNode.LeafId;
            treeNode.SubmissionKey = submission.SubmissionKey;
            treeNode.XlinkHref = leafNode.XlinkHref;
            treeNode.Submission = submission.SequenceNumber;
            treeNode.ParentTemplateNodeId = leafNode.TreeParentFullPath;
            // A leaf with no operation is treated as a new document.
            treeNode.LifeCycleStatus = string.IsNullOrEmpty(leafNode.Operation) ? "new" : leafNode.Operation;
            // The extension is lower-cased and stored without its dot, e.g. ".PDF" becomes "pdf".
            var extension = Path.GetExtension(leafNode.FullPath).ToLower();
            if (!string.IsNullOrEmpty(extension))
                treeNode.Extension = extension.TrimStart('.');
            treeNode.ModifiedSequence = leafNode.ModifiedLeafSequence;
            treeNode.ModifiedLeafId = leafNode.ModifiedLeafId;
            // Deleted leaves override the extension and title, e.g. "Delete (0003)", so the node
            // shows as a deletion instead of a file.
            if (treeNode.LifeCycleStatus == "delete")
            {
                treeNode.Extension = "delete";
                treeNode.FullTitle = "Delete" + " (" + submission.SequenceNumber + ")";
            }
            treeNode.DocName = leafNode.LeafName;
            treeNode.DocTitle = leafNode.Title;
            treeNode.LeafStatus = leafNode.LeafStatus.ToString();
            treeNode.EctdSubmissionKey = submission.EctdSubmissionKey;
            treeNode.TrsLeafNodeId = leafNode.TrsLeafNodeId;
            treeNode.IsReference = leafNode.IsReferenceLeaf;

            // At the publisher stage, the path first points to the reference source file. It is
            // set back to the leaf's own file when a Destination is present.
            if (submission.Dossier.Stage == DossierStage.Publisher)
            {
                if (leafNode.ReferenceSource != null)
                {
                    treeNode.FullPath = leafNode.ReferenceSource.FullPath;
                }
                var isSourceOrChangeReferencefile = !string.IsNullOrEmpty(leafNode.Destination);
                if (isSourceOrChangeReferencefile)
                {
                    treeNode.FullPath = leafNode.FileUncPath;
                }
            }
            treeNode.ParentNodeId = currentNode?.Id;
            Ectd.Entity.Submission refSub = null;
            treeNode.CanAccessReferenceDoc = true;
            bool isEctdApp = false;
            // For a reference leaf, the referenced sequence is taken from the dossier's loaded
            // submissions when present. Otherwise it is fetched from the repository at the
            // reviewer stage, or through the connection at other stages.
            if (leafNode.IsReferenceLeaf)
            {
                if (leafNode.Submission.Dossier.Submissions.ContainsKey(leafNode.ReferenceSequence))
                    refSub = leafNode.Submission.Dossier.Submissions[leafNode.ReferenceSequence];
                else
                {
                    string[] sequenceNumberList = new[] { leafNode.ReferenceSequence };
                    Ectd.Entity.EctdApplication currentApplication = submission.Dossier.Stage == DossierStage.Reviewer ?
                                                                            GetDossierEntityWithPriviledge(submission.Dossier.Repository, leafNode.Submission.Dossier.Name, sequenceNumberList) : GetDossierEntityWithPriviledge(submission.Dossier.Connection, leafNode.Submission.Dossier.Name, sequenceNumberList);
                    if (currentApplication != null)
                        refSub = currentApplication.Submissions.Values.FirstOrDefault();
                }

                if (refSub != null && !isEctdApp)
                {
                    treeNode.EctdSubmissionKey = refSub.EctdSubmissionKey != 0 ? refSub.EctdSubmissionKey : 0;
                    treeNode.SubmissionKey = refSub.SubmissionKey;
                    // The resolved submission keys are written back onto the leaf and its
                    // submission, as well as onto the node.
                    leafNode.ReferenceSubmissionKey = refSub.SubmissionKey;
                    leafNode.Submission.EctdSubmissionKey = treeNode.EctdSubmissionKey;
                }

                // Access is denied when the referenced sequence cannot be found, is not
                // accessible, or its module (upper-cased) is not accessible to the current user.
                if (refSub == null || !refSub.CanAccess ||  !CanAccessModule(refSub, leafNode.ReferenceModule.ToUpper()))
                    treeNode.CanAccessReferenceDoc = false;
            }
            treeNode.CreatedDate = leafNode.CreatedDate;
            treeNode.EctdModifiedDate = leafNode.EctdModifiedDate;
            return treeNode;
        }

        /// <summary>
        /// Builds a metadata folder node. Its title comes from the English description, or from the
        /// folder's DisplayTitle when the content is a MetadataFolder. The module number falls back
        /// to that of a document found beneath the path.
        /// </summary>
        protected virtual LeafNode BuildMetadataFolder(Ectd.Entity.Submission sub, string fullpath, LeafNode currentNode, List<DescriptionTitle> descriptionTitleList, IContent content)
        {
            var treeNode = new LeafNode();
            // Picks the description with Code "en"; this is null when none exists.
            var fulltitle = descriptionTitleList.Where(x => x.Code == "en").FirstOrDefault()?.Description;
            MetadataFolder node = content as MetadataFolder;
            if (node != null)
            {
                fulltitle = node.DisplayTitle;
                treeNode.Name = node.NodeName;
            }

            treeNode.HasChildren = true;
            treeNode.TemplateNodeId = node.NodeName;
            treeNode.NodeName = node.NodeName;
            treeNode.ParentId = currentNode?.Id;
            treeNode.FullPath = fullpath;
            // Newlines become spaces, tabs are removed, and markup tags are stripped with a
            // non-greedy match, e.g. "<b>A</b>\tB" becomes "AB".
            fulltitle = Regex.Replace(fulltitle.Replace("\n", " ").Replace("\t", ""), "<.*?>", string.Empty).Trim();
            treeNode.FullTitle = fulltitle;
            // The tooltip collapses runs of spaces and removes a space before a closing bracket,
            // e.g. "x  ( y )" becomes "x ( y)".
            treeNode.ToolTip = Regex.Replace(fulltitle, "  +", " ").Replace(" )", ")");
            treeNode.ParentTemplateNodeId = node.TreeParentFullPath;
            // Sorting uses the first description in the list, which is not necessarily the English
            // one chosen for the title.
            treeNode.SortOrder = GetOrderString(descriptionTitleList?.FirstOrDefault()?.Description, content);
            var parentModuleNumber = currentNode?.ModuleNumber;
            // Without a parent module, the module is taken from the first Leaf found under any
            // content key starting with fullpath. If none is found, it stays null.
            if (currentNode == null || string.IsNullOrEmpty(parentModuleNumber))
            {
                var leaf = sub.AllNodeContent.Where(l => l.Key.StartsWith(fullpath) && l.Value.Any(v => v is Leaf)).FirstOrDefault().Value?.Where(l => l is Leaf)?.FirstOrDefault() as Leaf;
                if (leaf != null)
                {
                    parentModuleNumber = leaf.Module;
                }
            }
            treeNode.Submission = sub.SequenceNumber;
            treeNode.ModuleNumber = parentModuleNumber;
            treeNode.ParentNodeId = currentNode?.Id;
            treeNode.DescriptionTitle = descriptionTitleList;
            return treeNode;
        }
        /// <summary>
        /// Return the sort order for specified node. 
        /// If it is not a valid number, use the node name for sorting. 
        /// For example, the sort order of S, P,A, R is 01, 02, 03, 04
        /// </summary>
        /// <param name="description"></param>
        /// <param name="content"></param>
        /// <returns>string for sorting</returns>
        public override string GetOrderString(string description, IContent content)
        {
            // A metadata-based sort string takes precedence. The dotted-title parsing below only
            // runs when that is empty.
            string sortOrder = GetMetadataSortString(description, content);
            if (string.IsNullOrEmpty(sortOrder))
            {
                // Only the first space-separated word is parsed, split on dots. With no content,
                // the description itself is used.
                string fileName = content == null ? description : content.Title;
                string[] fileNameSplitArray = fileName.Split(' ')[0].Split('.');
                foreach (string node in fileNameSplitArray)
                {
                    var nodeTemp = Regex.IsMatch(node, @"^\d") ? node.Split(' ')[0] : node;
                    int parsedInt;
                    // Numeric segments are padded to two digits and letters are mapped through
                    // _nodeNameSortOrder. For example, "3.2.P.4" gives "03"+"02"+"02"+"04" =
                    // "03020204".
                    if (int.TryParse(nodeTemp, out parsedInt))
                    {
                        sortOrder += nodeTemp.PadLeft(2, '0');
                    }
                    else
                    {
                        // Segments that are neither numbers nor mapped letters are appended as
                        // they are, so such titles sort by their raw text.
                        sortOrder += _nodeNameSortOrder.ContainsKey(node) ? _nodeNameSortOrder[node] : node;
                    }

                }
                return sortOrder;
            }
            return sortOrder;
        }
    }
}
