/*
 * Builds and rebuilds a display tree over eCTD folder and leaf objects for a selected submission.
 * Initialize stores the wrapped object in Tag and computes Text. Refresh and RefreshAsync then
 * clear Nodes and build one child per item from GetSortedChildren, recursing into sub-folders, so
 * Tag must be set before either is called. Child nodes come from injected factories, and
 * RefreshAsync builds children on pool threads, so adds to the shared Nodes list happen under a
 * lock on that list. Leaves of the Elneren or ScEdit type also add study nodes beside them, which
 * group the study's document-content leaves by file tag and site.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Comparers;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Logic;
using VELTATIA.TRS.Common.ELNEREN.Base.Logic.Helper;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.API.Core.Resources;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using log4net;
using Microsoft.Extensions.Localization;
using Unity;
using ILifeCycleFolder = VELTATIA.TRS.Common.Core.Interface.ILifeCycleFolder;
using LogManager = log4net.LogManager;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Tree node over one INodeObject. Unity fills the [Dependency] properties; child nodes come
    /// from those factories, so they get the same injections. Dispose releases only these
    /// references.
    /// </summary>
    public class EctdTreeNode : IDisposable
    {
        /// <summary>
        /// Logger named after the declaring type. It is used for failed title localization and for
        /// study nodes that could not be built.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod()!.DeclaringType);
        
        [Dependency]
        public Func<IStringLocalizer<CommonResource>> GetLocalizer { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }

        /// <summary>
        /// Factory for every child folder or leaf node, so each child is wired like its parent.
        /// </summary>
        [Dependency]
        public Func<EctdTreeNode> CreateEctdTreeNode { get; set; }

        [Dependency]
        public IServiceHelper ServiceHelper { get; set; }

        /// <summary>
        /// according to ExportPlanTestDuration test ,it won't create study instance when export document, it is perfomance.
        /// </summary>
        [Dependency]
        public Lazy<ElnerenUtility> GetElnerenUtility { get; set; }

        /// <summary>
        /// Factory for study-related nodes; the ELNERENNodeType argument picks the kind: study
        /// info, identifier, file tag, site or leaf content.
        /// </summary>
        [Dependency]
        public Func<ELNERENNodeType, EctdStudyTreeNode> GetEctdStudyTreeNode { get; set; }

        /// <summary>
        /// Backing list, created lazily by the Nodes getter. Locks elsewhere use this list instance
        /// as their monitor.
        /// </summary>
        private IList<EctdTreeNode> _nodes;

        /// <summary>
        /// Set by the parent while it builds its children; it stays null on the root node. Children
        /// copied up from a hidden folder still point to that hidden folder.
        /// </summary>
        public EctdTreeNode ParentNode;
        /// <summary>
        /// this is folder or leaf,
        /// </summary>
        public object Tag { get; set; }
        /// <summary>
        /// it like F123456(F+folderid),1234567(leafid)
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// folder or leaf id
        /// </summary>
        public long ID { get; set; }
        /// <summary>
        /// Node name
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// this index is leaf display order
        /// </summary>
        public int? Index { get; set; }
        /// <summary>
        /// this is two lever tree node, one is folder node, another is leaf node
        /// </summary>
        public IList<EctdTreeNode> Nodes
        {
            // Lazy creation is not locked. Refresh and RefreshAsync call Nodes.Clear() before any
            // concurrent work, so the list exists before the worker tasks touch it.
            get
            {
                if (_nodes == null)
                {
                    _nodes = new List<EctdTreeNode>();
                }

                return _nodes;
            }

            set => _nodes = value;
        }

        public bool IsCurrentSubmission { get; set; }

        /// <summary>
        /// only if the Tag is foldernode
        /// </summary>
        public IFolderObject FolderObject
        {
            // Resolves the folder version for the stored submission. It returns null when Tag is
            // not a folder or when no submission was passed to Initialize.
            get
            {
                if (!(Tag is IFolderObject folder)) return null;
                if (_currentSubmission == null) return null;
                return folder.GetCurrentFolder(_currentSubmission);
            }
        }

        /// <summary>
        /// True only when Tag is a lifecycle folder. Only such folders can report dependent leafs,
        /// delete leafs or partial loading.
        /// </summary>
        public bool IsLifeCycleFolder => Tag is VELTATIA.TRS.Common.Core.Interface.ILifeCycleFolder;

        /// <summary>
        /// only if the Tag is leafnode
        /// </summary>
        public ILeafObject LeafObject
        {
            get { return Tag as ILeafObject; }
        }

        /// <summary>
        /// Virtual, so derived node types can decide differently what counts as a leaf.
        /// </summary>
        public virtual bool IsLeaf => Tag is ILeafObject;

        private ISubmission _currentSubmission;
        /// <summary>
        /// Read-only. Only the Initialize overload that takes a submission sets it; the other
        /// overload leaves it null.
        /// </summary>
        public ISubmission CurrentSubmission
        {
            get { return _currentSubmission; }
        }

        /// <summary>
        /// A leaf checks its own status. Any other node falls back to FolderObject, so a folder
        /// node needs a submission from Initialize for this to yield a value.
        /// </summary>
        public bool IsUnlocked
        {
            get
            {
                if (IsLeaf)
                    return LeafObject.LeafNodeStatus == LeafStatus.Open;
                
                return FolderObject.FolderNodeStatus == FolderStatus.Open;
            }
        }

        /// <summary>
        /// Applies only to a leaf node whose parent node wraps a lifecycle folder. It asks that
        /// folder which leafs depend on this leaf.
        /// </summary>
        public bool HasDependentLeafs
        {
            get
            {
                if (ParentNode == null || LeafObject == null)
                    return false;

                if (!(ParentNode.Tag is ILifeCycleFolder parentFolder))
                    return false;

                var dependentLeafs = parentFolder.GetDependentLeafs(LeafObject);
                return dependentLeafs.Count > 0;
            }
        }

        /// <summary>
        /// Finds the ICH package for a DTD version. It returns null when the package is not a
        /// client package or its DTD is not a ClientIchDtd.
        /// </summary>
        protected FrameworkCommon ICHFrameworkCommonLogic(string ichDtdVersion)
        {
            var clientIchPackage = TrsApplication().FindIchMefPackage(ichDtdVersion) as IClientMefPackage;
            return (clientIchPackage?.EctdIchDtd as ClientIchDtd)?.ICHFrameworkCommonLogic;
        }

        /// <summary>
        /// get leaf name
        /// </summary>
        /// <param name="text"></param>
        /// <param name="leaf"></param>
        public string GetDisplayNameText(ILeafObject leaf, string text)
        {
            // Explicit text wins over everything. Otherwise the leaf name is used, and only a
            // deleted leaf with an empty name falls back further. Example: text "", Name "",
            // Operation Delete, no NullValueNameText setting gives DefaultDeletedLeafTitle. A
            // non-deleted leaf with an empty name returns that empty name.
            if (!text.IsNullOrEmpty())
                return text;
            if (leaf == null)
                return null;
            text = leaf.Name;
            //if there is no file name, we need display the ‘ NullValueNameText ’ from config file.
            if (text.IsNullOrEmpty() && leaf.Operation == Operation.Delete)
            {
                // The app setting is read on every call. When it is missing, the indexer gives
                // null and the leaf's default title is used.
                var nullText = System.Configuration.ConfigurationManager.AppSettings["NullValueNameText"];
                text = nullText ?? leaf.DefaultDeletedLeafTitle;
            }

            return text;
        }

        /// <summary>
        /// A call with a bool as its second argument binds here, not to the submission overload.
        /// GetLeafNode calls it that way, so leaf nodes carry no current submission.
        /// </summary>
        public void Initialize(INodeObject node, bool showCustomFolder)
        {
            Initialize(node, null, showCustomFolder);

            if (node is ILifeCycleFolder
            )
                ((ILifeCycleFolder)node).CurrentSubmission = null;
        }

        /// <summary>
        /// The submission is also written into a lifecycle folder, which changes state on the
        /// shared folder object that other nodes may see.
        /// </summary>
        public void Initialize(INodeObject node, ISubmission selectedSubmission, bool showCustomFolder = false)
        {
            _currentSubmission = selectedSubmission;
            if (node is ILifeCycleFolder)
            {
                ((ILifeCycleFolder)node).CurrentSubmission = selectedSubmission;
            }

            // Tag must be assigned before RefreshNodeText, which reads it to pick the leaf or
            // folder branch.
            Tag = node;
            RefreshNodeText(showCustomFolder);
        }

        /// <summary>
        /// Recomputes Text from Tag. Nodes that are neither leaf nor folder, including study nodes
        /// whose Tag is an IElneren, keep their current Text.
        /// </summary>
        public void RefreshNodeText(bool showCustomFolder = false)
        {
            var node = Tag as INodeObject;

            if (node is ILeafObject)
            {
                var leaf = node as ILeafObject;
                var parentFolder = leaf.ParentFolder;
                var showText = leaf.Name;

                // Unless custom folders are shown, the titles of consecutive custom ancestors are
                // prefixed to the name. The walk stops at the first non-custom or null parent.
                // Example: leaf "a.pdf" in custom "X" inside custom "Y" inside a normal folder
                // gives "Y/X/a.pdf".
                while (!showCustomFolder && parentFolder is { FolderType: FolderType.Custom })
                {
                    showText = parentFolder.NodeGroup.ReplaceMetadata(parentFolder.Title) + "/" + showText;
                    parentFolder = parentFolder.ParentFolder;
                }
                
                Text = GetDisplayNameText(leaf, showText);
            }
            else if (node is IFolderObject)
            {
                var folder = node as IFolderObject;
                // Falls back to the null-submission version when the selected submission has none.
                // If both are null, Text stays as it was.
                var currentFolder = folder.GetCurrentFolder(_currentSubmission);

                if (currentFolder == null)
                    currentFolder = folder.GetCurrentFolder(null);

                if (currentFolder != null)
                {
                    string text = "";
                    // Restores Title from OriginalTitle on the shared folder object before using
                    // it, so an altered Title does not carry into the display text.
                    if (currentFolder.OriginalTitle != null)
                        currentFolder.Title = currentFolder.OriginalTitle;
                    if (currentFolder.Title != null)
                        text = currentFolder.Title;

                    Text = currentFolder.NodeGroup.ReplaceMetadata(text);
                    // The localizer lookup runs outside the try. Only a failure in metadata
                    // replacement of the localized text is caught, and then the plain title text
                    // set above stays.
                    string localizerText = currentFolder.AlternateTitle != null ? (string)GetLocalizer()[currentFolder.AlternateTitle] : null;
                    if (currentFolder.AlternateTitle != null && localizerText != null && currentFolder.AlternateTitle != null && localizerText != null)
                    {
                        try
                        {
                            Text = currentFolder.NodeGroup.ReplaceMetadata(localizerText);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("RefreshNodeText throw exception", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Synchronous rebuild. A leaf node ends up with no children. Each sub-folder is refreshed
        /// recursively inside GetFolderNode, so the whole subtree is built depth-first. Items that
        /// are neither leaf nor folder are skipped. Index stays null on this path.
        /// </summary>
        public virtual void Refresh(ISubmission selectedSubmission, bool showCustomFolder = false)
        {
            Nodes.Clear();
            var folder = Tag as IFolderObject;
            if (folder == null)
                return;

            var list = folder.GetSortedChildren(showCustomFolder, selectedSubmission);
            foreach (INodeObject node in list)
            {
                if (node is ILeafObject)
                {
                    GetLeafNode(selectedSubmission, node, showCustomFolder);
                }
                else if (node is IFolderObject)
                {
                    GetFolderNode(selectedSubmission, node, showCustomFolder);
                }
            }
        }

        /// <summary>
        /// Index is null on the synchronous path and the sorted position on the asynchronous one. A
        /// leaf and a selected submission that both lack a submission count as a match, because
        /// null equals null.
        /// </summary>
        private void GetLeafNode(ISubmission selectedSubmission, INodeObject node, bool showCustomFolder, int? index = null)
        {
            var leaf = node as ILeafObject;

            var isSelectedSubmission = leaf.Submission?.ID == selectedSubmission?.ID;
            var newNode = CreateEctdTreeNode();
            newNode.Index = index;
            
            newNode.Initialize(leaf, showCustomFolder);
            // Initialize has already computed Text once; this call computes it again with the same
            // flag.
            newNode.RefreshNodeText(showCustomFolder);
            

            newNode.IsCurrentSubmission = isSelectedSubmission;

            newNode.ParentNode = this;
            // Leaf keys are the bare decimal ID, while folder keys carry an "F" prefix. For
            // example, leaf 1234567 gives "1234567".
            newNode.Key = leaf.ID.ToString();
            newNode.ID = leaf.ID;
            // Runs on this node, not on the new child, so study nodes become siblings of the leaf.
            // Their submission checks use this node's submission.
            CreateStudyNode(leaf);
            // RefreshAsync may run several GetLeafNode and GetFolderNodeAsync calls at once on the
            // same parent, so the add is locked.
            lock (Nodes)
            {
                Nodes.Add(newNode);
            }
        }

        /// <summary>
        /// Builds one sub-folder node and its whole subtree. The node is added itself only when the
        /// folder is visible. For a hidden folder, its built children are copied into this node
        /// instead.
        /// </summary>
        private void GetFolderNode(ISubmission selectedSubmission, INodeObject node, bool showCustomFolder)
        {
            var subfolder = node as IFolderObject;
            var folder = subfolder.GetCurrentFolder(selectedSubmission);
            //if subfolder not have status = ready leaf, it will return null, in this time need load status open leaf
            if (folder == null)
                folder = subfolder.GetCurrentFolder(null);

            // In non-advanced ICH templates, appendix-metadata folders produce no node at all, and
            // neither does anything beneath them. A missing ICH package skips this check.
            if (folder.NodeGroup.Template.Category == "ICH")
            {
                var ichEngine = ICHFrameworkCommonLogic(folder.NodeGroup.Template.Version);
                if (ichEngine != null)
                {
                    var template = folder.NodeGroup.Template;
                    if (!ichEngine.IsAdvancedTemplate(template) &&
                        ichEngine.IsAppendixMetadata(folder.NodeGroup))
                    {
                        return;
                    }
                }
            }
            var isSelectedSubmission = folder.Submission?.ID == selectedSubmission?.ID;
            var newNode = CreateEctdTreeNode();
            newNode.Initialize(subfolder, selectedSubmission, showCustomFolder);
            newNode.IsCurrentSubmission = isSelectedSubmission;
            newNode.ParentNode = this;
            // The child's subtree is built before visibility is checked, because a hidden folder
            // still needs its children for the copy below.
            newNode.Refresh(selectedSubmission, showCustomFolder);

            if (subfolder.Visible)
            {
                lock (Nodes)
                {
                    Nodes.Add(newNode);
                }

                folder = subfolder.GetCurrentFolder(selectedSubmission);
                if (folder == null)
                    folder = subfolder.GetCurrentFolder(null);

                // The key and ID come from the resolved version, not from the subfolder object.
                // For example, version ID 42 gives key "F42".
                newNode.Key = "F" + folder.ID;
                newNode.ID = folder.ID;
            }
            else
            {
                lock (Nodes)
                {
                    // The copied children keep their ParentNode pointing at the hidden folder
                    // node, and they are not re-keyed.
                    foreach (var itemNode in newNode.Nodes)
                    {
                        this.Nodes.Add(itemNode);
                    }
                }
            }
        }

        /// <summary>
        /// It determines whether all leaf and folder nodes have been loaded
        /// </summary>
        /// <returns></returns>
        public bool ChildInitialized()
        {
            // Both checks only look at lifecycle-folder flags. Other tags report true.
            return this.LeafNodeInitialized() && this.SubFolderInitialized();
        }

        /// <summary>
        /// It determines whether all leaf nodes have been loaded
        /// </summary>
        /// <returns></returns>
        public bool LeafNodeInitialized()
        {
            // Leaves, plain folders and a null Tag all report true. Only a lifecycle folder whose
            // leaf nodes are not yet loaded reports false.
            if (this.Tag is VELTATIA.TRS.Common.Core.Interface.ILifeCycleFolder this_folder && !this_folder.LeafNodeInitialized)
                return false;
            return true;
        }

        /// <summary>
        /// It determines whether all folder nodes have been loaded
        /// </summary>
        /// <returns></returns>
        public bool SubFolderInitialized()
        {
            // Same rule as LeafNodeInitialized, but for the folder's sub-folder loading flag.
            if (this.Tag is VELTATIA.TRS.Common.Core.Interface.ILifeCycleFolder this_folder && !this_folder.SubFolderInitialized)
                return false;
            return true;
        }

        /// <summary>
        /// Judge If all leaf and folder nodes have been loaded
        /// </summary>
        /// <param name="bRecursive"></param>
        /// <returns></returns>
        public bool ChildInitialized(bool bRecursive)
        {
            // Checks this node first, then goes depth-first through the children. It stops at the
            // first node that reports false.
            if (!ChildInitialized())
                return false;
            if (bRecursive)
            {
                foreach (EctdTreeNode child_node in this.Nodes)
                {
                    if (!child_node.ChildInitialized(bRecursive)) return false;
                }
            }

            return true;
        }

        public void CreateStudyNode(ILeafObject leaf)
        {
            // Only Elneren and ScEdit leaves create study nodes. Every other leaf type leaves the
            // tree unchanged.
            if (leaf.LeafType == LeafType.Elneren ||
                leaf.LeafType == LeafType.ScEdit)//not elneren nor sc-edit return
            {
                var cElneren = ElnerenLogic(leaf.Submission.ElnerenVersion);
                var elneren = cElneren?.GetElneren(leaf);

                if (elneren == null)
                {
                    Log.Error("The system can not create Study Node!");
                    return;
                }
                var list = new LeafObjectCollection();
                // Collects every leaf under the study's root folder and orders them by lifecycle
                // origin. This list becomes the document-content entries merged into the study
                // node.
                list.AddRange(elneren.NodeGroup.RootFolder.GetLeafNodes());
                var comparer = new LeafElnerenLifeCycleOriginComparer { ElnerenUtility = GetElnerenUtility.Value };
                list.Sort(comparer);
                comparer = null;
                // GetStudyNode and the inner block lock the same list again. Monitor locks are
                // re-entrant on one thread, so this does not deadlock. The lock also keeps
                // concurrent leaf tasks from each creating a study node for the same study.
                lock (this.Nodes)
                {
                var studyNode = GetStudyNode(elneren);
                //if not found, we would create the study node
                if (studyNode == null)
                {
                    studyNode = GetEctdStudyTreeNode(ELNERENNodeType.StudyInfo);
                    studyNode.Tag = elneren.StudyLeaf;
                    // Study node keys use "STN" plus the study leaf ID. For example, leaf 88 gives
                    // "STN88", which keeps them apart from plain leaf keys.
                    studyNode.Key = "STN" + elneren.StudyLeaf.ID;
                    studyNode.ID = elneren.StudyLeaf.ID;
                    studyNode.ParentNode = this;

                    lock (this.Nodes)
                    {
                        this.Nodes.Add(studyNode);
                    }
                }
                else if (_currentSubmission != null && leaf.Submission.ID == _currentSubmission.ID)
                {
                    studyNode.Tag = elneren.StudyLeaf;
                    studyNode.Key = "STN" + elneren.StudyLeaf.ID;
                    studyNode.ID = elneren.StudyLeaf.ID;
                }
                CreateMergedStudy(leaf, studyNode, list);
                }
            }
        }

        /// <summary>
        /// Returns null when no client package exists for the version. If every DTD is outdated,
        /// the fallback version is null and the lookup runs with null.
        /// </summary>
        private IElneren ElnerenLogic(string elnerenVersion)
        {

            if (string.IsNullOrEmpty(elnerenVersion))
            {
                // When the submission has no ELNEREN version, the first DTD not marked as outdated is
                // used.
                elnerenVersion = TrsApplication().ElnerenDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.ElnerenDTDVersion;
            }

            var clientElnerenPackage = TrsApplication().FindElnerenMefPackage(elnerenVersion) as VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage;

            return clientElnerenPackage?.EctdElnerenDtd?.ElnerenLogic();
        }

        /// <summary>
        /// Scans only the direct children that are study nodes with a Tag. The first match is
        /// returned, or null if none matches.
        /// </summary>
        private EctdStudyTreeNode GetStudyNode(IElneren currentElneren)
        {
            lock (Nodes)
            {
                var nextElnerenStudyID = currentElneren.StudyID;
                foreach (var node in Nodes)
                {
                    if (node is EctdStudyTreeNode studyNode)
                    {
                        if (studyNode.Tag != null)
                        {
                            var studyLeaf = studyNode.Tag as ILeafObject;
                            var elneren = currentElneren.GetElneren(studyLeaf);
                            // A node matches when its study ID equals the new one, or when its
                            // study leaf is the one the new study leaf modifies. The second rule
                            // lets a lifecycle replacement merge into the existing node.
                            if (StringHelper.Equals(elneren.StudyID, nextElnerenStudyID, true, true, true) ||
                                StringHelper.Equals(elneren.StudyLeaf.LeafID, currentElneren.StudyLeaf.ModifiedFileID, true, true, true))
                            {
                                return studyNode;
                            }
                        }
                    }
                }

                return null;
            }
        }
        /// <summary>
        /// only for 3.0 for new study description node
        /// </summary>
        /// <param name="studyNode"></param>
        /// <param name="elneren"></param>
        /// <returns></returns>
        private EctdStudyTreeNode GetStudyDescriptionNode(EctdStudyTreeNode studyNode, IElneren elneren)
        {
            // Looks among the study node's children for one titled "Study Description" whose Tag
            // is an IElneren. It uses the same study-ID or modified-file rule as GetStudyNode.
            foreach (EctdStudyTreeNode node in studyNode.Nodes)
            {
                if (StringHelper.Equals(node.Text, "Study Description", true, true, true))
                {
                    if (node.Tag != null)
                    {
                        var studyLeaf =node.Tag as IElneren;
                        if (StringHelper.Equals(studyLeaf.StudyID, elneren.StudyID, true, true, true) ||
                            StringHelper.Equals(studyLeaf.StudyLeaf.LeafID, elneren.StudyLeaf.ModifiedFileID, true, true, true))
                        {
                            return node;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Fills a study node with a description subtree and one content node per referenced
        /// document. The IElneren is taken from the study node's Tag, which can be a newer study
        /// leaf than the studyLeaf argument.
        /// </summary>
        private void CreateMergedStudy(ILeafObject studyLeaf, EctdStudyTreeNode studyNode, LeafObjectCollection docContentLeafs)
        {
            var l = studyNode.Tag as ILeafObject;
            var elneren = this.ElnerenLogic(l.Submission.ElnerenVersion)?.GetElneren(l);
            if (elneren == null)
            {
                Log.Error("The system can not merge Study and Leaf!");
                return;
            }
            var studyDescNode = GetStudyDescriptionNode(studyNode, elneren);
            if (studyDescNode == null)
            {
                studyDescNode = GetEctdStudyTreeNode( ELNERENNodeType.StudyInfo);
                studyDescNode.Text = "Study Description";
                studyDescNode.Tag = elneren;
                // Description keys use "STD" plus the study leaf ID, so they never clash with the
                // "STN" key of their parent study node.
                studyDescNode.Key = "STD" + elneren.StudyLeaf.ID;
                studyDescNode.ID = elneren.StudyLeaf.ID;
                studyNode.Nodes.Add(studyDescNode);
                studyDescNode.ParentNode = studyNode;
            }
            else
            {
                // An existing description node is repointed only for the current submission,
                // mirroring the study node rule in CreateStudyNode.
                if (_currentSubmission != null && l.Submission.ID == _currentSubmission.ID)
                {
                    studyDescNode.Tag = elneren;
                    studyDescNode.Key = "STD" + elneren.StudyLeaf.ID;
                    studyDescNode.ID = elneren.StudyLeaf.ID;
                    studyDescNode.ParentNode = studyNode;
                }
            }
            // Runs on every merge. The identifier children are cleared and rebuilt, and the parent
            // study node's Text is rewritten.
            CreateIdentifierNodes(studyDescNode);

            // Used only as a set of keys seen during this call, with null values, so each document
            // gets at most one content node. Example: two content leaves that both reference leaf
            // 7 share "TOC7", and the second is skipped.
            var list = new SortedList();
            foreach (ILeafObject docContentLeaf in docContentLeafs)
            {
                string strKey;
                EctdStudyTreeNode parentNode = null;
                var newNode = GetEctdStudyTreeNode(ELNERENNodeType.LeafContent);

                // A content leaf without a reference leaf is keyed by its own ID. Only its key is
                // recorded here; the placement step below acts only on leaves that have a
                // reference leaf.
                if (docContentLeaf.ReferenceLeaf == null)
                {
                    strKey = "TOC" + docContentLeaf.ID;
                    if (list.ContainsKey(strKey))
                        continue;

                    newNode.Text = "Delete";
                    newNode.Tag = docContentLeaf;

                    newNode.Key = "TOC" + docContentLeaf.ID;
                    newNode.ID = docContentLeaf.ID;
                    list.Add(strKey, null);
                }
                else
                {
                    strKey = "TOC" + docContentLeaf.ReferenceLeaf.ID; // "TOC" to distinguish between Toc Leaf id and Leaf Items
                    if (list.ContainsKey(strKey))
                        continue;

                    newNode.Text = docContentLeaf.ReferenceLeaf.Name;
                    newNode.Tag = docContentLeaf.ReferenceLeaf;

                    // Tag holds the referenced document, while DocContentLeaf keeps the content
                    // leaf that points at it.
                    newNode.DocContentLeaf = docContentLeaf;

                    newNode.Key = "TOC" + docContentLeaf.ReferenceLeaf.ID; // "TOC" to distinguish between Toc Leaf id and Leaf Items to Avoid changing to another toc leafid
                    newNode.ID = docContentLeaf.ReferenceLeaf.ID;
                    if (_currentSubmission != null && docContentLeaf.Submission.ID == _currentSubmission.ID)
                    {
                        newNode.IsCurrentSubmission = true;
                    }
                    list.Add(strKey, null);
                }

                // parentNode is still null here, so this block places every referenced document
                // under its file-tag or site node.
                if (parentNode == null && docContentLeaf.ReferenceLeaf != null)
                {
                    parentNode = GetParentNode(studyLeaf, docContentLeaf, studyNode);

                    var lifecycleNode = GetLifeCycledLeafNode(docContentLeaf, parentNode);

                    if (lifecycleNode != null)
                    {
                        // If a sibling is the leaf this document modifies, the new node goes right
                        // after it. Example: a match at index 2 is inserted at 3; with no match it
                        // is appended.
                        var insertAt = parentNode.Nodes.IndexOf(lifecycleNode);
                        parentNode.Nodes.Insert(insertAt + 1, newNode);
                    }
                    else
                    {
                        parentNode.Nodes.Add(newNode);
                    }
                }
            }
        }

        private EctdStudyTreeNode GetLifeCycledLeafNode(ILeafObject docContentLeaf, EctdStudyTreeNode parentNode)
        {
            EctdStudyTreeNode lifecycleNode = null;

            // Matches on the ModifiedFileID of the referenced leaf, meaning the node that this
            // version replaces.
            var modifiedFileId = docContentLeaf.ReferenceLeaf.ModifiedFileID;

            lifecycleNode = GetLifeCycledLeafNode(parentNode, modifiedFileId);

            return lifecycleNode;
        }

        /// <summary>
        /// Builds a detached content node, which is not added to any parent. It is built only when
        /// this node wraps a lifecycle folder whose delete leaf for the same lifecycle origin
        /// modifies the referenced leaf. Otherwise it returns null.
        /// </summary>
        private EctdStudyTreeNode GetLifecycleDeletedNode(ILeafObject docContentLeaf, EctdStudyTreeNode parentNode)
        {
            EctdStudyTreeNode lifecycleDeletedNode = null;

            var lifecycleOrigin = docContentLeaf.ReferenceLeaf.LifeCycleOrigin;

            if (Tag is ILifeCycleFolder parentFolder)
            {
                var deleteLeaf = parentFolder.GetDeleteLeaf(lifecycleOrigin);
                if (deleteLeaf != null)
                {
                    if (StringHelper.Equals(deleteLeaf.ModifiedFileID, docContentLeaf.ReferenceLeaf.LeafID, true, true, true))
                    {
                        var newNode = GetEctdStudyTreeNode(ELNERENNodeType.LeafContent);
                        var text = GetDisplayNameText(deleteLeaf, deleteLeaf.Name);
                        newNode.Text = text;
                        newNode.Tag = deleteLeaf;
                        newNode.DocContentLeaf = null;
                        newNode.Key = "TOC" + deleteLeaf.ID;
                        newNode.ID = deleteLeaf.ID;
                        return newNode;
                    }
                }
            }

            return lifecycleDeletedNode;
        }

        private EctdStudyTreeNode GetLifeCycledLeafNode(EctdStudyTreeNode parentNode, string modifiedFileId)
        {
            // The ID is lower-cased before lookup, so ChildLeafTable entries match only when they
            // are keyed in lower case.
            var modifiedFileIdLowerCase = modifiedFileId.ToLower();
            if (parentNode.ChildLeafTable.ContainsKey(modifiedFileIdLowerCase))
            {
                return parentNode.ChildLeafTable[modifiedFileIdLowerCase] as EctdStudyTreeNode;
            }

            return null;
        }

        private void CreateIdentifierNodes(EctdStudyTreeNode studyDescNode)
        {
            // Children are cleared first, so a Tag that is not an IElneren leaves the description
            // node empty.
            studyDescNode.Nodes.Clear();

            var elneren = studyDescNode.Tag as IElneren;

            if (elneren == null) return;

            // Renames the parent study node. Example: Title "Tox" and StudyID "S1" give "Tox
            // [Study ID: S1]".
            studyDescNode.ParentNode.Text = elneren.Title + " [Study ID: " + elneren.StudyID + "]";

            {
                var node = GetEctdStudyTreeNode(ELNERENNodeType.Identifier);
                // The title identifier is added every time, with key "SI1" plus the study leaf ID.
                node.Text = "Title:" + elneren.Title;
                node.Key = "SI1" + elneren.StudyLeaf.ID;
                node.ID = elneren.StudyLeaf.ID;
                studyDescNode.Nodes.Add(node);

                // The as-cast yields null if the categories are another collection type. These
                // lookups need an ElnerenCategoryCollection.
                var categories = elneren.ElnerenCategories as ElnerenCategoryCollection;
                var sCategory = categories.GetCategory("Species");
                var aCategory = categories.GetCategory("Route-Of-Admin");
                var cCategory = categories.GetCategory("Type-Of-Control");
                var dCategory = categories.GetCategory("Duration");

                EctdStudyTreeNode subNode = null;
                // Each non-empty category adds one node in a fixed order, Species, Route Of Admin,
                // Type Of Control, Duration, with keys "SI2" to "SI5". The keys stay distinct
                // under one study leaf even though they share its ID.
                if (!sCategory.IsNullOrEmpty())
                {
                    subNode = GetEctdStudyTreeNode(ELNERENNodeType.Identifier);
                    subNode.Text = "Species:" + sCategory;
                    subNode.Key = "SI2" + elneren.StudyLeaf.ID;
                    subNode.ID = elneren.StudyLeaf.ID;
                    studyDescNode.Nodes.Add(subNode);
                }

                if (!aCategory.IsNullOrEmpty())
                {
                    subNode = GetEctdStudyTreeNode(ELNERENNodeType.Identifier);
                    subNode.Text = "Route Of Admin:" + aCategory;
                    subNode.Key = "SI3" + elneren.StudyLeaf.ID;
                    subNode.ID = elneren.StudyLeaf.ID;
                    studyDescNode.Nodes.Add(subNode);
                }

                if (!cCategory.IsNullOrEmpty())
                {
                    subNode = GetEctdStudyTreeNode(ELNERENNodeType.Identifier);
                    subNode.Text = "Type Of Control:" + cCategory;
                    subNode.Key = "SI4" + elneren.StudyLeaf.ID;
                    subNode.ID = elneren.StudyLeaf.ID;
                    studyDescNode.Nodes.Add(subNode);
                }

                if (!dCategory.IsNullOrEmpty())
                {
                    subNode = GetEctdStudyTreeNode(ELNERENNodeType.Identifier);
                    subNode.Text = "Duration:" + dCategory;
                    subNode.Key = "SI5" + elneren.StudyLeaf.ID;
                    subNode.ID = elneren.StudyLeaf.ID;
                    studyDescNode.Nodes.Add(subNode);
                }
            }
        }

        /// <summary>
        /// With only a file tag, it returns the first direct child whose FileTag matches. With a
        /// site ID, it searches the site children of the matching file-tag nodes for that SiteID.
        /// With both empty, it returns null.
        /// </summary>
        private EctdStudyTreeNode GetFileTagNode(EctdStudyTreeNode studyNode, string fileTag, string siteId)
        {
            foreach (EctdStudyTreeNode node in studyNode.Nodes)
            {
                if (!fileTag.IsNullOrEmpty() && siteId.IsNullOrEmpty())
                {
                    if (StringHelper.Equals(node.FileTag, fileTag, true, true, true))
                    {
                        return node;
                    }
                }
                else if (!siteId.IsNullOrEmpty() && StringHelper.Equals(node.FileTag, fileTag, true, true, true))
                {
                    foreach (EctdStudyTreeNode child in node.Nodes)
                    {
                        if (StringHelper.Equals(child.SiteID, siteId, true, true, true))
                        {
                            return child;
                        }
                    }
                }
            }

            return null;
        }

        private EctdStudyTreeNode GetParentNode(ILeafObject studyLeaf, ILeafObject docContentLeaf, EctdStudyTreeNode studyNode)
        {
            // A null FileTag or SiteId concatenates as empty, so null and "" give the same key.
            var strKey = docContentLeaf.FileTag + "," + docContentLeaf.SiteId;
            var fileTagNode = GetFileTagNode(studyNode, docContentLeaf.FileTag, docContentLeaf.SiteId);

            if (fileTagNode == null)
            {
                // Neither a file tag nor a site: the document sits directly under the study node.
                if (strKey == ",")
                {
                    fileTagNode = studyNode;
                }
                else if (strKey.StartsWith(",") || strKey.EndsWith(","))
                {
                    // Site only (key ",S") creates a site node keyed "SSI" plus the content leaf
                    // ID. File tag only (key "T,") creates a file-tag node keyed "SFT" plus that
                    // ID, titled with the file tag description.
                    if (strKey.StartsWith(","))
                    {
                        fileTagNode = GetEctdStudyTreeNode(ELNERENNodeType.Site);
                        fileTagNode.Text = docContentLeaf.SiteId;
                        fileTagNode.SiteID = docContentLeaf.SiteId;
                        fileTagNode.Key = "SSI" + docContentLeaf.ID;
                        fileTagNode.ID = docContentLeaf.ID;
                    }
                    else
                    {
                        fileTagNode = GetEctdStudyTreeNode(ELNERENNodeType.FileTag);
                        fileTagNode.Text = this.GetElnerenUtility.Value.GetFileTagDescription(docContentLeaf.FileTag);
                        fileTagNode.FileTag = docContentLeaf.FileTag;
                        fileTagNode.Key = "SFT" + docContentLeaf.ID;
                        fileTagNode.ID = docContentLeaf.ID;
                    }

                    // The new grouping node's Tag is the study leaf's folder, not a leaf, and it
                    // is added directly under the study node.
                    fileTagNode.Tag = studyLeaf.ParentFolder;
                    fileTagNode.StudyLeaf = studyLeaf;
                    studyNode.Nodes.Add(fileTagNode);
                }
                else
                {
                    // Both a file tag and a site: reuse or create the file-tag node, then add a
                    // new site node beneath it.
                    var subNode = GetFileTagNode(studyNode, docContentLeaf.FileTag, string.Empty);

                    if (subNode == null)
                    {
                        subNode = GetEctdStudyTreeNode(ELNERENNodeType.FileTag);
                        subNode.Text = this.GetElnerenUtility.Value.GetFileTagDescription(docContentLeaf.FileTag);
                        subNode.Tag = studyLeaf.ParentFolder;
                        subNode.StudyLeaf = studyLeaf;
                        subNode.FileTag = docContentLeaf.FileTag;
                        subNode.Key = "SFT" + docContentLeaf.ID;
                        subNode.ID = docContentLeaf.ID;
                        studyNode.Nodes.Add(subNode);
                    }
                    var newNode = GetEctdStudyTreeNode(ELNERENNodeType.Site);
                    newNode.Text = docContentLeaf.SiteId;
                    newNode.SiteID = docContentLeaf.SiteId;
                    newNode.Tag = studyLeaf.ParentFolder;
                    newNode.StudyLeaf = studyLeaf;
                    newNode.Key = "SSI" + docContentLeaf.ID;
                    subNode.Nodes.Add(newNode);
                    fileTagNode = newNode;
                }
            }

            return fileTagNode;
        }
        /// <summary>
        /// Parallel version of Refresh. Each child is built on a pool thread and then all are
        /// awaited, so an exception in any task surfaces from this await. Children enter Nodes in
        /// completion order, so Index records the sorted position. For example, the third item gets
        /// Index 2 wherever it lands.
        /// </summary>
        public virtual async Task RefreshAsync(ISubmission selectedSubmission, bool showCustomFolder)
        {
            Nodes.Clear();
            var folder = Tag as IFolderObject;
            if (folder == null)
                return;

            var list = folder.GetSortedChildren(showCustomFolder, selectedSubmission);

            var createNodeTasks = new List<Task>();
            var index = 0;
            foreach (INodeObject node in list)
            {
                // Copied per iteration so each lambda keeps its own position rather than the final
                // counter value.
                var currentIndex = index;
                if (node is ILeafObject)
                {
                    createNodeTasks.Add(Task.Run(() => this.GetLeafNode(selectedSubmission, node, showCustomFolder, currentIndex)));
                }
                else if (node is IFolderObject)
                {
                    createNodeTasks.Add(Task.Run(() => this.GetFolderNodeAsync(selectedSubmission, node, showCustomFolder, currentIndex)));
                }
                ++index;
            }
            await Task.WhenAll(createNodeTasks);
        }

        /// <summary>
        /// Mirrors GetFolderNode, except that the subtree is built with RefreshAsync and the sorted
        /// position is stored in Index.
        /// </summary>
        private async Task GetFolderNodeAsync(ISubmission selectedSubmission, INodeObject node, bool showCustomFolder, int? index = null)
        {
            var subfolder = node as IFolderObject;
            var folder = subfolder.GetCurrentFolder(selectedSubmission);
            if (folder == null)
                folder = subfolder.GetCurrentFolder(null);

            if (folder.NodeGroup.Template.Category == "ICH")
            {
                var ichEngine = ICHFrameworkCommonLogic(folder.NodeGroup.Template.Version);
                if (ichEngine != null)
                {
                    var template = folder.NodeGroup.Template;
                    if (!ichEngine.IsAdvancedTemplate(template) &&
                        ichEngine.IsAppendixMetadata(folder.NodeGroup))
                    {
                        return;
                    }
                }
            }

            var isSelectedSubmission = folder.Submission?.ID == selectedSubmission?.ID;
            var newNode = CreateEctdTreeNode();
            newNode.Initialize(subfolder, selectedSubmission, showCustomFolder);
            newNode.IsCurrentSubmission = isSelectedSubmission;
            newNode.ParentNode = this;
            await newNode.RefreshAsync(selectedSubmission, showCustomFolder);

            if (subfolder.Visible)
            {
                lock (Nodes)
                {
                    // Index is set under the lock together with the add. Children copied up from a
                    // hidden folder keep the Index values from that folder's own listing.
                    newNode.Index = index;
                    Nodes.Add(newNode);
                }

                folder = subfolder.GetCurrentFolder(selectedSubmission);
                if (folder == null)
                    folder = subfolder.GetCurrentFolder(null);

                newNode.Key = "F" + folder.ID;
                newNode.ID = folder.ID;
            }
            else
            {
                lock (Nodes)
                {
                    foreach (var itemNode in newNode.Nodes)
                    {
                        this.Nodes.Add(itemNode);
                    }
                }
            }
        }

        #region IDisposable
        /// <summary>
        /// Drops only the injected references. Children, Tag and Nodes stay as they are, and a
        /// later Refresh of a folder node would need CreateEctdTreeNode again.
        /// </summary>
        public virtual void Dispose()
        {
            ServiceHelper = null;
            CreateEctdTreeNode = null;

            TrsApplication = null;
            GetLocalizer = null;
            GetElnerenUtility = null;
            GetEctdStudyTreeNode = null;
        }
        #endregion
    }
}
