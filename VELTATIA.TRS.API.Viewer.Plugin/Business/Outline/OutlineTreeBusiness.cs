/*
 * Builds the data behind the dossier outline viewer. It checks a dossier request, checks the
 * user's rights and licence, loads the dossier through the dossier manager's cache, and returns
 * the tree, module privileges, search results and download entries the client shows. GetDossier
 * drives the main path: ValidateInputDossiers, then ValidateAccessDossiers, then
 * GetFillDataDossier, and each step writes its flags and error message into one shared
 * OutlineModel. Initial loading, node expansion, content search and archive refresh are paged: the
 * caller passes a page or leaf index and gets back the next one, or -1 when the run is over. Work
 * that depends on the dossier type goes to an outline business looked up by name, and most
 * collaborators come from DIContainerAccess rather than the constructor.
 */
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.API.Viewer.Plugin.Business.OutlineTree;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers;
using VELTATIA.TRS.API.Viewer.Plugin.Models.NodeAttribute;
using VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionWorkflow;
using VELTATIA.TRS.Viewer.Ectd.Region.DossierView.Logic;
using VELTATIA.TRS.Viewer.Ectd.Region.DossierView.Logic.ContentSearch;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity.Report;
using VELTATIA.TRS.Viewer.JobView.Logic;
using VELTATIA.TRS.Viewer.NonEctd.Entity;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.Viewer.Plugin;
using DossierView = VELTATIA.TRS.Viewer.Entity.DossierView;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using System.Threading;
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using System.Threading.Tasks;
using VELTATIA.TRS.Cache;
using Unity;
using VELTATIA.TRS.Viewer.Dossier;
using System.Configuration;
using VELTATIA.TRS.Viewer.Ectd;
using System.IO;
using System.Web;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Viewer.EctdDossier;
using VELTATIA.TRS.Viewer.JobView.Entity;
using EctdApplication = VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication;
using ApiResult = VELTATIA.TRS.API.Core.Models.ApiResult;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using ErrorMessage = VELTATIA.TRS.API.Core.Models.ErrorMessage;
using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Outline
{
    /// <summary>
    /// Instance state is built up lazily: the job dossier manager and the cache manager are created
    /// on first use and then kept for the life of the instance. JobDossierManager keeps whatever
    /// CurrentUser was when it was first read.
    /// </summary>
    public class OutlineTreeBusiness : ViewerBaseBusiness
    {
        /// <summary>
        /// Localized strings passed to the dossier-type outline business in
        /// ProcessTreeViewNodeExpand. A non-null resources argument given to that method replaces
        /// this value for the call.
        /// </summary>
        public Dictionary<string, string> Resources { get; set; }
        private readonly ApiUserService _apiUserService;
        private readonly ApiLoginService _apiLoginService;
        private DossierManager _dossierManager;
        private AgentBusineess _agentBusiness;
        /// <summary>
        /// This field and Log below both ask log4net for a logger of the same type, so messages
        /// from either are written under the same logger name.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(OutlineTreeBusiness));
        private static ILog Log = LogManager.GetLogger(typeof(OutlineTreeBusiness));
        private IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Reads the "SessionId" item of the current HTTP context as text with its hyphens removed,
        /// and uses it as a per-session prefix for cache keys. It is null when there is no
        /// accessor, no context or no such item. RefreshArchivedDossier builds its per-session
        /// cache key from it.
        /// </summary>
        private string LoginSection { get { return _httpContextAccessor?.HttpContext?.Items["SessionId"]?.ToString().Replace("-", ""); } }
        private IJobDossierManager _jobDossierManager;
        private IDossierSearchDBAccess _dossierSearchDBAccessWithTransaction;
        private IDossierSearchDBAccess _dossierSearchDBAccessWithoutTransaction;
        private string CacheConfigFolder = CacheConfiguration.Instance.GetCacheUrl();
        private AnnotationReportBusiness _annotationReportBusiness;
        private Cache.ICacheManager _cacheManager;

        /// <summary>
        /// The dossier manager, agent business and annotation report business are resolved from the
        /// global container here. The user service, login service and HTTP context accessor come in
        /// as arguments. GetCacheFactory is filled in afterwards by property injection, so
        /// CacheManager must not be read from inside the constructor.
        /// </summary>
        public OutlineTreeBusiness(ApiUserService apiUserService, ApiLoginService apiLoginService, IHttpContextAccessor httpContextAccessor)
        {
            _dossierManager = DIContainerAccess.Instance.Resolve<DossierManager>();
            _agentBusiness = DIContainerAccess.Instance.Resolve<AgentBusineess>();
            _annotationReportBusiness = DIContainerAccess.Instance.Resolve<AnnotationReportBusiness>();
            _apiLoginService = apiLoginService;
            _apiUserService = apiUserService;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Builds a new privileges business on every read, each time over a new ACL DB access
        /// created with the false flag. Nothing is cached, so GetPrivilegeOpenRFM, which reads this
        /// once for the user and once per group, gets a fresh pair each time.
        /// </summary>
        private IUserPrivilegesBusiness UserPrivilegesBusiness
        {
            get
            {
                IAclEntryDBAccess aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object>() { false });
                return DIContainerAccess.Instance.Resolve<IUserPrivilegesBusiness>(new List<object>() { aclEntryDBAccess });
            }
        }

        /// <summary>
        /// Looks up a named registration made of the region in upper case, the dossier type passed
        /// through ToSentenceCase, and the suffix "Manager". The granted-object business and
        /// CurrentUser are passed as constructor values. A null region or dossier type throws
        /// before the lookup.
        /// </summary>
        protected IEctdManagerBusiness GetEctdManagerBusiness(string regionName, string dossierType)
        {
            IAclEntryDBAccess aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object>() { false });
            IGrantedObjectBusiness iGrantedObjectBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { aclEntryDBAccess });
            return DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>(regionName.ToUpper() + dossierType.ToSentenceCase() + "Manager", new List<object>() { iGrantedObjectBusiness, CurrentUser });
        }

        private IDossierSearchBusiness GetDossierSearchBusiness(bool isTransaction = false)
        {
            return DIContainerAccess.Instance.Resolve<IDossierSearchBusiness>(new List<object>() { GetDossierSearchDBAccess(isTransaction), CurrentUser });
        }

        private IDossierSearchDBAccess GetDossierSearchDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                return _dossierSearchDBAccessWithTransaction ?? (_dossierSearchDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IDossierSearchDBAccess>(new List<object>() { true }));
            }
            return _dossierSearchDBAccessWithoutTransaction ?? (_dossierSearchDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IDossierSearchDBAccess>(new List<object>() { false }));
        }

        /// <summary>
        /// Unlike the search accessor, this one is not cached: every call gets a new DB access
        /// instance, with the flag passed as its single constructor value.
        /// </summary>
        protected IDossierDBAccess GetDossierDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                return DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object>() { true });
            }
            return DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object>() { false });
        }

        /// <summary>
        /// Resolves the outline business registered under the dossier type followed by
        /// "OutlineBusness". Tree building, node expansion, repository URLs, comment filtering and
        /// non-primary notification all go through the instance returned here, so a dossier type
        /// with no such registration cannot be shown.
        /// </summary>
        private EctdOutlineBusness GetOutlineBusinessInstaince(string dossierType)
        {
            return DIContainerAccess.Instance.Resolve<EctdOutlineBusness>(dossierType + "OutlineBusness");
        }

        /// <summary>
        /// The transaction flag goes to the user-group DB access, and the group business is built
        /// over it. Each call returns a new pair.
        /// </summary>
        private IUserGroupBusiness CreateUserGroupBusiness(bool isTransaction = false)
        {
            IUserGroupDBAccess userGroupDBAccess = DIContainerAccess.Instance.Resolve<IUserGroupDBAccess>(new List<object>() { isTransaction });
            return DIContainerAccess.Instance.Resolve<IUserGroupBusiness>(new List<object>() { userGroupDBAccess });
        }

        /// <summary>
        /// Created on first read with the CurrentUser of that moment, then reused.
        /// GetUpdatedSequences reads it once per checked submission.
        /// </summary>
        private IJobDossierManager JobDossierManager
        {
            get
            {
                if (_jobDossierManager == null)
                    _jobDossierManager = DIContainerAccess.Instance.Resolve<IJobDossierManager>(new List<object>() { CurrentUser });
                return _jobDossierManager;
            }
        }

        /// <summary>
        /// Cache manager registered as "DossierManager" and keyed by the full type name of
        /// DossierManager. It is created on first read through the injected GetCacheFactory.
        /// RefreshArchivedDossier removes its per-session dossier entry from this cache on the
        /// first page.
        /// </summary>
        private VELTATIA.TRS.Cache.ICacheManager CacheManager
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
        /// Unity fills this through property injection once the instance is built. CacheManager
        /// calls it on first read.
        /// </summary>
        [Dependency]
        public Func<VELTATIA.TRS.Cache.ICacheFactory> GetCacheFactory { get; set; }

        /// <summary>
        /// True only when the dossier exists, is still InProgress and has no Connection set. A key
        /// that is not a valid integer makes int.Parse throw before the lookup. The result is
        /// computed synchronously and only wrapped in a completed task.
        /// </summary>
        public async Task<bool> CheckConnectionDossierXP(string dossierKey)
        {
            bool isConnectionXP = false;
            var dossier = DIContainerAccess.Instance.ResolveFunc<IDossierService, DossierView.Dossier>(service => service.GetDossier(int.Parse(dossierKey)));
            if (dossier != null && dossier.Stage == DossierStage.InProgress && dossier.Connection == null)
            {
                isConnectionXP = true;
            }
            return await Task.FromResult(isConnectionXP);
        }

        /// <summary>
        /// Decides which dossier the request means. A non-empty key wins and is accepted without a
        /// name lookup; the access check later decides whether it exists. With only a name, the
        /// name must match exactly one dossier, whose key is then written into result. IsValidInput
        /// is set only on the accepting path.
        /// </summary>
        private bool ValidateInputDossiers(string dossierKey, string dossierName, Dictionary<string, string> stringLocalizer, VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree.OutlineModel result)
        {
            // Neither key nor name was given, so there is nothing to look up. The URLInvalid
            // message is returned and IsValidInput stays false.
            if (string.IsNullOrEmpty(dossierKey) && string.IsNullOrEmpty(dossierName))
            {
                result.ErrorMessage = stringLocalizer["OutlineTree.GetDossier.URLInvalid"];
                return false;
            }
            if (string.IsNullOrEmpty(dossierKey) && !string.IsNullOrEmpty(dossierName))
            {
                // The name lookup fills NumberDossierNameMatch, which tells the caller how many
                // dossiers carry this name. That count is kept on every outcome, not only on
                // success.
                var listDossier = GetDossierListByName(dossierName);
                result.NumberDossierNameMatch = listDossier.Count;
                if (result.NumberDossierNameMatch == 0)
                {
                    result.ErrorMessage = string.Format(stringLocalizer["OutlineTree.GetDossier.InvalidInput"], dossierName);
                    return false;
                }
                // Several dossiers share the name. False is returned with no ErrorMessage, so the
                // match count is the only thing that tells this case apart from the others.
                if (result.NumberDossierNameMatch > 1)
                {
                    return false;
                }
                if (result.NumberDossierNameMatch == 1)
                {
                    // The single match's key replaces the 0 that GetDossier stored after failing
                    // to parse the empty key. ValidateAccessDossiers reads result.DossierKey next,
                    // so this assignment must happen before it.
                    result.DossierKey = listDossier[0].DossierKey;
                }
            }
            result.IsValidInput = true;
            return true;
        }

        /// <summary>
        /// Reads the outline settings from the viewer app settings. CollapseOnSearch and
        /// LimitNodeExpandAll are required: if either is missing or does not parse, the exception
        /// is logged and thrown again. The submission-download and PDF-viewer settings are
        /// optional.
        /// </summary>
        public OutlineTreeConfigModel GetOulineTreeConfig()
        {
            try
            {
                string CollapseOnSearchConfig = ViewerAppSettings.Configuration?.AppSettings.Settings?["OutlineTree.CollapseOnSearch"].Value;
                string LimitNodeExpandAll = ViewerAppSettings.Configuration?.AppSettings.Settings?["OutlineTree.LimitNodeExpandAll"].Value;
                string enableSubmissionDownloadSetting = ViewerAppSettings.Configuration?.AppSettings.Settings?["EnableSubmissionDownload"]?.Value;
                string enablePDFViewerSetting = ViewerAppSettings.Configuration?.AppSettings.Settings?["EnablePDFViewer"]?.Value;
                bool enableSubmissionDownload;
                // A missing or non-boolean download setting, for example "yes", fails TryParse and
                // falls back to true, so downloads stay enabled unless the setting says "false".
                if (!bool.TryParse(enableSubmissionDownloadSetting, out enableSubmissionDownload))
                {
                    enableSubmissionDownload = true;
                }

                bool enablePDFViewer;
                // The PDF viewer works the other way round: anything other than a parsable "true"
                // leaves it off.
                if (!bool.TryParse(enablePDFViewerSetting, out enablePDFViewer))
                {
                    enablePDFViewer = false;
                }

                // bool.Parse ignores case, so "True" and "false" both work. LimitNodeExpandAll
                // must be a whole number, or int.Parse throws into the catch below.
                return new OutlineTreeConfigModel { CollapseOnSearch = bool.Parse(CollapseOnSearchConfig), LimitNodeExpandAll = int.Parse(LimitNodeExpandAll), IsnableDownload = enableSubmissionDownload, EnablePDFViewer = enablePDFViewer };
            }
            catch (Exception ex)
            {
                _log.Error("Can't get outline tree config", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Removes one cached privilege entry for the user. The boolean is interpolated as "True",
        /// so for user key 42 the key is "Viewer_Priviledge_Mode_42_True". Only that variant is
        /// removed from the "AdminAccessBusiness" / "Viewer_Priviledge" cache, and only if it is
        /// present.
        /// </summary>
        private void ClearPriviledgeUserCache(long userKey)
        {
            const bool isAllowAccessNotDownload = true;
            string userPermissionKey = $"Viewer_Priviledge_Mode_{userKey}_{isAllowAccessNotDownload}";
            var cacheManager = DIContainerAccess.Instance.Resolve<ICacheFactory>().GetCacheManager("AdminAccessBusiness", "Viewer_Priviledge");
            if (cacheManager.GetData(userPermissionKey) != null)
            {
                cacheManager.RemoveData(userPermissionKey);
            }
        }

        /// <summary>
        /// Builds the outline for one dossier. The input is validated first, then access, and only
        /// then is any data loaded, so a failure on either check returns result with just its flags
        /// and ErrorMessage set.
        /// </summary>
        public async Task<OutlineModel> GetDossier(string dossierKey, string dossierName, string sequenceNumber, string view,
                        LeafNode selectedNode, List<LeafNode> sequenceTree, Dictionary<string, string> stringLocalizer, bool useCache, string langcode = "", bool isOpened = false, CancellationToken token = default, bool isRefresh = false, bool isTOC = false, string dossierType = "")
        {
            OutlineModel result = new OutlineModel();
            // Cancellation is checked only here, before any work. It returns a brand-new model
            // rather than result, so not even DossierName or SelectedSub is echoed back.
            if (token.IsCancellationRequested)
            {
                return await Task.FromResult(new VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree.OutlineModel());
            }
            
            // A null langcode is turned into an empty string before it reaches the dossier manager
            // calls in GetFillDataDossier.
            if (langcode == null)
            {
                langcode = string.Empty;
            }
            result.DossierName = dossierName;
            // A key that is missing or not numeric becomes 0 here. ValidateInputDossiers may then
            // replace it with the key found by name.
            result.DossierKey = long.TryParse(dossierKey, out long longDossierKey) ? longDossierKey : 0;
            result.SelectedSub = sequenceNumber;

            // The conditional runs the access check only when the input was accepted. On either
            // failure dossier is null, and result keeps whatever flags and message the failing
            // step set.
            Dossier dossier = ValidateInputDossiers(dossierKey, dossierName, stringLocalizer, result) ? ValidateAccessDossiers(stringLocalizer, result) : null;
            // ValidateAccessDossiers can return a dossier while clearing isSupportRegion when the
            // licence does not support the region. That case also stops here, before any data is
            // loaded.
            if (dossier == null || !result.isSupportRegion)
            {
                return await Task.FromResult(result);
            }

            // The current user's cached privilege entry is dropped before loading, so the next
            // read of that key goes to its source instead of the cache.
            ClearPriviledgeUserCache(CurrentUser.ID);

            result.Region = dossier.Region;
            result.DossierStage = (int)dossier.Stage;
            result.DossierType = dossier.DossierType;
            // The hierarchy flag is read only for cached dossiers, and their Repository is
            // dereferenced without a null check.
            if (dossier.Stage == DossierStage.Cached)
            {
                result.IsNonhieStructure = dossier.Repository.NonHierarchyStructure == true;
            }
            // ValidateAccessDossiers returns null for NonEctdApplication, so only other dossier
            // kinds reach this call. The result model is filled in place.
            GetFillDataDossier(dossier as EctdApplication, sequenceNumber, sequenceTree, selectedNode, view, langcode, stringLocalizer, result, isRefresh, isTOC, dossierType);
            // Only opening in the cumulative view counts as a visit: it updates the last-opened
            // date, logs the opening unless isOpened is true, and records the dossier as recent.
            // Single, related and refresh loads skip all three.
            if(dossier != null && view == "CummulateTreeView")
            {
                UpdateDossierLastOpenedDate(dossier, DateTime.Now, isOpened);
                await DIContainerAccess.Instance.Resolve<RecentDossierBusiness>().SaveRecentDossier(dossier.DossierKey);
            }
            // The mixed-dossier flag is copied last, from the same object the access check added
            // the licensed submissions to.
            result.IsMixedDossier = (dossier as EctdApplication).IsMixedDossier;
            return await Task.FromResult(result);
        }
        /// <summary>
        /// Warms the cache one page of sequence numbers at a time, newest first by string order. It
        /// returns null on cancellation, on a missing dossier and on any exception, and for an
        /// InProgress dossier it returns NextPage -1 without loading anything.
        /// </summary>
        public async Task<IntialDossierModel> IntialDossier(IntialDossierRequestModel model, System.Threading.CancellationToken token = default)
        {
            IntialDossierModel result = new IntialDossierModel { NextPage = -1 };

            try
            {
                if (token.IsCancellationRequested)
                {
                    return null;
                }

                var dbDossier = _dossierManager.GetEctdApplicationWihSubmissions(model.DossierKey, true);
                if (dbDossier == null)
                {
                    return null;
                }

                if (dbDossier.Stage == DossierStage.InProgress)
                {
                    return await Task.FromResult(result);
                }

                // Keys are sorted in descending string order, so zero-padded sequence numbers such
                // as "0010" come before "0009".
                var allSeqs = dbDossier.Submissions.Keys.OrderByDescending(s => s).ToList();
                int currentPageSize = 0;
                List<string> seqsToRefresh = new List<string>();

                // A negative NextPage means no paging: seqsToRefresh stays empty and an empty
                // array is passed to the load below.
                int pageIndex = model.NextPage;
                if (pageIndex >= 0)
                {
                    // Takes a full page unless fewer sequences remain. With a page size of 10 and
                    // 25 sequences: index 0 gives 10, index 10 gives 10, and index 20 gives 25 -
                    // 20 = 5.
                    currentPageSize = (pageIndex + MaxProccesingSubmission) < allSeqs.Count 
                        ? MaxProccesingSubmission 
                        : allSeqs.Count - pageIndex;
                    
                    seqsToRefresh = allSeqs.Skip(pageIndex).Take(currentPageSize).ToList();
                }

                _dossierManager.GetFullEctdDossier(model.DossierKey, EctdProcessMode.GetFromDbToCache, 
                    model.DossierType, model.LangCode, seqsToRefresh.ToArray(), string.Empty, string.Empty, 
                    ReadModeType.InitialDossier, isUpdateFolderExtracted: true);

                // Advances only while sequences remain past this page. In the same example, index
                // 10 returns NextPage 20, while index 20 leaves NextPage at -1 because 30 is not
                // below 25.
                if (pageIndex != -1 && (pageIndex + MaxProccesingSubmission) < dbDossier.Submissions.Keys.Count)
                {
                    result.NextPage = MaxProccesingSubmission + pageIndex;
                }
                return await Task.FromResult(result);
            }
            catch (Exception ex)
            {
                _log.Error("IntialDossier " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Runs the access checks in a fixed order: existence, cache-location mapping, user rights,
        /// granted and licensed submissions, DMS type, eCTD kind and caching state. Each check that
        /// passes sets its flag on result before the next one runs, so the caller can tell from the
        /// flags how far the dossier got. The dossier is returned only when every check passes.
        /// </summary>
        private Dossier ValidateAccessDossiers(Dictionary<string, string> stringLocalizer, OutlineModel result)
        {
            var dossier = DIContainerAccess.Instance.ResolveFunc<IDossierService, Dossier>(service => service.GetDossier(result.DossierKey));

            if (dossier == null)
            {
                result.ErrorMessage = stringLocalizer["OutlineTree.GetDossier.InAccessible"];
                return null;
            }

            // When the cache lives in the DMS, the current credential must have DMS mappings for
            // the cache location. Otherwise IsNotMappingToCacheLocationDms is set and the message
            // names the credential's user, if any.
            if (CacheConfiguration.Instance.IsDMSCachePath())
            {
                DmsCredential credential = DmsAccessUtil.CreateDmsCacheLocationCredential(DmsCredential);
                if (credential?.DmsMappings == null)
                {
                    result.ErrorMessage = string.Format(stringLocalizer["Dossier.NoMapping.CacheLocation"], credential?.UserName);
                    result.IsNotMappingToCacheLocationDms = true;
                    return null;
                }
            }
            // These flags are set before the rights check, so a user who is refused still sees
            // CanGetDossier and isSupportRegion as true, with only the AccessDenied message to
            // tell them apart.
            result.CanGetDossier = true;
            result.isSupportRegion = true;

            if (!DIContainerAccess.Instance.ResolveFunc<IUserManagementService, bool>(service => service.HasAccessRightToDossier(CurrentUser.ID, result.DossierKey)))
            {
                result.ErrorMessage = stringLocalizer["Common.Error.AccessDenied"];
                return null;
            }

            // For eCTD dossiers the submissions the user is granted are written into the dossier's
            // own Submissions dictionary by sequence number, replacing any entry already stored
            // under that key.
            if (dossier is VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication)
            {
                var submissions = DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, List<Submission>>(service => service.GetGrantedAccessSubmissions(result.DossierKey, CurrentUser));
                var eCTDDossier = dossier as VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication;
                var license = DIContainerAccess.Instance.Resolve<LicenseBusiness>();

                foreach (var submission in submissions)
                {
                    // In a mixed dossier each submission is licensed separately, under its own
                    // dossier type or, if that is empty, the dossier's. Unlicensed submissions are
                    // left out of the dictionary.
                    if ((dossier as VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication).IsMixedDossier)
                    {
                        string subDossierType = !string.IsNullOrEmpty(submission.DossierType) ? submission.DossierType : dossier.DossierType;
                        if (!license.CheckLicenseMixDossier(subDossierType, dossier.Region))
                        {
                            continue;
                        }
                    }
                    eCTDDossier.Submissions[submission.SequenceNumber] = submission;
                }
                // eCTD4 dossiers are licensed under "eCTD4" followed by the region, for example
                // "eCTD4EU". A NoneCTD dossier with region "--" skips the licence lookup and keeps
                // isSupportRegion true. A false result does not stop this method; GetDossier
                // checks the flag afterwards.
                if (dossier.DossierType == "eCTD4")
                {
                    result.isSupportRegion = license.GetDtdSupport(string.Format("eCTD4{0}", dossier.Region));
                }
                else if (!(dossier.DossierType == "NoneCTD" && dossier.Region == "--"))
                {
                    result.isSupportRegion = license.GetDtdSupport(dossier.Region);
                }

                // This checks the submissions left after the licence filter, so a dossier whose
                // granted submissions were all filtered out is refused here as well.
                if (!eCTDDossier.Submissions.Any())
                {
                    result.ErrorMessage = stringLocalizer["Dossier.NoSubmissionPrivilege"];
                    result.IsNotHasPrivilegesOnSequence = true;
                    return null;
                }
            }

            result.CanAccessDossier = true;
            // The archive type must be one the viewer's DMS access supports. If not, the message
            // names the type and IsDmsTypeSupport stays false.
            if (!IsDmsTypeSupported(dossier.ArchiveType))
            {
                result.ErrorMessage = string.Format(stringLocalizer["OutlineTree.GetDossier.NotSupportDmsType"], dossier.ArchiveType);
                return null;
            }
            result.IsDmsTypeSupport = true;
            result.IsSupportedDossier = true;

            // Non-eCTD dossiers pass all checks and get their kind flags set, but null is returned
            // so GetDossier stops before any eCTD tree is built.
            if (dossier is NonEctdApplication)
            {
                result.IsNonEctdDossier = true;
                result.IsEctdDossier = false;
                return null;
            }
            result.IsEctdDossier = true;
            result.IsInProgress = false;

            // A cached dossier also needs a real caching date. If the date is missing or
            // DateTime.MinValue, null is returned with IsDossierCached still false, even though
            // volume and location access were already reported.
            if (dossier.Stage == DossierStage.Cached)
            {
                result.CanAccessVolume = true;
                result.CanAccessDossierLocation = true;
                if (!dossier.LastCachingDate.HasValue || dossier.LastCachingDate == DateTime.MinValue)
                {
                    return null;
                }
                result.IsDossierCached = true;
                result.CanAccessToSubmissions = true;
                return dossier;
            }

            // Any stage other than Cached is let through with every access flag set. IsInProgress
            // is the only thing that tells the InProgress stage apart.
            result.CanAccessToSubmissions = true;
            result.CanAccessVolume = true;
            result.CanAccessDossierLocation = true;
            result.IsDossierCached = true;
            result.IsInProgress = dossier.Stage == DossierStage.InProgress;
            return dossier;
        }

        /// <summary>
        /// A lighter form of the access check: dossier rights, plus at least one granted submission
        /// when the dossier is eCTD. Unlike ValidateAccessDossiers, it makes no licence, DMS or
        /// caching checks.
        /// </summary>
        public bool CheckAccessDossiers(long dossierKey, bool isECTD)
        {
            if (!DIContainerAccess.Instance.ResolveFunc<IUserManagementService, bool>(service => service.HasAccessRightToDossier(CurrentUser.ID, dossierKey)))
            {
                return false;
            }

            if (!isECTD)
            {
                return true;
            }
            var submissions = DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, List<Submission>>(service => service.GetGrantedAccessSubmissions(dossierKey, CurrentUser));

            if (!submissions.Any())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the full dossier for the requested view and fills result with the dossier model,
        /// per-sequence privileges, warnings, the tree and the combined module privileges. The
        /// dossier passed in must already hold the granted submissions added by
        /// ValidateAccessDossiers.
        /// </summary>
        private void GetFillDataDossier(EctdApplication dossier, string sequenceNumber, List<LeafNode> sequenceTree, LeafNode selectedNode, string view, string langcode, Dictionary<string, string> stringLocalizer, OutlineModel result, bool isRefresh, bool isTOC, string dossierType)
        {

            // Both cached lookups for this dossier are cleared first, so the load below reads
            // submissions and workflow statuses afresh instead of an earlier copy.
            _dossierManager.ClearGetEctdApplicationWihSubmissionsCache(dossier.DossierKey);
            _dossierManager.ClearListWorklowStatusCache(dossier);

            string[] seqs = null;
            // With no dossier type given, the type of the last submission in the dictionary's
            // order is used, falling back to the dossier's own type. Last() throws on an empty
            // dictionary; ValidateAccessDossiers returns null in that case, so GetDossier never
            // gets this far with an empty one.
            if (string.IsNullOrEmpty(dossierType))
            {
                var keyValuePair = dossier.Submissions.Last();
                dossierType = keyValuePair.Value.DossierType;
                if (string.IsNullOrEmpty(dossierType))
                {
                    dossierType = dossier.DossierType;
                }
            }

            // Only a Single view that is not a refresh limits the load to the one requested
            // sequence. Every other case passes null for the sequence list.
            if (view == "Single" && !isRefresh)
            {
                seqs = new string[] { sequenceNumber };
            }
            ReadModeType readMode = ReadModeType.CummulateTreeView;
            // A view name that matches a ReadModeType member, such as "CummulateTreeView", selects
            // that read mode.
            Enum.TryParse(view, out readMode);

            // A refresh in any view other than the cumulative one always uses
            // RandomSubmissionWhenRefresh, whatever the view name parsed to.
            if (isRefresh && view != "CummulateTreeView")
            {
                readMode = ReadModeType.RandomSubmissionWhenRefresh;
            }

            // For a dossier still in progress, opening the cumulative view or refreshing drops its
            // cached copy, so the next load rebuilds from the database.
            if (dossier.Stage == DossierStage.InProgress && ((view == "CummulateTreeView") | isRefresh))
            {
                _dossierManager.ClearDossierCache(dossier.DossierKey);
            }

            var fullDossier = _dossierManager.GetFullEctdDossier(dossier.DossierKey, EctdProcessMode.GetFromDbToCache, dossierType, langcode, seqs, string.Empty, string.Empty, readMode);
            result.Dossier = DossierEntity2DossierModel(fullDossier);
            // Keys come from the loaded dossier's dictionary, so they are unique. Add would throw
            // only if result already held one of them.
            foreach (var seq in fullDossier.Submissions)
            {
                result.ModulePrivilegeBySequence.Add(seq.Key, seq.Value.ModulePrivilege);
            }


            // For a cached EAEU dossier, the index file name is taken to be wrong when no
            // submission has region information. With three submissions all lacking it, the count
            // 3 equals the total 3 and the flag turns false. A dossier with zero submissions also
            // matches, since 0 equals 0.
            if (fullDossier.DossierType == "EAEU" && fullDossier.Stage is DossierStage.Cached)
            {

                result.IsSupportEAEUFileName = true;
                if (fullDossier.Submissions.Values.Count(sub => sub.RegionInformation == null) == fullDossier.Submissions.Count)
                {
                    var eaeuFileName = ViewerAppSettings.GetEAEUIndexFileName();
                    result.ErrorMessage = $"Cannot open this dossier because its index XML file name does not match the configured '{eaeuFileName}' file name.";
                    result.IsSupportEAEUFileName = false;
                }

            }


            result.Dossier.IsFavorite = GetDossierDBAccess().IsFavoriteDossier(dossier.DossierKey, CurrentUser.ID);

            // When a granted submission is missing or has an InvalidRegion, the message gives the
            // region and the DTD version of the first InvalidRegion submission. That version is
            // null when the failure was a missing submission.
            if (!ContainAllSubmissions(fullDossier))
            {
                string dtdVersion = fullDossier.Submissions.Values.FirstOrDefault(s => s.RegionInformation is InvalidRegion)?.RegionInformation.DTDVersion;
                result.ErrorMessage = string.Format(stringLocalizer["OutlineTree.GetDossier.UnsupportedSubmission"], fullDossier.Region, dtdVersion);
                result.IsContainsUnSupportDtd = true;
            }
            else
            {
                result.IsContainsUnSupportDtd = false;
            }

            // The group-submission menu is shown for US eCTD dossiers with at least one DTD 3.3
            // submission, and for US or EU eCTD4 dossiers.
            if ((result.Region == "US" && result.Dossier.DossierType == "eCTD" && fullDossier.Submissions.Values.Any(x => x.RegionInformation != null && x.RegionInformation.DTDVersion == "3.3"))
                    || ((result.Region == "US" || result.Region == "EU") && result.Dossier.DossierType == "eCTD4"))
            {
                result.IsShowGroupSubmissionMenu = true;
            }

            result.Tree = new ViewerTreeView();
            // The dossier-type outline business builds the root nodes and receives result, so it
            // can also set fields on the model.
            result.Tree.Nodes = InitailApplicationTree(fullDossier, view, sequenceNumber, selectedNode, sequenceTree, result, langcode, isTOC);

            // Runs after the tree is built. In RelatedSequenceView it splits
            // result.ListRelatedSequence, which must be non-null by then.
            SetModulePrivileges(fullDossier, sequenceNumber, view, langcode, result);

            if (view != "RelatedSequenceView" && result.Tree.Nodes != null && result.Tree.Nodes.Count > 0)
            {
                string selectedSeq = string.Empty;
                if (view == "Single")
                {
                    selectedSeq = result.SelectedSub;
                }
                else
                {
                    selectedSeq = result.Dossier.Submissions.ToList()[result.Dossier.Submissions.Count() - 1 ].SubmissionNumber;
                }
            }

            // Any submission in the validated dossier that the full load did not return is copied
            // into fullDossier. Existing entries in fullDossier are never replaced.
            foreach (var sub in dossier.Submissions)
            {
                if (!fullDossier.Submissions.ContainsKey(sub.Key))
                {
                    fullDossier.Submissions[sub.Key] = sub.Value;
                }
            }

        }

        /// <summary>
        /// Hands the notification to the outline business for the full dossier's type, which writes
        /// its output into result.
        /// </summary>
        private void NotifyNPrSubmission(EctdApplication fullDossier, DossierView.Dossier dossier, OutlineModel result, Dictionary<string, string> stringLocalizer)
        {
            GetOutlineBusinessInstaince(fullDossier.DossierType).NotifyNPrSubmission(fullDossier, dossier, result, stringLocalizer);
        }

        /// <summary>
        /// Fills result.Dossier.ModulePrivileges. Every view except RelatedSequenceView uses the
        /// sequence-based or granted-submission rules; RelatedSequenceView uses only the sequences
        /// listed in result.ListRelatedSequence.
        /// </summary>
        public void SetModulePrivileges(EctdApplication fullDossier, string sequenceNumber, string view, string langcode, OutlineModel result)
        {
            if (view != "RelatedSequenceView")
            {
                result.Dossier.ModulePrivileges = GetCombinedModulePrivilege(fullDossier, sequenceNumber, view, true);
            }
            else
            {
                // ListRelatedSequence is a comma-separated list of sequence numbers. Only the
                // whole string is trimmed before it is split.
                var relatedSequences = result.ListRelatedSequence.Trim().Split(',').ToList();
                result.Dossier.ModulePrivileges = GetCombinedModulePrivilege(fullDossier, sequenceNumber, view, false, relatedSequences);
            }
        }
        /// <summary>
        /// Reports whether the archive location can be reached with the current DMS credential. Any
        /// exception from the check is logged and reported as false.
        /// </summary>
        public bool CanAccessDossierLocation(string archiveLocation, string dmsDriver)
        {
            var canAccessDossierLocation = true;
            try
            {
                // Try to see if we can access the DMS file.
                canAccessDossierLocation = DmsAccessUtil.CanAccessVolume(DmsCredential, archiveLocation, dmsDriver);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to CanAccessDossierLocation", ex);
                canAccessDossierLocation = false;
            }
            return canAccessDossierLocation;
        }

        /// <summary>
        /// True when every granted submission that has region information is present and valid. If
        /// no submission qualifies, the answer stays true.
        /// </summary>
        public bool ContainAllSubmissions(EctdApplication eCTDApplication)
        {
            var containAllApp = true;
            try
            {
                // Sequence numbers are sorted as integers. A number that is not an integer makes
                // the sort throw; the exception is logged and the method returns true.
                var submissionNumbers = GetGrantedSubmissionNumbers(eCTDApplication).OrderByDescending(k => Convert.ToInt32(k)).ToList();
                if (submissionNumbers != null && submissionNumbers.Count > 0)
                {
                    // A sequence fails if its key is missing or its region information is an
                    // InvalidRegion; one failure makes the result false.
                    containAllApp = !submissionNumbers.Any(e => !eCTDApplication.Submissions.ContainsKey(e) || eCTDApplication.Submissions[e]?.RegionInformation is InvalidRegion);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Cannot not process ContainAllSubmissions.", ex);
            }
            return containAllApp;
        }
        /// <summary>
        /// Collects the sequence numbers of submissions the user can access and that have region
        /// information, in dictionary order. If the loop throws, the numbers collected so far are
        /// returned.
        /// </summary>
        protected List<string> GetGrantedSubmissionNumbers(EctdApplication application)
        {
            var submissionNumbers = new List<string>();
            try
            {
                foreach (var submission in application.Submissions.Values)
                {
                    if (submission.CanAccess && submission.RegionInformation != null) //Check for submissions with no modules
                    {
                        submissionNumbers.Add(submission.SequenceNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetGrantedSubmissionNumbers", ex);
            }
            return submissionNumbers;
        }

        /// <summary>
        /// Returns the region description with its leading commas removed. No region information or
        /// a null description gives an empty string, and so does exactly ",,". For example ",,Name"
        /// becomes "Name", while ",Name," becomes "Name," because only the start is trimmed.
        /// </summary>
        protected string GetRegionalDescription(Submission submission)
        {
            var description = string.Empty;
            var returnDescription = string.Empty;

            try
            {
                var regionApplication = submission.RegionInformation;
                if (regionApplication != null)
                {
                    description = regionApplication.Description;
                    if (description == null)
                        description = string.Empty;
                }

                if (description == ",,")
                {
                    description = string.Empty;
                }
                returnDescription = description.TrimStart(',');
            }
            catch (Exception ex)
            {
                Log.Error("Failed to GetRegionalDescription", ex);
            }

            return returnDescription;
        }
        /// <summary>
        /// Maps the loaded dossier to the client model, keeping only the submissions the user can
        /// access, in dictionary order. Without a repository, ArchiveType and ArchivePath are null
        /// and RepositoryKey is 0.
        /// </summary>
        private DossierModel DossierEntity2DossierModel(EctdApplication dossier)
        {
            // Get only access submissions
            var grantedSubmissions = dossier.Submissions.Values.Where(s => s.CanAccess);
            return new DossierModel
            {
                DossierKey = dossier.DossierKey,
                Submissions = grantedSubmissions.Select(s =>
                    new SubmissionModel
                    {
                        Description = s.Description,
                        SubmissionNumber = s.SequenceNumber,
                        IchVersion = s.IchVersion,
                        DossierType = s.DossierType,
                        IsNonPrimarySubmisson = s.GroupedSubmissionType == GroupedSubmissionType.NonPrimarySubmission
                    }).ToList(),
                Name = dossier.Name,
                ArchiveType = dossier.Repository?.ArchiveType,
                ArchivePath = dossier.Repository?.ArchivePath,
                HasCorrespondence = dossier.HasCorrespondence,
                RelativePath = dossier.RelativePath,
                TrsApplicationKey = dossier.ApplicationKey,
                DossierType = dossier.DossierType,
                IsEnableDownload = dossier.IsEnableDownload,
                ArchivedName = dossier.RepositoryOrConnectionName,
                RepositoryKey = dossier.Repository != null ? dossier.Repository.Key : 0
            };

        }

        /// <summary>
        /// Stores the given time as the dossier's last-opened date and, unless isOpened is true,
        /// logs the opening action. Any failure is logged and not thrown, so opening the dossier
        /// continues.
        /// </summary>
        public void UpdateDossierLastOpenedDate(Dossier dossier, DateTime now, bool isOpened = false)
        {
            try
            {
                // Update last opened date
                DIContainerAccess.Instance.ResolveFunc<IEctdDossierService>(service => service.UpdateDossierLastOpenedDate(dossier.DossierKey, now));

                if (!isOpened)
                {
                    LogOpeningDossiersAction(dossier);
                }

            }
            catch (Exception ex)
            {
                Log.Error("Failed to UpdateDossierLastOpenedDate", ex);
            }
        }

        /// <summary>
        /// Returns the dossiers found by name. Unlike most lookups here, a failure is logged and
        /// then thrown again to the caller.
        /// </summary>
        public List<Dossier> GetDossierListByName(string dossierName)
        {
            try
            {
                return DIContainerAccess.Instance.ResolveFunc<IDossierService, List<Dossier>>(service => service.GetListDossiers(dossierName));
            }
            catch (Exception ex)
            {
                Log.Error("Failed to GetDossierListFromDBByName", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Expands one tree node, possibly across several calls. GetDossierByPaging may return a
        /// positive nextPage or nextLeaf, meaning loading is not finished. In that case only the
        /// paging values and submission number are returned, and the client calls again with them.
        /// Once both are spent, the node's children are built for the selected sequences.
        /// </summary>
        public VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree.ExpandNodeResultModel TreeViewNodeExpand(
            long dossierKey, int pageData, string sequenceNumber, string workflowSequenceNumber, string treeView, LeafNode currentNode, bool isTOCView, string dossierType,
            string langcode = "", int nextLeaf = -1, WorkflowStatusEnum workflowStatus = WorkflowStatusEnum.All, TransitionRule transitionRule = null, string isRefresh = "None", string relatedSequences = "", CancellationToken token = default, Dictionary<string, string> resources = null, bool isOrderDescending = false, WorkflowItem[] treeNodes = null)
        {
            ExpandNodeResultModel result = new ExpandNodeResultModel { NextPage = -1, LeafNodes = new List<LeafNode>() };
            try
            {
                // This first load only supplies the stage and the default dossier type. eCTDApp is
                // replaced by the paged load below.
                EctdApplication eCTDApp = _dossierManager.GetEctdApplicationWihSubmissions(dossierKey, true);



                // Only the exact string "Refresh" clears the cache, and only for dossiers still in
                // progress.
                if (isRefresh == "Refresh" && eCTDApp.Stage == DossierStage.InProgress)
                {
                    _dossierManager.ClearDossierCache(dossierKey);
                }

                if (string.IsNullOrEmpty(dossierType))
                {
                    dossierType = eCTDApp.DossierType;
                }

                List<string> seletedSeqs = new List<string>();
                // A page value below -1 is passed through to ProcessTreeViewNodeExpand as its page
                // index. Any other value starts it at -1.
                int currentPageIndex = (pageData < -1) ? pageData : -1;

                string submissionNumber = "";


                int nextPage = pageData;
                // M1 is the default when the node has no module number. A module number that does
                // not name a ModuleType leaves moduleType at whatever TryParse produces.
                var moduleType = ModuleType.M1;
                if (!string.IsNullOrEmpty(currentNode.ModuleNumber))
                {
                    Enum.TryParse(currentNode.ModuleNumber.ToUpper(), out moduleType);
                }
                // Single view never pages submissions, so nextPage is forced to -1 before the
                // paged load.
                if (treeView == "Single")
                {
                    nextPage = -1;
                }

                eCTDApp = _dossierManager.GetDossierByPaging(dossierKey, dossierType, EctdProcessMode.GetFromDbToCache,
                    out submissionNumber, ref nextPage, ref nextLeaf, langcode, sequenceNumber, currentNode.FullPath, moduleType, ReadModeType.FullDossierWithTreeView,
                     treeView, isRefresh, relatedSequences);
                // With no tree view name, no children are built and the result keeps NextPage -1
                // and an empty leaf list.
                if (!string.IsNullOrEmpty(treeView))
                {
                    if (token.IsCancellationRequested)
                    {
                        return new ExpandNodeResultModel { NextPage = -1, LeafNodes = new List<LeafNode>() };
                    }
                    result.SubmissionNumber = submissionNumber;
                    result.NextPage = nextPage;
                    result.NextLeaf = nextLeaf;

                    // Positive paging values mean the paged load still has data to read, so only
                    // the paging part of the result is returned.
                    if (result.NextLeaf > 0 || result.NextPage > 0)
                    {
                        return result;
                    }
                    
                    
                    seletedSeqs = new List<string>();

                    // Children come from the single requested sequence, from every loaded
                    // submission, or, in RelatedSequenceView, from the comma-separated related
                    // sequences.
                    if (treeView == "Single")
                    {
                        seletedSeqs = new List<string>() { sequenceNumber };
                    }
                    else if (treeView != "RelatedSequenceView")
                    {
                        seletedSeqs = eCTDApp.Submissions.Keys.ToList<string>();
                    }
                    else
                    {
                        seletedSeqs = relatedSequences.Split(',').ToList();
                    }

                    // Module privileges are applied to the loaded dossier before the nodes are
                    // built from it.
                    _dossierManager.ApplyModulePriviledge(eCTDApp);
                    
                    ExpandNodeResultModel processedWorklowSubmissionsNodesResult = this.ProcessTreeViewNodeExpand(eCTDApp, dossierType,
                        seletedSeqs, treeView, currentNode, isTOCView, ref currentPageIndex,
                        langcode, workflowSequenceNumber, workflowStatus, transitionRule, resources, isOrderDescending, treeNodes);
                    result.UpdateTrees = processedWorklowSubmissionsNodesResult.UpdateTrees;
                    result.LeafNodes = processedWorklowSubmissionsNodesResult.LeafNodes;
                    result.IsRecalculateSucess = processedWorklowSubmissionsNodesResult.IsRecalculateSucess;
                    // A page index that comes back below -1 is handed to the client as NextPage,
                    // so the client asks again with that value.
                    if (currentPageIndex < -1)
                    {
                        result.NextPage = currentPageIndex;
                    }
                    // In the related-sequence view, leaves are kept only for the selected
                    // sequences. A folder is then dropped only when every selected sequence is
                    // loaded and none of them lists the folder's FullPath among its
                    // TreeNodeTitleList. For example, with "0001" and "0002" both loaded and
                    // neither listing the folder, the count reaches 2 and the folder goes. If
                    // "0002" is not loaded, the count stops at 1 and the folder stays.
                    if (treeView == "RelatedSequenceView")
                    {
                        result.LeafNodes = result.LeafNodes.Where(x => !x.IsLeaf || x.IsLeaf && seletedSeqs.Contains(x.Submission)).ToList();
                        List<LeafNode> deletedLeafNodes = new List<LeafNode>();
                        if (eCTDApp.Submissions != null && eCTDApp.Submissions.Count > 0)
                        {
                            foreach (var leafNode in result.LeafNodes.Where(e => !e.IsLeaf).ToList())
                            {
                                int index = 0;
                                foreach (var seq in seletedSeqs)
                                {
                                    if (eCTDApp.Submissions.ContainsKey(seq))
                                    {
                                        if (!eCTDApp.Submissions[seq].TreeNodeTitleList.Any(e => e == leafNode.FullPath))
                                        {
                                            index++;
                                        }
                                    }
                                }
                                if (index == seletedSeqs.Count)
                                {
                                    deletedLeafNodes.Add(leafNode);
                                }
                            }
                        }
                        if (deletedLeafNodes.Any())
                        {
                            // Dropped folders are matched by Id, so every node with the same Id as
                            // a dropped folder is removed.
                            result.LeafNodes.RemoveAll(e => deletedLeafNodes.Any(a => a.Id == e.Id));
                        }
                    }
                    return result;
                }


            }
            catch (Exception ex)
            {
                result.NextLeaf = -1;
                result.NextPage = -1;
                _log.Error("TreeViewNodeExpand throw an error: ", ex);
            }
            return result;
        }


        /// <summary>
        /// Passes the expansion to the outline business for this dossier type, after giving it the
        /// resources to use. nextPage is passed by reference and can come back changed.
        /// </summary>
        public ExpandNodeResultModel ProcessTreeViewNodeExpand(EctdApplication eCTDApp, string dossierType, List<string> sequenceNumbers, string treeView, LeafNode currentNode, bool isTOCView, ref int nextPage, string langcode = "", string workflowSequenceNumber = null, WorkflowStatusEnum workflowStatus = WorkflowStatusEnum.All, TransitionRule transitionRule = null, Dictionary<string, string> resources = null, bool isOrderDescending = false, WorkflowItem[] treeNodes = null)
        {
            EctdOutlineBusness ectdOutlineBusness = GetOutlineBusinessInstaince(dossierType);
            ectdOutlineBusness.Resources = Resources;
            if (resources != null)
            {
                ectdOutlineBusness.Resources = resources;
            }
            return ectdOutlineBusness.ProcessTreeViewNodeExpand(eCTDApp, sequenceNumbers, treeView, currentNode, isTOCView, ref nextPage, langcode, workflowSequenceNumber, workflowStatus, transitionRule, isOrderDescending, treeNodes);
        }

        /// <summary>
        /// Merges the module privileges of the chosen submissions into one map from "M1" to "M5". A
        /// module is true if any chosen submission grants it. For example, two submissions where
        /// only one grants M3 give M3 true. A null application, or the related view with no related
        /// sequences, gives all five false.
        /// </summary>
        private Dictionary<string, bool> GetCombinedModulePrivilege(VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication application, string selectedSequence,
                       string treeView, bool isApplicationTab, List<string> relatedSequences = null)
        {
            List<ModulePrivilege> modulePrivileges = new List<ModulePrivilege>();
            if (application != null)
            {
                if (isApplicationTab)
                {
                    if (treeView == "Single")
                    {
                        modulePrivileges = GetModulePrivilgeBySequence(application, selectedSequence);
                    }
                    else
                    {
                        modulePrivileges = GetModulePrivilegeByGrantedSubmissions(application);
                    }
                }
                else
                {
                    if (relatedSequences != null && relatedSequences.Count > 0)
                    {
                        modulePrivileges = GetModulePrivilegeByGrantedSubmissions(application, relatedSequences);
                    }
                }
            }
            return new Dictionary<string, bool>
            {
                {"M1", modulePrivileges.Any(x => x.M1) },
                {"M2", modulePrivileges.Any(x => x.M2) },
                {"M3", modulePrivileges.Any(x => x.M3) },
                {"M4", modulePrivileges.Any(x => x.M4) },
                {"M5", modulePrivileges.Any(x => x.M5) }
            };
        }

        /// <summary>
        /// Matches on each submission's SequenceNumber, not its dictionary key, and does not check
        /// CanAccess.
        /// </summary>
        public List<ModulePrivilege> GetModulePrivilgeBySequence(VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication application, string sequenceNumber)
        {
            return application.Submissions.Where(s => sequenceNumber.Equals(s.Value.SequenceNumber)).Select(x => x.Value.ModulePrivilege).ToList();
        }

        /// <summary>
        /// Keeps submissions the user can access. A null list means every accessible submission;
        /// otherwise only sequence numbers in the list count.
        /// </summary>
        public List<ModulePrivilege> GetModulePrivilegeByGrantedSubmissions(VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication application, List<string> relatedSequences = null)
        {
            return application.Submissions.Where(s => s.Value.CanAccess && (relatedSequences == null || relatedSequences.Contains(s.Value.SequenceNumber)))
                .Select(x => x.Value.ModulePrivilege).ToList();
        }

        /// <summary>
        /// Remove Duplicated Search Result
        /// </summary>
        private List<SearchingContentResult> RemoveSearchDuplicates(List<SearchingContentResult> searchResults)
        {
            // Keeps the first of each group of duplicates and preserves order. A result counts as
            // a duplicate only when leaf title, full path, module, section and a non-empty
            // TemplateNodeIdPath all match a result already kept. Results with an empty
            // TemplateNodeIdPath are never removed. A null input gives an empty list.
            List<SearchingContentResult> lstResult = new List<SearchingContentResult>();
            if (searchResults != null)
            {
                foreach (SearchingContentResult searchResult in searchResults)
                {
                    bool isDuplicated = false;
                    foreach (SearchingContentResult result in lstResult)
                    {
                        if (searchResult.LeafTitle == result.LeafTitle &&
                            searchResult.FullPath == result.FullPath &&
                            searchResult.ModuleName == result.ModuleName &&
                            searchResult.SectionName == result.SectionName &&
                            !string.IsNullOrEmpty(searchResult.TemplateNodeIdPath) &&
                            searchResult.TemplateNodeIdPath == result.TemplateNodeIdPath)
                        {
                            isDuplicated = true;
                        }
                    }
                    if (!isDuplicated)
                    {
                        lstResult.Add(searchResult);
                    }
                }
            }
            return lstResult;
        }

        private string ShortenLinkHref(string linkHref)
        {
            if (string.IsNullOrEmpty(linkHref)) return linkHref;

            StringBuilder link = new StringBuilder();

            if (linkHref.Contains(".."))
            {
                char pathSeparator = linkHref.Contains("\\") ? '\\' : '/';
                var splits = linkHref.Split(pathSeparator);

                for (int i = 0; i < splits.Length; i++)
                {
                    string current = splits[i];
                    if (current == "..")
                        continue;

                    string previous = i > 0 ? splits[i - 1] : string.Empty;
                    if (previous == "..")
                        continue;

                    link.Append(pathSeparator).Append(current);
                }
            }
            else
            {
                link.Append(linkHref);
            }

            return link.ToString();
        }

        /// <summary>
        /// Searches the dossier's content one page of submissions at a time. When any searched
        /// submission stops part-way, the next call resumes it through NextLeaf and
        /// SubmissionNumber, still on the same page. Otherwise the next page index is returned, or
        /// -1 for both values when nothing is left.
        /// </summary>
        public async Task<SearchingContentResults> GetContainSearch(VELTATIA.TRS.Viewer.Entity.DossierView.SearchingContentRequest request, CancellationToken token)
        {
            VELTATIA.TRS.Viewer.Entity.DossierView.SearchingContentResults results = new VELTATIA.TRS.Viewer.Entity.DossierView.SearchingContentResults { NextPage = -1, NextLeaf = -1, results = new List<VELTATIA.TRS.Viewer.Entity.DossierView.SearchingContentResult>() };
            if (token.IsCancellationRequested)
            {
                return await Task.FromResult(results);
            }
            try
            {
                string cacheKey = $"Viewer_GetContentSearch_{CurrentUser.Name}_{request.DossierKey}";
                var currentPage = new VELTATIA.TRS.Viewer.Entity.DossierView.CachedSearchingContentResultPage();
                EctdApplication ectdDossier = _dossierManager.GetDBEctdApplication(request.DossierKey, null, false, request.DossierType);
                List<string> sequenceList = ectdDossier.Submissions.Keys.ToList();
                var listSubmissionNotSearch = new List<string>();
                var currentPageSize = 0;
                int nextLeaf = request.NextLeaf;
                int pageIndex = request.PageData;
                // Workflow statuses are cached per dossier under this key. The first call of a run
                // loads them from the database and stores them; calls with explicit sequences read
                // them back from the cache.
                var workflowKey = $"Viewer_GetListWorkflowStatus__{request.DossierKey}";
                Cache.ICacheManager workflowCacheManager = DIContainerAccess.Instance.Resolve<ICacheFactory>().GetCacheManager("OutlineTreeBusiness", "GetListWorkflowStatus");
                var listWorklowStatus = new Dictionary<string, WorkflowStatus>();
                // Without explicit sequences and with a page index of 0 or more, the page of
                // sequences is taken from the dossier's key order, sized as in IntialDossier.
                if (request.PageData >= 0 && string.IsNullOrEmpty(request.Sequences))
                {
                    currentPageSize = (pageIndex + MaxProccesingSubmission) < sequenceList.Count ? MaxProccesingSubmission : sequenceList.Count - pageIndex;
                    listSubmissionNotSearch = sequenceList.Skip(pageIndex).Take(currentPageSize).ToList();
                    listWorklowStatus = _dossierManager.GetListWorklowStatusFromDB(ectdDossier, request.DossierKey);
                    workflowCacheManager.AddOrUpdate(workflowKey, listWorklowStatus);
                }
                else
                {
                    listSubmissionNotSearch.AddRange(request.Sequences.Split(','));
                    // If no earlier call stored statuses for this dossier, this cast gives null.
                    listWorklowStatus = workflowCacheManager.GetData(workflowKey) as Dictionary<string, WorkflowStatus>;
                }
                // Only a search in the Next direction with a ViewMode that names an EctdViewMode
                // runs. Otherwise the empty result with both paging values at -1 is returned.
                if (request.Direction == VELTATIA.TRS.Viewer.Entity.DossierView.Direction.Next && Enum.TryParse(request.ViewMode, out VELTATIA.TRS.Viewer.Entity.EctdViewMode ectdView))
                {
                    // The module list comes from Modules or, if that is null, from the first
                    // search filter's value, which must then exist.
                    string modules = request.Modules != null ? request.Modules : request.SearchingContentFilters[0].Value;
                    var fullDossier = _dossierManager.GetFullDossierFromCache(request.DossierKey, request.DossierType);
                    EctdApplication fullEctdDossier = null;
                    if (fullDossier != null)
                    {
                        // When the full dossier is already cached, a clone is searched. Each
                        // listed sequence's submission object is taken from the cached dossier,
                        // and its Dossier is set back to that cached dossier. A listed sequence
                        // missing from the cache throws, and the catch below returns whatever was
                        // built so far.
                        fullEctdDossier = VELTATIA.TRS.Viewer.Utilities.Util.CloneObject(fullDossier) as EctdApplication;
                        foreach (string seq in listSubmissionNotSearch)
                        {
                            fullEctdDossier.Submissions[seq] = fullDossier.Submissions[seq];
                            fullEctdDossier.Submissions[seq].Dossier = fullDossier;
                        }
                    }
                    else
                    {
                        // With no cached copy, the dossier is loaded in FullDossierWithSearch mode
                        // for just these sequences, with the search text, the modules and nextLeaf
                        // so an unfinished submission continues where it stopped.
                        fullEctdDossier = _dossierManager.GetFullEctdDossier(request.DossierKey, VELTATIA.TRS.Viewer.Ectd.Entity.EctdProcessMode.GetFromDbToCache, request.DossierType,
                                               request.LangCode, listSubmissionNotSearch.ToArray(), request.SearchText, modules, VELTATIA.TRS.Viewer.Ectd.Entity.ReadModeType.FullDossierWithSearch, false, nextLeaf);
                    }
                    
                    if (!string.IsNullOrEmpty(request.SequencesFilter))
                    {
                        // SequencesFilter narrows the searched sequences to those it also lists,
                        // after the dossier has been loaded for the whole page.
                        listSubmissionNotSearch = listSubmissionNotSearch.Intersect(request.SequencesFilter.Split(',')).ToList();
                    }
                    var listResult = GetContainSearchOperation(fullEctdDossier, listSubmissionNotSearch, ectdView, request.SearchText, request.LangCode, request.SearchingContentFilters);
                    //Filter Module By Step
                    if (request.Modules != null)
                    {
                        // Keeps only results whose ModuleName exactly matches, with case, one of
                        // the comma-separated names in Modules.
                        listResult = listResult.Where(e => request.Modules.Split(',').Contains(e.ModuleName)).ToList();
                    }
                    //Filter StatusStep
                    if (!string.IsNullOrEmpty(request.WorkflowStatus))
                    {
                        listResult = GetContentSearchByStatus(listResult, listWorklowStatus, request.WorkflowStatus);
                    }
                    if (request.CommentFilter || request.AnnotationFilter)
                    {
                        // When comment or annotation filtering is asked for, the list is replaced
                        // by the results that have a comment or an annotation, as requested.
                        listResult = GetContentSearchByCommentAnnotationFilter(listResult, fullEctdDossier, request.CommentFilter, request.AnnotationFilter);
                    }

                    if (listResult != null)
                    {
                        results.results.AddRange(listResult);
                        results.results = RemoveSearchDuplicates(results.results);
                    }

                    // Submissions with a positive NextLeaf were not finished on this call. The
                    // first one's NextLeaf and the comma-separated list of all of them are
                    // returned, and NextPage stays on the same page index.
                    var hasNextLeafSeqs = fullEctdDossier.Submissions.Values.Where(e => e.NextLeaf > 0).ToList();
                    if (hasNextLeafSeqs != null && hasNextLeafSeqs.Count > 0)
                    {
                        results.NextLeaf = hasNextLeafSeqs[0].NextLeaf;
                        foreach (var seq in hasNextLeafSeqs)
                        {
                            results.SubmissionNumber += seq.SequenceNumber + ",";
                        }
                        results.SubmissionNumber = results.SubmissionNumber.Trim(',');
                        results.NextPage = pageIndex;
                    }
                    else
                    {
                        // Otherwise the page moves forward while sequences remain. With a page
                        // size of 10 and 25 submissions, index 10 returns NextPage 20 and NextLeaf
                        // 0, and index 20 returns -1 for both.
                        if ((pageIndex + MaxProccesingSubmission) < ectdDossier.Submissions.Keys.Count)
                        {
                            results.NextPage = MaxProccesingSubmission + pageIndex;
                            listSubmissionNotSearch = sequenceList.Skip(pageIndex).Take(currentPageSize).ToList();
                            results.NextLeaf = 0;
                        }
                        else
                        {
                            results.NextPage = -1;
                            results.NextLeaf = -1;
                        }
                    }
                }

                results.CurrentPageData = currentPage;
                return await Task.FromResult(results);
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the results gathered up to that point are returned
                // with whatever paging values they already had.
                _log.Error(ex);
            }
            return results;
        }
        /// <summary>
        /// Keeps only results whose workflow key appears among the statuses named in status. The
        /// key is the sequence, "#", the template path, "/" and the file name of LinkHref. For
        /// sequence "0003", path "m1/a" and link "x/y/doc.pdf" the key is "0003#m1/a/doc.pdf". The
        /// list passed in is changed in place and returned.
        /// </summary>
        private List<SearchingContentResult> GetContentSearchByStatus(List<SearchingContentResult> searchResult, Dictionary<string, VELTATIA.TRS.Viewer.Entity.DossierView.WorkflowStatus> wfStatusList, string status)
        {
            List<SearchingContentResult> result = new List<SearchingContentResult>();
            // A status qualifies when its name is a substring of the status string, so a
            // comma-separated string such as "Approved,Rejected" selects both.
            var filterWorkflowStatus = wfStatusList.Where(x => status.Contains(x.Value.ToString()));
            foreach (var item in searchResult)
            {
                string key = $"{item.SequenceNumber}#{item.TemplateNodeIdPath}/{Path.GetFileName(item.LinkHref)}";
                if (!filterWorkflowStatus.Any(kv => kv.Key == key))
                {
                    result.Add(item);
                }
            }
            searchResult.RemoveAll(item => result.Contains(item));
            return searchResult;
        }

        /// <summary>
        /// Builds a light LeafNode for each result that has a LeafId, lets the outline business for
        /// the dossier's type mark those nodes, then picks results by the marks. Results without a
        /// LeafId can never be returned.
        /// </summary>
        private List<SearchingContentResult> GetContentSearchByCommentAnnotationFilter(List<SearchingContentResult> searchResult, EctdApplication dossier, bool commentFilter, bool annotationFilter)
        {
            List<SearchingContentResult> result = new List<SearchingContentResult>();
            List<LeafNode> leafNodes = new List<LeafNode>();
            var outlineBusinessIns = GetOutlineBusinessInstaince(dossier.DossierType);


            foreach (var item in searchResult)
            {
                if (!string.IsNullOrEmpty(item.LeafId))
                {
                    LeafNode leafNode = new LeafNode
                    {
                        LeafId = item.LeafId,
                        Submission = item.SequenceNumber,
                        IsLeaf = true,
                        Extension = Path.GetExtension(item.FullPath).Replace(".", ""),
                        FullPath = item.FullPath
                    };
                    leafNodes.Add(leafNode);
                }
            }

            outlineBusinessIns.FilterLeavesHaveComment(leafNodes, dossier);

            // With both filters on, a result that has both a comment and an annotation is added
            // twice. The caller's RemoveSearchDuplicates removes the second copy only when its
            // TemplateNodeIdPath is non-empty.
            if (commentFilter)
            {
                result.AddRange(searchResult.Where(s => leafNodes.Any(f => f.HasComment && f.LeafId == s.LeafId && f.Submission == s.SequenceNumber)).ToList());
            }
            if (annotationFilter)
            {
                result.AddRange(searchResult.Where(s => leafNodes.Any(f => f.HasAnnotation && f.LeafId == s.LeafId && f.Submission == s.SequenceNumber)).ToList());
            }
            return result;
        }

        /// <summary>
        /// Runs the content search registered for the dossier's region and type, sorts the hits by
        /// module name, drops hits in modules the sequence's privileges do not allow, then applies
        /// each column filter in turn. If the registered operation resolves to null, the filters
        /// run on an empty list.
        /// </summary>
        public List<SearchingContentResult> GetContainSearchOperation(
            EctdApplication ectdDossier,
            List<string> sequenceList,
            EctdViewMode ectdView,
            string searchedText,
            string langcode = "",
            List<FilterObject> SearchingContentFilters = null)
        {
            List<SearchingContentResult> listResult = new List<SearchingContentResult>();
            string dossierType = ectdDossier.DossierType.ToSentenceCase();
            // The registration name is the region in upper case, the type passed through
            // ToSentenceCase, and "ContentSearchOperation".
            IContentSearchOperation contentSearchOperation =
                DIContainerAccess.Instance.Resolve<IContentSearchOperation>(ectdDossier.Region.ToUpper() + dossierType + "ContentSearchOperation");

            if (contentSearchOperation != null)
            {
                string searchOptions = searchedText;

                listResult = contentSearchOperation.Search(ectdDossier, sequenceList, ectdView, searchOptions, langcode);

                listResult = listResult.OrderBy(s => s.ModuleName).ToList();
                listResult = this.FilterSearchResultsByModulePrivilege(ectdDossier, listResult);
            }

            if (SearchingContentFilters != null && SearchingContentFilters.Count > 0)
            {
                // Filters narrow the list one after another, so two filters on the same column
                // must both hold. Unknown column names are ignored.
                foreach (FilterObject filter in SearchingContentFilters)
                {
                    switch (filter.ColumnName)
                    {
                        case "moduleName":
                            listResult = FilterSearchResultsByModule(listResult, filter.Value, filter.Type);
                            break;
                        case "sectionName":
                            listResult = FilterSearchResultsBySectionType(listResult, filter.Value, filter.Type);
                            break;
                        case "leafTitle":
                            listResult = FilterSearchResultsByLeafTitle(listResult, filter.Value, filter.Type);
                            break;
                        case "linkHref":
                            listResult = FilterSearchResultsByXLinkHref(listResult, filter.Value, filter.Type);
                            break;
                        default: break;
                    }
                }
            }

            return listResult;
        }

        /// <summary>
        /// Compares the module name to the filter value without regard to case. ShowAll returns a
        /// copy of the list, and a FilterType not handled by the switch returns an empty list.
        /// </summary>
        private List<SearchingContentResult> FilterSearchResultsByModule(List<SearchingContentResult> listResult, string filterString, FilterType filterType)
        {
            List<SearchingContentResult> result = new List<SearchingContentResult>();
            switch (filterType)
            {
                case FilterType.ShowAll:
                    result = listResult.ToList();
                    break;
                case FilterType.Contains:
                    result = listResult.Where(x => x.ModuleName.ToLower().Contains(filterString.ToLower())).ToList();
                    break;
                case FilterType.DoesNotContain:
                    result = listResult.Where(x => !x.ModuleName.ToLower().Contains(filterString.ToLower())).ToList();
                    break;
                case FilterType.StartsWith:
                    result = listResult.Where(x => x.ModuleName.ToLower().StartsWith(filterString.ToLower())).ToList();
                    break;
                case FilterType.EndsWith:
                    result = listResult.Where(x => x.ModuleName.ToLower().EndsWith(filterString.ToLower())).ToList();
                    break;
                case FilterType.Equals:
                    result = listResult.Where(x => x.ModuleName.ToLower().Equals(filterString.ToLower())).ToList();
                    break;
                case FilterType.DoesNotEqual:
                    result = listResult.Where(x => !x.ModuleName.ToLower().Equals(filterString.ToLower())).ToList();
                    break;
                case FilterType.IsEmpty:
                    result = listResult.Where(x => string.IsNullOrEmpty(x.ModuleName)).ToList();
                    break;
                case FilterType.IsNotEmpty:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.ModuleName)).ToList();
                    break;
                default: break;
            }
            return result;
        }

        /// <summary>
        /// Same comparisons on the section name, but entries with an empty section are kept only by
        /// IsEmpty. Every other type, including DoesNotContain and DoesNotEqual, drops them.
        /// </summary>
        private List<SearchingContentResult> FilterSearchResultsBySectionType(List<SearchingContentResult> listResult, string filterString, FilterType filterType)
        {
            List<SearchingContentResult> result = new List<SearchingContentResult>();
            switch (filterType)
            {
                case FilterType.ShowAll:
                    result = listResult.ToList();
                    break;
                case FilterType.Contains:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.SectionName) && x.SectionName.ToLower().Contains(filterString.ToLower())).ToList();
                    break;
                case FilterType.DoesNotContain:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.SectionName) && !x.SectionName.ToLower().Contains(filterString.ToLower())).ToList();
                    break;
                case FilterType.StartsWith:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.SectionName) && x.SectionName.ToLower().StartsWith(filterString.ToLower())).ToList();
                    break;
                case FilterType.EndsWith:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.SectionName) && x.SectionName.ToLower().EndsWith(filterString.ToLower())).ToList();
                    break;
                case FilterType.Equals:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.SectionName) && x.SectionName.ToLower().Equals(filterString.ToLower())).ToList();
                    break;
                case FilterType.DoesNotEqual:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.SectionName) && !x.SectionName.ToLower().Equals(filterString.ToLower())).ToList();
                    break;
                case FilterType.IsEmpty:
                    result = listResult.Where(x => string.IsNullOrEmpty(x.SectionName)).ToList();
                    break;
                case FilterType.IsNotEmpty:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.SectionName)).ToList();
                    break;
                default: break;
            }
            return result;
        }

        /// <summary>
        /// Same rules as the section filter, applied to the leaf title: empty titles pass only
        /// IsEmpty.
        /// </summary>
        private List<SearchingContentResult> FilterSearchResultsByLeafTitle(List<SearchingContentResult> listResult, string filterString, FilterType filterType)
        {
            List<SearchingContentResult> result = new List<SearchingContentResult>();
            switch (filterType)
            {
                case FilterType.ShowAll:
                    result = listResult.ToList();
                    break;
                case FilterType.Contains:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.LeafTitle) && x.LeafTitle.ToLower().Contains(filterString.ToLower())).ToList();
                    break;
                case FilterType.DoesNotContain:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.LeafTitle) && !x.LeafTitle.ToLower().Contains(filterString.ToLower())).ToList();
                    break;
                case FilterType.StartsWith:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.LeafTitle) && x.LeafTitle.ToLower().StartsWith(filterString.ToLower())).ToList();
                    break;
                case FilterType.EndsWith:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.LeafTitle) && x.LeafTitle.ToLower().EndsWith(filterString.ToLower())).ToList();
                    break;
                case FilterType.Equals:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.LeafTitle) && x.LeafTitle.ToLower().Equals(filterString.ToLower())).ToList();
                    break;
                case FilterType.DoesNotEqual:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.LeafTitle) && !x.LeafTitle.ToLower().Equals(filterString.ToLower())).ToList();
                    break;
                case FilterType.IsEmpty:
                    result = listResult.Where(x => string.IsNullOrEmpty(x.LeafTitle)).ToList();
                    break;
                case FilterType.IsNotEmpty:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.LeafTitle)).ToList();
                    break;
                default: break;
            }
            return result;
        }

        /// <summary>
        /// Same rules applied to the link href: empty links pass only IsEmpty.
        /// </summary>
        private List<SearchingContentResult> FilterSearchResultsByXLinkHref(List<SearchingContentResult> listResult, string filterString, FilterType filterType)
        {
            List<SearchingContentResult> result = new List<SearchingContentResult>();
            switch (filterType)
            {
                case FilterType.ShowAll:
                    result = listResult.ToList();
                    break;
                case FilterType.Contains:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.LinkHref) && x.LinkHref.ToLower().Contains(filterString.ToLower())).ToList();
                    break;
                case FilterType.DoesNotContain:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.LinkHref) && !x.LinkHref.ToLower().Contains(filterString.ToLower())).ToList();
                    break;
                case FilterType.StartsWith:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.LinkHref) && x.LinkHref.ToLower().StartsWith(filterString.ToLower())).ToList();
                    break;
                case FilterType.EndsWith:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.LinkHref) && x.LinkHref.ToLower().EndsWith(filterString.ToLower())).ToList();
                    break;
                case FilterType.Equals:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.LinkHref) && x.LinkHref.ToLower().Equals(filterString.ToLower())).ToList();
                    break;
                case FilterType.DoesNotEqual:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.LinkHref) && !x.LinkHref.ToLower().Equals(filterString.ToLower())).ToList();
                    break;
                case FilterType.IsEmpty:
                    result = listResult.Where(x => string.IsNullOrEmpty(x.LinkHref)).ToList();
                    break;
                case FilterType.IsNotEmpty:
                    result = listResult.Where(x => !string.IsNullOrEmpty(x.LinkHref)).ToList();
                    break;
                default: break;
            }
            return result;
        }

        /// <summary>
        /// Builds, for each submission, the module names its privilege allows, then keeps results
        /// whose module is in its sequence's list, ignoring case. Every result's SequenceNumber
        /// must be a submission of ectdDossier, or the lookup throws.
        /// </summary>
        private List<SearchingContentResult> FilterSearchResultsByModulePrivilege(EctdApplication ectdDossier, List<SearchingContentResult> results)
        {
            Dictionary<string, List<string>> modulePrivileges = new Dictionary<string, List<string>>();
            foreach (var submission in ectdDossier.Submissions)
            {
                modulePrivileges.Add(submission.Value.SequenceNumber, PrivilegeHelper.GetAccessModulePrivilege(submission.Value.ModulePrivilege));
            }
            return results.Where(r => modulePrivileges[r.SequenceNumber].Contains(r.ModuleName, StringComparer.InvariantCultureIgnoreCase)).ToList();
        }

        /// <summary>
        /// Works out the repository URL for a node. An in-progress dossier is read through the
        /// paged load in default-node or hierarchy mode; any other dossier is read from the cache
        /// for just the node's sequence, leaf and module. The dossier-type outline business then
        /// builds the URL.
        /// </summary>
        public ApiResult GetUrlRepository(NodeAttributeModel currentNode)
        {
            string module = currentNode.moduleNumber?.ToUpper();

            Dossier dossier = _dossierManager.GetDossierEntityByKey(currentNode.dossierKey);
            EctdApplication fullDossier = null;
            if (dossier.Stage is DossierStage.InProgress)
            {
                int nextLeaf = -1;
                int nextPage = -1;
                string submissionNumber = "";
                var readmode = currentNode.nodeType == "Templateholder" ? ReadModeType.FullDossierWithDefaultNodes : ReadModeType.FullDossierWithHierarchyStructure;
                // Enum.Parse throws when the module number does not name a ModuleType. An empty
                // module number means M1.
                var modules = !string.IsNullOrEmpty(currentNode.moduleNumber) ? (ModuleType)Enum.Parse(typeof(ModuleType), currentNode.moduleNumber.ToUpper()) : ModuleType.M1;
                fullDossier = _dossierManager.GetDossierByPaging(currentNode.dossierKey, dossier.DossierType,
                               EctdProcessMode.GetFromDbToCache, out submissionNumber, ref nextPage, ref nextLeaf, "", currentNode.sequenceNumber, "", modules, readmode);
            }
            else
            {
                // The node's own dossier type is preferred, and the stored dossier's type is the
                // fallback.
                var dt = !string.IsNullOrEmpty(currentNode.dossierType) ? currentNode.dossierType : dossier.DossierType;

                fullDossier = _dossierManager.GetFullEctdDossier(currentNode.dossierKey, EctdProcessMode.GetFromCache, dt, "",
                                 new string[] { currentNode.sequenceNumber }, currentNode.leafId, module,
                                 ReadModeType.RandomSubmissionWhenModuleView);
            }

            IOutlineBusiness outlineBusiness = GetOutlineBusinessInstaince(fullDossier.DossierType);
            return outlineBusiness.GetUrlRepository(fullDossier, currentNode);
        }

        /// <summary>
        /// Builds the related-sequence combo tree. A key that is not a number, or a failed load,
        /// returns an empty model. Other view types load the dossier in hierarchy mode but still
        /// return an empty model.
        /// </summary>
        public RelatedSequenceTreeModel InitiateTree(string treeViewType, string dossierKey, bool isRefreshComboTree, string dossierType, string langcode = "")
        {
            var raTreeModel = new RelatedSequenceTreeModel { };
            if (!long.TryParse(dossierKey, out long dossierKeyTryParse))
            {
                return raTreeModel;
            }

            EctdApplication application;
            if (langcode == null)
            {
                langcode = string.Empty;
            }
            if (treeViewType == "RelatedSequenceCombotree")
            {
                application = _dossierManager.GetFullEctdDossier(long.Parse(dossierKey), EctdProcessMode.GetFromDbToCache, dossierType, langcode, null, "", null,
                                                                          isRefreshComboTree ? ReadModeType.FullCeroTreeViewWithoutTocSelectedNode : ReadModeType.FullCeroTreeView);
            }
            else
            {
                application = _dossierManager.GetFullEctdDossier(long.Parse(dossierKey), EctdProcessMode.GetFromDbToCache, dossierType, langcode, null, "", null, ReadModeType.FullDossierWithHierarchyStructure);
            }

            if (application == null)
            {
                return raTreeModel;
            }
            // The cache is cleared after this load, so the in-progress refresh only affects the
            // next load.
            if (application.Stage is DossierStage.InProgress && isRefreshComboTree)
            {
                _dossierManager.ClearDossierCache(application.DossierKey);
            }

            EctdOutlineBusness eCTDOutline = GetOutlineBusinessInstaince(application.DossierType);
            var submissionKeys = application.Submissions.Keys.Where(key => application.Submissions[key].CanAccess);
            // The highest accessible sequence number in string order. It is null when no
            // submission is accessible.
            var maxSubKey = submissionKeys.Max(sequenceNumber => sequenceNumber);

            if (treeViewType == "RelatedSequenceCombotree" || isRefreshComboTree)
            {
                raTreeModel.ComboboxTree = eCTDOutline.InitiateRaTree(application, maxSubKey, raTreeModel, langcode);
                return raTreeModel;
            }

            return raTreeModel;
        }

        /// <summary>
        /// Returns fully expanded root nodes for one sequence or, with no sequence and a page index
        /// of 0 or more, for one page of sequences. Every folder is then expanded recursively
        /// through ExpandNodes.
        /// </summary>
        public ExpandNodeResultModel GetFullDossierNodes(string sequenceNumber, string workflowSequenceNumber,
                                string limitSequences, int pageData, string treeView, long dossierKey, string langcode = "", CancellationToken token = default)
        {
            if (token.IsCancellationRequested)
            {
                return new ExpandNodeResultModel { NextPage = -1, LeafNodes = new List<LeafNode>() };
            }
            ExpandNodeResultModel result = new ExpandNodeResultModel { NextPage = -1, LeafNodes = new List<LeafNode>() };
            EctdApplication dbEctdApp = _dossierManager.GetEctdApplicationWihSubmissions(dossierKey, true);
            var allSequences = dbEctdApp.Submissions.Keys.ToList();
            var listSequences = new List<string> { sequenceNumber };

            if (pageData >= 0 && string.IsNullOrEmpty(sequenceNumber))
            {
                var currentPageSize = (pageData + MaxProccesingSubmission) < allSequences.Count ? MaxProccesingSubmission : allSequences.Count - pageData;
                listSequences = allSequences.Skip(pageData).Take(currentPageSize).ToList();
            }
            var eCTDApp = _dossierManager.GetFullEctdDossier(dossierKey, EctdProcessMode.GetFromDbToCache, dbEctdApp.DossierType, "", listSequences.ToArray(), "", null,
                                                             ReadModeType.FullDossierWithHierarchyStructure);
            DossierEntity2DossierModel(eCTDApp);

            ViewerTreeView tree = new ViewerTreeView();
            tree.Nodes = this.InitailApplicationTree(eCTDApp, treeView, sequenceNumber, null, null, null, langcode, false);
            // With no sequence given, the page's sequences are joined with commas and passed on as
            // the sequence to expand.
            string expandSequence = sequenceNumber;
            if (string.IsNullOrEmpty(expandSequence))
            {
                expandSequence = string.Join(",", listSequences);
            }
            tree.Nodes.ForEach(currentNode =>
            {
              
                currentNode.Children = ExpandNodes(dossierKey, expandSequence, workflowSequenceNumber, limitSequences, treeView, currentNode,
                    false, langcode);
            });
            result.LeafNodes = tree.Nodes;
            // NextPage moves forward only in page mode. With a page size of 10 and 25 submissions,
            // page 0 returns 10 and page 20 returns -1.
            if (string.IsNullOrEmpty(sequenceNumber) && (pageData + MaxProccesingSubmission) < dbEctdApp.Submissions.Keys.Count)
            {
                result.NextPage = pageData + MaxProccesingSubmission;
            }
            return result;
        }

        public List<LeafNode> InitailApplicationTree(EctdApplication eCTDApp, string viewtype, string currentSequence, LeafNode selectedNode, List<LeafNode> sequenceTree, OutlineModel result, string langcode = "", bool isTOC = false)
        {
            IOutlineBusiness outlineBusiness = GetOutlineBusinessInstaince(eCTDApp.DossierType);
            return outlineBusiness.InitailApplicationTree(eCTDApp, viewtype, currentSequence, selectedNode, sequenceTree, result, langcode, isTOC);
        }

        /// <summary>
        /// Expands a node through TreeViewNodeExpand with no paging and an empty dossier type, then
        /// recurses into every child without a LeafId, treating it as a folder. If
        /// TreeViewNodeExpand stops early to page, it returns no leaves, so that node ends up with
        /// no children here.
        /// </summary>
        private List<LeafNode> ExpandNodes(long dossierKey, string sequenceNumber,
          string workflowSequenceNumber, string limitSequences, string treeView, LeafNode currentNode, bool isTOCView, string langcode = "")
        {
            currentNode.Children = this.TreeViewNodeExpand(dossierKey, -1, sequenceNumber, workflowSequenceNumber, treeView, currentNode, isTOCView, string.Empty, langcode).LeafNodes;
            if (currentNode.Children == null || !currentNode.Children.Any())
            {
                return currentNode.Children;
            }
            currentNode.Children.ForEach(node =>
            {
                if (string.IsNullOrEmpty(node.LeafId))
                {
                    node.Children = ExpandNodes(dossierKey, sequenceNumber, workflowSequenceNumber, limitSequences, treeView, node, isTOCView, langcode);
                }
            });
            return currentNode.Children;
        }

        /// <summary>
        /// Lists what the user may download: the dossier's first DMS folder gives the driver and
        /// volume. An "ALL" entry is added only when the user can access every submission that is
        /// not a non-primary one. Then one entry is added per accessible submission. With no folder
        /// in the archive location, the list is empty.
        /// </summary>
        public async Task<List<DownloadSubmission>> GetDossierToDownloadSubmission(string dossierKey, string dossierName,
                        string sequenceNumber, string view, LeafNode selectedNode, List<LeafNode> sequenceTree, IStringLocalizer stringLocalizer, bool useCache, string langcode = "", bool isOpened = false, CancellationToken token = default)
        {
            List<DownloadSubmission> downloadSubmissions = new List<DownloadSubmission>();
            
            long dossierKeyParsed = long.TryParse(dossierKey, out long validDossierKey) ? validDossierKey : 0;
            var eCTDApp = _dossierManager.GetDBEctdApplication(dossierKeyParsed, null, false, "");

            var allSubmissions = eCTDApp.Submissions.Values.ToList();
            // Non-primary submissions are left out of both counts, so being refused one of them
            // does not remove the ALL entry.
            int allSubmissionCount = allSubmissions.Count(e => e.GroupedSubmissionType != GroupedSubmissionType.NonPrimarySubmission);
            int grantedSubmissionCount = allSubmissions.Count(e => e.GroupedSubmissionType != GroupedSubmissionType.NonPrimarySubmission && e.CanAccess);
            var dmsFolders = DmsAccessUtil.GetFolderContent(DmsCredential, eCTDApp.ArchiveLocation, true);

            if (dmsFolders == null || dmsFolders.Count == 0 || !dmsFolders.Any(e => e is DmsFolder))
            {
                return downloadSubmissions;
            }

            DmsFolder dmsFolder = (dmsFolders.FirstOrDefault(e => e is DmsFolder)) as DmsFolder;
            string volumeName = DmsAccessUtil.GetVolumeName(dmsFolder.FullPath, DmsCredential);

            if (allSubmissionCount == grantedSubmissionCount)
            {
                var dfs = dmsFolder.Parent;

                DownloadSubmission allDossierSubmissions = new DownloadSubmission
                {
                    DossierName = eCTDApp.Name,
                    ObjectType = ObjectType.ALLSUBMISSIONS.ToString(),
                    SequenceNumber = "ALL",
                    Path = eCTDApp.ArchiveLocation,
                    InitialID = dfs != null ? dfs.InitialID : "",
                    Driver = dmsFolder.Driver,
                    Volume = volumeName
                };
                downloadSubmissions.Add(allDossierSubmissions);
            }

            foreach (var item in allSubmissions.Where(e => e.CanAccess))
            {
                DownloadSubmission submission = new DownloadSubmission
                {
                    DossierName = eCTDApp.Name,
                    ObjectType = ObjectType.SUBMISSION.ToString(),
                    SequenceNumber = item.SequenceNumber,
                    Path = item.SubmissionPath,
                    InitialID = item.SubmissionPath.Substring(item.SubmissionPath.IndexOf(volumeName) + volumeName.Length) + "\\",
                    Driver = dmsFolder.Driver,
                    Volume = volumeName
                };

                // A non-primary submission is listed under the application name of its primary
                // submission instead of this dossier's name.
                if (item is IGroupSubmission && item.GroupedSubmissionType == GroupedSubmissionType.NonPrimarySubmission)
                {
                    var nonPrimarySubmission = item as IGroupSubmission;
                    if (nonPrimarySubmission != null)
                    {
                        submission.DossierName = nonPrimarySubmission.PrimarySubmission.ApplicationName;
                    }
                }

                downloadSubmissions.Add(submission);
            }

            return await Task.FromResult(downloadSubmissions);
        }

        /// <summary>
        /// Compares the leaf against the cached dossier data. Any exception is logged and reported
        /// as not modified.
        /// </summary>
        public bool CheckModifiedData(string leafID, long dossierKey, string module, string sequenceNumber)
        {
            try
            {
                return _dossierManager.CheckModifiedDataFromCache(leafID, dossierKey, module, sequenceNumber);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to CheckModifiedData", ex);
                return false;
            }
        }

        /// <summary>
        /// Lists the group links and duplicate warnings for the dossier's accessible sequences.
        /// Rows come first from grouped submissions, then from duplicate data, and are finally made
        /// distinct and sorted by sequence. If an exception occurs, the rows built so far are still
        /// returned.
        /// </summary>
        public List<ViewGroupSubmissonData> ViewGroupSubmissionData(RequestViewGroupSubmissionModel model)
        {

            List<ViewGroupSubmissonData> output = new List<ViewGroupSubmissonData>();
            try
            {
                string dossierType = model.DossierType;
                EctdApplication application = _dossierManager.GetDBEctdApplication(model.DossierKey, null, false, dossierType);
                if (application == null)
                {
                    return output;
                }

                List<GroupedSubmission> downloadGroupSubmussion = DIContainerAccess.Instance.ResolveFunc<IDossierService, List<GroupedSubmission>>(service => service.ViewGroupSubmission(model.DossierKey));
                if (downloadGroupSubmussion != null && downloadGroupSubmussion.Any())
                {
                    foreach (var item in downloadGroupSubmussion)
                    {
                        // The dossier is the primary side when its key is the link's primary key.
                        // Each row shows the other side as "name \ sequence".
                        bool isPrimary = item.PRDossierKey == model.DossierKey;
                        var sequence = isPrimary ? item.PRSequenceNumber : item.NPRSeqNumber;
                        if (application.Submissions.ContainsKey(sequence) && application.Submissions[sequence].CanAccess)
                        {
                            ViewGroupSubmissonData viewData = new ViewGroupSubmissonData
                            {
                                Type = isPrimary ? "Primary" : "NonePrimary",
                                Sequence = sequence,
                                GroupSubmission = isPrimary ? $"{item.NPRDossierName} \\ {item.NPRSeqNumber}" : $"{item.PRDossierName} \\ {item.PRSequenceNumber}"
                            };
                            output.Add(viewData);
                        }
                    }
                }

                List<GroupSubmissionAddtionalData> groupSubmissionAdditionalDatas = DIContainerAccess.Instance.ResolveFunc<IDossierService, List<GroupSubmissionAddtionalData>>(service => service.ViewGSAdditionalData(model.DossierKey));
                // Duplicate records are grouped by sequence. Each group becomes HTML markup headed
                // by the first record's application number, and all values are HTML-encoded before
                // they go into the markup.
                foreach (var additionalData in groupSubmissionAdditionalDatas.GroupBy(x => x.DuplicateSequenceNumber))
                {
                    if (application.Submissions.ContainsKey(additionalData.Key) && application.Submissions[additionalData.Key].CanAccess)
                    {
                        StringBuilder additionalInformation = new StringBuilder();
                        additionalInformation.AppendFormat("<span>Duplicated Application Number {0} with :</span>", HttpUtility.HtmlEncode(additionalData.ElementAt(0).ApplicationNumber));
                        additionalInformation.Append("<br>");
                        foreach (var descrepency in additionalData)
                        {
                            if (descrepency.DuplicateSequenceNumber != additionalData.Key)
                                continue;

                            additionalInformation.AppendFormat("<span>- {0} \\ {1}</span>", HttpUtility.HtmlEncode(descrepency.DuplicateDossierName), HttpUtility.HtmlEncode(descrepency.DuplicateSequenceNumber));
                            additionalInformation.Append("<br>");
                        }

                        // If the sequence already has group rows, the markup is attached to each
                        // of them; otherwise a separate "Duplicated" row is added.
                        if (output.Any(x => x.Sequence.Equals(additionalData.Key)))
                        {
                            foreach (ViewGroupSubmissonData viewGroupSubmisson in output.Where(x => x.Sequence.Equals(additionalData.Key)))
                            {
                                viewGroupSubmisson.AdditionalInformation = additionalInformation.ToString();
                            }
                            continue;
                        }
                        ViewGroupSubmissonData viewData = new ViewGroupSubmissonData
                        {
                            Type = "Duplicated",
                            Sequence = additionalData.Key,
                            AdditionalInformation = additionalInformation.ToString()
                        };
                        output.Add(viewData);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to ViewGroupSubmissionData", ex);
            }

            if (output.Count > 0)
                output = output.DistinctBy(x => new { x.Sequence, x.GroupSubmission, x.AdditionalInformation }).OrderBy(o => o.Sequence).ToList();
            return output;
        }

        /// <summary>
        /// Loads the dossier in GetFromCacheUpdateDB mode, using the same sequence and read-mode
        /// rules as GetFillDataDossier, and lets the outline business for its type write the
        /// notification into a new model.
        /// </summary>
        public OutlineModel NotifyNPrSubmission(DossierRequestModel model, Dictionary<string, string> stringLocalizer)
        {
            VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree.OutlineModel result = new OutlineModel();

            Dossier dossier = DIContainerAccess.Instance.ResolveFunc<IDossierService, Dossier>(service => service.GetDossier(model.DossierKey));
            string[] seqs = null;

            if (model.TreeView == "Single" && !model.IsRefresh)
            {
                seqs = new string[] { model.SequenceNumber };
            }
            ReadModeType readMode = ReadModeType.CummulateTreeView;
            Enum.TryParse(model.TreeView, out readMode);

            if (model.IsRefresh && model.TreeView != "CummulateTreeView")
            {
                readMode = ReadModeType.RandomSubmissionWhenRefresh;
            }

            var fullDossier = _dossierManager.GetFullEctdDossier(dossier.DossierKey, EctdProcessMode.GetFromCacheUpdateDB, string.IsNullOrEmpty(model.DossierType) ? dossier.DossierType : model.DossierType, model.LangCode, seqs, string.Empty, string.Empty, readMode);
            NotifyNPrSubmission(fullDossier, dossier, result, stringLocalizer);

            return result;
        }

        /// <summary>
        /// Accepts two key formats. A key ending in "&amp;export=1" has that suffix removed and is
        /// decrypted with Util.Decrypt. Any other key is decrypted with RSA using the public key
        /// from the "Cryptography:PublicKey" app setting. An empty key gives an empty string.
        /// </summary>
        public string DecryptDossierInfor(string encryptedKey)
        {
            if (string.IsNullOrEmpty(encryptedKey))
                return string.Empty;

            if (encryptedKey.EndsWith("&export=1"))
            {
                return Util.Decrypt(encryptedKey.Replace("&export=1", ""));
            }

            CryptographyProvider cryptographyProvider = CryptographyProvider.InitializeFactories();
            var rsaPublickey = ConfigurationManager.AppSettings["Cryptography:PublicKey"];

            return cryptographyProvider.ExecuteCreation(CryptographyAlgorithm.RSA, encryptedKey, true, rsaPublickey)
                .DecryptValue;
        }

        /// <summary>
        /// Success is true when the user or any of the user's groups holds the CreateRFM privilege;
        /// checking stops at the first group that has it. After that, the document path is resolved
        /// and the volume and file are checked. Those failures are reported in Messages while
        /// Success stays true, so callers must read Messages as well.
        /// </summary>
        public ApiResult GetPrivilegeOpenRFM(NodeAttributeModel currentNode, long userId)
        {
            ApiResult apiResult = new ApiResult();
            bool isHaveAcl = false;

            long privilegesValue = this.UserPrivilegesBusiness.GetUserVELVOVOAdminPrivileges(userId, 4L, false);

            VELTATIA.TRS.Common.Security.Base.Privileges systemPriviliges = PrivilegeHelper.LoadPrivileges(typeof(VELVOVOAdminPrivileges), privilegesValue);
            apiResult.Success = systemPriviliges.GetPrivilege(VELVOVOAdminPrivileges.CreateRFM);

            isHaveAcl = apiResult.Success;

            var groupBusiness = this.CreateUserGroupBusiness();
            List<TrsVwrGroup> groups = groupBusiness.GetGroupofUser(userId);
            foreach (var group in groups)
            {
                long privilegesValueGroup = this.UserPrivilegesBusiness.GetUserVELVOVOAdminPrivileges(group.ID, 4L, false);

                VELTATIA.TRS.Common.Security.Base.Privileges systemPrviligesValue = PrivilegeHelper.LoadPrivileges(typeof(VELVOVOAdminPrivileges), privilegesValueGroup);
                if (systemPrviligesValue.GetPrivilege(VELVOVOAdminPrivileges.CreateRFM))
                {
                    apiResult.Success = true;
                    isHaveAcl = true;
                    break;
                }
            }

            if (!apiResult.Success)
            {
                return apiResult;
            }

            string module = currentNode.moduleNumber.ToUpper();
            EctdApplication fullDossier = _dossierManager.GetFullEctdDossier(currentNode.dossierKey, EctdProcessMode.GetFromCache, currentNode.dossierType, "",
                                             new string[] { currentNode.sequenceNumber }, currentNode.leafId, module,
                                             ReadModeType.RandomSubmissionWhenModuleView);
            string documentPath = GetDocumentPath(fullDossier, currentNode.leafId, currentNode.sequenceNumber, currentNode.treeParentFullPath);

            // No path means no Result is set, but Success is still true.
            if (string.IsNullOrEmpty(documentPath))
            {
                return apiResult;
            }

            // The same path is returned twice in Result.
            apiResult.Result = new List<Object> { documentPath, documentPath };
            if (!this.CanAccessVolume(documentPath, ""))
            {
                apiResult.Messages = new List<ErrorMessage> { new ErrorMessage { MessageSubject = "NotMapping", Type = VELTATIA.TRS.API.Core.Models.MessageType.Error } };
                return apiResult;
            }

            if (DmsAccessUtil.GetFile(documentPath, DmsCredential) == null)
            {
                apiResult.Messages = new List<ErrorMessage> { new ErrorMessage { MessageSubject = "FileNotFound", Type = VELTATIA.TRS.API.Core.Models.MessageType.Error } };
                return apiResult;
            }

            apiResult.Success = isHaveAcl;
            return apiResult;
        }
        /// <summary>
        /// Always uses the eCTD4 outline business, whatever the dossier's type, and returns null
        /// when it cannot be resolved. The two page counters are passed by reference and can come
        /// back changed.
        /// </summary>
        public List<DocumentReference> FindReferenceLeaf(DossierReference CurrentDossier, List<DocumentReference> ListLeafScan, DossierReference dossierRefModel,
                                             ref int pageDossier, ref int pageSubmssionOfDossier)
        {
            Ectd4OutlineBusness outlineBusinessEctd4 = DIContainerAccess.Instance.Resolve<Ectd4OutlineBusness>();
            if (outlineBusinessEctd4 == null)
            {
                return null;
            }
            return outlineBusinessEctd4.FindReferenceLeaf(CurrentDossier, ListLeafScan, dossierRefModel, ref pageDossier, ref pageSubmssionOfDossier);
        }

        /// <summary>
        /// Returns an empty string when the application, sequence or leaf cannot be found. A cached
        /// dossier gives the leaf's FullPath. Otherwise a leaf with a Destination gives its UNC
        /// path, then one with a reference source gives the source's full path, and the
        /// virtual-directory path is the fallback.
        /// </summary>
        private string GetDocumentPath(EctdApplication ectdApp, string leafId, string sequenceNumber, string treeParentFullPath = "")
        {
            string documentPath = "";
            string moduleNumber = string.Empty;
            if (ectdApp == null)
            {
                return documentPath;
            }

            if (string.IsNullOrEmpty(sequenceNumber) || !ectdApp.Submissions.ContainsKey(sequenceNumber))
            {
                return documentPath;
            }

            Leaf currentLeaf = null;
            if (!string.IsNullOrEmpty(leafId))
            {
                currentLeaf = ectdApp.Submissions[sequenceNumber]?.AllNodeContent?.GetLeafContent(leafId, string.Empty);
            }

            if (currentLeaf == null)
            {
                return documentPath;
            }

            if (ectdApp.Stage == DossierStage.Cached)
            {
                return currentLeaf.FullPath;
            }
            var fileName = HttpUtility.UrlEncode(currentLeaf.FileUncPath);
            fileName = currentLeaf.FileVdPath;
            bool isDestination = !string.IsNullOrEmpty(currentLeaf.Destination);
            string referenceSource = currentLeaf.ReferenceSource?.FullPath;
            string documentHref = currentLeaf.FullPath;
            if (isDestination)
            {
                fileName = currentLeaf.FileUncPath;
            }
            else if (!string.IsNullOrEmpty(referenceSource))
            {
                fileName = referenceSource;
            }
            return fileName;
        }

        /// <summary>
        /// Refreshes an archived dossier. The first page drops the session's cached full-sequence
        /// entry, and the agent reloads the dossier in Refresh mode, filling removedSequences. A
        /// dossier that is missing or not Cached returns a bare outline with NextPageIndex -1.
        /// Hierarchy and non-hierarchy repositories are then refreshed by different methods.
        /// </summary>
        public async Task<RefreshDossier> RefreshArchivedDossier(RefreshDossierRequest model, Dictionary<string, string> stringLocalizer, CancellationToken token = default)
        {
            if (token.IsCancellationRequested)
            {
                return await Task.FromResult(new RefreshDossier());
            }
            if (model.PageIndex == 0)
            {
                string listDossierKey = $"{LoginSection}_DossierWithFullSequenceInDMS_{model.DossierKey}";
                CacheManager.RemoveData(listDossierKey);
            }
            var removedSequences = new List<Submission>();
            var dbDossier = _agentBusiness.GetDossierWithFullSequence(model.DossierKey, true,
                DiscoveryMode.Refresh, removedSequences);

            // When the selected sequence was removed in Single view, the last remaining sequence
            // in dictionary order is selected instead.
            if (model.TreeView == "Single" && dbDossier != null && !dbDossier.Submissions.ContainsKey(model.SequenceNumber))
            {
                model.SequenceNumber = dbDossier.Submissions.LastOrDefault().Key;
            }

            if (dbDossier == null || dbDossier.Stage != DossierStage.Cached)
            {
                _log.Error($"Dossier {model.DossierKey} not found or not archived");
                return new RefreshDossier
                {
                    Outline = new OutlineModel
                    {
                        DossierName = model.DossierName,
                        DossierKey = model.DossierKey,
                        SelectedSub = model.SequenceNumber
                    },
                    PageIndex = model.PageIndex,
                    PageSize = model.PageSize,
                    NextPageIndex = -1
                };
            }
            // A null NonHierarchyStructure counts as hierarchical.
            if (!dbDossier.Repository.NonHierarchyStructure.HasValue || dbDossier.Repository.NonHierarchyStructure == false)
            {
                return await this.RefreshArchivedDossierHierarchy(model, dbDossier, stringLocalizer, token, removedSequences);
            }
            else
            {
                return await this.RefreshArchivedDossierNonHierarchy(model, dbDossier, stringLocalizer, token, removedSequences);
            }

        }
        /// <summary>
        /// Checks one page of sequences, in ordinal order, for changes and re-caches the changed
        /// ones. The outline is rebuilt only on the last page. With 25 sequences and a page size of
        /// 10: page 0 covers 0–9 and returns NextPageIndex 1, while page 2 covers 20–24, returns -1
        /// because 30 is not below 25, and rebuilds.
        /// </summary>
        private async Task<RefreshDossier> RefreshArchivedDossierHierarchy(RefreshDossierRequest model, EctdApplication dbDossier, Dictionary<string, string> stringLocalizer, CancellationToken token, List<Submission> removedSequences = null)
        {
            RefreshDossier result = new RefreshDossier
            {
                Outline = new OutlineModel
                {
                    DossierName = model.DossierName,
                    DossierKey = model.DossierKey,
                    SelectedSub = model.SequenceNumber,

                    Region = dbDossier.Region,
                    DossierStage = (int)dbDossier.Stage,
                    DossierType = dbDossier.DossierType,
                    IsNonhieStructure = dbDossier.Repository.NonHierarchyStructure == true
                },
                IsDeleted = removedSequences,
                PageIndex = model.PageIndex,
                PageSize = model.PageSize,
                NextPageIndex = -1
            };

            string updateSubmissions = string.Empty;
            if (dbDossier == null)
            {
                _log.Error($"Cannot get full sequence for dossier {model.DossierKey}");
                return result;
            }

            var allSeqs = dbDossier.Submissions.Keys.OrderBy(s => s, StringComparer.Ordinal).ToList();
            List<string> seqsToProcess;

            // When everything fits in one page, the requested page index is ignored and all
            // sequences are handled at once.
            if (allSeqs.Count <= model.PageSize)
            {
                // Single request
                seqsToProcess = allSeqs;
                result.PageIndex = 0;
                result.NextPageIndex = -1;
            }
            else
            {
                // Batch processing
                seqsToProcess = allSeqs.Skip(model.PageIndex * model.PageSize).Take(model.PageSize).ToList();
                // A page index past the end returns NextPageIndex -1 and the outline is not
                // rebuilt.
                if (!seqsToProcess.Any())
                    return result;
            }
            
            updateSubmissions = this.GetUpdatedSequences(dbDossier, updateSubmissions, seqsToProcess);
            this.CacheUpdatedSequences(model.DossierKey, updateSubmissions);

            // Set next page index
            if ((model.PageIndex + 1) * model.PageSize < allSeqs.Count)
            {
                result.NextPageIndex = model.PageIndex + 1;
            }

            // Rebuild outline only when on last page
            if (result.NextPageIndex == -1)
            {
                result.Outline = await this.RebuildOutline(model, stringLocalizer, token, false, model.IsTOC);
            }

            // The page total is rounded up, so 25 sequences at 10 per page log as 3 pages.
            _log.Info($"Refreshed archive dossier {model.DossierKey}, page {model.PageIndex}/{(allSeqs.Count + model.PageSize - 1) / model.PageSize}");
            return result;
        }

        /// <summary>
        /// Non-hierarchy repositories are checked in one pass over every sequence, and the outline
        /// is always rebuilt.
        /// </summary>
        private async Task<RefreshDossier> RefreshArchivedDossierNonHierarchy(RefreshDossierRequest model, EctdApplication dbDossier, Dictionary<string, string> stringLocalizer, CancellationToken token, List<Submission> removedSequences = null)
        {
            RefreshDossier result = new RefreshDossier
            {
                Outline = new OutlineModel
                {
                    DossierName = model.DossierName,
                    DossierKey = model.DossierKey,
                    SelectedSub = model.SequenceNumber,
                    Region = dbDossier.Region,
                    DossierStage = (int)dbDossier.Stage,
                    DossierType = dbDossier.DossierType,
                    IsNonhieStructure = true
                },
                IsDeleted = removedSequences,
                PageIndex = model.PageIndex,
                PageSize = model.PageSize,
                NextPageIndex = -1
            };

            string updateSubmissions = string.Empty;

            var processedSequences = dbDossier.Submissions.Keys.OrderBy(s => s, StringComparer.Ordinal).ToList();

            updateSubmissions = this.GetUpdatedSequences(dbDossier, updateSubmissions, processedSequences);
            if (updateSubmissions.Length > 0)
            {
                this.CacheUpdatedSequences(model.DossierKey, updateSubmissions);
            }

            result.Outline = await this.RebuildOutline(model, stringLocalizer, token, false, model.IsTOC);
            _log.Info($"Refreshed archive dossier {model.DossierKey} (NonHierarchy)");
            return result;
        }

        /// <summary>
        /// Appends to updateSubmissions, with commas, each active sequence whose backbone file's
        /// last-modified date is later than its last caching date. Starting from "" and finding
        /// "0001" then "0003" gives "0001,0003". A failure on one submission is logged and that
        /// submission is skipped. Every number in sequences must be a key of dbDossier.Submissions.
        /// </summary>
        public string GetUpdatedSequences(EctdApplication dbDossier, string updateSubmissions, List<string> sequences)
        {
            foreach (string sequenceNumber in sequences)
            {
                Submission submission = dbDossier.Submissions[sequenceNumber];

                // Inactive dossiers and submissions are never re-cached.
                if (dbDossier.Inactive || submission.Inactive)
                    continue;
                // Check whether the submission LastModifiedDate changed.
                {
                    SubmissionModel submissionModel = new SubmissionModel
                    {
                        SubmissionNumber = submission.SequenceNumber,
                        Description = submission.Description,
                        IchVersion = submission.IchVersion
                    };
                    try
                    {
                        var credential = this.CreateDmsCredential();
                        var backboneFile = DmsAccessUtil.GetFile(submission.SubmissionPath + "\\" + submission.IchBackboneFilePath, credential);

                        // The accurate LastModifiedDate might not be calculated at this point
                        var submissionLastModifiedDate = this.JobDossierManager.GetSubmissionLastModifiedDate(dbDossier, backboneFile);

                        // LastModifiedDate has change -> add to dossier for caching
                        if (submissionLastModifiedDate > submission.LastCachedDate)
                        {
                            updateSubmissions = updateSubmissions + (string.IsNullOrEmpty(updateSubmissions) ? "" : ",") + sequenceNumber;
                            _log.Info($"Submission {sequenceNumber} LastModifiedDate changed: {submission.LastModifiedDate} -> {submissionLastModifiedDate}");
                            // Each changed submission is also recorded as a discovery update by
                            // the agent.
                            _agentBusiness.AddLogDiscoveryForUpdate(dbDossier, submission);
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Failed to get LastModifiedDate for submission " + sequenceNumber, ex);
                    }
                }
            }
            return updateSubmissions;
        }
        /// <summary>
        /// Nothing happens for an empty list. Otherwise the agent re-caches the listed sequences
        /// with the current user's time zone.
        /// </summary>
        public void CacheUpdatedSequences(long dossierKey, string updateSubmissions)
        {
            if (!string.IsNullOrEmpty(updateSubmissions))
            {
                var currentTimeZone = _apiUserService.GetCurrentTimeZoneUser(_apiLoginService.User);
                _agentBusiness.CacheDossier(dossierKey, updateSubmissions, currentTimeZone);
            }
        }

        /// <summary>
        /// Both cached copies of the dossier are cleared first, so the GetDossier call below reads
        /// the newly cached data. The related view keeps its sequence, selected node and tree.
        /// Every other view is rebuilt as the cumulative view with no sequence selected.
        /// </summary>
        private async Task<OutlineModel> RebuildOutline(RefreshDossierRequest model, Dictionary<string, string> stringLocalizer, CancellationToken token, bool isRefresh, bool isTOC)
        {
            this._dossierManager.ClearGetEctdApplicationWihSubmissionsCache(model.DossierKey);
            this._dossierManager.ClearDossierCache(model.DossierKey);
            if (model.TreeView == "RelatedSequenceView")
            {
                return await this.GetDossier(model.DossierKey.ToString(), model.DossierName, model.SequenceNumber, model.TreeView, model.SelectedNode, model.SequenceTree,
                            stringLocalizer, true, model.LangCode, model.IsOpened, token);
            }

            return await this.GetDossier(model.DossierKey.ToString(), model.DossierName, "", "CummulateTreeView", null, null,
                    stringLocalizer, false, model.LangCode, model.IsOpened, token, isRefresh, isTOC);
        }

        /// <summary>
        /// Orders tree nodes by Name using string.CompareTo, which depends on culture. Arguments
        /// that are not LeafNode throw InvalidCastException, and a null left-hand Name throws.
        /// </summary>
        public class TreeNodeComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                LeafNode leftNode = (LeafNode)x;
                LeafNode rightNode = (LeafNode)y;
                return leftNode.Name.CompareTo(rightNode.Name);
            }
        }
    }
}
