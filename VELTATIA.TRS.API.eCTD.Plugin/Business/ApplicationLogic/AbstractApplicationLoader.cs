/*
 * Loads an eCTD application and its submissions, using a cached copy from the application
 * controller when that copy is still current. When the loader is built with an application object,
 * Unity calls Inittialize after it injects the dependency properties. Inittialize resolves the
 * application ID and either reuses the controller's cached application, refreshing its data models
 * from the database, or closes that application. Open then creates the application if none is set
 * and collects its submissions. It clears both submission collections and refills them from
 * parallel tasks, each of which fills a submission's missing region, ICH and ELNEREN settings and
 * adds it under a shared lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using Unity;
using VELTATIA.TRS.Common.Security.Interface;
using System.Collections;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using EctdApplication = VELTATIA.TRS.Common.Data.Domain.EctdApplication;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationLogic
{
    public class AbstractApplicationLoader : IApplicationLoader, IDisposable
    {
        /// <summary>
        /// Each of these fields caches the object returned by its factory delegate on first use
        /// through the matching property below; while the delegate is unset the property returns
        /// null.
        /// </summary>
        private ApplicationController _applicationController;
        private IServiceHelper _serviceHelper;
        private ApplicationFactory _applicationFactory;
        private IDBApplicationRepository _dbApplicationRepository;
        private IDBSubmissionRepository _dbSubmissionRepository;
        private IObjectGenerator _objectGenerator;

        /// <summary>
        /// Starts at -100 and is pre-decremented by GetNextTemporaryFolderID, so successive calls
        /// return -101, -102 and so on, always negative.
        /// </summary>
        private long _tempFolderID = -100;
        /// <summary>
        /// Set only by Inittialize, so it stays 0 for a loader built with the parameterless
        /// constructor.
        /// </summary>
        private long _openCommentStatusKey;

        protected IEctdApplication _app = null;
        protected long _appid;

        protected object _appObject = null;
        /// <summary>
        /// 0 from the parameterless constructor and 1 from the appObject constructor; Inittialize
        /// does nothing unless it is 1.
        /// </summary>
        protected long _injectMethod = 0;
        protected OpenFlag _flags;
        /// <summary>
        /// Passed to ApplicationFactory.SetFilterDetach in Open, only when the application had no
        /// submissions loaded.
        /// </summary>
        protected bool bzr;

        #region Dependency
        /// <summary>
        /// Unity sets these properties; the protected wrappers call each delegate at most once
        /// while it keeps returning a non-null object.
        /// </summary>
        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Interface.IComment> CreateComment { get; set; }

        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }

        [Dependency]
        public Func<ApplicationController> GetApplicationController { get; set; }

        protected ApplicationController ApplicationController
        {
            get
            {
                if (_applicationController == null
                    && GetApplicationController != null)
                {
                    _applicationController = GetApplicationController();
                }
                return _applicationController;
            }
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        [Dependency]
        public Func<IGrantedSubmission> CreateGrantedSubmissionNoParam { get; set; }

        [Dependency]
        public Func<ApplicationFactory> CreateApplicationFactory { get; set; }

        public ApplicationFactory ApplicationFactory
        {
            get
            {
                if (_applicationFactory == null
                    && CreateApplicationFactory != null)
                {
                    _applicationFactory = CreateApplicationFactory();
                }
                return _applicationFactory;
            }
        }

        [Dependency]
        public Func<IEctdApplication> CreateEctdApplication { get; set; }

        [Dependency]
        public Func<IDBApplicationRepository> GetIDBApplicationRepository { get; set; }

        protected IDBApplicationRepository DBApplicationRepository
        {
            get
            {
                if (_dbApplicationRepository == null && GetIDBApplicationRepository != null)
                {
                    _dbApplicationRepository = GetIDBApplicationRepository();
                }
                return _dbApplicationRepository;
            }
        }
        [Dependency]
        public Func<IDBSubmissionRepository> GetDBSubmissionRepository { get; set; }

        protected IDBSubmissionRepository DBSubmissionRepository
        {
            get
            {
                if (_dbSubmissionRepository == null && GetDBSubmissionRepository != null)
                {
                    _dbSubmissionRepository = GetDBSubmissionRepository();
                }
                return _dbSubmissionRepository;
            }
        }

        [Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }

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

        /// <summary>
        /// Null until Inittialize or Open assigns it.
        /// </summary>
        public IEctdApplication EctdApplication
        {
            get { return _app; }
        }

        public AbstractApplicationLoader()
        {
            _injectMethod = 0;
        }

        /// <summary>
        /// this() first sets _injectMethod to 0; the body then switches it to 1 so that Inittialize
        /// runs its logic.
        /// </summary>
        public AbstractApplicationLoader(object appObject, OpenFlag flag)
            : this()
        {
            _injectMethod = 1;
            _appObject = appObject;
            _flags = flag;
        }

        /// <summary>
        /// Unity calls this after constructing the object and injecting its properties, so the
        /// dependency properties are available here.
        /// </summary>
        [InjectionMethod]
        public void Inittialize()
        {
            if (_injectMethod == 1)
            {
                _appid = ApplicationController.GetAppID(_appObject);
                _openCommentStatusKey = CreateComment().GetOpenCommmentStatusKey();

                // The cached application is reused only if it has the same ID and its in-memory
                // submission count equals the count from the database; for example, a cached
                // application holding 3 submissions while the database reports 4 is closed and not
                // reused.
                bool isMatch = ApplicationController.EctdApplicationObject != null
                            && ApplicationController.EctdApplicationObject.ID == _appid
                            && ApplicationController.EctdApplicationObject.Submissions.Count
                            == ApplicationController.GetNumOfSubmission(_appid);
                if (!isMatch)
                {
                    ApplicationController.CloseApplication();
                }

                if (isMatch)
                {
                    _app = ApplicationController.EctdApplicationObject;
                    // The application's DataModel is refreshed from the database.
                    _app.DataModel = GetEctdApplication(_app.ID);

                    // Submission rows for the whole application are read in one query and matched
                    // per submission with a SubmissionKey filter; a submission with no matching
                    // row keeps its previous DataModel.
                    var allSubsmissions = GetAllSubmissionsbyApplication(_app.ID);
                    foreach (ISubmission sub in _app.Submissions)
                    {
                        var filterText = string.Format(@"{0} = {1}", "SubmissionKey", sub.ID);
                        var rows = allSubsmissions.Tables[0].Select(filterText);
                        var row = rows.FirstOrDefault();
                        if (row != null)
                        {
                            sub.DataModel = sub.Data2Object(row);
                        }
                    }
                }
                else if (_appObject is IEctdApplication)
                {
                    _app = _appObject as IEctdApplication;
                }
            }
        }

        /// <summary>
        /// Open relies on _app or _appid being set first, which only happens through Inittialize.
        /// </summary>
        public virtual void Open()
        {
            if (_app == null)
            {
                _app = CreateEctdApplication();
                _app.DataModel = GetEctdApplication(_appid);
                _app.Submissions = new SubmissionCollection();
            }

            ICollection colSub;
            // Submissions already in memory are reordered by a SortedList keyed by ID or by
            // SequenceNumber; the indexer overwrites on an equal key, so two submissions with the
            // same key leave only the later one.
            if (_app.Submissions.Count > 0)
            {
                SortedList submissions = new SortedList();
                foreach (ISubmission submission in _app.Submissions)
                {
                    if (CreateApplicationFactory().SubmissionsOrderByCreation)
                    {
                        submissions[submission.ID] = submission;
                    }
                    else
                    {
                        submissions[submission.SequenceNumber] = submission;
                    }
                }

                colSub = submissions.Values;
            }
            else
            {
                // With no submissions in memory, they are fetched from the factory and then
                // narrowed to those the logged-in user may see under the combined privileges.
                ApplicationFactory.SetFilterDetach(bzr);
                var submissions = ApplicationFactory.GetAllIncrementallySubmission(_app, null, false);
                colSub = CreateGrantedSubmissionNoParam()
                    .GetSubmissionsWithCombinedPrivilge(
                        ServiceHelper.LoginService.User,
                        _app,
                        ApplicationFactory.SubmissionsOrderByCreation,
                        submissions);
            }

            // colSub comes from the SortedList or the privilege call, not from _app.Submissions,
            // so clearing here does not empty the list being loaded.
            _app.Submissions.Clear();
            _app.AllSubmissions = new SubmissionCollection();

            var tasks = new List<Task>();
            var safeLock = new object();

            // Each submission is loaded on its own task, so the order in which submissions land in
            // the collections is the order the tasks finish, not the sorted order of colSub.
            foreach (ISubmission submission in colSub)
            {
                tasks.Add(Task.Run(() =>
                {
                    LoadSubmissionInformation(submission, safeLock);
                }));
            }

            // Blocks until every task finishes; an exception in any task surfaces here wrapped in
            // an AggregateException.
            Task.WaitAll(tasks.ToArray());
        }

        public virtual void OnThreadStart()
        {
        }

        public virtual long GetNextTemporaryFolderID()
        {
            return --_tempFolderID;
        }

        public virtual long GetOpenCommmentStatusKey()
        {
            return _openCommentStatusKey;
        }

        /// <summary>
        /// Called by both Inittialize and Open to read the application's data model from the
        /// repository.
        /// </summary>
        public virtual EctdApplication GetEctdApplication(long appID)
        {
            return DBApplicationRepository.Find(appID);
        }

        public virtual DataSet GetAllSubmissionsbyApplication(long appID)
        {
            return DBSubmissionRepository.GetAllSubmissionsbyApplication(appID);
        }

        public virtual void Dispose()
        {
            _app = null;
            CreateComment = null;
            TrsApplication = null;
            GetApplicationController = null;
            GetServiceHelper = null;
            CreateGrantedSubmissionNoParam = null;
            CreateApplicationFactory = null;
            CreateEctdApplication = null;
        }

        /// <summary>
        /// Gives the target table a single-column primary key when it has none, so that Merge
        /// matches rows by that key and updates them instead of appending duplicates; with no such
        /// table or a null key name the merge proceeds without a key.
        /// </summary>
        protected static void MergeDataSet(DataSet target, DataSet source, string tablename, string primarykey)
        {
            var tb = target.Tables[tablename];
            if (tb != null)
            {
                if (tb.PrimaryKey == null || tb.PrimaryKey.Length == 0)
                {
                    if (primarykey != null)
                    {
                        tb.PrimaryKey = new DataColumn[] { tb.Columns[primarykey] };
                    }
                }
            }

            target.Merge(source);
        }

        /// <summary>
        /// Runs on thread-pool tasks started by Open; only settings that are still null are loaded,
        /// so submissions reused from the cache skip the package lookups.
        /// </summary>
        private void LoadSubmissionInformation(ISubmission submission, object safeLock)
        {
            if (submission.RegionConfiguration == null)
            {
                var package = ApplicationFactory.FindRegionMefPackage(submission.RegionType, submission.RegionVersion);
                submission.RegionConfiguration = package.Configuration;
                submission.RegionalTemplate =
                    package.EctdTemplate.GetEctdTemplatesByCategory("REGIONAL", submission.RegionType, submission.RegionVersion).FirstOrDefault();
            }

            if (submission.IchConfiguration == null)
            {
                var package = ApplicationFactory.FindIchMefPackage(submission.IchVersion);
                submission.IchConfiguration = package.Configuration;
                // The ICH template lookup uses the value returned by this specific-configuration
                // call in the position where the regional lookup uses RegionType.
                var RegionVersion = ObjectGenerator.GetSpecificConfiguration("SpecificICHTemplate", submission.RegionType, submission.RegionVersion, "ICH");
                submission.IchTemplate =
                    package.EctdTemplate.GetEctdTemplatesByCategory("ICH", RegionVersion, submission.IchVersion).FirstOrDefault();
            }

            if (submission.ElnerenConfiguration == null)
            {
                var version = submission.ElnerenVersion;
                // With no ELNEREN version on the submission, the first DTD not marked out of date is
                // used. If there is none, the version is null.
                if (string.IsNullOrWhiteSpace(version))
                {
                    version = TrsApplication.Value.ElnerenDtdInfos
                            .Where(t => !t.IsOutDateDtd).FirstOrDefault()?.ElnerenDTDVersion;
                }

                var package = ApplicationFactory.FindElnerenMefPackage(version);
                // An ELNEREN package that cannot be found leaves ElnerenConfiguration null, and loading
                // carries on.
                if (package != null)
                {
                    submission.ElnerenConfiguration = package.Configuration;
                }
            }

            // Set on each submission before it is added, so every loaded submission points back to
            // the application being opened.
            submission.Application = _app;

            var colAllSub = _app.AllSubmissions as SubmissionCollection;
            var colSub = _app.Submissions as SubmissionCollection;
            var isHasFullPrevilege = true;

            // System users always get full visibility; other users need the Read privilege for the
            // submission to appear in Submissions.
            if (!ServiceHelper.LoginService.User.IsSystem &&
               !submission.Privileges.GetPrivilege(AccessPrivileges.Read))
            {
                isHasFullPrevilege = false;
            }

            // Both collections are written concurrently by the loading tasks, so every Add goes
            // through the one lock shared by all of them.
            Action<SubmissionCollection, ISubmission> addingSubmission = (collection, sub) =>
            {
                lock (safeLock)
                {
                    collection.Add(sub);
                }
            };

            // Every submission goes into AllSubmissions, while only those with full visibility
            // also go into Submissions.
            addingSubmission(colAllSub, submission);
            if (isHasFullPrevilege)
            {
                addingSubmission(colSub, submission);
            }
        }
    }
}
