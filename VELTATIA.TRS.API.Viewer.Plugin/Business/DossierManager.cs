/*
 * Loads eCTD dossiers for the viewer and keeps them in one cache manager, mostly under keys that
 * start with the caller's session id so each session works on its own copies. GetDBEctdApplication
 * reads the stored application and, for mixed dossiers, merges in the other eCTD type's
 * submissions. GetFullEctdDossier hands that application to the dossier service to build the
 * viewable tree, and GetDossierByPaging runs that load in pages of submissions and leaves,
 * returning cursors the caller passes back on its next request. Partial results are kept as dated
 * DossierCacheItem entries per module set and merged into one whole-dossier entry once all five
 * modules are present. Any entry whose date differs from the dossier's LastCachingDate is dropped
 * when it is read.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.AuditTrail.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.JobView.DataAccess.Interface;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.JobView.Interface;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using Microsoft.AspNetCore.Http;
using Unity;
using VELTATIA.TRS.API.Viewer.Plugin.Models;


namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    public partial class DossierManager : ViewerBaseBusiness
    {
        private const string M32A3_EXCIPIENT_PATH = "ich-m3/ich-m3-2/ich-m3-2-a/ich-m3-2-a-3";
        /// <summary>
        /// Only LoginSection reads this; without an HTTP context every session-scoped key loses its
        /// session part.
        /// </summary>
        private IHttpContextAccessor _httpContextAccessor;
        private static readonly ILog _log = LogManager.GetLogger(typeof(DossierManager));
        /// <summary>
        /// Backing field for the lazily created CacheManager property; use the property, because
        /// the field stays null until that first access.
        /// </summary>
        private ICacheManager _cacheManager;

        public DossierManager(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// The flag is passed as the single constructor argument of the resolved data-access
        /// object, so true and false yield differently configured instances.
        /// </summary>
        protected IDossierDBAccess GetDossierDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
                return DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { true });

            return DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false });
        }

        /// <summary>
        /// Every business object built here carries the current user from the base class together
        /// with a fresh data-access object.
        /// </summary>
        protected IDossierManagerBusiness GetDossierManagerBusiness(bool isTransaction = false)
        {
            return DIContainerAccess.Instance.Resolve<IDossierManagerBusiness>(new List<object> { GetDossierDBAccess(isTransaction), CurrentUser });
        }

        private IDossierSearchBusiness GetDossierSearchBusiness()
        {
            return DIContainerAccess.Instance.Resolve<IDossierSearchBusiness>();
        }

        /// <summary>
        /// Created on first use from the injected factory under the "DossierManager" name and this
        /// type's full name. All session-scoped reads, writes and clears in this class go through
        /// this one instance.
        /// </summary>
        private ICacheManager CacheManager
        {
            get
            {
                if (_cacheManager == null)
                {
                    _cacheManager = GetCacheFactory().GetCacheManager("DossierManager", typeof(DossierManager).FullName);
                }
                return _cacheManager;
            }
        }

        /// <summary>
        /// Unity property injection; it must be set before CacheManager or the GetDossierEntiy*
        /// lookups run, since they call it without a null check.
        /// </summary>
        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        #region ectd        

        /// <summary>
        /// Builds the ACL access chain and then resolves a named registration whose name is the
        /// upper-cased region, the sentence-cased dossier type and "Manager". An unregistered
        /// region and type pair therefore fails at resolve time. A null region or type throws
        /// before resolving.
        /// </summary>
        private IEctdManagerBusiness GetEctdManagerBusiness(string regionName, string ectdType)
        {
            var aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
            var grantedObjectBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });
            return DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>(regionName.ToUpper() + ectdType.ToSentenceCase() + "Manager",
                new List<object> { grantedObjectBusiness, CurrentUser });
        }

        /// <summary>
        /// Session id from HttpContext.Items with every '-' removed. It is null when there is no
        /// context or no "SessionId" item, and the interpolated keys then start with a bare "_".
        /// Because the dashes are gone, splitting a session-prefixed key on '-' in
        /// CheckDossierFullCache yields no extra parts.
        /// </summary>
        private string LoginSection
        {
            get
            {
                return _httpContextAccessor?.HttpContext?.Items["SessionId"]?.ToString().Replace("-", "");
            }
        }


        /// <summary>
        /// Session token for non-completed dossiers: the first read stores DateTime.Now permanently
        /// under "&lt;session&gt;_LoginTime", and later reads return that time's text followed by
        /// the session id. After ClearDossierCache removes the stored time, the next read records a
        /// new time, so the token changes.
        /// </summary>
        private string XPLoginSection
        {
            get
            {
                var _logintime = CacheManager.GetData(LoginSection + "_LoginTime") as DateTime?;
                if (!_logintime.HasValue)
                {
                    _logintime = DateTime.Now;
                    CacheManager.AddOrUpdatePermanently(LoginSection + "_LoginTime", _logintime);
                }
                return _logintime.ToString() + LoginSection;
            }
        }


        /// <summary>
        /// Get dossier ignore what jobs are done
        /// </summary>
        /// <param name="dossierKey"></param>
        /// <param name="submissionNumbers"></param>
        /// <returns></returns>
        public EctdApplication GetDBEctdApplication(long dossierKey, string[] submissionNumbers = null, Boolean useCache = false, string dossierType = null)
        {

            // The key has no submission numbers, so one cached entry holds every submission of the
            // dossier for this session and type. Filtering to the requested sequences happens
            // after the cache step.
            string cacheKey = $"{LoginSection}_Viewer_GetDBEctdApplication_{dossierKey}_{dossierType}";
            var returnDossier = CacheManager.GetData(cacheKey) as EctdApplication;

            // With useCache false the stored application is always reloaded and the cache entry
            // refreshed, even when a cached value exists.
            if (returnDossier == null || !useCache)
            {
                var originalDossier = GetDossierEntityByKey(dossierKey) as EctdApplication;
                // Not an EctdApplication (or not found): returnDossier still holds whatever the
                // cache returned, so the result is that cached entry or null. Nothing is cloned on
                // this path.
                if (originalDossier == null)
                {
                    return returnDossier;
                }

                // An explicit dossierType selects which eCTD manager loads the data. Otherwise the
                // type stored on the dossier is used.
                var dbDossierType = string.IsNullOrEmpty(dossierType) ? originalDossier.DossierType : dossierType;

                // With no type at all the manager is never called, and returnDossier keeps the
                // cached value or null.
                if (!string.IsNullOrEmpty(dbDossierType))
                {
                    returnDossier = GetEctdManagerBusiness(originalDossier.Region, dbDossierType).GetEctdDossierByDossierKey(dossierKey);
                }

                if (returnDossier == null)
                {
                    return returnDossier;
                }

                // Only when the caller gave no type are the other type's submissions pulled in.
                // For example, a stored type of eCTD loads the eCTD4 submissions and copies each
                // one in by sequence number, replacing any submission with the same number.
                if (returnDossier.IsMixedDossier)
                {
                    var otherDossierType = "";
                    if (string.IsNullOrEmpty(dossierType) && dbDossierType == EctdDossierType.eCTD.ToString())
                    {
                        otherDossierType = EctdDossierType.eCTD4.ToString();
                    }
                    else if (string.IsNullOrEmpty(dossierType) && dbDossierType == EctdDossierType.eCTD4.ToString())
                    {
                        otherDossierType = EctdDossierType.eCTD.ToString();
                    }
                    if (!string.IsNullOrEmpty(otherDossierType))
                    {
                        var returnDossier1 = GetEctdManagerBusiness(originalDossier.Region, otherDossierType);
                        if (returnDossier1 != null)
                        {
                            var returnDossier2 = returnDossier1.GetEctdDossierByDossierKey(dossierKey);
                            foreach (var sub in returnDossier2.Submissions.Values)
                            {
                                returnDossier.Submissions[sub.SequenceNumber] = sub;
                            }
                        }
                    }
                }
                // The cache receives the merged application with all its submissions, before any
                // per-call filtering.
                CacheManager.AddOrUpdate(cacheKey, returnDossier);
            }
            // The returned object is built on Util.CloneObject's result rather than on the cached
            // instance, so the fields this method sets below (DossierType, submission entries) go
            // on that returned object instead of the cached entry.
            var returnDossierTemp = Util.CloneObject(returnDossier) as EctdApplication;


            // Whenever submissionNumbers is null or empty, every cached sequence number is used;
            // otherwise exactly the given numbers are used, whatever dossierType is.
            string[] sequenceNumberArr = ((String.IsNullOrEmpty(dossierType) && submissionNumbers == null) || (submissionNumbers == null || submissionNumbers.Length == 0)) ? returnDossier.Submissions.Keys.ToArray() : submissionNumbers;

            if (!string.IsNullOrEmpty(dossierType))
            {
                returnDossierTemp.DossierType = dossierType;
            }

            // Requested numbers that the cached application lacks are skipped silently. Each kept
            // submission is cloned and its Dossier back-reference is set to the returned object.
            foreach (var seq in sequenceNumberArr)
            {
                if (returnDossier.Submissions.ContainsKey(seq))
                {
                    var sub = returnDossier.Submissions[seq];
                    returnDossierTemp.Submissions[seq] = sub.CloneObject();
                    returnDossierTemp.Submissions[seq].Dossier = returnDossierTemp;
                }
            }

            return returnDossierTemp;
        }

        /// <summary>
        /// Removes this session's cached paging parts, full dossiers and raw applications for one
        /// dossier key. It then drops the stored login time, so XPLoginSection issues a new token
        /// afterwards.
        /// </summary>
        public void ClearDossierCache(long dossierKey)
        {
            //Clear Cache
            //GetDossierByPaging_<dossierKey>
            //GetDossierByPaging_<dossierKey>_<module or all mode>
            //Viewer_GetFullEctdDossier_<dossierKey>
            string cacheKeyPrefix = $"{LoginSection}_GetDossierByPaging_{dossierKey}";
            
            //Clear cache for both related sequences and single
            CacheManager.ClearCacheByKeyword(cacheKeyPrefix);
            
            //Clear working and completed cache for default
            CacheManager.ClearCacheByKeyword("Completed_" + cacheKeyPrefix);

            // Covers every type, sequence-key and module variant written by GetFullEctdDossier for
            // this dossier.
            cacheKeyPrefix = $"{LoginSection}_Viewer_GetFullEctdDossier_{dossierKey}";
            CacheManager.ClearCacheByKeyword(cacheKeyPrefix);
            
            cacheKeyPrefix = $"{LoginSection}_GetDossierByPaging_RelatedSeq_{dossierKey}";
            //Clear cache for both related sequences and single
            CacheManager.ClearCacheByKeyword(cacheKeyPrefix);
            //Clear working and completed cache for default
            CacheManager.ClearCacheByKeyword("Completed_" + cacheKeyPrefix);

            // Covers every dossier-type variant of the GetDBEctdApplication entry.
            cacheKeyPrefix = $"{LoginSection}_Viewer_GetDBEctdApplication_{dossierKey}";
            CacheManager.ClearCacheByKeyword(cacheKeyPrefix);

            CacheManager.RemoveData(LoginSection + "_LoginTime");

           
        }

        /// <summary>
        /// Reduces a sequence list to its first and last entries. For example,
        /// ["0001","0002","0005"] gives "0001_0005", a single entry gives that entry, and null or
        /// empty gives "". Lists with the same first and last entries therefore produce the same
        /// key.
        /// </summary>
        private string GetSequenceKey(string[] submissionNumbers)
        {
            string sequncekey = "";
            if (submissionNumbers != null && submissionNumbers.Length != 0)
            {
                sequncekey = submissionNumbers[0];

                if (submissionNumbers.Length > 1)
                {
                    sequncekey = sequncekey + "_" + submissionNumbers[submissionNumbers.Length - 1];
                }
            }
            return sequncekey;

        }

        /// <summary>
        /// Stores a finished dossier under the key without a dossier-type part, which is the key
        /// CheckModifiedDataFromCache reads first. Working-stage dossiers get the session prefix.
        /// The stored date must equal the dossier's LastCachingDate (or MinValue) for
        /// GetDossierCache to accept the entry later.
        /// </summary>
        public void AddCacheDossier(EctdApplication ectdApplication)
        {
            string cacheKey = $"GetDossierByPaging_{ectdApplication.DossierKey}";
            if (ectdApplication.Stage == DossierStage.Working)
                cacheKey = LoginSection + "_" + cacheKey;

            AddDossierCache(cacheKey, ectdApplication.LastCachingDate.HasValue ? ectdApplication.LastCachingDate.Value : DateTime.MinValue, ectdApplication);
        }

        public EctdApplication GetFullEctdDossier(long dossierKey, EctdProcessMode mode, string dossierType, string langcode = "",
            string[] submissionNumbers = null, string expandNodeId = "", string modules = null, ReadModeType readMode = ReadModeType.DefaultView, Boolean useCache = false, int nextLeaf = -1, string[] pagingSequences = null)
        {
            // pagingSequences, when given, decide the cache key, so a filtered request shares its
            // key with the whole page it came from.
            string sequncekey = pagingSequences == null ? GetSequenceKey(submissionNumbers) : GetSequenceKey(pagingSequences);

            string cacheKey = $"{LoginSection}_Viewer_GetFullEctdDossier_{dossierKey}_{dossierType}_{sequncekey}_{modules}";
            // Without useCache the application is read straight from GetDBEctdApplication, which
            // in turn bypasses its own cache because the same flag is passed on.
            var ectdDossier = useCache ? CacheManager.GetData(cacheKey) as EctdApplication : GetDBEctdApplication(dossierKey, submissionNumbers, useCache, dossierType);
            if (useCache)
            {
                if (ectdDossier == null)
                {
                    // On a miss the freshly loaded application is stored under this key, even when
                    // it is null.
                    ectdDossier = GetDBEctdApplication(dossierKey, submissionNumbers, useCache, dossierType);
                    CacheManager.AddOrUpdate(cacheKey, ectdDossier);
                }
                else if (pagingSequences != null && submissionNumbers != null)
                {
                    var filterDossier = Util.CloneObject(ectdDossier) as EctdApplication;
                    foreach (var sequence in submissionNumbers)
                    {
                        if (ectdDossier.Submissions.ContainsKey(sequence))
                        {
                            filterDossier.Submissions[sequence] = ectdDossier.Submissions[sequence];
                        }
                    }
                    ectdDossier = filterDossier;
                }
            }

            if (ectdDossier == null)
            {
                return ectdDossier;
            }

            // A finished whole-dossier entry, or a finished entry for this module string, takes
            // priority and is returned without calling the dossier service.
            if (useCache)
            {
                var dossier = GetFullDossierFromCache(dossierKey, dossierType, modules);
                if (dossier != null)
                {
                    return dossier;
                }
            }

            var expandNodeName = expandNodeId;

            // Completed dossiers pass the plain session id to the service, and all other stages
            // pass the login-time token from XPLoginSection.
            return DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, EctdApplication>(e =>
           e.GetEctdApplication(ectdDossier, mode, langcode, expandNodeName, modules, readMode, ectdDossier.Stage == DossierStage.Completed ? LoginSection : XPLoginSection, useCache, nextLeaf));
        }

        /// <summary>
        /// Paged loader. Each call either returns a cached finished result with nextPage and
        /// nextLeaf set to -1, or loads one page or one set of leaves. The partial dossier is kept
        /// under processingKey. When work remains, the call returns nextPage, nextLeaf and
        /// nextSequences for the next request; when both end at -1 the partial dossier is promoted
        /// to a finished cache entry.
        /// </summary>
        public EctdApplication GetDossierByPaging(long dossierKey, string dossierType, EctdProcessMode mode, out string nextSequences, ref int nextPage, ref int nextLeaf,
            string langcode = "", string sequenceNumber = null, string expandNodeId = "", ModuleType module = ModuleType.ALL, ReadModeType readMode = ReadModeType.DefaultView, string view = "", string isRefresh = "", string relatedSequences = "")
        {
            var ectdApp = GetEctdApplicationWihSubmissions(dossierKey);
            // For a given type, a submission counts when its own DossierType matches, or when it
            // has none and the dossier's type matches. With no type, all submission numbers count.
            var submissionNumbers = !string.IsNullOrEmpty(dossierType)
                ? ectdApp.Submissions.Values.Where(i =>
                (!string.IsNullOrEmpty(i.DossierType) && i.DossierType == dossierType) || (string.IsNullOrEmpty(i.DossierType) && ectdApp.DossierType == dossierType)
                ).Select(y => y.SequenceNumber).ToList()
                : ectdApp.Submissions.Keys.ToList();

            var count = 0;

            nextSequences = "";
            var nextPageResult = -1;
            var nextLeafResult = -1;

            List<string> sequences = new List<string>();
            string[] moduleNumberList = new string[] { ModuleType.M1.ToString(), ModuleType.M2.ToString(), ModuleType.M3.ToString(), ModuleType.M4.ToString(), ModuleType.M5.ToString() };

            var processingKey = $"{LoginSection}_GetDossierByPaging_{dossierKey}_{dossierType}-{module}";

            // An empty module string stands for all modules. A single module other than M1
            // restricts the load to that module's name.
            var modulestr = module == ModuleType.ALL || module == ModuleType.M1 ? "" : module.ToString();

            if (view == "Single")
            {
                module = ModuleType.M1;
            }

            // cacheKey holds the finished whole dossier; processingCacheKey holds a finished part
            // for a module set or a single sequence.
            var cacheKey = $"GetDossierByPaging_{dossierKey}_{dossierType}";
            var processingCacheKey = $"GetDossierByPaging_{dossierKey}_{dossierType}-{module}";

            // Single view keys the part by sequence number and always loads all five modules,
            // "M1,M2,M3,M4,M5".
            if (view == "Single")
            {
                processingKey = $"{LoginSection}_GetDossierByPaging_{dossierKey}_{dossierType}_{sequenceNumber}";
                processingCacheKey = $"GetDossierByPaging_{dossierKey}_{dossierType}_{sequenceNumber}";
                modulestr = string.Join(',', moduleNumberList);
            }
            else if (module == ModuleType.ALL || module == ModuleType.M1)
            {
                processingKey = $"{LoginSection}_GetDossierByPaging_{dossierKey}_{dossierType}";
                processingCacheKey = $"GetDossierByPaging_{dossierKey}_{dossierType}";
                modulestr = "";
                foreach (var moduleName in moduleNumberList)
                {
                    var tempProcessingCacheKey = $"GetDossierByPaging_{dossierKey}_{dossierType}-{moduleName}";
                    if (ectdApp.Stage == DossierStage.Working)
                    {
                        tempProcessingCacheKey = "Completed_" + LoginSection + "_" + tempProcessingCacheKey;
                    }
                    if (GetDossierCache(tempProcessingCacheKey, ectdApp.LastCachingDate.HasValue ? ectdApp.LastCachingDate.Value : DateTime.MinValue) == null)
                    {
                        processingCacheKey = processingCacheKey + "-" + moduleName;
                        processingKey = processingKey + "-" + moduleName;
                        modulestr = modulestr + "," + moduleName;
                    }
                }
            }

            // Working dossiers are session-scoped, and their finished parts also carry a
            // "Completed_" prefix. Other stages use keys shared across sessions.
            if (ectdApp.Stage == DossierStage.Working)
            {
                cacheKey = LoginSection + "_" + cacheKey;
                processingCacheKey = "Completed_" + LoginSection + "_" + processingCacheKey;
            }

            modulestr = modulestr.TrimStart(',');

            // A finished whole dossier ends paging immediately.
            var dossier = GetDossierCache(cacheKey, ectdApp.LastCachingDate.HasValue ? ectdApp.LastCachingDate.Value : DateTime.MinValue);
            if (dossier != null)
            {
                nextPage = -1;
                nextLeaf = -1;
                return dossier;
            }

            // A finished part for this module set is returned as well. Outside the Single and
            // RelatedSequenceView views it is first merged into the whole-dossier entry if the
            // five modules are now all covered.
            var dossierFull = GetDossierCache(processingCacheKey, ectdApp.LastCachingDate.HasValue ? ectdApp.LastCachingDate.Value : DateTime.MinValue);
            if (dossierFull != null)
            {
                if (view != "Single" && view != "RelatedSequenceView")
                {
                    if (CheckDossierFullCache(ectdApp.Stage, dossierKey, processingCacheKey, ectdApp.LastCachingDate.HasValue ? ectdApp.LastCachingDate.Value : DateTime.MinValue, dossierType))
                    {
                        MergeDossier(ectdApp.Stage, dossierKey, processingCacheKey, ectdApp.LastCachingDate.HasValue ? ectdApp.LastCachingDate.Value : DateTime.MinValue, dossierType);
                    }
                }
                nextPage = -1;
                nextLeaf = -1;
                return dossierFull;
            }

            if (view == "RelatedSequenceView")
            {
                string simpleCacheKey = $"GetDossierByPaging_{dossierKey}_{dossierType}-{module}";
                if (ectdApp.Stage == DossierStage.Working)
                {
                    simpleCacheKey = "Completed_" + LoginSection + "_" + simpleCacheKey;
                }
                var relatedDossier = GetDossierCache(simpleCacheKey, ectdApp.LastCachingDate.HasValue ? ectdApp.LastCachingDate.Value : DateTime.MinValue);
                if (relatedDossier != null)
                {
                    nextPage = -1;
                    nextLeaf = -1;
                    return relatedDossier;
                }
            }

            // Page of submissions: at most MaxProccesingSubmission numbers from nextPage on,
            // sorted within the page only. For example, with 25 numbers, a page size of 10 and
            // nextPage 20, count is 5. Otherwise sequenceNumber is split on commas, so it must be
            // non-null whenever nextPage is negative.
            if (nextPage >= 0 && string.IsNullOrEmpty(sequenceNumber))
            {
                count = nextPage + MaxProccesingSubmission <= submissionNumbers.Count ? MaxProccesingSubmission : (submissionNumbers.Count - nextPage);
                sequences = submissionNumbers
                    .Skip(nextPage)
                    .Take(count)
                    .OrderBy((o) => o).ToList();
            }
            else
            {
                sequences.AddRange(sequenceNumber.Split(',').OrderBy((o) => o).ToList());
            }

            // On the first request (nextPage at most 0 and nextLeaf 0), the GetFullEctdDossier
            // entry for this page and module string is removed so the load below does not reuse an
            // earlier full result.
            if (nextPage <= 0 && nextLeaf == 0)
            {
                string[] moduleWithPaging = null;
                if (view != "Single")
                {
                    count = nextPage + MaxProccesingSubmission <= submissionNumbers.Count ? MaxProccesingSubmission : (submissionNumbers.Count - nextPage);
                    moduleWithPaging = submissionNumbers
                       .Skip(nextPage)
                       .Take(count)
                       .OrderBy((o) => o).ToArray();
                }
                
                var sequncekey = moduleWithPaging == null ? GetSequenceKey(sequences.ToArray()) : GetSequenceKey(moduleWithPaging);
                string cacheFullDossierKey = $"{LoginSection}_Viewer_GetFullEctdDossier_{dossierKey}_{dossierType}_{sequncekey}_{modulestr}";
                CacheManager.RemoveData(cacheFullDossierKey);
            }

            // The partial dossier accumulated by earlier calls of this paging run.
            var dossierBackup = GetDossierCache(processingKey, ectdApp.LastCachingDate.HasValue ? ectdApp.LastCachingDate.Value : DateTime.MinValue);
            List<Submission> submissionsResult = null;
            // Starts over when there is no partial dossier, or on a paged first page whose partial
            // dossier has fewer submissions than the type has.
            if (dossierBackup == null || (string.IsNullOrEmpty(sequenceNumber) && nextPage == 0 && dossierBackup.Submissions.Count < submissionNumbers.Count))
            {
                var refreshReadMode = readMode;
                // Any isRefresh value other than empty or "None" is parsed as a ReadModeType. If
                // parsing fails, TryParse leaves refreshReadMode at the enum's default value, not
                // at readMode.
                if (!string.IsNullOrEmpty(isRefresh) && isRefresh != "None")
                {
                    Enum.TryParse(isRefresh, out refreshReadMode);
                }
                dossierBackup = GetFullEctdDossier(dossierKey, mode, dossierType, langcode, sequences.ToArray(), expandNodeId, modulestr, refreshReadMode, true, nextLeaf);
                AddDossierCache(processingKey, ectdApp.LastCachingDate.HasValue ? ectdApp.LastCachingDate.Value : DateTime.MinValue, dossierBackup);
                // A null load returns null with nextPage, nextLeaf and nextSequences left as
                // already set (nextSequences is "").
                if (dossierBackup == null)
                {
                    return dossierBackup;
                }
                submissionsResult = dossierBackup.Submissions.Values.ToList();
            }
            else if (nextLeaf >= 0 || nextPage >= 0 || (!string.IsNullOrEmpty(sequenceNumber) && !dossierBackup.Submissions.ContainsKey(sequenceNumber)))
            {
                string[] moduleWithPaging = null;
                if (view != "Single")
                {
                    count = nextPage + MaxProccesingSubmission <= submissionNumbers.Count ? MaxProccesingSubmission : (submissionNumbers.Count - nextPage);
                    moduleWithPaging = submissionNumbers
                        .Skip(nextPage)
                        .Take(count)
                        .OrderBy((o) => o).ToArray();
                }
                // Passing the page as pagingSequences makes GetFullEctdDossier use the same cache
                // key that was removed on the first request.
                var otherLoadDossier = GetFullEctdDossier(dossierKey, mode, dossierType, langcode, sequences.ToArray(), expandNodeId, modulestr, readMode, true, nextLeaf, moduleWithPaging);
                submissionsResult = otherLoadDossier.Submissions.Values.ToList();
                foreach (var key in otherLoadDossier.Submissions.Keys.ToList())
                {
                    dossierBackup.Submissions[key] = otherLoadDossier.Submissions[key];
                }
            }

            // A submission with NextLeaf above 0 still has leaves to load. The first such value
            // becomes the leaf cursor, and those sequences are joined as, for example, "0003,0007"
            // while the page cursor stays where it is.
            var selectedSubmissions = submissionsResult?.Where((e) => e.NextLeaf > 0).ToList();
            if (submissionsResult != null)
            {
                if (selectedSubmissions != null && selectedSubmissions.Count > 0)
                {
                    //continue load next leaf
                    nextLeafResult = selectedSubmissions[0].NextLeaf;
                    foreach (var selectedSubmission in selectedSubmissions)
                    {
                        nextSequences = nextSequences + selectedSubmission.SequenceNumber + ",";
                    }
                    nextSequences = nextSequences.Trim(',');
                    nextPageResult = nextPage;
                }
                else if (nextPage != -1 && nextPage + MaxProccesingSubmission < submissionNumbers.Count)
                {
                    //loader next page
                    nextPageResult = MaxProccesingSubmission + nextPage;
                    sequences = submissionNumbers.Skip(nextPage).Take(count).ToList();
                    nextLeafResult = 0;
                }
            }
            // When neither branch ran (for example, a partial dossier reused with both cursors
            // negative), both cursors end at -1 and the load counts as finished.
            nextPage = nextPageResult;
            nextLeaf = nextLeafResult;

            // Finished: the partial dossier becomes the finished part, may be merged into the
            // whole dossier, and its in-progress entry is removed.
            if (nextLeaf == -1 && nextPage == -1)
            {
                
                AddDossierCache(processingCacheKey, ectdApp.LastCachingDate.HasValue ? ectdApp.LastCachingDate.Value : DateTime.MinValue, dossierBackup);
                if (view != "Single" && view != "RelatedSequenceView")
                {
                    if (CheckDossierFullCache(ectdApp.Stage, dossierKey, processingCacheKey, ectdApp.LastCachingDate.HasValue ? ectdApp.LastCachingDate.Value : DateTime.MinValue, dossierType))
                    {
                        MergeDossier(ectdApp.Stage, dossierKey, processingCacheKey, ectdApp.LastCachingDate.HasValue ? ectdApp.LastCachingDate.Value : DateTime.MinValue, dossierType);
                    }
                }
                CacheManager.RemoveData(processingKey);
            }
            return dossierBackup;
        }

        /// <summary>
        /// Merges content only into submissions that already exist in dest; source submissions with
        /// other sequence numbers are ignored. Node contents are added key by key, title lists
        /// appended, and title ids and lock sections overwritten per key. Region information and
        /// its metadata are taken from source only where dest has none. Both sides must carry ICH
        /// metadata.
        /// </summary>
        public void MergeDossier(EctdApplication dest, EctdApplication source)
        {
            foreach (var sub in source.Submissions.Values)
            {
                if (dest.Submissions.ContainsKey(sub.SequenceNumber))
                {
                    foreach (var key in sub.AllNodeContent.Keys)
                    {
                        dest.Submissions[sub.SequenceNumber].AllNodeContent.Add(key, sub.AllNodeContent[key]);
                    }
                    

                    dest.Submissions[sub.SequenceNumber].TreeNodeTitleList.AddRange(sub.TreeNodeTitleList);

                    foreach (var key in sub.TreeNodeTitleIdList.Keys)
                    {
                        dest.Submissions[sub.SequenceNumber].TreeNodeTitleIdList[key] = sub.TreeNodeTitleIdList[key];
                    }

                    //lock sections
                    if (sub.LockSections != null)
                    {
                        if (dest.Submissions[sub.SequenceNumber].LockSections == null)
                            dest.Submissions[sub.SequenceNumber].LockSections = new Dictionary<string, long>();

                        foreach (var key in sub.LockSections.Keys)
                        {
                            dest.Submissions[sub.SequenceNumber].LockSections[key] = sub.LockSections[key];
                        }
                    }

                    if (sub.RegionInformation != null)
                    {
                        if (dest.Submissions[sub.SequenceNumber].RegionInformation == null)
                        {
                            dest.Submissions[sub.SequenceNumber].RegionInformation = sub.RegionInformation;
                        }

                        if (dest.Submissions[sub.SequenceNumber].RegionInformation.Metadatas == null ||
                            dest.Submissions[sub.SequenceNumber].RegionInformation.Metadatas.Count == 0)
                        {
                            dest.Submissions[sub.SequenceNumber].RegionInformation.Metadatas = sub.RegionInformation.Metadatas;
                        }
                    }

                    MergeIchMetadata(dest.Submissions[sub.SequenceNumber].IchMetaData, sub.IchMetaData);
                }
            }
        }

        /// <summary>
        /// dest must be the finished part stored under processingKey with this date; both callers
        /// invoke this only right after that entry was read or written. Each single-module part
        /// other than processingKey is merged in and removed. A combined key such as "...-M1-M3-M5"
        /// never equals a single-module key, so every cached single part is merged. The result
        /// replaces all full-dossier entries as the whole-dossier cache entry.
        /// </summary>
        private void MergeDossier(DossierStage stage, long dossierKey, string processingKey, DateTime date, string dossierType)
        {
            string cacheKey = $"GetDossierByPaging_{dossierKey}_{dossierType}";
            string[] moduleNumberList = new string[] { ModuleType.M1.ToString(), ModuleType.M2.ToString(), ModuleType.M3.ToString(), ModuleType.M4.ToString(), ModuleType.M5.ToString() };
            var dest = GetDossierCache(processingKey, date);
            if (stage == DossierStage.Working)
            {
                cacheKey = LoginSection + "_" + cacheKey;
            }
            foreach (var moduleNumber in moduleNumberList)
            {
                var tempProcessingCacheKey = $"GetDossierByPaging_{dossierKey}_{dossierType}-{moduleNumber}";
                if (stage == DossierStage.Working)
                {
                    tempProcessingCacheKey = "Completed_" + LoginSection + "_" + tempProcessingCacheKey;
                }
                if (processingKey != tempProcessingCacheKey)
                {
                    EctdApplication source = GetDossierCache(tempProcessingCacheKey, date);
                    if (source != null)
                    {
                        MergeDossier(dest, source);
                        CacheManager.RemoveData(tempProcessingCacheKey);
                    }
                }
            }
            string cacheFullDossierKey = $"{LoginSection}_Viewer_GetFullEctdDossier_{dossierKey}_{dossierType}";
            CacheManager.ClearCacheByKeyword(cacheFullDossierKey);
            CacheManager.RemoveData(processingKey);
            AddDossierCache(cacheKey, date, dest);
        }


        /// <summary>
        /// Adds each source substance, product, novel excipient, appendix and indication entry
        /// missing from dest, matching by Equals. For a product already in dest, source excipients
        /// without a matching Value and Name are added as new ExcipientMetaData built from the
        /// value only. All lists must be non-null.
        /// </summary>
        private void MergeIchMetadata(ICHMetaData destIchMetadata, ICHMetaData sourceIchMetadata)
        {
            foreach (var subtanceMetadata in sourceIchMetadata.SubstanceMDList)
            {
                if (destIchMetadata.SubstanceMDList.FirstOrDefault((e) => e.Equals(subtanceMetadata)) == null)
                {
                    destIchMetadata.SubstanceMDList.Add(subtanceMetadata);
                }
            }

            foreach (var productMetadata in sourceIchMetadata.ProductMDList)
            {
                if (destIchMetadata.ProductMDList.FirstOrDefault((e) => e.Equals(productMetadata)) == null)
                {
                    destIchMetadata.ProductMDList.Add(productMetadata);
                }
                else
                {
                    if (productMetadata.ExcipientMDList != null && productMetadata.ExcipientMDList.Count > 0)
                    {
                        var destProMetadata = destIchMetadata.ProductMDList.FirstOrDefault((e) => e.Equals(productMetadata));
                        foreach (var excipient in productMetadata.ExcipientMDList)
                        {
                            if (destProMetadata.ExcipientMDList.FirstOrDefault((e) => string.Equals(e.Value, excipient.Value) && string.Equals(excipient.Name, e.Name)) == null)
                            {
                                destProMetadata.ExcipientMDList.Add(new ExcipientMetaData(excipient.Value));
                            }
                        }
                    }
                }
            }

            foreach (var novelMetadata in sourceIchMetadata.NovelExcipientMDList)
            {
                if (destIchMetadata.NovelExcipientMDList.FirstOrDefault((e) => e.Equals(novelMetadata)) == null)
                {
                    destIchMetadata.NovelExcipientMDList.Add(novelMetadata);
                }
            }

            foreach (var appendixMetadata in sourceIchMetadata.AppendixMDList)
            {
                if (destIchMetadata.AppendixMDList.FirstOrDefault((e) => e.Equals(appendixMetadata)) == null)
                {
                    destIchMetadata.AppendixMDList.Add(appendixMetadata);
                }
            }

            foreach (var indicationMetadata in sourceIchMetadata.IndicationMDList)
            {
                if (destIchMetadata.IndicationMDList.FirstOrDefault((e) => e.Equals(indicationMetadata)) == null)
                {
                    destIchMetadata.IndicationMDList.Add(indicationMetadata);
                }
            }
        }


        /// <summary>
        /// True when the five modules are covered, either by a cached single-module part or by a
        /// suffix of processingCacheKey. For example, "...eCTD-M1-M3-M5" with M2 and M4 parts
        /// cached marks all five. Splitting on '-' and dropping the first piece leaves only the
        /// suffixes, provided the dossier type contains no '-'.
        /// </summary>
        private bool CheckDossierFullCache(DossierStage stage, long dossierKey, string processingCacheKey, DateTime dateTime, string dossierType)
        {
            string[] moduleNumberList = new string[] { ModuleType.M1.ToString(), ModuleType.M2.ToString(), ModuleType.M3.ToString(), ModuleType.M4.ToString(), ModuleType.M5.ToString() };
            var checkList = new Dictionary<string, bool>();
            foreach (var moduleNumber in moduleNumberList)
            {
                var tempProcessingCacheKey = $"GetDossierByPaging_{dossierKey}_{dossierType}-{moduleNumber}";
                if (stage == DossierStage.Working)
                {
                    tempProcessingCacheKey = "Completed_" + LoginSection + "_" + tempProcessingCacheKey;
                }
                EctdApplication source = GetDossierCache(tempProcessingCacheKey, dateTime);
                checkList[moduleNumber] = source != null;
            }

            var lst = processingCacheKey.Split('-').ToList();
            if (lst.Count > 0)
            {
                lst.RemoveAt(0);
            }
            foreach (var item in lst)
            {
                checkList[item] = true;
            }

            return checkList.Count(m => m.Value) == 5;
        }


        /// <summary>
        /// Working dossiers always count as cached. Other stages count only when LastCachingDate is
        /// set and is not DateTime.MinValue.
        /// </summary>
        public bool CheckCacheDossierBusiness(long dossierKey)
        {
            var dossierDetail = DIContainerAccess.Instance.ResolveFunc<IDossierService, VELTATIA.TRS.Viewer.Entity.DossierView.Dossier>((e) => e.GetDossier(dossierKey));
            var hasCached = true;

            if (dossierDetail.Stage == DossierStage.Working)
            {
                return hasCached;
            }
            else
            {
                if (dossierDetail.LastCachingDate == null)
                {
                    hasCached = false;
                }
                else if (dossierDetail.LastCachingDate.Value == DateTime.MinValue)
                {
                    hasCached = false;
                }
                else
                {
                    hasCached = true;
                }
            }

            return hasCached;
        }

        /// <summary>
        /// Session-scoped cache of the dossier with its submission list; useCached false forces a
        /// reload. A null result is stored as well.
        /// </summary>
        public EctdApplication GetEctdApplicationWihSubmissions(long dossierKey, bool useCached = true)
        {
            var cacheKey = $"{LoginSection}_Viewer_GetEctdApplicationWihSubmissions_{dossierKey}";
            var dossier = CacheManager.GetData(cacheKey) as EctdApplication;
            if (dossier == null || !useCached)
            {
                dossier = GetDossierManagerBusiness(false).GetEctdApplicationByKey(dossierKey);
                CacheManager.AddOrUpdate(cacheKey, dossier);
            }
            return dossier;
        }
        /// <summary>
        /// Also clears every full-dossier entry for this key in the session, since those were built
        /// from the submission list.
        /// </summary>
        public void ClearGetEctdApplicationWihSubmissionsCache(long dossierKey)
        {
            var cacheKey = $"{LoginSection}_Viewer_GetEctdApplicationWihSubmissions_{dossierKey}";
            CacheManager.RemoveData(cacheKey);
            string cacheFullDossierKey = $"{LoginSection}_Viewer_GetFullEctdDossier_{dossierKey}";
            CacheManager.ClearCacheByKeyword(cacheFullDossierKey);
        }

        public EctdApplication GetEctdApplicationWihSubmissions(ArchiveRepository repository, string dossierName, string[] submissions = null)
        {
            return GetDossierManagerBusiness(false).GetEctdApplicationByName(repository, dossierName, submissions);
        }

        /// <summary>
        /// Not session-scoped: all sessions share one entry per dossier name. The archive and
        /// in-progress overloads use separate key prefixes, so equal names do not collide.
        /// </summary>
        public VELTATIA.TRS.Viewer.Entity.DossierView.Dossier GetDossierEntiyByName(ArchiveRepository repository, string dossierName)
        {
            var cacheKey = "Viewer_GetDossierEntiyByNameArchive_" + dossierName;
            var cacheManager = GetCacheFactory().GetCacheManager("DossierManager", typeof(DossierManager).FullName);
            var dossier = cacheManager.GetData(cacheKey) as VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
            if (dossier == null)
            {
                dossier = GetDossierManagerBusiness(false).GetDossier(repository, dossierName);
                cacheManager.AddOrUpdate(cacheKey, dossier);
            }
            return dossier;
        }

        public VELTATIA.TRS.Viewer.Entity.DossierView.Dossier GetDossierEntiyByName(EctdConnection connection, string dossierName)
        {
            var cacheKey = "Viewer_GetDossierEntiyByNameInProgress_" + dossierName;
            var cacheManager = GetCacheFactory().GetCacheManager("DossierManager", typeof(DossierManager).FullName);
            var dossier = cacheManager.GetData(cacheKey) as VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
            if (dossier == null)
            {
                dossier = GetDossierManagerBusiness(false).GetDossier(connection, dossierName);
                cacheManager.AddOrUpdate(cacheKey, dossier);
            }
            return dossier;
        }

        /// <summary>
        /// Shared across sessions and not removed by ClearDossierCache; only the per-session
        /// entries are cleared there.
        /// </summary>
        public VELTATIA.TRS.Viewer.Entity.DossierView.Dossier GetDossierEntityByKey(long dossierKey)
        {
            var cacheKey = $"Viewer_GetDBDossierByKey_{dossierKey}";
            var cacheManager = GetCacheFactory().GetCacheManager("DossierManager", typeof(DossierManager).FullName);
            var dossier = cacheManager.GetData(cacheKey) as VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
            if (dossier == null)
            {
                dossier = GetDossierManagerBusiness(false).GetDossierByDossierKey(dossierKey);
                cacheManager.AddOrUpdate(cacheKey, dossier);
            }
            return dossier;
        }

        /// <summary>
        /// Reads the dossier uncached and without a type, so mixed dossiers include both types'
        /// submissions. An eCTD4 dossier whose region is not "--" is licence-checked as "eCTD4"
        /// followed by the region, and any other dossier by its region. Access is denied first when
        /// the ACL check fails, and again when any submission has none of the five module
        /// privileges. After that, an unsupported region yields NotSupportRegion.
        /// </summary>
        public MyReviewPrivilegesResponse CheckPrivilegeWithSequenceNumber(long dossierKey, string sequenceNumber, bool isCheckPrivilegeRegion = true)
        {
            var aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
            var grantedObjectBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });
            var objectType = ObjectType.Submission;
            var supportRegion = false;
            var checkAccessRight = false;
            var userGrantedAccess = grantedObjectBusiness.GetUserGrantedAccess(CurrentUser.ID, 6L, true);
            
            var openDossier = GetDBEctdApplication(dossierKey, new string[] { sequenceNumber }, false, "");

            if (isCheckPrivilegeRegion)
            {
                //get DtdSupport
                supportRegion = DIContainerAccess.Instance.Resolve<LicenseBusiness>().GetDtdSupport((openDossier.DossierType.Equals(EctdDossierType.eCTD4.ToString()) && !openDossier.Region.Equals("--")) ? EctdDossierType.eCTD4.ToString() + openDossier.Region : openDossier.Region);
            }
            else
            {
                supportRegion = true;
            }

            //check cross check region/dossier
            if (!grantedObjectBusiness.HasAccessRight(userGrantedAccess, CurrentUser.ID, openDossier, objectType, true))
            {
                return MyReviewPrivilegesResponse.NotAccessPrivileges;
            }

            // FirstOrDefault on the dictionary yields a pair with a null Key when no submission
            // matches, so IsNullOrEmpty is true only in that case.
            if (!string.IsNullOrEmpty(openDossier.Submissions.FirstOrDefault(x => !x.Value.ModulePrivilege.M1 && !x.Value.ModulePrivilege.M2 && !x.Value.ModulePrivilege.M3 && !x.Value.ModulePrivilege.M4 && !x.Value.ModulePrivilege.M5).Key))
            {
                return MyReviewPrivilegesResponse.NotAccessPrivileges;
            }
            else
            {
                checkAccessRight = true;
            }

            if ((checkAccessRight & supportRegion))
            {
                return MyReviewPrivilegesResponse.CanAccess;
            }
            else if (!supportRegion)
            {
                return MyReviewPrivilegesResponse.NotSupportRegion;
            }
            else
            {
                return MyReviewPrivilegesResponse.NotAccessPrivileges;
            }
        }

        /// <summary>
        /// Reads cache items directly, without the date check in GetDossierCache. It looks first at
        /// the whole-dossier key and then at the module part, neither with a dossier-type part. The
        /// dossier must load as an EctdApplication, or the cast result is null and the stage check
        /// throws.
        /// </summary>
        public Boolean CheckModifiedDataFromCache(string leafID, long dossierKey, string moduleNumber, string sequenceNumber)
        {
            string cacheKey = $"GetDossierByPaging_{dossierKey}";
            string tmpCacheKey = $"GetDossierByPaging_{dossierKey}-{moduleNumber}";

            if ((GetDossierEntityByKey(dossierKey) as EctdApplication).Stage == DossierStage.Working)
            {
                cacheKey = LoginSection + "_" + cacheKey;
                tmpCacheKey = "Completed_" + LoginSection + "_" + tmpCacheKey;
            }

            DossierCacheItem tmp_dossier = CacheManager.GetData(cacheKey) as DossierCacheItem;
            if (tmp_dossier?.Dossier == null)
            {
                tmp_dossier = CacheManager.GetData(tmpCacheKey) as DossierCacheItem;
            }

            if (tmp_dossier?.Dossier == null)
            {
                return false;
            }

            if (!tmp_dossier.Dossier.Submissions.ContainsKey(sequenceNumber))
            { 
                return false;
            }
            
            //AllNodecontent情報あるかを確認
            return (tmp_dossier.Dossier.Submissions[sequenceNumber].AllNodeContent.GetLeafContent(leafID, "") != null);
        }

        /// <summary>
        /// Same ACL lookup as CheckPrivilegeWithSequenceNumber, using the HasAccessRight overload
        /// without the final flag and checking the given dossier only.
        /// </summary>
        public Boolean CheckDossierPrivilege(VELTATIA.TRS.Viewer.Entity.DossierView.Dossier dossier)
        {
            var aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
            var grantedObjectBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });
            var objectType = ObjectType.Submission;
            var userGrantedAccess = grantedObjectBusiness.GetUserGrantedAccess(CurrentUser.ID, 6L, true);

            return grantedObjectBusiness.HasAccessRight(userGrantedAccess, CurrentUser.ID, dossier, objectType);
        }
        #endregion ectd

        #region cache
        /// <summary>
        /// An entry is valid only when its stored date equals the given date exactly. A mismatched
        /// entry is removed on read, so a new LastCachingDate invalidates every part lazily. For
        /// example, parts stored with MinValue disappear once the dossier gets a real caching date.
        /// </summary>
        private EctdApplication GetDossierCache(string cacheKey, DateTime date)
        {
            var dossierCacheItem = CacheManager.GetData(cacheKey) as DossierCacheItem;
            if (dossierCacheItem != null && dossierCacheItem.CacheDate == date)
            {
                return dossierCacheItem.Dossier;
            }
            else if (dossierCacheItem != null)
            {
                //cached dossier is expired
                CacheManager.RemoveData(cacheKey);
            }
            return null;
        }

        /// <summary>
        /// Stored permanently; the date comparison in GetDossierCache is the only thing that
        /// retires these entries.
        /// </summary>
        private void AddDossierCache(string cacheKey, DateTime date, EctdApplication dossier)
        {
            CacheManager.AddOrUpdatePermanently(cacheKey, new DossierCacheItem
            {
                CacheDate = date,
                Dossier = dossier
            });
        }
        #endregion

        #region Exchange
        public void ApplyModulePriviledge(EctdApplication ectdApplication)
        {
            var ectdBusiness = GetEctdManagerBusiness(ectdApplication.Region, ectdApplication.DossierType);
            ectdBusiness.ApplyPrivilege(ectdApplication);
        }

        #endregion

        #region Partial Loading
        /// <summary>
        /// Checks the finished whole dossier (session-scoped for Working dossiers) and then a part
        /// for the given module string. The part key has neither the session nor the "Completed_"
        /// prefix, so it matches only parts written for non-Working dossiers.
        /// </summary>
        public EctdApplication GetFullDossierFromCache(long dossierKey, string dossierType, string module = null)
        {
            var dossierWihSubmisions = GetEctdApplicationWihSubmissions(dossierKey);
            if (dossierWihSubmisions == null)
            {
                return null;
            }

            string cacheKey = $"GetDossierByPaging_{dossierKey}_{dossierType}";
            if (dossierWihSubmisions.Stage == DossierStage.Working)
            {
                cacheKey = LoginSection + "_" + cacheKey;
            }
            var dossier = GetDossierCache(cacheKey, dossierWihSubmisions.LastCachingDate.HasValue ? dossierWihSubmisions.LastCachingDate.Value : DateTime.MinValue);
            if (dossier != null)
            {
                return dossier;
            }

            if (!string.IsNullOrEmpty(module))
            {
                string fullCacheKey = $"GetDossierByPaging_{dossierKey}_{dossierType}-{module}";
                dossier = GetDossierCache(fullCacheKey, dossierWihSubmisions.LastCachingDate.HasValue ? dossierWihSubmisions.LastCachingDate.Value : DateTime.MinValue);
                if (dossier != null)
                {
                    return dossier;
                }
            }

            return null;
        }

        public EctdApplication GetFullSingleViewDossierFromCache(long dossierKey, string dossierType, string sequenceNumber)
        {
            var dossierWihSubmisions = GetEctdApplicationWihSubmissions(dossierKey);
            if (dossierWihSubmisions == null)
            {
                return null;
            }

            // The key that GetDossierByPaging stores a finished single view under.
            string cacheKey = $"GetDossierByPaging_{dossierKey}_{dossierType}_{sequenceNumber}";
            // Working dossiers keep finished single views under the session and "Completed_"
            // prefix, as GetDossierByPaging writes them.
            if (dossierWihSubmisions.Stage == DossierStage.Working)
            {
                cacheKey = "Completed_" + LoginSection + "_" + cacheKey;
            }
            var dossier = GetDossierCache(cacheKey, dossierWihSubmisions.LastCachingDate.HasValue ? dossierWihSubmisions.LastCachingDate.Value : DateTime.MinValue);
            if (dossier != null)
            {
                return dossier;
            }

            return null;
        }

        /// <summary>
        /// Not cached: every call asks the region and type manager for the workflow status again.
        /// </summary>
        public Dictionary<string, WorkflowStatus> GetListWorklowStatusFromDB(EctdApplication ectdApplication, long dossierKey)
        {
            var ectdBusiness = GetEctdManagerBusiness(ectdApplication.Region, ectdApplication.DossierType);
            return ectdBusiness.GetWorkflowStatusForReport(dossierKey);
        }
        /// <summary>
        /// Only reads the cache. On a miss it returns a new empty dictionary, which is not stored,
        /// so callers get a non-null result either way. The key has no session part.
        /// </summary>
        public Dictionary<long, Dictionary<string, WorkflowStatus>> GetListWorklowStatusFromDBFromCache(EctdApplication ectdApplication)
        {
            var cacheKey = $"GetListWorklowStatusFromDB_{ectdApplication.DossierKey}_{ectdApplication.DossierType}";
            var dbWorkflowStatus = CacheManager.GetData(cacheKey) as Dictionary<long, Dictionary<string, WorkflowStatus>>;

            if (dbWorkflowStatus == null)
            {
                dbWorkflowStatus = new Dictionary<long, Dictionary<string, WorkflowStatus>>();
            }
            return dbWorkflowStatus;
        }
        public void ClearListWorklowStatusCache(EctdApplication ectdApplication)
        {
            var cacheKey = $"GetListWorklowStatusFromDB_{ectdApplication.DossierKey}_{ectdApplication.DossierType}";
            CacheManager.RemoveData(cacheKey);
        }
        #endregion
    }
}
