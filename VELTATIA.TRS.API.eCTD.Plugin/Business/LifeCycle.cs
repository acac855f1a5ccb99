/*
 * Finds leaves whose document has a newer version in the DMS, lets a client choose what to do with
 * each one, and then adds the matching new lifecycle leaves to a selected submission.
 * GetLifeCycleCandidates scans every submission and pairs each current leaf that has a newer
 * repository version with that file. ConvertToLifeCycleModel flattens these pairs for the client.
 * UpdateOperationAndLatestVersionLabel matches the client's answers back to the server objects.
 * IsValidRendition checks a chosen version, and UpdateLifeCycle inserts the new leaves and writes
 * audit entries, studies or mapped attributes. Unity injects the dependencies as factories, which
 * the properties resolve on first use and cache in private fields.
 */
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using Unity;
using Unity;
using VELTATIA.TRS.Common.Core.Logic;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Collections.Generic;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using System.Linq;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System.IO;
using IClientMefPackage = VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
using Path = VELTATIA.TRS.Common.Win.IO.Path;
using DmsDocument = VELTATIA.TRS.Common.Core.Logic.DmsDocument;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class LifeCycle : IDisposable
    {
        /// <summary>
        /// Object type code passed to every TrsHistory audit entry this class writes for a leaf.
        /// </summary>
        private const int LeafAuditObjectType = 4;
        /// <summary>
        /// Backing caches for the lazily resolved dependencies below; each is filled on first read
        /// of its property and reused afterwards.
        /// </summary>
        private IServiceHelper _serviceHelper;
        private IMapping _mappingLogic;
        private IStudyFile _studyFile;
        private EctdDragDrop _drapdrop;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        IDBDmsRenditionRepository _dbDmsRenditionRepository;
        /// <summary>
        /// Factory invoked once per InheritNodeExtensionsForLifecycleCandidates call; Dispose sets
        /// it to null.
        /// </summary>
        [Dependency]
        public Func<EctdFrameworkCommon> GetFrameworkCommonFunc { get; set; }


        /// <summary>
        /// Factory behind ServiceHelper; IsValidRendition also invokes it directly, bypassing the
        /// cache.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }


        /// <summary>
        /// The service helper.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                // Resolves only when nothing is cached and a factory was injected, so the property
                // returns null when no factory is set.
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }

                return _serviceHelper;
            }
        }

        [Dependency]
        public Func<IMapping> GetMappingLogic { get; set; }

        /// <summary>
        /// Gets the mapping logic.
        /// </summary>
        protected IMapping MappingLogic
        {
            get
            {
                // Same resolve-once pattern as ServiceHelper, used for mapping file attributes
                // onto new leaves.
                if (_mappingLogic == null && GetMappingLogic != null)
                {
                    _mappingLogic = GetMappingLogic();
                }

                return _mappingLogic;
            }
        }

        [Dependency]
        public Func<IStudyFile> GetStudyFile { get; set; }
        /// <summary>
        /// Gets the study args logic.
        /// </summary>
        protected IStudyFile StudyFileLogic
        {
            get
            {
                // Resolved once and then used to build the study file for each updated leaf.
                if (_studyFile == null && GetStudyFile != null)
                {
                    _studyFile = GetStudyFile();
                }
                return _studyFile;
            }
        }

        [Dependency]
        public Lazy<ApplicationExplorer> Explorer { get; set; }

        [Dependency]
        public Func<EctdDragDrop> GetEctdDragDrop { get; set; }
        private EctdDragDrop EctdDragDropLogic
        {
            get
            {
                // Resolved once; only its MoveFileToHref is used here, passed as a callback to the
                // mapping logic.
                if (_drapdrop == null && GetEctdDragDrop != null)
                {
                    _drapdrop = GetEctdDragDrop();
                }

                return _drapdrop;
            }
        }
                
        /// <summary>
        /// Used to find the ICH package that matches a submission's DTD version.
        /// </summary>
        [Dependency]
        public Lazy<ITrsApplication> GetTrsApplication { get; set; }

        /// <summary>
        /// Decides whether a new leaf becomes a study or only gets mapped attribute values.
        /// </summary>
        [Dependency]
        public Lazy<Elneren> ElnerenFunc { get; set; }

        /// <summary>
        /// Invoked once per UpdateLifeCycle call, so each run gets its own AttributeMapping.
        /// </summary>
        [Dependency]
        public Func<AttributeMapping> GetAttributeMappingFunc { get; set; }

        [Dependency]
        public Func<IDBDmsRenditionRepository> GetDBDmsRenditionRepository { get; set; }

        /// <summary>
        /// Gets the DB DMS rendition repository.
        /// </summary>
        protected IDBDmsRenditionRepository DBDmsRenditionRepository
        {
            get
            {
                // Resolved once, then used to write a new status onto a rendition row.
                if (_dbDmsRenditionRepository == null && GetDBDmsRenditionRepository != null)
                {
                    _dbDmsRenditionRepository = GetDBDmsRenditionRepository.Invoke();
                }

                return _dbDmsRenditionRepository;
            }
        }

        /// <summary>
        /// Invoked on every candidate scan to count the groups assigned to the current user.
        /// </summary>
        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorer { get; set; }

        /// <summary>
        /// Updates the life cycle.
        /// </summary>
        /// <param name="openedApp">The opened app.</param>
        /// <param name="selectedSubmission">The selected submission.</param>
        /// <param name="candidates">The candidates.</param>
        /// <returns>The bool value.</returns>
        public async Task<bool> UpdateLifeCycle(IEctdApplication openedApp, ISubmission selectedSubmission, LifeCycleObjCollection candidates)
        {
            // An empty candidate list counts as success, and nothing is read or written.
            if (candidates.Count == 0)
            {
                return await Task.FromResult(true);
            }

            // Becomes true only after the whole loop completes. An exception stops the remaining
            // candidates and returns false, while leaves already inserted stay in place.
            var success = false;
            var explorer = Explorer.Value;

            // Initialize LifeCycle
            var elneren = ElnerenFunc.Value;
            var attributeMapping = GetAttributeMappingFunc();
            // The root lifecycle folder is the start of the search for each candidate's target
            // folder.
            var rootLifeCycle = openedApp.GetRootLifeCycle();
            try
            {
                // Candidates are handled in collection order, which
                // UpdateOperationAndLatestVersionLabel takes from the client. The next item in
                // that order affects the computed sort order.
                foreach (LifeCycleObj lcObj in candidates)
                {
                    // Filter operation by 'Undefined', no-op here since this is no update for it.
                    if (lcObj.Operation == Operation.Undefined)
                    {
                        continue;
                    }

                    // A candidate whose leaf is missing or yields no new object is logged and
                    // skipped.
                    var newLeaf = lcObj.Leaf?.CreateLeafObject();
                    if (newLeaf == null)
                    {
                        Log.Error("Failed to initialize new leaf object");
                        continue;
                    }

                    DmsFile dmsFile = null;
                    using (var metaService = ServiceHelper.GetDmsMetaRepository())
                    {
                        // Loads the repository file for LatestVersionLabel, which the client may
                        // have set. This file supplies the TRS status label and the attribute
                        // mapping source.
                        dmsFile = (DmsFile)metaService.VolumeGetDmsObjectFromLabel(lcObj.DmsFile.Volume, lcObj.DmsFile.InitialID, lcObj.LatestVersionLabel);
                    }

                    var isLeafReplacedWithRefleaf = false;
                    // A reference leaf takes its rendition from the leaf it references, and is
                    // turned into a normal leaf further down.
                    if (lcObj.Leaf.LeafType == LeafType.Reference)
                    {
                        newLeaf.DmsRendition = lcObj.Leaf.ReferenceLeaf?.DmsRendition;
                        isLeafReplacedWithRefleaf = true;
                    }
                    else
                    {
                        newLeaf.DmsRendition = lcObj.Leaf.DmsRendition;
                    }

                    // Set lifecycle leaf properties from old lifecycle leaf
                    newLeaf.FileLocator = lcObj.Leaf.FileLocator;
                    newLeaf.IgnoreUnderscores = lcObj.Leaf.IgnoreUnderscores;
                    newLeaf.AutoRenameFiles = lcObj.Leaf.AutoRenameFiles;
                    newLeaf.Name = lcObj.Leaf.Name;
                    newLeaf.Description = lcObj.Leaf.Description;
                    // ModifiedFile takes the old leaf's ID path, tying the new leaf to the leaf it
                    // modifies, and BindVersion records the chosen version.
                    newLeaf.ModifiedFile = lcObj.Leaf.LeafIdPath;
                    newLeaf.LifeCycleOrigin = lcObj.Leaf.LifeCycleOrigin;
                    newLeaf.EctdConfigs = lcObj.Leaf.EctdConfigs;
                    newLeaf.BindVersion = lcObj.LatestVersionLabel;
                    newLeaf.LeafType = lcObj.Leaf.LeafType;
                    newLeaf.HRef = lcObj.Leaf.HRef;
                    // Undefined candidates were skipped above, so only Append and Replace are
                    // copied. Any other operation keeps whatever CreateLeafObject set.
                    switch (lcObj.Operation)
                    {
                        case Operation.Append:
                            newLeaf.Operation = Operation.Append;
                            break;
                        case Operation.Replace:
                            newLeaf.Operation = Operation.Replace;
                            break;
                    }

                    // The lifecycle folder is found by the old leaf's submission ID and folder
                    // node key. It is null when no folder version matches, and then the candidate
                    // is skipped.
                    var lcParentFolder = GetLifeCycleFolder(lcObj.Leaf.Submission.ID, lcObj.Leaf.ParentFolder.DataModel.FolderNodeKey, rootLifeCycle);
                    if (lcParentFolder == null)
                    {
                        var submissionNumber = selectedSubmission.Name;
                        Log.Error($"Failed to get target lifecycle folder of new leaf. Current submission [{submissionNumber}]");
                        continue;
                    }

                    // Maps the lifecycle folder to its folder in the selected submission, where
                    // the new leaf is placed.
                    var parentFolder = lcParentFolder.GetCurrentFolder(selectedSubmission);
                    if (parentFolder == null)
                    {
                        var submissionNumber = selectedSubmission.Name;
                        Log.Error($"Failed to get parent folder of new leaf. Current submission [{submissionNumber}]");
                        continue;
                    }

                    newLeaf.ParentFolder = parentFolder;

                    // Defaults to one above the old leaf. IndexOf gives the first position of
                    // lcObj, and the neighbour is the item after that position.
                    var lcSortOrder = lcObj.Leaf.SortOrder + 1;
                    var lcIndex = candidates.IndexOf(lcObj);
                    var lcObjNext = (candidates.Count > lcIndex + 1) ? candidates[lcIndex + 1] : null;

                    // if in same applicationtransaction, take middle value of previous and next leaf
                    if (lcObjNext != null && lcObj.Leaf.ParentFolder == lcObjNext.Leaf.ParentFolder)
                    {
                        // When the next candidate's leaf has the same parent folder, the midpoint
                        // is used. For example, sort orders 3 and 5 give 4.0, and 3 and 4 give
                        // 3.5.
                        lcSortOrder = (lcObj.Leaf.SortOrder + lcObjNext.Leaf.SortOrder) / 2.0;
                    }

                    newLeaf.SortOrder = lcSortOrder;

                    // For leafs that are replaced with reference leaf (i.e. P2 renamed to 1-23 as R2 leaf type), set lifecycle leaf properties
                    if (isLeafReplacedWithRefleaf)
                    {
                        // A former reference leaf becomes normal. Its href is rebuilt from the old
                        // href's file name by PrepareHref and then read back from xlinkHref.
                        newLeaf.LeafType = LeafType.Normal;
                        newLeaf.PrepareHref(Path.GetFileName(lcObj.Leaf.HRef), false);
                        newLeaf.HRef = newLeaf.xlinkHref;
                    }

                    // The leaf is inserted in the database before it joins the folder, and before
                    // the audit entries below that use newLeaf.ID.
                    newLeaf.InsertDb();
                    parentFolder.InsertLeaf(newLeaf);

                    // Rendition status and the DMS file's TRS status label are compared. When they
                    // differ, the rendition row gets the DMS label and a status-change audit is
                    // sent without being awaited. The old value is written as "None" when null and
                    // the new one as "Unknown".
                    if (newLeaf.DmsRendition?.Status != dmsFile?.TrsStatusLabel)
                    {
                        //// change status in DmsRendition
                        DBDmsRenditionRepository.UpdateStatusByDmsRenditionKey(newLeaf.DmsRenditionKey, dmsFile.TrsStatusLabel);

                        var trsHistory = new TrsHistory(newLeaf.ID, LeafAuditObjectType, "AuditTrail.Leaf.Modified.3", new string[] { "Status", newLeaf.DmsRendition?.Status ?? "None", dmsFile.TrsStatusLabel ?? "Unknown" });
                        ServiceHelper.AuditTrailService.AuditAsync(trsHistory);
                    }

                    // Audit entries record only the file name part of the href.
                    string hrefWithoutPath = Path.GetFileName((newLeaf as ILeaf).HRef);
                    switch (newLeaf.Operation)
                    {
                        case Operation.Append:
                            ServiceHelper.AuditTrailService.Audit(new TrsHistory(newLeaf.ID, LeafAuditObjectType, "AuditTrail.LifeCycle.Append.3", new string[] { newLeaf.Name, newLeaf.LeafID, hrefWithoutPath }));
                            break;
                        case Operation.Replace:
                            ServiceHelper.AuditTrailService.Audit(new TrsHistory(newLeaf.ID, LeafAuditObjectType, "AuditTrail.LifeCycle.Replace.3", new string[] { newLeaf.Name, newLeaf.LeafID, hrefWithoutPath }));
                            break;
                    }

                    // Attribute mapping is read from the chosen repository version and feeds both
                    // branches below.
                    var dicFileMapping = await attributeMapping.GetMappingFromFile(dmsFile);

                    var studyFile = StudyFileLogic.GetStudyFile(dmsFile, selectedSubmission.Region);
                    if (elneren.CanCreateStudyFromLeaf(newLeaf))
                    {
                        // The study gets a sort order halfway between the new and old leaf. For
                        // example, 3 and 4 give 3.5.
                        elneren.AddStudyFromLeaf(newLeaf.Submission, parentFolder, studyFile, newLeaf, (newLeaf.SortOrder + lcObj.Leaf.SortOrder) / 2, MappingLogic, dicFileMapping);
                    }
                    else
                    {
                        // The mapping logic may replace newLeaf through ref and move the file via
                        // the callback. The database is updated only when it reports a change.
                        if (MappingLogic.UpdateFileWithMappedValues(ref newLeaf, dicFileMapping, EctdDragDropLogic.MoveFileToHref))
                        {
                            newLeaf.UpdateDb();
                        }
                    }

                    newLeaf = null;
                    dmsFile = null;
                    parentFolder = null;
                }

                success = true;
            }
            catch (Exception e)
            {
                Log.Error("UpdateLifeCycle throws exception", e);
            }

            return await Task.FromResult(success);
        }

        /// <summary>
        /// Gets the life cycle candidates.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <returns>The life cycle candidates.</returns>
        public async Task<LifeCycleObjCollection> GetLifeCycleCandidates(IEctdApplication application)
        {
            // Candidate DMS errors are rethrown by the private overload, so they reach the caller
            // of this method.
            LifeCycleObjCollection candidates = new LifeCycleObjCollection();
            GetLifeCycleCandidates(application, candidates);
            return await Task.FromResult(candidates);
        }

        private void GetLifeCycleCandidates(IEctdApplication app, LifeCycleObjCollection candidates)
        {
            var submissions = app.Submissions as SubmissionCollection;
            // One helper checks version label formats for every leaf in the scan.
            VersionNumberHelper helper = new VersionNumberHelper();

            var rootLifeCycle = app.GetRootLifeCycle();
            (List<long>, List<long>)? extendedData = null;
            // Extended access is fetched only when there is at least one submission. It uses the
            // first submission's application, the current user and the user's group count.
            if (submissions.Count > 0)
            {
                int numberOfGroups = ApplicationExplorer.Invoke().GetNumberOfGroupAssignedToUser();
                extendedData = submissions[0].Application.GetExtendedAccess(ServiceHelper.LoginService.User.ID, true, numberOfGroups, null);
            }

            for (var i = 0; i < submissions.Count; i++)
            {
                foreach (var item in submissions[i].Leaves)
                {
                    if (!(item is ILeafObject))
                    {
                        continue;
                    }

                    var leafObj = item as ILeafObject;
                    // Leaves whose ID appears in Item2 are left out; IDs are compared as strings.
                    if (extendedData?.Item2 != null && extendedData.Value.Item2.Any(k => k.ToString() == leafObj.ID.ToString()))
                    {
                        continue;
                    }

                    // Only leaves that are not dummy, backbone placeholder or placeholder, and
                    // that are current in their lifecycle folder, are checked. The folder is
                    // looked up only after the type tests pass.
                    if ((leafObj.LeafType != LeafType.Dummy) && (leafObj.LeafType != LeafType.BackbonePlaceholder) && (leafObj.LeafType != LeafType.Placeholder) && GetLifeCycleFolder(leafObj.Submission.ID, leafObj.FolderNodeKey, rootLifeCycle).IsLeafCurrent(leafObj))
                    {
                        // The operation is reset to Undefined, so UpdateLifeCycle skips the leaf
                        // unless the client later picks append or replace.
                        leafObj.Operation = Operation.Undefined;

                        IDmsRendition iDmsRen = leafObj.DmsRendition;
                        if (leafObj.LeafType == LeafType.Reference)
                        {
                            // A reference leaf is versioned through the rendition of the leaf it
                            // references.
                            iDmsRen = leafObj.ReferenceLeaf.DmsRendition;
                        }

                        var renVersion = iDmsRen.Version.VersionLabel;

                        // "CURRENT" labels, and labels not in version number format, are skipped
                        // before any DMS call.
                        if (renVersion == "CURRENT")
                        {
                            continue;
                        }

                        var foundNewerVersion = false;
                        DmsFile dmsFile = null;

                        if (!helper.IsVersionNumberFormat(renVersion))
                        {
                            continue;
                        }

                        // The driver endpoint and volume are resolved from the rendition's
                        // document, and the newer-version lookup runs only if the DMS login
                        // succeeds. Otherwise foundNewerVersion stays false. Errors are logged and
                        // rethrown, ending the whole scan.
                        try
                        {
                            var dmsManager = ServiceHelper.DmsManager;
                            var dmsDocument = iDmsRen.Version.Document as DmsDocument;
                            var dmsRepositoryEndpoint = dmsManager.GetDriverServiceEndpoint(dmsDocument.Dms);
                            var dmsVolume = dmsManager.GetVolume(dmsRepositoryEndpoint, dmsDocument.Volume);

                            if (dmsManager.LoginProcedure(dmsVolume))
                            {
                                using (LogTimerFactory.DMSTimer(Log, "GetLifeCycleCandidates"))
                                {
                                    using (var metaService = ServiceHelper.GetDmsMetaRepository())
                                    {
                                        // FoundNewerVersion fills dmsFile through out, and that
                                        // file becomes the candidate's repository copy.
                                        foundNewerVersion = metaService.FoundNewerVersion(dmsRepositoryEndpoint, dmsVolume, dmsDocument.InitialID, iDmsRen.Version.VersionLabel, helper, out dmsFile);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("GetLifeCycleCandidates threw exception: ", ex);
                            throw;
                        }

                        if (foundNewerVersion)
                        {
                            // Each candidate pairs the current leaf with the newer repository file
                            // returned by FoundNewerVersion.
                            LifeCycleObj lifeCycleObject = new LifeCycleObj(leafObj, dmsFile);
                            candidates.Add(lifeCycleObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flattens each candidate into a client model holding the leaf's identity, its folder and
        /// submission, the operation as its enum name, and the repository file's details.
        /// </summary>
        public List<LifeCycleModel> ConvertToLifeCycleModel(LifeCycleObjCollection lifeCycleObjects)
        {
            List<LifeCycleModel> lifeCycleModels = new List<LifeCycleModel>();

            foreach (LifeCycleObj lco in lifeCycleObjects)
            {
                var leaf = lco.Leaf;
                var dmsFile = lco.DmsFile;

                LifeCycleModel newLifeCycleModel = new LifeCycleModel();
                newLifeCycleModel.LeafID = leaf.LeafID;
                newLifeCycleModel.Title = leaf.Title;
                newLifeCycleModel.FullPath = dmsFile.FullPath;
                newLifeCycleModel.HRef = leaf.HRef;
                // The submission key is nullable; its value is read directly here.
                newLifeCycleModel.SubmissionID = leaf.DataModel.SubmissionKey.Value;
                // The submission number is taken from the submission that owns the leaf's folder
                // node group.
                newLifeCycleModel.SubmissionNumber = leaf.ParentFolder.NodeGroup.OwnerSubmission.Name;
                newLifeCycleModel.FolderID = leaf.FolderNodeKey;
                newLifeCycleModel.Operation = leaf.Operation.ToString();
                newLifeCycleModel.LatestVersionLabel = lco.LatestVersionLabel;

                var dmsFileModel = new DmsFileModel();
                dmsFileModel.InitialID = dmsFile.InitialID;
                dmsFileModel.VolumeName = dmsFile.Volume.Name;
                dmsFileModel.Versions = dmsFile.Versions;
                dmsFileModel.ContentType = dmsFile.ContentType;
                dmsFileModel.DmsRepositoryName = dmsFile.DmsRepositoryName;

                newLifeCycleModel.DmsFile = dmsFileModel;

                lifeCycleModels.Add(newLifeCycleModel);
            }

            return lifeCycleModels;
        }

        /// <summary>
        /// Each client model is matched to the first server candidate with the same LeafID, folder
        /// node key and submission ID. The result follows client order and holds only the items the
        /// client sent.
        /// </summary>
        public LifeCycleObjCollection UpdateOperationAndLatestVersionLabel(LifeCycleObjCollection candidatesFromServer, IList<LifeCycleModel> candidatesFromClient)
        {
            LifeCycleObj oldObj = null;
            LifeCycleObjCollection newObj = new LifeCycleObjCollection();
            List<LifeCycleObj> lifeCycleObjList = candidatesFromServer.Cast<LifeCycleObj>().ToList();
            foreach (var lcm in candidatesFromClient)
            {
                oldObj = (from x in lifeCycleObjList
                          where x.Leaf.LeafID == lcm.LeafID && x.Leaf.FolderNodeKey == lcm.FolderID && x.Leaf.Submission.ID == lcm.SubmissionID
                          select x).FirstOrDefault();
                // Only the exact strings "append" and "replace" change the operation. Any other
                // value, including other casing, keeps the current one, such as Undefined from the
                // scan.
                switch (lcm.Operation)
                {
                    case "append":
                        oldObj.Operation = Operation.Append;
                        break;
                    case "replace":
                        oldObj.Operation = Operation.Replace;
                        break;
                }

                // The client's chosen version label replaces the server's, and UpdateLifeCycle
                // later loads that version.
                oldObj.LatestVersionLabel = lcm.LatestVersionLabel;
                newObj.Add(oldObj);
            }

            return newObj;
        }

        /// <summary>
        /// Runs synchronously and returns a completed task.
        /// </summary>
        public Task InheritNodeExtensionsForLifecycleCandidates(IEctdApplication openedApplication, ISubmission selectedSubmission)
        {
            var frameworkCommon = GetFrameworkCommonFunc.Invoke();

            SubmissionCollection submissions = openedApplication.Submissions as SubmissionCollection;
            var count = submissions.Count;

            // Visits every submission except the last in the collection, so nothing runs with
            // fewer than two submissions.
            for (var i = 0; i < count - 1; i++)
            {
                foreach (var item in submissions[i].NodeExtensions)
                {
                    var folderObject = (IFolderObject)item;
                    foreach (ILeafObject leaf in folderObject.Leaves)
                    {
                        // Deleted leaves are skipped. The remaining version checks repeat the
                        // candidate scan, except that the leaf type and whether the leaf is
                        // current are not checked.
                        if (leaf.Operation == Operation.Delete)
                        {
                            continue;
                        }

                        IDmsRendition iDmsRen = leaf.DmsRendition;
                        if (leaf.LeafType == LeafType.Reference)
                        {
                            iDmsRen = leaf.ReferenceLeaf.DmsRendition;
                        }

                        string renVersion = iDmsRen.Version.VersionLabel;

                        if (renVersion == "CURRENT")
                        {
                            continue;
                        }

                        var foundNewerVersion = false;
                        DmsFile dmsFile = null;
                        VersionNumberHelper helper = new VersionNumberHelper();
                        if (!helper.IsVersionNumberFormat(renVersion))
                        {
                            continue;
                        }

                        try
                        {
                            var dmsDocument = iDmsRen.Version.Document as DmsDocument;
                            var dmsRepositoryEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsDocument.Dms);
                            var dmsVolume = ServiceHelper.DmsManager.GetVolume(dmsRepositoryEndpoint, dmsDocument.Volume);

                            // The newer-version lookup runs only after a successful DMS login.
                            // Errors are logged and rethrown, ending the whole pass.
                            var loginMade = ServiceHelper.DmsManager.LoginProcedure(dmsVolume);
                            if (loginMade)
                            {
                                using (LogTimerFactory.DMSTimer(Log, "InheritNodeExtensionsForLifecycleCandidates"))
                                using (var metaService = ServiceHelper.GetDmsMetaRepository())
                                {
                                    foundNewerVersion = metaService.FoundNewerVersion(dmsRepositoryEndpoint, dmsVolume, dmsDocument.InitialID, iDmsRen.Version.VersionLabel, helper, out dmsFile);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("InheritNodeExtensionsForLifecycleCandidates threw exception: ", ex);
                            throw;
                        }

                        if (foundNewerVersion)
                        {
                            IFolderObject destinationFolder = leaf.ParentFolder.CreateFolderObject();
                            // destinationFolder is an out argument, so the folder object created
                            // above is replaced by whatever CreateNodeExtensions assigns. The node
                            // extension is created for the selected submission.
                            frameworkCommon.CreateNodeExtensions(leaf, false, out destinationFolder, selectedSubmission);
                        }
                    }
                }
            }

            return Task.CompletedTask;
        }

        public async Task<bool> IsValidRendition(LifeCycleModel lco, ISubmission submission)
        {
            var isValid = true;
            try
            {
                // Uses the framework logic of the submission's ICH version to test whether the
                // chosen repository version has a rendition of the client model's content type.
                FrameworkCommon fwCommon = ICHFrameworkCommonLogic(submission.IchVersion);
                using (LogTimerFactory.DMSTimer(Log, "IsValidRendition"))
                {
                    using (var metaService = GetServiceHelper().GetDmsMetaRepository())
                    {
                        // The volume is looked up by repository and volume name from the client
                        // model, and then the version named by LatestVersionLabel is loaded.
                        var dmsVolume = metaService.GetVolume(lco.DmsFile.DmsRepositoryName, lco.DmsFile.VolumeName);
                        var newDmsFile = metaService.VolumeGetDmsObjectFromLabel(dmsVolume, lco.DmsFile.InitialID, lco.LatestVersionLabel) as DmsFile;
                        if (!fwCommon.HasRendition(newDmsFile, lco.DmsFile.ContentType))
                        {
                            isValid = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and passed on to the caller instead of returning false.
                Log.Error("IsValidRendition throws exception", ex);
                throw ex;
            }

            return await Task.FromResult(isValid);
        }

        /// <summary>
        /// Gets the ICH framework common logic.
        /// </summary>
        /// <param name="ichDtdVersion">The ich DTD version.</param>
        /// <returns>FrameworkCommon.</returns>
        protected FrameworkCommon ICHFrameworkCommonLogic(string ichDtdVersion)
        {
            // Each step is an as-cast with a null-conditional, so null is returned when no package
            // matches or a step is not the expected type.
            return (((GetTrsApplication.Value.FindIchMefPackage(ichDtdVersion) as IClientMefPackage)?.EctdIchDtd as ClientIchDtd)?.ICHFrameworkCommonLogic);
        }

        private ILifeCycleFolder GetLifeCycleFolder(long submissionID, long folderNodeKey, ILifeCycleFolder lifeCycleFolder)
        {
            // Searches depth-first below the given folder, not the folder itself. The first match
            // in traversal order is returned, or null when none matches.
            ArrayList lcfArrList = new ArrayList();
            var subFolders = lifeCycleFolder.SubFolders;
            foreach (ILifeCycleFolder subFolder in subFolders)
            {
                GetLifeCycleFolderByFolderNodeKey(submissionID, folderNodeKey, subFolder, lcfArrList);
            }

            if (lcfArrList.Count > 0)
            {
                return lcfArrList[0] as ILifeCycleFolder;
            }

            return null;
        }

        private void GetLifeCycleFolderByFolderNodeKey(long submissionID, long folderNodeKey, ILifeCycleFolder lifeCycleFolder, ArrayList targetLifeCycleFolder)
        {
            // A folder matches when any of its folder versions belongs to the given submission and
            // has the given folder node key. The search does not descend below a matching folder,
            // but its siblings are still searched.
            var folderObject = ((FolderObjectCollection)lifeCycleFolder.FolderVersions).ToArray().FirstOrDefault(x => x.Submission.ID == submissionID && x.DataModel.FolderNodeKey == folderNodeKey);
            if (folderObject != null)
            {
                targetLifeCycleFolder.Add(lifeCycleFolder);
            }
            else
            {
                var lifeCycleSubFolders = lifeCycleFolder.SubFolders;
                foreach (ILifeCycleFolder subFolder in lifeCycleSubFolders)
                {
                    GetLifeCycleFolderByFolderNodeKey(submissionID, folderNodeKey, subFolder, targetLifeCycleFolder);
                }
            }
        }

        /// <summary>
        /// Gets the latest sequence leafs.
        /// </summary>
        /// <param name="app">The application.</param>
        /// <param name="lifeCycleLeafs">The life cycle leafs.</param>
        /// <returns>A string with the latest sequence leafs.</returns>
        public async Task<List<string>> GetLatestSeqLeafs(IEctdApplication app, IList<LifeCycleModel> lifeCycleLeafs)
        {
            var result = new List<string>();
            var rootLifeCycle = app.GetRootLifeCycle();
            foreach (var leaf in lifeCycleLeafs)
            {
                var leafObj = app.GetFolderObject(app, leaf.FolderID).SelectLeaf(leaf.LeafID);
                var lcLeafs = GetLifeCycleFolder(leaf.SubmissionID, leaf.FolderID, rootLifeCycle).GetLifeCycleLeafs(leafObj.LifeCycleOrigin);
                // Starts from the first lifecycle leaf and replaces it only with a strictly higher
                // sequence number, so ties keep the earlier leaf. For example, sequences 1, 3, 2
                // select the leaf from 3.
                var lcLeaf = lcLeafs[0] as ILeafObject;

                foreach (ILeafObject lcLeafObj in lcLeafs)
                {
                    if (lcLeafObj.Submission.SequenceNumber > lcLeaf.Submission.SequenceNumber)
                    {
                        lcLeaf = lcLeafObj;
                    }
                }

                // Each LeafID appears once, in the order it was first selected.
                if (!result.Contains(lcLeaf.LeafID))
                {
                    result.Add(lcLeaf.LeafID);
                }
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Dispose API.
        /// </summary>
        public void Dispose()
        {
            // Only the service helper cache and two factories are cleared; the other cached
            // dependencies are left as they are.
            GetFrameworkCommonFunc = null;
            _serviceHelper = null;
            GetServiceHelper = null;
        }
    }
}
