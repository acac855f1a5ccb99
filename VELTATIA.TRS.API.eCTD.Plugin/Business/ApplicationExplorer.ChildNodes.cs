/*
 * Turns an eCTD tree of EctdTreeNode objects into the FolderNode and LeafNode view models that the
 * application explorer returns. GetChildren first maps one level of the root's children without
 * recursion. It then loads each top-level folder's subtree on its own task through
 * LoadChildForParent, and each task writes only into its own FolderNode. GetChildrenDetail does
 * the per-node mapping and calls itself for nested folders, summing leaf counts and working out
 * lock state from the supplied LockSection list. Convert2FolderNodeModel copies the data from a
 * folder object, and GetTitle and SplitTitle build the parts of a custom-drawn title.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using System.Text;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.API.Core.Business;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    using CoreFolderObject = VELTATIA.TRS.Common.Core.Logic.FolderObject;
    using MetaDataCollection = VELTATIA.TRS.Common.Core.Logic.MetaDataCollection;
    using LifeCycleFolder = VELTATIA.TRS.Common.Core.Logic.LifeCycleFolder;
    public partial class ApplicationExplorer : IDisposable
    {
        /// <summary>
        /// Returns null if the token is cancelled during the first pass. On success, leafCount is
        /// increased by the leaves counted under every top-level folder.
        /// </summary>
        public virtual List<ModelBase> GetChildren(EctdTreeNode root, ref int leafCount, CancellationToken token, long parentId = 0,
            bool checkVersion = false, bool checkPdfRendition = false, IList<LockSection> lockSectionList = null)
        {
            using (LogTimerFactory.DMSTimer(Log, $"GetChildren node for application"))
            {
                // The first pass is non-recursive (isRecursive false), so folders come back
                // without children and with leaf counts of 0; the loop below fills them in.
                List<ModelBase> listNode = GetChildrenDetail(root, ref leafCount, token, parentId, checkVersion, checkPdfRendition, false, lockSectionList);
                if (listNode == null)
                {
                    return null;
                }

                var taskList = new List<Task>();
                // This must walk the nodes in the same order as GetChildrenDetail did (sorted when
                // OpenOption is 2). Models are matched to tree nodes by Id.
                foreach (var node in OpenOption == 2 ? GetSortedNodes(root) : root.Nodes)
                {
                    var parentNodeModel = listNode.FirstOrDefault(x => x.Id == node.ID);
                    var isHasLockSectionPrivilege = false;
                    // The lock privilege for a module and submission is only looked up when there
                    // are lock sections. It is handed to the task so the subtree's owner flags can
                    // include it.
                    if (lockSectionList != null && lockSectionList.Count > 0)
                    {
                        // A leaf node takes its module from its leaf object. Other nodes use
                        // FolderObject, or the Tag as a folder object when FolderObject is null.
                        var nodeModule = node.LeafObject != null ? node.LeafObject.Module : (node.FolderObject ?? (node.Tag as IFolderObject)).Module;
                        isHasLockSectionPrivilege = LockSectionBusiness.GetPrivilegeLockSection(nodeModule, node.CurrentSubmission);
                    }

                    // Only folder models get their subtree loaded. Leaves from the first pass are
                    // returned as they are.
                    if (parentNodeModel != null && (parentNodeModel is FolderNode))
                    {
                        // Each task works on a different FolderNode instance, so the tasks share
                        // no model state. The same cancellation token is passed down to the
                        // recursive walk.
                        taskList.Add(Task.Run(() => LoadChildForParent(parentNodeModel as FolderNode, node, token, parentNodeModel.Id, checkVersion,
                            checkPdfRendition, lockSectionList, isHasLockSectionPrivilege)));
                    }
                }

                // Blocks until every subtree is loaded. If any task fails, Task.WaitAll throws an
                // AggregateException.
                Task.WaitAll(taskList.ToArray());

                var folderNodes = listNode.OfType<FolderNode>();
                if (folderNodes != null)
                {
                    // The first pass added nothing for folders, so the per-folder counts set by
                    // LoadChildForParent are summed here.
                    leafCount += folderNodes.Sum(x => x.LeafCount);
                    // Leaves and folders with no sort order get a null key, and the default
                    // comparer sorts null before any value. OrderBy is stable, so items with equal
                    // keys keep their tree order.
                    listNode = listNode.OrderBy(x => (x as FolderNode)?.SortOrder).ToList();
                }

                return listNode;
            }
        }

        /// <summary>
        /// Runs on a worker task. It fills one top-level folder model with its full recursive
        /// children, and its leaf count is local to this subtree.
        /// </summary>
        private void LoadChildForParent(FolderNode parentNode, EctdTreeNode root, CancellationToken token, long parentId = 0,
            bool checkVersion = false, bool checkPdfRendition = false, IList<LockSection> lockSectionList = null, bool isHasLockSectionPrivilege = false)
        {
            using (LogTimerFactory.DMSTimer(Log, $"LoadChildForParent - {root.Text}"))
            {
                int leafCount = 0;
                // If the token is cancelled, GetChildrenDetail returns null, so Children becomes
                // null and LeafCount stays 0.
                parentNode.Children = GetChildrenDetail(root, ref leafCount, token, parentId, checkVersion, checkPdfRendition, true, lockSectionList, isHasLockSectionPrivilege);
                parentNode.LeafCount = leafCount;
                if (parentNode.LockSection != null)
                {
                    // The first pass did not have the privilege, so a user with lock-section
                    // privilege for this module is marked as owner here after the fact.
                    parentNode.LockSection.IsOwner |= isHasLockSectionPrivilege;
                }

                // The first pass set HasLeaf only from whether the node's children were
                // uninitialized. Any leaf in the loaded subtree now sets it.
                if (!parentNode.HasLeaf && parentNode.Children != null)
                {
                    parentNode.HasLeaf =
                        parentNode.Children.Any(child => child is LeafNode || (child is FolderNode && (child as FolderNode).HasLeaf));
                }
            }
        }

        /// <summary>
        /// Maps one level of root's child nodes, recursing into folders when isRecursive is true.
        /// Returns null as soon as the token is cancelled, which discards any partial results.
        /// leafCount is reset, then counts visible leaves at this level plus leaves in recursed
        /// folders.
        /// </summary>
        public virtual List<ModelBase> GetChildrenDetail(EctdTreeNode root, ref int leafCount, CancellationToken token, long parentId = 0,
            bool checkVersion = false, bool checkPdfRendition = false, bool isRecursive = true, IList<LockSection> lockSectionList = null, bool isHasLockSectionPrivilege = false)
        {
            List<ModelBase> result = new List<ModelBase>();

            // The status utility is fetched once per call and used for every leaf at this level.
            StatusUtility util = this.GetStatusUtility.Invoke();
            leafCount = 0;
            foreach (var node in OpenOption == 2 ? GetSortedNodes(root) : root.Nodes)
            {
                if (token.IsCancellationRequested)
                    return null;

                // Each node is sorted into one of three groups by its Tag: leaf objects, folder
                // objects, or ELNEREN study nodes with neither. Any other node is dropped.
                if (node.Tag is ILeafObject)
                {
                    // hideNodeKey.Item2 holds the hidden leaf keys, compared as strings with
                    // node.ID. A hidden leaf is neither counted nor returned.
                    if (hideNodeKey.Item2 == null || !hideNodeKey.Item2.Any(k => k.ToString() == node.ID.ToString()))
                    {
                        // The count goes up before the detach filter, so a detached leaf that
                        // isFilterDetach removes from the result still counts.
                        leafCount++;

                        var leafObject = (ILeafObject)node.Tag;

                        if (!isFilterDetach ||
                           leafObject.Submission == null || leafObject.Submission.IsDetached != 1
                           )
                        {
                            var leafNodeModel = Convert2LeafNodeModel(leafObject);
                            leafNodeModel.GroupSubmissionImage = GetGroupSubmissionImage(leafObject.Submission);
                            leafNodeModel.Id = node.ID;
                            leafNodeModel.Key = node.Key;
                            leafNodeModel.ParentId = parentId;
                            leafNodeModel.IsLeaf = true;
                            leafNodeModel.IsCurrent = node.IsCurrentSubmission;
                            leafNodeModel.Title = node.Text;
                            // For example, with Text "Cover Letter" and Sequence "0002" the full
                            // title is "Cover Letter (0002)".
                            leafNodeModel.FullTitle = node.Text + " (" + leafNodeModel.Sequence + ")";
                            // The version and rendition flags are copied only when the utility
                            // reports that it updated them. Otherwise the values from
                            // Convert2LeafNodeModel stay.
                            if (util.UpdateLatestVersionAndPdfRendition(leafObject, checkVersion, checkPdfRendition))
                            {
                                leafNodeModel.IsNewVersionAvailable = leafObject.IsNewVersionAvailable;
                                leafNodeModel.IsPdfRenditionAvailable = leafObject.IsPdfRenditionAvailable;
                            }

                            // Set IsSectionLocked and IsSectionOwner to false as default
                            leafNodeModel.IsSectionLocked = false;
                            leafNodeModel.IsSectionOwner = false;
                            if (lockSectionList != null && lockSectionList.Count > 0)
                            {
                                //Check current node is locked
                                var nodeLock = lockSectionList.Where(ls => ls.FolderNodeKey == parentId).FirstOrDefault();
                                if (nodeLock != null)
                                {
                                    leafNodeModel.IsSectionLocked = nodeLock.IsLocked;
                                    leafNodeModel.IsSectionOwner = nodeLock.IsOwner || isHasLockSectionPrivilege;
                                }

                                //If the node doesn't be locked, then check is has parent node locked
                                if (nodeLock == null)
                                {
                                    // Only when the parent is neither Normal nor PlaceHolder does
                                    // the lookup move up to the nearest Normal ancestor folder and
                                    // use that folder's lock.
                                    if (node.ParentNode != null && node.ParentNode.FolderObject != null && node.ParentNode?.FolderObject.FolderType != FolderType.Normal
                                        && node.ParentNode?.FolderObject.FolderType != FolderType.PlaceHolder)
                                    {
                                        // A result of 0 or less means no such ancestor, and the
                                        // leaf stays unlocked.
                                        long parentFolderNormalID = LockSectionBusiness.GetParentNormalFolderID(node.ParentNode.FolderObject);
                                        if (parentFolderNormalID > 0)
                                        {
                                            nodeLock = lockSectionList.Where(ls => ls.FolderNodeKey == parentFolderNormalID).FirstOrDefault();
                                            if (nodeLock != null)
                                            {
                                                leafNodeModel.IsSectionLocked = nodeLock.IsLocked;
                                                leafNodeModel.IsSectionOwner = nodeLock.IsOwner || isHasLockSectionPrivilege;
                                            }
                                        }
                                    }
                                }
                            }

                            // Study and ELNEREN placeholder leaves carry study details. The lookup
                            // result may be null, and then the study fields stay unset.
                            if (leafNodeModel.LeafType == LeafType.Study.ToString() || leafNodeModel.LeafType == LeafType.PlaceHolderELNEREN.ToString())
                            {
                                // Builds the helper for the leaf's submission and then swaps it
                                // for the study object found for this leaf.
                                var elneren = CreateElneren(leafObject.Submission);
                                elneren = elneren.GetElneren(leafObject);
                                if (elneren != null)
                                {
                                    leafNodeModel.StudyName = leafObject.Name;
                                    leafNodeModel.StudyTitle = elneren.Title;
                                    leafNodeModel.StudyId = elneren.StudyID;
                                    leafNodeModel.StudySequence = elneren.NodeGroup.OwnerSubmission.Name;
                                    // The count of leaf nodes under the study's root folder is
                                    // kept as a string.
                                    leafNodeModel.StudyLeafCount = elneren.NodeGroup.RootFolder.GetLeafNodes().Count.ToString();
                                }
                                int leafCount2 = 0;
                                // A study tree node shows no file, comment, operation or group
                                // icons, and always counts as current.
                                if (node is EctdStudyTreeNode)
                                {
                                    leafNodeModel.LinkFileImage = string.Empty;
                                    leafNodeModel.CommentsImage = string.Empty;
                                    leafNodeModel.OperationImage = string.Empty;
                                    leafNodeModel.FileStatusImage = string.Empty;
                                    leafNodeModel.GroupSubmissionImage = string.Empty;
                                    leafNodeModel.FullTitle = node.Text;
                                    leafNodeModel.IsCurrent = true;
                                    if (node.Nodes != null && node.Nodes.Count > 0)
                                    {
                                        if (isRecursive)
                                        {
                                            // Nested study items are loaded without the lock list
                                            // or privilege, so their leaves keep the unlocked
                                            // defaults. Their leaf count in leafCount2 is not
                                            // added to this level's count.
                                            leafNodeModel.Children = GetChildrenDetail(node, ref leafCount2, token, leafNodeModel.Id, checkVersion,
                                                checkPdfRendition);
                                        }
                                    }
                                }
                            }


                            if (node is EctdStudyTreeNode)
                            {
                                leafNodeModel.ElnerenNodeType = (node as EctdStudyTreeNode).ElnerenNodeType;
                            }

                            result.Add(leafNodeModel);
                        }
                    }


                }
                else if (node.Tag is IFolderObject)
                {
                    // hideNodeKey.Item1 holds the hidden folder keys. A hidden folder is skipped
                    // along with its whole subtree.
                    if (hideNodeKey.Item1 == null || !hideNodeKey.Item1.Any(k => k.ToString() == node.ID.ToString()))
                    {
                        using (LogTimerFactory.DMSTimer(Log, $"GetChildren for folder node: {node.Text}"))
                        {
                            IFolderObject folderObject = null;
                            IFolderObject parentFolderObject = null;
                            bool isInNormalFolder = false;
                            bool canHaveTheLeaf = true;

                            // A node's own FolderObject comes first. When it is set, the
                            // CanHaveLeaf rule below reads straight from the Tag.
                            if (node.FolderObject != null)
                            {
                                folderObject = node.FolderObject;
                            }
                            else
                            {
                                folderObject = (IFolderObject)node.Tag;

                                // When the parent node has a folder object, the parent's
                                // CanHaveLeaf is used for a life-cycle folder. Without one, only
                                // PlaceHolderF folders may hold leaves.
                                if (node.ParentNode?.FolderObject != null)
                                {
                                    parentFolderObject = node.ParentNode.FolderObject;
                                    isInNormalFolder = true;
                                }
                                else if (folderObject.Type == FolderType.PlaceHolderF)
                                {
                                    canHaveTheLeaf = true;
                                }
                                else
                                {
                                    canHaveTheLeaf = false;
                                }
                            }

                            // A detached folder is skipped before recursion, so its leaves do not
                            // count, unlike detached leaves.
                            if (isFilterDetach &&
                            (folderObject.Submission != null && folderObject.Submission.IsDetached == 1)
                            )
                            {
                                continue;
                            }

                            var folderNode = Convert2FolderNodeModel(folderObject);
                            if (node.IsLifeCycleFolder)
                            {
                                // Only life-cycle folders use the parent or placeholder rule;
                                // other folders use their own CanHaveLeaf. For example, a
                                // life-cycle folder under a parent with a folder object takes the
                                // parent's value.
                                folderNode.CanHaveLeaf = isInNormalFolder ? parentFolderObject.CanHaveLeaf : (canHaveTheLeaf ? ((ILifeCycleFolder)node.Tag).CanHaveLeaf : false);
                                folderNode.IsCurrent = node.IsCurrentSubmission;
                                folderNode.LifeCycleRelations = GetLifeCycleRelations((node.Tag as LifeCycleFolder));
                            }
                            else
                            {
                                folderNode.CanHaveLeaf = ((IFolderObject)node.Tag).CanHaveLeaf;
                                folderNode.IsCurrent = true;
                                // Init Non-Life Cyle Folder Title
                                folderNode.FullTitle = node.Text;
                            }

                            int leafCount2 = 0;
                            folderNode.Key = node.Key;
                            folderNode.Id = node.ID;
                            if (node is EctdStudyTreeNode)
                            {
                                // ELNEREN study and category folders are shown as plain Normal
                                // folders. Because of that, the lock lookup below looks them up by
                                // their own Id.
                                if (((EctdStudyTreeNode)node)?.ElnerenNodeType == ELNERENNodeType.StudyFolder
                                    || ((EctdStudyTreeNode)node)?.ElnerenNodeType == ELNERENNodeType.CategoryFolder)
                                {
                                    folderNode.IsNodeExtensionFolder = false;
                                    folderNode.FolderType = FolderType.Normal;
                                    folderNode.IsCustomDrawNode = false;
                                }

                            }

                            folderNode.ParentId = parentId;
                            folderNode.IsLeaf = false;
                            if (isRecursive)
                            {
                                // The lock list and privilege are passed on, so nested folders and
                                // leaves follow the same lock rules.
                                folderNode.Children = GetChildrenDetail(node, ref leafCount2, token, folderNode.Id, checkVersion,
                                    checkPdfRendition, lockSectionList: lockSectionList, isHasLockSectionPrivilege: isHasLockSectionPrivilege);
                            }

                            folderNode.LeafCount = leafCount2;
                            leafCount += leafCount2;
                            // A folder whose children have not been initialized is reported as
                            // having leaves, so it can still be expanded later.
                            folderNode.HasLeaf = leafCount2 > 0 || !node.ChildInitialized();
                            // This catches leaves under the folder that add nothing to the count,
                            // such as ELNEREN study-leaf placeholders or study items at deeper
                            // levels.
                            if (!folderNode.HasLeaf & isRecursive && folderNode.Children != null)
                            {
                                folderNode.HasLeaf =
                                    folderNode.Children.Any(child => child is LeafNode || (child is FolderNode && (child as FolderNode).HasLeaf));
                            }

                            // Tells the client whether this node's children were already
                            // initialized in the tree.
                            folderNode.IsLoaded = node.ChildInitialized();
                            folderNode.LockSection = null;
                            if (lockSectionList != null && lockSectionList.Count > 0)
                            {
                                var nodeLock = new LockSection();
                                // Normal, PlaceHolder and PlaceHolderF folders use their own lock
                                // entry. Other folder types use the lock of the nearest Normal
                                // ancestor of the parent node's folder.
                                if (folderNode.FolderType == FolderType.Normal || folderNode.FolderType == FolderType.PlaceHolder || folderNode.FolderType == FolderType.PlaceHolderF)
                                {
                                    nodeLock = lockSectionList.Where(ls => ls.FolderNodeKey == folderNode.Id).FirstOrDefault();

                                }
                                else
                                {
                                    long parentFolderNormalID = LockSectionBusiness.GetParentNormalFolderID(node.ParentNode.FolderObject);
                                    if (parentFolderNormalID > 0)
                                    {
                                        nodeLock = lockSectionList.Where(ls => ls.FolderNodeKey == parentFolderNormalID).FirstOrDefault();
                                    }
                                }

                                // A LockSectionModel is attached only for an entry that is locked
                                // and has a data model. Otherwise LockSection stays null,
                                // replacing the default set by Convert2FolderNodeModel.
                                if (nodeLock != null && nodeLock.DataModel != null && nodeLock.IsLocked)
                                {
                                    folderNode.LockSection = new LockSectionModel(nodeLock);
                                    folderNode.LockSection.IsOwner |= isHasLockSectionPrivilege;
                                }
                                else
                                {
                                    folderNode.LockSection = null;
                                }
                            }

                            // Only folders tagged with the core FolderObject type carry an
                            // outdated flag. All others report false.
                            var treeNodeOutdated = node.Tag as CoreFolderObject;
                            folderNode.OutDated = treeNodeOutdated != null ? treeNodeOutdated.OutDated : false;
                            result.Add(folderNode);


                            // The model is already in the result list, so these ELNEREN fields
                            // still reach the caller.
                            if (node is EctdStudyTreeNode)
                            {
                                var tmp = node as EctdStudyTreeNode;
                                folderNode.ElnerenNodeType = tmp.ElnerenNodeType;
                                folderNode.FileTag = tmp.FileTag;
                                folderNode.SiteId = tmp.SiteID;
                            }
                        }

                    }
                }
                else
                {

                    if (node is EctdStudyTreeNode)
                    {
                        var elnerenNode = ((EctdStudyTreeNode)node).ElnerenNodeType;
                        // An ELNEREN category has no folder object, so a synthetic folder model is
                        // built from the tree node alone.
                        if (elnerenNode == ELNERENNodeType.Category)
                        {
                            var placeHolderNode = new FolderNode();
                            int leafCount2 = 0;
                            placeHolderNode.FullTitle = node.Text;
                            placeHolderNode.Key = node.Key;
                            placeHolderNode.IsLeaf = false;
                            placeHolderNode.IsCurrent = true;
                            placeHolderNode.ParentId = parentId;

                            // The id is not from the ef repository  
                            placeHolderNode.Id = node.ID * 1000;
                            placeHolderNode.ElnerenNodeType = ((EctdStudyTreeNode)node).ElnerenNodeType;
                            if (isRecursive)
                            {
                                // Like other study recursion, this one passes no lock list, so the
                                // leaves under it stay unlocked.
                                placeHolderNode.Children = GetChildrenDetail(node, ref leafCount2, token, placeHolderNode.Id, checkVersion,
                                    checkPdfRendition);
                            }

                            placeHolderNode.LeafCount = leafCount2;
                            // Unlike real folders, there is no uninitialized-children check here.
                            // HasLeaf depends only on counted or loaded leaves.
                            placeHolderNode.HasLeaf = leafCount2 > 0;
                            if (!placeHolderNode.HasLeaf & isRecursive && placeHolderNode.Children != null)
                            {
                                placeHolderNode.HasLeaf =
                                    placeHolderNode.Children.Any(child => child is LeafNode || (child is FolderNode && (child as FolderNode).HasLeaf));
                            }

                            placeHolderNode.IsLoaded = node.ChildInitialized();
                            leafCount += leafCount2;
                            result.Add(placeHolderNode);
                            continue;
                        }
                        else if (elnerenNode == ELNERENNodeType.StudyLeaf)
                        {
                            var placeHolderNode = new LeafNode();

                            placeHolderNode.FullTitle = node.Text;
                            placeHolderNode.Key = node.Key;
                            placeHolderNode.IsLeaf = true;
                            placeHolderNode.IsCurrent = true;
                            placeHolderNode.ParentId = parentId;
                            // ELNEREN leaves always show the category icon and get no lock or study
                            // details.
                            placeHolderNode.FileTypeImage = "ELNERENCategory";

                            // The id avoid to the same with leaf node
                            placeHolderNode.Id = node.ID * 1001;
                            placeHolderNode.ElnerenNodeType = ((EctdStudyTreeNode)node).ElnerenNodeType;
                            result.Add(placeHolderNode);
                        }
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Builds a single model for a life-cycle folder node, with its full subtree loaded. The
        /// Tag is cast directly to IFolderObject and ILifeCycleFolder, so any other tag type throws
        /// InvalidCastException. The subtree's leaf count is added to the caller's leafCount.
        /// </summary>
        public FolderNode ToFolderNodeModel(EctdTreeNode node, ref int leafCount, CancellationToken token, long parentId = 0,
            IList<LockSection> lockSectionList = null)
        {
            var folderNode = Convert2FolderNodeModel((IFolderObject)node.Tag);
            folderNode.CanHaveLeaf = ((ILifeCycleFolder)node.Tag).CanHaveLeaf;
            folderNode.LifeCycleRelations = GetLifeCycleRelations(node.Tag as LifeCycleFolder);
            int leafCount2 = 0;
            folderNode.Key = node.Key;
            folderNode.Id = node.ID;
            folderNode.ParentId = parentId;
            folderNode.IsLeaf = false;
            folderNode.IsCurrent = node.IsCurrentSubmission;
            // The version and PDF rendition indicators come from the user's preference settings
            // rather than from parameters.
            var checkVersion = GetPreferenceSettings.Invoke().EctdShowNewVersionIndicator;
            var checkPdfRendition = GetPreferenceSettings.Invoke().EctdShowPdfRenditionIndicator;
            // isRecursive keeps its default of true, so the whole subtree is built. No lock
            // privilege is passed, so owner flags come from the lock entries alone.
            folderNode.Children = GetChildrenDetail(node, ref leafCount2, token, folderNode.Id, checkVersion, checkPdfRendition, lockSectionList: lockSectionList);
            folderNode.LeafCount = leafCount2;
            folderNode.HasLeaf = leafCount2 > 0 || !node.ChildInitialized();
            folderNode.IsLoaded = node.ChildInitialized();
            leafCount += leafCount2;
            folderNode.LockSection = null;
            if (lockSectionList != null && lockSectionList.Count > 0)
            {
                // Unlike GetChildrenDetail, the folder's own entry is used whether or not it is
                // locked, and no ancestor lookup is done.
                var nodeLock = lockSectionList.Where(ls => ls.FolderNodeKey == folderNode.Id).FirstOrDefault();
                if (nodeLock != null)
                {
                    folderNode.LockSection = new LockSectionModel(nodeLock);
                }
                else
                {
                    nodeLock = null;
                }
            }

            return folderNode;
        }

        /// <summary>
        /// Copies the properties of a folder object into a new FolderNode and returns null for a
        /// null input. Tree-specific fields such as Key, CanHaveLeaf and IsCurrent are left for the
        /// caller to set.
        /// </summary>
        public FolderNode Convert2FolderNodeModel(IFolderObject folderObject)
        {
            if (folderObject == null)
            {
                return null;
            }

            var folderNode = new FolderNode()
            {
                NodeGroupKey = folderObject.NodeGroupKey,
            };
            // The submission key and sequence number are filled only when the folder belongs to a
            // node group.
            if (folderObject.NodeGroup != null)
            {
                folderNode.SubmissionKey = folderObject.NodeGroup.OwnerSubmission.ID;
                folderNode.SequenceNumber = folderObject.NodeGroup.OwnerSubmission.SequenceNumber;
            }

            folderNode.Id = folderObject.ID;
            // A folder with no parent folder gets ParentId 0.
            folderNode.ParentId = folderObject.ParentFolder?.ID ?? 0;
            folderNode.TemplateNodeID = folderObject.TemplateNodeID;
            folderNode.Title = folderObject.Title;
            folderNode.FolderNodeStatus = folderObject.FolderNodeStatus.ToString();
            folderNode.IsPrimaryNodeFolder = folderObject.IsPrimaryFolderNode;
            folderNode.AutoRename = folderObject.AutoRename;
            folderNode.AutoTitle = folderObject.AutoTitle;
            folderNode.ExtendedTitle = folderObject.ExtendedTitle;
            folderNode.FullTitle = folderObject.FullTitle;
            folderNode.Module = folderObject.Module.ToString();
            folderNode.FolderPath = folderObject.LeafPath;
            folderNode.Name = folderObject.Name;
            folderNode.OriginalTitle = folderObject.OriginalTitle;
            folderNode.SectionNumber = folderObject.SectionNumber;
            folderNode.FolderType = folderObject.FolderType;
            folderNode.FolderPath = folderObject.LeafPath;
            folderNode.SortOrder = folderObject.NodeGroup?.DataModel?.SortOrder;
            // Starts with an empty lock model. GetChildrenDetail replaces it with null or with a
            // model for a locked section.
            folderNode.LockSection = new LockSectionModel();

            var regionalInstance = LogicRegionalInstance(folderObject.Submission);
            // The country name is read only for Module 1 folders in a supported region. It uses
            // the metadata property name that the regional logic gives.
            if (regionalInstance != null && regionalInstance.SupportedRegion() && folderObject.Module == Modules.M1)
            {
                var metaDataPropsName = regionalInstance.GetMetadataCountryName();
                folderNode.FolderCountryName = (folderObject.NodeGroup.Properties as MetaDataCollection).GetMetaDataValue(metaDataPropsName);
            }

            // PlaceHolder folders are drawn in the custom blue, and PlaceHolderF folders are
            // marked as node extension folders.
            switch (folderObject.FolderType)
            {
                case FolderType.PlaceHolder:
                    folderNode.IsShowCustomBlueColor = true;
                    break;
                case FolderType.PlaceHolderF:
                    folderNode.IsNodeExtensionFolder = true;
                    break;
            }

            folderNode.Za32 = folderObject.IsZA32RNodeExtensionFolder;
            folderNode.IsCustomDrawNode = folderObject.CustomDraw;
            // A custom-drawn title is split into parts. Parts that start with "$" are replaced
            // with values from the node group's metadata and flagged as custom; all other parts
            // keep their literal text.
            if (folderNode.IsCustomDrawNode)
            {
                folderNode.CustomFolderTitle = new List<CustomFolderTitle>();
                foreach (string s in this.SplitTitle(folderObject))
                {
                    var item = new CustomFolderTitle() { Text = s };
                    if (s.StartsWith("$"))
                    {
                        item.IsCustom = true;
                        item.Text = folderObject.NodeGroup.ReplaceMetadata(s);
                    }

                    folderNode.CustomFolderTitle.Add(item);
                }
            }

            return folderNode;
        }

        /// <summary>
        /// Splits the display title from GetTitle using the node group's title-splitting rules.
        /// </summary>
        private ICollection SplitTitle(IFolderObject currentFolder)
        {
            var title = GetTitle(currentFolder);
            return currentFolder.NodeGroup.SplitTitle(title);
        }

        /// <summary>
        /// Returns the alternate title's resource text when the resource service has that key, and
        /// otherwise the folder's Title.
        /// </summary>
        private string GetTitle(IFolderObject currentFolder)
        {
            var title = currentFolder.Title;
            if (currentFolder.AlternateTitle != null && ServiceHelper.Invoke().ResourceService.HasResource(currentFolder.AlternateTitle))
            {
                try
                {
                    title = ServiceHelper.Invoke().ResourceService.GetString(currentFolder.AlternateTitle);
                }
                catch (Exception ex)
                {
                    // If reading the resource fails, the error is logged and the plain Title is
                    // kept, so building the tree does not stop.
                    ApplicationExplorer.Log.Error("GetTitle throw exception", ex);
                }
            }

            return title;
        }
    }
}
