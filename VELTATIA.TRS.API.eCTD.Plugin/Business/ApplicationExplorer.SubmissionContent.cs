/*
 * Builds the folder models the explorer shows for one submission of an eCTD application, plus the
 * life cycle tree and dependent sequence data around it. GetSubmissionContent and RefreshFolder
 * both resolve the target tree node and compute the user's extended access into the shared
 * hideNodeKey field. They then load and refresh the node, collect edit locks, and convert the node
 * into a FolderNode whose LeafCount, HasLeaf and IsLoaded they set afterwards.
 * GetSubmissionContent loads children only when they are not yet initialized, on the thread pool,
 * while RefreshFolder re-initializes on every call and can reread from the database.
 * GetRootLifeCycle caches built trees per application and submission, and GetDependentSequences
 * scans later submissions for leaves that modify a given sequence.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationLogic;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using log4net;
using System.Configuration;
using VELTATIA.TRS.eCTD.Framework.Logic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public partial class ApplicationExplorer : IDisposable
    {
        private enum RegionType
        {
            Regional = 1,
            ICH = 2,
            ELNEREN = 3
        }
        public async Task<FolderNode> GetSubmissionContent(EctdTreeNode folderNode, bool showCustomFolder, CancellationToken token = default(CancellationToken))
        {
            // A missing node or an already cancelled token yields a null result rather than an
            // exception.
            if (folderNode == null) return await Task.FromResult<FolderNode>(null);
            if (token.IsCancellationRequested) return await Task.FromResult<FolderNode>(null);
            // From here on the resolved target node replaces the one passed in, so every later
            // step works on it.
            folderNode = GetTargetEctdTreeNode(folderNode);
            IEctdApplication finalApp = null;
            using (var applicationServices = GetApplicationFunc())
            {
                // The null-conditional chain gives null if any link is missing, and only a
                // positive ID triggers the fetch, so a node without a saved application skips the
                // access check.
                long? applicationId = folderNode.FolderObject?.Submission?.Application?.ID;
                if (applicationId.HasValue && applicationId > 0)
                {
                    finalApp = await applicationServices.GetApplication(applicationId.Value);
                }
            }
            if (finalApp != null)
            {
                // Blocks on the access task with Result and overwrites hideNodeKey, so whatever an
                // earlier call left there is replaced for this application and user.
                var test = GetExtendedAccess(finalApp, ServiceHelper().LoginService.User.ID, true);
                hideNodeKey = test.Result;
            }
            // Children are loaded only once; a node that was already initialized goes straight to
            // refresh.
            if (!folderNode.ChildInitialized())
            {
                var folderLoader = CreateFolderObjectLoader1Param(folderNode);
                if (folderLoader != null)
                {
                    // The database load runs on the thread pool. If the token is already cancelled
                    // when Task.Run is called, the awaited task is cancelled and this await throws
                    // instead of returning null.
                    await Task.Run(() => LoadFolderAndViews(folderLoader), token);
                    // Initialize runs only after the loader has finished, so it builds from the
                    // loaded folder data.
                    folderNode.Initialize(folderNode.Tag as INodeObject, folderNode.FolderObject?.Submission);
                }
                else
                {
                    throw new ArgumentNullException($"Failed to instantiate FolderLoader object!");
                }
            }
            // Cancellation is checked again because the load above may have taken a while.
            if (token.IsCancellationRequested) return await Task.FromResult<FolderNode>(null);
            folderNode.Refresh(folderNode.FolderObject?.Submission, showCustomFolder);
            var leafCount = 0;
            if (token.IsCancellationRequested) return await Task.FromResult<FolderNode>(null);
            // Starts empty so that a failing lock query, which is only logged, still lets the
            // model be built without locks.
            IList<LockSection> editList = new List<LockSection>();
            try
            {
                editList = GetLockSectionBusiness().GetLockSectionList(folderNode.FolderObject.Submission.ID, folderNode);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("Failed to get lock section list: ", ex);
            }
            // The parent folder ID falls back to 0 for a node without a parent folder. leafCount
            // is filled in by reference during the conversion.
            var folderNodeModel = ToFolderNodeModel(folderNode, ref leafCount, token, folderNode.ParentNode?.FolderObject?.ID ?? 0, editList);
            folderNodeModel.LeafCount = leafCount;
            // A folder counts as having leaves if any were counted here or if its leaf nodes are
            // not loaded yet, even when none were counted.
            folderNodeModel.HasLeaf = leafCount > 0 || !folderNode.FolderObject.LeafNodeInitialized;
            // IsLoaded reports the state after any load above, so it is true whenever the load
            // branch ran.
            folderNodeModel.IsLoaded = folderNode.ChildInitialized();
            return await Task.FromResult<FolderNode>(folderNodeModel);
        }
        public async Task<FolderNode> RefreshFolder(EctdTreeNode folderNode, bool isFilterDetach, bool isRefreshFromDB, bool showCustomFolder, CancellationToken token = default(CancellationToken))
        {
            if (folderNode == null) return await Task.FromResult<FolderNode>(null);
            folderNode = GetTargetEctdTreeNode(folderNode);
            var folderLoader = CreateFolderObjectLoader1Param(folderNode);
            // The detach filter is set before any Open call so that the reread below uses it.
            folderLoader.SetFilterDetach(isFilterDetach);
            if (isRefreshFromDB)
            {
                // Only a database refresh opens the loader; otherwise the node is rebuilt from the
                // objects already in memory.
                folderLoader.Open();
                IEctdApplication finalApp = null;
                using (var applicationServices = GetApplicationFunc())
                {
                    long? applicationId = folderNode.FolderObject?.Submission?.Application?.ID;
                    if (applicationId.HasValue && applicationId > 0)
                    {
                        finalApp = await applicationServices.GetApplication(applicationId.Value);
                    }
                }
                if (finalApp != null)
                {

                    var test = GetExtendedAccess(finalApp, ServiceHelper().LoginService.User.ID, true);
                    hideNodeKey = test.Result;
                }
            }
            if (!isRefreshFromDB)
            {
                // Without a database refresh, access is computed from the application already
                // attached to the submission, which may be null if the chain breaks.
                var test = GetExtendedAccess(folderNode.FolderObject?.Submission?.Application, ServiceHelper().LoginService.User.ID, true);
                hideNodeKey = test.Result;
            }
            folderNode.Initialize(folderNode.Tag as INodeObject, folderNode.FolderObject?.Submission);
            folderNode.Refresh(folderNode.FolderObject?.Submission, showCustomFolder);
            //load folder status
            var nodeObject = folderNode.Tag as IFolderObject;
            if (nodeObject != null && folderNode.FolderObject != null)
            {
                // Copies the status of the matching folder object onto the node object, so the
                // model built below shows the current status; nothing changes when no match is
                // found.
                var nodeObjectStatus = nodeObject.GetFolderObject(folderNode.FolderObject.ID);
                if (nodeObjectStatus != null)
                {
                    nodeObject.FolderNodeStatus = nodeObjectStatus.FolderNodeStatus;
                }
            }


            var leafCount = 0;
            IList<LockSection> editList = new List<LockSection>();
            try
            {
                if (folderNode?.FolderObject != null)
                {
                    editList = GetLockSectionBusiness().GetLockSectionList(folderNode.FolderObject.Submission.ID, folderNode);
                    if (nodeObject.Submission != null)
                    {
                        var editLockCollection = new HashSet<long>();
                        // The parallel loop can add from several threads, and HashSet is not
                        // thread-safe, hence the lock around each Add.
                        Parallel.ForEach(editList, (e) =>
                        {
                            // Only sections locked by another user are collected; the caller's own
                            // locks stay editable.
                            if (e.IsLocked && !e.IsOwner)
                            {
                                lock (editLockCollection)
                                {
                                    editLockCollection.Add(e.FolderNodeKey);
                                }
                            }
                        });

                        // Replaces the submission's lock set as a whole rather than merging it
                        // with the previous one.
                        folderNode.FolderObject.Submission.EditLockCollection = editLockCollection;
                    }

                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("Failed to get lock section list: ", ex);
            }
            configShowConnectingReport = false;
            bool flgShowConnectingReport = false;
            // A missing or unparseable setting leaves the flag false, because TryParse sets its
            // out value to false on failure.
            bool.TryParse(ConfigurationManager.AppSettings["ShowConnectingReport"], out flgShowConnectingReport);
            configShowConnectingReport = flgShowConnectingReport;
            if (configShowConnectingReport)
            {
                // Both IDs become null when any link in the chain is missing, and the process log
                // is then not read.
                var appId = folderNode.FolderObject?.Submission?.Application?.ID.ToString();
                var submissionId = folderNode.FolderObject?.Submission?.ID.ToString();

                if (!string.IsNullOrEmpty(appId) && !string.IsNullOrEmpty(submissionId))
                {
                    listProcess = GetProcessLog().GetAllProcessLogByAppID(appId, submissionId);
                }
                applicationExplorerLogic = GetRegionalLogic(folderNode.FolderObject?.Submission);
            }

            var folderNodeModel = ToFolderNodeModel(folderNode, ref leafCount, token, folderNode.ParentNode?.FolderObject?.ID ?? 0, editList);
            folderNodeModel.LeafCount = leafCount;
            // Unlike GetSubmissionContent, this decides HasLeaf from whether the node's children
            // are initialized, not from whether the leaf nodes are loaded.
            folderNodeModel.HasLeaf = leafCount > 0 || folderNode.ChildInitialized() == false;
            folderNodeModel.IsLoaded = folderNode.ChildInitialized();

            // dispose folder loader
            folderLoader.Dispose();
            return await Task.FromResult<FolderNode>(folderNodeModel);
        }

        /// <summary>
        /// Loads the node's folders, leaves and their views from the database on the calling thread; the loader is disposed afterwards.
        /// </summary>
        private void LoadFolderAndViews(FolderObjectLoader folderLoader)
        {
            // The using block disposes the loader even when Open throws, and the exception still
            // reaches the awaiting caller.
            using (folderLoader)
            {
                folderLoader.Open();
            }
        }

        /// <summary>
        /// Loads the application through the application logic (from the cache when useCache is set).
        /// </summary>
        public async Task<IEctdApplication> GetApplication(long applicationKey, bool useCache = true)
        {
            // The application logic is disposed only after the awaited load completes, because the
            // await sits inside the using block.
            using (var applicationLogic = GetApplicationFunc())
            {
                return await applicationLogic.GetApplication(applicationKey, useCache);
            }
        }

        /// <summary>
        /// The life cycle tree of the application shown for the submission: the cached one unless refresh is asked,
        /// else built from the application's root life cycle and cached. onDemandChildren builds only the first
        /// level (the rest loads on expansion); prepareSequenceCache also builds and caches the tree of every other
        /// opened submission.
        /// </summary>
        public EctdTreeNode GetRootLifeCycle(IEctdApplication application, long submissionId, bool refresh, bool onDemandChildren, bool prepareSequenceCache)
        {
            // With refresh set, the cache is skipped, and the newly built tree then overwrites the
            // cached entry.
            EctdTreeNode root = refresh ? null : GetRootCache(application.ID, submissionId);
            if (root != null)
                return root;
            ISubmission submission = application.GetSubmissionBySubmissionKey(submissionId);
            root = CreateEctdTreeNode();
            root.Initialize(application.GetRootLifeCycle(), false);
            // onDemandChildren true gives recursive false, so only the root is refreshed and its
            // folders wait for expansion.
            RefreshTree(root, submission, !onDemandChildren);
            SaveRootCache(application.ID, submissionId, root);
            if (prepareSequenceCache)
            {
                foreach (ISubmission other in application.Submissions)
                {
                    // The current submission is skipped because its tree was just built and cached
                    // above.
                    if (other.ID != submissionId)
                        RefreshLifeCycleApplicationExplorerCache(application, other.ID);
                }
            }
            return root;
        }

        /// <summary>
        /// Refreshes a node with custom folders shown and, when recursive, walks depth first into
        /// every child that is not a leaf.
        /// </summary>
        private static void RefreshTree(EctdTreeNode node, ISubmission submission, bool recursive)
        {
            node.Refresh(submission, true);
            if (!recursive)
                return;
            foreach (EctdTreeNode child in node.Nodes)
            {
                if (!child.IsLeaf)
                    RefreshTree(child, submission, true);
            }
        }

        /// <summary>
        /// The sequence numbers of the later submissions with a leaf that modifies (replaces, appends to or deletes)
        /// a leaf of sequence seqNumber, in submission order, once per such leaf.
        /// </summary>
        public System.Collections.ArrayList GetDependentSequences(long applicationID, long seletedSubmissionID, int seqNumber)
        {
            var result = new System.Collections.ArrayList();
            // Blocks on the async load. A null application is replaced by an empty collection,
            // which gives an empty list.
            IEctdApplication application = GetApplication(applicationID).Result;
            foreach (ISubmission submission in application?.Submissions ?? new SubmissionCollection())
            {
                // Only submissions with a higher sequence number can depend on seqNumber; equal
                // and lower ones are skipped.
                if (submission.SequenceNumber <= seqNumber)
                    continue;
                foreach (object item in submission.Leaves)
                {
                    // One entry is added per modifying leaf. For example, with seqNumber 3 and
                    // submission 4 holding two leaves that modify leaves of sequence 3, the result
                    // is [4, 4].
                    if (item is ILeafObject leaf && leaf.ModifiedLeaf?.Submission?.SequenceNumber == seqNumber)
                        result.Add(submission.SequenceNumber);
                }
            }
            return result;
        }
    }
}
