/*
 * Opens an eCTD application for a session and turns it into an ApplicationInteraction view, with
 * readMode choosing what is read: information only, the first node level, keys, leaf searches, a
 * content search, lock sections, or every leaf of the asked modules. The opened IEctdApplication
 * is kept in the process-wide MemoryCache under a key built from the session id for ten minutes,
 * and it is reopened when absent or when readMode or useCache calls for a fresh copy. A separate
 * CacheManager holds per-application history data and a dictionary of EctdAppCache entries, whose
 * entries two hours old or older can be pruned. Lock sections read by a lock read are kept in the
 * LockSections field and reused by ProcessLockSectionsFirstNode, so locks only show in a
 * first-node read after an earlier lock read on the same instance has filled that field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Logic;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;
using log4net;
using Unity;
using Unity;
using EctdAppSubmission = VELTATIA.TRS.Common.Core.Logic.Submission;
using LifeCycleFolder = VELTATIA.TRS.Common.Core.Logic.LifeCycleFolder;

namespace VELTATIA.TRS.API.eCTD.Integration
{
    public partial class ApplicationIntegrationBusiness : IDisposable
    {
        #region Constants
        /// <summary>
        /// Format of the MemoryCache key; GetApplicationCacheKey fills {0} with the session id, so
        /// session "abc" gives "IEctdApplication_abc" and each session keeps its own opened
        /// application.
        /// </summary>
        private const string ApplicationCacheKey = "IEctdApplication_{0}";
        /// <summary>
        /// Key under which CacheManager stores the Dictionary of EctdAppCache entries that
        /// ClearApplicationCache prunes.
        /// </summary>
        private const string APPLICATION_CACHE = "ApplicationCache";
        /// <summary>
        /// Filled by ProcessGetLockSections and by ProcessExpandNodesAll when lock sections are
        /// asked for, each entry's NodeName set to its folder path; it stays null until one of them
        /// runs, which ProcessLockSectionsFirstNode allows for with its null-conditional lookup.
        /// </summary>
        private List<LockSection> LockSections;
        /// <summary>
        /// Backing field for LockSectionService, set on its first read.
        /// </summary>
        private ILockSection _lockSectionService;
        private ApplicationExplorerLogic _logicRegional;
        // ICH
        private const string ICH_M23P = "ich-m2-3-p";
        private const string ICH_M23S = "ich-m2-3-s";
        private const string ICH_M273 = "ich-m2-7-3";
        private const string ICH_M32P = "ich-m3-2-p";
        private const string ICH_M32A1 = "ich-m3-2-a-1";
        private const string ICH_M32A2 = "ich-m3-2-a-2";
        private const string ICH_M32A3 = "ich-m3-2-a-3";
        private const string ICH_M32P4 = "ich-m3-2-p-4";
        private const string ICH_M32S = "ich-m3-2-s";
        private const string ICH_M535 = "ich-m5-3-5";

        // EU
        private const string EU_M1_0_COVER_SPECIFIC = "eu-m1-0-cover-specific";
        private const string EU_M1_2_FORM_SPECIFIC = "eu-m1-2-form-specific";
        private const string EU_M1_3_1_SPC_LABEL_PL = "eu-m1-3-1-spc-label-pl";
        private const string EU_M1_3_2_MOCKUP_SPECIFIC = "eu-m1-3-2-mockup-specific";
        private const string EU_M1_3_3_SPECIMEN_SPECIFIC = "eu-m1-3-3-specimen-specific";
        private const string EU_M1_3_4_CONSULTATION_SPECIFIC = "eu-m1-3-4-consultation-specific";
        private const string EU_M1_3_5_APPROVED_SPECIFIC = "eu-m1-3-5-approved-specific";
        private const string EU_M1_RESPONSES_SPECIFIC = "eu-m1-responses-specific";
        private const string EU_M1_ADDITIONAL_SPECIFIC = "eu-m1-additional-specific";
        private const string EU_M1_3_1_PIM = "eu-m1-3-1-pim";

        // GC
        private const string GC_M1_COVER_SPECIFIC = "gc-m1-0-cover-specific";
        private const string GC_M1_FORM_SPECIFIC = "gc-m1-2-form-specific";
        private const string GC_M1_3_1_SPC = "gc-m1-3-1-spc";
        private const string GC_M1_3_2_LABEL = "gc-m1-3-2-label";
        private const string GC_M1_3_3_1_PIL = "gc-m1-3-3-1-pil";
        private const string GC_M1_3_3_2_PIL = "gc-m1-3-3-2-pil";
        private const string GC_M1_3_4_MOCKUP = "gc-m1-3-4-mockup";
        private const string GC_M1_3_5_SAMPLES = "gc-m1-3-5-samples";
        private const string GC_M1_9_RESPONSES_SPECIFIC = "gc-m1-9-responses-specific";
        private const string GC_M1_ADDITIONAL_DATA_SPECIFIC = "gc-m1-additional-data-specific";

        //JO
        private const string JO_M1_3_1_SPC = "jo-m1-3-1-spc";
        private const string JO_M1_3_2_LABEL = "jo-m1-3-2-label";
        private const string JO_M1_3_3_PIL = "jo-m1-3-3-pil";

        //US
        private const string US_M1_ADMIN = "us-m1-admin";
        private const string US_ADMIN_SUBMISSION = "us-admin-submission";
        private const string US_ADMIN_FORM = "us-admin-form";
        private const string US_FORM = "us-form";
        private const string US_M1_15 = "us-m1-15";
        private const string US_M1_15_2 = "us-m1-15-2";
        private const string US_M1_15_2_1_MATERIAL = "us-m1-15-2-1-material";
        private const string M1_15_2_1_1 = "us-m1-15-2-1-1";
        private const string M1_15_2_1_2 = "us-m1-15-2-1-2";
        private const string M1_15_2_1_3 = "us-m1-15-2-1-3";
        private const string M1_15_2_1_4 = "us-m1-15-2-1-4";
        private const string US_ADMIN_PRIMARY = "us-admin-primary";
        private const string US_ADMIN = "us-admin";
        private const string US_ADMIN_APPLICATION = "us-admin-application";
        private const string APPLICATION_CONTAINING_FILES = "Application Containing Files";
        private const string APPLICATION_NUMBER = "Application Number";

        //CH
        private const string CH_M1_GALENIC_FORM = "ch-m1-galenic-form";

        // WA
        public const string WA_M1_0_COVER_LETTER = "wa-m1-0-1-cover-letter";
        public const string WA_M1_0_4_AUTHORITY_CORRESPONDENCE = "wa-m1-0-4-authority-correspondence";
        public const string WA_M1_0_5_REPONSE = "wa-m1-0-5-response";
        public const string WA_M1_2_1_APP_FORM = "wa-m1-2-1-app-form";
        public const string WA_M1_3_1_SMPC = "wa-m1-3-1-smpc";
        public const string WA_M1_3_2_PIL = "wa-m1-3-2-pil";
        public const string WA_M1_3_3_LABELS = "wa-m1-3-3-labels";

        //BA
        public const string WA_M1_A_1_COUNTRY_SPECIFIC_DATA = "wa-m1-a-1-country-specific-data";

        public const string SUBMISSION_DESCRIPTION = "Submission Description";
        public const string SEQUENCE_DESCRIPTION = "Sequence Description";

        public const string EU_EUENV_COUNTRY_ENV = "eu-euenv-env";
        public const string JO_ENVELOPE_TEMPLATE_ENV = "jo-joenv-env";
        public const string CH_CHENV_ENV = "ch-chenv-env";

        public const string GC_ENVELOPE_TEMPLATE_ENV = "gc-envelope-template-env";

        public const string METADATA = "METADATA";
        public const string COUNTRY = "Country";
        protected const string COMMON_COUNTRY_CODE = "common";
        public const string SUBMISSION_TEMPLATE = "za-zaenv-submission";
        public const string SUBMISSION_TYPE = "Submission Type";
        public const string REG_ACTIVITY_LEAD_CODE_VERSION = "Reg Activity Lead Version";
        public const string REG_ACTIVITY_LEAD_CODE = "Reg Activity Lead";
        public const string REGULATORY_ACTIVITY_TYPE = "Regulatory Activity Type";

        public const string TW_ENVELOPE_TEMPLATE_ENV = "tw-twenv-env";

        public const string SEQUENCE_TYPE_TEMPLATE = "au-auenv-sequence-type";
        public const string SEQUENCE_CODE_VERSION = "Sequence Type Version";
        public const string SEQUENCE_CODE = "Sequence Type";
        public const string DATA = "Sequence Description Data Value";
        public const string USE = "Sequence Description Data";
        public const string SEQUENCE_DESCRIPTION_CODE_VERSION = "Sequence Description Version";
        public const string SEQUENCE_DESCRIPTION_CODE = "Sequence Description";
        public const string DATA_TEMPLATE = "au-auenv-sequence-description-data";

        public const string NAME = "name";
        public const string XMLLANG = "xml:lang";
        public const string TYPE = "type";
        public const string SUBSTANCE = "substance";
        public const string MANUFACTURER = "manufacturer";
        public const string PRODUCTNAME = "product-name";
        public const string DOSAGEFORM = "dosageform";
        public const string EXCIPIENT = "excipient";
        public const string NOVELEXCIPIENT = "novel-excipient";
        public const string INDICATION = "indication";
        public const string DOSAGE_STRENGTH = "Dosage Strength";
        private const string NULLDATA = "[NULL]";
        #endregion

        /// <summary>
        /// Created on first read from the injected cache factory, with the full type name as
        /// session name and the class name as manager name, then reused; GetCacheFactory has to be
        /// injected before then, or invoking the null delegate throws.
        /// </summary>
        private ICacheManager CacheManager
        {
            get
            {
                {
                    if (cacheManager == null)
                    {
                        cacheManager = GetCacheFactory().GetCacheManager(sessionName: typeof(ApplicationIntegrationBusiness).FullName, cacheManagerName: nameof(ApplicationIntegrationBusiness));
                    }
                    return cacheManager;
                }
            }
        }
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<ILockSection> GetLockSectionService { get; set; }

        /// <summary>
        /// Resolved once through the injected factory and then kept; it stays null while no factory
        /// is injected, so callers have to allow for a null service.
        /// </summary>
        protected ILockSection LockSectionService
        {
            get
            {
                if (_lockSectionService == null && GetLockSectionService != null)
                {
                    _lockSectionService = GetLockSectionService();
                }
                return _lockSectionService;
            }
        }

        /// <summary>
        /// Maps a region code to its special node names; "BA" is given the same array as "EU".
        /// </summary>
        private Dictionary<string, string[]> _specialFolder = new Dictionary<string, string[]>
        {
            { "GC", _GcSpecialNodes },
            { "JO", _JoSpecialNodes },
            { "CH", _ChSpecialNodes },
            { "EU", _EuSpecialNodes },
            { "US", _Us32SpecialNodes },
            { "BA", _EuSpecialNodes }
        };

        [Dependency]
        public IUnityContainer PluginContainer { get; set; }
        /// <summary>
        /// Each call yields the service that OpenEctdApplication opens an application through when
        /// no usable cached copy exists.
        /// </summary>
        [Dependency]
        public Func<IEctdApplication> GetEctdApplicationService { get; set; }
        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        #region Implementation

        protected string NodeExtensionTemplateNodeId => string.Empty;

        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        /// <summary>
        /// Reads from MemoryCache.Default, which is shared by every instance and thread in the
        /// process; a missing or expired key gives null.
        /// </summary>
        private object GetIEctdApplicationFromCache(string key)
        {
            object ectdApp = null;
            var cache = System.Runtime.Caching.MemoryCache.Default;
            if (cache != null)
            {
                return cache.Get(key);
            }
            return ectdApp;
        }

        private string GetApplicationCacheKey(string key) => string.Format(ApplicationCacheKey, key);

        /// <summary>
        /// The expiry is absolute, ten minutes from this save, so every save restarts the ten
        /// minutes; Set replaces any entry already under the key.
        /// </summary>
        private void SaveIEctdApplicationToCache(object app, string key)
        {
            var cache = System.Runtime.Caching.MemoryCache.Default;
            var policy = new System.Runtime.Caching.CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(10) };
            cache.Set(key, app, policy);
        }

        /// <summary>
        /// Drops the session's cached application, then forces a full collection, waits for pending
        /// finalizers and collects again, so objects freed only after finalization are also
        /// reclaimed before a new copy is opened.
        /// </summary>
        private void RemoveApplicationCache(string key)
        {
            var memoryCache = System.Runtime.Caching.MemoryCache.Default;
            memoryCache.Remove(key);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Returns at once when CacheManager holds nothing under the key or holds another type;
        /// null entries are kept.
        /// </summary>
        private void ClearApplicationCache()
        {
            var appCache = CacheManager.GetData(APPLICATION_CACHE) as Dictionary<string, EctdAppCache>;
            if (appCache == null)
                return;
            // Keys are gathered first and removed in a second loop, because removing from a
            // Dictionary while enumerating it throws.
            List<string> needRemoveAppCacheKeyList = new List<string>();
            foreach(KeyValuePair<string,EctdAppCache> keyValuePair in appCache)
            {
                var ectd = keyValuePair.Value;
                // An entry is due once two hours have passed since CacheDate: one cached at hour 9
                // is removed by any run from hour 11 on.
                if (ectd != null && (ectd.CacheDate.AddHours(2) <= DateTime.Now))
                {
                    needRemoveAppCacheKeyList.Add(keyValuePair.Key);
                }
            }
            foreach (var item in needRemoveAppCacheKeyList)
            {
                appCache.Remove(item);
            }
            // The pruned dictionary is written back so the removal reaches the cache store.
            CacheManager.AddOrUpdate(APPLICATION_CACHE, appCache);
        }

        /// <summary>
        /// sequences and module are comma-separated submission names and module names. Exceptions
        /// are logged rather than thrown, and whatever app holds at that point, possibly null, is
        /// returned.
        /// </summary>
        public async Task<ApplicationInteraction> OpenEctdApplication(CancellationToken token, string sessionId, string appID, string sequences, string expandNode = "", string module = "", bool useCache = true, string readMode = "", bool getLockSection = false)
        {
            ApplicationInteraction app = null;
            try
            {
                // Cancellation before any work returns null without touching the cache.
                if (token.IsCancellationRequested)
                {
                    return null;
                }
                string key = GetApplicationCacheKey(sessionId);
                IEctdApplication ectdApp = GetIEctdApplicationFromCache(key) as IEctdApplication;
                // With no module list all five modules M1 to M5 are read; otherwise "M2,M3" gives
                // two entries, not trimmed here.
                var modules = string.IsNullOrEmpty(module) ? new string[]{ "M1", "M2", "M3", "M4", "M5" } : module.Split(',');

                // A new copy is opened when none is cached, when readMode is Refresh,
                // RefreshComboRelatedSequence, Caching or OpenMetadata, or when useCache is false
                // with no module and a readMode outside the listed set; e.g. useCache false,
                // module empty and readMode "" reopens, while readMode "Single" keeps the cached
                // copy.
                if (ectdApp == null || readMode == "Refresh" || readMode == "RefreshComboRelatedSequence" || readMode == "Caching" || readMode == "OpenMetadata" || (!useCache && string.IsNullOrEmpty(module) && readMode != "InitComboRelatedSequence" && readMode != "SearchLeafByLeafId" && readMode != "SearchLeafByXHref" && readMode != "SearchLifeCycleNotInLeafId" && readMode != "CurrentView" && readMode != "Single" && readMode!= "NavigationMode" && readMode != "Metadata" && readMode != "ContentSearch" && readMode != "All" && readMode != "Infomration"))
                {
                    // The old copy is dropped and its memory collected before the new one is
                    // opened.
                    RemoveApplicationCache(key);
                    ectdApp = GetEctdApplicationService();
                    ectdApp.SetFilterDetach(false);
                    ectdApp = ectdApp.Open(appID);
                    // History data kept for this application id is cleared so none from an earlier
                    // copy survives the reopen.
                    var keyHistory = appID + "_historyLeaf";
                    CacheManager.RemoveData(keyHistory);
                }

                // Open may give null, and then the result is null.
                if (ectdApp == null)
                {     
                    return await Task.FromResult(app);
                }

                // These header fields are filled for every read mode that gets this far.
                app = new ApplicationInteraction
                {
                    ApplicationName = ectdApp.Name,
                    Id = ectdApp.DataModel.ApplicationKey,
                    ApplicationNumber = ectdApp.DataModel.ApplicationNumber,
                    ApplicationType = ectdApp.DataModel.ApplicationType,
                    CreatedDate = ectdApp.DataModel.CreationDate,
                    Description = ectdApp.Description,
                    IsDeleted = ectdApp.DataModel.IsDeleted
                };

                // The mode string is matched exactly as spelled, so callers have to send this
                // spelling; this mode fills the information and caches the copy but reads no node
                // tree.
                if (readMode == "Infomration")
                {
                    ProcessInformation(app, ectdApp, sequences, "");
                    SaveIEctdApplicationToCache(ectdApp, key);
                    return await Task.FromResult(app);
                }

                // With no module, no node to expand and a readMode outside this list, only the
                // first node level is read; e.g. readMode "Refresh" with both empty lands here
                // after the reopen above.
                if (string.IsNullOrEmpty(module) && string.IsNullOrEmpty(expandNode) && readMode != "All" && readMode != "SearchLeafByLeafId" && readMode != "SearchLeafByXHref" && readMode != "Metadata" && readMode != "Caching" && readMode != "OpenMetadata" && readMode != "InitComboRelatedSequence" && readMode != "RefreshComboRelatedSequence")
                {
                    ProcessFirstNodes(app, ectdApp, sequences, readMode);
                    if (getLockSection) ProcessLockSectionsFirstNode(app, ectdApp, sequences);
                    SaveIEctdApplicationToCache(ectdApp, key);
                    return await Task.FromResult(app);
                }

                // GetEctdKeys is not in the list above, so it only reaches here when module or
                // expandNode is given. This branch and the three after it return without saving to
                // the MemoryCache, so a copy opened on this call for them is not kept for the
                // session.
                if (readMode == "GetEctdKeys")
                {
                    ProcessGetKeys(app, ectdApp);
                    return await Task.FromResult(app);
                }

                // SearchLifeCycleNotInLeafId is not excluded above, so unlike the other two it
                // only arrives here when module or expandNode is given; expandNode is passed on as
                // the search input.
                if (readMode == "SearchLeafByLeafId" || readMode == "SearchLeafByXHref" || readMode == "SearchLifeCycleNotInLeafId")
                {
                    ProcessSearchLeaf(app, ectdApp, expandNode, readMode, sequences);
                    return await Task.FromResult(app);
                }

                // Reached only when module or expandNode is given, since ContentSearch is not
                // excluded above; expandNode is passed as the content text and module as the
                // module filter.
                if (readMode == "ContentSearch")
                {
                    ProcessContentSearch(app, ectdApp, sequences, expandNode, module);
                    return await Task.FromResult(app);
                }

                // Reached only when module or expandNode is given, for the same reason; the lock
                // read replaces LockSections.
                if (readMode == "GetLockSection")
                {
                    ProcessGetLockSections(app, ectdApp, sequences, readMode, token);
                    return await Task.FromResult(app);
                }

                string sequencesProcess = ectdApp.Submissions != null && ectdApp.Submissions.Count > 0 ? string.Join(",", ectdApp.Submissions.Cast<EctdAppSubmission>().ToList().Select(s => s.Name)) : string.Empty;
                // Every other mode reads every leaf of the listed modules for the chosen
                // submissions, with lock sections when getLockSection is set.
                await ProcessExpandNodesAll(modules, getLockSection, app, ectdApp, sequences, readMode, token);

                // The full read allocates heavily, so memory is collected before the copy is
                // cached.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();

                SaveIEctdApplicationToCache(ectdApp, key);

                // The submissions come back ordered by sequence number.
                return GetApplication(app, sequences, modules, readMode);
            }
            catch (Exception ex)
            {
                _log.Error("OpenEctdApplication throws exception", ex);
            }
            return await Task.FromResult(app);
        }

        private void ProcessLockSectionsFirstNode(ApplicationInteraction app, IEctdApplication ectdApp, string sequences = "")
        {
            // With no sequences the last submission is used; otherwise the name has to equal the
            // whole sequences string, so "0001,0002" matches none and nothing is done.
            ISubmission ectdAppSubmission = string.IsNullOrEmpty(sequences) ? ectdApp.Submissions.Cast<ISubmission>().LastOrDefault() : ectdApp.Submissions.Cast<ISubmission>().FirstOrDefault(submission => submission.Name == sequences);
            if (ectdAppSubmission == null) return;
            var rootLifeCycle = ectdApp.GetRootLifeCycle(ectdAppSubmission);
            List<LockSectionInteraction> lockSectionInteractions = new List<LockSectionInteraction>();
            foreach (var subFolder in rootLifeCycle.SubFolders)
            {
                var lifeCycleFolder = subFolder as LifeCycleFolder;
                // The first lock whose path contains the folder name wins; e.g. folder "m1"
                // matches a NodeName of "m1/eu/cover".
                LockSection lockSectionInfo = LockSections?.FirstOrDefault(lockSection => lockSection.NodeName.Contains(lifeCycleFolder.Name));
                if (lockSectionInfo != null)
                {
                    // Slashes are added around the name for ReplaceTreeFullPath and trimmed
                    // afterwards, the same form ReadLockSections gives, so both reads name a
                    // folder alike.
                    var nodeName = ReplaceTreeFullPath($"/{lifeCycleFolder.Name}/").Trim(new char[] { '/' });
                    // Each match is added to one list, so every locked folder in SubFolders stays
                    // on the submission.
                    lockSectionInteractions.Add(new LockSectionInteraction
                    {
                        NodeName = nodeName,
                        LockedBy = lockSectionInfo.LockedBy
                    });
                    // A submission with no matching folder keeps whatever LockSections it already
                    // had.
                    app.Submissions.FirstOrDefault(submissionInteraction => submissionInteraction.Name == ectdAppSubmission.Name).LockSections = lockSectionInteractions;
                }
            }
        }

        /// <summary>
        /// The submissions named in sequences (names separated by commas; all when empty).
        /// </summary>
        private static IEnumerable<ISubmission> FilterSubmissions(IEctdApplication ectdApp, string sequences)
        {
            // Names are trimmed, so "0001, 0002" matches both; the result keeps the application's
            // submission order, and names with no submission are ignored.
            var names = string.IsNullOrEmpty(sequences) ? null : sequences.Split(',').Select(s => s.Trim()).ToArray();
            return ectdApp.Submissions.Cast<ISubmission>().Where(s => names == null || names.Contains(s.Name));
        }

        /// <summary>
        /// The submissions with only their lock sections, each named by its folder's path. The locks are also kept
        /// for ProcessLockSectionsFirstNode.
        /// </summary>
        private void ProcessGetLockSections(ApplicationInteraction app, IEctdApplication ectdApp, string sequences, string readMode, CancellationToken token)
        {
            // The list is replaced on each call so locks from an earlier read don't linger.
            LockSections = new List<LockSection>();
            var submissions = new List<SubmissionInteraction>();
            foreach (ISubmission submission in FilterSubmissions(ectdApp, sequences))
            {
                // Cancellation stops before the next submission, and the submissions read so far
                // are still returned.
                if (token.IsCancellationRequested)
                    break;
                var subInteraction = Convert2SubmissionModelViewer(submission, false);
                subInteraction.LockSections = ReadLockSections(ectdApp, submission);
                submissions.Add(subInteraction);
            }
            app.Submissions = submissions;
        }

        /// <summary>
        /// For each lock of the submission, walks from the locked folder up through ParentFolder,
        /// inserting each name at the front, so folders root, m1, eu give "root/m1/eu". The path is
        /// written back into the LockSection and the entry added to LockSections, so the caller has
        /// to create that list first.
        /// </summary>
        private List<LockSectionInteraction> ReadLockSections(IEctdApplication ectdApp, ISubmission submission)
        {
            var result = new List<LockSectionInteraction>();
            foreach (var lockSection in GetLockSectionList(submission.ID))
            {
                var names = new List<string>();
                // When the folder key finds no folder the loop never runs and the path is empty.
                for (var folder = ectdApp.GetFolderObject(submission, lockSection.FolderNodeKey); folder != null; folder = folder.ParentFolder)
                    names.Insert(0, folder.Name);
                lockSection.NodeName = string.Join("/", names);
                LockSections.Add(lockSection);
                result.Add(new LockSectionInteraction { NodeName = ReplaceTreeFullPath($"/{lockSection.NodeName}/").Trim('/'), LockedBy = lockSection.LockedBy });
            }
            return result;
        }

        /// <summary>
        /// Every leaf of the asked modules ("M1".."M5") of the chosen submissions, under their node groups, with the
        /// special and extension folders: the content search with no search text. With getLockSection the lock
        /// sections too.
        /// </summary>
        private async Task ProcessExpandNodesAll(string[] modules, bool getLockSection, ApplicationInteraction app, IEctdApplication ectdApp, string sequences, string readMode, CancellationToken token)
        {
            // A content search with empty text over the modules joined back as "M1,M2,..." runs on
            // a thread-pool task; the token only stops the task from starting, and an awaited
            // cancelled task throws into the caller's catch.
            await Task.Run(() => ProcessContentSearch(app, ectdApp, sequences, string.Empty, string.Join(",", modules)), token);
            if (!getLockSection || token.IsCancellationRequested)
                return;
            // Replaced here, after the search, so only locks of the submissions just read remain.
            LockSections = new List<LockSection>();
            foreach (var subInteraction in app.Submissions)
            {
                // Each view is matched back by name to the application's submission to read its
                // locks.
                var submission = ectdApp.Submissions.Cast<ISubmission>().FirstOrDefault(s => s.Name == subInteraction.Name);
                if (submission != null)
                    subInteraction.LockSections = ReadLockSections(ectdApp, submission);
            }
        }

        /// <summary>
        /// The application as read (its submissions already limited to the sequences and modules asked), the
        /// submissions in sequence order.
        /// </summary>
        private ApplicationInteraction GetApplication(ApplicationInteraction app, string sequences, string[] modules, string readMode)
        {
            // SequenceNumber strings are compared ordinally, so "0002" comes before "0010" because
            // both have four digits, while "10" would come before "9"; a null list stays null.
            app.Submissions = app.Submissions?.OrderBy(s => s.SequenceNumber, StringComparer.Ordinal).ToList();
            return app;
        }

        private void ProcessContentSearch(ApplicationInteraction app, IEctdApplication ectdApp, string sequences, string content, string modules)
        {
            List<SubmissionInteraction> submissionInteractions = new List<SubmissionInteraction>();
            // Names are split and trimmed again for every submission tested; with no sequences all
            // submissions are searched.
            var submissions = string.IsNullOrEmpty(sequences) ? ectdApp.Submissions.Cast<ISubmission>() : ectdApp.Submissions.Cast<ISubmission>().Where(w => sequences.Split(',').Any(s => s.Trim() == w.Name));
            // Every name is entered before the parallel loop, so each worker only replaces the
            // value under an existing key; two submissions with the same name end as one entry.
            Dictionary<string, SubmissionInteraction> subDict = new Dictionary<string, SubmissionInteraction>();
            foreach (var sub in submissions)
            {
                subDict[sub.Name] = null;
            }
            // Each submission is read on its own worker; the regional and ICH node groups are each
            // searched with the content and module filters, and the special and extension folders
            // met are added to the lists passed in.
            Parallel.ForEach(submissions, sub =>
            {
                List<EctdFolderObject> specialFolders = new List<EctdFolderObject>();
                List<EctdFolderObject> specialIchFolders = new List<EctdFolderObject>();
                List<EctdFolderObject> extensionFolders = new List<EctdFolderObject>();
                List<EctdFolderObject> extensionIchFolders = new List<EctdFolderObject>();
                List<EctdLeafObject> regionalLeaves = SearchLeafWithContent(ectdApp, sub.RegionalNodeGroup, specialFolders, extensionFolders, content, modules);
                List<EctdLeafObject> ichLeaves = SearchLeafWithContent(ectdApp, sub.IchNodeGroup, specialIchFolders, extensionIchFolders, content, modules);
                var subInteraction = Convert2SubmissionModelViewer(sub, false);
                subInteraction.RegionalNodeGroup = ConvertToNodeGroupModel(sub.RegionalNodeGroup);
                subInteraction.IchNodeGroup = ConvertToNodeGroupModel(sub.IchNodeGroup);
                // For CN submissions special folders are read directly, and for the ICH group only
                // for M2 to M5.
                if(sub.Region == "CN")
                {
                    subInteraction.RegionalNodeGroup.SpecialFolders = ReadSepecialNodesForRegional(sub);
                    subInteraction.IchNodeGroup.SpecialFolders = ReadIchProcessSpecialFolderObjects(sub.IchNodeGroup, _ichSpecialNodes, new string[] { "M2", "M3", "M4", "M5" });

                }
                // Leaves and gathered folders are attached only when either group found a leaf,
                // and then they replace the CN special folders as well; with no leaves a CN
                // submission keeps the folders read above.
                if (regionalLeaves.Count > 0 || ichLeaves.Count > 0)
                {
                    subInteraction.RegionalNodeGroup.Leaves = regionalLeaves;
                    subInteraction.RegionalNodeGroup.SpecialFolders = specialFolders;
                    subInteraction.RegionalNodeGroup.ExtensionFolders = extensionFolders;

                    subInteraction.IchNodeGroup.Leaves = ichLeaves;
                    subInteraction.IchNodeGroup.SpecialFolders = specialIchFolders;
                    subInteraction.IchNodeGroup.ExtensionFolders = extensionIchFolders;
                }
                subDict[sub.Name] = subInteraction;
            });
            // Entries still null are dropped, so only submissions a worker finished appear.
            app.Submissions = subDict.Values.Where(s => s != null).ToList();
        }
        #endregion
    }
}
