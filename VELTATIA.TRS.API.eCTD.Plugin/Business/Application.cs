/*
 * Opens eCTD applications through an injected service, keeps them in a per-user cache, and maps
 * them and their submissions into API models; it also creates and renames applications and answers
 * privilege queries. Collaborators arrive from Unity as factory delegates, and several are created
 * on first use and then held in private fields. Cache keys combine the login user's name with an
 * application id, SetApplicationToCache stores entries with an expiry read from app settings, and
 * a static removal callback disposes applications that expire or are evicted. OpenApplication
 * resets listSequence before GetSubmissions appends to it, so on one instance those calls must run
 * in that order. EditApplication renames the application, then renames each submission's DMS
 * folders and rewrites leaf, hyperlink and bookmark paths through
 * ChangeApplicationNameInCopyFolder.
 */
using log4net;
using System.Configuration;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Data.Domain;
using Unity;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using VELTATIA.TRS.API.Core.Business;
using System.Runtime.Caching;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Vlm.Core;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Enums;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.PDF.Logic;
using Microsoft.Extensions.Configuration;
using System.Collections;
using VELTATIA.TRS.Common.Package.Interface;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IConfiguration = Microsoft.Extensions.Configuration.IConfiguration;
using IClientRegionDtd = VELTATIA.TRS.eCTD.Region.Core.Base.Interface.IClientRegionDtd;
using IClientRegion = VELTATIA.TRS.eCTD.Region.Core.Base.Interface.IClientRegion;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Holds per-call state in listSequence and lazily built helpers, so one instance serves one
    /// open at a time; Dispose drops the factory delegates, after which members that call them
    /// throw NullReferenceException.
    /// </summary>
    public class Application : IDisposable
    {
        /// <summary>
        /// GetSubmissions adds one entry to this list for every submission, detached ones included.
        /// OpenApplication swaps in a fresh list before each open and hands it to the model's
        /// ListSequenceManager.
        /// </summary>
        public IList<SequenceManagementModel> listSequence = new List<SequenceManagementModel>();

        /// <summary>
        /// Formatted with the user name and the application id; for example "user1" and 42 give
        /// "IEctdApplication_user1_42".
        /// </summary>
        private const string ApplicationCacheKey = "IEctdApplication_{0}_{1}";
        /// <summary>
        /// Same shape as the normal key but prefixed, so privilege-bypassing opens and normal opens
        /// of one application never share an entry; CleanCacheExtendedAccess clears this form.
        /// </summary>
        private const string AdminApplicationCacheKey = "Admin_IEctdApplication_{0}_{1}";
        /// <summary>
        /// Formatted with the application key alone; CloseApplication uses the result as a keyword
        /// to clear ApplicationExplorer cache entries for that application.
        /// </summary>
        private const string EctdTreeNodeCacheKeyToClear = "IEctdApplication_app_{0}_sub_";
        private const string SimpleApplicationCacheKey = "IEctdSimpleApplication_{0}_{1}";
        private const string GrantedEctdApplicationCollectionCacheKey = "GrantedEctdApplicationCollection";
        /// <summary>
        /// ToApplicationModel appends this directly, with no space, to the names of deleted
        /// applications.
        /// </summary>
        private const string RemovedAppplicationSuffix = "(Removed)";

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// -1 marks "not read yet"; the ApplicationCacheDuration property replaces it with the
        /// value from settings on first access.
        /// </summary>
        private int _applicationCacheDuration = -1;

        /// <summary>
        /// Invoked on each use rather than held; GetApplication calls it on every cache miss and
        /// applies the filter setting before opening.
        /// </summary>
        [Dependency]
        public Func<IEctdApplication> GetEctdApplicationService { get; set; }

        /// <summary>
        /// Resolved once, on first access to Value; NewApplication uses it to find the regional and
        /// ICH MEF packages.
        /// </summary>
        [Dependency]
        public Lazy<ITrsApplication> GetTrsApplication { get; set; }

        /// <summary>
        /// Used by AssignPrivilege to pair a new application with a privilege set and grant it to
        /// the creator.
        /// </summary>
        [Dependency]
        public Func<IEctdApplication, IPrivileges, IGrantedEctdApplication> CreateGrantedEctdApplication { get; set; }

        /// <summary>
        /// Source of the login user (which names every cache key), the DMS meta repository and the
        /// audit trail service.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Used to decide on an optimized open, to look up regional and ICH logic for a submission,
        /// and to refresh the explorer cache.
        /// </summary>
        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorer { get; set; }

        private EctdFrameworkCommon _frameworkCommonLogic = null;
        [Dependency]
        public Func<EctdFrameworkCommon> GetFrameworkCommon { get; set; }
        /// <summary>
        /// Created on first access and reused afterwards; it stays null while the factory is unset.
        /// Convert2SubmissionModel calls GetFrameworkCommon directly instead of this property.
        /// </summary>
        protected EctdFrameworkCommon FrameworkCommonLogic
        {
            get
            {
                if (_frameworkCommonLogic == null && GetFrameworkCommon != null)
                {
                    _frameworkCommonLogic = GetFrameworkCommon();
                }
                return _frameworkCommonLogic;
            }
        }

        /// <summary>
        /// GetFolder resolves DMS folders through this for the rename steps in EditApplication.
        /// </summary>
        [Dependency]
        public Func<FolderBusiness> GetDmsFolderBusiness { get; set; }

        private EctdCommon _ectdCommonLogic = null;
        [Dependency]
        public Func<EctdCommon> GetEctdCommonLogic { get; set; }
        /// <summary>
        /// Same create-once pattern as FrameworkCommonLogic; Convert2SubmissionModel calls
        /// GetEctdCommonLogic directly.
        /// </summary>
        protected EctdCommon EctdCommonLogic
        {
            get
            {
                if (_ectdCommonLogic == null && GetEctdCommonLogic != null)
                {
                    _ectdCommonLogic = GetEctdCommonLogic();
                }
                return _ectdCommonLogic;
            }
        }

        [Dependency]
        public Func<IGrantedEctdApplication> GetGrantedEctdApplication { get; set; }

        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        /// <summary>
        /// WriteRecentDossier reads the dashboard record limit from this configuration.
        /// </summary>
        [Dependency]
        public Func<IConfiguration> GetConfiguration { get; set; }

        [Dependency]
        public Func<RecentDossier> GetRecentDossier { get; set; }

        /// <summary>
        /// GetSequencesWithWritePrivilege resolves one of these for each submission it checks.
        /// </summary>
        [Dependency]
        public Func<IGrantedSubmission> CreateGrantedSubmission { get; set; }

        /// <summary>
        /// CheckPermission4FolderRestriction looks up a product by name through this to read the
        /// user's admin privileges.
        /// </summary>
        [Dependency]
        public Func<IProducts> GetProducts { get; set; }

        private IObjectGenerator _objectGenerator = null;
        [Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }
        /// <summary>
        /// Created on first access; Convert2SubmissionModel and NewApplication use it to read
        /// region- and version-specific settings.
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

        [Dependency]
        public Func<Submission> submissionBusiness { get; set; }

        /// <summary>
        /// EditApplication reads the "Copy Folder" setting through this for each submission's copy
        /// folder.
        /// </summary>
        [Dependency]
        public Func<IConfig> configBusiness { get; set; }

        private VLinkManager _vLinkManager = null;
        [Dependency]
        public Func<VLinkManager> CreateVLinkManager { get; set; }
        /// <summary>
        /// Unlike the properties above, this one does not check the factory, so CreateVLinkManager
        /// must be set before the first access.
        /// </summary>
        protected VLinkManager VLinkManager
        {
            get
            {
                if (_vLinkManager == null)
                {
                    _vLinkManager = CreateVLinkManager();
                }

                return _vLinkManager;
            }
        }
        private VBookmarkManager _vBookmarkManager = null;
        [Dependency]
        public Func<VBookmarkManager> GetVBookmarkManager { get; set; }
        /// <summary>
        /// Also requires its factory to be set before first access;
        /// ChangeApplicationNameInCopyFolder uses it to release bookmark cache entries.
        /// </summary>
        protected VBookmarkManager VBookmarkManager
        {
            get
            {
                if (_vBookmarkManager == null)
                {
                    _vBookmarkManager = GetVBookmarkManager();
                }

                return _vBookmarkManager;
            }
        }

        /// <summary>
        /// The value is in seconds and is read once. ApplicationCacheDuration wins; if it is zero
        /// or missing, DelayTimeOfCheckSubmissionActivity times five is used. If both are missing
        /// the result is 0, and SetApplicationToCache then stores entries with no expiry.
        /// </summary>
        private long ApplicationCacheDuration
        {
            get
            {
                if (_applicationCacheDuration == -1)
                {
                    _applicationCacheDuration = 0;
                    // TryParse writes 0 when the setting is missing or not numeric, which sends
                    // control to the fallback below.
                    int.TryParse(ConfigurationManager.AppSettings.Get("ApplicationCacheDuration"), out _applicationCacheDuration);
                    if (_applicationCacheDuration == 0)
                    {
                        int.TryParse(ConfigurationManager.AppSettings.Get("DelayTimeOfCheckSubmissionActivity"), out _applicationCacheDuration);
                        // For example, a DelayTimeOfCheckSubmissionActivity of 60 gives a cache
                        // duration of 300 seconds.
                        _applicationCacheDuration = _applicationCacheDuration * 5;
                    }
                    return _applicationCacheDuration;
                }

                return _applicationCacheDuration;
            }
        }

        /// <summary>
        /// Resolved again on every access from the current user's name and this class's full name,
        /// so each user gets a separate partition. A logged-in user is required, because User.Name
        /// is dereferenced.
        /// </summary>
        private ICacheManager ApplicationCacheManager
        {
            get
            {
                var userName = GetServiceHelper().LoginService.User.Name;
                return GetCacheFactory().GetCacheManager(userName, typeof(Application).FullName);
            }
        }

        /// <summary>
        /// For user "user1" and appId 42, this gives "IEctdApplication_user1_42", or
        /// "Admin_IEctdApplication_user1_42" when isAdmin is true.
        /// </summary>
        public string GetApplicationCacheKey(long appId, bool isAdmin = false)
        {
            if (isAdmin)
            {
                return string.Format(AdminApplicationCacheKey, GetServiceHelper().LoginService.User.Name, appId);
            }
            return string.Format(ApplicationCacheKey, GetServiceHelper().LoginService.User.Name, appId);
        }

        /// <summary>
        /// For "user1" and 42 this gives "IEctdSimpleApplication_user1_42"; the separate prefix
        /// keeps simple loads from answering full GetApplication lookups.
        /// </summary>
        protected string GetSimpleApplicationCacheKey(long appId)
        {
            return string.Format(SimpleApplicationCacheKey, GetServiceHelper().LoginService.User.Name, appId);
        }
        #region Application

        /// <summary>
        /// bypassCheckPrivileges selects the admin cache key, so a privilege-bypassing open never
        /// shares an entry with a normal one. useOptimized applies only when listSubmissionId is
        /// null or empty.
        /// </summary>
        public async Task<IEctdApplication> GetApplication(long id, bool useCache = true, long[] listSubmissionId = null, bool isFilterDetach = false, bool useOptimized = false, bool bypassCheckPrivileges = false)
        {
            // get from cache
            var cacheKey = GetApplicationCacheKey(id, bypassCheckPrivileges);
            // With useCache false the cache is not read, but a successful load is still written
            // back and replaces any existing entry under the key.
            IEctdApplication app = null;
            if (useCache)
            {
                app = ApplicationCacheManager.GetData(cacheKey) as IEctdApplication;
            }
            if (app == null)
            {
                // A fresh service instance is needed on a miss; the detach filter has to be set
                // before Open, because Open builds the loaded content.
                app = GetEctdApplicationService();
                app.SetFilterDetach(isFilterDetach);

                if (listSubmissionId == null || listSubmissionId.Length == 0)
                {
                    // With useOptimized the three-argument overload is called as (id, false,
                    // true); otherwise the single-argument full open is used.
                    app = useOptimized ? app.Open(id, false, useOptimized) : app.Open(id);
                }
                else if (listSubmissionId != null && listSubmissionId.Count() > 0)
                {
                    // Reached only when submission ids are given; this is the only path that
                    // passes bypassCheckPrivileges on to Open.
                    app = app.Open(id, listSubmissionId, false, false, bypassCheckPrivileges);
                }

                // A failed open removes whatever is stored under the key, so a later cached call
                // cannot return an older copy.
                if (app == null)
                {
                    ApplicationCacheManager.RemoveData(cacheKey);
                    return await Task.FromResult<IEctdApplication>(null);
                }
                SetApplicationToCache(cacheKey, app);
            }

            // The method never awaits real work, so the returned task is already complete when the
            // caller receives it.
            return await Task.FromResult(app);
        }


        /// <summary>
        /// this method will open an simple application with out sub application
        /// </summary>
        /// <param name="id"></param>
        /// <param name="useCache"></param>
        /// <returns></returns>
        public async Task<IEctdApplication> GetSimpleApplication(long id, bool useCache = true)
        {
            // get from cache
            var cacheKey = GetSimpleApplicationCacheKey(id);
            // Same cache-then-load flow as GetApplication, but under the simple-application key.
            IEctdApplication app = null;
            if (useCache)
            {
                app = ApplicationCacheManager.GetData(cacheKey) as IEctdApplication;
            }
            if (app == null)
            {
                // The service must be the concrete Base.Logic EctdApplication type to reach
                // LoadSimpleApp; any other registered type makes this cast throw
                // InvalidCastException.
                app = ((VELTATIA.TRS.eCTD.Region.Core.Base.Logic.EctdApplication)GetEctdApplicationService()).LoadSimpleApp(id);
                if (app == null)
                {
                    ApplicationCacheManager.RemoveData(cacheKey);
                    return await Task.FromResult<IEctdApplication>(null);
                }
                SetApplicationToCache(cacheKey, app);
            }

            return await Task.FromResult(app);
        }

        /// <summary>
        /// Returns null when the application cannot be opened or any step throws; errors are logged
        /// rather than rethrown. Calls to this method on the same instance must not overlap,
        /// because it resets and fills listSequence.
        /// </summary>
        public async Task<Models.Application> OpenApplication(long id, string submissionSelected = null, bool isOpenAppWithRelated = false, bool isFilterDetach = false, int option = 0)
        {
            Models.Application model = null;
            listSequence = new List<SequenceManagementModel>();
            long[] listSubmissionId = null;
            try
            {
                // A positive numeric selection without the related flag limits the open to that
                // one submission; for example "5" gives [5], while "0", "abc" or null open every
                // submission.
                if (long.TryParse(submissionSelected, out long params1) && params1 > 0 && !isOpenAppWithRelated)
                {
                    listSubmissionId = new long[] { params1 };
                }
                // The cache is always bypassed here, so each open reloads the application and
                // overwrites the cached copy; the option value decides whether the optimized open
                // is used.
                var ectdApp = await GetApplication(id, false, listSubmissionId, isFilterDetach, ApplicationExplorer().isApplyOpenOptimizedApplication(option) ? true : false);
                if (ectdApp == null)
                {
                    return await Task.FromResult<Models.Application>(model);
                }

                if (long.TryParse(submissionSelected, out params1) && params1 > 0 && isOpenAppWithRelated)
                {
                    // With the related flag, the full application is loaded first and then
                    // narrowed to the chain of sequences linked to the selected one.
                    ectdApp = FilterRelatedSequence(ectdApp, params1);
                }

                var appModel = new Models.Application()
                {
                    ApplicationName = ectdApp.Name,
                    Id = ectdApp.DataModel.ApplicationKey,
                    ApplicationNumber = ectdApp.DataModel.ApplicationNumber,
                    ApplicationType = ectdApp.DataModel.ApplicationType,
                    CreatedDate = ectdApp.DataModel.CreationDate,
                    Description = ectdApp.Description,
                    IsDeleted = ectdApp.DataModel.IsDeleted,
                    DelayTimeOfCheckSubmissionActivity = 0L,
                };

                // Virtual scrolling turns on when the leaf count is above a positive configured
                // size; for example, a size of 500 with 800 leaves sets LoadVirtualScroll. A
                // missing, zero or non-numeric setting leaves it false.
                string sizeStrForCheckLoadVirtualScroll = ConfigurationManager.AppSettings["VirtualScrolling.TreeSize"];

                if (ectdApp != null && !string.IsNullOrWhiteSpace(sizeStrForCheckLoadVirtualScroll))
                {
                    int size = 0;
                    int.TryParse(sizeStrForCheckLoadVirtualScroll, out size);

                    if (size > 0)
                    {
                        if (ectdApp.Leafs.Count > size)
                        {
                            appModel.LoadVirtualScroll = true;
                        }
                    }
                }

                var checkActivityTime = ConfigurationManager.AppSettings["DelayTimeOfCheckSubmissionActivity"];
                if (ectdApp != null && !string.IsNullOrWhiteSpace(checkActivityTime))
                {
                    // long.Parse throws on a non-numeric setting; the catch below then logs the
                    // error and the method returns null.
                    long timeValue = long.Parse(checkActivityTime);
                    // The setting is in seconds and the model carries milliseconds; for example,
                    // 30 becomes 30000.
                    timeValue = timeValue * 1000;
                    if (timeValue > 0)
                    {
                        appModel.DelayTimeOfCheckSubmissionActivity = timeValue;
                    }
                }


                // GetSubmissions also fills listSequence, which is why that list is assigned to
                // the model after this call.
                appModel.Submissions = GetSubmissions(ectdApp, submissionSelected: submissionSelected);
                appModel.ListSequenceManager = listSequence;
                model = appModel;

            }
            catch (Exception e)
            {
                Log.Error("OpenApplication throws exception", e);
            }
            return await Task.FromResult(model);
        }

        /// <summary>
        /// Returns the application unchanged when the selected submission's region configuration
        /// sets IgnoreOpenRelatedSequence. Otherwise it replaces Submissions with the related,
        /// non-detached submissions, in the order the traversal found them, and stores the narrowed
        /// application under the normal cache key.
        /// </summary>
        private IEctdApplication FilterRelatedSequence(IEctdApplication ectdApp, long submissionId)
        {
            if (submissionId > 0)
            {
                var submission = ectdApp.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionId).FirstOrDefault();
                if (submission != null)
                {
                    if (IsIgnoreOpenRelatedSequence(submission.RegionConfiguration))
                    {
                        return ectdApp;
                    }
                }
            }
            // Blocks on the task, which completes synchronously; the lookup goes through
            // GetApplication with the cache enabled, so it reads the copy that OpenApplication has
            // just stored.
            var relatedSequenceLocations = GetRelatedSequenceNumbers(ectdApp.ID, submissionId).Result;
            var filterSubmissions = new VELTATIA.TRS.Common.Core.Logic.SubmissionCollection();
            foreach (int relatedSequenceLocation in relatedSequenceLocations)
            {
                var submisson = ectdApp.Submissions.Cast<ISubmission>().Where(x => x.SequenceNumber == relatedSequenceLocation).FirstOrDefault();
                if (submisson != null && submisson.IsDetached != 1)
                {
                    filterSubmissions.Add(submisson);
                }
            }
            // This changes the application object itself and caches it again, so later cached
            // GetApplication calls for this user and id see only the filtered submissions.
            ectdApp.Submissions = filterSubmissions;
            var cacheKey = GetApplicationCacheKey(ectdApp.ID);
            SetApplicationToCache(cacheKey, ectdApp);
            return ectdApp;
        }

        /// <summary>
        /// Lists the current user's granted applications as id/name pairs, skipping entries with an
        /// empty name or an id of 0. Errors are logged, and the entries gathered so far are
        /// returned.
        /// </summary>
        public List<Models.Application> GetApplications()
        {
            var ectdApps = new List<Models.Application>();
            try
            {
                using (var grantedEctdApp = GetGrantedEctdApplication())
                {
                    var userApps = grantedEctdApp.GetGrantedApplications(GetServiceHelper().LoginService.User,
                        true);

                    foreach (IGrantedEctdApplication grantedApp in userApps)
                    {
                        if (string.IsNullOrEmpty(grantedApp.Application.Name) || grantedApp.Application.ID == 0)
                            continue;

                        Models.Application ectdApp = new Models.Application()
                        {
                            ApplicationName = grantedApp.Application.Name,
                            Id = grantedApp.Application.ID
                        };
                        ectdApps.Add(ectdApp);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error(ex);
                }
            }

            return ectdApps;
        }

        /// <summary>
        /// On the calling thread, every submission is appended to listSequence in collection order.
        /// Only non-detached submissions are converted, each in its own Task.Run, and a lock guards
        /// the shared list because List&lt;T&gt; is not thread-safe. WaitAll rethrows any task
        /// failure as an AggregateException. Sorting by the zero-padded sequence string matches
        /// numeric order up to 9999; for example, "0009" sorts before "0010".
        /// </summary>
        public IList<Models.Submission> GetSubmissions(IEctdApplication ectdApp, OpenApplicationOption option = OpenApplicationOption.Full, string submissionSelected = null)
        {
            var submissions = new List<Models.Submission>();
            var sequenceManagementModel = new SequenceManagementModel();
            List<Task> readSubmissionTasks = new List<Task>();
            foreach (ISubmission ectdSubmission in ectdApp.Submissions)
            {
                listSequence.Add(sequenceManagementModel.Data2Model(ectdSubmission));
                if (ectdSubmission.IsDetached != 1)
                {
                    readSubmissionTasks.Add(Task.Run(() =>
                    {

                        var submission = Convert2SubmissionModel(ectdSubmission);
                        if (option == OpenApplicationOption.Full)
                        {
                            // Only the Full option updates the ICH product suffix on each
                            // submission, in addition to the conversion.
                            FrameworkCommonLogic.UpdateICHProductSuffixNumber(ectdSubmission);
                        }
                        lock (submissions)
                        {
                            submissions.Add(submission);
                        }
                    }));
                }
            }

            Task.WaitAll(readSubmissionTasks.ToArray());
            return submissions.OrderBy(x => x.SequenceNumber).ToList();
        }

        /// <summary>
        /// Reads IgnoreOpenRelatedSequence from the region's configuration file. A null
        /// configuration, a missing key or a non-boolean value gives false, and bool.TryParse
        /// accepts "True" and "true" alike.
        /// </summary>
        public bool IsIgnoreOpenRelatedSequence(System.Configuration.Configuration configuration)
        {
            var isPDF = configuration?.AppSettings.Settings["IgnoreOpenRelatedSequence"]?.Value;

            if (!Boolean.TryParse(isPDF, out bool ignoreOpenRelatedSequence))
            {
                ignoreOpenRelatedSequence = false;
            }
            return ignoreOpenRelatedSequence;
        }

        /// <summary>
        /// The model is filled in independent try blocks, so a failure in one group leaves earlier
        /// fields set and the later groups are still attempted; fields after a failing call within
        /// a group keep their defaults.
        /// </summary>
        private Models.Submission Convert2SubmissionModel(ISubmission ectdSubmission)
        {
            var submission = new Models.Submission();
            submission.Id = ectdSubmission.ID;
            submission.ApplicationKey = ectdSubmission.ApplicationKey;
            // The "0000" format pads to at least four digits; for example, 7 becomes "0007", while
            // 12345 stays "12345".
            submission.SequenceNumber = ectdSubmission.SequenceNumber.ToString("0000");
            submission.Description = ectdSubmission.Description;
            submission.Destination = ectdSubmission.Destination;
            submission.DefaultCopyFolder = ectdSubmission.DefaultCopyFolder;
            submission.DefaultOutputFolder = ectdSubmission.DefaultOutputFolder;
            submission.Status = ectdSubmission.Status;
            submission.LocatorID = ectdSubmission.LocatorID;
            submission.IchVersion = ectdSubmission.IchVersion;
            submission.ElnerenVersion = ectdSubmission.ElnerenVersion;
            submission.Region = ectdSubmission.Region;
            submission.RegionVersion = ectdSubmission.RegionVersion;
            submission.IsBelongToGroupSubmission = ectdSubmission.IsBelongToGroupSubmission;
            submission.IsPrimarySubmission = ectdSubmission.IsPrimarySubmission();
            submission.IsNonPrimarySubmission = ectdSubmission.IsNonPrimarySubmission();
            try
            {
                submission.RelatedSequenceNumbers = new List<int>(0);
            }
            catch (Exception ex)
            {
                {
                    Log.Error(ex);
                }
            }
            try
            {
                submission.RelatingSequenceNumbers = new List<int>(0);

                // Each flag is read from the submission's region configuration through the
                // framework helper.
                submission.IsELNERENRequired = GetFrameworkCommon().IsELNERENRequired(ectdSubmission.RegionConfiguration);
                submission.IsNodeExtensionRequired = GetFrameworkCommon().IsNodeExtensionRequired(ectdSubmission.RegionConfiguration);
                var commonLogic = GetFrameworkCommon();
                submission.IsValidFileTypesRequired = commonLogic.IsValidFileTypesRequired(ectdSubmission.RegionConfiguration);
                // File type lists are filled only when the region requires valid file types;
                // otherwise both are empty arrays, so clients never receive null.
                if (submission.IsValidFileTypesRequired)
                {
                    submission.ValidFileTypesRegional = commonLogic.ValidFileTypesRegional(ectdSubmission);
                    submission.ValidFileTypesICH = commonLogic.ValidFileTypesICH(ectdSubmission);
                }
                else
                {
                    submission.ValidFileTypesRegional = submission.ValidFileTypesICH = Array.Empty<string>();
                }
                submission.IsBypassCheckingLockedSection = GetEctdCommonLogic().IsBypassCheckingLockedSection();

                submission.Privilege = ectdSubmission.Privileges.GetPrivilegeFlag(typeof(AccessPrivileges));
                // A submission with no regional or ICH logic instance keeps the default
                // SupportedRegion, MaxHrefLength and guideline flag.
                var regionalLogicInstance = ApplicationExplorer().LogicRegionalInstance(ectdSubmission);
                if (regionalLogicInstance != null)
                {
                    submission.SupportedRegion = regionalLogicInstance.SupportedRegion();
                }
                var icahLogicInstance = ApplicationExplorer().LogicIchInstance(ectdSubmission);
                if (icahLogicInstance != null)
                {
                    // The maximum href length and the guideline flag are both looked up by the
                    // regional template's name.
                    submission.MaxHrefLength = icahLogicInstance.ICHFrameworkCommon.GetMaxHrefLength(ectdSubmission.RegionalTemplate.Name);
                    submission.IsRegionMaxLengthAsGuideline = icahLogicInstance.ICHFrameworkCommon.IsRegionMaxLengthGuideline(ectdSubmission.RegionalTemplate.Name);

                }
                submission.HasRelatedSequence = submission.RelatedSequenceNumbers.Count > 0 || submission.RelatingSequenceNumbers.Count > 0;

            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            try
            {
                // The default is passed as "False", so a region with no DisableICHMetadata setting
                // gets false; a lookup or conversion failure is logged at Info level and leaves
                // the flag at its default.
                var isDisabledICHMetadata = Convert.ToBoolean(ObjectGenerator.GetSpecificConfiguration("DisableICHMetadata", submission.Region, submission.RegionVersion, false.ToString()));
                submission.IsDisabledICHMetadata = isDisabledICHMetadata;
            }
            catch (Exception ex)
            {
                Log.Info("Failed to get DisableICHMetadata configuration: ", ex);
            }
            try
            {
                // The defaults are false for EAEUProperties, null for SpecificICHNodeGroup and
                // true for HideICHEAEUFieldsForM1. If any lookup fails, IsSupportCustomProperty is
                // forced to false and the fields set before the failure keep their values.
                submission.IsSupportCustomProperty = Convert.ToBoolean(ObjectGenerator.GetSpecificConfiguration("EAEUProperties", submission.Region, submission.RegionVersion, false.ToString()));
                submission.SpecificICHNodeGroup = Convert.ToString(ObjectGenerator.GetSpecificConfiguration("SpecificICHNodeGroup", submission.Region, submission.RegionVersion, null));
                submission.HideICHEAEUFieldsForM1 = Convert.ToBoolean(ObjectGenerator.GetSpecificConfiguration("HideICHEAEUFieldsForM1", submission.Region, submission.RegionVersion, true.ToString()));
            }
            catch (Exception ex)
            {
                submission.IsSupportCustomProperty = false;
                Log.Info("Failed to get EAEUProperties configuration: ", ex);
            }
            return submission;
        }

        /// <summary>
        /// Reads the application through the normal cache key and collects every sequence number
        /// reachable from the given submission; when Submissions is not the Core
        /// SubmissionCollection type, the result is an empty list.
        /// </summary>
        public async Task<IList<int>> GetRelatedSequenceNumbers(long applicationId, long submissionId, bool useCache = true)
        {
            //return with cache
            var app = await GetApplication(applicationId, useCache);
            var submissions = app.Submissions as VELTATIA.TRS.Common.Core.Logic.SubmissionCollection;
            if (submissions != null)
            {
                var startSubmission = submissions.GetSubmission(submissionId);
                IList<int> ctdSubmissionList = new List<int>();
                GetAllRelatedSequence(startSubmission.SequenceNumber, ctdSubmissionList, app);
                return await Task.FromResult(ctdSubmissionList);
            }
            return await Task.FromResult(new List<int>());
        }

        /// <summary>
        /// Depth-first walk over both link directions, with seqList doubling as the visited set, so
        /// cycles end. For example, starting at 4, where 4 lists 2 and 2 lists 1 and 4, gives [4,
        /// 2, 1]; the return to 4 stops at the Contains check. A number with no matching submission
        /// is still added but not expanded.
        /// </summary>
        private void GetAllRelatedSequence(int seq, IList<int> seqList, IEctdApplication ectdApp)
        {
            if (ectdApp == null || seqList.Contains(seq))
            {
                return;
            }

            // add current one if not exist.           
            seqList.Add(seq);
            var submission = ectdApp.GetSubmission(seq);
            if (submission == null)
            {
                return;
            }
            foreach (var relatingSeq in submission.RelatedSequenceNumbers)
            {
                GetAllRelatedSequence(relatingSeq, seqList, ectdApp);
            }

            foreach (var relatingSeq in submission.RelatingSequenceNumbers)
            {
                GetAllRelatedSequence(relatingSeq, seqList, ectdApp);
            }
        }

        /// <summary>
        /// Allow any Unicode character but disallow double quotes, single quotes, less-than and greater-than signs, and a trailing semicolon
        /// </summary>
        /// <param name="napplication"></param>
        /// <param name="validFormat"></param>
        /// <returns></returns>
        public virtual bool IsValidApplicationId(string napplication, out string validFormat)
        {
            // validFormat carries the failure message and stays empty on success; the checks run
            // in the order empty, length, characters.
            validFormat = string.Empty;
            // Names of up to 200 characters are accepted; 201 fails.
            int maxLenghtOfApplicationName = 200;
            // The last group needs exactly one final character, so a single-character name such as
            // "x" passes, "A;B" passes, and "App;" fails.
            var regEx = "^[^\"'<>]*[^\"'<>;]$";
            if (string.IsNullOrEmpty(napplication))
            {
                validFormat = "Application name can not be empty";
                return false;
            }
            if (napplication.Length > maxLenghtOfApplicationName)
            {
                validFormat = "Application name can not has more than 200 characters.";
                return false;
            }
            var regex = new System.Text.RegularExpressions.Regex(regEx);
            if (!regex.Match(napplication).Success)
            {
                validFormat = "Application name must not contain invalid characters.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Region and Ich arrive as "name version" pairs split on a space; for example, Region "XX
        /// 1.0" gives the lowercased name "xx" for the lookup and the version "1.0". Only the
        /// second part of Ich is used. Input without a space throws IndexOutOfRangeException, which
        /// is logged and rethrown.
        /// </summary>
        public async Task<long> NewApplication(ApplicationViewModel appModel)
        {
            long appId = 0;
            try
            {
                string[] regions = appModel.Region.Split(new char[] {' '});
                string[] ichs = appModel.Ich.Split(new char[] {' '});

                var userselectedRegionalMef =
                    GetTrsApplication.Value.FindRegionMefPackage(regions[0].ToLower(), regions[1]) as
                        VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
                if (userselectedRegionalMef == null)
                {
                    throw new Exception("Failed to find target regional! " + regions[0] + " - " + regions[1]);
                }

                var userselectedIch = GetTrsApplication.Value.FindIchMefPackage(ichs[1]) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
                if (userselectedIch == null)
                {
                    throw new Exception("Failed to find target ICH! " + ichs[1]);
                }

                appModel.regionTemplate = userselectedRegionalMef.EctdTemplate.GetEctdTemplatesByCategory("REGIONAL",
                    regions[0], regions[1]);

                // The per-region SpecificICHTemplate setting defaults to "ICH" and goes where the
                // regional lookup passes the region name.
                var specificICHTemplate = ObjectGenerator.GetSpecificConfiguration("SpecificICHTemplate", regions[0], regions[1], "ICH");
              
                appModel.ichTempldate = userselectedIch.EctdTemplate.GetEctdTemplatesByCategory("ICH", specificICHTemplate, ichs[1]);
                IClientRegionDtd userSelectedRegionDtd = userselectedRegionalMef.EctdRegionDtd;

                var userSelectedCreationObject = userSelectedRegionDtd.Creation();

                var userSelectedRegionDtdImpl = userselectedRegionalMef.EctdTemplate;
                var userSelectedIchDtdImpl = userselectedIch.EctdTemplate;
                var createApp = GetCreateApplicationInfo(appModel);

                // The order matters: register the submission info with the regional package,
                // create the application, link the application back into the submission info,
                // create the first submission, then grant privileges.
                userselectedRegionalMef.RegisterInstance(typeof(ICreateSubmissionInfo),
                    createApp.CreateSubmissionInfo);
             
                var ectdClientApplication = userSelectedRegionDtd.Creation().CreateApplication(createApp) as IEctdApplication;
                createApp.CreateSubmissionInfo.Application = ectdClientApplication;
                userSelectedCreationObject.CreateSubmission(createApp.CreateSubmissionInfo);
                // The creating user receives the full privilege set from AssignPrivilege, so the
                // new application is usable right away.
                AssignPrivilege(ectdClientApplication);
                appId = ectdClientApplication.ID;
            }
            catch (Exception e)
            {
                Log.Error("NewApplication throws exception", e);
                throw;
            }

            return await Task.FromResult(appId);

        }

        /// <summary>
        /// The view model's ApplicationID becomes the application's name; the submission details
        /// come from GetCreateSubmissionInfo.
        /// </summary>
        private ICreateApplicationInfo GetCreateApplicationInfo(ApplicationViewModel appModel)
        {
            var applicationID = appModel.ApplicationID;
            var applicationDescription = appModel.ApplicationDescription;

            ICreateApplicationInfo createApp = new CreateApplicationInfo();
            createApp.Name = applicationID;
            createApp.Description = applicationDescription;

            var createSubmissionInfo = GetCreateSubmissionInfo(appModel);

            createApp.CreateSubmissionInfo = createSubmissionInfo;

            return createApp;
        }

        private ICreateSubmissionInfo GetCreateSubmissionInfo(ApplicationViewModel appModel)
        {

            // Convert.ToInt32 turns a null string into 0 and throws FormatException on non-numeric
            // text, which NewApplication logs and rethrows.
            int seq = Convert.ToInt32(appModel.Sequence);
            string sCopyFolder = appModel.DefaultCopyFolder;
            string sOutputFolder = appModel.DefaultOutputFolder;
            long status = Convert.ToInt32(appModel.SubmissionStatus);
            // The submission date is the server's local time at creation.
            DateTime submissionDate = DateTime.Now;
            // The first template of each category is used; an empty list gives a null template.
            IEctdTemplate ichTemplate = appModel.ichTempldate.FirstOrDefault();
            IEctdTemplate regionTemplate = appModel.regionTemplate.FirstOrDefault();
            var refSubmissions = new VELTATIA.TRS.Common.Core.Logic.SubmissionCollection();

            ICreateSubmissionInfo createSubmissionInfo = new CreateSubmissionInfo();
            createSubmissionInfo.SequenceNumber = seq;
            createSubmissionInfo.DefaultCopyFolder = sCopyFolder;
            createSubmissionInfo.DefaultOutputFolder = sOutputFolder;
            createSubmissionInfo.Status = status;
            createSubmissionInfo.SubmissionDate = submissionDate;
            createSubmissionInfo.RegionalTemplate = regionTemplate;
            createSubmissionInfo.ICHTemplate = ichTemplate;
            // The collection is newly created and empty, so a new application's first submission
            // inherits from no submissions.
            createSubmissionInfo.InheritingSubmissions = refSubmissions.Cast<ISubmission>().ToArray();
            createSubmissionInfo.IsDetached = Convert.ToInt32(appModel.IsDetached);

            return createSubmissionInfo;
        }

        /// <summary>
        /// Looks up the application by name and then compares names with case-sensitive ordinal
        /// equality, so a lookup result whose name differs only in case counts as not existing.
        /// </summary>
        public bool IsApplicationExists(string appName)
        {

            var application =
                GetEctdApplicationService().GetApplication(appName);
            if (application == null)
            {
                return false;
            }
            if (application.Name == appName)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns an anonymous object whose properties are null for any setting that is missing.
        /// </summary>
        public async Task<dynamic> GetDefaultConfigValues()
        {
            var regionValue = ConfigurationManager.AppSettings["DefaultRegion"];
            var ichValue = ConfigurationManager.AppSettings["DefaultICH"];
            var editApplicationValue = ConfigurationManager.AppSettings["EditApplication"];
            return await Task.FromResult(new { DefaultRegion = regionValue, DefaultICH = ichValue, EditApplication = editApplicationValue });
        }

        /// <summary>
        /// Grants the creator application-level Create, Delete and DeleteApp, leaf Insert,
        /// AllowCreatingProductSeq and DeleteLeaf for each module, plus MakeVariation and
        /// AddRemoveLifecycle.
        /// </summary>
        private void AssignPrivilege(IEctdApplication app)
        {
            var privileges = new Privileges(typeof(AccessPrivileges));
            privileges.SetPrivilege(AccessPrivileges.Create, true);
            privileges.SetPrivilege(AccessPrivileges.Delete, true);
            privileges.SetPrivilege(AccessPrivileges.DeleteApp, true);
            // for leaf
            for (var module = Modules.M1; module <= Modules.M5; module++)
            {
                privileges.SetPrivilege(privileges.GetModulePrivEnum(module, AccessPrivileges.Insert), true);
                privileges.SetPrivilege(privileges.GetModulePrivEnum(module, AccessPrivileges.AllowCreatingProductSeq),
                    true);
                privileges.SetPrivilege(privileges.GetModulePrivEnum(module, AccessPrivileges.DeleteLeaf), true);
            }

            privileges.SetPrivilege(AccessPrivileges.MakeVariation, true);
            privileges.SetPrivilege(AccessPrivileges.AddRemoveLifecycle, true);
            CreateGrantedEctdApplication(app, privileges).Grant(GetServiceHelper().LoginService.User);
        }
        /// <summary>
        /// Returns null for an empty path, for a folder that is not found and for any exception, so
        /// callers treat null as "absent". It blocks on the asynchronous folder lookup.
        /// </summary>
        public DmsFolder GetFolder(string folderPath)
        {
            DmsFolder folder = null;
            try
            {
                if (!string.IsNullOrEmpty(folderPath))
                {
                    folder = GetDmsFolderBusiness().GetFolder(folderPath, true).Result;
                }
            }
            catch (Exception)
            {
                folder = null;
            }
            return folder;
        }

        /// <summary>
        /// Update Application ID
        /// </summary>
        /// <param name="appViewModel"></param>
        /// <param name="openedApp"></param>
        /// <param name="submission"></param>
        public async Task<bool> EditApplication(ApplicationViewModel appViewModel, IEctdApplication openedApp, ISubmission submission)
        {
            var rt = false;
            try
            {
                // The old name has to be captured before the update, because the existing folder
                // paths below are built from it.
                var oldApplicationName = openedApp.Name;
                
                var newApplicationId = appViewModel.ApplicationID;
                // A null description is stored as an empty string.
                var newApplicationDescription = string.IsNullOrEmpty(appViewModel.ApplicationDescription) ? string.Empty : appViewModel.ApplicationDescription;

                // int.Parse throws on a non-numeric sequence before anything has changed; the
                // outer catch logs the error and rethrows.
                var sequence = int.Parse(appViewModel.Sequence);
                var copyFolder = appViewModel.DefaultCopyFolder;
                var outputFolder = appViewModel.DefaultOutputFolder;

                openedApp.UpdateApplicationInfo(newApplicationId, newApplicationDescription);

                //update submission
                submission.UpdateSubmissionInfo(sequence, copyFolder, outputFolder, 0);

                // Every submission is processed in turn; rename failures for one submission are
                // logged at Debug level and do not stop the loop.
                foreach (ISubmission auxSubmission in openedApp.Submissions)
                {
                    DmsFolder oldFolder = null;
                    if (!string.IsNullOrEmpty(auxSubmission.Destination))
                    {
                        // For example, a Destination of "D:\Out\" with the old name "AppA" gives
                        // "D:\Out\AppA"; trimming first avoids a doubled separator.
                        oldFolder = GetFolder(auxSubmission.Destination.TrimEnd('\\') + "\\" + oldApplicationName);
                    }

                    try
                    {
                        if (oldFolder != null)
                        {
                            var newFolder = GetFolder(auxSubmission.Destination.TrimEnd('\\') + "\\" + newApplicationId);

                            // if new folder already exist then it mean that it is not renamed so don't run rename again
                            if (newFolder == null)
                            {
                                using (var dmsMetaRepo = GetServiceHelper().GetDmsMetaRepository())
                                {
                                    dmsMetaRepo.FolderRename(oldFolder, newApplicationId);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Debug(e);
                    }

                    var currentCopyFolder = auxSubmission.DefaultCopyFolder;
                    // The "Copy Folder" setting is looked up with the submission's current copy
                    // folder; no setting at all skips the copy-folder steps for this submission.
                    var configValue = configBusiness().GetConfig("Copy Folder", currentCopyFolder);
                    if (configValue != null)
                    {
                        // An empty configured copy folder skips the copy folder rename for this
                        // submission only, and the loop goes on with the next submission.
                        if (string.IsNullOrEmpty(configValue.StringValue))
                        {
                            continue;
                        }
                        else
                        {
                            var copyFolder1 = configValue.StringValue.TrimEnd('\\');
                            var oldCopyFolder = GetFolder(copyFolder1 + "\\" + oldApplicationName);
                            var newCopyFolder = GetFolder(copyFolder1 + "\\" + newApplicationId);
                            try
                            {
                                // A rename happens only when the new folder is missing and the old
                                // one exists; if the new folder already exists, it is used as the
                                // target directly.
                                if (newCopyFolder == null && oldCopyFolder != null)
                                {
                                    using (var dmsMetaRepo = GetServiceHelper().GetDmsMetaRepository())
                                    {
                                        newCopyFolder = dmsMetaRepo.FolderRename(oldCopyFolder, newApplicationId);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Debug(e);
                                // After a failed rename, the old folder becomes the target, so
                                // leaf paths are rewritten into it.
                                newCopyFolder = oldCopyFolder;
                            }

                            try
                            {
                                // Leaf paths are rewritten only when there is a target folder; a
                                // failure here is logged at Debug level and does not stop the
                                // loop.
                                if (newCopyFolder != null)
                                {
                                    ChangeApplicationNameInCopyFolder(auxSubmission, copyFolder1,
                                        appViewModel.DefaultCopyFolder, oldApplicationName, newApplicationId, newCopyFolder);
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Debug(e);
                            }
                        }
                    }
                }

                // The method either returns true or throws, because inner failures are only logged
                // and outer failures are rethrown.
                rt = true;
            }

            catch (Exception e)
            {   
                Log.Error("EditApplication throw exception", e);
                throw;
            }

            return await Task.FromResult(rt);
        }

        /// <summary>
        /// Only leaves in a LeafObjectCollection are processed. Each leaf's file path, document id,
        /// version ids, hyperlink targets and bookmark targets are rewritten from the old copy
        /// folder to the new one, saved, audited, and their link and bookmark cache entries
        /// released.
        /// </summary>
        private void ChangeApplicationNameInCopyFolder(ISubmission submission, string oldCopyFolderPath, string newCopyFolderPath, string oldApplicationName, string newApplicationName, DmsFolder newCopyFolderApp)
        {
            var userName = GetServiceHelper().LoginService.User?.Name;

            using (var dmsMetaRepo = GetServiceHelper().GetDmsMetaRepository())
            {
                if (submission.Leaves is LeafObjectCollection leaves)
                {
                    foreach (ILeafObject leaf in leaves)
                    {
                        var auxFileObj = leaf.FileObject;
                        if (auxFileObj == null)
                        {
                            continue;
                        }

                        var oldRefPath = auxFileObj.DataModel.ReferencePath;
                        // The "oldCopyFolder\oldApp\" prefix is replaced by the new folder's
                        // FullPath; for example, "C:\Copy\AppA\m1\x.pdf" becomes FullPath followed
                        // by "m1\x.pdf". Paths without that prefix stay as they are.
                        auxFileObj.DataModel.ReferencePath = auxFileObj.DataModel.ReferencePath.Replace(oldCopyFolderPath + "\\" + oldApplicationName + "\\", newCopyFolderApp.FullPath);
                        var oldDocId = string.Empty;
                        // For these two DMS types the document id comes from the path, so
                        // InitialId is recomputed from the new path and the old id is kept for the
                        // audit entry.
                        if (auxFileObj.DataModel.Dms == "File System" || auxFileObj.DataModel.Dms == "AmazonS3")
                        {
                            oldDocId = auxFileObj.DataModel.InitialId;
                            dmsMetaRepo.SplitFullName(auxFileObj.DataModel.ReferencePath, out string undocPath, out string filename, out string docId);
                            auxFileObj.DataModel.InitialId = docId;
                        }

                        // The change is saved before it is audited; the id audit runs only when an
                        // old id was captured.
                        auxFileObj.UpdateDb();
                        GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, UserAction.Clone,
                            "AuditTrail.Leaf.Modified.3",
                            "File Path", oldRefPath, auxFileObj.DataModel.ReferencePath));

                        if (!string.IsNullOrEmpty(oldDocId))
                        {
                            GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, UserAction.Clone,
                                "AuditTrail.Leaf.Modified.3",
                                "File ID", oldDocId, auxFileObj.DataModel.InitialId));
                        }

                        // For these DMS types, each stored version takes the file object's current
                        // InitialID, and every change gets its own audit entry.
                        if (auxFileObj.DataModel.Dms == "File System" || auxFileObj.DataModel.Dms == "AmazonS3")
                        {
                            foreach (VELTATIA.TRS.Common.Core.Logic.DmsVersion auxFileVersion in auxFileObj.DmsVersions)
                            {
                                var prevVersionId = auxFileVersion.DataModel.VersionId;
                                auxFileVersion.DataModel.VersionId = auxFileObj.InitialID;
                                auxFileVersion.UpdateDb();
                                GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, UserAction.Clone,
                                    "AuditTrail.Leaf.Modified.3",
                                    "Version ID", prevVersionId, auxFileVersion.DataModel.VersionId));
                            }
                        }
                        var hyperLinks = leaf.HyperLinks;
                        var linkCachedKeys = new List<long>();
                        var linkDestinationPaths = new List<string>();
                        foreach (LeafHyperLink auxHyperLink in hyperLinks)
                        {
                            VlmLink auxLink = (VlmLink)auxHyperLink.Link;

                            string oldLinkReferencePath = auxLink.DataModel.Destdocname;
                            auxLink.DataModel.Destdocname = auxLink.DataModel.Destdocname.Replace(oldCopyFolderPath + "\\" + oldApplicationName + "\\", newCopyFolderApp.FullPath);

                            // Only links whose target actually changed are saved, audited and
                            // queued for cache release.
                            if (oldLinkReferencePath != auxLink.DataModel.Destdocname)
                            {
                                auxLink.UpdateDb();
                                linkCachedKeys.Add(auxLink.DataModel.DestdocKey);
                                GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, UserAction.Clone,
                                    "AuditTrail.Leaf.Modified.3",
                                    "Hyperlink", oldLinkReferencePath, auxLink.DataModel.Destdocname));

                                // Release cache of destination file after changing app/seq name
                                // destination path
                                try
                                {
                                    string currentAppSeq = string.Empty;

                                    // old path
                                    if (auxHyperLink.TargetLeaf.Submission.Name == submission.Name)
                                    {
                                        // A target in the same submission gets a path two levels
                                        // up through the module and region folders; a target in
                                        // another submission goes three levels up and through that
                                        // submission's name. Substring from the last separator
                                        // keeps the leading "\", so the file part is "\doc.pdf".
                                        currentAppSeq =
                                            $"..\\..\\{leaf.Module.ToString().Trim().ToLower()}\\{submission.Region.Trim().ToLower()}{auxLink.DataModel.Destdocname.Substring(auxLink.DataModel.Destdocname.LastIndexOf("\\"))}";

                                    }
                                    else
                                    {
                                        currentAppSeq =
                                            $"..\\..\\..\\{auxHyperLink.TargetLeaf.Submission.Name}\\{leaf.Module.ToString().Trim().ToLower()}\\{submission.Region.Trim().ToLower()}{auxLink.DataModel.Destdocname.Substring(auxLink.DataModel.Destdocname.LastIndexOf("\\"))}";
                                    }
                                    // Relative paths use the "F" prefix; for example,
                                    // "..\..\m1\xx\doc.pdf" becomes the key
                                    // "F..\..\m1\xx\doc.pdf".
                                    var currentAppSeqKey = GetDestMapKey(false, currentAppSeq);     // T/F = useAbsolutePath
                                    if (!linkDestinationPaths.Contains(currentAppSeqKey))
                                    {
                                        linkDestinationPaths.Add(currentAppSeqKey);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("ChangeApplicationNameInCopyFolder threw exception", ex);
                                    // Rethrowing here stops the remaining leaves even though
                                    // earlier database updates are already saved; EditApplication
                                    // logs the error at Debug level and moves on to the next
                                    // submission.
                                    throw;
                                }
                            }
                        }
                        // This releases the link manager's cached DMS info both for entries whose
                        // DocumentKey matches an updated link and for the collected destination
                        // keys; it runs for every leaf, including when both lists are empty.
                        var allLinkCachedKeys = VLinkManager.GetCacheVlmDmsInfos.GetCaches<DmsInfo>().Where(x => linkCachedKeys.Contains(x.Value.DocumentKey)).Select(cache => cache.Key).ToList();

                        VLinkManager.ReleaseDMSInfoCacheByCachedKeys(allLinkCachedKeys);
                        VLinkManager.ReleaseDMSInfoCacheByCachedKeys(linkDestinationPaths);

                        var lstBookmarks = leaf.Bookmarks;
                        var bmCachedKeys = new List<long>();
                        var bmDestinationPaths = new List<string>();
                        foreach (ILeafBookmark auxBookmark in lstBookmarks)
                        {
                            VlmBookmark auxLink = (VlmBookmark)auxBookmark.Bookmark;

                            string oldLinkReferencePath = auxLink.DataModel.Destdocname;
                            auxLink.DataModel.Destdocname = auxLink.DataModel.Destdocname.Replace(oldCopyFolderPath + "\\" + oldApplicationName + "\\", newCopyFolderApp.FullPath);

                            // Bookmarks follow the same change-save-audit-release steps as
                            // hyperlinks, through the bookmark manager.
                            if (oldLinkReferencePath != auxLink.DataModel.Destdocname)
                            {
                                auxLink.UpdateDb();
                                bmCachedKeys.Add(auxLink.DataModel.DestdocKey);
                                GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, UserAction.Clone,
                                    "AuditTrail.Leaf.Modified.3",
                                    "Bookmark", oldLinkReferencePath, auxLink.DataModel.Destdocname));

                                // Release cache of destination file after changing app/seq name
                                // destination path
                                try
                                {
                                    // The key keeps the leaf's old directory and takes the new
                                    // file name; for example, old path "C:\Copy\AppA\m1\a.pdf"
                                    // with target "...\b.pdf" gives "C:\Copy\AppA\m1\b.pdf".
                                    string currentAppSeq = oldRefPath.Remove(oldRefPath.LastIndexOf("\\")) + auxLink.DataModel.Destdocname.Substring(auxLink.DataModel.Destdocname.LastIndexOf("\\"));
                                    // Absolute paths use the "T" prefix, so the key above becomes
                                    // "TC:\Copy\AppA\m1\b.pdf".
                                    var currentAppSeqKey = GetDestMapKey(true, currentAppSeq);     // T/F = useAbsolutePath
                                    if (!bmDestinationPaths.Contains(currentAppSeqKey))
                                    {
                                        bmDestinationPaths.Add(currentAppSeqKey);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("ChangeApplicationNameInCopyFolder threw exception", ex);
                                    throw;
                                }
                            }
                        }

                        // Bookmark cache entries are released by matching document key and by
                        // absolute destination key, the same way as for links.
                        var allBmCachedKeys = VBookmarkManager.GetCacheVlmDmsInfos.GetCaches<DmsInfo>().Where(x => bmCachedKeys.Contains(x.Value.DocumentKey)).Select(cache => cache.Key).ToList();

                        VBookmarkManager.ReleaseDMSInfoCacheByCachedKeys(allBmCachedKeys);
                        VBookmarkManager.ReleaseDMSInfoCacheByCachedKeys(bmDestinationPaths);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without a logged-in user. Otherwise it clears this class's and
        /// ApplicationExplorer's cache managers for the current user name, each fully and then by
        /// keyword. The work runs synchronously, and a completed task is returned.
        /// </summary>
        public Task CloseApplication(long applicationKey)
        {
            var userName = GetServiceHelper().LoginService.User?.Name;
            if (userName == null)
            {
                return Task.CompletedTask;
            }

            var cacheFactory = GetCacheFactory();
            var applicationCacheManager = cacheFactory.GetCacheManager(userName, typeof(Application).FullName);
            applicationCacheManager.ClearCache();
            applicationCacheManager.ClearCacheByKeyword(applicationKey.ToString());
            var applicationExplorerCacheManager =
                cacheFactory.GetCacheManager(userName, typeof(ApplicationExplorer).FullName);
            applicationExplorerCacheManager.ClearCache();
            var ectdTreeNodeCacheKeyToClear = string.Format(EctdTreeNodeCacheKeyToClear, applicationKey);
            applicationExplorerCacheManager.ClearCacheByKeyword(ectdTreeNodeCacheKeyToClear);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clears only the admin key for this user; for example, "42" gives
        /// "Admin_IEctdApplication_user1_42". Returns false only when no user is logged in.
        /// </summary>
        public async Task<bool> CleanCacheExtendedAccess(string applicationKey)
        {
            var userName = GetServiceHelper().LoginService.User?.Name;
            if (userName == null)
            {
                return await Task.FromResult(false);
            }

            var cacheFactory = GetCacheFactory();
            var applicationCacheManager = cacheFactory.GetCacheManager(userName, typeof(Application).FullName);

            var extendedApplicationCacheKey = string.Format(AdminApplicationCacheKey, userName, applicationKey);
            applicationCacheManager.ClearCacheByKeyword(extendedApplicationCacheKey);

            return await Task.FromResult(true);
        }

        #endregion

        /// <summary>
        /// The dashboard record limit defaults to 0 when it is not configured and goes to
        /// SaveRecentDossier as its second argument. A failed save is logged and returned as false.
        /// </summary>
        public async Task<bool> WriteRecentDossier(long applicationKey, string username = "")
        {
            int defaultTimer =
                GetConfiguration().GetValue<int>("Dashboard:WidgetMaximumRecords", 0);
            var recentDossier = GetRecentDossier();
            recentDossier.UserName = username;
            var bResult = await recentDossier.SaveRecentDossier(applicationKey, defaultTimer);
            if (!bResult)
            {
                Log.Error($"Cannot write application key {applicationKey} to Recent Dossier");
            }

            return await Task.FromResult<bool>(bResult);
        }

        /// <summary>
        /// Returns a new, empty Core EctdApplication when nothing is found, so callers get an
        /// object rather than null; a result of another type becomes null through the as-cast.
        /// </summary>
        public VELTATIA.TRS.Common.Core.Logic.EctdApplication GetApplicationByName(string appName)
        {
            IEctdApplication app = GetEctdApplicationService().GetApplication(appName);
            if (app != null)
            {
                return app as VELTATIA.TRS.Common.Core.Logic.EctdApplication;
            }

            return new VELTATIA.TRS.Common.Core.Logic.EctdApplication();
        }

        /// <summary>
        /// Prefixes "T" for absolute and "F" for relative paths, so the same text yields different
        /// keys under the two modes.
        /// </summary>
        private string GetDestMapKey(bool bUseAbsolutePath, string sFilePath)
        {
            return $"{(bUseAbsolutePath ? "T" : "F")}{sFilePath}";
        }

        /// <summary>
        /// Touches the normal and simple keys, but not the admin key, and then refreshes the
        /// explorer's cache for the submission.
        /// </summary>
        public void RefreshApplicationCache(long applicationKey, long submissionKey)
        {
            var applicationCacheKey = GetApplicationCacheKey(applicationKey);

            ApplicationCacheManager.TouchKey(applicationCacheKey);

            applicationCacheKey = GetSimpleApplicationCacheKey(applicationKey);

            ApplicationCacheManager.TouchKey(applicationCacheKey);
            ApplicationExplorer().RefreshApplicationExplorerCache(applicationKey, submissionKey);
        }

        /// <summary>
        /// A duration of 0 uses the overload without an expiry; otherwise the entry expires after
        /// the configured number of seconds, for example 300 for five minutes. Both overloads
        /// register the removal callback.
        /// </summary>
        public void SetApplicationToCache(string key, IEctdApplication ectdApp)
        {
            if (ApplicationCacheDuration == 0)
            {
                this.ApplicationCacheManager.AddOrUpdate(key, ectdApp, ApplicationCacheEntryRemovedCallback);
            }
            else
            {
                this.ApplicationCacheManager.AddOrUpdate(key, ectdApp, TimeSpan.FromSeconds(ApplicationCacheDuration), ApplicationCacheEntryRemovedCallback);
            }
        }

        /// <summary>
        /// Static, so the cache can call it without this instance. Only expired or evicted
        /// applications are disposed; entries removed explicitly or replaced by AddOrUpdate return
        /// early and are not disposed here.
        /// </summary>
        public static void ApplicationCacheEntryRemovedCallback(CacheEntryRemovedArguments arguments)
        {
            var ectdApp = arguments?.CacheItem?.Value as IEctdApplication;

            if (ectdApp != null)
            {
                switch (arguments.RemovedReason)
                {
                    case CacheEntryRemovedReason.Expired:
                        Log.Error($@"The EctdApplication object {ectdApp.Name} disposed due to expiration.");
                        break;
                    case CacheEntryRemovedReason.Evicted:
                        Log.Error($@"The EctdApplication object {ectdApp.Name} disposed due to closing.");
                        break;
                    default:
                        return;
                }

                ectdApp.Dispose();

                // To force GC to release memory.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        /// <summary>
        /// Get list application with write permissions of current user
        /// </summary>
        /// <param name="includeDeletedAppSub">
        /// includeDeletedAppSub = true: this function will return all writeable apps and deleted apps
        /// includeDeletedAppSub = false: this function will return only writeable apps includes only deleted sub. This condition is for Dashboard page
        /// </param>
        /// <returns></returns>
        public async Task<GrantedEctdApplicationCollection> GetApplicationsWithWritePermissions(bool includeDeletedAppSub)
        {
            // Keeps deleted applications and those with the Create privilege. Returns null when
            // the granted collection is null or not a GrantedEctdApplicationCollection, and also
            // when an exception is logged.
            try
            {
                var user = GetServiceHelper().LoginService;

                var allApps = await Task.Run(() => (GetGrantedEctdApplication().GetGrantedApplications(user.User, true, includeDeletedAppSub) as GrantedEctdApplicationCollection));

                if (allApps == null)
                {
                    return await Task.FromResult<GrantedEctdApplicationCollection>(null);
                }

                var temp = new GrantedEctdApplicationCollection();

                //return only deleted apps and apps that have write privilege
                foreach (GrantedEctdApplication app in allApps.Cast<GrantedEctdApplication>())
                {
                    if (app.Application.DataModel.IsDeleted == 1 || app.Privileges.GetPrivilege(AccessPrivileges.Create))
                    {
                        temp.Add(app as IGrantedEctdApplication);
                    }
                }

                return await Task.FromResult(temp);
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetApplicationsWithWritePermissions throws exception", e);
                }
            }

            return await Task.FromResult<GrantedEctdApplicationCollection>(null);
        }

        /// <summary>
        /// Keeps submissions for which the current user holds Create, plus deleted submissions when
        /// includeDeleted is set, regardless of privilege. A missing application or submission list
        /// gives an empty result.
        /// </summary>
        public async Task<IList<ISubmission>> GetSequencesWithWritePrivilege(long applicationId, bool includeDeleted)
        {
            IList<ISubmission> lstSubmission = new List<ISubmission>();
            var app = GetEctdApplicationService().LoadSimpleAppIncludeDeletedApp(applicationId, includeDeleted);

            if (app != null && app.Submissions != null)
            {
                foreach(ISubmission submission in app.Submissions)
                {
                    if (CreateGrantedSubmission().HasPrivilege(GetServiceHelper().LoginService.User, submission.Application.ID, submission.ID, AccessPrivileges.Create)
                        || (includeDeleted && submission.IsDeleted == 1))
                    {
                        lstSubmission.Add(submission);
                    }
                }
            }

            return await Task.FromResult(lstSubmission);
        }

        /// <summary>
        /// Any non-zero IsDeleted adds the suffix; for example, "AppA" becomes "AppA(Removed)". A
        /// null application gives a null model.
        /// </summary>
        public async Task<Models.Application> ToApplicationModel(IEctdApplication application)
        {
            return await Task.Run<Models.Application>(() =>
            {
                if (application == null)
                {
                    return null;
                }

                Models.Application model = new Models.Application();

                model.ApplicationName = application.DataModel.IsDeleted == 0 ? application.Name : application.Name + RemovedAppplicationSuffix;
                model.Id = application.DataModel.ApplicationKey;
                model.ApplicationNumber = application.DataModel.ApplicationNumber;
                model.ApplicationType = application.DataModel.ApplicationType;
                model.CreatedDate = application.DataModel.CreationDate;
                model.Description = application.Description;
                model.IsDeleted = application.DataModel.IsDeleted;

                return model;
            });
        }

        /// <summary>
        /// Maps a smaller field set than Convert2SubmissionModel, adds IsDeleted and does no
        /// configuration lookups; a null submission gives a null model.
        /// </summary>
        public async Task<Models.Submission> ToSummisionModel(ISubmission submission)
        {
            return await Task.Run<Models.Submission>(() =>
            {
                if (submission == null)
                {
                    return null;
                }

                var model = new Models.Submission();
                model.Id = submission.ID;
                model.SequenceNumber = submission.SequenceNumber.ToString("0000");
                model.Description = submission.Description;
                model.Destination = submission.Destination;
                model.DefaultCopyFolder = submission.DefaultCopyFolder;
                model.Status = submission.Status;
                model.LocatorID = submission.LocatorID;
                model.IchVersion = submission.IchVersion;
                model.ElnerenVersion = submission.ElnerenVersion;
                model.Region = submission.Region;
                model.RegionVersion = submission.RegionVersion;
                model.IsDeleted = submission.IsDeleted;
                model.IsBelongToGroupSubmission = submission.IsBelongToGroupSubmission;
                model.Privilege = submission.Privileges.GetPrivilegeFlag(typeof(AccessPrivileges));

                return model;
            });
        }

        /// <summary>
        /// Support for API
        /// Get all Archived information for all applications
        /// </summary>
        /// <param name="includeDeleted"></param>
        /// <returns>One entry per application with its archived submissions</returns>
        public async Task<List<ArchiveInformationModel>> GetAchiveInformationForAllApplication(bool includeDeleted = false)
        {
            // Returns an empty list when the resource id setting is empty or no audit rows match,
            // and the models built so far when an exception is logged.
            List<ArchiveInformationModel> models = new List<ArchiveInformationModel>();

            try
            {
                string titlePrefix = "AuditTrail.Submission.";
                string resourceIdsConfig = System.Configuration.ConfigurationManager.AppSettings["AuditTrail.ArchiveHistory.ResourceIds"];
                if (string.IsNullOrEmpty(resourceIdsConfig))
                {
                    return models;
                }

                // Entries are split on ';', empty ones are dropped, and each is trimmed and
                // prefixed when needed; for example, "A; AuditTrail.Submission.B" gives
                // "AuditTrail.Submission.A" and "AuditTrail.Submission.B".
                string[] resourceIds = (resourceIdsConfig.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim())).Select(x => x.StartsWith(titlePrefix) ? x : titlePrefix + x).ToArray();

                var auditTrail = GetServiceHelper().AuditTrailService.GetAchiveInformationForAllApplication(resourceIds, includeDeleted);

                if (auditTrail == null || auditTrail.Count() <= 0)
                {
                    return models;
                }

                foreach (dynamic entity in auditTrail)
                {

                    // Values are read by reflection from dynamic rows; a missing property gives
                    // null, which cannot convert to long, so the catch below ends the loop.
                    long applicationKey = entity.GetType().GetProperty("ApplicationKey")?.GetValue(entity, null);
                    long submissionKey = entity.GetType().GetProperty("SubmissionKey")?.GetValue(entity, null);
                    int allSubCount = entity.GetType().GetProperty("Journeycount")?.GetValue(entity, null);

                    // Rows are grouped by application key, and AllSubsCount comes from the first
                    // row seen for each application.
                    if (models.Any(item => item.Key == applicationKey.ToString()))
                    {
                        models.Where(m => m.Key == applicationKey.ToString()).First().ArchivedSubmissionList.Add(new ArchiveInformationModel()
                        {
                            Key = submissionKey.ToString()
                        });
                    }
                    else
                    {
                        models.Add(new ArchiveInformationModel()
                        {
                            Key = applicationKey.ToString(),
                            AllSubsCount = allSubCount,
                            ArchivedSubmissionList = new List<ArchiveInformationModel>()
                            {
                                new ArchiveInformationModel()
                                {
                                    Key = submissionKey.ToString()
                                }
                            }
                        });
                    }
                }

                return await Task.FromResult<List<ArchiveInformationModel>>(models);
            }
            catch (Exception ex)
            {
                Log.Error("GetAchiveInformationForAllApplication throw error: ", ex);
            }

            return models;
        }

        /// <summary>
        /// True only when the user has Create or Modify on the application and the ChangeConfig
        /// admin privilege for the named product; a missing application, a missing product or any
        /// exception gives false.
        /// </summary>
        public async Task<bool> CheckPermission4FolderRestriction(long applicationkey)
        {
            bool rt = false;
            try
            {
                var user = GetServiceHelper().LoginService.User;
                var application = await GetApplication(applicationkey);

                var privilege = application?.Privileges;
                if (privilege == null)
                {
                    return await Task.FromResult(false);
                }

                var privCheckAppSeq = (privilege.GetPrivilege(AccessPrivileges.Create) || privilege.GetPrivilege(AccessPrivileges.Modify));

                var product = GetProducts().GetProductByName("eCTDXPress");
                var privileges = user.GetCombinedPrivileges("DEFAULT", "", product.ID) as Privileges;

                if (privileges == null)
                {
                    return await Task.FromResult(false);
                }

                var privCheckAdmin = privileges.GetPrivilege(AdminPrivileges.ChangeConfig);

                rt = privCheckAppSeq && privCheckAdmin;
            }
            catch (Exception e)
            {
                Log.Error("Failed to check privilege of current user per creating new application.", e);
                rt = false;
            }

            return await Task.FromResult(rt);
        }

        /// <summary>
        /// Takes the last submission in the collection's enumeration order; a failed open is logged
        /// and gives null.
        /// </summary>
        public async Task<ISubmission> GetLatestSubmission(string applicationName)
        {
            ISubmission submission = null;
            try
            {

                var eCTDApp = GetEctdApplicationService().Open(applicationName);

                if (eCTDApp != null)
                {
                    submission = eCTDApp.Submissions.Cast<ISubmission>().LastOrDefault();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to get latest submission for application {applicationName}.", ex);
            }

            return await Task.FromResult(submission);
        }

        /// <summary>
        /// Clears the factory delegates, the cached framework helper and listSequence; applications
        /// already cached are left to the cache's removal callback.
        /// </summary>
        public void Dispose()
        {
            GetEctdApplicationService = null;
            GetTrsApplication = null;
            GetServiceHelper = null;
            CreateGrantedEctdApplication = null;
            ApplicationExplorer = null;

            _frameworkCommonLogic = null;
            GetFrameworkCommon = null;

            GetCacheFactory = null;
            listSequence = null;
        }
    }
}
