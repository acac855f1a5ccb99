/*
 * Turns a DataSet of eCTD tables into an IEctdApplication whose submissions carry their regional,
 * ICH and ELNEREN node groups. Open sorts the DataSet views and builds the submission objects
 * through InitializeSubmissions. It then narrows them by the user's combined privileges, resolves
 * and caches one plug-in package and open service per region type/version, ICH version and ELNEREN
 * version, and starts a task per submission. Each LoadSubmission task opens its top-level node
 * groups on further tasks and inserts the submission into the ordered lists under _lockObject.
 * LoadSimpleApp skips node groups, while GetAllSubmission and GetAllIncrementallySubmission only
 * build submission objects, serially or on tasks, and dispose the DataSet when done.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Logic.Helpers;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// Builds an IEctdApplication from a loaded DataSet. It resolves the regional, ICH and ELNEREN
    /// plug-ins for each submission, opens their node groups on parallel tasks, and fills two
    /// ordered lists: AllSubmissions, and Submissions for the signed-in user.
    /// </summary>
    public class ApplicationFactory
    {
        private const string SubmissionEditLockCacheKey = "SubmissionEditLock_{0}_{1}";
        #region DI
        /// <summary>
        /// Backing field for ObjectGenerator; stays null until the first read of that property.
        /// </summary>
        private IObjectGenerator _objectGenerator;

        protected IEctdApplication _application;

        protected DataSet _appDataSet;

        protected Hashtable _templateMappings;

        /// <summary>
        /// Node group table of the DataSet passed to Open; LoadNodeGroup scans its rows for ELNEREN
        /// groups, so it must be set before any load task starts.
        /// </summary>
        protected DataTable _nodegroupTable;

        /// <summary>
        /// Unity fills the [Dependency] properties after construction; Lazy values are resolved on
        /// first Value access, and the Func properties resolve again on each call.
        /// </summary>
        [Dependency]
        public Lazy<IServiceHelper> ServiceHelper { get; set; }

        [Dependency]
        public Func<IEctdApplication> GetEctdApplication { get; set; }

        /// <summary>
        /// Named registration of the granted-submission service; its
        /// GetSubmissionsWithCombinedPrivilge call decides which submissions Open and LoadSimpleApp
        /// go on to load.
        /// </summary>
        [Dependency("ContructorGrantedSubmissionWithNoParam")]
        public Lazy<IGrantedSubmission> GetGrantedSubmission { get; set; }

        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        [Dependency]
        public Lazy<IDBSubmissionRepository> GetDBSubmissionRepository { get; set; }

        [Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }

        /// <summary>
        /// Created once, on first read, through CreateObjectGenerator; returns null when no factory
        /// was injected. Open reads it for the ICH template lookup, on the calling thread only.
        /// </summary>
        protected IObjectGenerator ObjectGenerator
        {
            get
            {
                if (_objectGenerator == null && CreateObjectGenerator != null)
                {
                    _objectGenerator = CreateObjectGenerator();
                }
                return _objectGenerator;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Whether submissions are ordered by creation instead of by sequence number
        /// </summary>
        public bool SubmissionsOrderByCreation
        {
            // Reads the SubmissionsOrderByCreation app setting once and caches it, so later config
            // changes have no effect on this instance. When true, LoadSubmission orders by
            // SubmissionKey instead of SequenceNumber, and Open and LoadSimpleApp also ask the
            // privilege query for deleted submissions.
            get
            {
                if (!_submissionsOrderByCreation.HasValue)
                {
                    _submissionsOrderByCreation.Value = new ConvertHelper()
                        .ToBoolean(ConfigurationManager.AppSettings["SubmissionsOrderByCreation"]);
                }
                return _submissionsOrderByCreation.Value;
            }
        }

        /// <summary>
        /// Set only through SetFilterDetach; when true, detached leaf nodes are filtered out of the
        /// leaf view and submission rows with IsDetached equal to 1 are skipped.
        /// </summary>
        private bool _isFilterDetach = false;

        protected bool _syncApplicationFolderStructure = false;

        /// <summary>
        /// Guards the node group view lookups in Open and the inserts into AllSubmissions and
        /// Submissions done by the concurrent LoadSubmission tasks.
        /// </summary>
        protected object _lockObject = new object();

        /// <summary>
        /// Cache for SubmissionsOrderByCreation; HasValue becomes true after the first read.
        /// </summary>
        private NullableBool _submissionsOrderByCreation = new NullableBool();
        #endregion
        #region Constructors

        /// <summary>
        /// All collaborators arrive through property injection, so the instance is usable only
        /// after the container has filled its [Dependency] properties.
        /// </summary>
        public ApplicationFactory()
        {
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Sets sort keys and the leaf filter on the DataSet's default views; DataView.FindRows
        /// needs the view sorted on the same columns as the key values passed, so these sorts are
        /// set before any key lookup, such as the (submissionkey, parentkey) FindRows in Open.
        /// </summary>
        protected void InitializeDataSetApplication(DataSet ds)
        {
            ds.Tables["ectd_nodegroup"].DefaultView.Sort = "submissionkey,parentkey";
            ds.Tables["ectd_metadata"].DefaultView.Sort = "nodegroupkey";
            ds.Tables["ectd_foldernode"].DefaultView.Sort = "nodegroupkey,templatenodeid";
            ds.Tables["ectd_leafnodeAll"].DefaultView.Sort = "foldernodekey";
            // Deleted leaf nodes are always hidden; with detach filtering on, a leaf stays only
            // when isdetached is 0 or null, e.g. a row with isdeleted=0 and isdetached=1 is
            // dropped.
            var rowFilter = _isFilterDetach ? "isdeleted=0 and (isdetached = 0 or isdetached is null)" : "isdeleted=0";
            ds.Tables["ectd_leafnodeAll"].DefaultView.RowFilter = rowFilter ?? "";
            ds.Tables["velvovo_dmsrendition"].DefaultView.Sort = "dmsrenditionkey";
            ds.Tables["velvovo_dmsversion"].DefaultView.Sort = "dmsversionkey";
            ds.Tables["velvovo_dmsdocument"].DefaultView.Sort = "dmsdocumentkey";
            ds.Tables["ectd_comment"].DefaultView.Sort = "leafnodekey";
            ds.Tables["ectd_primary_nodegroup"].DefaultView.Sort = "submissionkey, templatekey";
            ds.Tables["ectd_editlock"].DefaultView.Sort = "submissionkey";
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Loads the whole application: submissionList, when given, limits by ID which submissions
        /// get loaded, openedFromPrimaryApplication is passed to every open call, and
        /// isIncludeDeleted reads deleted submission rows as well. Returns only after every
        /// submission and node group task has finished.
        /// </summary>
        public IEctdApplication Open(DataSet ds, bool openedFromPrimaryApplication = false, long[] submissionList = null, bool isIncludeDeleted = false)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Open Factory"))
            {
                // Must run first; the FindRows below and the leaf row filter depend on the views
                // prepared here.
                InitializeDataSetApplication(ds);

                _nodegroupTable = ds.Tables["ectd_nodegroup"];
                _nodegroupTable.DefaultView.Sort = "submissionkey,parentkey";

                // The first row is the application record; an empty ectd_application table throws
                // IndexOutOfRangeException here.
                var row = ds.Tables["ectd_application"].Rows[0];

                var app = GetEctdApplication();
                app.Data2Object(row);
                app.AllLeafs = ds.Tables["ectd_leafnodeAll"];
                app.ProcessList = ds.Tables["tbProcessLog"];
                app.Submissions = new SubmissionCollection();
                app.AllSubmissions = new SubmissionCollection();

                // The regional dictionaries come back from InitializeSubmissions already holding
                // the packages and open services it created; the ICH and ELNEREN dictionaries
                // start empty and are filled lazily in the loop below, keyed by version.
                IDictionary<string, IClientMefPackage> regionalMefPackages;
                IDictionary<string, VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage> ichMefPackages = new Dictionary<string, VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage>();
                IDictionary<string, VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage> elnerenMefPackages = new Dictionary<string, VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage>();

                IDictionary<string, IOpen> regionalOpenServices;
                IDictionary<string, VELTATIA.TRS.Common.ICH.Base.Interface.IOpen> ichOpenServices = new Dictionary<string, VELTATIA.TRS.Common.ICH.Base.Interface.IOpen>();
                IDictionary<string, VELTATIA.TRS.Common.ELNEREN.Base.Interface.IOpen> elnerenOpenServices = new Dictionary<string, VELTATIA.TRS.Common.ELNEREN.Base.Interface.IOpen>();

                var serviceHelper = ServiceHelper.Value;
                var loggedinUser = serviceHelper.LoginService.User;
                // Builds a submission object for every submission row with a known region plug-in
                // and returns the regional caches through the out parameters, so
                // FindRegionOpenService reuses them under the same Region_ and RegionalOpen_ keys.
                var loggedinSubmissions = InitializeSubmissions(app,
                    ds, openedFromPrimaryApplication, out regionalOpenServices, out regionalMefPackages, isIncludeDeleted);
                SubmissionCollection submissions;
                using (LogTimerFactory.DatabaseRunTimer(Log, "GetSubmissionsWithCombinedPrivilge"))
                {
                    // Deleted submissions are requested when the caller asks for them or when
                    // ordering is by creation.
                    var isGetDeletedSubmission = isIncludeDeleted || SubmissionsOrderByCreation;
                    submissions = GetGrantedSubmission.Value.GetSubmissionsWithCombinedPrivilge(loggedinUser, app, isGetDeletedSubmission,
                        loggedinSubmissions) as SubmissionCollection;
                }

                // One task per loaded submission; all run concurrently and share the open services
                // and _lockObject.
                var tasks = new List<Task>();
                var funcsToRunSerially = new List<Action>();

                // Column ordinals are taken once so the node group code can index rows by
                // position.
                int categoryColumnIndex = _nodegroupTable.Columns["TemplateCategory"].Ordinal;
                int submissionKeyColumnIndex = _nodegroupTable.Columns["SubmissionKey"].Ordinal;
                foreach (ISubmission submission in submissions)
                {
                    // With a null list every granted submission is loaded; otherwise only those
                    // whose ID is in the list, and skipped ones are logged with a four-digit
                    // sequence, e.g. sequence 7 logs as 0007.
                    if (submissionList != null)
                    {
                        var found = submissionList.Contains(submission.ID);
                        if (!found)
                        {
                            Log.Info($"Ignored load submission: {submission.SequenceNumber:0000}");
                            continue;
                        }
                    }
                     
                    var submissionId = submission.ID.ToString();
                    // Plug-ins are resolved here on the calling thread, so the cache dictionaries
                    // are only written here and never from the tasks.
                    IOpen regionOpenService = FindRegionOpenService(submission, regionalOpenServices, regionalMefPackages, out IClientMefPackage regionMefPackage);
                    VELTATIA.TRS.Common.ICH.Base.Interface.IOpen ichOpenService = FindIchOpenService(submission, ichOpenServices, ichMefPackages, out VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage ichMefPackage);
                    VELTATIA.TRS.Common.ELNEREN.Base.Interface.IOpen elnerenOpenService = FindElnerenOpenService(submission, elnerenOpenServices, elnerenMefPackages, out VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage elnerenMefPackage);
                    DataRowView[] submissionNodeGroupRows = null;
                    DataTable ectdNodegroup = ds.Tables["ectd_nodegroup"];
                    // Re-applies the same sort so FindRows matches on (submissionkey, parentkey).
                    ectdNodegroup.DefaultView.Sort = "submissionkey,parentkey";
                    // Looked up under _lockObject, the lock that the already running
                    // LoadSubmission tasks take when they insert into the submission lists.
                    lock (_lockObject)
                    {
                        // Returns the top-level node groups of this submission: rows whose
                        // submissionkey is the submission ID and whose parentkey is the root node
                        // group ID, e.g. key (12, 40) yields only the groups directly under root
                        // 40 of submission 12. FindRows returns an empty array when nothing
                        // matches.
                        submissionNodeGroupRows = ectdNodegroup.DefaultView.FindRows(new object[] { submission.ID, submission.RootNodeGroup.ID });
                        if (submissionNodeGroupRows != null && submissionNodeGroupRows.Length > 0)
                        {
                            // Sorting is skipped for empty results; otherwise the whole array,
                            // index 0 to Length - 1, is ordered in place before the groups are
                            // handed to the task.
                            new SortUtility().QuickSort(submissionNodeGroupRows, 0, submissionNodeGroupRows.Length - 1);
                        }
                    }
                    

                    #region Assign configuration to submission
                    // Configuration and templates of both packages are read unconditionally, so
                    // the regional and ICH packages both need to be found for the submission.
                    submission.RegionConfiguration = regionMefPackage.Configuration;
                    submission.IchConfiguration = ichMefPackage.Configuration;

                    submission.RegionalTemplate = regionMefPackage.EctdTemplate
                        .GetEctdTemplatesByCategory("REGIONAL", submission.RegionType, submission.RegionVersion).FirstOrDefault();
                    // The ICH template lookup takes its second argument from the object
                    // generator's SpecificICHTemplate setting for this region type and version,
                    // where the regional lookup uses the submission's RegionType; FirstOrDefault
                    // leaves a template null when none matches.
                    string version = this.ObjectGenerator.GetSpecificConfiguration("SpecificICHTemplate", submission.RegionType, submission.RegionVersion, "ICH");
                    submission.IchTemplate = ichMefPackage.EctdTemplate
                        .GetEctdTemplatesByCategory("ICH", version, submission.IchVersion).FirstOrDefault();
                    #endregion

                    // The ELNEREN package may be absent; in that case ElnerenConfiguration is left as it
                    // is.
                    if (elnerenMefPackage != null)
                    {
                        submission.ElnerenConfiguration = elnerenMefPackage.Configuration;
                    }

                    // The foreach variable is fresh per iteration, so each task captures its own
                    // submission; the cached open services are shared by every task with the same
                    // version.
                    tasks.Add(Task.Run(() => LoadSubmission(app, ds, submission, loggedinUser, openedFromPrimaryApplication, regionOpenService, ichOpenService, elnerenOpenService, categoryColumnIndex, submissionNodeGroupRows)));
                     
                }

                //Wait until above tasks are finished
                Task.WaitAll(tasks.ToArray());
                 
                //Dispose Dataset
                if (ds != null) ds.Dispose();
                 
                // Reached after the DataSet was disposed; if any load task threw, WaitAll raised
                // an AggregateException once all tasks ended, and neither the disposal nor this
                // return ran.
                return app;
            }
        }

        /// <summary>
        /// Lighter load for listing: it builds and orders submissions like Open but opens no node
        /// groups and sets no plug-in configuration or templates. hasLicense reports whether at
        /// least one regional package was found. Unlike Open, it does not sort the DataSet views or
        /// dispose the DataSet.
        /// </summary>
        public IEctdApplication LoadSimpleApp(DataSet ds, out bool hasLicense, bool openedFromPrimaryApplication = false, bool isIncludeDeleted = false)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Load Factory"))
            {
                var row = ds.Tables["ectd_application"].Rows[0];
                var app = GetEctdApplication();
                app.Data2Object(row);

                app.Submissions = new SubmissionCollection();
                app.AllSubmissions = new SubmissionCollection();
                IDictionary<string, IClientMefPackage> regionalMefPackages;
                IDictionary<string, IOpen> regionalOpenServices;

                var serviceHelper = ServiceHelper.Value;
                var loggedinUser = serviceHelper.LoginService.User;
                 
                var loggedinSubmissions = InitializeSubmissions(app,
                    ds, openedFromPrimaryApplication, out regionalOpenServices, out regionalMefPackages, isIncludeDeleted);

                // InitializeSubmissions caches a null package when a region version has none, so
                // only entries with a non-null package count; e.g. {Region_A_1: package,
                // Region_B_2: null} gives true, while only null entries give false.
                hasLicense = regionalMefPackages != null && regionalMefPackages.Any(r => !string.IsNullOrEmpty(r.Key) && r.Value != null);
                SubmissionCollection submissions;
                using (LogTimerFactory.DatabaseRunTimer(Log, "GetSubmissionsWithCombinedPrivilge"))
                {
                    var isGetDeletedSubmission = isIncludeDeleted || SubmissionsOrderByCreation;
                    submissions = GetGrantedSubmission.Value.GetSubmissionsWithCombinedPrivilge(
                        loggedinUser, app, isGetDeletedSubmission, loggedinSubmissions) as SubmissionCollection;
                }
                
                var tasks = new List<Task>();  
                foreach (ISubmission submission in submissions)
                {  
                    // No node groups are opened, and isIncludedDeletedSubmission is true, so every
                    // granted submission goes into both lists whatever its FullAccessView
                    // privilege.
                    tasks.Add(Task.Run(() => LoadSubmission(app, ds, submission, loggedinUser, openedFromPrimaryApplication, regionalOpenService: null, ichOpenService: null, elnerenOpenService: null, categoryColumnIndex: -1, submissionNodeGroupRows: new DataRowView[0], isOpenNodeGroup: false, isIncludedDeletedSubmission: true)));
                }

                //Wait until above tasks are finished
                Task.WaitAll(tasks.ToArray()); 
                return app;
            }
        }

        /// <summary>
        /// Runs on a pool thread per submission: opens its node groups in parallel when
        /// isOpenNodeGroup is set, then inserts the submission into the ordered lists. The
        /// collections are shared by all such tasks, so every insert happens under _lockObject.
        /// </summary>
        private void LoadSubmission(IEctdApplication app, DataSet ds,
            ISubmission submission, 
            IUser loggedinUser,
            bool openedFromPrimaryApplication,
            IOpen regionalOpenService,
            VELTATIA.TRS.Common.ICH.Base.Interface.IOpen ichOpenService,
            VELTATIA.TRS.Common.ELNEREN.Base.Interface.IOpen elnerenOpenService,
            int categoryColumnIndex,
            DataRowView[] submissionNodeGroupRows,
            bool isOpenNodeGroup = true,
            bool isIncludedDeletedSubmission = false)
        {
            // Casts the application's collections to the concrete type to get IndexOf and Insert.
            SubmissionCollection allSubmissions = app.AllSubmissions as SubmissionCollection;
            SubmissionCollection loggedInUserSubmissions = app.Submissions as SubmissionCollection;

            //Load c0,m1,m2,m5
            if (isOpenNodeGroup)
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "Load Submission: " + submission.Name))
                {
                    // One nested task per top-level node group; each passes its row to the
                    // matching open service.
                    List<Task> tasks = new List<Task>();
                    int submissionKeyColumnIndex = _nodegroupTable.Columns["SubmissionKey"].Ordinal;
                    for (int j = 0; j < submissionNodeGroupRows.Count(); j++)
                    {
                        DataRowView rowNG = submissionNodeGroupRows[j];
                        tasks.Add(Task.Run(() => LoadNodeGroup(submission, ds, regionalOpenService, elnerenOpenService, ichOpenService,
                                             rowNG, categoryColumnIndex, openedFromPrimaryApplication, submissionKeyColumnIndex)));
                    }

                    //Wait until above tasks are finished
                    Task.WaitAll(tasks.ToArray());

                    // Called only after every node group task has finished, so RefreshRelation
                    // sees all opened groups.
                    submission.RootNodeGroup.RefreshRelation();
                }
            }
             
            // System users always count as having full access; other users need the FullAccessView
            // privilege for the submission to appear in Submissions.
            var hasFullAccess = true;
            
            if (!loggedinUser.IsSystem)
            {
                //1 for Full access View
                if (!submission.Privileges.GetPrivilege(AccessPrivileges.FullAccessView))
                {
                    hasFullAccess = false;
                }
            }

            // Insertion keeps each list ascending however the tasks finish: the submission goes
            // before the first one with a larger key, or at the end. By sequence number, list
            // 0000, 0002, 0005 and new 0003 finds 0005 at index 2 and becomes 0000, 0002, 0003,
            // 0005; an equal number lands after the existing one.
            Action<SubmissionCollection, ISubmission> OrderSubmission = (collection, sub) =>
            {
                ISubmission nextSubmission = null;
                if (SubmissionsOrderByCreation)
                    nextSubmission = collection.Cast<ISubmission>().FirstOrDefault(x => x.DataModel.SubmissionKey > sub.DataModel.SubmissionKey);
                else
                    nextSubmission = collection.Cast<ISubmission>().FirstOrDefault(x => x.DataModel.SequenceNumber > sub.DataModel.SequenceNumber);
                
                if (nextSubmission == null)
                {
                    collection.Add(sub);
                }
                else
                {
                    var nextSubmissionIndex = collection.IndexOf(nextSubmission);
                    collection.Insert(nextSubmissionIndex > 0 ? nextSubmissionIndex : 0, sub);
                }
            };

            // Both inserts happen under one lock, so the scan for the next submission and the
            // Insert cannot interleave with another task's insert.
            lock (_lockObject)
            {  
                OrderSubmission(allSubmissions, submission);

                // AllSubmissions always receives the submission; Submissions only when the user
                // has full access or the caller forces inclusion, as LoadSimpleApp does.
                if (hasFullAccess || isIncludedDeletedSubmission)
                {
                    OrderSubmission(loggedInUserSubmissions, submission);
                }
            }
        }

        /// <summary>
        /// Opens one top-level node group by its TemplateCategory: ICH groups through the ICH
        /// service together with the submission's ELNEREN groups, REGIONAL groups through the
        /// regional service, and any other category is ignored here.
        /// </summary>
        private void LoadNodeGroup(ISubmission submission,
            DataSet ds,
            IOpen regionalOpenService,
            VELTATIA.TRS.Common.ELNEREN.Base.Interface.IOpen elnerenOpenService,
            VELTATIA.TRS.Common.ICH.Base.Interface.IOpen ichOpenService,
            DataRowView rowNG,
            int categoryColumnIndex,
            bool openedFromPrimaryApplication,
            int submissionKeyColumnIndex)
        {
            // ELNEREN node groups are opened under the ICH node group, so they are loaded only when an
            // ICH group is present and an ELNEREN service exists.
            if (rowNG[categoryColumnIndex].ToString() == "ICH")
            {
                // The root node group is passed as parent; the returned ICH node is then passed as
                // parent for the ELNEREN groups below.
                var ichNode = ichOpenService.OpenNodeGroup(submission.RootNodeGroup, submission, ds, rowNG.Row, openedFromPrimaryApplication);
                // FindElnerenOpenService yields null when no ELNEREN package exists for the
                // version, and then the ELNEREN groups are not opened.
                if (elnerenOpenService != null)
                {
                    var submissionId = submission.ID.ToString();
                    // This scans the whole node group table for ELNEREN rows of this submission,
                    // independent of the sorted view.
                    var elnerenRows = _nodegroupTable.Rows.Cast<DataRow>().ToList().Where(item => item[submissionKeyColumnIndex].ToString() == submissionId && item[categoryColumnIndex].ToString() == "ELNEREN").ToArray();
                    // Rows match when the SubmissionKey column and the submission ID are equal as
                    // strings, e.g. key 12 matches ID 12; the matching rows are opened one by one
                    // on this task.
                    for (int k = 0; k < elnerenRows.Count(); k++)
                    {
                        DataRow elnerenRow = elnerenRows[k];
                        elnerenOpenService.OpenNodeGroup(ichNode, submission, ds,
                            elnerenRow, openedFromPrimaryApplication);
                    }
                }
            }
            else if (rowNG[categoryColumnIndex].ToString() == "REGIONAL")
            {
                // Regional groups get the root node group as parent.
                regionalOpenService.OpenNodeGroup(submission.RootNodeGroup, submission, ds,
                    rowNG.Row, openedFromPrimaryApplication);
            }
        }

        /// <summary>
        /// Convenience overload that delegates to Open with every optional argument at its default.
        /// </summary>
        public IEctdApplication Open(DataSet ds, IEctdApplication eApp)
        {
            return this.Open(ds);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the regional open service for the submission's region type and version, caching
        /// the package under Region_{type}_{version} and the service under
        /// RegionalOpen_{type}_{version}. These keys match the ones InitializeSubmissions writes,
        /// so its entries are reused; the package comes back through regionMefPackage for
        /// configuration and templates.
        /// </summary>
        private IOpen FindRegionOpenService(ISubmission submission, IDictionary<string, IOpen> regionalOpenServices, IDictionary<string, IClientMefPackage> regionMefPackages, out IClientMefPackage regionMefPackage)
        {
            IOpen regionOpenService;
            var regionInfo = $"Region_{submission.RegionType}_{submission.RegionVersion}";
            // A package that could not be found is cached as null too, so the lookup is not
            // repeated for that key.
            if (!regionMefPackages.TryGetValue(regionInfo, out regionMefPackage))
            {
                regionMefPackage = FindRegionMefPackage(submission.RegionType, submission.RegionVersion);
                regionMefPackages.Add(regionInfo, regionMefPackage);
            }

            var regionalOpenKey = $"RegionalOpen_{submission.RegionType}_{submission.RegionVersion}";
          
            if (!regionalOpenServices.TryGetValue(regionalOpenKey, out regionOpenService))
            {
                regionOpenService = regionMefPackage.EctdRegionDtd.Open();
                regionalOpenServices.Add(regionalOpenKey, regionOpenService);
            }

            return regionOpenService;
        }

        /// <summary>
        /// One ICH package and open service per IchVersion, keyed ICH_{version} and
        /// IchOpen_{version}; the same service instance is shared by every submission and task with
        /// that version.
        /// </summary>
        private VELTATIA.TRS.Common.ICH.Base.Interface.IOpen FindIchOpenService(ISubmission submission, IDictionary<string, VELTATIA.TRS.Common.ICH.Base.Interface.IOpen> ichOpenServices, IDictionary<string, VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage> ichMefPackages, out VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage clientIchMefPackage)
        {
            VELTATIA.TRS.Common.ICH.Base.Interface.IOpen ichOpenService;
            var ichInfo = $"ICH_{submission.IchVersion}";
            if (!ichMefPackages.TryGetValue(ichInfo, out clientIchMefPackage))
            {
                clientIchMefPackage = FindIchMefPackage(submission.IchVersion);
                ichMefPackages.Add(ichInfo, clientIchMefPackage);
            }

            var ichOpenKey = $"IchOpen_{submission.IchVersion}";
            if (!ichOpenServices.TryGetValue(ichOpenKey, out ichOpenService))
            {
                //Add IchOpen as shared object
                ichOpenService = clientIchMefPackage.EctdIchDtd.Open();
                ichOpenServices.Add(ichOpenKey, ichOpenService);
            }

            return ichOpenService;
        }

        /// <summary>
        /// Resolves the ELNEREN package and open service, keyed ELNEREN_{version} and
        /// ElnerenOpen_{version}. Unlike the other lookups it may write the version onto the
        /// submission, and it returns null when no package is found.
        /// </summary>
        private VELTATIA.TRS.Common.ELNEREN.Base.Interface.IOpen FindElnerenOpenService(ISubmission submission, IDictionary<string, VELTATIA.TRS.Common.ELNEREN.Base.Interface.IOpen> elnerenOpenServices, IDictionary<string, VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage> elnerenMefPackages, out VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage clientElnerenMefPackage)
        {
            VELTATIA.TRS.Common.ELNEREN.Base.Interface.IOpen elnerenOpenService;
            var elnerenVersion = submission.ElnerenVersion;
            if (string.IsNullOrWhiteSpace(elnerenVersion))
            {
                // With no stored ELNEREN version, the first DTD not marked out of date is used, and
                // that version is written back onto the submission.
                elnerenVersion = TrsApplication.Value.ElnerenDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.ElnerenDTDVersion;
                submission.ElnerenVersion = elnerenVersion;
            }

            var elnerenInfo = $"ELNEREN_{elnerenVersion}";
            if (!elnerenMefPackages.TryGetValue(elnerenInfo, out clientElnerenMefPackage))
            {
                clientElnerenMefPackage = FindElnerenMefPackage(elnerenVersion);
                elnerenMefPackages.Add(elnerenInfo, clientElnerenMefPackage);
            }

            var elnerenOpenKey = $"ElnerenOpen_{elnerenVersion}";

            if (!elnerenOpenServices.TryGetValue(elnerenOpenKey, out elnerenOpenService))
            {
                //Add elnerenOpen as shared object
                elnerenOpenService = clientElnerenMefPackage?.EctdElnerenDtd.Open();
                elnerenOpenServices.Add(elnerenOpenKey, elnerenOpenService);
            }

            return elnerenOpenService;
        }

        /// <summary>
        /// Reads the application's submission rows from the repository by application ID and builds
        /// a submission object per row with a known region plug-in, each OpenSubmission call also
        /// receiving ds. The objects are opened in parallel into a ConcurrentBag, so the returned
        /// order is unspecified; the regional caches come back through the out parameters.
        /// </summary>
        public SubmissionCollection InitializeSubmissions(IEctdApplication app, DataSet ds, bool openedFromPrimaryApplication, out IDictionary<string, IOpen> regionalOpenServices, out IDictionary<string, IClientMefPackage> regionMefPackages, bool isIncludeDeleted = false)
        {
            var subCol = new SubmissionCollection(); 
            // isIncludeDeleted picks the repository query that also returns deleted submissions.
            var submissionList = isIncludeDeleted ? GetDBSubmissionRepository.Value.GetSubmissionByApplicationIncludeDeleted(app.ID) : GetDBSubmissionRepository.Value.GetSubmissionByApllicationkey(app.ID);
            regionalOpenServices = new Dictionary<string, IOpen>();
            regionMefPackages = new Dictionary<string, IClientMefPackage>();
            DataTable tbSub = submissionList.Tables[0];

            var tasks = new List<Task>();
            
            ConcurrentBag<ISubmission> submissionList2 = new ConcurrentBag<ISubmission>();
            // With no rows the out dictionaries are already assigned, though empty, before
            // returning.
            if (tbSub.Rows.Count == 0) return subCol;

            foreach (DataRow row in tbSub.Rows)
            {
                if(_isFilterDetach)
                {
                    // A DBNull IsDetached counts as attached; only the value 1 skips the row, e.g.
                    // 0 or null keep it.
                    var isDetach = row["IsDetached"] != DBNull.Value && Convert.ToInt64(row["IsDetached"]) == 1;
                    if (isDetach)
                    {
                        continue;
                    }
                    }
                // Uses and fills the shared package cache; a null package, from missing region
                // values or an unknown version, skips the row.
                var regionMefPackage = FindRegionMefPackage(row, out string region, out string regionVersion, regionMefPackages);
                if (regionMefPackage == null)
                {
                    continue;
                }
                var regionalOpenKey = $"RegionalOpen_{region}_{regionVersion}";
                // Open services are created here on the calling thread, so the tasks below only
                // use the captured service and never touch the dictionaries.
                if (!regionalOpenServices.TryGetValue(regionalOpenKey, out IOpen regionalOpenService))
                {
                    regionalOpenService = regionMefPackage.EctdRegionDtd.Open();
                    regionalOpenServices.Add(regionalOpenKey, regionalOpenService);
                }
                
                tasks.Add(Task.Run(() => 
                {
                    // With isIncludeDeleted true the flag passed is true; otherwise it is
                    // openedFromPrimaryApplication. A null result is dropped.
                    ISubmission submission = regionalOpenService.OpenSubmission(ds, row, app, isIncludeDeleted ? isIncludeDeleted : openedFromPrimaryApplication);
                    if (submission != null)
                    {
                        submissionList2.Add(submission);
                    }
                }));
            }

            //Wait until above tasks are finished
            Task.WaitAll(tasks.ToArray());
            // Copied after all tasks have ended; the bag's enumeration order decides the order in
            // subCol.
            foreach (ISubmission submission in submissionList2)
            {
                subCol.Add(submission);
            }
            return subCol;
        }

        /// <summary>
        /// Serial variant: builds a submission object per repository row of the application and
        /// disposes ds before returning, so the caller must not use ds afterwards. Its service
        /// cache is local, keyed {type}_{version}, and cleared at the end.
        /// </summary>
        public SubmissionCollection GetAllSubmission(IEctdApplication app, DataSet ds, bool openedFromPrimaryApplication)
        {
            var subCol = new SubmissionCollection();

            var submissionList = GetDBSubmissionRepository.Value.GetSubmissionByApllicationkey(app.ID);
            var regionalOpenServices = new Dictionary<string, IOpen>();
            foreach (DataRow row in submissionList?.Tables[0].Rows)
            {
                if(_isFilterDetach)
                {
                    var isDetach = row["IsDetached"] != DBNull.Value && Convert.ToInt64(row["IsDetached"]) == 1;
                    if (isDetach)
                    {
                        continue;
                    }
                }

                var region = row["RegionType"] == DBNull.Value ? "" : row["RegionType"].ToString();
                var regionVersion = row["RegionVersion"] == DBNull.Value ? "" : row["RegionVersion"].ToString();
                // Rows missing either RegionType or RegionVersion are logged and skipped.
                if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(regionVersion))
                {
                    Log.Error($"Target region [{region} - {regionVersion}] does not found!");
                    continue;
                }

                IOpen regionalOpenService = null;
                var regionInfo = $"{region}_{regionVersion}";
                if (!regionalOpenServices.ContainsKey(regionInfo))
                {
                    // A missing package is not cached here, so every row of that region version
                    // repeats the lookup and the error log.
                    var regionMefPackage = FindRegionMefPackage(region, regionVersion);
                    if (regionMefPackage == null)
                    {
                        Log.Error($"MEF package is not found: {region} - {regionVersion}.");
                        continue;
                    }
                    regionalOpenServices.Add(regionInfo, regionMefPackage.EctdRegionDtd.Open());
                }

                regionalOpenService = regionalOpenServices[regionInfo];
                // Every opened submission is added as returned, in the repository's row order.
                var submission = regionalOpenService.OpenSubmission(ds, row, app, openedFromPrimaryApplication);
                subCol.Add(submission);
            }

            regionalOpenServices.Clear();
            regionalOpenServices = null;
            if (ds != null) ds.Dispose();
            return subCol;
        }

        /// <summary>
        /// Parallel variant of GetAllSubmission: one task per submission row, each running
        /// LoadSubmissionInformation against a shared cache and result collection. The result order
        /// follows task completion, and ds is disposed after all tasks finish.
        /// </summary>
        public SubmissionCollection GetAllIncrementallySubmission(IEctdApplication app, DataSet ds, bool openedFromPrimaryApplication)
        {
            var subCol = new SubmissionCollection();

            var submissionList = GetDBSubmissionRepository.Value.GetSubmissionByApllicationkey(app.ID);
            var regionalOpenServices = new Dictionary<string, IOpen>();

            var tasks = new List<Task>();

            foreach (DataRow row in (submissionList?.Tables[0].Rows))
            {
                // Each task captures its own row from the foreach variable; subCol and
                // regionalOpenServices are shared and locked inside LoadSubmissionInformation.
                tasks.Add(Task.Run(() => LoadSubmissionInformation(row, subCol, regionalOpenServices, ds, openedFromPrimaryApplication, app)));
            }
            Task.WaitAll(tasks.ToArray());

            regionalOpenServices.Clear();
            regionalOpenServices = null;
            if (ds != null) ds.Dispose();
            return subCol;
        }

        /// <summary>
        /// Opens one submission row and appends it to subCol; several calls run concurrently from
        /// GetAllIncrementallySubmission and share the dictionary and collection. It returns
        /// without adding when the row is detached with filtering on, lacks region values, or has
        /// no package.
        /// </summary>
        public void LoadSubmissionInformation(DataRow row, SubmissionCollection subCol, Dictionary<string, IOpen> regionalOpenServices, DataSet ds, bool openedFromPrimaryApplication, IEctdApplication app)
        {

            if(_isFilterDetach)
            {
                var isDetach = row["IsDetached"] != DBNull.Value && Convert.ToInt64(row["IsDetached"]) == 1;
                if (isDetach)
                {
                    return;
                }
            }

            var region = row["RegionType"] == DBNull.Value ? "" : row["RegionType"].ToString();
            var regionVersion = row["RegionVersion"] == DBNull.Value ? "" : row["RegionVersion"].ToString();
            if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(regionVersion))
            {
                Log.Error($"Target region [{region} - {regionVersion}] does not found!");
                return;
            }

            IOpen regionalOpenService = null;
            var regionInfo = $"{region}_{regionVersion}";
            // The check, the package lookup and the Add happen under one lock, so concurrent rows
            // of the same region version create a single open service.
            lock (regionalOpenServices)
            {
                if (!regionalOpenServices.ContainsKey(regionInfo))
                {
                    var regionMefPackage = FindRegionMefPackage(region, regionVersion);
                    if (regionMefPackage == null)
                    {
                        Log.Error($"MEF package is not found: {region} - {regionVersion}.");
                        return;
                    }
                    regionalOpenServices.Add(regionInfo, regionMefPackage.EctdRegionDtd.Open());
                }

                regionalOpenService = regionalOpenServices[regionInfo];
            }

            // OpenSubmission runs outside the locks, so rows are opened in parallel; only the Add
            // into subCol is serialized.
            var submission = regionalOpenService.OpenSubmission(ds, row, app, openedFromPrimaryApplication);
            lock (subCol)
            {
                subCol.Add(submission);
            }
        }

        /// <summary>
        /// Reads region type and version from a submission row; empty or DBNull values log an error
        /// and return null without a package lookup.
        /// </summary>
        public IClientMefPackage FindRegionMefPackage(DataRow row)
        {
            var region = row["RegionType"] == DBNull.Value ? "" : row["RegionType"].ToString();
            var regionVersion = row["RegionVersion"] == DBNull.Value ? "" : row["RegionVersion"].ToString();
            if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(regionVersion))
            {
                Log.Error($"Target region [{region} - {regionVersion}] does not found!");
                return null;
            }
            return FindRegionMefPackage(region, regionVersion);
        }

        /// <summary>
        /// Same row check, plus the Region_{type}_{version} cache shared with
        /// FindRegionOpenService; the parsed values come back through region and regionVersion even
        /// when null is returned.
        /// </summary>
        public IClientMefPackage FindRegionMefPackage(DataRow row, out string region, out string regionVersion, IDictionary<string, IClientMefPackage> regionMefPackages)
        {
            region = row["RegionType"] == DBNull.Value ? "" : row["RegionType"].ToString();
            regionVersion = row["RegionVersion"] == DBNull.Value ? "" : row["RegionVersion"].ToString();
            if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(regionVersion))
            {
                Log.Error($"Target region [{region} - {regionVersion}] does not found!");
                return null;
            }

            var regionInfo = $"Region_{region}_{regionVersion}";
            if (!regionMefPackages.TryGetValue(regionInfo, out IClientMefPackage regionMefPackage))
            {
                regionMefPackage = FindRegionMefPackage(region, regionVersion);
                regionMefPackages.Add(regionInfo, regionMefPackage);
            }
            return regionMefPackage;
        }

        /// <summary>
        /// Package lookups go through TrsApplication; a result that is null or not a regional
        /// IClientMefPackage is logged and returned as null.
        /// </summary>
        public IClientMefPackage FindRegionMefPackage(string region, string regionVersion)
        {
            var package = TrsApplication.Value.FindRegionMefPackage(region, regionVersion) as IClientMefPackage;
            if (package == null)
            {
                Log.Error($"Target region MEF package [{region} - {regionVersion}] does not found!");
            }
            return package;
        }

        /// <summary>
        /// Same as the regional lookup, for ICH packages by version.
        /// </summary>
        public VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage FindIchMefPackage(string version)
        {
            var package = TrsApplication.Value.FindIchMefPackage(version) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
            if (package == null)
            {
                Log.Error($"Target ICH MEF package [{version}] does not found!");
            }
            return package;
        }

        /// <summary>
        /// Same pattern for ELNEREN packages; a null result makes FindElnerenOpenService cache a
        /// null service.
        /// </summary>
        public VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage FindElnerenMefPackage(string version)
        {
            var package = TrsApplication.Value.FindElnerenMefPackage(version) as VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage;
            if (package == null)
            {
                Log.Error($"Target ELNEREN MEF package [{version}] does not found!");
            }
            return package;
        }

        /// <summary>
        /// Affects later loads only: InitializeDataSetApplication reads the flag when setting the
        /// leaf filter, and the submission row loops read it per row.
        /// </summary>
        public void SetFilterDetach(bool isFilterDetach)
        {
            _isFilterDetach = isFilterDetach;
        }

        #endregion

        /// <summary>
        /// One static logger for all instances, named after the declaring type; the timers wrapping
        /// Open and LoadSimpleApp log through it.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
