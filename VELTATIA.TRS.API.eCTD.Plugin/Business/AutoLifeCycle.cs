/*
 * Finds and carries out automatic life-cycle updates for leaves that link or bookmark to leaves
 * the opened submission modifies or deletes. GetLifecycleCandidates resolves each selected Modify
 * or Delete leaf to its ancestor. PopulateNodes then walks earlier or later submissions to build a
 * tree of leaves linking to it, recursing through the leaves that link to those. PerformLifeCycle
 * replaces checked nodes with new Modify leaves and deletes indeterminate ones, migrating or
 * repointing their links. TargetMap, kept in a per-user cache, maps each original leaf ID to its
 * new counterpart and ties these calls together, so candidates are fetched before PerformLifeCycle
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using GARVANEX.License.Interface;
using Unity;
using log4net;
using System.IO;
using Property = VELTATIA.TRS.Common.Core.Logic.Property;
using Path = VELTATIA.TRS.Common.Win.IO.Path;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Auto life cycle logic
    /// </summary>
    public class AutoLifeCycle
    {
        #region Properties

        /// <summary>
        /// Used only by PerformLifeCycle and CheckFileExistsInOutputFolder, which log an exception
        /// here and then rethrow it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets or sets the get application func.
        /// </summary>
        /// <value>
        /// The get application func.
        /// </value>
        [Dependency]
        public Lazy<Application> GetApplicationFunc { get; set; }

        /// <summary>
        /// Gets or sets the application explorer func.
        /// </summary>
        /// <value>
        /// The application explorer func.
        /// </value>
        [Dependency]
        public Lazy<ApplicationExplorer> GetApplicationExplorer { get; set; }

        /// <summary>
        /// Gets or sets the create VCM leaf relation.
        /// </summary>
        /// <value>
        /// The create VCM leaf relation.
        /// </value>
        [Dependency]
        public Func<VlmLeafRelation> CreateVcmLeafRelation { get; set; }

        /// <summary>
        /// Gets or sets the object generator.
        /// </summary>
        /// <value>
        /// The object generator.
        /// </value>
        [Dependency]
        public Func<IObjectGenerator> ObjectGenerator { get; set; }
        
        /// <summary>
        /// Gets or sets the ectd framework common.
        /// </summary>
        /// <value>
        /// The ectd framework common.
        /// </value>
        [Dependency]
        public Lazy<EctdFrameworkCommon> GetEctdFrameworkCommon { get; set; }

        /// <summary>
        /// Gets or sets helper service.
        /// </summary>
        /// <value>
        /// The helper service.
        /// </value>
        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }
        
        /// <summary>
        /// Gets or sets the dms rendition logic.
        /// </summary>
        /// <value>
        /// The dms rendition logic.
        /// </value>
        [Dependency]
        public Func<IDmsRendition> DmsRenditionService { get; set; }

        /// <summary>
        /// Gets or sets the property logic.
        /// </summary>
        /// <value>
        /// The property logic.
        /// </value>
        [Dependency]
        public Func<Property> GetPropertyCommon { get; set; }

        /// <summary>
        /// Gets or sets the get cache factory.
        /// </summary>
        /// <value>
        /// The get cache factory.
        /// </value>
        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        /// <summary>
        /// Gets or sets the create ectd tree node func.
        /// </summary>
        /// <value>
        /// The create ectd tree node func.
        /// </value>
        [Dependency]
        public Func<EctdTreeNode> CreateEctdTreeNode { get; set; }

        /// <summary>
        /// Name of the boolean leaf property that is set to true on each leaf
        /// PerformLifeCycleRecursively migrates links into. In "smart" mode PopulateNodes offers an
        /// already-replaced leaf only when this flag is set. PerformLifeCycleRecursively reads the
        /// flag to choose between only repointing links (flag set) and migrating them.
        /// </summary>
        internal const string ALCFlagPropertyValueName = "ReplacedByALC";

        /// <summary>
        /// ReplaceLeaf and DeleteLeaf each append a (folder ID, new leaf ID, original leaf ID)
        /// entry here, and PerformLifeCycle returns the list as it stands. Nothing in this class
        /// clears it, so it keeps entries from every call made on the same instance.
        /// </summary>
        List<LeafObjectPairModel> _inheritLcCandidates = new List<LeafObjectPairModel>();

        /// <summary>
        /// Format for the cache key of the target map; the {0} slot takes the login user name, so
        /// each user reads and writes a separate map.
        /// </summary>
        private const string TargetMapKey = "LifecycleCandidates_{0}";

        /// <summary>
        /// Backing field for TargetMap; null until the first read of TargetMap loads it from the
        /// cache.
        /// </summary>
        private IDictionary<long, ILeafObject> _targetMap;
        /// <summary>
        /// Maps the ID of an original leaf to the leaf that stands for it in the opened sequence.
        /// That is the selected new leaf for a root's ancestor, a replacement created here, or a
        /// leaf that is already a Modify in the opened sequence. A null value marks a leaf for
        /// which DeleteLeaf produced nothing. Adding entries to the returned dictionary does not
        /// run the setter, so code that adds entries calls UpdateLifeCycleCandidatesCache itself to
        /// persist them.
        /// </summary>
        private IDictionary<long, ILeafObject> TargetMap
        {
            get
            {

                // Loaded only while the field is null; after that, reads use this instance's
                // dictionary and do not see later changes made to the cache.
                if (_targetMap == null)
                {
                    _targetMap = GetLifeCycleCandidatesCache();
                }
                return _targetMap;
            }

            // Assigning replaces the field and writes the new map straight to the per-user cache.
            set
            {
                _targetMap = value;
                UpdateLifeCycleCandidatesCache(_targetMap);
            }
        }
        /// <summary>
        /// Holds the new version of each source leaf handled by a checked node in
        /// PerformLifeCycleRecursively. After every checked node, all leaves held here have their
        /// links to that node's old leaf repointed at its new version, so leaves replaced earlier
        /// in the run follow later replacements.
        /// </summary>
        private IList<ILeafObject> _previouslyReplaced = new List<ILeafObject>();
        /// <summary>
        /// Keyed by parent folder ID; holds the folder's MaxSortOrder, read the first time
        /// ReplaceLeaf or DeleteLeaf adds a leaf to it. A new leaf gets this base plus the original
        /// leaf's SortOrder, so it sorts after the folder's existing leaves and keeps its relative
        /// order: with a base of 10, originals at 3 and 5 become 13 and 15. Because the base is
        /// read once per folder, leaves inserted later do not move it.
        /// </summary>
        private IDictionary<long, double> _maxSortOrder = new Dictionary<long, double>();

        /// <summary>
        /// DisableHigherSequenceLifeCycle
        /// </summary>
        public bool DisableHigherSequenceLifeCycle
        {
            get
            {
                // Re-read from the app setting on every access, so a changed setting applies on
                // the next read; the backing field only keeps the last value. While this is false,
                // PopulateNodes may walk forward through later submissions instead of backward.
                _disableHigherSequenceLifeCycle = (new ConvertHelper()).ToBoolean(ConfigurationManager.AppSettings["DisableHigherSequenceLifeCycle"]);
                return _disableHigherSequenceLifeCycle;
            }

        }

        /// <summary>
        /// Keeps the last value computed by AutoLifeCyclePreviouslyReplacedLeaf, whose getter
        /// assigns it on every read.
        /// </summary>
        private string _autoLifeCyclePreviouslyReplacedLeaf = "smart";

        /// <summary>
        /// AutoLifeCyclePreviouslyReplacedLeaf
        /// </summary>
        public string AutoLifeCyclePreviouslyReplacedLeaf
        {
            get
            {
                // Reads the raw setting each time. Values matching the false spellings or "0"
                // become "false", and values matching the true spellings or "1" become "true". Any
                // other non-empty value, such as "smart", is returned unchanged.
                _autoLifeCyclePreviouslyReplacedLeaf = ConfigurationManager.AppSettings["AutoLifeCycle.PreviouslyReplacedLeaf"];
                if (!StringHelper.IsNullOrEmpty(_autoLifeCyclePreviouslyReplacedLeaf, true))
                {
                    if (StringHelper.EqualsAny(new[] { _autoLifeCyclePreviouslyReplacedLeaf }, new[] { bool.FalseString, "0" }, true, true, true))
                    {
                        _autoLifeCyclePreviouslyReplacedLeaf = "false";
                    }
                    else if (StringHelper.EqualsAny(new[] { _autoLifeCyclePreviouslyReplacedLeaf }, new[] { bool.TrueString, "1" }, true, true, true))
                    {
                        _autoLifeCyclePreviouslyReplacedLeaf = "true";
                    }
                }
                // Callers compare the result with "false" and "smart" through case-sensitive
                // string.Equals. So a value that is neither, for example "true" or "Smart", makes
                // PopulateNodes accept an already-replaced leaf without checking the ALC flag.
                return _autoLifeCyclePreviouslyReplacedLeaf;
            }

        }

        /// <summary>
        /// Backing fields that only hold the last value the matching property read from the app
        /// settings.
        /// </summary>
        private bool _disableHigherSequenceLifeCycle = false;
        private bool _autoRefreshSelection = false;

        /// <summary>
        /// Flag to auto refresh selection
        /// </summary>
        public bool AutoRefreshSelection
        {
            get
            {
                // Re-read on every access. When true, GetLifecycleCandidates records the folder
                // versions of each selected leaf's own folder as already handled. PopulateNodes
                // reloads the leaves of every other life-cycle folder it reaches from a refreshed
                // explorer tree. The shared ID list means each folder is reloaded at most once per
                // GetLifecycleCandidates call.
                _autoRefreshSelection = (new ConvertHelper()).ToBoolean(ConfigurationManager.AppSettings[$"AutoLifeCycle.AutoRefreshSelection"]);
                return _autoRefreshSelection;
            }
        }

        #endregion

        #region Retrieve AutoLifeCycle Candidates
        /// <summary>
        /// Get life cycle candidates
        /// </summary>
        /// <param name="applicationKey"></param>
        /// <param name="submissionKey"></param>
        /// <param name="selectedLeavesId"></param>
        /// <param name="isSubmissionWide"></param>
        /// <returns>ApiResult</returns>
        public async Task<ApiResult> GetLifecycleCandidates(long applicationKey, long submissionKey, string selectedLeavesId, bool isSubmissionWide)
        {
            //Clear tartget map cache
            UpdateLifeCycleCandidatesCache();

            // Builds one root model per selected Modify or Delete leaf whose ancestor is not a
            // reference, each holding the tree PopulateNodes finds. Messages carries the
            // reference-leaf notices added at the end.
            ApiResult candidatesResult = new ApiResult();
            IEctdApplication application = await GetApplicationFunc.Value.GetApplication(applicationKey);
            ISubmission openedSubmission = application.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();
            List<SelectedLeaf> selectedLeaves = new List<SelectedLeaf>();
            // Submission-wide mode takes every leaf of the opened submission; otherwise
            // selectedLeavesId is a comma-separated list of leaf keys. In both modes only leaves
            // whose operation is Modify or Delete are kept.
            if (isSubmissionWide)
            {
                foreach (ILeafObject leaf in openedSubmission.Leaves.Cast<ILeafObject>())
                {
                    EctdTreeNode leafNode = GetApplicationExplorer.Value.GetEctdNode(applicationKey, submissionKey, leaf.ID);

                    if (leafNode.LeafObject.Operation == Operation.Modify || leafNode.LeafObject.Operation == Operation.Delete)
                    {
                        SelectedLeaf selectedLeaf = new SelectedLeaf();
                        selectedLeaf.LeafNode = leafNode;
                        selectedLeaves.Add(selectedLeaf);
                    }
                }
            }
            else
            {
                // Tokens that fail long.TryParse are skipped: "12,,abc,34" yields keys 12 and 34
                // only.
                foreach (string strLeafKey in selectedLeavesId.Split(','))
                {
                    long leafKey = 0;
                    if (long.TryParse(strLeafKey, out leafKey))
                    {
                        EctdTreeNode leafNode = GetApplicationExplorer.Value.GetEctdNode(applicationKey, submissionKey, leafKey);
                        if (leafNode.LeafObject.Operation == Operation.Modify || leafNode.LeafObject.Operation == Operation.Delete)
                        {
                            SelectedLeaf selectedLeaf = new SelectedLeaf();
                            selectedLeaf.LeafNode = leafNode;
                            selectedLeaves.Add(selectedLeaf);
                        }
                    }
                }
            }
            // Ordering comes from SelectedLeaf's comparison. The position after sorting becomes
            // each root's NodeIdTree, so it fixes the tree identifiers the caller sees.
            selectedLeaves.Sort();

            // Every leaf of every submission is inserted into the root life-cycle folder, so the
            // ancestor lookups below can reach leaves in any sequence.
            ILifeCycleFolder rootLifeCycale = application.GetRootLifeCycle();
            foreach (ISubmission submission in application.AllSubmissions)
            {
                foreach (ILeafObject leaf in submission.Leaves)
                {
                    rootLifeCycale.InsertLeaf(leaf);
                }
            }

            // Counts selections whose ancestor is a Referenced leaf; those produce no candidate
            // tree and are reported after the loop.
            int referenceCount = 0;
            List<long> refreshedFolderIds = new List<long>();
            for (int selectedLeavesIndex = 0; selectedLeavesIndex < selectedLeaves.Count; selectedLeavesIndex++)
            {
                var selectedLeaf = selectedLeaves[selectedLeavesIndex];
                // Selections whose Leaf is null are skipped and counted neither as candidates nor
                // as references.
                if (selectedLeaf.Leaf != null)
                {
                    // Looks up the leaf this selection modifies in the sequence it names; when
                    // that gives nothing, the first ancestor in the life cycle is used instead.
                    selectedLeaf.Ancestor = rootLifeCycale.GetAncestor(selectedLeaf.Leaf, selectedLeaf.Leaf.ModifiedSequence);
                    if (selectedLeaf.Ancestor == null)
                    {
                        // Detect an INSERTED node from modified XML
                        selectedLeaf.Ancestor = rootLifeCycale.GetFirstAncestor(selectedLeaf.Leaf);
                    }

                    if (selectedLeaf.Ancestor.LeafType == LeafType.Referenced)
                    {
                        referenceCount++;
                        continue;
                    }

                    // The title shows the ancestor and the selected leaf with their submissions.
                    // For an ancestor in submission 0001 modified in 0003 it reads "Report (0001)
                    // [Report (0003)]".
                    StringBuilder sbTitle = new StringBuilder();
                    sbTitle.Append(selectedLeaf.Ancestor.Name);
                    sbTitle.Append(" (");
                    sbTitle.Append(selectedLeaf.Ancestor.ParentFolder.NodeGroup.OwnerSubmission.Name);
                    sbTitle.Append(") [");
                    sbTitle.Append(selectedLeaf.Leaf.Name);
                    sbTitle.Append(" (");
                    sbTitle.Append(selectedLeaf.Leaf.ParentFolder.NodeGroup.OwnerSubmission.Name);
                    sbTitle.Append(")]");

                    // The root's Tag is the ancestor, so ConvertToModel stores the ancestor's ID
                    // as AncestorID and PopulateNodes looks for leaves that link to the ancestor.
                    // Leaf keeps the selected new leaf, and PerformLifeCycle later maps AncestorID
                    // to it.
                    SelectedLeaf root = new SelectedLeaf();
                    root.Leaf = selectedLeaf.Leaf;
                    root.Title = sbTitle.ToString();
                    root.Tag = selectedLeaf.Ancestor;
                    root.Operation = selectedLeaf.Leaf.Operation.ToString();
                    root.NoneState = true;
                    AutoLifeCycleModel rootModel = ConvertToModel(root);
                    // "-1" marks a top-level model. NodeIdTree starts from the sorted index, and
                    // PopulateNodes extends it as "0.0", "0.1", "0.1.0" and so on.
                    rootModel.ParentLeafID = "-1";
                    rootModel.NodeIdTree = selectedLeavesIndex.ToString();

                    // Records the IDs of every version of the selected leaf's own life-cycle
                    // folder, so PopulateNodes treats that folder as already refreshed. The folder
                    // itself is not reloaded here.
                    if (AutoRefreshSelection)
                    {
                        IFolderObject rootParent = selectedLeaf.Leaf.ParentFolder;
                        if (!refreshedFolderIds.Contains(rootParent.ID))
                        {
                            EctdTreeNode rootNode = GetApplicationExplorer.Value.GetRootCache(openedSubmission.Application.ID, openedSubmission.ID);
                            ILifeCycleFolder lcFolder = GetApplicationExplorer.Value.GetLCFolderbyTemplate(GetApplicationExplorer.Value.LogicRegionalInstance(openedSubmission).GetTemplateNodeIdForLifeCycle(rootParent), rootNode);
                            if (lcFolder != null)
                            {
                                foreach (IFolderObject folder in lcFolder.FolderVersions)
                                {
                                    refreshedFolderIds.Add(folder.ID);
                                }
                            }
                        }
                    }
                    // root supplies the ancestor to search for. selectedLeaf is passed as the root
                    // leaf, whose submission sequence PopulateNodes uses to choose the walk
                    // direction.
                    PopulateNodes(openedSubmission, rootLifeCycale, ref rootModel, root, selectedLeaf, refreshedFolderIds, true);
                    // PopulateNodes needed the Parent links to detect cycles; clearing them leaves
                    // the returned tree with downward Child links only.
                    rootModel = SetValueParent(rootModel);
                    candidatesResult.Result.Add(rootModel);
                }
            }

            // Only contains reference leaf
            // show error if it is submission wide of one of selection is reference
            if (referenceCount > 0)
            {
                // In submission-wide mode a message is added only when every kept leaf resolved to
                // a reference. When only some do, the other trees are returned without a message.
                if (isSubmissionWide)
                {
                    if (referenceCount == selectedLeaves.Count)
                    {
                        // All reference
                        ErrorMessage errorMessage = new ErrorMessage();
                        errorMessage.Success = false;
                        errorMessage.Message = "Only Reference leaf nodes were detected in this submission.\r\nAutomatic Life Cycle operation is not allowed for them.";
                        candidatesResult.Messages.Add(errorMessage);

                        return await Task.FromResult(candidatesResult);
                    }
                }
                else
                {
                    // In selection mode any reference selection adds a message and returns.
                    // Success stays true unless referenceCount equals the number of kept leaves.
                    // With 1 reference among 3 kept leaves, the two other trees come back along
                    // with a Success=true notice.
                    ErrorMessage errorMessage = new ErrorMessage();
                    errorMessage.Success = true;
                    errorMessage.Message = "Automatic Life Cycle operation for Reference leaf is not allowed.\r\nPlease perform this with the original leaf.";
                    if (referenceCount == selectedLeaves.Count)
                    {
                        // All reference
                        errorMessage.Success = false;
                    }
                    candidatesResult.Messages.Add(errorMessage);
                    return await Task.FromResult(candidatesResult);
                }
            }

            return await Task.FromResult(candidatesResult);
        }

        /// <summary>
        /// Copies the SelectedLeaf into a model, so Tag and Leaf must be set: Tag's ID becomes
        /// AncestorID and Leaf's ID becomes LeafID, both as strings. Checked and indeterminate
        /// states start false, and IsExisted stays false until CheckFileExistsInOutputFolder sets
        /// it.
        /// </summary>
        private AutoLifeCycleModel ConvertToModel(SelectedLeaf selectedLeaf)
        {
            AutoLifeCycleModel model = new AutoLifeCycleModel()
            {
                AncestorID = selectedLeaf.Tag.ID.ToString(),
                LeafID = selectedLeaf.Leaf.ID.ToString(),
                Title = selectedLeaf.Title,
                Child = new List<AutoLifeCycleModel>(),
                Operation = selectedLeaf.Operation,
                CheckedState = false,
                IndeterminatedState = false,
                NoneState = selectedLeaf.NoneState,
                IsExisted = false,
                ForeColor = selectedLeaf.ForeColor,
                Tooltip = selectedLeaf.Tooltip,
            };

            return model;
        }

        // Get all nodes of submission (not attached-file folders)
        private ArrayList GetApplicableNodesRecursively(IList<EctdTreeNode> nodes, int sequenceNumber)
        {
            // Depth-first walk over the node tree. A node is collected when it has a parent folder
            // node and carries a Modify or Delete leaf owned by the submission with the given
            // sequence number. Children are visited whether or not their parent matched, and the
            // result is an untyped list of EctdTreeNode.
            ArrayList list = new ArrayList();
            foreach (EctdTreeNode node in nodes)
            {
                if (node != null && node.ParentNode != null && node.ParentNode.FolderObject != null)
                {
                    ILeafObject leaf = node.LeafObject;
                    if (leaf != null && leaf.ParentFolder.NodeGroup.OwnerSubmission.SequenceNumber == sequenceNumber)
                    {
                        if (leaf.Operation == Operation.Modify || leaf.Operation == Operation.Delete)
                        {
                            list.Add(node);
                        }
                    }
                }

                if (node.Nodes != null && node.Nodes.Count > 0)
                {
                    list.AddRange(GetApplicableNodesRecursively(node.Nodes, sequenceNumber));
                }
            }

            return list;
        }

        /// <summary>
        /// Adds to parentModel one child for each leaf that links or bookmarks to parentLeaf.Tag,
        /// then recurses into each child that is not greyed out. This builds chains such as A links
        /// to B links to the ancestor. The scan starts at the opened submission and moves one
        /// submission per pass, backward by default or forward in higher-sequence mode, until the
        /// chain ends. rootLeaf, the user's selection, stays fixed through the recursion and sets
        /// the sequence baseline.
        /// </summary>
        private void PopulateNodes(ISubmission seletedSubmission, ILifeCycleFolder lcFolder, ref AutoLifeCycleModel parentModel, SelectedLeaf parentLeaf, SelectedLeaf rootLeaf, IList<long> refreshedFolderIds, bool isFirstLevel)
        {
            ISubmission submission = seletedSubmission;
            // Counts the children this call adds across all scanned submissions. It feeds
            // NodeIdTree, so siblings found in different submissions still get distinct indexes.
            var nodeIndex = -1;
            while (submission != null)
            {
                ILeafObject sourceLeaf = parentLeaf.Tag;
                if (sourceLeaf != null)
                {
                    bool higherSequenceLifeCycle = false;

                    // Higher-sequence mode applies when the setting allows it and the leaf being
                    // searched for lives in a later submission than the root leaf. A search leaf
                    // in sequence 5 with a root leaf in sequence 3 walks Next. The usual case, an
                    // ancestor older than the selection, walks Previous.
                    if (!this.DisableHigherSequenceLifeCycle)
                    {
                        higherSequenceLifeCycle = sourceLeaf.ParentFolder.NodeGroup.OwnerSubmission.SequenceNumber > rootLeaf.Leaf.ParentFolder.NodeGroup.OwnerSubmission.SequenceNumber;
                    }

                    // Collects the AncestorID of this model and of every model above it. Keys
                    // found here are skipped below, so mutual links such as A to B and B back to A
                    // cannot recurse forever. Non-positive IDs are left out.
                    IList<long> ancestorKeys = new List<long>();
                    AutoLifeCycleModel temp = parentModel;
                    while (temp != null)
                    {
                        long temKey = Convert.ToInt64(temp.AncestorID);
                        if (temKey > 0)
                        {
                            ancestorKeys.Add(temKey);
                        }

                        temp = temp.Parent;
                    }

                    // Keys of leaves in the scanned submission that relate to sourceLeaf through
                    // links and bookmarks.
                    foreach (long key in CreateVcmLeafRelation().GetSourceLeafKeysWithLinksAndBookmarks(sourceLeaf, submission))
                    {
                        if (ancestorKeys.Contains(key))
                        {
                            continue;
                        }

                        ILeafObject targetLeaf = null;
                        // Prefers the leaf as it appears in the opened submission's tree. Keys not
                        // found there are loaded through ObjectGenerator, and keys that yield no
                        // leaf are skipped.
                        EctdTreeNode ectdNode = GetApplicationExplorer.Value.GetEctdNode(seletedSubmission.Application.ID, seletedSubmission.ID, key);
                        if (ectdNode == null || ectdNode.LeafObject == null)
                        {
                            targetLeaf = ObjectGenerator().GetLeafInfo(key);
                        }
                        else
                        {
                            targetLeaf = ectdNode.LeafObject;
                        }

                        if (targetLeaf == null)
                        {
                            continue;
                        }

                        // With auto refresh on, each life-cycle folder is reloaded once. Its
                        // folder versions' leaves are removed from lcFolder and replaced with
                        // those from a freshly built explorer tree. The version IDs are recorded
                        // so later targets in the same folder skip this step.
                        if (AutoRefreshSelection)
                        {
                            IFolderObject parent = targetLeaf.ParentFolder;
                            if (!refreshedFolderIds.Contains(parent.ID))
                            {
                                EctdTreeNode rootNode = GetApplicationExplorer.Value.GetRootLifeCycle(seletedSubmission.Application, seletedSubmission.ID, refresh: true, onDemandChildren: false, prepareSequenceCache: false);
                                ILifeCycleFolder lcFolder2 = GetApplicationExplorer.Value.GetLCFolderbyTemplate(rootNode, GetApplicationExplorer.Value.GetTemplateNodeIdForLifeCycle(parent));
                                if (lcFolder2 != null)
                                {
                                    foreach (IFolderObject folder in lcFolder2.FolderVersions)
                                    {
                                        foreach (ILeafObject leaf in folder.Leaves)
                                        {
                                            lcFolder.RemoveLeaf(leaf);
                                        }
                                        refreshedFolderIds.Add(folder.ID);
                                    }

                                    EctdTreeNode folderNode = GetApplicationExplorer.Value.GetFolderNodebyTemplate(rootNode, parent.TemplateNodeID);
                                    if (folderNode != null && folderNode.IsLifeCycleFolder)
                                    {
                                        ILifeCycleFolder folderFromCache = folderNode.Tag as ILifeCycleFolder;
                                        foreach (IFolderObject folder in folderFromCache.FolderVersions)
                                        {
                                            foreach (ILeafObject leaf in folder.Leaves)
                                            {
                                                lcFolder.InsertLeaf(leaf);
                                            }
                                        }
                                    }

                                }
                            }
                        }

                        // A target is dropped here only when the setting is "false" and the target
                        // is a Modify in the root leaf's own submission; every other target goes
                        // on to the currency check.
                        if (rootLeaf.Leaf.Submission.ID != targetLeaf.Submission.ID
                            || targetLeaf.Operation != Operation.Modify
                            || !AutoLifeCyclePreviouslyReplacedLeaf.Equals("false"))
                        {
                            ILeafObject inLcFolderVersions = null;
                            // A target that is no longer current in the life cycle has already
                            // been superseded. It is kept only if the opened sequence holds a
                            // Modify that replaces it and is not yet a TargetMap key; that leaf is
                            // stored as ReplaceLeaf. In "smart" mode the replacement must also
                            // carry the ALC flag.
                            if (!lcFolder.IsLeafCurrent(targetLeaf))
                            {
                                // Treat it is just previously replaced one only if another NEW one exists
                                if (AutoLifeCyclePreviouslyReplacedLeaf.Equals("false"))
                                {
                                    continue;
                                }
                                foreach (ILeafObject old in lcFolder.GetDependentLeafs(targetLeaf))
                                {
                                    if (old.Operation == Operation.Modify
                                        && old.Submission.SequenceNumber == seletedSubmission.SequenceNumber
                                        && !TargetMap.ContainsKey(old.ID))
                                    {
                                        inLcFolderVersions = old;
                                        break;
                                    }
                                }
                                if (inLcFolderVersions == null)
                                {
                                    continue;
                                }
                                else
                                {
                                    // Enumerate all replaced leaves by ALC
                                    if (AutoLifeCyclePreviouslyReplacedLeaf.Equals("smart"))
                                    {
                                        IProperty prop = inLcFolderVersions.Property;
                                        if (prop == null || ((bool)prop.GetValue(ALCFlagPropertyValueName, false)) == false)
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }


                            // Tag is the target itself, so the recursive call looks for leaves
                            // linking to this target.
                            SelectedLeaf leaf = new SelectedLeaf();
                            leaf.Leaf = targetLeaf;
                            leaf.Title = targetLeaf.Name + " (" + submission.Name + ")";
                            leaf.Operation = targetLeaf.Operation.ToString();
                            leaf.Tag = targetLeaf;
                            leaf.ReplaceLeaf = inLcFolderVersions;
                            leaf.NoneState = false;
                            // Null when the target has no usable folder in the opened sequence;
                            // the checks below use it.
                            IFolderObject parenetFolder = GetCurrentFolder(seletedSubmission.Application.ID, seletedSubmission, targetLeaf);

                            bool addLastLevel = true;

                            // The first matching case decides the node. A Modify found while
                            // scanning the opened sequence is already the new version, so it is
                            // recorded in TargetMap and expanded. A node in the wrong sequence for
                            // the walk direction, with no folder, or in a folder whose status is
                            // not None is greyed out with a tooltip and not expanded. Below the
                            // first level, the remaining nodes get NoneState but keep their colour
                            // and are still expanded.
                            if (targetLeaf.Operation == Operation.Modify &&
                                submission.SequenceNumber == seletedSubmission.SequenceNumber)
                            {
                                if (!TargetMap.ContainsKey(targetLeaf.ID))
                                {
                                    TargetMap.Add(targetLeaf.ID, targetLeaf);
                                }
                            }
                            else if (!higherSequenceLifeCycle && submission.SequenceNumber >= seletedSubmission.SequenceNumber)
                            {
                                // In the default backward walk the first pass scans the opened
                                // sequence itself, so any non-Modify target found there is greyed
                                // out here.
                                leaf.ForeColor = "DarkGray";
                                leaf.NoneState = true;
                                leaf.Tooltip = "This node is in the current or later sequence.";
                                addLastLevel = false;
                            }
                            else if (higherSequenceLifeCycle && submission.SequenceNumber <= seletedSubmission.SequenceNumber)
                            {
                                leaf.ForeColor = "DarkGray";
                                leaf.NoneState = true;
                                leaf.Tooltip = "This node is in the current or previous sequence.";
                                addLastLevel = false;
                            }
                            else if (parenetFolder == null)
                            {
                                leaf.ForeColor = "DarkGray";
                                leaf.NoneState = true;
                                leaf.Tooltip = "This node is in a metadata folder which is not available in the current sequence.";
                                addLastLevel = false;
                            }
                            else if (parenetFolder.FolderNodeStatus != FolderStatus.None)
                            {
                                leaf.ForeColor = "DarkGray";
                                leaf.NoneState = true;
                                leaf.Tooltip = "This node is in a folder which is locked in the current sequence.";
                                addLastLevel = false;
                            }
                            else if (!isFirstLevel)
                            {
                                leaf.NoneState = true;
                            }

                            AutoLifeCycleModel model = ConvertToModel(leaf);
                            // ParentLeafID is the ID of the leaf this node links to.
                            // PerformLifeCycleRecursively resolves it as its source and AncestorID
                            // as its target.
                            model.ParentLeafID = parentLeaf.Tag.ID.ToString();
                            if (leaf.ReplaceLeaf != null)
                            {
                                model.ReplaceLeafID = leaf.ReplaceLeaf.ID.ToString();
                            }
                            // LeafID holds the numeric ID, while LeafIdName holds the leaf's own
                            // LeafID string.
                            model.LeafIdName = targetLeaf.LeafID;
                            model.HRef = targetLeaf.HRef;
                            model.FullPath = targetLeaf.FileObject?.ReferencePath;
                            model.TitleLeaf = targetLeaf.Title;

                            nodeIndex++;
                            // A parent at "0.1" with nodeIndex 2 gives "0.1.2".
                            model.NodeIdTree = parentModel.NodeIdTree + "." + nodeIndex.ToString();

                            // Parent is set so deeper calls can collect ancestor keys;
                            // SetValueParent clears it before the tree is returned.
                            model.Parent = parentModel;
                            parentModel.Child.Add(model);

                            // Colours repeats of this leaf within the parent's subtree in blue.
                            CheckDuplication(parentModel.Child, model, targetLeaf.ID);

                            // Recursion always passes isFirstLevel false, so only the direct
                            // children of a root can stay without NoneState.
                            if (addLastLevel)
                            {
                                PopulateNodes(seletedSubmission, lcFolder, ref model, leaf, rootLeaf, refreshedFolderIds, false);
                            }
                        }
                    }

                    // Higher-sequence mode walks Next, otherwise Previous; the loop ends when the
                    // chain reaches null.
                    submission = higherSequenceLifeCycle ? submission.Next : submission.Previous;
                }
            }

            // Every call, recursive ones included, writes the map to the cache on the way out, so
            // the Modify targets recorded above persist for PerformLifeCycle.
            UpdateLifeCycleCandidatesCache(TargetMap);
        }

        /// <summary>
        /// Searches the given list and all models below it for another model with the same LeafID.
        /// When one is found and its Tooltip is empty, both it and the new model turn blue. A
        /// greyed-out match always has a tooltip, so it leaves both colours unchanged.
        /// </summary>
        private void CheckDuplication(List<AutoLifeCycleModel> nodes, AutoLifeCycleModel addedNode, long leafId)
        {
            foreach (AutoLifeCycleModel model in nodes)
            {
                // The reference comparison excludes the newly added model, which is itself in the
                // list.
                if (model.LeafID.Equals(leafId.ToString()) && model != addedNode)
                {
                    if (StringHelper.IsNullOrEmpty(model.Tooltip, true))
                    {
                        model.ForeColor = "Blue";
                        addedNode.ForeColor = "Blue";
                    }
                }

                CheckDuplication(model.Child, addedNode, leafId);
            }
        }

        /// <summary>
        /// Gets the current folder.
        /// </summary>
        /// <param name="applicationKey">The application key.</param>
        /// <param name="submission">The submission.</param>
        /// <param name="leaf">The leaf.</param>
        /// <returns>
        /// Current folder
        /// </returns>
        private IFolderObject GetCurrentFolder(long applicationKey, ISubmission submission, ILeafObject leaf)
        {
            // Returns the folder that GetValidCurrentFolder reports for the leaf in the given
            // submission, or null when the leaf has no node in that submission's tree. Callers
            // treat null as no usable folder: PopulateNodes greys the candidate out, and
            // ReplaceLeaf and DeleteLeaf create nothing.
            EctdTreeNode leafNode = GetApplicationExplorer.Value.GetEctdNode(applicationKey, submission.ID, leaf.ID);
            if (leafNode == null)
            {
                // It was deleted by VCM Link and Bookmark before, no longer exists in the current sequence
                return null;
            }
            ILeafObject leafInfo = null;
            // leafInfo stays null for a node that is not a leaf, and that null is what
            // GetValidCurrentFolder receives.
            if (leafNode.IsLeaf)
            {
                leafInfo = leafNode.LeafObject;
            }
            var parent = leafNode.ParentNode.FolderObject;
            // Support in comparison mode (i.e, current submission = last submission), when click the attachment node, may not have parent node info (pending : with parent node),
            // will throw exception
            if (parent == null)
            {
                // ONLY create extension to FolderObject, LeafExtension is not needed due to load it lazily
                // and should not load metadata and parent folder here because it will disturb the life cycle and the lifecycle referenced files
                GetEctdFrameworkCommon.Value.CreateNodeExtensions(leafNode.LeafObject, true, out var _, submission);
            }
            return GetEctdFrameworkCommon.Value.GetValidCurrentFolder(submission, leafInfo);
        }

        #endregion

        #region Retrieve the Properties

        /// <summary>
        /// Gets the leaf properties.
        /// </summary>
        /// <param name="applicationKey">The application key.</param>
        /// <param name="submissionKey">The submission key.</param>
        /// <param name="leafId">The leaf id.</param>
        /// <returns>AutoLifeCycleModel</returns>
        public async Task<AutoLifeCycleModel> GetLeafProperties(long applicationKey, long submissionKey, long leafId)
        {
            // Builds a detail model for one leaf: its title, href, file path and LeafID string,
            // plus a single chain of folder titles from the outermost folder down to the leaf's
            // own folder. Returns null when the leaf has no node in the opened submission.
            IEctdApplication application = await GetApplicationFunc.Value.GetApplication(applicationKey);
            ISubmission openedSubmission = application.Submissions.Cast<ISubmission>().
                                                    Where(x => x.ID == submissionKey).FirstOrDefault();
            EctdTreeNode leafNode = GetApplicationExplorer.Value.GetEctdNode(applicationKey, submissionKey, leafId);
            if (leafNode == null)
            {
                return await Task.FromResult((AutoLifeCycleModel)null);
            }

            AutoLifeCycleModel output = new AutoLifeCycleModel();
            output.Title = leafNode.LeafObject.Name;
            output.HRef = leafNode.LeafObject.HRef;

            IFolderObject parent = GetCurrentFolder(applicationKey, openedSubmission, leafNode.LeafObject);
            // Walking up the parents and inserting at index 0 puts the outermost folder first:
            // folders A > B > C give ["A", "B", "C"]. Each title passes through its node group's
            // ReplaceMetadata.
            IList<string> folderHierarchical = new List<string>();
            while (parent != null)
            {
                folderHierarchical.Insert(0, parent.NodeGroup.ReplaceMetadata(parent.Title));
                parent = parent.ParentFolder;
            }
            output.LeafID = leafNode.LeafObject.LeafID;
            output.FullPath = leafNode.LeafObject.FileObject?.ReferencePath;

            // The first title is placed here, so the chain builder starts at index 1. With an
            // empty list the root model gets a null title and no chain.
            var loop = 1;
            AutoLifeCycleModel rootFolderLeaf = new AutoLifeCycleModel();
            rootFolderLeaf.Title = folderHierarchical.FirstOrDefault();

            BuildFolderHierarchical(loop, rootFolderLeaf, folderHierarchical);

            output.Child = new List<AutoLifeCycleModel>();
            output.Child.Add(rootFolderLeaf);
            return await Task.FromResult(output);
        }

        /// <summary>
        /// Hangs folderHierarchical[loop] under rootFolderLeaf as its only child, then recurses
        /// while titles remain. Tracing ["A", "B", "C"] from loop 1: B goes under A and loop
        /// becomes 2. C then goes under B, loop becomes 3 and the recursion stops, leaving C
        /// without a Child list.
        /// </summary>
        private void BuildFolderHierarchical(int loop, AutoLifeCycleModel rootFolderLeaf, IList<string> folderHierarchical)
        {
            if (loop >= folderHierarchical.Count)
            {
                return;
            }
            AutoLifeCycleModel _rootFolderLeaf = new AutoLifeCycleModel();
            _rootFolderLeaf.Title = folderHierarchical[loop++];
            rootFolderLeaf.Child = new List<AutoLifeCycleModel>();
            rootFolderLeaf.Child.Add(_rootFolderLeaf);
            if (loop <= (folderHierarchical.Count - 1))
            {
                // The recursive call assigns a fresh Child list to this same model, replacing this
                // one.
                _rootFolderLeaf.Child = new List<AutoLifeCycleModel>();
                BuildFolderHierarchical(loop, _rootFolderLeaf, folderHierarchical);
            }
        }

        /// <summary>
        /// Gets the virtual link bookmark.
        /// </summary>
        /// <param name="applicationKey">The application key.</param>
        /// <param name="submissionKey">The submission key.</param>
        /// <param name="parentLeafId">The source leaf id.</param>
        /// <param name="leafId">The target leaf id.</param>
        /// <returns>LinkBookmarkListItem List</returns>
        public async Task<List<ALCVirtualLinksBookmarks>> GetVirtualLinkBookmark(long applicationKey, long submissionKey, long parentLeafId, long leafId)
        {
            // Lists the links and bookmarks in leaf leafId that point at parentLeafId. Returns
            // null when either key has no node in the opened submission, or when a node's Tag is
            // not a leaf.
            IEctdApplication application = await GetApplicationFunc.Value.GetApplication(applicationKey);
            ISubmission openedSubmission = application.Submissions.Cast<ISubmission>().
                                                    Where(x => x.ID == submissionKey).FirstOrDefault();

            EctdTreeNode leafNode = GetApplicationExplorer.Value.GetEctdNode(applicationKey, submissionKey, leafId);
            EctdTreeNode parentNode = GetApplicationExplorer.Value.GetEctdNode(applicationKey, submissionKey, parentLeafId);
            if (leafNode == null || parentNode == null)
            {
                return await Task.FromResult((List<ALCVirtualLinksBookmarks>)null);
            }

            // This could be tag node or attachment node
            ILeafObject leaf = leafNode.Tag as ILeafObject;
            if (leaf == null)
            {
                return await Task.FromResult((List<ALCVirtualLinksBookmarks>)null);
            }

            ILeafObject parentLeaf = parentNode.Tag as ILeafObject;
            if (parentLeaf == null)
            {
                return await Task.FromResult((List<ALCVirtualLinksBookmarks>)null);
            }

            // Only the leaf's top-level links are visited here; AddLinkBookmarkListItem descends
            // into bookmark children.
            List<ALCVirtualLinksBookmarks> listLeafLink = new List<ALCVirtualLinksBookmarks>();
            foreach (ILeafLink rootLink in leaf.Links)
            {
                AddLinkBookmarkListItem(ref listLeafLink, rootLink, parentLeaf.ID);
            }

            return await Task.FromResult(listLeafLink);
        }

        //Get the link and Book marks based on selected row in the form
        private void AddLinkBookmarkListItem(ref List<ALCVirtualLinksBookmarks> linkBookmarkList, ILeafLink leafLink, long parentLeafId)
        {
            // Adds an item for this entry when it is non-generic, targets the parent leaf and has
            // an ExternalGoTo or LaunchFile action. It then recurses into bookmark children
            // whether or not the entry matched.
            ILink link = leafLink.Link;
            if (link == null)
            {
                return;
            }
            if (!leafLink.IsGeneric && leafLink.TargetLeaf != null && leafLink.TargetLeaf.ID == parentLeafId)
            {
                if (link.ActionType == ActionType.ExternalGoTo || link.ActionType == ActionType.LaunchFile)
                {
                    ALCVirtualLinksBookmarks item = new ALCVirtualLinksBookmarks();

                    // Type 1 is read as a hyperlink and 2 as a bookmark. Page numbers are shown
                    // one higher than stored, so PageNumber 0 appears as "1".
                    if (link.Type == 1L)
                    {
                        item.Type = "Link";
                        IHyperLink link1 = link as IHyperLink;
                        item.SourcePage = Convert.ToString(link1.PageNumber + 1);
                        item.Text = link1.LinkText;
                    }
                    else if (link.Type == 2L)
                    {
                        item.Type = "Bookmark";
                        item.SourcePage = "N/A";
                        IBookmark bookmark = link as IBookmark;
                        item.Text = bookmark.Title;
                    }
                    else
                    {
                        // This return also skips the child walk below.
                        return;
                    }

                    IAction action = link.Action;
                    // No item is added when the link has no action.
                    if (action != null)
                    {
                        if (link.ActionType == ActionType.ExternalGoTo)
                        {
                            item.ActionType = "Go To External";
                            item.DestPage = Convert.ToString(action.TargetPageNumber + 1);
                            if (action.IsNamedDestination)
                            {
                                item.NamedDest = action.NamedDestination;
                            }
                            else
                            {
                                item.NamedDest = "N/A";
                            }
                        }
                        else
                        {
                            // For LaunchFile the Type, page and text set above are overwritten,
                            // and DestPage and NamedDest are left unset.
                            item.Type = "Open File";
                            item.SourcePage = "N/A";
                            item.Text = "N/A";
                        }

                        linkBookmarkList.Add(item);
                    }
                }
            }

            if (leafLink is ILeafBookmark)
            {
                foreach (var child in (leafLink as ILeafBookmark).Children)
                {
                    AddLinkBookmarkListItem(ref linkBookmarkList, child, parentLeafId);
                }
            }
        }

        #endregion

        #region Perform AutoLifeCycle
        /// <summary>
        /// Perform the operation
        /// </summary>
        /// <param name="applicationKey">The application key.</param>
        /// <param name="submissionKey">The submission key.</param>
        /// <param name="selectedLeaves">The selected leaves.</param>
        /// <returns>Tuple, result, isExists</returns>
        public async Task<(bool, List<LeafObjectPairModel>)> PerformLifeCycle(long applicationKey, long submissionKey, List<AutoLifeCycleModel> selectedLeaves)
        {
            // Applies the user's choices in the candidate trees: checked nodes get new Modify
            // leaves, indeterminate ones get Delete leaves, and links are moved to follow. Returns
            // true together with the (folder, new leaf, original leaf) entries collected by
            // ReplaceLeaf and DeleteLeaf.
            try
            {
                IEctdApplication application = await GetApplicationFunc.Value.GetApplication(applicationKey);
                ISubmission openedSubmission = application.Submissions.Cast<ISubmission>().
                                                    Where(x => x.ID == submissionKey).FirstOrDefault();

                // Seeds TargetMap so that each root's ancestor maps to the selected leaf that now
                // replaces it. IDictionary.Add throws if the ancestor is already a key, for
                // instance when two roots share an ancestor; the catch below logs and rethrows it.
                foreach (AutoLifeCycleModel model in selectedLeaves)
                {
                    TargetMap.Add(long.Parse(model.AncestorID), GetApplicationExplorer.Value.GetEctdNode(applicationKey, submissionKey, long.Parse(model.LeafID)).LeafObject);
                }

                // Passes repeat until one handles no node. Handled nodes clear their state, so
                // later passes only retry nodes still checked. A checked node whose source leaf is
                // mapped only later in a pass, say by another branch replacing that leaf, is
                // handled on the next pass.
                foreach (AutoLifeCycleModel model in selectedLeaves)
                {
                    while (PerformLifeCycleRecursively(openedSubmission, model.Child) > 0)
                    {
                        // nothing to do            
                    }
                }

                GetApplicationExplorer.Value.RefreshLifeCycleApplicationExplorerCache(application, submissionKey);

            }
            catch (Exception ex)
            {
                Log.Error("PerformLifeCycle throw exception", ex);
                throw;
            }

            (bool, List<LeafObjectPairModel>) result = (true, _inheritLcCandidates);

            // Update cache
            UpdateLifeCycleCandidatesCache(TargetMap);

            return await Task.FromResult(result);
        }

        #region Life Circle Operation
        /// <summary>
        /// Perform the operation recursive
        /// </summary>
        /// <param name="seletedSubmission"></param>
        /// <param name="nodes"></param>
        /// <returns>count</returns>
        private int PerformLifeCycleRecursively(ISubmission seletedSubmission, List<AutoLifeCycleModel> nodes)
        {
            // Makes one pass over a model list and its subtrees and returns how many nodes it
            // handled. For each checked or indeterminate node, target is the node's own leaf
            // (AncestorID) and source is the leaf it links to (ParentLeafID), both looked up in
            // the opened submission. When either is missing, the node is skipped but its children
            // are still visited.
            int count = 0;

            foreach (AutoLifeCycleModel model in nodes)
            {
                // Nodes with neither state set are not acted on, but their children are still
                // visited.
                if (model.CheckedState == false && model.IndeterminatedState == false)
                {
                    count += PerformLifeCycleRecursively(seletedSubmission, model.Child);
                }
                else
                {
                    EctdTreeNode targetNode = GetApplicationExplorer.Value.GetEctdNode(seletedSubmission.Application.ID, seletedSubmission.ID, long.Parse(model.AncestorID));
                    ILeafObject target = targetNode?.LeafObject;
                    if (target == null)
                    {
                        count += PerformLifeCycleRecursively(seletedSubmission, model.Child);
                        continue;
                    }

                    EctdTreeNode sourceNode = GetApplicationExplorer.Value.GetEctdNode(seletedSubmission.Application.ID, seletedSubmission.ID, long.Parse(model.ParentLeafID));
                    ILeafObject source = sourceNode?.LeafObject;
                    if (source == null)
                    {
                        count += PerformLifeCycleRecursively(seletedSubmission, model.Child);
                        continue;
                    }

                    IFolderObject targetFolderCode = null;
                    bool sendEventExtension = false;
                    if (model.CheckedState == true)
                    {
                        // A checked node waits until its source leaf is in TargetMap. Until then
                        // it stays checked, adds nothing to count, and only its children are
                        // visited.
                        if (TargetMap.ContainsKey(source.ID))
                        {
                            // newSourceLeaf is the source's replacement. The steps below find or
                            // create the target's replacement and point its links at
                            // newSourceLeaf.
                            ILeafObject newSourceLeaf = TargetMap[source.ID];
                            ILeafObject newTargetLeaf = null;
                            // The target is already mapped and its replacement exists, so only
                            // that replacement's links to the old source are repointed.
                            if (TargetMap.ContainsKey(target.ID))
                            {
                                newTargetLeaf = TargetMap[target.ID];
                                UpdateLinks(newTargetLeaf, source, newSourceLeaf);
                            }
                            else
                            {
                                // A Modify in the opened sequence is already the new version of
                                // itself and is edited in place.
                                if (target.Operation == Operation.Modify
                                    && target.Submission.SequenceNumber == seletedSubmission.SequenceNumber)
                                {
                                    newTargetLeaf = target;
                                    UpdateLinks(newTargetLeaf, source, newSourceLeaf);
                                }
                                else
                                {
                                    bool isAleadyLC = false;
                                    //Replaced from UI filter.
                                    if (model.ReplaceLeafID != null)
                                    {
                                        newTargetLeaf = GetApplicationExplorer.Value.GetEctdNode(seletedSubmission.Application.ID, seletedSubmission.ID, long.Parse(model.ReplaceLeafID)).LeafObject;
                                        var isPropertyTrue = newTargetLeaf.Property;
                                        if (isPropertyTrue != null)
                                        {
                                            if ((bool)isPropertyTrue.GetValue(ALCFlagPropertyValueName, false))
                                            {
                                                isAleadyLC = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise a new Modify leaf is created. IsExisted, set
                                        // by CheckFileExistsInOutputFolder, makes ReplaceLeaf
                                        // decline a Data-located copy.
                                        newTargetLeaf = ReplaceLeaf(seletedSubmission, target, model.IsExisted);
                                        if (newTargetLeaf != null)
                                        {
                                            targetFolderCode = newTargetLeaf.ParentFolder;
                                            sendEventExtension = true;
                                        }
                                    }

                                    // With no replacement, continue skips this node's children and
                                    // leaves it checked without counting it.
                                    if (newTargetLeaf == null)
                                    {
                                        continue;
                                    }

                                    // Recording the target before migrating sends later nodes that
                                    // reach the same leaf into the already-mapped branch instead
                                    // of replacing it again.
                                    TargetMap.Add(target.ID, newTargetLeaf);
                                    if (isAleadyLC == true)
                                    {
                                        UpdateLinks(newTargetLeaf, source, newSourceLeaf);
                                    }
                                    else
                                    {
                                        // Copies the old target's links and bookmarks onto the
                                        // replacement, pointing those aimed at the old source to
                                        // newSourceLeaf. Generic ones are copied only when the
                                        // file itself was copied, that is for FileLocator.Data.
                                        // The replacement is then flagged as ALC-made, and when
                                        // its property object is new the leaf is also updated in
                                        // the database.
                                        MigrateLinks(target, newTargetLeaf, source, newSourceLeaf, newTargetLeaf.FileLocator == FileLocator.Data);
                                        var newPropertyCreated = false;
                                        var newProperty = newTargetLeaf.Property;
                                        if (newProperty == null)
                                        {
                                            newPropertyCreated = true;
                                            newProperty = GetPropertyCommon().Create(ServiceHelper().LoginService.Service);
                                            newTargetLeaf.Property = newProperty;
                                        }
                                        newProperty.SetValue(ALCFlagPropertyValueName, true);
                                        newProperty.Save();
                                        if (newPropertyCreated)
                                        {
                                            newTargetLeaf.UpdateDb();
                                        }
                                    }

                                    // Only leaves made by ReplaceLeaf are inserted into their
                                    // folder object and marked ReplacedByALC; reused and in-place
                                    // leaves are not inserted again.
                                    if (sendEventExtension)
                                    {
                                        newTargetLeaf.DataModel.LeafId = newTargetLeaf.LeafID;
                                        newTargetLeaf.ReplacedByALC = true;
                                        targetFolderCode.InsertLeaf(newTargetLeaf);
                                    }
                                }
                            }

                            // Every source replacement handled so far has its links to the old
                            // target repointed at newTargetLeaf. So a leaf replaced earlier in the
                            // run that links to this target follows the change.
                            _previouslyReplaced.Add(newSourceLeaf);
                            foreach (ILeafObject old in _previouslyReplaced)
                            {
                                UpdateLinks(old, target, newTargetLeaf);
                            }

                            model.CheckedState = false;
                            // Counted only once handled, so a pass that handles nothing ends the
                            // outer loop.
                            count++;
                        }
                    }
                    else
                    {
                        if (model.IndeterminatedState != true)
                        {
                            continue;
                        }

                        // Indeterminate means delete, and unlike the checked branch no mapped
                        // source is needed. An already mapped target is reused; otherwise
                        // DeleteLeaf adds a Delete leaf to the target's folder.
                        ILeafObject newTargetLeaf = null;
                        if (TargetMap.ContainsKey(target.ID))
                        {
                            newTargetLeaf = TargetMap[target.ID];
                        }
                        else
                        {
                            newTargetLeaf = DeleteLeaf(seletedSubmission, target);
                            if (newTargetLeaf != null)
                            {
                                targetFolderCode = newTargetLeaf.ParentFolder;
                                newTargetLeaf.DataModel.LeafId = newTargetLeaf.LeafID;
                                targetFolderCode.InsertLeaf(newTargetLeaf);
                            }
                            // The result is recorded even when null, so later nodes reaching this
                            // target take the mapped branch instead of calling DeleteLeaf again.
                            TargetMap.Add(target.ID, newTargetLeaf);
                        }

                        model.IndeterminatedState = false;
                        count++;
                    }

                    // Children are visited after the node itself. A child's source is this node's
                    // target, so it is already mapped when this node was handled.
                    count += PerformLifeCycleRecursively(seletedSubmission, model.Child);
                }
            }

            // Update cache
            UpdateLifeCycleCandidatesCache(TargetMap);

            return count;
        }

        /// <summary>
        /// Walks every link and bookmark of newSourceLeaf, the leaf whose links are edited, and
        /// repoints those aimed at targetLeaf to newTargetLeaf.
        /// </summary>
        private void UpdateLinks(ILeafObject newSourceLeaf, ILeafObject targetLeaf, ILeafObject newTargetLeaf)
        {
            foreach (ILeafLink rootLink in newSourceLeaf.Links)
            {
                UpdateLinksRecursively(rootLink, newSourceLeaf, targetLeaf, newTargetLeaf);
            }
        }

        private void UpdateLinksRecursively(ILeafLink leafLink, ILeafObject newSourceLeaf, ILeafObject targetLeaf, ILeafObject newTargetLeaf)
        {
            ILink link = leafLink.Link;
            if (link == null)
            {
                return;
            }
            VlmLink linkObj = null;
            VlmBookmark bookmarkObj = null;
            // Type 1 is handled as a link and 2 as a bookmark; any other type returns before its
            // children are visited.
            if (link.Type == 1L)
            {
                linkObj = link as VlmLink;
            }
            else if (link.Type == 2L)
            {
                bookmarkObj = link as VlmBookmark;
            }
            else
            {
                return;
            }

            // Only non-generic entries aimed at targetLeaf with an ExternalGoTo or LaunchFile
            // action change. For a Modify replacement the entry gets the new rendition key and
            // file name (empty when there is no file object), is saved, and is related to the new
            // pair. For a Delete replacement the entry is removed from the database. Other
            // operations leave it as it is.
            if (!leafLink.IsGeneric && leafLink.TargetLeaf != null && leafLink.TargetLeaf.ID == targetLeaf.ID)
            {
                if (link.ActionType == ActionType.ExternalGoTo || link.ActionType == ActionType.LaunchFile)
                {
                    if (newTargetLeaf.Operation == Operation.Modify)
                    {
                        string newTargetFilename = null;
                        if (newTargetLeaf.FileObject != null)
                        {
                            newTargetFilename = newTargetLeaf.FileObject.FullName;
                        }
                        if (newTargetFilename == null)
                        {
                            newTargetFilename = String.Empty;
                        }

                        if (linkObj != null)
                        {
                            linkObj.DestinationDocumentKey = newTargetLeaf.DmsRenditionKey;
                            linkObj.DestinationDocumentName = newTargetFilename;
                            linkObj.Save();
                            linkObj.Relate(newSourceLeaf, newTargetLeaf);
                        }
                        else
                        {
                            bookmarkObj.DestDocKey = newTargetLeaf.DmsRenditionKey;
                            bookmarkObj.DestDocName = newTargetFilename;
                            bookmarkObj.Save();
                            bookmarkObj.Relate(newSourceLeaf, newTargetLeaf);
                        }
                    }
                    else if (newTargetLeaf.Operation == Operation.Delete)
                    {
                        if (linkObj != null)
                        {
                            linkObj.DeleteDb();
                        }
                        else
                        {
                            bookmarkObj.DeleteDb();
                        }
                    }

                }
            }

            // Bookmark children are walked even when their parent entry was deleted above.
            if (leafLink is ILeafBookmark)
            {
                foreach (var child in (leafLink as ILeafBookmark).Children)
                {
                    UpdateLinksRecursively(child, newSourceLeaf, targetLeaf, newTargetLeaf);
                }
            }
        }

        /// <summary>
        /// Creates and inserts a Delete-operation leaf that supersedes leaf in the opened
        /// submission and returns it. Returns null without writing anything when leaf has no
        /// current folder there.
        /// </summary>
        private ILeafObject DeleteLeaf(ISubmission seletedSubmission, ILeafObject leaf)
        {
            ILeafObject codeLeaf = leaf.CreateLeafObject();
            // The title comes from the region's deleted-title rule, falling back to the leaf
            // object's default deleted title when that is empty; the description repeats it.
            var title = GetEctdFrameworkCommon.Value.GetDeletedTitle(leaf.Title, seletedSubmission.RegionConfiguration);
            if (StringHelper.IsNullOrEmpty(title, true))
            {
                title = codeLeaf.DefaultDeletedLeafTitle;
            }

            codeLeaf.Name = title;
            codeLeaf.Description = codeLeaf.Name;

            codeLeaf.LeafType = LeafType.Deleted;
            codeLeaf.Operation = Operation.Delete;
            codeLeaf.LifeCycleOrigin = leaf.LifeCycleOrigin;
            codeLeaf.ModifiedFile = leaf.LeafIdPath;
            codeLeaf.NodeGroupKey = leaf.NodeGroupKey;

            IFolderObject parent = GetCurrentFolder(seletedSubmission.Application.ID, seletedSubmission, leaf);
            if (parent == null)
            {
                // It was deleted by VCM Link and Bookmark before, no longer exists in the current sequence
                return null;
            }

            codeLeaf.ParentFolder = parent;
            // The first use of a folder caches its current MaxSortOrder; see _maxSortOrder for how
            // the base is applied.
            if (!_maxSortOrder.ContainsKey(parent.ID))
            {
                _maxSortOrder.Add(parent.ID, (parent.GetLeafNodes() as LeafObjectCollection).MaxSortOrder);
            }
            codeLeaf.SortOrder = _maxSortOrder[parent.ID] + leaf.SortOrder;
            codeLeaf.EctdConfigs = leaf.EctdConfigs;

            codeLeaf.InsertDb();

            // Writes an audit entry for the new leaf with its name, its LeafID and the word
            // "Delete".
            ServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(codeLeaf.ID, 4,
                "AuditTrail.LifeCycle.Delete.3", new string[] { codeLeaf.Name, codeLeaf.LeafID, "Delete" }));

            // Records the direct parent folder ID, whereas ReplaceLeaf records the ID chosen by
            // GetParentFolderId.
            _inheritLcCandidates.Add(new LeafObjectPairModel(codeLeaf.ParentFolder.ID.ToString(), codeLeaf.ID.ToString(), leaf.ID.ToString()));
            return codeLeaf;
        }

        /// <summary>
        /// Creates and inserts a Modify leaf that supersedes leaf in the opened submission, copying
        /// its metadata; Data-located files are also copied into the submission's metadata folder.
        /// Returns null with no leaf written when leaf has no current folder, a file of that name
        /// is already in the output folder, or isExisted is set. It also returns null when the
        /// source file or its copy cannot be obtained.
        /// </summary>
        private ILeafObject ReplaceLeaf(ISubmission seletedSubmission, ILeafObject leaf, bool isExisted)
        {
            ILeafObject newLeaf = leaf.CreateLeafObject();
            newLeaf.Name = leaf.Name;
            newLeaf.Description = leaf.Description;

            // Clears the DeletedFile and ReferencedFile flags and keeps every other LeafType flag.
            newLeaf.LeafType = leaf.LeafType & ~LeafType.DeletedFile & ~LeafType.ReferencedFile;
            newLeaf.Operation = Operation.Modify;
            newLeaf.LifeCycleOrigin = leaf.LifeCycleOrigin;
            newLeaf.ModifiedFile = leaf.LeafIdPath;
            newLeaf.NodeGroupKey = leaf.NodeGroupKey;

            IFolderObject parent = GetCurrentFolder(seletedSubmission.Application.ID, seletedSubmission, leaf);
            if (parent == null)
            {
                // It was deleted by VCM Link and Bookmark before, no longer exists in the current sequence
                // Null data should be handled carefully for upper funcs
                return null;
            }

            newLeaf.ParentFolder = parent;
            if (!_maxSortOrder.ContainsKey(parent.ID))
            {
                _maxSortOrder.Add(parent.ID, (parent.GetLeafNodes() as LeafObjectCollection).MaxSortOrder);
            }
            newLeaf.SortOrder = _maxSortOrder[parent.ID] + leaf.SortOrder;
            newLeaf.ReferenceLeafNodeKey = leaf.ReferenceLeafNodeKey;
            newLeaf.FileTag = leaf.FileTag;
            newLeaf.SiteId = leaf.SiteId;
            newLeaf.EctdConfigs = leaf.EctdConfigs;

            newLeaf.FileLocator = leaf.FileLocator;
            // Data-located files get their own copy; other locators share the old leaf's rendition
            // and checksum.
            if (newLeaf.FileLocator == FileLocator.Data)
            {
                // The folder copy and metadata folder creation run before the checks below, so
                // they stay in place even when the method then returns null.
                string copyFolder = GetApplicationExplorer.Value.GetCopyFolder(leaf, seletedSubmission);
                DmsFolder dmsFolderToCopy = GetApplicationExplorer.Value.CopyFolder(copyFolder, seletedSubmission);
                DmsFolder metadataFolder = GetApplicationExplorer.Value.CreateMetadataFolders(seletedSubmission, dmsFolderToCopy, parent, newLeaf, Operation.Modify);

                string fileName = leaf.FileObject.Name;
                if (GetApplicationExplorer.Value.FileExistsInOutputFolder(seletedSubmission, fileName, metadataFolder))
                {
                    return null;
                }

                if (isExisted)
                {
                    return null;
                }

                DmsFile newTargetFile = leaf.DmsRendition.Version.RetrieveDmsFile();
                if (newTargetFile == null)
                {
                    return null;
                }

                // The copied file starts at version label "1.0", and its rendition and checksum
                // then replace the old ones.
                DmsFile file = ServiceHelper().DmsManager.Copy(newTargetFile, metadataFolder, "1.0");
                if (file == null)
                {
                    return null;
                }

                newLeaf.DmsRendition = DmsRenditionService().GetByDmsFile(file, file.VersionLabel);
                newLeaf.DmsRenditionKey = newLeaf.DmsRendition.ID;
                using (IDmsMetaRepository metaRepository = ServiceHelper().GetDmsMetaRepository())
                {
                    newLeaf.Checksum = metaRepository.FileGetChecksumNoContentype(file);
                }
            }
            else
            {
                newLeaf.DmsRenditionKey = leaf.DmsRenditionKey;
                newLeaf.DmsRendition = leaf.DmsRendition;
                newLeaf.Checksum = leaf.Checksum;
            }

            // The href is rebuilt from the old href's file name; ResetHrefForProducts overrides it
            // when it returns a non-empty value.
            newLeaf.PrepareHref(Path.GetFileName(leaf.HRef));
            newLeaf.HRef = newLeaf.xlinkHref;

            string result = GetEctdFrameworkCommon.Value.ResetHrefForProducts(newLeaf);
            if (!StringHelper.IsNullOrEmpty(result, true))
            {
                newLeaf.HRef = result;
            }

            // Inserted only after every check above has passed, then audited with its name, LeafID
            // and file name.
            newLeaf.InsertDb();

            ServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(newLeaf.ID, 4,
                "AuditTrail.LifeCycle.Replace.3", new string[] { newLeaf.Name, newLeaf.LeafID, newLeaf.FileObject.Name }));

            // The recorded folder ID comes from GetParentFolderId, a level above the new leaf's
            // folder, not the folder itself.
            var oldParent = GetParentFolderId(newLeaf.ParentFolder);
            _inheritLcCandidates.Add(new LeafObjectPairModel(oldParent, newLeaf.ID.ToString(), leaf.ID.ToString()));

            return newLeaf;
        }

        /// <summary>
        /// Returns the ID of folder's parent, or folder's own ID when it has no parent. A
        /// CrossReference parent is not returned; the search restarts from that parent's parent.
        /// Tracing F under cross-reference X under G: X is skipped, and the call on G returns G's
        /// parent's ID, or G's ID if G is at the top.
        /// </summary>
        private string GetParentFolderId(IFolderObject folder)
        {
            var parent = folder?.ParentFolder;
            if (parent == null)
            {
                return folder.ID.ToString();
            }
            else
            {
                if (parent.FolderType != FolderType.CrossReference)
                {
                    return parent.ID.ToString();
                }
                else
                {
                    return GetParentFolderId(parent.ParentFolder);
                }
            }
        }

        /// <summary>
        /// Copies every link and bookmark of sourceLeaf onto newSourceLeaf, the leaf replacing it.
        /// Entries aimed at targetLeaf with an ExternalGoTo or LaunchFile action are redirected to
        /// newTargetLeaf; all others keep their target. leafCopied says whether the file itself was
        /// copied, which decides how generic entries are handled.
        /// </summary>
        private void MigrateLinks(ILeafObject sourceLeaf, ILeafObject newSourceLeaf, ILeafObject targetLeaf, ILeafObject newTargetLeaf, bool leafCopied)
        {
            foreach (ILeafLink rootLink in sourceLeaf.Links)
            {
                MigrateLinksRecursively(rootLink, null, newSourceLeaf, targetLeaf, newTargetLeaf, leafCopied);
            }
        }

        private void MigrateLinksRecursively(ILeafLink leafLink, IBookmark parent, ILeafObject newSourceLeaf, ILeafObject targetLeaf, ILeafObject newTargetLeaf, bool leafCopied)
        {
            ILink link = leafLink.Link;
            if (link == null)
            {
                return;
            }
            IHyperLink linkObj = null;
            IBookmark bookmarkObj = null;
            if (link.Type == 1L)
            {
                linkObj = link as IHyperLink;
            }
            else if (link.Type == 2L)
            {
                bookmarkObj = link as IBookmark;
            }
            else
            {
                return;
            }

            ILeafObject targetCopy = null;
            bool isNewTargetDeleted = false;

            // targetCopy is the leaf the copied entry will point at. It is redirected only for
            // entries aimed at targetLeaf with one of the two actions, and a Delete replacement
            // drops the entry instead of copying it.
            if (leafLink.TargetLeaf != null && leafLink.TargetLeaf.ID == targetLeaf.ID)
            {
                if (link.ActionType == ActionType.ExternalGoTo || link.ActionType == ActionType.LaunchFile)
                {
                    targetCopy = newTargetLeaf;

                    // The new leaf that already exists and has been replaced will be deleted.
                    if (newTargetLeaf.Operation == Operation.Delete)
                    {
                        isNewTargetDeleted = true;
                    }
                }
                else
                {
                    targetCopy = leafLink.TargetLeaf as ILeafObject;
                }
            }
            else
            {
                targetCopy = leafLink.TargetLeaf as ILeafObject;
            }

            // tempBookmark becomes the parent of the children below, so a copied tree keeps its
            // shape. Without a file copy, a generic bookmark is not copied and the original serves
            // as parent. After a hyperlink or a dropped entry it stays null, so the children are
            // copied with no parent.
            IBookmark tempBookmark = null;
            if (!isNewTargetDeleted)
            {
                if (linkObj != null)
                {
                    // Generic hyperlinks are copied only when the file was copied; non-generic
                    // ones are always copied with their chosen target.
                    if (leafLink.IsGeneric == true)
                    {
                        if (leafCopied)
                        {
                            linkObj.CopyTo(newSourceLeaf, targetCopy, true, null);
                        }
                    }
                    else
                    {
                        linkObj.CopyTo(newSourceLeaf, targetCopy);
                    }
                }
                else
                {
                    // when make copy of a leaf with bookmarks (not with links) using a tool,
                    // we could not get copy of bookmark or bookmark tree
                    if (leafLink.IsGeneric == true)
                    {
                        if (leafCopied)
                        {
                            tempBookmark = bookmarkObj.CopyTo(newSourceLeaf, targetCopy, parent, true, null);
                        }
                        else
                        {
                            tempBookmark = bookmarkObj;
                        }
                    }
                    else
                    {
                        tempBookmark = bookmarkObj.CopyTo(newSourceLeaf, targetCopy, parent);
                    }

                }
            }

            // Bookmark children are processed even when their parent entry was dropped.
            if (leafLink is ILeafBookmark)
            {
                foreach (var child in (leafLink as ILeafBookmark).Children)
                {
                    MigrateLinksRecursively(child, tempBookmark, newSourceLeaf, targetLeaf, newTargetLeaf, leafCopied);
                }
            }
        }

        #endregion

        #region Check File in metadata folder
        /// <summary>
        /// Check if file exist in outputfolder
        /// </summary>
        /// <param name="openedAppKey"></param>
        /// <param name="submissionKey"></param>
        /// <param name="candidates"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<List<AutoLifeCycleModel>> CheckFileExistsInOutputFolder(long openedAppKey, long submissionKey, List<AutoLifeCycleModel> candidates)
        {
            // Sets IsExisted on each given model whose leaf already has a file of the same name in
            // its metadata folder in the opened submission. Only the listed models are checked,
            // not their children. Leaves located by Reference or with a Delete operation are
            // skipped, as are leaves whose metadata folder is not found. Returns the same list.
            IEctdApplication application = await GetApplicationFunc.Value.GetApplication(openedAppKey);
            ISubmission openSubmission = application.Submissions.Cast<ISubmission>().
                                                    Where(x => x.ID == submissionKey).FirstOrDefault();
            try
            {
                foreach (AutoLifeCycleModel model in candidates)
                {
                    // Ensure assign the selected leaf for life cycle to the metadata folder
                    EctdTreeNode leafNode = GetApplicationExplorer.Value.GetEctdNode(application.ID, openSubmission.ID, long.Parse(model.LeafID));
                    ILeafObject leaf = leafNode?.LeafObject;
                    if (leaf != null)
                    {
                        if (leaf.FileLocator != FileLocator.Reference && leaf.Operation != Operation.Delete)
                        {
                            // CopyFolder runs for every eligible leaf, even when the lookup below
                            // then finds no metadata folder.
                            string copyFolder = GetApplicationExplorer.Value.GetCopyFolder(leaf, openSubmission);
                            GetApplicationExplorer.Value.CopyFolder(copyFolder, openSubmission);
                            var parentFolder = GetCurrentFolder(application.ID, openSubmission, leaf);
                            using (IDmsMetaRepository metaRepository = ServiceHelper().GetDmsMetaRepository())
                            {
                                // The metadata folder path is built as application name /
                                // submission name / the leaf's parent folder LeafPath and looked
                                // up on the volume of the leaf's own file.
                                string rootPath = $"{application.Name}/{openSubmission.Name}/{leaf.ParentFolder.LeafPath}";
                                string driverServiceEndpoint = ServiceHelper().DmsManager.GetDriverServiceEndpoint(leaf.FileObject.Dms);

                                DmsVolume volume = metaRepository.GetVolume(driverServiceEndpoint, leaf.FileObject.Volume);
                                DmsFolder metadataFolder = metaRepository.VolumeGetDmsFolder(volume, rootPath);
                                if (metadataFolder == null)
                                {
                                    continue;
                                }

                                string fileName = leaf.FileObject.Name;
                                if (GetApplicationExplorer.Value.FileExistsInOutputFolder(openSubmission, fileName, metadataFolder))
                                {
                                    model.IsExisted = true;
                                }
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                Log.Error("CheckFileExistsInOutputFolder throws exception", ex);
                throw;
            }

            return await Task.FromResult(candidates);
        }
        #endregion

        #region Validate AutoLifeCycle
        /// <summary>
        /// Validate the candidates, check the selectedleaves, checked when modify, indeterminated when delete
        /// </summary>
        /// <param name="openedAppKey"></param>
        /// <param name="submissionKey"></param>
        /// <param name="candidates"></param>
        /// <returns>bool, AutoLifeCycleModel</returns>
        public async Task<(bool, AutoLifeCycleModel)> ValidateLeaves(long openedAppKey, long submissionKey, List<AutoLifeCycleModel> candidates)
        {
            // Checks that no leaf is marked both to be modified and to be deleted across all
            // candidate trees. Below each root, a checked node that is not NoneState counts as
            // Modify and an indeterminate one as Delete. One dictionary is shared by every root,
            // so leaf 42 checked under one root and indeterminate under another fails. Returns
            // false with the first conflicting model, or true with an empty model.
            IEctdApplication application = await GetApplicationFunc.Value.GetApplication(openedAppKey);
            ISubmission openSubmission = application.Submissions.Cast<ISubmission>().
                                                    Where(x => x.ID == submissionKey).FirstOrDefault();

            IDictionary<long, Operation> validLeaves = new Dictionary<long, Operation>();
            AutoLifeCycleModel inValidNode = new AutoLifeCycleModel();
            foreach (AutoLifeCycleModel model in candidates)
            {
                if (!ValidateLeavesRecursive(application, model.Child, validLeaves, ref inValidNode))
                {
                    return await Task.FromResult((false, inValidNode));
                }
            }

            return await Task.FromResult((true, new AutoLifeCycleModel()));
        }

        /// <summary>
        /// Records each acting node's leaf and operation and fails on a conflict. CheckedState wins
        /// when both states are set. Children are visited only below acting nodes whose leaf the
        /// application resolves.
        /// </summary>
        private bool ValidateLeavesRecursive(IEctdApplication openedApp, List<AutoLifeCycleModel> candidates, IDictionary<long, Operation> validate, ref AutoLifeCycleModel inValidNode)
        {
            foreach (AutoLifeCycleModel model in candidates)
            {
                if (model.IndeterminatedState || (model.CheckedState && !model.NoneState))
                {
                    ILeafObject leaf = openedApp.GetLeaf(long.Parse(model.LeafID));
                    if (leaf != null)
                    {
                        Operation operation = model.CheckedState ? Operation.Modify : Operation.Delete;
                        if (validate.ContainsKey(leaf.ID))
                        {
                            if (validate[leaf.ID] != operation)
                            {
                                inValidNode = model;
                                return false;
                            }
                        }
                        else
                        {
                            validate.Add(leaf.ID, operation);
                        }

                        if (!ValidateLeavesRecursive(openedApp, model.Child, validate, ref inValidNode))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Clears Parent on the given model and, recursively, on every model below it, then returns
        /// the same model.
        /// </summary>
        private AutoLifeCycleModel SetValueParent(AutoLifeCycleModel parentModel)
        {
            parentModel.Parent = null;

            for (int i = 0; i < parentModel.Child.Count(); i++)
            {
                if (parentModel.Child[i].Child != null && parentModel.Child[i].Child.Count() > 0)
                {
                    SetValueParent(parentModel.Child[i]);
                }
                else
                {
                    parentModel.Child[i].Parent = null;
                }
            }

            return parentModel;
        }
        #endregion

        /// <summary>
        /// Update the candidates cache, or delete it when no target map is given
        /// </summary>
        /// <param name="targetMap"></param>
        public void UpdateLifeCycleCandidatesCache(IDictionary<long, ILeafObject> targetMap = null)
        {
            // Stores the per-user target map, or removes it when no map is given. The cache
            // manager is chosen by user name and the Application type name, and the key includes
            // the user name as well. GetLifecycleCandidates calls this with no argument so each
            // candidate search starts from an empty cache.
            string userName = ServiceHelper().LoginService.User.Name;
            ICacheManager cacheManager = GetCacheFactory().GetCacheManager(userName, typeof(Application).FullName);
            string key = String.Format(TargetMapKey, userName);
            if (targetMap == null)
            {
                cacheManager.RemoveData(key);
                return;
            }
            cacheManager.AddOrUpdatePermanently(key, targetMap);
        }

        /// <summary>
        /// Get Candidates cache
        /// </summary>
        /// <returns>Target map</returns>
        public IDictionary<long, ILeafObject> GetLifeCycleCandidatesCache()
        {
            // Returns the cached map when the cached value is a Dictionary<long, ILeafObject>.
            // Otherwise, including when nothing is cached, it returns a new empty dictionary that
            // is not stored until the next update.
            string userName = ServiceHelper().LoginService.User.Name;
            ICacheManager cacheManager = GetCacheFactory().GetCacheManager(userName, typeof(Application).FullName);
            string key = String.Format(TargetMapKey, userName);
            IDictionary<long, ILeafObject> targetMap = (cacheManager.GetData(key) as Dictionary<long, ILeafObject>) ?? new Dictionary<long, ILeafObject>();
            return targetMap;
        }
    }
}
