/*
 * Builds a publication outline from one or more eCTD submissions. CreatePublicationFromEctd
 * resolves each submission through a regional or ICH MEF package and records a
 * submission-publication mapping. It then passes every module root folder to PopulateNodes, which
 * recurses through the folders, creates or reuses outline nodes, and turns leaves into document or
 * placeholder nodes while applying their lifecycle operations. CreateDocument checks each leaf's
 * DMS rendition, and AddMissingData records the leaves it cannot use. For each document node,
 * MigrateVirtualLinksAndBookmarks copies links and bookmarks into publication-level groups and
 * queues leaf relations, which are written only after all submissions so that targets created
 * later resolve through _leafPubHash. Run-wide state such as group IDs, processed-key lists and
 * the leaf map lives in instance fields that only Dispose clears.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Data;
using Unity;
using log4net;

using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.DB.Interface.Tables;

using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers;

using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    /// <summary>
    /// Worker process declared transactional whose DoWorkInternal performs the whole creation; most
    /// collaborators arrive as Unity-injected factories that are invoked per record or cached by a
    /// property.
    /// </summary>
    public class PubFromEctdWorker : Region.Core.Base.Logic.WorkerProcess.WorkerProcess
    {
        #region Private fields

        /// <summary>
        /// Used only for Debug output of per-row migration failures; the Log field below carries
        /// the timers and error logging.
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Carries the publication, the selected submission infos and the option bits read by every
        /// creation step; only the one-argument constructor sets it.
        /// </summary>
        private readonly ICustomObject _customObject;
        /// <summary>
        /// Cached by the ServiceHelper property on first access.
        /// </summary>
        private IServiceHelper _serviceHelper;
        /// <summary>
        /// Backing fields for lazily created Vlm helpers, filled on first access through their
        /// properties and set back to null in Dispose.
        /// </summary>
        private VlmBookmark _vlmBookmark;
        private VlmLeafRelation _vlmLeafRelation;
        private VlmLinkAuditTrail _vlmLinkAuditTrail;
        private VlmBookmarkRelationShip _vlmBookmarkRelationShip;

        /// <summary>
        /// Maps an eCTD leaf ID to the publication node ID created for it; the first node recorded
        /// for a leaf is kept, and the final reconciliation uses this map to rewrite TargetLeafKey
        /// values.
        /// </summary>
        private readonly Hashtable _leafPubHash = new Hashtable();
        /// <summary>
        /// Leaf relations found during migration, held here and inserted only after every
        /// submission has been processed.
        /// </summary>
        private readonly ArrayList _leafRelations = new ArrayList();
        /// <summary>
        /// -1 means the publication-level bookmark or link group has not been created yet in this
        /// run; the first successful migration stores the group's ID here.
        /// </summary>
        private long _bookmarkGroupId = -1;
        private long _linkGroupId = -1;
        /// <summary>
        /// Source bookmark and link keys already handled in this run; a key met again, for instance
        /// through a rendition shared by several leaves, is skipped so it is not copied twice.
        /// </summary>
        private readonly ArrayList _processedBookmarks = new ArrayList();
        private readonly ArrayList _processedLinks = new ArrayList();
        /// <summary>
        /// Product key written into each queued VlmLeafRelation; 2 stays in effect unless
        /// Initialize replaces it with the ID of the product it looks up by name.
        /// </summary>
        private long _ipubProductKey = 2;
        /// <summary>
        /// Read from app settings only in the parameterless constructor; when true, folder short
        /// titles skip the element name and fall back to the full title or the last LeafPath
        /// segment.
        /// </summary>
        private readonly bool _useLeafPathForFolderShortTitle;

        #endregion

        #region Public properties

        #region dependency

        /// <summary>
        /// Factory for the PDF helper that DoWorkInternal creates and disposes around the whole
        /// run.
        /// </summary>
        [Dependency]
        public Func<PdfLibraryHelper> PdfLibraryHelper { get; set; }

        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Package-specific logic for node numbering and template corrections;
        /// CreatePublicationFromEctd switches it to the regional or ICH package before each
        /// PopulateNodes pass, so folder numbering and short-title correction follow the module
        /// being processed.
        /// </summary>
        private IPubFromEctdWorker PubFromEctdWorkerLogic { get; set; }

        /// <summary>
        /// Each read fetches the base data and stamps the current publication onto it, so consumers
        /// of WorkerProcessData see _customObject.Publication.
        /// </summary>
        protected override WorkerProcessData WorkerProcessData
        {
            get
            {
                var data = base.WorkerProcessData;
                data.Publication = _customObject.Publication;
                return data;
            }
        }

        /// <summary>
        /// Set to 1 by the parameterless constructor and 2 by the one taking ICustomObject;
        /// Initialize reads it to decide whether to look up the product key.
        /// </summary>
        private int _constructorFlag = 0;

        [Dependency] public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Created from GetServiceHelper on first access and cached; stays null while no factory is
        /// injected.
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                    _serviceHelper = GetServiceHelper();
                return _serviceHelper;
            }
        }

        [Dependency] public Func<IProducts> CreateProducts { get; set; }
        [Dependency] public Func<IEctdApplication> CreateEctdApplication { get; set; }
        [Dependency] public Func<IMissingData> GetMissingDataObject { get; set; }
        [Dependency] public Func<ISubPubMapping> CreateSubPubMapping { get; set; }
        [Dependency] public Func<IOutlineNode> CreateOutlineNode { get; set; }
        [Dependency] public Func<IStringFormatValidator> CreateStringFormatValidator { get; set; }
        [Dependency] public Func<IDocument> CreateDocumentService { get; set; }
        [Dependency] public Func<IDocumentNode> CreateDocumentNode { get; set; }
        [Dependency] public Func<IPlaceholderNode> CreatePlaceholderNode { get; set; }
        [Dependency] public Func<PubDragDrop> CreatePubDragDrop { get; set; }

        [Dependency] public Func<VlmBookmark> CreateVlmBookmark { get; set; }
        /// <summary>
        /// The first access invokes the factory and later accesses reuse the instance, whereas code
        /// that needs a fresh record per row calls CreateVlmBookmark directly.
        /// </summary>
        private VlmBookmark VlmBookmark
        {
            get
            {
                if (_vlmBookmark == null && CreateVlmBookmark != null)
                    _vlmBookmark = CreateVlmBookmark();

                return _vlmBookmark;
            }
        }

        [Dependency] public Func<VlmLeafRelation> CreateVlmLeafRelation { get; set; }
        private VlmLeafRelation VlmLeafRelation
        {
            get
            {
                if (_vlmLeafRelation == null && CreateVlmLeafRelation != null)
                    _vlmLeafRelation = CreateVlmLeafRelation();

                return _vlmLeafRelation;
            }
        }

        [Dependency] public Func<VlmLinkAuditTrail> CreateVlmLinkAuditTrail { get; set; }
        private VlmLinkAuditTrail VlmLinkAuditTrail
        {
            get
            {
                if (_vlmLinkAuditTrail == null && CreateVlmLinkAuditTrail != null)
                    _vlmLinkAuditTrail = CreateVlmLinkAuditTrail();

                return _vlmLinkAuditTrail;
            }
        }

        [Dependency] public Func<VlmBookmarkRelationShip> CreateVlmBookmarkRelationShip { get; set; }
        private VlmBookmarkRelationShip VlmBookmarkRelationShip
        {
            get
            {
                if (_vlmBookmarkRelationShip == null && CreateVlmBookmarkRelationShip != null)
                    _vlmBookmarkRelationShip = CreateVlmBookmarkRelationShip();

                return _vlmBookmarkRelationShip;
            }
        }


        [Dependency] public Func<VlmLinkAttribute> CreateVlmLinkAttribute { get; set; }
        [Dependency] public Func<VlmLink> CreateVlmLink { get; set; }
        [Dependency] public Func<VlmLinkRelationShip> GetVlmLinkRelationShip { get; set; }
        [Dependency] public Func<VlmLinkGroup> CreateVlmLinkGroup { get; set; }
        [Dependency] public Func<VlmBookmarkGroup> CreateVlmBookmarkGroup { get; set; }
        [Dependency] public Func<VlmBookmarkAttribute> CreateVlmBookmarkAttribute { get; set; }
        /// <summary>
        /// Two Lazy layers resolved by GetTrsApplication, which is used to find the regional and
        /// ICH MEF packages.
        /// </summary>
        [Dependency] public Lazy<EctdApplicationDependency> ApplicationLogic { get; set; }

        public ITrsApplication GetTrsApplication()
        {
            return ApplicationLogic.Value.TrsApplication.Value;
        }

        /// <summary>
        /// Use the no-parameter version of the constructor when using Unity
        /// Otherwise use the parameter version of the constructor since it's a web app Thread issue
        /// </summary>
        public PubFromEctdWorker()
        {
            // The one-argument constructor does not read this setting, so there the flag keeps its
            // default of false.
            _useLeafPathForFolderShortTitle = new ConvertHelper().ToBoolean(ConfigurationManager.AppSettings["UseLeafPathForFolderShortTitle"]);
            _constructorFlag = 1;
        }

        public PubFromEctdWorker(ICustomObject customObject)
        {

            // Only this constructor sets _customObject, which CreatePublicationFromEctd requires.
            _customObject = customObject;
            _constructorFlag = 2;
        }

        /// <summary>
        /// Unity calls this after injecting properties, so CreateProducts is available here; only
        /// instances built with the ICustomObject constructor replace the default product key.
        /// </summary>
        [InjectionMethod]
        public void Initialize()
        {
            // wait until all dependencies all injected
            if (_constructorFlag == 2)
            {
                _ipubProductKey = CreateProducts.Invoke().GetProductByName("VELVOVOPublisher").ID;
            }
        }

        #endregion

        public override string WorkerName
        {
            get
            {
                return "Create Publication from eCTD";
            }
        }

        /// <summary>
        /// The run is declared transactional; CreatePublicationFromEctd performs many InsertDb and
        /// DeleteDb calls and rethrows any exception so the base class sees it.
        /// </summary>
        public override DatabaseTransactionType DatabaseTransactionType
        {
            get
            {
                return DatabaseTransactionType.Transactional;
            }
        }
        #endregion

        /// <summary>
        /// The PDF helper lives for the whole creation and is disposed afterwards. Completed is
        /// returned even when CreatePublicationFromEctd stopped early through a return after an
        /// error status message, because those paths do not throw.
        /// </summary>
        protected override WorkerProcessStatus DoWorkInternal()
        {
            using (PdfLibraryHelper())
            {
                CreatePublicationFromEctd();
            }

            return WorkerProcessStatus.Completed;
        }

        /// <summary>
        /// Adds nothing here; CreatePublicationFromEctd logs the exception before rethrowing it.
        /// </summary>
        protected override void HandleError(Exception ex)
        {
        }

        #region Private methods

        /// <summary>
        /// Works in two phases: a per-submission loop builds nodes, then run-wide steps (leaf
        /// relation reconciliation, empty outline removal, audit) follow only if the loop finishes
        /// without a return. A missing MEF package skips one submission with continue. A missing
        /// application or submission, a failed mapping or a halted PopulateNodes ends the whole run
        /// with return.
        /// </summary>
        private void CreatePublicationFromEctd()
        {
            SetStatusMessage("Create Publication Start", MessageSeverity.Information);

            // appList builds a readable list of processed applications and submissions for the
            // audit entry; curAppID holds the previous submission's application so that
            // consecutive submissions of one application are grouped.
            string appList = string.Empty; // app list
            long curAppID = -1; // current app ID
            // curApp is used only to call Open; processApp holds the application being processed,
            // is reused between submissions when the IDs match, and is disposed in finally.
            IEctdApplication curApp = CreateEctdApplication();
            IEctdApplication processApp = null;

            // Record all submission to be processed on every single application
            IDictionary<long, List<long>> submissionForApp = new Dictionary<long, List<long>>();
            try
            {
                // Grouping submission IDs per application first lets a later Open load only the
                // selected submissions; for example, infos (A,1), (B,5), (A,2) give A→[1,2] and
                // B→[5].
                foreach (var item in _customObject.SubmissionInfos)
                {
                    long appId = item.ApplicationID;
                    if (!submissionForApp.ContainsKey(appId))
                    {
                        submissionForApp.Add(appId, new List<long>());
                    }
                    submissionForApp[appId].Add(item.SubmissionID);
                }

                foreach (var sub in _customObject.SubmissionInfos)
                {
                    string info = string.Format("Start with Application ID: {0}, Submission: {1}",
                        sub.ApplicationID, sub.SubmissionID);
                    using (LogTimerFactory.DatabaseRunTimer(Log, info))
                    {
                        //First of all, open the region and ich application to get the pub from ectd worker logic
                        ISubmission subObj = null;
                        bool isOpenAppAlready = false;

                        VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage clientPackage = null;
                        // There are two ways to get the submission. With a Region string, the
                        // regional MEF package loads it directly without opening the application.
                        // Without one, the application is opened and the region and version are
                        // read from the submission itself.
                        if (!string.IsNullOrWhiteSpace(sub.Region))
                        {
                            // The Region value must split on single spaces into exactly two
                            // tokens, region then version; any other count is reported and that
                            // submission is skipped.
                            var versionCondition = sub.Region.Split(' ');
                            if (versionCondition != null && versionCondition.Any() && versionCondition.Count() == 2)
                            {
                                using (LogTimerFactory.DatabaseRunTimer(Log, $"Get submission: {sub.SubmissionID} from region: {sub.Region} - fast"))
                                {
                                    clientPackage =
                                    (VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage)GetTrsApplication().FindRegionMefPackage(versionCondition[0], versionCondition[1]);
                                    if (clientPackage == null)
                                    {
                                        SetStatusMessage(string.Format("Cannot found MEF plugin for region {0} version {1}.",
                                            versionCondition[0], versionCondition[1]),
                                            MessageSeverity.Error);
                                        continue;
                                    }
                                    var folderObject = clientPackage.FolderObject.CreateSubmission();
                                    // Loaded through the package's folder object, so
                                    // isOpenAppAlready stays false and the application is opened
                                    // further down.
                                    subObj = folderObject.GetSubmission(sub.SubmissionID);
                                }
                            }
                            else
                            {
                                SetStatusMessage(string.Format("Cannot found MEF plugin for region {0} version {1}.",
                                            versionCondition.ElementAtOrDefault(0), versionCondition.ElementAtOrDefault(1)),
                                            MessageSeverity.Error);
                                continue;
                            }
                        }
                        else
                        {
                            using (LogTimerFactory.DatabaseRunTimer(Log, $"Get submission by open application. Submission: {sub.SubmissionID}."))
                            {
                                // Opening the application here loads all its submissions; an
                                // application with none, or without the requested one, ends the
                                // run instead of skipping the submission.
                                var app = curApp.Open(sub.ApplicationID, false, false);
                                if (app == null || app.AllSubmissions == null || app.AllSubmissions.Count == 0)
                                {
                                    SetStatusMessage($"Cannot found {sub.ApplicationID} ({sub.SubmissionID})", MessageSeverity.Error);
                                    return;
                                }

                                var objs = app.AllSubmissions as SubmissionCollection;
                                subObj = objs.GetSubmission(sub.SubmissionID);
                                if (subObj == null)
                                {
                                    SetStatusMessage($"Cannot found {sub.ApplicationID} ({sub.SubmissionID})", MessageSeverity.Error);
                                    return;
                                }

                                clientPackage = (VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage)GetTrsApplication().FindRegionMefPackage(subObj.Region, subObj.Version);
                                if (clientPackage == null)
                                {
                                    SetStatusMessage(string.Format("Cannot found MEF plugin for region {0} version {1}.",
                                        subObj.Region, subObj.Version), MessageSeverity.Error);
                                    continue;
                                }
                                // Save the submission object in booleans, we don't need to open it again
                                isOpenAppAlready = true;
                                // Keeping the opened application skips the later open step and
                                // makes finally dispose it.
                                processApp = app;
                            }

                        }

                        SetStatusMessage(string.Format("Processing {0} ({1})", subObj.Application.Name, subObj.Name), MessageSeverity.Information);

                        //Process the selected ich and regional nodes
                        using (LogTimerFactory.DatabaseRunTimer(Log, $"If application {sub.ApplicationID} still not open, open it. Submission: {sub.SubmissionID}. - slow"))
                        {
                            //If this application still not open, now open it for further process
                            if (!isOpenAppAlready)
                            {
                                // check if cached app can be used
                                if (processApp != null
                                    && processApp.ID == subObj.Application.ID)
                                {
                                }
                                else
                                {
                                    // A processApp cached from an earlier submission is reused
                                    // only when its ID matches; otherwise the submission's own
                                    // Application object is taken.
                                    processApp = subObj.Application;
                                }

                                // An application that is not yet open is opened with only the
                                // submission keys grouped at the start.
                                if (!processApp.IsOpen())
                                {
                                    var submissionKeys = submissionForApp[subObj.Application.ID];
                                    //Only open the submission which will be processed on this application
                                    processApp = curApp.Open(processApp.ID, submissionKeys.ToArray(), false, false, false);
                                }

                                // subObj is read again from processApp so that later steps work on
                                // the submission instance belonging to the opened application.
                                var objs = processApp.AllSubmissions as SubmissionCollection;
                                subObj = objs.GetSubmission(subObj.ID);
                            }
                        }

                        // The logged-in user's ProductId, converted with Convert.ToInt32, becomes
                        // the mapping's ParentKey.
                        var userInfo = ServiceHelper.LoginService.User;
                        var spMap = CreateSubPubMapping();

                        using (LogTimerFactory.DatabaseRunTimer(Log, "Record Submission-Publication mapping information - fast"))
                        {
                            spMap.DataModel.PublicationKey = _customObject.Publication.ID;
                            spMap.DataModel.SubmissionKey = subObj.ID;
                            spMap.DataModel.ParentKey = Convert.ToInt32(userInfo.ProductId);
                            spMap.InsertDb();

                            // A key of zero or less after InsertDb counts as a failed insert;
                            // missing-data records and node creation need this key, so the run
                            // ends here.
                            if (spMap.DataModel.SubPubMappingKey <= 0)
                            {
                                SetStatusMessage("Cannot record Submission-Publication mapping information. Cancelled.", MessageSeverity.Error);
                                return;
                            }
                        }

                        #region Generate publication outline nodes from eCTD Nodegroups
                        // sortOrder is shared by the regional and ICH passes: two regional root
                        // folders get 1 and 2, and the first ICH root folder continues at 3. It
                        // restarts at 1 for each submission, and matching outline nodes are reused
                        // across submissions.
                        double sortOrder = 1.0;

                        using (LogTimerFactory.DatabaseRunTimer(Log, $"process regional nodes for submission: {sub.SubmissionID} - slow"))
                        {
                            // ModuleInfo is a bit set, and the regional and ICH bits are tested
                            // separately, so a submission can contribute both modules, either one
                            // or neither.
                            if (((int)sub.ModuleInfo & (int)EctdImportModuleInfo.Regional) != 0)
                            {
                                PubFromEctdWorkerLogic = clientPackage.PubFromEctdWorkerLogic;
                                foreach (IFolderObject folder in subObj.RegionalNodeGroup.RootFolder.SubFolders)
                                {
                                    if (!PopulateNodes(folder, _customObject.Publication.RootNode, string.Empty,
                                        string.Empty, sortOrder++, 0, sub.Region, spMap.DataModel.SubPubMappingKey))
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                        using (LogTimerFactory.DatabaseRunTimer(Log, $"process ich  nodes for submission: {sub.SubmissionID} - slow"))
                        {
                            if (((int)sub.ModuleInfo & (int)EctdImportModuleInfo.ICH) != 0)
                            {
                                // sub.Ich is split like Region, and its second token is the
                                // version passed to FindIchMefPackage, so the value must contain
                                // at least two space-separated tokens.
                                string[] versionCondition = sub.Ich.Split(' ');
                                PubFromEctdWorkerLogic = ((VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage)GetTrsApplication().FindIchMefPackage
                                    (versionCondition[1])).PubFromEctdWorkerLogic;
                                foreach (IFolderObject folder in subObj.IchNodeGroup.RootFolder.SubFolders)
                                {
                                    if (!PopulateNodes(folder, _customObject.Publication.RootNode, string.Empty, string.Empty,
                                    sortOrder++, 0, sub.Ich, spMap.DataModel.SubPubMappingKey))
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                        // Example: app A with S1 (both modules) gives "A (S1)"; a following
                        // regional-only S2 of A appends " / (S2) Regional"; an ICH-only S3 of app
                        // B appends ", B (S3) ICH". A submission with both bits set gets no
                        // suffix.
                        if (curAppID == -1)
                        {
                            appList = (((INamedObject)processApp).Name + " (" + subObj.Name + ")");
                            curAppID = processApp.ID;
                        }
                        else if (curAppID != processApp.ID)
                        {
                            appList += (", " + ((INamedObject)processApp).Name + " (" + subObj.Name + ")");
                            curAppID = processApp.ID;
                        }
                        else
                        {
                            appList += (" / (" + subObj.Name + ")");
                        }
                        if (((int)sub.ModuleInfo & (int)EctdImportModuleInfo.Regional) != 0 &&
                                ((int)sub.ModuleInfo & (int)EctdImportModuleInfo.ICH) == 0)
                        {
                            appList += (" Regional");
                        }
                        else if (((int)sub.ModuleInfo & (int)EctdImportModuleInfo.Regional) == 0 &&
                                        ((int)sub.ModuleInfo & (int)EctdImportModuleInfo.ICH) != 0)
                        {
                            appList += (" ICH");
                        }

                        // Checked once per submission after its nodes are built, in addition to
                        // the checks inside PopulateNodes.
                        CheckCancellationFlag();
                        #endregion
                    }
                }

                //Depends on virtual links/bookmark migration.
                #region get the target leaf node key for publication link entry
                using (LogTimerFactory.DatabaseRunTimer(Log, "reconcile all leafRelation entries - depend on migrate links"))
                {
                    // Runs only when VLM migration is enabled. Each queued relation's
                    // TargetLeafKey still holds an eCTD leaf ID, which is replaced by the
                    // publication node ID recorded for that leaf, or by 0 when no node was
                    // recorded for it, for example when the target leaf was skipped.
                    if (((int)_customObject.PubFromEctdOptionBits & (int)PubFromEctdOption.NO_VLM_MIGRATE) == 0)
                    {
                        SetStatusMessage("Adding relationships for Publication Nodes and Virtual Links/Bookmarks",
                            MessageSeverity.Information);
                        foreach (VlmLeafRelation vlmLeafRelation in _leafRelations)
                        {
                            if (_leafPubHash.Contains(vlmLeafRelation.TargetLeafKey))
                            {
                                vlmLeafRelation.TargetLeafKey = (long)_leafPubHash[vlmLeafRelation.TargetLeafKey];
                            }
                            else
                            {
                                vlmLeafRelation.TargetLeafKey = 0;
                            }
                            vlmLeafRelation.InsertDb();
                            CheckCancellationFlag();
                        }
                    }
                }
                #endregion get the target leaf node key for publication link entry

                // Called before pruning and auditing; nothing after this point checks the
                // cancellation flag.
                SetCancellable(false, true);

                //Depends on empty nodes.
                #region remove empty outline nodes
                using (LogTimerFactory.DatabaseRunTimer(Log, "remove empty outline nodes - depend on empty nodes"))
                {
                    // Empty outline pruning runs when the REMOVE_EMPTY_OUTLINES bit is clear and
                    // is skipped when the bit is set.
                    if (((int)_customObject.PubFromEctdOptionBits & (int)PubFromEctdOption.REMOVE_EMPTY_OUTLINES) == 0)
                    {
                        SetStatusMessage("Removing Empty Outline Nodes", MessageSeverity.Information);
                        var coll = _customObject.Publication.RootNode.ChildNodes;
                        // Candidates are collected first and removed in a second loop, because
                        // removing from coll while enumerating it would break the foreach.
                        var remove = new ArrayList();
                        foreach (IPubNode node in coll)
                        {
                            if (RemoveEmptyOutlineNode(node))
                            {
                                remove.Add(node);
                            }
                        }
                        foreach (IPubNode node in remove)
                        {
                            (coll as PubNodeCollection).Remove(node);
                        }
                    }
                    else
                    {
                        SetStatusMessage("Leaving empty Outline Nodes by the option", MessageSeverity.Information);
                    }

                    using (LogTimerFactory.DatabaseRunTimer(Log, "AuditAsync"))
                    {
                        // The audit entry carries the publication name and the appList built in
                        // the loop.
                        ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(_customObject.Publication.ID, 8,
                    "AuditTrail.Publication.CreatedFromEctd.2",
                    _customObject.Publication.Name, appList));
                    }

                    // No root children remain when every leaf was skipped and every empty outline
                    // pruned; the message points the user to the missing-data records written by
                    // AddMissingData.
                    if (_customObject.Publication.RootNode.ChildNodes.Count == 0)
                    {
                        SetStatusMessage("No valid publication node has been created from the selected eCTD(s).\r\nPlease check the missing data from Tools > Reports...", MessageSeverity.Information);
                    }

                    SetStatusMessage("Create Publication Complete", MessageSeverity.Information);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Logged here and rethrown so the worker framework still receives the failure.
                Log.Error("Run PubFromEctdWorker error.", ex);
                throw;
            }
            finally
            {
                // Runs on normal completion, on return and on exception; only the most recently
                // held processApp is disposed here.
                if (processApp != null)
                {
                    processApp.Dispose();
                }
            }
        }

        /// <summary>
        /// Create outline and document nodes from eCTD nodes recursively
        /// Return false if the process is halted
        /// </summary>
        /// <param name="folder">Current eCTD folder</param>
        /// <param name="parent">Parent publication node</param>
        /// <param name="parentNodeNumber">Parent node number</param>
        /// <param name="templPrefix">Title prefix added by templates</param>
        /// <param name="sortOrder">Publication node sort order</param>
        /// <param name="depth">Folder depth (module: 0, ctd-node: 1, further: 2...)</param>
        /// <param name="type">Region or Ich</param>
        /// <param name="spMapKey">Submission-Publication Mapping key</param>
        /// <returns></returns>
        private bool PopulateNodes(IFolderObject folder, IPubNode parent,
            string parentNodeNumber, string templPrefix, double sortOrder, int depth, string type,
            long spMapKey, double? folderSortOrder = null)
        {
            // Cancellation is checked on entry and repeatedly below, so a long recursion notices a
            // cancel request between nodes.
            CheckCancellationFlag();

            // Titles may contain "${" metadata placeholders, which the folder's node group
            // resolves before the number is parsed.
            var title = folder.Title;

            // If there's metadata value within the folder title.
            if (title.IndexOf("${") != -1)
            {
                title = folder.NodeGroup.ReplaceMetadata(title);
            }

            string nodeNbr = string.Empty;
            // ParseNodeNumber receives title by ref and may change it, and it returns the node
            // number; sortOrder is truncated to int, so a folder at 3.002 is numbered with 3.
            // Without package logic, nodeNbr stays empty.
            if (null != PubFromEctdWorkerLogic)
            {
                nodeNbr = PubFromEctdWorkerLogic.ParseNodeNumber
                          (ref title, (int)sortOrder, depth, parentNodeNumber, type, folder.FolderType);
            }
            using (LogTimerFactory.DatabaseRunTimer(Log, $"PopulateNodes - title: {title}"))
            {
                // A FOLDER-type folder creates no node of its own. Its subfolders attach to the
                // same parent, inherit its title as prefix and its number as parent number, and
                // their sortOrder rises by 0.001 per child (3, 3.001, 3.002). The increment is
                // local, so the caller's counter is unaffected.
                if (folder.FolderType == FolderType.FOLDER) // FOLDER -> recurse
                {
                    // Only this folder's title becomes the prefix; a templPrefix received by this
                    // FOLDER is not passed further down.
                    string fullTitle = (title == string.Empty) ? string.Empty : title + " - ";

                    foreach (IFolderObject subfolder in folder.SubFolders)
                    {
                        if (!PopulateNodes(subfolder, parent, nodeNbr, fullTitle, sortOrder, depth, type, spMapKey))
                        {
                            return false;
                        }
                        sortOrder += 0.001;
                    }
                    return true;
                }

                CheckCancellationFlag();

                //correct sub/pub mapping
                if (!StringHelper.IsNullOrEmpty(templPrefix, true))
                {
                    // When the title already starts with the prefix folder's title, the prefix is
                    // dropped. Example: prefix "Quality - " reduces to "Quality"; title "Quality
                    // Summary" keeps no prefix, while "Summary" becomes "Quality - Summary". A
                    // prefix of "[NULL] - " reduces to an empty string, which every title starts
                    // with, so it is always dropped.
                    string tempFolder = templPrefix.Replace("[NULL]", string.Empty);
                    tempFolder = tempFolder.Substring(0, tempFolder.Length - " - ".Length);
                    if (title.StartsWith(tempFolder))
                    {
                        templPrefix = string.Empty;
                    }
                }

                title = templPrefix + title;

                // An existing outline child with the same name and node number is reused, which
                // merges the same folder arriving from several submissions or from both modules
                // into one outline node.
                var currentNode = (IOutlineNode)null;
                foreach (IPubNode node in parent.ChildNodes)
                {
                    if (node is IOutlineNode &&
                        node.Name == title &&
                        node.NodeNumber == nodeNbr)
                    {
                        currentNode = node as IOutlineNode;
                        break;
                    }
                }

                CheckCancellationFlag();

                // Every new node and document goes into the publication's first volume, so the
                // volume collection must contain at least one entry.
                var volume = (_customObject.Publication.Volumes as VolumeCollection)[0];
                if (currentNode == null)
                {
                    //add new outline node
                    SetStatusMessage(string.Format("Creating Outline Node: {0} {1} (from {2})", nodeNbr, title, folder.Name), MessageSeverity.Information);
                    currentNode = CreateOutlineNode();
                    // A MAINTITLE folder whose number equals its parent's gets an empty number so
                    // the number is not shown twice. Its sort order comes from folderSortOrder,
                    // which only the subfolder loop at the end of this method supplies, taken from
                    // the subfolder's node group.
                    if (folder.FolderType == FolderType.MAINTITLE && parent.NodeNumber == nodeNbr)
                        currentNode.NodeNumber = String.Empty;
                    else currentNode.NodeNumber = nodeNbr;
                    currentNode.Name = title;
                    if (folder.FolderType == FolderType.MAINTITLE)
                        currentNode.SortOrder = folderSortOrder.Value;
                    else currentNode.SortOrder = sortOrder;
                    currentNode.Volume = volume;

                    string outMap;
                    string shTitle;
                    GetOutputMappingAndShortTitleFromFolder(folder, out outMap, out shTitle);

                    //Galenic form short title needs to be the abridge version of the title
                    if (StringHelper.Equals(shTitle, "1-galenicform", true)
                        && title != null && title.ToLower().StartsWith("galenic form: "))
                    {
                        shTitle = string.Format("{0}-{1}", shTitle, title.ToLower()
                                .Substring("galenic form: ".Length).Replace(" ", "-"));
                    }

                    currentNode.OutputMapping = outMap;
                    currentNode.ShortTitle = shTitle;

                    (parent.ChildNodes as PubNodeCollection).Add(currentNode);
                    // The node is added to the parent's in-memory collection before it is
                    // persisted; all reuse lookups later in this run search these collections, not
                    // the database.
                    currentNode.InsertDb();
                }
                else
                {
                    //reuse the outnode
                    SetStatusMessage(string.Format("Outline Node '{0} {1}' exists. Skipping creation.", nodeNbr, title), MessageSeverity.Information);
                }

                CheckCancellationFlag();

                // curSortOrder numbers leaves that have no stored sort order; maxSortOrder tracks
                // the highest sort order given to a created node so that subfolders can be placed
                // after the leaves.
                double curSortOrder = 1.0;
                double maxSortOrder = 0f;
                int lstIndexAdjust = 0;
                //get all leaf nodes with life cycle order (important!)
                foreach (ILeafObject leaf in folder.GetLeafNodesInLifeCycleOrder())
                {
                    // Processing in lifecycle order lets FindCreatedNodeByOrigID find an origin
                    // leaf's node, which must already be among currentNode's children when a later
                    // leaf refers to it.
                    var leafObj = leaf;
                    IPubNode nodeCreated = null;
                    bool createNodeFromScratch = true;
                    bool isPlaceholder = false;
                    string typStr = string.Empty;
                    string leafName = leafObj.Name;
                    using (LogTimerFactory.DatabaseRunTimer(Log, $"GetLeafNodesInLifeCycleOrder - leafName: {leafName}"))
                    {
                        // Reference leaves are swapped for their original leaf, or skipped if it
                        // cannot be loaded; XML and implied-path leaves are skipped outright; two
                        // placeholder types produce placeholder nodes; everything else becomes a
                        // document node.
                        switch (leafObj.LeafType)
                        {
                            case LeafType.ECTDREFERENCELEAFNODE:
                                // try to use original leaf instead
                                leafObj = leaf.GetLeafObject(leafObj.ReferenceLeafNodeKey) as ILeafObject;
                                if (leafObj == null)
                                {
                                    SetStatusMessage(string.Format("Reference leaf '{0}' encountered but original leaf can't be found.", leafName), MessageSeverity.Warning);
                                    continue;
                                }
                                SetStatusMessage(string.Format("Reference leaf '{0}' encountered and original leaf will be added.", leafName), MessageSeverity.Information);
                                leafName = leafObj.Name;
                                break;
                            case LeafType.ECTDXMLLEAFNODE:
                            case LeafType.PDFWITHIMPLIEDWPATHLEAFNODE:
                                // xml and alt (mis-?)treatment without pdf rendition
                                SetStatusMessage(string.Format("{0} leaf '{1}' encountered and will not be added to the publication.", leafObj.LeafType, leafName), MessageSeverity.Information);
                                continue;
                            case LeafType.ECTDREQUIRESNEWELEMENTPLACEHOLDERLEAFNODE:
                            case LeafType.ECTDOLDELEMENTORNEWFORMATLEAFNODE:
                                // placeholder
                                isPlaceholder = true;
                                typStr = "Placeholder";
                                break;
                            default:
                                typStr = "Document";
                                break;
                        }

                        CheckCancellationFlag();

                        // -1 means there is no lifecycle origin; when an origin is found, its ID
                        // rather than this leaf's is written into the new node's Tag.
                        var lifeCycleOrigLeaf = (long)-1; // id of the leaf, which need to be linked with pubnode afterward
                        // check lifecycle op
                        switch (leafObj.Operation)
                        {
                            // ADDED turns off the name-based reuse check, so a new node is created
                            // even if an identical one exists, unless its document cannot be
                            // built.
                            case Operation.ADDED:
                                //append to the list (possible conflict?)
                                SetStatusMessage(string.Format("Lifecycle [Append] detected. Appending {0} Node: {1}", typStr, leafName), MessageSeverity.Information);
                                createNodeFromScratch = false;
                                //use default op
                                break;

                            // Both operations look up the origin leaf's node by Tag among
                            // currentNode's direct children. MODIFIED deletes that node from the
                            // database and the collection and creates nothing. UNCHANGED deletes
                            // it and then creates the new node without name-based reuse.
                            case Operation.UNCHANGED:
                            case Operation.MODIFIED:
                                // get the -ALREADY CREATED- Node and replace it
                                var lifeCycleOrigLeafObj = leaf.GetLeafObject(leafObj.LifeCycleOrigin);
                                lifeCycleOrigLeaf = lifeCycleOrigLeafObj != null ? lifeCycleOrigLeafObj.ID : -1;
                                IPubNode lifeCyclePubNode = null;
                                if (lifeCycleOrigLeafObj != null)
                                {
                                    lifeCyclePubNode = FindCreatedNodeByOrigID(currentNode, lifeCycleOrigLeafObj, FindType.Document | FindType.Placeholder);
                                }
                                if (leafObj.Operation == Operation.MODIFIED)
                                {
                                    if (lifeCyclePubNode != null)
                                    {
                                        SetStatusMessage(String.Format("Lifecycle [Delete] detected. Deleting {0} Node: {1}", typStr, lifeCyclePubNode.Name), MessageSeverity.Information);
                                        lifeCyclePubNode.DeleteDb();
                                        (currentNode.ChildNodes as PubNodeCollection).Remove(lifeCyclePubNode);
                                    }
                                    else
                                    {
                                        SetStatusMessage(String.Format("Lifecycle [Delete] detected but the original {0} node was not found.", typStr), MessageSeverity.Warning);
                                    }

                                    //Deleted
                                    continue;
                                }
                                else
                                {
                                    if (lifeCyclePubNode != null)
                                    {
                                        SetStatusMessage(String.Format("Lifecycle [Replace] detected. Replacing {0} Node '{1}' with '{2}'", typStr,
                                            lifeCyclePubNode.Name, leafName), MessageSeverity.Information);
                                        //delete the original node
                                        lifeCyclePubNode.DeleteDb();
                                        (currentNode.ChildNodes as PubNodeCollection).Remove(lifeCyclePubNode);
                                    }
                                    else
                                    {
                                        SetStatusMessage(String.Format("Lifecycle [Replace] detected but the original {0} node was not found. Appending a new node.", typStr), MessageSeverity.Warning);
                                    }
                                    createNodeFromScratch = false;
                                }
                                break;
                            default:
                                SetStatusMessage(string.Format("Creating {0} Node: {1}", typStr, leafName), MessageSeverity.Information);
                                break;
                        }

                        CheckCancellationFlag();

                        // Outside the lifecycle cases, an identical existing node is reused and
                        // nothing is created, so the same leaf arriving from another submission is
                        // not duplicated. A document must match on name, output mapping, short
                        // title and rendition; a placeholder needs no rendition match.
                        if (createNodeFromScratch)
                        {
                            nodeCreated = FindCreatedNodeByName(currentNode, leafObj,
                                isPlaceholder ? FindType.Placeholder : FindType.Document);
                        }
                        if (nodeCreated == null)
                        {
                            //check if the pdf renditionexist
                            CheckCancellationFlag();

                            if (isPlaceholder)
                            {
                                // Placeholders carry no document and receive no link or bookmark
                                // migration below.
                                nodeCreated = CreatePlaceholderNode();
                                nodeCreated.Document = null;
                            }
                            else
                            {
                                IDocument document;
                                using (LogTimerFactory.DatabaseRunTimer(Log, $"GetLeafNodesInLifeCycleOrder - CreateDocument: {leafName}"))
                                {
                                    // A null document means the rendition was unusable (already
                                    // recorded as missing data) or was skipped by the
                                    // NO_PDF_MIGRATE option; the leaf then produces no node.
                                    document = CreateDocument(leafObj, spMapKey);
                                }
                                if (document == null)
                                {
                                    continue;
                                }
                                nodeCreated = CreateDocumentNode();
                                nodeCreated.Document = document;
                                nodeCreated.NodeNumber = string.Empty;
                            }
                            nodeCreated.Name = leafName;
                            nodeCreated.Volume = volume;
                            nodeCreated.IsScaleDown = ScalingType.NONE;

                            // Example: leaves with stored sort orders 2, then 7, then none get 2,
                            // 7 and 3, because curSortOrder rises once per created node;
                            // maxSortOrder ends at 7, so subfolders start at 8.
                            if (leafObj.DataModel.SortOrder.HasValue)
                                nodeCreated.SortOrder = (double)leafObj.DataModel.SortOrder.Value;
                            else nodeCreated.SortOrder = curSortOrder;
                            if (nodeCreated.SortOrder > maxSortOrder)
                            {
                                maxSortOrder = nodeCreated.SortOrder;
                            }
                            curSortOrder++;
                            string outMap;
                            string shTitle;
                            // Document and placeholder nodes take their output mapping and short
                            // title from the leaf's HRef rather than from a folder.
                            GetOutputMappingAndShortTitleFromLeaf((leafObj as ILeaf).HRef, out outMap, out shTitle);
                            nodeCreated.OutputMapping = outMap;
                            nodeCreated.ShortTitle = shTitle;

                            // Tag carries the origin leaf ID when there is one: origin leaf 10
                            // replaced by leaf 20 gives Tag 10, so a later leaf whose origin
                            // resolves to leaf 10 finds this replacement node.
                            nodeCreated.Tag = (lifeCycleOrigLeaf > -1) ? lifeCycleOrigLeaf : leafObj.ID;

                            //check the outputmapping to see if subsequent sub outline nodes are necessary
                            if (HasSubfolder(nodeCreated.OutputMapping, currentNode.OutputMapping))
                            {
                                //get the subfolders required
                                string subfolderNames =
                                    nodeCreated.OutputMapping.Substring(currentNode.OutputMapping.Length + 1);
                                // Each level below currentNode's mapping is created or reused as
                                // an unnumbered outline node. Example: parent mapping "m3\a" and
                                // node mapping "m3\a\b\c" give outline "b" holding outline "c",
                                // and the node is attached to "c".
                                var subs = subfolderNames.Split('\\');
                                var curNode = currentNode;

                                foreach (var s in subs)
                                {
                                    IOutlineNode newNode = null;
                                    var sCurrent = s;
                                    foreach (IPubNode node in curNode.ChildNodes)
                                    {
                                        if (node is IOutlineNode &&
                                            node.Name == sCurrent &&
                                            node.NodeNumber == string.Empty)
                                        {
                                            newNode = node as IOutlineNode;
                                            break;
                                        }
                                    }

                                    if (newNode == null)
                                    {
                                        SetStatusMessage("Creating Outline Node for Subfolder: " + sCurrent, MessageSeverity.Information);
                                        newNode = CreateOutlineNode();
                                        newNode.NodeNumber = string.Empty;
                                        newNode.Name = sCurrent;
                                        newNode.SortOrder = 1.0;
                                        newNode.Volume = volume;
                                        // Each generated level's mapping extends its parent's, so
                                        // documents placed under it later are compared against the
                                        // deeper mapping.
                                        newNode.OutputMapping = string.Format("{0}\\{1}", curNode.OutputMapping, sCurrent);
                                        newNode.ShortTitle = sCurrent;

                                        (curNode.ChildNodes as PubNodeCollection).Add(newNode);
                                        newNode.InsertDb();
                                    }

                                    curNode = newNode;
                                }

                                // A node moved into a generated subfolder outline carries no node
                                // number.
                                nodeCreated.NodeNumber = string.Empty;
                                lstIndexAdjust--;
                                (curNode.ChildNodes as PubNodeCollection).Add(nodeCreated);
                            }
                            else
                            {
                                (currentNode.ChildNodes as PubNodeCollection).Add(nodeCreated);
                            }

                            // Persisted only after it is attached to its final parent, in
                            // currentNode or a generated subfolder.
                            nodeCreated.InsertDb();

                            if (!isPlaceholder)
                            {
                                //link the saved virtual links/virtual bookmarks if exist
                                MigrateVirtualLinksAndBookmarks(nodeCreated.ID, leafObj.DmsRendition, leafObj.ID, leafObj.Submission.ID);
                            }
                        }

                        CheckCancellationFlag();
                    }
                }
                // Subfolders are ordered after all leaves: with maxSortOrder 7 they get 8, 9 and
                // so on; with no created leaves maxSortOrder is 0 and they start at 1. Their nodes
                // hang under currentNode and are numbered relative to its number, one depth
                // deeper.
                sortOrder = maxSortOrder + 1;
                foreach (IFolderObject subfolder in folder.SubFolders)
                {
                    if (!PopulateNodes(subfolder, currentNode, currentNode.NodeNumber, string.Empty, sortOrder++,
                        depth + 1, type, spMapKey, subfolder.NodeGroup.DataModel.SortOrder))
                        return false;

                    CheckCancellationFlag();
                }
            }
            return true;
        }

        //NOTE: This will fail if an outputmapping has a forward slash
        //  We assume for the moment this will never be the case.
        private bool HasSubfolder(string docOutMap, string parentOutMap)
        {
            //Check to see if the is at least one level differeance
            var folderLevelParent = parentOutMap.Split('\\');
            var folderLevelDoc = docOutMap.Split('\\');

            // Requires at least two extra levels. Parent "m3\a" (2 levels) against "m3\a\b" (3)
            // returns false, so the node stays directly under the parent; against "m3\a\b\c" (4)
            // the check continues to the segment comparison.
            if (folderLevelDoc.Length - folderLevelParent.Length < 2)
                return false;

            //Go through the output mappings and ensure they are static
            for (int i = 0; i < folderLevelParent.Length; i++)
            {
                // Every parent segment must match the document's segment at the same position,
                // compared through StringHelper.Equals with its flag set to true; any mismatch
                // returns false.
                if (!StringHelper.Equals(folderLevelParent[i], folderLevelDoc[i], true))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Create and return a document object given a leaf object
        /// Return null if the underlying PDF rendition is not found
        /// </summary>
        private IDocument CreateDocument(ILeafObject leaf, long spMapKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, $"CreateDocument: {leaf?.DmsRendition?.FullName}"))
            {

                // A missing leaf or rendition is recorded as missing data and yields no document.
                if (leaf == null || leaf.DmsRendition == null)
                {
                    AddMissingData(leaf, spMapKey);
                    return null;
                }
                IDmsRendition dmsRend = leaf.DmsRendition;
                IDocument document = CreateDocumentService();

                document.DmsRendition = dmsRend;
                // The document is configured before any DMS check but persisted only at the end,
                // so an early return leaves no document row behind.
                document.MasterPage = (_customObject.Publication.Volumes as VolumeCollection)[0].MasterPage;
                document.MasterPageType = MasterPageType.LEFT;
                document.StartPage = -1;
                document.EndPage = -1;
                document.IsDeleted = false;
                document.Description = string.Empty;

                //Check if driver is enabled
                string[] enabledDmsDriver = ServiceHelper.DmsManager.GetDriverNameList();
                string driverName = dmsRend.Version.Document.Dms;

                if (!enabledDmsDriver.Contains(driverName))
                {
                    AddMissingData(leaf, spMapKey);
                    return null;
                }

                try
                {

                    // The endpoint is looked up by the rendition's DMS and the volume by the
                    // document's volume; a missing volume or a failed LoginProcedure is recorded
                    // as missing data.
                    string dmsServiceEndPoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsRend.Dms);
                    DmsVolume volume =
                        ServiceHelper.DmsManager.GetVolume(
                            dmsServiceEndPoint,
                            dmsRend.Version.Document.Volume);

                    if (volume == null)
                    {
                        AddMissingData(leaf, spMapKey);
                        return null;
                    }
                    if (ServiceHelper.DmsManager.LoginProcedure(volume))
                    {
                        using (LogTimerFactory.DMSTimer(Log, $"CreateDocument"))
                        {

                            using (IDmsMetaRepository DmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                            {
                                // Only a page count of 0 triggers a further check: the meta
                                // repository must return the DMS object for the document's
                                // InitialID and BindVersion on this volume. Otherwise the leaf is
                                // recorded as missing data and null is returned.
                                int pageCount = CreatePubDragDrop().GetPageCount(document, true);
                                if (pageCount == 0)
                                {
                                    //We know this is a PDF, if it has a value in PdfDmsRendition
                                    if (dmsRend.PdfDmsRendition != null && dmsRend.ID == dmsRend.PdfDmsRendition.ID)
                                    {
                                        DmsObject pdfDmsRenditionObject = DmsMetaRepository.VolumeGetDmsObjectFromLabel(
                                            volume,
                                        document.DmsDocument.InitialID,
                                        document.BindVersion);

                                        if (pdfDmsRenditionObject == null)
                                        {
                                            AddMissingData(leaf, spMapKey);
                                            return null;
                                        }
                                    }
                                    else
                                    {
                                        DmsObject dmsRenditionObject = DmsMetaRepository.VolumeGetDmsObjectFromLabel(
                                        volume, document.DmsDocument.InitialID, document.BindVersion);

                                        if (dmsRenditionObject == null)
                                        {
                                            AddMissingData(leaf, spMapKey);
                                            return null;
                                        }
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        AddMissingData(leaf, spMapKey);
                        return null;
                    }
                }
                catch (Exception e)
                {
                    // DMS failures not covered by the checks above are logged and rethrown, which
                    // aborts the whole run.
                    if (Log.IsErrorEnabled) Log.Error("CreateDocument threw exception: ", e);
                    throw;
                }

                IDmsRendition pdfRend = null;

                pdfRend = dmsRend.PdfDmsRendition;

                // A rendition without a PDF rendition still becomes a document unless
                // NO_PDF_MIGRATE is set; with the option set, the leaf is skipped with a warning
                // and no missing-data record.
                if (pdfRend == null)
                {
                    if (((int)_customObject.PubFromEctdOptionBits & (int)PubFromEctdOption.NO_PDF_MIGRATE) != 0)
                    {
                        SetStatusMessage("Leaf Object without PDF rendition encountered. Skipping Document Node creation by the option.", MessageSeverity.Warning);
                        return null;
                    }
                }

                document.InsertDb();

                return document;
            }
        }

        /// <summary>
        /// Remove an empty nonleaf node, and return true if the node can be removed.
        /// Also recursively called on its child nodes.
        /// </summary>
        private bool RemoveEmptyOutlineNode(IPubNode pubNode)
        {
            // Document and placeholder nodes are never removed. Children are pruned depth first,
            // so outline A whose only child is an empty outline B loses B, is then empty itself
            // and is deleted too.
            if (!(pubNode is IOutlineNode))
            {
                return false;
            }
            // Removal is deferred to a second loop so the child collection is not modified while
            // it is being enumerated.
            var remove = new ArrayList();
            foreach (IPubNode node in pubNode.ChildNodes)
            {
                if (RemoveEmptyOutlineNode(node))
                {
                    remove.Add(node);
                }
            }
            foreach (IPubNode node in remove)
            {
                (pubNode.ChildNodes as PubNodeCollection).Remove(node);
            }
            if (pubNode.ChildNodes.Count == 0)
            {
                SetStatusMessage(string.Format("Removing Empty Outline Node: {0} {1}", pubNode.NodeNumber, ((INamedObject)pubNode).Name), MessageSeverity.Information);
                // Deleted from the database here; the caller removes it from its parent's
                // collection.
                pubNode.DeleteDb();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Records a leaf that could not become a document against the submission-publication
        /// mapping; the node name is the parent folder's LeafPath and the leaf name joined by "/".
        /// </summary>
        private void AddMissingData(ILeafObject leaf, long spMapKey)
        {
            IMissingData missing = GetMissingDataObject();
            missing.SubPubMappingKey = spMapKey;
            missing.MissingDataKey = leaf.ID;
            missing.NodeName = leaf.ParentFolder.LeafPath + "/" + leaf.Name;
            // FileName falls back to an empty string when the leaf has no file object.
            if (leaf.FileObject != null)
            {
                missing.FileName = leaf.FileObject.Name;
            }
            else
            {
                missing.FileName = string.Empty;
            }

            missing.InsertDb();

            SetStatusMessage(string.Format
                ("Unable to access the file '{0}', it's logged into missing data history.",
                missing.FileName), MessageSeverity.Warning);
        }

        /// <summary>
        /// Get outputmapping and short title from folder
        /// </summary>
        private void GetOutputMappingAndShortTitleFromFolder(IFolderObject folder, out string outMap, out string shTitle)
        {
            outMap = string.Empty;
            shTitle = string.Empty;

            var folderName = string.Empty;

            // Example: LeafPath "m1/eu/" is trimmed to "m1/eu", giving output mapping "m1\eu" and
            // folder name "eu"; without a LeafPath both stay empty.
            var lp = folder.LeafPath;
            if (!StringHelper.IsNullOrEmpty(lp, true))
            {
                //lp may ending with '/' for some reason. remove it.
                lp = lp.TrimEnd('/');

                outMap = lp.Replace('/', '\\');
                var lastSlash = lp.LastIndexOf('/');
                folderName = lp.Substring(lastSlash + 1);
            }

            // Unless the setting says otherwise, the short title comes from the element name after
            // the package logic corrects it using the template node ID, so PubFromEctdWorkerLogic
            // must be set here.
            if (!_useLeafPathForFolderShortTitle)
            {
                var s = folder.ElementName;
                s = PubFromEctdWorkerLogic.CorrectPackageLeafletTemplateNodeId(s, folder.TemplateNodeID);
                if (!StringHelper.IsNullOrEmpty(s, true))
                {
                    shTitle = GetShortTitleFromElementName(s);
                }
            }

            // Fallback when the element name gave no short title: MAINTITLE folders use their full
            // title, other folders the last LeafPath segment.
            if (StringHelper.IsNullOrEmpty(shTitle, true))
            {
                if (folder.FolderType == FolderType.MAINTITLE)
                {
                    shTitle = folder.FullTitle;
                }
                else
                {
                    shTitle = folderName;
                }
            }
        }

        private string GetShortTitleFromElementName(string elementName)
        {
            elementName = elementName.ToLower();
            // Only names starting with 'm' followed by a digit from 1 to 5 are shortened; any
            // other name is returned lower-cased and otherwise unchanged, for example
            // "node-extension".
            if (elementName.Length < 2 || elementName[0] != 'm' || elementName[1] < '1' || elementName[1] > '5')
            {
                return elementName;
            }

            // trim the leading 'm' from the elementName
            elementName = elementName.Substring(1);

            // Leading one-character or numeric segments are joined without hyphens; the first
            // longer non-numeric segment gets one hyphen before it, and later segments are
            // appended without any. Example: "m2-3-s-drug-substance" becomes "23s-drugsubstance",
            // and "m1-galenicform" becomes "1-galenicform".
            var lets = elementName.Split('-');

            var orig = true;
            var sb = new StringBuilder();
            foreach (var let in lets)
            {
                if (orig)
                {
                    // A new validator is created for each segment checked while still in the
                    // leading part.
                    if (let.Length > 1 && !CreateStringFormatValidator().IsNumeric(let))
                    {
                        orig = false;
                        sb.Append('-');
                    }
                    sb.Append(let);
                }
                else
                {
                    sb.Append(let);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Get outputmapping and short title from leaf
        /// </summary>
        private void GetOutputMappingAndShortTitleFromLeaf(string hRef, out string outMap, out string shTitle)
        {
            outMap = string.Empty;
            shTitle = string.Empty;

            if (StringHelper.IsNullOrEmpty(hRef, true))
                return;

            // Example: HRef "m1/eu/cover/doc.pdf" gives output mapping "m1\eu\cover" and a short
            // title taken from "doc.pdf" through Path.GetFileNameWithoutExtension. An HRef without
            // a slash becomes the output mapping as a whole.
            var lastSlash = hRef.LastIndexOf('/');
            shTitle = hRef.Substring(lastSlash + 1);
            shTitle = Path.GetFileNameWithoutExtension(shTitle);

            if (lastSlash >= 0)
            {
                outMap = hRef.Substring(0, lastSlash).Replace('/', '\\');
            }
            else
            {
                outMap = hRef.Replace('/', '\\');
            }
        }

        /// <summary>
        /// Find the node that has been already created to resolve leaf lifecycle (different name).
        /// Also find the document node that has the same rendition to avoid having the duplicate documentss
        /// across folders only in the migrate-links-depending part at the end of the publication creation process.
        /// </summary>
        /// <param name="outNode">Output node (parent)</param>
        /// <param name="leaf">Target leaf node</param>
        /// <param name="findType">Find Type Flag (Document/Placeholder)</param>
        /// <returns>Found publication node. Can be null.</returns>
        private IPubNode FindCreatedNodeByName(IOutlineNode outNode, ILeafObject leaf, FindType findType)
        {
            // Finding a node which has the same short title and output mapping.
            foreach (IPubNode node in outNode.ChildNodes)
            {
                //Add checks to see if we are adding a document with a rendition that already exists in selected outline
                // if identical rendition is found, it should just be merged, not creating a duplicate
                if ((findType & FindType.Document) != 0
                    && node is IDocumentNode)
                {
                    // Only direct children of outNode are searched, and the mapping and short
                    // title are derived again from leaf.HRef for each candidate; a document
                    // matches only if its name, mapping, short title and rendition ID all agree.
                    string outMap;
                    string shTitle;
                    GetOutputMappingAndShortTitleFromLeaf(leaf.HRef, out outMap, out shTitle);
                    if (node.Name == leaf.Name
                        && StringHelper.Equals(node.OutputMapping, outMap, true)
                        && StringHelper.Equals(node.ShortTitle, shTitle, true)
                        && leaf.DmsRendition != null
                        && (node as IDocumentNode).Document.DmsRendition.ID == leaf.DmsRendition.ID)
                    {
                        return node;
                    }
                }

                if ((findType & FindType.Placeholder) != 0
                    && node is IPlaceholderNode)
                {
                    string outMap;
                    string shTitle;
                    GetOutputMappingAndShortTitleFromLeaf(leaf.HRef, out outMap, out shTitle);
                    if (node.Name == leaf.Name
                        && StringHelper.Equals(node.OutputMapping, outMap, true)
                        && StringHelper.Equals(node.ShortTitle, shTitle, true))
                    {
                        return node;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Find publication node by original id, which was specified with Tag (only available during creation process).
        /// </summary>
        private IPubNode FindCreatedNodeByOrigID(IOutlineNode outNode, ILeafObject leaf, FindType findType)
        {
            foreach (IPubNode node in outNode.ChildNodes)
            {
                if ((findType & FindType.Document) != 0
                    && node is IDocumentNode)
                {
                    // Nodes whose Tag is not a boxed long are ignored; PopulateNodes sets such
                    // Tags when it creates nodes in this run.
                    if (node.Tag is long)
                    {
                        if (Convert.ToInt64(node.Tag) == leaf.ID)
                            return node;
                    }
                }

                if ((findType & FindType.Placeholder) != 0
                    && node is IPlaceholderNode)
                {
                    if (node.Tag is long)
                    {
                        if (Convert.ToInt64(node.Tag) == leaf.ID)
                            return node;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Migrate virtual links and bookmarks
        /// </summary>
        /// <param name="pubNodeId">Publication node at hand</param>
        /// <param name="dmsRend">eCTD leaf rendition</param>
        /// <param name="leafId">eCTD leaf id</param>
        /// <param name="subId">eCTD submission id</param>
        private void MigrateVirtualLinksAndBookmarks(long pubNodeId, IDmsRendition dmsRend, long leafId, long subId)
        {
            const string bookmarkType = "eCTDXPress";

            // With NO_VLM_MIGRATE set, no leaf mapping is recorded either, which matches the
            // reconciliation being skipped under the same bit.
            if (((int)_customObject.PubFromEctdOptionBits & (int)PubFromEctdOption.NO_VLM_MIGRATE) != 0)
            {
                return;
            }

            // The leaf-to-node entry is recorded before any early return, so a leaf without a PDF
            // rendition can still be a target in the final reconciliation; if a leaf is mapped
            // twice, the first node is kept.
            if (!_leafPubHash.Contains(leafId))
            {
                _leafPubHash.Add(leafId, pubNodeId);
            }

            // Links and bookmarks are read from the PDF rendition, so a rendition without one has
            // nothing to migrate.
            var pdfRend = dmsRend.PdfDmsRendition;
            if (pdfRend == null)
            {
                return;
            }

            #region migrate links
            // The publication-level link group is created on first need and its ID kept for the
            // run. If InsertLinkGroupInfo returns false, this call returns before the bookmarks as
            // well, and the next call tries again because _linkGroupId stays -1.
            if (_linkGroupId == -1)
            {
                var vlmLinkGroup = CreateVlmLinkGroup();

                bool exists = vlmLinkGroup.InsertLinkGroupInfo(
                    "IPUB\\PublicationKey\\" + _customObject.Publication.ID);

                if (!exists)
                {
                    return;
                }

                _linkGroupId = vlmLinkGroup.ID;
            }

            // The source group is identified by a key string built from the submission ID; its
            // numeric ID decides which links belong to it.
            var linkGroupType = "EXCTDXP\\SubmissionKey\\" + subId; //Submission key
            long orgLinkGroupId = CreateVlmLinkGroup().GetLinkGroupKey(linkGroupType);

            //Find the appropriate vlm link
            var linkResult = CreateVlmLink().GetAllLinkInfo(pdfRend.ID, linkGroupType, string.Empty, 0, 0, 0, null);

            // GetAllLinkInfo returns an array whose first element is a success flag and whose
            // second is the DataRowCollection of links.
            if (Convert.ToBoolean(linkResult[0]))
            {
                var allLinks = linkResult[1] as DataRowCollection;
                var linkRelShip = GetVlmLinkRelationShip();
                foreach (DataRow dr in allLinks)
                {
                    try
                    {
                        // The source HYPERLINK_KEY is recorded before processing, so a row that
                        // fails later is not retried in this run.
                        if (_processedLinks.Contains(Convert.ToInt64(dr["HYPERLINK_KEY"])))
                        {
                            continue;
                        }

                        _processedLinks.Add(Convert.ToInt64(dr["HYPERLINK_KEY"]));

                        var vlmLink = CreateVlmLink();
                        vlmLink.Db2Object(dr);

                        // Holds the key as read from the row, taken before InsertDb, and is used
                        // for the group check, the audit description and the target lookup.
                        var newLinkKey = vlmLink.ID;
                        // Only links belonging to the source submission's group are copied: the
                        // link itself, an audit entry, its attribute pointing at the new link ID,
                        // and a relationship to the publication link group.
                        if (linkRelShip.IsExistLinkRelationShip(newLinkKey, orgLinkGroupId, true))
                        {
                            vlmLink.InsertDb();

                            VlmLinkAuditTrail.Log(vlmLink, VcmActionCode.Copy,
                            "VELVOVOPublisher",
                            VlmLinkAuditTrail.GetDescriptionForCopy(vlmLink, newLinkKey));

                            //attribute
                            var vlmLinkAttribute = CreateVlmLinkAttribute();
                            vlmLinkAttribute.Db2Object(dr);
                            vlmLinkAttribute.HyperLinkKey = vlmLink.ID;
                            vlmLinkAttribute.InsertDb();

                            var lRelCreator = GetVlmLinkRelationShip();

                            lRelCreator.InsertLinkRelationShipInfo(vlmLink.ID, _linkGroupId);
                        }

                        // A type 1 leaf relation is queued whenever the source link has a target
                        // leaf, even if the link was not copied above; TargetLeafKey is still an
                        // eCTD leaf ID at this point and is translated at the end of the run.
                        var targetLeafKey = VlmLeafRelation.GetTargetLeafNodeKey(bookmarkType, 1, newLinkKey, leafId);
                        if (targetLeafKey != 0)
                        {
                            var vlmLeafRelation = CreateVlmLeafRelation();

                            vlmLeafRelation.ProductKey = _ipubProductKey;
                            vlmLeafRelation.Type = 1;
                            vlmLeafRelation.LinkKey = vlmLink.ID;
                            vlmLeafRelation.SourceLeafKey = pubNodeId;
                            vlmLeafRelation.TargetLeafKey = targetLeafKey;
                            _leafRelations.Add(vlmLeafRelation);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing row is logged at Debug level and skipped, and the remaining
                        // rows continue.
                        _log.Debug("MigrateVirtualLinksAndBookmarks::allLinks", ex);
                    }
                }
            }
            #endregion migrate links

            #region migrate bookmarks
            // Works like the link group; a false result from the insert ends the call without
            // migrating bookmarks.
            if (_bookmarkGroupId == -1)
            {
                var vlmBookmarkGroup = CreateVlmBookmarkGroup();

                if (!vlmBookmarkGroup.InsertBookmarkGroupInfo("IPUB\\PublicationKey\\" + _customObject.Publication.ID))
                {
                    return;
                }
                _bookmarkGroupId = vlmBookmarkGroup.ID;
            }

            var bookmarkGroupType = "EXCTDXP\\SubmissionKey\\" + subId;
            long orgBookmarkGroupId = CreateVlmBookmarkGroup().GetBookmarkGroupKey(bookmarkGroupType);

            // Only root bookmarks are read here; their descendants are copied by
            // MigrateBookmarkRecursively.
            var rootBookmarks = VlmBookmark.GetRootBookmarks(pdfRend.ID, bookmarkGroupType, true) as DataRowCollection;
            if (rootBookmarks == null)
            {
                return;
            }
            foreach (DataRow dr in rootBookmarks)
            {
                try
                {
                    if (_processedBookmarks.Contains(Convert.ToInt64(dr["BOOKMARK_KEY"])))
                    {
                        continue;
                    }

                    _processedBookmarks.Add(Convert.ToInt64(dr["BOOKMARK_KEY"]));

                    var vlmBookmark = CreateVlmBookmark();
                    vlmBookmark.Db2Object(dr);

                    // Keeps the key as read from the row for the group check, the audit
                    // description, the child lookup and the target lookup.
                    var oldBookmarkKey = vlmBookmark.ID;
                    var newBookmarkMigrated = false;

                    if (VlmBookmarkRelationShip.IsExistBookmarkRelationShip(oldBookmarkKey, orgBookmarkGroupId, true))
                    {
                        newBookmarkMigrated = true;
                        vlmBookmark.InsertDb();

                        VlmLinkAuditTrail.Log(vlmBookmark, VcmActionCode.Copy,
                            "VELVOVOPublisher",
                            VlmLinkAuditTrail.GetDescriptionForCopy(vlmBookmark, oldBookmarkKey));

                        //attribute
                        var vlmBookmarkAttribute = CreateVlmBookmarkAttribute();
                        vlmBookmarkAttribute.Db2Object(dr);
                        vlmBookmarkAttribute.BookmarkKey = vlmBookmark.ID;
                        vlmBookmarkAttribute.InsertDb();

                        var lRelCreator = CreateVlmBookmarkRelationShip();

                        lRelCreator.InsertBookmarkRelationShipInfo(vlmBookmark.ID, _bookmarkGroupId);
                    }

                    // Children are processed whether or not this root was copied, and they receive
                    // vlmBookmark.ID as their new parent.
                    MigrateBookmarkRecursively(pdfRend.ID, oldBookmarkKey, vlmBookmark.ID,
                        bookmarkGroupType, orgBookmarkGroupId, pubNodeId, leafId);

                    // Unlike links, type 2 leaf relations are queued only for bookmarks that were
                    // actually copied.
                    if (!newBookmarkMigrated)
                    {
                        continue;
                    }
                    var targetLeafKey = VlmLeafRelation.GetTargetLeafNodeKey(bookmarkType, 2, oldBookmarkKey, leafId);
                    if (targetLeafKey != 0)
                    {
                        var vlmLeafRelation = CreateVlmLeafRelation();

                        vlmLeafRelation.ProductKey = _ipubProductKey;
                        vlmLeafRelation.Type = 2;
                        vlmLeafRelation.LinkKey = vlmBookmark.ID;
                        vlmLeafRelation.SourceLeafKey = pubNodeId;
                        vlmLeafRelation.TargetLeafKey = targetLeafKey;
                        _leafRelations.Add(vlmLeafRelation);
                    }
                }
                catch (Exception ex)
                {
                    _log.Debug("MigrateVirtualLinksAndBookmarks::bookmarks", ex);
                }
            }
            #endregion migrate bookmarks
        }

        private void MigrateBookmarkRecursively(long documentKey, long orgParentKey, long newParentKey,
            string orgBookmarkGroup, long orgBookmarkGroupId,
            long pubNodeId, long leafId)
        {
            // Copies one level of child bookmarks under orgParentKey depth first: each copied
            // child gets newParentKey as ParentKey, then its own children follow with its ID as
            // the new parent. Child keys are not checked against _processedBookmarks.
            var bookmarksResult = VlmBookmark.GetChildBookmarks(documentKey, orgParentKey, orgBookmarkGroup, true);
            var allBookmarks = bookmarksResult as DataRowCollection;
            if (allBookmarks == null)
            {
                return;
            }
            foreach (DataRow bR in allBookmarks)
            {
                try
                {
                    var vlmBookmark = CreateVlmBookmark();
                    vlmBookmark.Db2Object(bR);
                    var oldBookmarkKey = vlmBookmark.ID;

                    var newBookmarkMigrated = false;
                    if (VlmBookmarkRelationShip.IsExistBookmarkRelationShip(oldBookmarkKey, orgBookmarkGroupId, true))
                    {
                        newBookmarkMigrated = true;
                        // Setting ParentKey before InsertDb attaches the copy under the copied
                        // parent.
                        vlmBookmark.ParentKey = newParentKey;
                        vlmBookmark.InsertDb();

                        VlmLinkAuditTrail.Log(vlmBookmark, VcmActionCode.Copy,
                            "VELVOVOPublisher",
                            VlmLinkAuditTrail.GetDescriptionForCopy(vlmBookmark, oldBookmarkKey));

                        //attribute
                        var vlmBookmarkAttribute = CreateVlmBookmarkAttribute();
                        vlmBookmarkAttribute.Db2Object(bR);
                        vlmBookmarkAttribute.BookmarkKey = vlmBookmark.ID;
                        vlmBookmarkAttribute.InsertDb();

                        var lRelCreator = CreateVlmBookmarkRelationShip();
                        lRelCreator.InsertBookmarkRelationShipInfo(vlmBookmark.ID, _bookmarkGroupId);
                    }

                    MigrateBookmarkRecursively(documentKey, oldBookmarkKey, vlmBookmark.ID,
                        orgBookmarkGroup, orgBookmarkGroupId, pubNodeId, leafId);

                    if (!newBookmarkMigrated)
                    {
                        continue;
                    }
                    else
                    {
                        // As for root bookmarks, a relation is queued only for a copied child that
                        // has a target leaf.
                        var targetLeafKey = VlmLeafRelation.GetTargetLeafNodeKey(
                            "eCTDXPress", 2, oldBookmarkKey, leafId);
                        if (targetLeafKey == 0)
                        {
                            continue;
                        }
                        var vlmLeafRelation = CreateVlmLeafRelation();

                        vlmLeafRelation.ProductKey = _ipubProductKey;
                        vlmLeafRelation.Type = 2;
                        vlmLeafRelation.LinkKey = vlmBookmark.ID;
                        vlmLeafRelation.SourceLeafKey = pubNodeId;
                        vlmLeafRelation.TargetLeafKey = targetLeafKey;
                        _leafRelations.Add(vlmLeafRelation);
                    }
                }
                catch (Exception ex)
                {
                    // A failing child is logged and skipped; if the failure comes before the
                    // recursive call, its descendants are skipped too.
                    _log.Debug("MigrateBookmarkRecursively::bookmarks", ex);
                }
            }
        }

        #endregion

        public override void Dispose()
        {
            // Drops every injected factory and cached helper, disposes the custom object and
            // clears the run state; any later use of the factories would find them null.
            base.Dispose();

            CreateProducts = null;
            CreateEctdApplication = null;
            GetMissingDataObject = null;
            CreateSubPubMapping = null;
            CreateOutlineNode = null;
            CreateStringFormatValidator = null;
            CreateDocumentService = null;
            CreateDocumentNode = null;
            CreatePlaceholderNode = null;
            CreatePubDragDrop = null;

            _vlmBookmark = null;
            CreateVlmBookmark = null;
            _vlmLeafRelation = null;
            CreateVlmLeafRelation = null;
            _vlmLinkAuditTrail = null;
            CreateVlmLinkAuditTrail = null;
            _vlmBookmarkRelationShip = null;
            CreateVlmBookmarkRelationShip = null;
            CreateVlmLinkAttribute = null;
            CreateVlmLink = null;
            GetVlmLinkRelationShip = null;
            CreateVlmLinkGroup = null;
            CreateVlmBookmarkGroup = null;
            CreateVlmBookmarkAttribute = null;
            ApplicationLogic = null;

            _customObject?.Dispose();
            _leafPubHash?.Clear();
            _leafRelations?.Clear();
            _processedBookmarks?.Clear();
            _processedLinks?.Clear();
        }

        /// <summary>
        /// Flags, so one search can cover both node kinds, as the lifecycle lookup does with
        /// Document | Placeholder.
        /// </summary>
        [Flags()]
        private enum FindType
        {
            Document = 0x1,
            Placeholder = 0x2,
        }

    }
}
