/*
 * Builds and post-processes the outline trees of an eCTD dossier for a viewer API.
 * InitailApplicationTree and ProcessTreeViewNodeExpand pick the sequences for a view mode and let
 * a region-specific node builder produce LeafNode lists using the dossier's workflow statuses. A
 * fixed chain of passes then flags duplicate and lifecycle leaves, collapses or hides lifecycle
 * chains, and marks comments, annotations, locks and missing privileges before reordering folders.
 * In Production stage it also reconciles leaf and section workflow statuses and can trigger one
 * recalculation. InitiateRaTree builds a tree of submission types, top sequences and related
 * sequences, which GetRelatedSequenceList walks; GetUrlRepository picks the path a leaf opens, and
 * NotifyNPrSubmission checks US dossiers for uncached sequences.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree;
using VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.PDF.Vlm;
using VELTATIA.TRS.Common.Security;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Core.Logic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionWorkflow;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Ectd.Region.US.Entity;
using VELTATIA.TRS.Viewer.Ectd.Region.US.V3_3.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.eCTDXPress.Service.Contract;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EctdApplication = VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Outline
{
    /// <summary>
    /// Most passes in this class change the LeafNode lists they receive in place and recurse into
    /// Children. The list instance handed back to the caller therefore carries every flag, removal
    /// and reorder made along the way.
    /// </summary>
    public class EctdOutlineBusness : ViewerBaseBusiness, IOutlineBusiness
    {
        /// <summary>
        /// The logger is created with typeof(OutlineTreeBusiness), so entries written by this class
        /// appear under that logger's name.
        /// </summary>
        private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof(OutlineTreeBusiness));
        
        /// <summary>
        /// Resolved once when the instance is created. FilterLeavesHaveComment uses it to load the
        /// dossier's PDF annotations.
        /// </summary>
        private AnnotationReportBusiness _annotationReportBusiness = DIContainerAccess.Instance.Resolve<AnnotationReportBusiness>();

        /// <summary>
        /// isDisplayComment uses this to fetch the groups of the current user whenever a comment is
        /// scoped to a group. Each group comment that is checked costs one call.
        /// </summary>
        private VELTATIA.TRS.Viewer.UserManagement.Interface.IUserGroupBusiness _userGroupBussiness = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.UserManagement.Interface.IUserGroupBusiness>();
        /// <summary>
        /// GetDossierSearchDBAccess creates this lazily and then reuses it for the life of this
        /// object. There is one cached instance per transaction flag.
        /// </summary>
        private IDossierSearchDBAccess _dossierSearchDBAccessWithTransaction;
        private IDossierSearchDBAccess _dossierSearchDBAccessWithoutTransaction;
        /// <summary>
        /// Backing field for VELVOVOUser, filled on first read.
        /// </summary>
        private TrsUser _trsUser;
        /// <summary>
        /// Localized strings keyed by resource name. CheckDuplicateLeafs, BuildLicycleNodes and
        /// SetTooltipAndIconForLifeCycleLeaf read keys such as Document.Duplicate and
        /// Invalid.LifeCycle.Document from it. It must hold those keys before a duplicate or a
        /// broken chain is met. A missing key makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<string, string> Resources { get; set; }
        [global::Unity.Dependency]
        protected Func<IServiceHelper> ServiceHelper { get; set; }
        [global::Unity.Dependency]
        public Func<TrsUser> CreateTrsUser { get; set; }
        /// <summary>
        /// Creates the user object on the first read and keeps it for later reads. While
        /// CreateTrsUser is null, nothing is created and every read returns null. UpdateLockSection
        /// calls GetUserById on it to name the owner of a lock.
        /// </summary>
        protected TrsUser VELVOVOUser
        {
            get
            {
                if (_trsUser == null && CreateTrsUser != null)
                {
                    _trsUser = CreateTrsUser();
                }

                return _trsUser;
            }
        }
        /// <summary>
        /// Builds the region-specific eCTD manager in three steps. It resolves an ACL DB access
        /// with the constructor argument false, then a granted-object business around it, and
        /// finally the manager with that business and the current user. A new manager is resolved
        /// on every call; nothing is cached.
        /// </summary>
        protected IEctdManagerBusiness GetEctdManagerBusiness(string regionName = "")
        {
            var aclEntryDBAccess = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface.IAclEntryDBAccess>(new List<object> { false });
            var grantedObjectBusiness = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.UserManagement.Interface.IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });
            // The registration name is the upper-cased region followed by EctdManager; for
            // example, region us resolves USEctdManager. With the default empty region the name is
            // just EctdManager.
            return DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>(regionName.ToUpper() + "EctdManager", new List<object> { grantedObjectBusiness, this.CurrentUser });
        }
        /// <summary>
        /// Resolves a DossierManager from the container on each call. Callers use it to read
        /// workflow-status dictionaries from the cache and from the database.
        /// </summary>
        protected DossierManager GetDossierManager(string regionName = "")
        {
            return DIContainerAccess.Instance.Resolve<DossierManager>();
        }

        /// <summary>
        /// Wraps the cached search DB access for the requested transaction mode, together with the
        /// current user, in a dossier search business. NotifyNPrSubmission calls it with false to
        /// find other dossiers that share an application number.
        /// </summary>
        protected IDossierSearchBusiness GetDossierSearchBusiness(bool isTransaction = false)
        {
            return DIContainerAccess.Instance.Resolve<IDossierSearchBusiness>(new List<object> { GetDossierSearchDBAccess(isTransaction), this.CurrentUser });
        }
        /// <summary>
        /// Returns the cached instance for the given flag, resolving it on first use with true or
        /// false as its constructor argument. Because of the null-coalescing assignment, later
        /// calls with the same flag never reach the container.
        /// </summary>
        private IDossierSearchDBAccess GetDossierSearchDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
                return _dossierSearchDBAccessWithTransaction ?? (_dossierSearchDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IDossierSearchDBAccess>(new List<object> { true }));
            else
                return _dossierSearchDBAccessWithoutTransaction ?? (_dossierSearchDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IDossierSearchDBAccess>(new List<object> { false }));
        }
        /// <summary>
        /// Unlike the search DB access, nothing is cached here. Each call resolves a new
        /// IDossierDBAccess with the flag as its constructor argument.
        /// </summary>
        protected IDossierDBAccess GetDossierDBAccess(bool isTransaction = false)
        {

            if (isTransaction)
                return DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { true });
            else
                return DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false });
        }
        /// <summary>
        /// Decides which file the client opens for a leaf and returns it as a two-item list: the
        /// folder path from LeafFolderPath, then the file path. The choice depends on the dossier
        /// stage. Failures come back as Success false with a message subject that the client can
        /// localize.
        /// </summary>
        public virtual ApiResult GetUrlRepository(EctdApplication eCTDApp,  Models.NodeAttribute.NodeAttributeModel currentNode)
        {
            var result = new ApiResult();

            try
            {
                // GetFilePath returns a tuple of file path, a flag and folder path. The Viewer
                // branch turns a false flag into a source-file warning. When the tuple is null,
                // all three keep their empty or false defaults.
                var pathResult = GetFilePath(eCTDApp, currentNode.leafId, currentNode.sequenceNumber, currentNode.treeParentFullPath);

                var folderPath = string.Empty;
                var filePath = string.Empty;
                var accessMAG = false;
                if (pathResult != null)
                {
                    filePath = pathResult.Item1;
                    accessMAG = pathResult.Item2;
                    folderPath = pathResult.Item3;
                }

                // The leaf is looked up in the submission for the node's sequence, by leaf ID and
                // parent path. Only the Production branch reads it, to get its destination,
                // reference source and in-progress path.
                Leaf leaf = eCTDApp.Submissions[currentNode.sequenceNumber]?.AllNodeContent?.GetLeafContent(currentNode.leafId, currentNode.treeParentFullPath);

                #region pvlmstage
                // Viewer stage returns the path from GetFilePath whenever its volume is reachable.
                // An unreachable volume gives Success false with no message.
                if(eCTDApp.Stage == DossierStage.Viewer)
                {
                    if(CanAccessVolume(filePath))
                    {
                        // A false flag still returns the paths with Success true. It only adds a
                        // negative OutLine.OpenRepository.SourceFile message for the client to
                        // show.
                        if (!accessMAG)
                        {
                            result.Messages = new List<ErrorMessage> { new ErrorMessage() { MessageSubject = "OutLine.OpenRepository.SourceFile", Type = MessageType.Negative } };

                        }

                        result.Result = new List<object>
                        {
                            new LeafFolderPath().GetFolderPath(filePath, folderPath),
                            filePath
                        };
                        result.Success = true;
                    }
                    else
                    {
                        result.Success = false;
                    }
                    
                }
                #endregion

                #region production stage
                else if(eCTDApp.Stage == DossierStage.Production)
                {
                    // Production stage chooses among three paths. With no destination it uses the
                    // reference source. With a destination it uses the in-progress FullPath when
                    // that volume is reachable and CanOpenInprogressLeaf allows it, or the
                    // GetFilePath result when that check refuses.
                    bool IsDestinationPathExsit = !string.IsNullOrEmpty(leaf.Destination);

                    var referenceSource = leaf.ReferenceSource?.FullPath;
                    var inprogressPath = leaf.FullPath;
                    string opensourceVDPath = string.Empty;

                    if(!IsDestinationPathExsit)
                    {
                        // An empty reference source records a NotMapping failure here. Execution
                        // then goes on to the volume check below, which decides whether the method
                        // throws.
                        if (string.IsNullOrEmpty(referenceSource))
                        {
                            result.Success = false;
                            result.Messages = new List<ErrorMessage> { new ErrorMessage() { MessageSubject = "NotMapping|" + referenceSource, Type = MessageType.Unrelated } };
                        }

                        if (!CanAccessVolume(referenceSource))
                        {
                            result.Success = false;
                            result.Messages = new List<ErrorMessage> { new ErrorMessage() { MessageSubject = "NotMapping|" + referenceSource, Type = MessageType.Unrelated } };
                            // The throw goes to the catch block, which uses the message
                            // NotMapping|<reference path> as the message subject. The messages set
                            // just above are replaced there.
                            throw new Exception("NotMapping|" + referenceSource);
                        }

                        opensourceVDPath = referenceSource;

                        result.Result = new List<object>
                            {
                                new LeafFolderPath().GetFolderPath(opensourceVDPath, folderPath),
                                opensourceVDPath
                            };
                        result.Success = true;
                    }
                    else if(!CanAccessVolume(inprogressPath))
                    {
                        if (!CanAccessVolume(referenceSource))
                        {
                            result.Success = false;
                            result.Messages = new List<ErrorMessage> { new ErrorMessage() { MessageSubject = "NotMapping|" + inprogressPath, Type = MessageType.Unrelated } };
                            return result;
                        }
                    }
                    else if(!CanOpenInprogressLeaf(leaf))
                    {
                        // The in-progress volume is reachable but the leaf may not be opened while
                        // in progress, so the path from GetFilePath is served instead.
                        opensourceVDPath = filePath;
                    }
                    else
                    {
                        // The in-progress file is reachable and may be opened, so its FullPath is
                        // served directly.
                        opensourceVDPath = inprogressPath;
                    }

                    result.Result = new List<object>
                            {
                                new LeafFolderPath().GetFolderPath(opensourceVDPath, folderPath),
                                opensourceVDPath
                            };
                    result.Success = true;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Errors are logged and mapped to message subjects by their text. An exact
                // ELNEREN.NotCompiled, any text containing NotMapping (passed on unchanged) and
                // any text containing FileNotFound each get a subject. Any other exception leaves
                // Messages as they were when it was thrown.
                _log.Error("Error at GetUrlRepository.", ex);
                result.Success = false;
                if (ex.Message.ToString() == "ELNEREN.NotCompiled")
                {
                    result.Messages = new List<ErrorMessage> { new ErrorMessage() { MessageSubject = ("ELNEREN.OpenRepository.NotCompiled"), Type = MessageType.Unrelated } };
                }
                else if (ex.Message.ToString().Contains("NotMapping"))
                {
                    result.Messages = new List<ErrorMessage> { new ErrorMessage() { MessageSubject = ex.Message.ToString(), Type = MessageType.Unrelated } };
                }
                else if (ex.Message.ToString().Contains("FileNotFound"))
                {
                    result.Messages = new List<ErrorMessage> { new ErrorMessage() { MessageSubject = ("Access.Feature.error"), Type = MessageType.Unrelated } };
                }
            }

            return result;
        }
        /// <summary>
        /// Builds the first-level nodes of the outline for one view type. It returns the builder's
        /// nodes sorted by ModuleNumber, lock-marked in Production with integration, and with
        /// CanAccess cleared on leaves the user may not open.
        /// </summary>
        public virtual List<LeafNode> InitailApplicationTree(EctdApplication eCTDApp, string viewtype, string currentSequence,
            LeafNode selectedNode, List<LeafNode> sequenceTree, OutlineModel result, string langcode = "", bool isTOC = false)
        {
            var leafNodes = new List<LeafNode>();
            List<string> sequenceNumbers = new List<string>() { currentSequence };

            // Single keeps only currentSequence. RelatedSequenceView walks sequenceTree from
            // selectedNode and also stores the comma-joined list on result. Any other view type
            // takes every submission key in dictionary order.
            if (viewtype == "Single")
            {
            }
            else if (viewtype == "RelatedSequenceView")
            {
                sequenceNumbers = GetRelatedSequenceList(sequenceTree, selectedNode);
                result.ListRelatedSequence = string.Join(",", sequenceNumbers);
            }
            else
            {
                sequenceNumbers = eCTDApp.Submissions.Keys.ToList();
            }

            var dossierManager = GetDossierManager();
            // Workflow statuses are kept in a dictionary keyed by dossier key. The cached copy is
            // topped up from the database when this dossier's key is missing, so that the builder
            // call below can index it safely.
            var workflowStatusDict = dossierManager.GetListWorklowStatusFromDBFromCache(eCTDApp);
            if (!workflowStatusDict.ContainsKey(eCTDApp.DossierKey))
            {
                workflowStatusDict[eCTDApp.DossierKey] = dossierManager.GetListWorklowStatusFromDB(eCTDApp, eCTDApp.DossierKey);
            }

            foreach (var sequenceNumber in sequenceNumbers)
            {
                if (eCTDApp.Submissions.ContainsKey(sequenceNumber))
                {
                    var submission = eCTDApp.Submissions[sequenceNumber];
                    var identifier = eCTDApp.DossierKey;
                    // A grouped submission reads the workflow statuses of its primary submission's
                    // dossier key. That entry is loaded into the same dictionary the first time it
                    // is needed and reused for later sequences.
                    if (submission is IGroupSubmission)
                    {
                        var groupSubmission = submission as IGroupSubmission;
                        if (groupSubmission != null)
                        {
                            if (groupSubmission.PrimarySubmission != null)
                            {
                                identifier = groupSubmission.PrimarySubmission.DossierKey;
                                if (!workflowStatusDict.ContainsKey(identifier))
                                {
                                    workflowStatusDict[identifier] = dossierManager.GetListWorklowStatusFromDB(eCTDApp, identifier);
                                }
                            }
                        }
                    }

                    // The builder is chosen by region; for example, region US resolves the
                    // registration USEctdNodeBuilder. It appends the submission's nodes to
                    // leafNodes below selectedNode, with TOC mode off.
                    var eCTDNodeBuilder = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.Ectd.Interface.IEctdNodeBuilder>
                        (eCTDApp.Region.ToUpper() + "EctdNodeBuilder");
                    eCTDNodeBuilder.BuildNodeForSubmission(submission, viewtype, false, leafNodes, selectedNode, workflowStatusDict[identifier]);                    
                }
            }

            // OrderBy is a stable sort, so nodes with equal ModuleNumber keep the order in which
            // their sequences were processed.
            if (leafNodes.Count > 0)
                leafNodes = leafNodes.OrderBy(e => e.ModuleNumber).ToList();

            if (eCTDApp.Stage == DossierStage.Production && leafNodes != null && leafNodes.Count > 0)
            {
                // The highest sequence number by string comparison is passed on as the workflow
                // sequence. With zero-padded numbers such as 0002 and 0010, this is the
                // numerically latest one.
                UpdateLockSection(eCTDApp, leafNodes, sequenceNumbers.Max(), viewtype);
            }

            // Privilege marking runs last so that it also covers the nodes added by the builder
            // for every sequence.
            FilterPriviledgeLeafs(eCTDApp, leafNodes);

            return leafNodes;
        }

        /// <summary>
        /// Builds the children of currentNode for one view mode and returns them, plus any workflow
        /// trees changed by a recalculation. The pass order matters. Duplicates are flagged before
        /// lifecycle chains are built. Chains are formed before comment flags, title merging and
        /// sorting. Privilege marking runs last over the final list.
        /// </summary>
        public virtual ExpandNodeResultModel ProcessTreeViewNodeExpand(EctdApplication eCTDApp, List<string> sequenceNumbers, string viewMode,
            LeafNode currentNode, bool isTOCView, ref int nextPage, string langcode = "", string workflowSequenceNumber = null,
            WorkflowStatusEnum workflowStatus = WorkflowStatusEnum.Active, TransitionRule transitionRule = null,
            bool isOrderDescending = false, WorkflowItem[] treeNodes = null)
        {
            var result = new ExpandNodeResultModel();
            var expandNodes = new List<LeafNode>();
            List<string> sequenceNumbersOrder = new List<string>();
            if (viewMode == "Single")
            {
                // Single uses the first requested sequence; on an empty list that is null, which
                // matches no submission key.
                sequenceNumbersOrder = new List<string> { sequenceNumbers.FirstOrDefault() };
            }
            else if (viewMode == "RelatedSequenceView")
            {
                // RelatedSequenceView ignores sequenceNumbers and takes every submission key of
                // the dossier. Other modes use the list as given.
                sequenceNumbersOrder = eCTDApp?.Submissions?.Keys.ToList();
            }
            else
            {
                sequenceNumbersOrder = sequenceNumbers;
            }
            // With isOrderDescending, the sequences are reversed by string comparison so that the
            // newest zero-padded sequence is built first and its nodes come first in expandNodes.
            sequenceNumbersOrder = isOrderDescending ? sequenceNumbersOrder.OrderDescending().ToList() : sequenceNumbersOrder;
            var dossierManager = GetDossierManager();
            var workflowStatusDict = dossierManager.GetListWorklowStatusFromDBFromCache(eCTDApp);
            if (!workflowStatusDict.ContainsKey(eCTDApp.DossierKey))
            {
                workflowStatusDict[eCTDApp.DossierKey] = dossierManager.GetListWorklowStatusFromDB(eCTDApp, eCTDApp.DossierKey);
            }

            foreach (var sequenceNumber in sequenceNumbersOrder)
            {
                if (eCTDApp.Submissions.ContainsKey(sequenceNumber))
                {
                    var submission = eCTDApp.Submissions[sequenceNumber];
                    var identifier = eCTDApp.DossierKey;
                    if (submission is IGroupSubmission)
                    {
                        var groupSubmission = submission as IGroupSubmission;
                        if (groupSubmission != null)
                        {
                            if (groupSubmission.PrimarySubmission != null)
                            {
                                identifier = groupSubmission.PrimarySubmission.DossierKey;
                                if (!workflowStatusDict.ContainsKey(identifier))
                                {
                                    workflowStatusDict[identifier] = dossierManager.GetListWorklowStatusFromDB(eCTDApp, identifier);
                                }
                            }
                        }
                    }

                    // Unlike InitailApplicationTree, this builder is resolved with the current
                    // user as a constructor argument and is told whether the TOC view is shown.
                    var eCTDNodeBuilder =
                        DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.Ectd.Interface.IEctdNodeBuilder>
                            (eCTDApp.Region.ToUpper() + "EctdNodeBuilder", new List<object> { this.CurrentUser });
                    eCTDNodeBuilder.BuildNodeForSubmission(submission, viewMode, isTOCView, expandNodes, currentNode, workflowStatusDict[identifier]);
                }
            }

            // progress recalculate if current stage is Production

            if (eCTDApp.Stage == DossierStage.Production && !isTOCView && expandNodes != null && expandNodes.Count > 0 && viewMode != "RelatedSequenceView")
            {
                // Workflow reconciliation and lock marking run only in Production, outside the TOC
                // and related-sequence views, and only when nodes were built. Otherwise
                // result.UpdateTrees and IsRecalculateSucess are left untouched.
                var success = false; 
                result.UpdateTrees = UpdateWorkflowStatusForIntegrationMode(eCTDApp, expandNodes, workflowSequenceNumber, viewMode, treeNodes, langcode, out success);
                result.IsRecalculateSucess = success;
                UpdateLockSection(eCTDApp, expandNodes, workflowSequenceNumber, viewMode);
            }
            // Duplicates are flagged before chains are built. A leaf already marked DuplicateFile
            // then keeps that code at a chain start, because BuildLicycleNodes only sets a
            // chain-start error when ErrorCode is None.
            CheckDuplicateLeafs(expandNodes);
            if (viewMode != "Single")
            {
                // Lifecycle chains span several sequences, so Single view, which shows one
                // sequence, skips them.
                BuildLicycleNodes(eCTDApp, expandNodes, currentNode, viewMode, isOrderDescending);
            }

            FilterLeavesHaveComment(expandNodes, eCTDApp);
            MergeDuplicateTitleNode(expandNodes, eCTDApp);
            SortFolderNodes(expandNodes, isTOCView);
            // ICH metadata folders belonging to the last requested sequence are moved to the top.
            // SortFolderNodes excludes them, so this step runs after it.
            SortICHMetadataNode(expandNodes, sequenceNumbers.LastOrDefault());
            FilterPriviledgeLeafs(eCTDApp, expandNodes);
            result.LeafNodes = expandNodes;

            return result;
        }
        /// <summary>
        /// Within one list level, leaf nodes with the same LeafId and Submission count as
        /// duplicates. The first keeps its state; each later one gets DuplicateFile and a tooltip
        /// formatted from Resources[Document.Duplicate] with the first leaf's LeafId and DocTitle.
        /// Three leaves with ID a1 in sequence 0003 give two flagged copies. Duplicates are not
        /// compared across levels; folders are recursed into separately.
        /// </summary>
        protected void CheckDuplicateLeafs(List<LeafNode> leafs)
        {
            foreach (var dupLeafGrouping in leafs.Where(x => x.NodeType == NodeType.leaf.ToString())
                .GroupBy(l => new { l.LeafId, l.Submission }))
            {
                var dupLeafList = dupLeafGrouping.ToList();
                if (dupLeafList.Count > 0)
                {
                    for (int i = 1; i < dupLeafList.Count; i++)
                    {
                        dupLeafList[i].ErrorCode = DocumentErrorCode.DuplicateFile;
                        dupLeafList[i].ToolTip = string.Format(
                            Resources["Document.Duplicate"], dupLeafList[0].LeafId, dupLeafList[0].DocTitle);
                    }
                }
            }

            foreach (var node in leafs)
            {
                if (node.IsLeaf) continue;
                if (node.Children == null) continue;
                if (node.Children.Count == 0) continue;

                CheckDuplicateLeafs(node.Children);
            }
        }

        /// <summary>
        /// Merges nodes that share an English title when that title appears on more than one node
        /// that is neither a leaf, a folder nor a module. Only the node whose submission has the
        /// highest DTD version survives. For example, titles from sequences with DTD 2.01 and 3.3
        /// keep the 3.3 node. The title is taken from the DescriptionTitle entry whose Code is en.
        /// </summary>
        protected void MergeDuplicateTitleNode(List<LeafNode> expandNodes, EctdApplication eCTDApp)
        {
            try
            {
                var folderHasDuplicateNameList = expandNodes.Where(e => !e.IsLeaf && (e.NodeType != NodeType.folder.ToString() && e.NodeType != NodeType.module.ToString())).GroupBy(x =>
                    x.DescriptionTitle.Where(a => a.Code == "en").FirstOrDefault()?.Description).Where(g => g.Count() > 1).Select(e => e.Key).ToList();

                if (folderHasDuplicateNameList == null || folderHasDuplicateNameList.Count == 0)
                    return;

                foreach (var duplicateTitleNode in folderHasDuplicateNameList)
                {
                    var mapping = new Dictionary<string, LeafNode>();
                    // All nodes with that English title are collected here, whatever their type. A
                    // leaf carrying the same title is therefore removed together with the folders.
                    var duptileNodeFolders = expandNodes.Where(e => e.DescriptionTitle.FirstOrDefault(x => x.Code == "en")
                               .Description.Equals(duplicateTitleNode)).ToList();
                    if (duptileNodeFolders == null || duptileNodeFolders.Count == 0)
                        continue;

                    foreach (var duptileNodeFolder in duptileNodeFolders)
                    {
                        var submission = eCTDApp.Submissions[duptileNodeFolder.Submission];
                        // The nodes of each title are keyed by their submission's DTD version.
                        // TryAdd keeps only the first node per version. Nodes whose submission has
                        // no version take no part in the choice but are still removed below.
                        if (submission.RegionInformation?.DTDVersion != null && (!string.IsNullOrEmpty(submission.RegionInformation?.DTDVersion)))
                            mapping.TryAdd(submission.RegionInformation?.DTDVersion, duptileNodeFolder);
                    }

                    if (mapping == null || mapping.Count == 0)
                        continue;

                    // System.Version compares versions numerically, so 3.3 wins over 2.01 and 3.10
                    // over 3.9. The winner is appended to the end of the list after all
                    // same-titled nodes are removed; SortFolderNodes, which runs later, may move
                    // it again if it has a SortOrder.
                    var priorityNode = mapping.OrderByDescending(e => new Version(e.Key)).FirstOrDefault();
                    expandNodes.RemoveAll(e => e.DescriptionTitle.FirstOrDefault(x => x.Code == "en").Description.Equals(duplicateTitleNode));
                    expandNodes.Add(priorityNode.Value);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and the method returns with the list as it stood at that
                // point; partly merged titles stay merged. One example is a DTD version string
                // that System.Version cannot parse.
                _log.Error("Error at MergeDuplicateTitleNode.", ex);
            }
        }
        /// <summary>
        /// Groups the non-new lifecycle leaves of one level by the LeafId they modify. In each
        /// group, every leaf after the first that has no error yet becomes
        /// InvalidLifeCycleDocument, with the referenced ID appended to its tooltip, since only one
        /// leaf may modify a given target. Folders are recursed into.
        /// </summary>
        protected void ValidateInvalidLifeCycleLeafs(List<LeafNode> leafs)
        {
            foreach (var lifeCygleGrouping in leafs.Where(l => !string.IsNullOrEmpty(l.ModifiedLeafId) && l.LifeCycleStatus != "new")
                .GroupBy(l => l.ModifiedLeafId))
            {
                var duplicateLeafCycleLeafs = lifeCygleGrouping.ToList();
                if (duplicateLeafCycleLeafs.Count > 0)
                {
                    for (int i = 1; i < duplicateLeafCycleLeafs.Count; i++)
                    {
                        if (duplicateLeafCycleLeafs[i].ErrorCode != DocumentErrorCode.None)
                            continue;

                        duplicateLeafCycleLeafs[i].ErrorCode = DocumentErrorCode.InvalidLifeCycleDocument;                        
                        duplicateLeafCycleLeafs[i].ToolTip += string.Format(". The document has invalid reference to({0})", duplicateLeafCycleLeafs[i].ModifiedLeafId);
                    }
                }
                else
                {
                    var duplicateLeaf = duplicateLeafCycleLeafs.First();
                    if (!leafs.Any(n => duplicateLeaf.ModifiedLeafId == n.ReferenceDocumentId || duplicateLeaf.ModifiedLeafId == n.LeafId || duplicateLeaf.XlinkHref.Contains(n.XlinkHref) && !string.IsNullOrEmpty(n.IntegrityCheck) && duplicateLeaf.IntegrityCheck == n.IntegrityCheck)
                        && duplicateLeaf.ErrorCode != DocumentErrorCode.None)
                    {
                        duplicateLeaf.ToolTip += string.Format(". The document has invalid reference to({0})", duplicateLeaf.ModifiedLeafId);
                    }
                }
            }

            foreach (var node in leafs)
            {
                if (node.IsLeaf) continue;
                if (node.Children == null) continue;
                if (node.Children.Count == 0) continue;

                ValidateInvalidLifeCycleLeafs(node.Children);
            }
        }
        /// <summary>
        /// Moves every non-leaf node that has a SortOrder, apart from ich_metadata, to the end of
        /// the list in ascending SortOrder. Leaves and folders without a SortOrder stay in front in
        /// their old order. For example, [A leaf, F2 with 02, F1 with 01] becomes [A, F2, F1] after
        /// F1 moves, then [A, F1, F2]. Moved folders are sorted recursively.
        /// </summary>
        protected virtual void SortFolderNodes(List<LeafNode> leafs, bool isTocMode)
        {
            // The ToList snapshot is taken before ordering, so removing and re-adding entries of
            // leafs inside the loop does not disturb the enumeration.
            var folders = leafs.Where(l => l.NodeType != NodeType.leaf.ToString() && !string.IsNullOrEmpty(l.SortOrder) && !l.SortOrder.Equals("ich_metadata"))
                 .ToList()
                 .OrderBy(n => n.SortOrder);

            foreach (var folder in folders)
            {
                leafs.Remove(folder);
                leafs.Add(folder);
                if (folder.Children != null && folder.Children.Count > 0)
                {
                    SortFolderNodes(folder.Children, isTocMode);
                }
            }
        }
        /// <summary>
        /// Moves the ich_metadata folders of the given sequence to the front while keeping their
        /// relative order. The list is reversed first and each node is then inserted at position 0.
        /// For example, [X, M1, Y, M2] becomes [M2, X, M1, Y], then [M1, M2, X, Y]. Only the
        /// children of moved nodes are searched recursively, with the same sequence number.
        /// </summary>
        protected void SortICHMetadataNode(List<LeafNode> leafs, string sequenceNumber)
        {
            var ichMetadataNodes = leafs.Where(l => l.NodeType != NodeType.leaf.ToString() && !string.IsNullOrEmpty(l.SortOrder) && l.SortOrder.Equals("ich_metadata") && l.Submission == sequenceNumber).ToList();
            ichMetadataNodes.Reverse();
            foreach (var node in ichMetadataNodes)
            {
                leafs.Remove(node);
                leafs.Insert(0, node);
                if (node.Children != null && node.Children.Count > 0)
                {
                    SortICHMetadataNode(node.Children, sequenceNumber);
                }
            }
        }
        /// <summary>
        /// Finds the non-new leaves that modify priodLeaf, meaning their ModifiedLeafId equals its
        /// LeafId and their ModifiedSequence equals its Submission under string.Compare. More than
        /// one match means several leaves claim the same predecessor.
        /// </summary>
        private LeafNode[] GetNextLeafOfLifeCycle(List<LeafNode> newLifeCycleLeafs, LeafNode priodLeaf)
        {
            return newLifeCycleLeafs.Where(l => l.LifeCycleStatus != "new" && l.ModifiedLeafId == priodLeaf.LeafId
                        && string.Compare(l.ModifiedSequence, priodLeaf.Submission) == 0).ToArray();
        }
        /// <summary>
        /// Build life cycle nodes
        /// </summary>
        /// <param name="dossier"></param>
        /// <param name="leafs"></param>
        /// <param name="viewMode"></param>
        private void BuildLicycleNodes(EctdApplication dossier, List<LeafNode> leafs, LeafNode currentNode, string viewMode, bool isOrderDescending = false)
        {
            // Maps the Id of each chain's first leaf to the ordered list of leaves that replace,
            // append to or delete it across sequences. This map drives the sorting, hiding and
            // relation stamping below.
            var lifeCycleLeafGroup = new Dictionary<string, List<LeafNode>>();

            #region BuildLicycleNodes
            // Get all leaves that have lifecycle element
            var newLifeCycleLeafs = leafs.Where(l => (l.IsLeaf || l.NodeType == EctdTocNodeType.leaf.ToString()) &&
                        !string.IsNullOrEmpty(l.LifeCycleStatus) && (l.LifeCycleStatus == "new"
                        && leafs.Any(r => r.Submission != l.Submission && r.ModifiedLeafId == l.LeafId) || l.LifeCycleStatus != "new")).ToList();

            // Candidates are leaves with a lifecycle status that either modify something (any
            // status other than new) or are new and modified by a leaf of another sequence. A new
            // leaf that nothing points to is not part of any chain. In descending view, candidates
            // are re-sorted ascending by Submission so that chains are walked from the oldest
            // sequence.
            newLifeCycleLeafs = isOrderDescending ? newLifeCycleLeafs.OrderBy(e => e.Submission).ToList() : newLifeCycleLeafs;

            // Start a chain from each leaf that does not modify another leaf in the list
            foreach (var leaf in newLifeCycleLeafs.Where(l => l.LifeCycleStatus == "new" || string.IsNullOrEmpty(l.ModifiedFile)
                                                || newLifeCycleLeafs.FirstOrDefault(n => l.ModifiedLeafId == n.LeafId 
                                                && l.ModifiedSequence == n.Submission) == null))
            {
                // A chain starts at a new leaf, at a leaf with an empty ModifiedFile, or at a leaf
                // whose target is not among the candidates. CheckDuplicateLeafNew skips a start
                // leaf whose LeafId is already a key, or whose LeafId and Submission already
                // appear in a built chain.
                if (CheckDuplicateLeafNew(lifeCycleLeafGroup, leaf))
                    continue;


                var currentLeaf = leaf;
                var nextLeaf = GetNextLeafOfLifeCycle(newLifeCycleLeafs, currentLeaf);
                var lifeCycleGroup = new List<LeafNode>() { leaf };
                lifeCycleLeafGroup[leaf.Id] = lifeCycleGroup;

                // A chain start that is not new points at nothing reachable, so it becomes
                // InvalidLifeCycleDocument. Its tooltip depends on whether ModifiedLeafId is
                // empty. A leaf that already has an error keeps it.
                if (leaf.LifeCycleStatus != "new" && leaf.ErrorCode == DocumentErrorCode.None)
                {
                    leaf.ErrorCode = DocumentErrorCode.InvalidLifeCycleDocument;
                    leaf.ToolTip = string.IsNullOrEmpty(leaf.ModifiedLeafId) ? string.Format(Resources["Invalid.LifeCycle.EmptyModifiedId"]) : Resources["Invalid.LifeCycle.Document"];
                }

                // Worked example: A is new in 0000, B replaces A in 0001, and C deletes B in 0002.
                // nextLeaf is [B], then [C], then empty, so the chain is [A, B, C]. The walk stops
                // early at a second delete within the same chain.
                while (nextLeaf.Any())
                {
                    var nextLeafInChain = nextLeaf[0];
                    if (nextLeafInChain.LifeCycleStatus == "delete" && lifeCycleGroup.Any(l => l.LifeCycleStatus == "delete")
                        || nextLeafInChain.ModifiedSequence != currentLeaf.Submission)
                    {
                        break;
                    }
                    else
                    {
                        lifeCycleGroup.Add(nextLeafInChain);
                    }

                    // duplicate leaf is detected
                    for (int i = 1; i < nextLeaf.Length; i++)
                    {
                        // When several leaves modify the same predecessor, only the first
                        // continues the chain. The others become InvalidLifeCycleDocument even if
                        // they already had another error code, with a tooltip depending on whether
                        // ModifiedLeafId is set.
                        nextLeaf[i].ErrorCode = DocumentErrorCode.InvalidLifeCycleDocument;
                        nextLeaf[i].ToolTip = !string.IsNullOrEmpty(nextLeaf[i].ModifiedLeafId) ? string.Format(Resources["Invalid.LifeCycle.Multiple"]) : Resources["Invalid.LifeCycle.Document"];
                    }

                    // Prepare next loop
                    currentLeaf = nextLeafInChain;
                    nextLeaf = GetNextLeafOfLifeCycle(newLifeCycleLeafs, currentLeaf);
                }
            }
            #endregion

            // The chains are then made contiguous in the list, their inaccessible members removed,
            // and the remaining members stamped with origin and relation data. Folders are then
            // handled recursively, each folder acting as currentNode for its children.
            SortLifeCycleLeafs(lifeCycleLeafGroup, leafs, isOrderDescending);

            FilterPriviledgeForLifeCycleLeafs(dossier, leafs, lifeCycleLeafGroup, currentNode, viewMode);

            foreach (var folder in leafs.Where(l => l.NodeType != NodeType.leaf.ToString() && l.HasChildren))
            {
                if (folder.Children.Any())
                {
                    BuildLicycleNodes(dossier, folder.Children, folder, viewMode, isOrderDescending);
                }
            }

        }

        /// <summary>
        /// For each chain, removes the leaves whose submission is not accessible or whose module
        /// the submission does not grant, both from the chain and from the displayed list. Then
        /// every remaining member is stamped with the Id of its chain's first leaf and with
        /// relation data.
        /// </summary>
        protected virtual void FilterPriviledgeForLifeCycleLeafs(EctdApplication dossier, List<LeafNode> leafs, Dictionary<string, List<LeafNode>> lifeCycleLeafs, LeafNode currentNode, string viewMode)
        {
            foreach (var key in lifeCycleLeafs.Keys)
            {
                var notAccessLeaves = lifeCycleLeafs[key]
                                .Where(l => dossier.Submissions.ContainsKey(l.Submission) && (!dossier.Submissions[l.Submission].CanAccess
                                || !CanAccessModule(dossier.Submissions[l.Submission], l.ModuleNumber))).ToList();

                // In CurrentView, superseded and deleted versions are removed first.
                // notAccessLeaves was computed before this step, so removing an already hidden
                // leaf below changes nothing.
                if (viewMode == "CurrentView")
                {
                    ProcessCurrentView(leafs, lifeCycleLeafs[key]);
                }

                foreach (var l in notAccessLeaves)
                {
                    // Before an inaccessible leaf is removed, its successor in the chain is marked
                    // LCLeafNoPriviledge if it has no error yet, because the user cannot see what
                    // it modifies.
                    SetTooltipAndIconForLifeCycleLeaf(l, lifeCycleLeafs, key, dossier);
                    lifeCycleLeafs[key].Remove(l);
                    leafs.Remove(l);
                }
            }

            // One relation list is shared by every chain at this level. Each leaf receives a
            // reference to the same list, which ends up holding an entry (Id, origin Id, lifecycle
            // status) for every leaf of every chain. LifecycleIdList, in contrast, is the
            // comma-joined Ids of the leaf's own chain, for example a,b,c.
            var lcRelations = new List<LifeCycleRelation>();
            foreach (var key in lifeCycleLeafs.Keys)
            {
                if (lifeCycleLeafs[key].Any())
                {
                    var origin = lifeCycleLeafs[key].First();
                    var lifeCycleRelationIdsStr = string.Join(",", lifeCycleLeafs[key].Select(l => l.Id).ToArray());
                    foreach (var c in lifeCycleLeafs[key])
                    {
                        c.LifecycleOrigin = origin.Id;
                        c.LifecycleIdList = lifeCycleRelationIdsStr;
                        c.LifeCycleRelations = lcRelations;
                        lcRelations.Add(new LifeCycleRelation { ID = c.Id, LifeCycleOrigin = origin.Id, Operation = c.LifeCycleStatus });

                    }
                }
            }
        }
        /// <summary>
        /// Marks the successor of a leaf in its chain as LCLeafNoPriviledge when that successor has
        /// no error yet. An index of -1 (leaf not in the chain) or the last position means there is
        /// no successor, so nothing changes. The tooltip is empty when Resources is null.
        /// </summary>
        protected virtual void SetTooltipAndIconForLifeCycleLeaf(LeafNode leaf, Dictionary<string, List<LeafNode>> lifeCycleLeafs, string key, EctdApplication dossier)
        {
            var index = lifeCycleLeafs[key].IndexOf(leaf);
            if (index >= 0 && index < lifeCycleLeafs[key].Count - 1 &&
                            lifeCycleLeafs[key][index + 1].ErrorCode == DocumentErrorCode.None)
            {
                lifeCycleLeafs[key][index + 1].ErrorCode = DocumentErrorCode.LCLeafNoPriviledge;
                lifeCycleLeafs[key][index + 1].ToolTip = Resources != null ? Resources["None.Priviledge.LifeCycle"] : "";
            }
        }
        /// <summary>
        /// Collapses one chain to what is current. A replace removes its predecessor; a delete
        /// removes its predecessor and itself. For example, [A new, B replace] leaves only B, and
        /// [A new, B replace, C delete] leaves nothing. Exceptions are logged and the lists keep
        /// whatever was removed before the failure.
        /// </summary>
        protected virtual void ProcessCurrentView(List<LeafNode> leafs, List<LeafNode> lifeCycleLeafs)
        {
            try
            {
                var removeList = new List<LeafNode>();
                for (int i = 0; i < lifeCycleLeafs.Count; i++)
                {
                    LeafNode l = lifeCycleLeafs[i];
                    switch (l.LifeCycleStatus)
                    {
                        case "replace":
                            if (i > 0)
                            {
                                removeList.Add(lifeCycleLeafs[i - 1]);
                            }
                            continue;
                        case "delete":
                            if (i > 0)
                            {
                                removeList.Add(lifeCycleLeafs[i - 1]);
                            }
                            removeList.Add(l);
                            continue;

                    }
                }

                // Removal matches on Id, so both the chain and the displayed list lose every node
                // whose Id appears in removeList.
                lifeCycleLeafs.RemoveAll(l => removeList.Any(r => r.Id == l.Id));
                leafs.RemoveAll(l => removeList.Any(r => r.Id == l.Id));
                // Every delete leaf is then removed from the displayed list, including deletes
                // that belong to no chain processed here.
                leafs.RemoveAll(l => l.LifeCycleStatus == "delete");
            }
            catch (Exception ex)
            {
                _log.Error("Failed to ProcessCurrentView", ex);
            }
        }

        /// <summary>
        /// Marks rather than removes. Leaves whose submission is not accessible, or whose module
        /// CanAccessModule refuses, get CanAccess false. Leaves whose sequence is missing from
        /// Submissions are left unchanged. Recursion goes into the Children of every node, whether
        /// leaf or folder.
        /// </summary>
        public virtual void FilterPriviledgeLeafs(EctdApplication dossier, List<LeafNode> leafs)
        {
            var noPrivilegeLeaves = leafs.Where(l => l.IsLeaf && dossier.Submissions.ContainsKey(l.Submission) && (!dossier.Submissions[l.Submission].CanAccess
                                || !CanAccessModule(dossier.Submissions[l.Submission], l.ModuleNumber))).ToList();
            if (noPrivilegeLeaves != null && noPrivilegeLeaves.Count > 0)
            {
                foreach (var noPrivilegeLeaf in noPrivilegeLeaves)
                {
                    noPrivilegeLeaf.CanAccess = false;
                }
            }

            foreach (var folder in leafs)
            {
                if (folder.Children != null && folder.Children.Count > 0)
                {
                    FilterPriviledgeLeafs(dossier, folder.Children);
                }
            }
        }
        /// <summary>
        /// For each chain, finds its first leaf in datasource and reinserts the whole chain at that
        /// index. datasource is leafs itself, or in descending view a copy sorted ascending by
        /// Submission. All members are removed first, and an index of -1 becomes 0. Example: [X, A,
        /// Y, B] with chain [A, B] gives index 1, [X, Y] after removal, then [X, A, B, Y].
        /// </summary>
        protected virtual void SortLifeCycleLeafs(Dictionary<string, List<LeafNode>> leafDict, List<LeafNode> leafs, bool isOrderDescending = false)
        {
            var datasource = isOrderDescending ? leafs.OrderBy(e => e.Submission).ToList() : leafs;
            foreach (var key in leafDict.Keys.ToList())
            {
                if (leafDict[key].Count == 0)
                    continue;

                var index = datasource.IndexOf(leafDict[key].First());
                if (index < 0)
                    index = 0;

                leafs.RemoveAll(l => leafDict[key].Any(leaf => leaf == l));
                leafs.InsertRange(index, leafDict[key]);
            }
        }
        /// <summary>
        /// Returns the sequence numbers of submissions that the user can access and that are
        /// processed, in dictionary enumeration order. An exception is logged and the list gathered
        /// so far is returned.
        /// </summary>
        protected List<string> GetGrantedSubmissionNumbers(EctdApplication application)
        {
            List<string> result = new List<string>();
            try
            {
                foreach (var submission in application.Submissions.Values)
                {
                    if (submission.CanAccess && submission.IsProcessed)
                    {
                        result.Add(submission.SequenceNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetGrantedSubmissionNumbers", ex);
            }
            return result;
        }

        /// <summary>
        /// Depth-first, pre-order search through the workflow tree. It returns the first node whose
        /// WorkflowKey matches, or null when nodes is null or nothing matches.
        /// </summary>
        private WorkflowItem FindNodeByWorkflowKey(IEnumerable<WorkflowItem> nodes, string workflowKey)
        {
            if (nodes == null) return null;
            foreach (var node in nodes)
            {
                if (node.WorkflowKey == workflowKey) return node;
                var result = FindNodeByWorkflowKey(node.Children, workflowKey);
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// Builds a recalculation request for one leaf node, with the old and new statuses and the
        /// caller's review sequence numbers.
        /// </summary>
        private WorkflowSectionDocumentRequest CreateRecaculate(string treeView, EctdApplication eCTDApp, 
            LeafNode node, WorkflowItem[] treeNodes, string sequenceNumbers, WorkflowStatusEnum oldStatus, WorkflowStatusEnum newStatus)
        {
            var recaculateRequest = new WorkflowSectionDocumentRequest
            {
                TreeView = treeView,
                DossierKey = eCTDApp.DossierKey,
                SequenceNumbers = node.Submission,
                WorkflowKey = node.WorkflowKey,
                WorkflowType = node.WorkflowType,
                OldStatus = oldStatus,
                NewStatus = newStatus,
                treeNodes = treeNodes,
                ReviewSequenceNumber = sequenceNumbers,
                DossierType = eCTDApp.DossierType,
            };

            // find template by node key
            var templateNode = FindNodeByWorkflowKey(treeNodes, node.ParentTemplateNodeId);
            if (templateNode != null)
            {
                // The template node's Children are replaced, not appended to, by a single
                // NotStarted item for this node, whatever newStatus was passed. This changes an
                // element of the caller's treeNodes array.
                templateNode.Children = new WorkflowItem[] {
                    new WorkflowItem{
                        WorkflowKey = recaculateRequest.WorkflowKey,
                        WorkflowStatus = WorkflowStatusEnum.NotStarted,
                        WorkflowType = recaculateRequest.WorkflowType,
                        SequenceNumber = recaculateRequest.SequenceNumbers,
                        Parent = templateNode
                    }
                };
            }

            return recaculateRequest;
        }

        /// <summary>
        /// Reconciles leaf and section workflow statuses for the expanded leaves. Status changes
        /// are persisted through the transition business, and at most one recalculation request is
        /// built and executed. Returns the trees updated by that recalculation, or null when none
        /// ran.
        /// </summary>
        private WorkflowItem[] UpdateWorkflowStatusForIntegrationMode(EctdApplication eCTDApp, List<LeafNode> expandNodes, string sequenceNumbers, string treeView, WorkflowItem[] treeNodes, string langCode, out bool isRecalculateSucess)
        {
            isRecalculateSucess = false;
            var isIntegration = IsIntegration(eCTDApp.Connection);
            // CurrentView is excluded on top of the caller's conditions. When no request is built,
            // isRecalculateSucess stays false and null is returned.
            if (eCTDApp != null && eCTDApp.Stage == DossierStage.Production && treeView != "CurrentView")
            {
                this.GetEctdManagerBusiness().GetAllSubmissionsInfoByDossierKey(eCTDApp.DossierKey);
                // Only system-type transition rules are kept. A Section-level rule starting from a
                // leaf's current status is looked up among them further down.
                var transitionRules = new ViewerTransitionRulesSetting().GetTransitionRulesSetting(true).Where(x => x.Type == WorkflowUpdateType.System).ToList();
                var transitionRuleBusiness = DIContainerAccess.Instance.Resolve<DossierReviewTransitionBusiness>();
                WorkflowSectionDocumentRequest recaculateRequest = null;

                var dossierManager = GetDossierManager();
                var workflowStatusDict = dossierManager.GetListWorklowStatusFromDBFromCache(eCTDApp);
                if (!workflowStatusDict.ContainsKey(eCTDApp.DossierKey))
                {
                    workflowStatusDict[eCTDApp.DossierKey] = dossierManager.GetListWorklowStatusFromDB(eCTDApp, eCTDApp.DossierKey);
                }

                foreach (var node in expandNodes.Where(i => i.NodeType == NodeType.leaf.ToString()))
                {
                    // The level depends on the parent template path: 1.3 has no slash and gives
                    // level 2, while 1.3/1.3.1 gives level 3.
                    var level = 3; // default to level 3

                    if (node.ParentTemplateNodeId.Split('/').Length == 1)   // root section (eg. 1.3)
                        level = 2;

                    // The parent section's status is looked up under the key <submission>#<parent
                    // template node id>, for example 0003#1.3, in the status list of the main
                    // dossier key. The submission's own dossier type is used when it has one.
                    WorkflowStatusEnum status = VELTATIA.TRS.Viewer.Utilities.WorkflowUtil.GetWorkflowStatus(
                        node.Submission + "#" + node.ParentTemplateNodeId,
                        !eCTDApp.Submissions.ContainsKey(node.Submission) || string.IsNullOrEmpty(eCTDApp.Submissions[node.Submission].DossierType)
                        ? eCTDApp.DossierType : eCTDApp.Submissions[node.Submission].DossierType,
                        node.Submission,
                        workflowStatusDict[eCTDApp.DossierKey],
                        level, "").Status;

                    // A non-inheriting leaf still NotStarted under a Completed section asks for a
                    // recalculation from Completed to NotStarted. Only the first such leaf does
                    // so, because later leaves see recaculateRequest already set.
                    if (!node.IsInheritWorkflow && status == WorkflowStatusEnum.Completed && node.WorkflowStatus == WorkflowStatusEnum.NotStarted
                        && recaculateRequest == null)
                    {
                        var recaculateItem = CreateRecaculate(treeView, eCTDApp, node, treeNodes, sequenceNumbers, WorkflowStatusEnum.Completed, WorkflowStatusEnum.NotStarted);
                        recaculateRequest = recaculateItem;
                    }
                    else if (node.IsInheritWorkflow && node.WorkflowStatus == WorkflowStatusEnum.NotStarted && treeNodes != null
                        && recaculateRequest == null && status == WorkflowStatusEnum.Completed)
                    {
                        // An inheriting leaf in the same situation also has its status change
                        // persisted before the request is built. This needs treeNodes, and only
                        // the first qualifying leaf does it.
                        transitionRuleBusiness.ProcessUpdateWorkflowStatus(eCTDApp.DossierKey, node.Submission, node.WorkflowKey, node.WorkflowType, WorkflowStatusEnum.NotStarted, WorkflowStatusEnum.Completed, true);
                        var recaculateItem = CreateRecaculate(treeView, eCTDApp, node, treeNodes, sequenceNumbers, WorkflowStatusEnum.Completed, WorkflowStatusEnum.NotStarted);
                        recaculateRequest = recaculateItem;
                    }
                    else if (isIntegration)
                    {
                        // In integration mode, the more recently modified side wins. When the
                        // workflow changed after the eCTD leaf, the leaf object's status is
                        // updated to follow the workflow status.
                        if (node.WorkflowModifiedDate > node.EctdModifiedDate)
                        {
                            if (node.WorkflowStatus == WorkflowStatusEnum.Completed && node.LeafStatus != LeafEctdStatus.Finalized.ToString()
                                && transitionRuleBusiness != null)
                            {
                                var updateStatus = transitionRuleBusiness.UpdateLeafObjectStatus(eCTDApp, node.Submission, WorkflowStatusEnum.Active, WorkflowStatusEnum.Completed, node.TrsLeafNodeId);
                                node.LeafStatus = updateStatus.ToString();
                            }
                            else if (node.WorkflowStatus == WorkflowStatusEnum.Active && node.LeafStatus == LeafEctdStatus.Finalized.ToString()
                                && transitionRuleBusiness != null)
                            {
                                var updateStatus = transitionRuleBusiness.UpdateLeafObjectStatus(eCTDApp, node.Submission, WorkflowStatusEnum.Completed, WorkflowStatusEnum.Active, node.TrsLeafNodeId);
                                node.LeafStatus = updateStatus.ToString();
                            }
                            else if (node.WorkflowStatus == WorkflowStatusEnum.Active && node.LeafStatus == LeafEctdStatus.Unlocked.ToString())
                            {
                                if (transitionRuleBusiness != null)
                                {
                                    var updateStatus = transitionRuleBusiness.UpdateLeafObjectStatus(eCTDApp, node.Submission, WorkflowStatusEnum.Completed, WorkflowStatusEnum.Active, node.TrsLeafNodeId);
                                    node.LeafStatus = updateStatus.ToString();
                                }
                            }
                        }
                        else
                        {
                            // When the eCTD leaf changed last, a Finalized leaf whose workflow is
                            // not Completed, or an Unlocked leaf whose workflow is Completed,
                            // moves the workflow status on by the first matching system Section
                            // rule. The change is persisted and audited.
                            if ((node.LeafStatus == "Finalized" && node.WorkflowStatus != WorkflowStatusEnum.Completed) ||
                                (node.LeafStatus == "Unlocked" && node.WorkflowStatus == WorkflowStatusEnum.Completed))
                            {
                                var nextStatusRule = transitionRules.FirstOrDefault(x => x.Level == WorkflowType.Section &&
                                   x.FromStatus == node.WorkflowStatus);

                                if (nextStatusRule != null)
                                {
                                    transitionRuleBusiness.ProcessUpdateWorkflowStatus(eCTDApp.DossierKey, node.Submission, node.WorkflowKey, node.WorkflowType, nextStatusRule.ToStatus, node.WorkflowStatus, true);
                                    // The node is updated in memory and flagged HasUpdateWorkflow.
                                    // The audit title is the description in langCode when
                                    // DescriptionTitle exists, otherwise DocTitle.
                                    node.WorkflowStatus = node.WorkflowStatus = nextStatusRule.ToStatus;

                                    node.HasUpdateWorkflow = true;
                                    var title = node.DescriptionTitle != null ? node.DescriptionTitle.FirstOrDefault(x => x.Code == langCode)?.Description : node.DocTitle;
                                    transitionRuleBusiness.AuditTrail(
                                        eCTDApp.DossierKey,
                                        eCTDApp.Name,
                                        node.Submission,
                                        node.WorkflowType,
                                        title,
                                        nextStatusRule.FromStatus,
                                        nextStatusRule.ToStatus,
                                        treeView,
                                        ActionType.IntegrationWorkflow,
                                        ObjectType.WorkflowFile); // workflow status of each section

                                    // Only the first reconciled leaf produces a request, and only
                                    // when the caller supplied treeNodes. Its template child
                                    // carries the rule's new status, whereas CreateRecaculate
                                    // always uses NotStarted.
                                    if (recaculateRequest == null && treeNodes != null)
                                    {
                                        var recaculateItem = new WorkflowSectionDocumentRequest
                                        {
                                            TreeView = treeView,
                                            DossierKey = eCTDApp.DossierKey,
                                            SequenceNumbers = node.Submission,
                                            WorkflowKey = node.WorkflowKey,
                                            WorkflowType = node.WorkflowType,
                                            OldStatus = nextStatusRule.FromStatus,
                                            NewStatus = nextStatusRule.ToStatus,
                                            treeNodes = treeNodes,
                                            ReviewSequenceNumber = sequenceNumbers,
                                            DossierType = eCTDApp.DossierType,
                                        };

                                        // find template by node key
                                        var templateNode = FindNodeByWorkflowKey(treeNodes, node.ParentTemplateNodeId);
                                        if (templateNode != null)
                                        {
                                            templateNode.Children = new WorkflowItem[] { new WorkflowItem {
                                        WorkflowKey = recaculateItem.WorkflowKey, WorkflowStatus = recaculateItem.NewStatus,
                                        WorkflowType = recaculateItem.WorkflowType, SequenceNumber = recaculateItem.SequenceNumbers, Parent = templateNode } };
                                        }

                                        recaculateRequest = recaculateItem;
                                    }
                                }
                            }
                        }

                        
                    }
                }

                // The single collected request is executed. Success is reported only for
                // WorkflowResult.Success, and the updated trees are returned either way.
                if (recaculateRequest != null)
                {
                    var recalculateResult = transitionRuleBusiness.ExecuteRecaculcate(recaculateRequest);
                    isRecalculateSucess = recalculateResult.Result == WorkflowResult.Success;
                    return recalculateResult.UpdatedTrees;
                }
            }

            return null;
        }

        /// <summary>
        /// Decides whether a comment is visible to a user. The author always sees it and Public
        /// comments are visible to everyone. AssignedUser and AssignerCreator are both visible to
        /// the assigned user only. Group comments are visible when the user belongs to the group
        /// whose ID is stored in AssignedUserKey. Any other access type is hidden.
        /// </summary>
        private bool isDisplayComment(CommentViewer comment, long userLoginId)
        {
            // Current user is author of the comment
            if (comment.UserKey == userLoginId) return true;
            switch (comment.AccessType)
            {
                case (long)CommentAccessType.Public:
                    return true;
                case (long)CommentAccessType.AssignedUser:
                    return comment.AssignedUserKey == userLoginId;
                case (long)CommentAccessType.AssignerCreator:
                    return comment.AssignedUserKey == userLoginId;
                case (long)CommentAccessType.Group:
                    // For group comments AssignedUserKey holds a group ID, which is compared
                    // against the IDs of the user's groups.
                    var groups = this._userGroupBussiness.GetGroupofUser(userLoginId);
                    return groups != null && groups.Any(g => g.ID == comment.AssignedUserKey);
                default:
                    return false;
            }
        }
        /// <summary>
        /// Flattens the tree into allLeafs, keeping only nodes with IsLeaf set but descending into
        /// the children of every node, leaves included. It returns the same list instance that was
        /// passed in.
        /// </summary>
        private List<LeafNode> GetAllChildrenLeafs(List<LeafNode> leafNodes, List<LeafNode> allLeafs)
        {
            foreach (var leaf in leafNodes)
            {
                if (leaf.IsLeaf)
                {
                    allLeafs.Add(leaf);
                }
                if (leaf.Children != null && leaf.Children.Count > 0)
                {
                    GetAllChildrenLeafs(leaf.Children, allLeafs);
                }
            }
            return allLeafs;
        }
        /// <summary>
        /// Sets HasComment and HasAnnotation on every leaf at any depth. It loads comments for the
        /// collected leaf keys and the dossier's annotation reports, and matches them per leaf.
        /// Errors are logged and the flags already set are kept.
        /// </summary>
        public void FilterLeavesHaveComment(List<LeafNode> leafNodes, EctdApplication eCTDApp)
        {
            try
            {
                var alLeafs = new List<LeafNode>();
                alLeafs = GetAllChildrenLeafs(leafNodes, alLeafs);
                // Returns before any database call when the tree holds no leaves.
                if (!alLeafs.Any(node => node.IsLeaf)) return;

                List<AnnotationReport> annotations = _annotationReportBusiness.GetAllAnnotationFromDB(eCTDApp);

                var isIntegration = IsIntegration(eCTDApp.Connection);
                // In Production with integration, comments are keyed by TrsLeafNodeId; otherwise
                // by LeafId. The non-short-circuit & evaluates both operands, which gives the same
                // result here.
                var leafNodeKeyStrs = eCTDApp.Stage == DossierStage.Production & isIntegration ? alLeafs.Where(node => (node.IsLeaf || (node.Extension != null && node.Extension.Equals("elneren"))) && node.LeafId != null).Select(node => node.TrsLeafNodeId.ToString()).ToList()
                                                    : alLeafs.Where(node => (node.IsLeaf || (node.Extension != null && node.Extension.Equals("elneren"))) && node.LeafId != null).Select(node => node.LeafId).ToList();
                List<CommentViewer> comments = null;
                if (leafNodeKeyStrs != null && leafNodeKeyStrs.Any())
                    comments = this.GetEctdManagerBusiness().FilterLeavesHaveComment(leafNodeKeyStrs, eCTDApp, isIntegration);


                // With neither comments nor annotations there is nothing to mark, and the existing
                // flags are left unchanged.
                if ((comments == null || comments.Count == 0) &&
                    (annotations == null || annotations.Count == 0)) return;

                foreach (var node in alLeafs)
                {
                    if (comments != null && comments.Count > 0)
                    {
                        if (eCTDApp.Stage == DossierStage.Production & isIntegration)
                        {
                            // Integration keys are unique per leaf node, so no sequence check is
                            // needed. The other branch matches LeafId together with SequenceNumber
                            // because the same LeafId can occur in several sequences.
                            node.HasComment = comments != null ? comments.Any(comment => comment.LeafNodeKey.ToString() == node.TrsLeafNodeId.ToString() && isDisplayComment(comment, CurrentUser.ID)) : false;
                        }
                        else
                        {
                            node.HasComment = comments != null ? comments.Any(comment => comment.LeafId.ToString() == node.LeafId.ToString() && comment.SequenceNumber == node.Submission && isDisplayComment(comment, CurrentUser.ID)) : false;
                        }
                    }


                    // Only PDF leaves, matched case-insensitively by extension, are checked. An
                    // annotation matches when its FilePath equals the UNC form of the leaf's
                    // FullPath, ignoring case.
                    if (annotations != null && annotations.Count > 0 && string.Compare(node.Extension, "pdf", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        node.HasAnnotation = (annotations != null ? annotations.FirstOrDefault(a => a.FilePath.Equals(
                            PathUtil.GetUncPath(node.FullPath), StringComparison.OrdinalIgnoreCase)) : null) != null;
                    }
                }

            }
            catch (Exception ex)
            {
                _log.Error("Can't filter leaves have comment", ex);
            }
        }
        /// <summary>
        /// Marks nodes whose section is locked, in Production with integration only. The lock is
        /// looked up in a submission's LockSections by folder name. Each locked node gets a
        /// LockSection telling whether the current user owns it and who holds it. Nodes with no
        /// FullPath are skipped.
        /// </summary>
        public void UpdateLockSection(EctdApplication eCTDApp, List<LeafNode> expandNodes, string workflowSequenceNumber, string viewType)
        {
            if (eCTDApp.Stage != DossierStage.Production || !IsIntegration(eCTDApp.Connection))
                return;

            if (expandNodes == null || !expandNodes.Any())
                return;

            if (eCTDApp.Submissions == null || !eCTDApp.Submissions.Any())
                return;

            var currentUserId = ServiceHelper().LoginService.User.ID;
            foreach (var node in expandNodes)
            {
                if (node == null || string.IsNullOrEmpty(node.FullPath) )
                {
                    continue;
                }

                // Determine folder name used as lock key
                string folderName = (!node.IsLeaf && !string.IsNullOrEmpty(node.Name))
                    ? node.Name
                    : node.FullPath.Split('/').Last();

                // The lock key computed above is the node's Name for a named folder, otherwise the
                // last segment of FullPath; for example, m1/us/cover.pdf gives cover.pdf.
                // TryGetValue fills ownerId when a lock exists for that key.
                long ownerId = 0;
                var isLocked = false;

                // Single view checks the node's own sequence, falling back to
                // workflowSequenceNumber when the node has none.
                if (viewType == "Single")
                {
                    string sequenceNumber = !string.IsNullOrEmpty(node.Submission) ? node.Submission : workflowSequenceNumber;
                    if (!string.IsNullOrEmpty(sequenceNumber) && eCTDApp.Submissions.ContainsKey(sequenceNumber))
                    {
                        var submission = eCTDApp.Submissions[sequenceNumber];
                        if (submission?.LockSections != null && submission.LockSections.TryGetValue(folderName, out ownerId))
                        {
                            isLocked = true;
                        }
                    }
                }
                else
                {
                    // Other views check only the last submission in the dictionary's enumeration
                    // order.
                    var latestSubmission = eCTDApp.Submissions.Values.LastOrDefault();
                    if (latestSubmission == null) continue;
                    if (latestSubmission?.LockSections != null && latestSubmission.LockSections.Any())
                        if (latestSubmission.LockSections.TryGetValue(folderName, out ownerId))
                        {
                            isLocked = true;
                        }
                }

                if (isLocked)
                {
                    // Ownership compares the lock owner with the logged-in user's ID. If the owner
                    // cannot be resolved to a user, the tooltip is the plain text Locked.
                    bool isOwner = ownerId == currentUserId;

                    // Try to get current owner user
                    var user = this.VELVOVOUser.GetUserById(ownerId);
                    string lockedBy = user != null ? $"Locked by {user.Name}" : "Locked";

                    node.LockSection = new VELTATIA.TRS.Viewer.Entity.LockSection
                    {
                        IsLocked = true,
                        IsOwner = isOwner,
                        Tooltip = lockedBy
                    };
                }
            }
        }
        /// <summary>
        /// Collects, sorted, the sequence names connected to selectedNode in the related-sequence
        /// tree built by InitiateRaTree.
        /// </summary>
        public List<string> GetRelatedSequenceList(List<LeafNode> sequenceTree, LeafNode selectedNode)
        {
            List<string> relatedSequences = new List<string>();
            BuildRelatedSequencesOfSelectedNode(sequenceTree, selectedNode, relatedSequences);
            return relatedSequences;
        }
        /// <summary>
        /// A node without ParentId that has children (a submission-type node or the root) adds each
        /// child's name, skipping children marked MissingSequence, and recurses into it. Any other
        /// node climbs to its TopSequence ancestor, adds its name and its children's names, and
        /// recurses into each child's own TopSequence node. Names already in the list are skipped,
        /// which ends the recursion on cycles.
        /// </summary>
        private void BuildRelatedSequencesOfSelectedNode(List<LeafNode> sequenceTree, LeafNode selectedNode, List<string> relatedSequences)
        {
            if (string.IsNullOrEmpty(selectedNode.ParentId) && selectedNode.Children != null)
            {
                foreach (var currentNode in selectedNode.Children.Where(currentNode => !relatedSequences.Contains(currentNode.Name)))
                {
                    if (currentNode.Value == "MissingSequence")
                    {
                        continue;
                    }

                    relatedSequences.Add(currentNode.Name);
                    BuildRelatedSequencesOfSelectedNode(sequenceTree, currentNode, relatedSequences);
                }
            }
            else
            {
                var topNode = FindTopParentOfSelectedNode(sequenceTree, selectedNode);
                if (topNode != null)
                {
                    selectedNode = topNode;
                }

                if (!relatedSequences.Contains(selectedNode.Name))
                {
                    relatedSequences.Add(selectedNode.Name);
                }

                var parentNodesOfSelectedNode = new List<LeafNode>();
                if (topNode != null && topNode.Children != null) { parentNodesOfSelectedNode = topNode.Children.Where(currentNode => currentNode != null && !relatedSequences.Contains(currentNode.Name)).ToList(); }

                foreach (var childNodeOfSelectedNode in parentNodesOfSelectedNode)
                {
                    relatedSequences.Add(childNodeOfSelectedNode.Name);
                    var topNodeOfChildNodeOfSelectedNode = FindTopOfSelectedNode(sequenceTree, childNodeOfSelectedNode);
                    if (topNodeOfChildNodeOfSelectedNode != null)
                    {
                        BuildRelatedSequencesOfSelectedNode(sequenceTree, topNodeOfChildNodeOfSelectedNode, relatedSequences);
                    }
                }
            }

            // Sorting runs at the end of every recursive call. Sequence names are compared as
            // strings, so zero-padded numbers come out in numeric order.
            relatedSequences.Sort();
        }
        /// <summary>
        /// Searches the whole flattened tree for the TopSequence node with the same name as
        /// currentNode, ignoring case, and returns null if there is none. Exceptions are logged and
        /// rethrown.
        /// </summary>
        private LeafNode FindTopOfSelectedNode(List<LeafNode> seuquenceTree, LeafNode currentNode)
        {
            try
            {
                var allNodes = new List<LeafNode>();
                if (seuquenceTree != null)
                {
                    getAllChildren(seuquenceTree, allNodes);
                }
                return allNodes.FirstOrDefault(node => node.Name.Equals(currentNode.Name, StringComparison.OrdinalIgnoreCase)
                                   && node.Value.Equals("TopSequence", StringComparison.OrdinalIgnoreCase));
            }

            catch (Exception ex)
            {
                _log.Error("Failed to FindTopOfSelectedNode", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Climbs ParentId links until it reaches a node whose Value is TopSequence. ParentNode is
        /// set on each node passed on the way. It returns null when a node without ParentId is
        /// reached first.
        /// </summary>
        private LeafNode FindTopParentOfSelectedNode(List<LeafNode> sequenceTree, LeafNode selectedNode)
        {
            if (selectedNode.Value == "TopSequence")
            {
                return selectedNode;
            }

            if (!string.IsNullOrEmpty(selectedNode.ParentId))
            {
                selectedNode.ParentNode = FindParentNodeByParentId(sequenceTree, selectedNode.ParentId);
                return FindTopParentOfSelectedNode(sequenceTree, selectedNode.ParentNode);
            }

            return null;
        }
        /// <summary>
        /// Linear search by Id over the flattened tree. The tree is flattened again on every call.
        /// </summary>
        private LeafNode FindParentNodeByParentId(List<LeafNode> sequenceTree, string parentId)
        {
            List<LeafNode> allNodes = new List<LeafNode>();
            if (sequenceTree != null)
            {
                getAllChildren(sequenceTree, allNodes);
            }

            if (allNodes != null && allNodes.Count > 0)
            {
                foreach (var node in allNodes)
                {
                    if (node.Id == parentId)
                    {
                        return node;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Appends every node of the tree to listChildren in pre-order, parents before their
        /// children. Null or empty lists add nothing.
        /// </summary>
        private void getAllChildren(List<LeafNode> allChild, List<LeafNode> listChildren)
        {
            if (allChild != null && allChild.Any())
            {
                foreach (var node in allChild)
                {
                    listChildren.Add(node);
                    getAllChildren(node.Children, listChildren);

                }
            }
        }
        /// <summary>
        /// Builds the related-sequence tree under one unnamed root: submission-type nodes, then a
        /// TopSequence node per sequence, then one child per related sequence. Empty Children lists
        /// are replaced with null afterwards.
        /// </summary>
        public List<LeafNode> InitiateRaTree(EctdApplication application, string lastSequence, RelatedSequenceTreeModel result, string langcode = "")
        {
            LeafNode raTreeView = new LeafNode();
            List<LeafNode> rootNode = new List<LeafNode>();
            AddNodes(application, lastSequence, raTreeView, result, langcode);
            rootNode.Add(raTreeView);
            SetAllChildrenTree(rootNode);
            return rootNode;
        }
        /// <summary>
        /// Asks the eCTD XPress service whether the dossier's connection runs in integration mode.
        /// Each call resolves the service again.
        /// </summary>
        private bool IsIntegration(EctdConnection connection)
        {
            return DIContainerAccess.Instance.ResolveFunc<IEctdXPressService, bool>(m => m.IsIntegrationMode(connection));
        }
        /// <summary>
        /// Check whether Review/Submission dossier has NP sequence which is not in cache
        /// </summary>
        /// <param name="fullDossier">Dossier detail</param>
        /// <param name="dossier">Base dossier</param>
        /// <param name="result">Result json</param>
        /// <param name="stringLocalizer">String localization</param>
        public virtual void NotifyNPrSubmission(VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication fullDossier, VELTATIA.TRS.Viewer.Entity.DossierView.Dossier dossier,  OutlineModel result, Dictionary<string, string> stringLocalizer)
        {
            // Collects the US submissions that are not the primary of a group, together with their
            // distinct application numbers. Only these are considered for the uncached-sequence
            // check.
            List<string> appNums = new List<string>();
            List<Submission> usSubmissionList = new List<Submission>();

            foreach (var submission in fullDossier.Submissions.Values)
            {
                if (submission is UsSubmission)
                {
                    var usSubmission = submission as UsSubmission;
                    if (usSubmission?.GroupedSubmissionType != GroupedSubmissionType.Primary)
                    {
                        usSubmissionList.Add(submission);
                        var applicationNumber = (usSubmission?.RegionInformation as UsRegion)?.ApplicationNumber;
                        if (!string.IsNullOrEmpty(applicationNumber))
                            appNums.Add(applicationNumber);
                    }
                }
            }
            if (appNums != null && appNums.Count > 0)
            {
                appNums = appNums.Distinct().ToList();
                // The service returns entries made of two parts joined by #. The part after # is
                // compared with application type codes below, and the part before # is listed in
                // the warning message.
                var npSubNotCached = NotifyNPrSubmissionNotCached(fullDossier, appNums);
                if (npSubNotCached.Any())
                {
                    var isExist = false;
                    foreach (var appType in npSubNotCached)
                    {
                        // isExist becomes true when any US 3.3 submission lists an application
                        // whose ApplicationTypeCode equals the part after # of a returned entry.
                        // The loop stops at the first such entry.
                        isExist = fullDossier.Submissions.Values.Any(submission => ((submission as UsSubmission)?.RegionInformation) != null && ((submission as UsSubmission)?.RegionInformation) is Us33Region
                        && ((submission as UsSubmission)?.RegionInformation as Us33Region).Applications.Any(x => x.ApplicationNumber.ApplicationTypeCode == appType.Split('#')[1]));

                        if (isExist)
                            break;
                    }

                    if (isExist)
                    {
                        int totalCheck = 0;
                        foreach (var submission in usSubmissionList)
                        {
                            var usSubmission = submission as UsSubmission;
                            var ApplicationNumber = (usSubmission?.RegionInformation as UsRegion)?.ApplicationNumber;
                            if (appNums.Any(e => e.Equals(ApplicationNumber)))
                            {
                                List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier> dossierList = new List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier>();
                                if (fullDossier.Stage == DossierStage.Production)
                                {
                                    // In Production, other dossiers count when they share the
                                    // archive type and connection key. Otherwise they must share
                                    // the repository key. The dossier itself is always excluded.
                                    dossierList = GetDossierSearchBusiness(false).SearchDossiers(ApplicationNumber)
                                        .Where(e => e.DossierKey != fullDossier.DossierKey && (e.ArchiveType == fullDossier.ArchiveType) && (e.Connection != null && fullDossier.Connection.Key == e.Connection.Key)).ToList();
                                }
                                else
                                {
                                    dossierList = GetDossierSearchBusiness(false).SearchDossiers(ApplicationNumber)
                                                   .Where(e => e.DossierKey != fullDossier.DossierKey && e.Repository != null && fullDossier.Repository.Key == e.Repository.Key).ToList();
                                }

                                if (dossierList.Count > 0)
                                {
                                    totalCheck += dossierList.Count;
                                    // The search stops at the first submission whose application
                                    // number finds other dossiers, so totalCheck holds that
                                    // submission's match count only.
                                    break;
                                }
                            }

                        }

                        // Another dossier sharing an application number takes precedence: the
                        // duplicate flag and its message are set, and the uncached warning is not.
                        if (totalCheck > 0)
                        {
                            result.IsDossierDuplicateNPSub = true;
                            var message = stringLocalizer["OutlineTree.GetDossier.DossierDuplicateNPSub"];
                            result.ErrorMessage = message;
                            return;
                        }

                        // Otherwise the warning lists the dossier name and the first part of every
                        // uncached entry, separated by commas.
                        result.IsContainsNPSubNotCached = true;

                        var warningMessage = stringLocalizer["OutlineTree.GetDossier.DossierContainNPSub"];
                        result.ErrorMessage = string.Format(
                            warningMessage,
                            fullDossier.Name,
                            string.Join(", ", npSubNotCached.Select(x => x.Split("#")[0]).ToArray()));

                        return;
                    }
                }
                else
                {
                    // Both flags are cleared only when the service reports nothing uncached. When
                    // entries exist but none matches a US 3.3 application, the result is left as
                    // it was.
                    result.IsDossierDuplicateNPSub = false;
                    result.IsContainsNPSubNotCached = false;
                }
            }
        }

        /// <summary>
        /// Check whether NP sequence is not in cache
        /// </summary>
        /// <param name="dossier">Detail dossier</param>
        /// <param name="appNums">Application numbers</param>
        /// <returns>NP sequence not in cache</returns>
        protected List<string> NotifyNPrSubmissionNotCached(VELTATIA.TRS.Viewer.Entity.DossierView.Dossier dossier, List<string> appNums)
        {
            // Only US dossiers, compared ignoring case, are asked about uncached sequences; every
            // other region gets an empty list.
            List<string> npSubNotCached = new List<string>();
            //Check region US
            if (dossier != null && string.Equals(dossier.Region, "US", StringComparison.InvariantCultureIgnoreCase))
            {
                npSubNotCached = GetNonPRSequenceNumberNotCached(dossier as EctdApplication, appNums);
                return npSubNotCached;
            }
            return npSubNotCached;
        }
        /// <summary>
        /// Returns an empty list without calling the service when the dossier has no submissions.
        /// Service exceptions are logged and rethrown.
        /// </summary>
        public List<string> GetNonPRSequenceNumberNotCached(EctdApplication ectdApplication, List<string> appNums)
        {
            List<string> result = new List<string>();

            try
            {
                if (ectdApplication.Submissions == null || ectdApplication.Submissions.Count <= 0)
                    return result;
                result = DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, List<string>>(m => m.GetNonPRSequenceNumberNotCached(ectdApplication.DossierKey, ectdApplication.Region, appNums));
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetNonPRSequenceNumberNotCached", ex);
                throw ex;
            }

            return result;
        }
        /// <summary>
        /// Starts the related tree with an empty child list, fills it from every granted
        /// submission, and then sorts the children of each submission-type node.
        /// </summary>
        private void AddNodes(EctdApplication application,
                              string lastSequence,
                              LeafNode raTreeView, RelatedSequenceTreeModel result, string langcode = "")
        {
            raTreeView.Children = new List<LeafNode> { };
            AddNodesToTreeRelated(application, lastSequence, raTreeView, result, langcode);
            SortNodes(raTreeView.Children);
        }
        /// <summary>
        /// Walks the granted submissions and adds each one, with its related sequences, to the
        /// tree. Related sequences that do not exist in the dossier are collected without
        /// duplicates and reported in one sorted error message on result.
        /// </summary>
        private void AddNodesToTreeRelated(EctdApplication application,
                                            string lastSequence,
                                            LeafNode raTreeView, RelatedSequenceTreeModel result, string langcode = "")
        {
            var grantedSubmissionNumbers = GetGrantedSubmissionNumbers(application);
            List<string> listSequenceNotValid = new List<string>();
            var metadataDossier = DIContainerAccess.Instance.ResolveFunc<IDossierService, Dictionary<long, List<string>>>(m => m.GetRegulatoryActivitiesByDossier(application.DossierKey));
            foreach (var submissionKey in grantedSubmissionNumbers)
            {
                // A granted submission other than lastSequence whose entry is still null is filled
                // in through the eCTD manager before its related sequences are read.
                if (submissionKey != lastSequence && application.Submissions[submissionKey] == null)
                {
                    if (!application.Submissions.ContainsKey(submissionKey)) continue;
                    this.GetEctdManagerBusiness().FillEctdApplication(application, submissionKey);
                }
                var listNotValid = GetListNotValidSequence(application, raTreeView, submissionKey, metadataDossier, langcode);
                if (listNotValid != null && listNotValid.Count > 0)
                {
                    listSequenceNotValid = listSequenceNotValid.Union(listNotValid).ToList();
                }
            }
            if (listSequenceNotValid.Count > 0)
                result.ErrorMessage =
                    string.Format("Submissions('{0}') do not exist. Additional details are available in log file. Please contact your system administrator",
                            string.Join(", ", listSequenceNotValid.OrderBy(c => c).ToArray()));
        }
        /// <summary>
        /// Sorts the children of each node in the given list with TreeNodeComparer and then
        /// recurses into them. The given list itself is not reordered. Exceptions are logged and
        /// sorting stops where it failed.
        /// </summary>
        private void SortNodes(List<LeafNode> nodeCollection)
        {
            try
            {
                foreach (LeafNode node in nodeCollection)
                {
                    if (node.Children.Count > 0)
                    {
                        Sort(node.Children);
                        SortNodes(node.Children);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to SortNodes", ex);
            }
        }
        /// <summary>
        /// Array.Sort is not stable, so nodes that compare equal may change order. The sorted nodes
        /// are copied back into the same list instance so that parent references to it stay valid.
        /// </summary>
        private void Sort(List<LeafNode> collection)
        {
            LeafNode[] sortedarray = new LeafNode[collection.Count];
            collection.CopyTo(sortedarray, 0);

            Array.Sort(sortedarray, new OutlineTreeBusiness.TreeNodeComparer());

            collection.Clear();
            collection.AddRange(sortedarray);
        }
        /// <summary>
        /// Returns the entries that also appear inside parentheses at the end of another entry
        /// whose prefix is itself an entry, not the cleaned list. For example, [Initial, Initial
        /// (Original), Original] returns [Original]. Blank entries are ignored, and entries are
        /// trimmed and compared ignoring case.
        /// </summary>
        public static List<string> GetDescriptions(List<string> items)
        {
            if (items == null || items.Count == 0) return new List<string>();

            var distinctList = items
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            var allSet = new HashSet<string>(distinctList, StringComparer.OrdinalIgnoreCase);
            var toRemove = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var a in distinctList)
            {
                foreach (var b in distinctList)
                {
                    if (a.Equals(b, StringComparison.OrdinalIgnoreCase)) continue;

                    // b in ngoặc?
                    string suffix = "(" + b + ")";
                    if (a.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                    {
                        string aPrefix = a.Substring(0, a.Length - suffix.Length).TrimEnd();
                        // prefix tồn tại trực tiếp, b cũng tồn tại trực tiếp => xoá b
                        if (allSet.Contains(aPrefix) && allSet.Contains(b))
                        {
                            toRemove.Add(b);
                        }
                    }
                }
            }

            return toRemove.ToList();
        }
        /// <summary>
        /// Adds one submission to the related tree under its submission-type node and links its
        /// related sequences. It returns the related sequences missing from the dossier. Exceptions
        /// are logged and the list gathered so far is returned.
        /// </summary>
        public List<string> GetListNotValidSequence(EctdApplication application,
                                                    LeafNode raTreeView, string submissionKey, Dictionary<long, List<string>> metadataDossier, string langcode = "")
        {
            List<string> listSequenceNotFound = new List<string>();
            try
            {
                IRegion iregion = application.Submissions[submissionKey]?.RegionInformation;
                string submissionType = string.Empty;
                string dossierType = !string.IsNullOrEmpty(application.Submissions[submissionKey]?.DossierType) ?
                        application.Submissions[submissionKey]?.DossierType : application.DossierType;
                var metaBySequence = metadataDossier != null && metadataDossier.ContainsKey(application.Submissions[submissionKey].SubmissionKey) ? metadataDossier[application.Submissions[submissionKey].SubmissionKey] : null;
                // For eCTD4 dossiers, the regulatory-activity metadata of the submission is
                // replaced by what GetDescriptions returns before the type label is chosen.
                if (metaBySequence != null && dossierType == "eCTD4")
                {
                    metaBySequence = GetDescriptions(metaBySequence);
                }

                // With several metadata values, the English-only language detector picks the first
                // value, reduced to its text in parentheses, that matches the application
                // language. For an en application that means a value detected as English; for any
                // other language, one not detected as English. If none qualifies, the first raw
                // value is used.
                if (metaBySequence?.Count > 1)
                {
                    LanguageDetection.LanguageDetector detectorEng = new LanguageDetection.LanguageDetector();
                    detectorEng.AddLanguages(new string[] { "eng" });

                    submissionType = metaBySequence.Select(val => GetSubmissionTypeWithoutCode(val)).FirstOrDefault(
                                    valWithoutCode => (application.LanguageCode != "en" && detectorEng.Detect(valWithoutCode) == null)
                                            || (application.LanguageCode == "en" && detectorEng.Detect(valWithoutCode) != null));
                    if (string.IsNullOrEmpty(submissionType))
                    {
                        submissionType = metaBySequence.FirstOrDefault();
                    }
                }
                else
                {
                    submissionType = metaBySequence?.FirstOrDefault();
                }

                // Without metadata the label is Default. A primary grouped US 3.3 submission
                // instead takes the SubmissionType of its application entry with a matching
                // submission number; the last match wins.
                if (string.IsNullOrEmpty(submissionType))
                {
                    submissionType = "Default";
                    if (application.Submissions[submissionKey].GroupedSubmissionType == GroupedSubmissionType.Primary
                        && iregion is Us33Region)
                    {
                        foreach (var app in (iregion as Us33Region).Applications)
                        {
                            if (app.SubmissionNumber == submissionKey)
                            {
                                submissionType = app.SubmissionType;
                            }
                        }
                    }
                }

                var relatedSequences = application.Submissions[submissionKey]?.RegionInformation?.RelatedSequence;
                // Submission-type nodes are found by exact Name match, so all sequences with the
                // same label share one node.
                var subMissionTypeNode = raTreeView.Children?.Find(
                                            e => e.Name == submissionType);
                if (subMissionTypeNode == null)
                {
                    subMissionTypeNode = BuildSubmissionTypeNode(submissionType, submissionKey, application, langcode, metaBySequence);
                    raTreeView.Children.Add(subMissionTypeNode);
                }

                var allNodes = new List<LeafNode>();
                if (raTreeView != null)
                {
                    getAllChildren(raTreeView.Children, allNodes);
                }
                // The sequence may already exist as a TopSequence node, created earlier as a
                // related sequence of another submission; in that case it is reused instead of
                // duplicated.
                var selectedNode = allNodes.FirstOrDefault(currentNode => currentNode.Name.Equals(submissionKey, StringComparison.OrdinalIgnoreCase)
                                    && currentNode.Value.Equals("TopSequence", StringComparison.OrdinalIgnoreCase));

                if (selectedNode == null)
                {
                    selectedNode = new LeafNode();
                    selectedNode.Name = submissionKey;
                    selectedNode.Value = "TopSequence";
                    selectedNode.ParentId = subMissionTypeNode.Id;
                    subMissionTypeNode.Children.Add(selectedNode);
                }

                if (relatedSequences != null && relatedSequences.Count > 0)
                {
                    foreach (var relatedSequence in relatedSequences)
                    {
                        int rSequence = 0;

                        // A non-numeric related sequence is only logged. It still reaches
                        // AddNodestoTree, which adds nothing unless the submissions contain that
                        // key.
                        if (!int.TryParse(relatedSequence, out rSequence))
                        {
                            _log.ErrorFormat("[Dossier Error] Dossier '{0}': Sequence '{1}' is not sequence number, but it is related in sequence '{2}'",
                                application.DisplayName, relatedSequence, submissionKey);
                        }
                        else if (!application.Submissions.ContainsKey(relatedSequence))
                        {
                            // A missing related sequence is logged and listed once per call,
                            // however many times it is referenced.
                            if (listSequenceNotFound.Contains(relatedSequence))
                            {
                                continue;
                            }

                            _log.ErrorFormat("[Dossier Error] Dossier '{0}': Sequence '{1}' does not exists, however it is related in sequence '{2}'",
                                application.DisplayName, relatedSequence, submissionKey);

                            listSequenceNotFound.Add(relatedSequence);
                            continue;
                        }
                        AddNodestoTree(application, raTreeView, submissionKey, ref submissionType, ref subMissionTypeNode, selectedNode, relatedSequence, langcode);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetListNotValidSequence", ex);
            }

            return listSequenceNotFound;
        }
        /// <summary>
        /// Creates a submission-type node named by the label. It carries the label per language for
        /// regions that show two languages.
        /// </summary>
        private LeafNode BuildSubmissionTypeNode(string submissionType, string submissionKey, EctdApplication application, string langcode = "", List<string> metaBySequence = null)
        {
            LeafNode newNode = new LeafNode
            {
                Name = submissionType
            };

            var languageSubs = this.GetLanguageSubmissionTypes(submissionKey, application, submissionType, metaBySequence);
            newNode.LanguageSubmissionTypes = languageSubs;
            return newNode;
        }
        /// <summary>
        /// Links submissionKey and relatedSequence in both directions, only when the related
        /// submission exists and is accessible. The related name is added under the submission's
        /// node, and submissionKey is added under the related sequence's TopSequence node, which is
        /// created together with its type node if needed.
        /// </summary>
        private void AddNodestoTree(EctdApplication application, LeafNode raTreeView,
                                        string submissionKey, ref string submissionType, ref LeafNode subMissionTypeNode,
                                        LeafNode submissionNode, string relatedSequence, string langcode = "")
        {
            LeafNode selectedNode = new LeafNode();
            if (application.Submissions.ContainsKey(relatedSequence) && application.Submissions[relatedSequence].CanAccess)
            {
                if (submissionNode.Children.FirstOrDefault(currentNode => currentNode.Name.Equals(relatedSequence, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    LeafNode selectedNextNode = new LeafNode
                    {
                        Name = relatedSequence
                    };
                    submissionNode.Children.Add(selectedNextNode);
                }
                var allNodes = new List<LeafNode>();
                if (raTreeView != null)
                {
                    getAllChildren(raTreeView.Children, allNodes);
                }
                selectedNode = allNodes.FirstOrDefault(currentNode => currentNode.Name.Equals(relatedSequence, StringComparison.OrdinalIgnoreCase)
                                    && currentNode.Value.Equals("TopSequence", StringComparison.OrdinalIgnoreCase));

                // If the related sequence already has a TopSequence node, only the back link is
                // added, and submissionType and subMissionTypeNode stay unchanged.
                if (selectedNode != null)
                {
                    if (selectedNode.Children.FirstOrDefault(currentNode => currentNode.Name.Equals(submissionKey, StringComparison.OrdinalIgnoreCase)) == null)
                    {
                        LeafNode selectedRelatedNode = new LeafNode
                        {
                            Name = submissionKey
                        };
                        selectedNode.Children.Add(selectedRelatedNode);
                    }
                    return;
                }

                // Otherwise the related submission's own SubmissionType, or Default when empty,
                // picks the type node. Because of ref, the caller's submissionType and
                // subMissionTypeNode now point to that related type.
                submissionType = application.Submissions[relatedSequence].RegionInformation.SubmissionType;
                if (string.IsNullOrEmpty(submissionType))
                {
                    submissionType = "Default";
                }

                string tempsubmissionType = submissionType;
                subMissionTypeNode = raTreeView.Children.Find(
                                            e => e.Name == tempsubmissionType);
                if (subMissionTypeNode == null)
                {
                    subMissionTypeNode = BuildSubmissionTypeNode(submissionType, relatedSequence, application, langcode);
                    raTreeView.Children.Add(subMissionTypeNode);
                }

                // A new TopSequence node for the related sequence is created, with submissionKey
                // as its first child.
                selectedNode = new LeafNode();
                selectedNode.Name = relatedSequence;
                selectedNode.Value = "TopSequence";
                selectedNode.ParentId = subMissionTypeNode.Id;
                subMissionTypeNode.Children.Add(selectedNode);

                LeafNode selectedRelatedNode2 = new LeafNode();
                selectedRelatedNode2.Name = submissionKey;
                selectedNode.Children.Add(selectedRelatedNode2);
            }
        }
        /// <summary>
        /// Walks the tree and turns every empty Children list into null with HasChildren false. The
        /// recursive call on that null returns at once through the null check.
        /// </summary>
        private void SetAllChildrenTree(List<LeafNode> allChild)
        {
            if (allChild != null)
            {
                foreach (var node in allChild)
                {
                    if (node.Children.Count == 0)
                    {
                        node.Children = null;
                        node.HasChildren = false;
                    }
                    SetAllChildrenTree(node.Children);
                }
            }
        }
        /// <summary>
        /// Returns the submission-type label in two languages, for regions CN, UA and JP only, and
        /// only when the application has a language code. The region lookup is case-sensitive.
        /// </summary>
        private Dictionary<string, string> GetLanguageSubmissionTypes(string submissionKey, EctdApplication application,
                                                                      string submissionType, List<string> metaBySequence)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            Dictionary<string, List<string>> languageCodeList = new Dictionary<string, List<string>>()
                {
                    {"CN", new List<string> { "zh", "en"} },
                    {"UA", new List<string> { "ua", "en"} },
                    {"JP", new List<string> { "jp", "en" } },
                };

            var submissionLanguageCode = application.LanguageCode;

            if (string.IsNullOrEmpty(submissionLanguageCode) || !languageCodeList.ContainsKey(application.Region))
            {
                return result;
            }

            var languageCodes = languageCodeList[application.Region];
            // The dictionary is built anew on each call, so removing the application's language
            // here does not affect other calls. For example, region JP with language jp leaves
            // [en], and with language en leaves [jp].
            languageCodes.Remove(submissionLanguageCode);

            string anotherSubmissionType = string.Empty;
            if (metaBySequence != null && metaBySequence.Count > 0)
            {
                LanguageDetection.LanguageDetector detectorEng = new LanguageDetection.LanguageDetector();
                detectorEng.AddLanguages(new string[] { "eng" });

                anotherSubmissionType = metaBySequence.Select(val => GetSubmissionTypeWithoutCode(val)).FirstOrDefault(
                                    valWithoutCode => (languageCodes.FirstOrDefault() != "en" && detectorEng.Detect(valWithoutCode) == null)
                                            || (languageCodes.FirstOrDefault() == "en" && detectorEng.Detect(valWithoutCode) != null));
            }

            // The application language maps to the chosen label, and the other language maps to
            // the first metadata value, reduced to its text in parentheses, detected as English
            // when that other language is en and as non-English otherwise. It maps to an empty
            // string without metadata.
            result.Add(submissionLanguageCode, submissionType);
            result.Add(languageCodes.FirstOrDefault(), anotherSubmissionType);

            return result;
        }

        /// <summary>
        /// Returns the text inside the first pair of parentheses, or the input unchanged when there
        /// is none. For example, Abc (Def) (Ghi) gives Def. A null input makes Regex.Match throw;
        /// the exception is logged and null is returned.
        /// </summary>
        private string GetSubmissionTypeWithoutCode(string input)
        {
            string resourceIndicator = input;
            try
            {
                Match result = Regex.Match(input, @"\(([^)]+)\)");

                if (result != null && result.Success && !string.IsNullOrEmpty(result.Groups[1].Value))
                {
                    resourceIndicator = result.Groups[1].Value;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return resourceIndicator;
        }

        /// <summary>
        /// Reports a leaf as already chained when its LeafId is a dictionary key, or when any chain
        /// already holds a leaf with the same LeafId and Submission.
        /// </summary>
        private bool CheckDuplicateLeafNew(Dictionary<string, List<LeafNode>> leafs, LeafNode leaf)
        {
            if (leafs.ContainsKey(leaf.LeafId))
            {
                return true;
            }
            foreach (var key in leafs.Keys)
            {
                if (leafs[key].Any(l => l.LeafId == leaf.LeafId && l.Submission == leaf.Submission))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
