/*
 * Serves the clone wizard's backend: it lists the applications, sequences, templates and regions
 * the logged-in user may clone from or into, answers yes/no checks about a chosen sequence, and
 * turns a JobQueue model into clone job options that are queued in the database with an audit
 * entry. Dependencies arrive as Unity-injected factory delegates, and most lookups go through the
 * application, template and region packages those delegates return. Costly results (granted
 * applications, the template table, the selected and previous submission, the life-cycle tree) are
 * kept in a cache manager scoped to the user name and this class, which ClearCache empties. The
 * supporting region list is instead held in an instance field filled on first use. Job creation
 * runs GetJobOptions, which also applies the cluster choice, then InsertJobToDB once per job.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Constants;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.eCTD.Main.Logic.Wizards;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.Job.Interface;
using IJob = VELTATIA.TRS.Job.Interface.IJob;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.Job.Logic.Clustering;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using ITemplate = VELTATIA.TRS.Common.Region.Core.Base.Interface.ITemplate;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using ITrsApplication = VELTATIA.TRS.Common.Package.Interface.ITrsApplication;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Holds per-instance state (the lazily created service helper and object generator and the
    /// region list) as well as per-user cached state in the cache manager. Dispose nulls the
    /// injected delegates, so methods that call them fail with a NullReferenceException afterwards.
    /// </summary>
    public class CloneBusiness : IDisposable
    {
        #region Fields
        /// <summary>
        /// Cache key for the user's granted applications with clone selections, read and refilled
        /// by GetGrantedApplicationsCloneSelections.
        /// </summary>
        private const string GrantedEctdApplicationCollectionCacheKey = "GrantedEctdApplicationCollection";
        // store application template collection result from Work Secion for each user
        private const string GetTemplateTableCacheKey = "GetTemplateTable";
        // store current selected submission on AC
        private const string CurrentSelectedSubmissionCacheKey = "CurrentSelectedSubmission";
        // store previous submission of current selected submission on AC
        private const string PreviousSubmissionCacheKey = "PreviousSubmission";
        /// <summary>
        /// Cache key for the root life-cycle folder behind the Clone Selection Settings tree;
        /// SectionCloneSettingLoadTreeAllSubmissions reuses it unless told to drop it.
        /// </summary>
        private const string CloneSelectionSettingLifeCycleFolderCacheKey = "CloneSelectionSetting_LifeCycleFolder";
        /// <summary>
        /// Property-service key under which the user's notification settings are read in
        /// GetJobOptions.
        /// </summary>
        private const string SendEmailSettingsKey = "SendEmailNotification.Settings";

        /// <summary>
        /// Logger for this class; each catch block below logs only when error logging is enabled.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Backing field for ServiceHelper, filled on first access and kept for the life of the
        /// instance.
        /// </summary>
        private IServiceHelper _serviceHelper;

        /// <summary>
        /// Region list used by RegionSupported. It is loaded by the first RegionSupported call with
        /// that call's isGetAll value and then reused, so a later call with a different isGetAll
        /// still matches against the first list.
        /// </summary>
        private List<RegionViewModel> _supportingRegionDTDList;

        /// <summary>
        /// Unity fills these [Dependency] delegates by property injection; each call of a Func
        /// resolves the type from the container, and the getters are private, so only this class
        /// can invoke them.
        /// </summary>
        [Dependency]
        public System.Func<ClusterSelectionPresenter> CreateClusterSelectionPresenter { private get; set; }

        [Dependency]
        public System.Func<EctdTreeNode> CreateEctdTreeNode { private get; set; }

        [Dependency]
        public System.Func<IJob> CreateCloneJob { private get; set; }

        [Dependency]
        public System.Func<IJobOptions> CreateJobOptions { private get; set; }

        [Dependency]
        public System.Func<IEctdApplication> GetEctdApplication { private get; set; }

        [Dependency]
        public System.Func<CloneLogic> GetCloneLogic { private get; set; }

        [Dependency]
        public System.Func<Application> GetApplicationFunc { private get; set; }

        [Dependency]
        public System.Func<ApplicationExplorer> GetApplicationExplorerFunc { private get; set; }

        [Dependency]
        public System.Func<Region> GetRegionFunc { private get; set; }

        /// <summary>
        /// Lazy wrapper: the TRS application is resolved once, on the first read of Value, and that
        /// instance serves every later region and ICH package lookup.
        /// </summary>
        [Dependency]
        public System.Lazy<ITrsApplication> GetTrsApplication { private get; set; }

        [Dependency]
        public System.Func<IGrantedEctdApplication> GrantedEctdApplication { private get; set; }

        [Dependency]
        public System.Func<IGrantedSubmission> CreateGrantedSubmission { private get; set; }

        [Dependency]
        public System.Func<IServiceHelper> GetServiceHelper { private get; set; }

        /// <summary>
        /// Lazily resolved helper that gives access to the login service (current user name and
        /// service name) and the audit trail service; it stays null if no GetServiceHelper delegate
        /// was injected.
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            get
            {
                // Resolves only once; later reads return the same helper even after Dispose clears
                // the delegate.
                if (this._serviceHelper == null && this.GetServiceHelper != null)
                {
                    this._serviceHelper = this.GetServiceHelper();
                }
                return this._serviceHelper;
            }
        }

        [Dependency]
        public System.Func<ICacheFactory> GetCacheFactory { private get; set; }

        [Dependency]
        public System.Func<IPropertyService> GetPropertyService { private get; set; }

        [Dependency]
        public System.Func<IObjectGenerator> CreateObjectGenerator { private get; set; }

        private IObjectGenerator _objectGenerator;

        /// <summary>
        /// Lazily created object generator, used only to read the per-region specific ICH template
        /// name in GetEctdTemplatesByCategory.
        /// </summary>
        protected IObjectGenerator ObjectGenerator
        {
            get
            {
                if (this._objectGenerator == null && this.CreateObjectGenerator != null)
                {
                    this._objectGenerator = this.CreateObjectGenerator();
                }
                return this._objectGenerator;
            }
        }

        /// <summary>
        /// Decides whether one sequence may take part in a clone from sourceTemplate. The
        /// sequence's own template is looked up in seqTemplateTable by the submission's string
        /// form; a missing entry means no. Then the ICH name must match, or the source ICH name
        /// must be "ALL", and the regional side must be "ALL" or pass the region package check. For
        /// example, a source template with ICH "ALL" and regional "ALL" accepts every sequence that
        /// has an entry in the table.
        /// </summary>
        public bool FilterSequence(ISubmission submission, Hashtable seqTemplateTable, ITemplate sourceTemplate)
        {
            var key = submission.ToString();
            ITemplate seqTemplate = null;
            if (!seqTemplateTable.Contains(key))
            {
                return false;
            }
            // The entry is cast with "as Template", so a value of another type becomes null and
            // the following name comparisons throw.
            seqTemplate = seqTemplateTable[key] as Template;

            // The "ALL" test ignores case, but the comparison between two real ICH names is an
            // exact, case-sensitive match.
            if (string.Equals(sourceTemplate.ICHTemplateName, "ALL", StringComparison.InvariantCultureIgnoreCase)
                || sourceTemplate.ICHTemplateName == seqTemplate.ICHTemplateName)
            {
                if (string.Equals(sourceTemplate.RegionalTemplateName, "ALL", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                if (IsValidRegionFromSourceTemplate(seqTemplate, sourceTemplate))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Decides whether an application appears in the clone target list: it passes as soon as
        /// one of its sequence templates both names a supported region and matches the source
        /// template by the same ICH and regional rules as FilterSequence. Applications with no
        /// entry in appTemplateTable, or whose sequences all fail, are rejected.
        /// </summary>
        private async Task<bool> FilterApplication(IGrantedEctdApplication application, Hashtable appTemplateTable, ITemplate sourceTemplate, bool isGetAllApp)
        {
            var key = application.Application.ID.ToString();

            if (!appTemplateTable.Contains(key))
            {
                return false;
            }

            // The outer table maps application ID strings to an inner Hashtable of sequence
            // templates, as built by CloneLogic.GetTemplateTable.
            var sequences = appTemplateTable[key] as Hashtable;

            foreach (DictionaryEntry entry in sequences)
            {
                var template = entry.Value as ITemplate;

                if (template == null)
                {
                    continue;
                }

                // A sequence whose regional name, type and version are not in the supporting
                // region list is skipped; isGetAllApp picks which list is loaded, but only when
                // the list has not been loaded yet.
                if (await RegionSupported(template.RegionalTemplateName, template.RegionalType, template.RegionalVersion, isGetAllApp) == null)
                {
                    continue;
                }

                if (string.Equals(sourceTemplate.ICHTemplateName, "ALL", StringComparison.InvariantCultureIgnoreCase)
                    || sourceTemplate.ICHTemplateName == template.ICHTemplateName)
                {
                    if (string.Equals(sourceTemplate.RegionalTemplateName, "ALL", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                    if (IsValidRegionFromSourceTemplate(template, sourceTemplate))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the clone setting logic of the source template's region package whether the
        /// candidate template's region fits. No clone setting logic means no.
        /// </summary>
        private bool IsValidRegionFromSourceTemplate(ITemplate template, ITemplate sourceTemplate)
        {
            // GetRegionMefPackage is dereferenced directly, so a source region type and version
            // with no package throws here.
            var cloneSettingLogic = GetRegionMefPackage(sourceTemplate.RegionalType, sourceTemplate.RegionalVersion).CloneSettingLogic;
            if (cloneSettingLogic != null && cloneSettingLogic.IsValidRegionFromSourceTemplate(sourceTemplate, template))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Queries source template of the granted apps (user's Work's Selection) 
        /// Returns a 3-dim hashtable, which contains > applications > sequences > ITemplate
        /// </summary>
        /// <param name="grantedApplications"></param>
        /// <returns></returns>
        private Hashtable GetTemplateTable(GrantedEctdApplicationCollection grantedApplications)
        {
            // Every per-user cache below is keyed by the login name plus this class's full name;
            // ClearCache empties the same manager.
            var userName = ServiceHelper.LoginService.User.Name;

            var cacheManager = this.GetCacheFactory().GetCacheManager(userName, typeof(CloneBusiness).FullName);

            // A cached table is returned as is, without checking that it was built from the
            // grantedApplications passed in now.
            var cachedResult = (Hashtable)cacheManager.GetData(GetTemplateTableCacheKey);
            if (cachedResult != null)
            {
                return cachedResult;
            }

            // Only a cache miss builds the table, and the result is stored even if it is null.
            cachedResult = GetCloneLogic().GetTemplateTable(grantedApplications);

            cacheManager.AddOrUpdate(GetTemplateTableCacheKey, cachedResult);

            return cachedResult;
        }

        /// <summary>
        /// return list of apps which are in Work Selection
        /// </summary>
        /// <param name="sourceApplicationName"></param>
        /// <param name="includeSource">if includeSource = false, sourceApplicationName will be removed from the appList</param>
        /// <param name="sourceTemplate"></param>
        /// <returns></returns>
        public async Task<EctdApplicationCollection> GetAvailableApplications(
            string sourceApplicationName,
            bool includeSource,
            ITemplate sourceTemplate,
            bool isGetAllApp)
        {
            try
            {
                var applications = new EctdApplicationCollection();
                // Passes false, so the full granted list is filtered, not only applications with
                // write or delete rights.
                var grantedApplications = await this.GetGrantedApplicationsCloneSelections(false);

                // template from every app of granted Work Selection
                var appTemplateTable = GetTemplateTable(grantedApplications);

                if (grantedApplications != null)
                {
                    foreach (IGrantedEctdApplication grantedApplication in grantedApplications)
                    {
                        if (await FilterApplication(grantedApplication, appTemplateTable, sourceTemplate, isGetAllApp))
                        {
                            // The source application is dropped by an exact name match unless
                            // includeSource is set; an application that fails the filter is never
                            // added, whatever includeSource says.
                            if (includeSource || grantedApplication.Application.Name != sourceApplicationName)
                            {
                                applications.Add(grantedApplication.Application);
                            }
                        }
                    }
                }
                // Any exception, including one from the cache or the filters, is logged and null
                // is returned instead of a partial list.
                return await Task.FromResult(applications);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error(ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Walks one step back through the sequence history on each call. If a previous submission
        /// is cached, its Previous is returned and becomes the new cached value; otherwise the
        /// Previous of the current selected submission is used. For example, with sequence 0003
        /// selected, the first call returns 0002 and caches it, and the next call returns 0001. If
        /// neither value is cached, the model is built from null, which yields null.
        /// </summary>
        public async Task<Models.Submission> GetPreviousSubmissionFromSubmissionCached()
        {
            Models.Submission mySub = null;
            try
            {
                // GetPreviousSubmissionFromSubmissionCached() model is effected by GetSpecificSubmissionFromApplication()

                ISubmission previousSubmission = null;
                // Uses the same per-user cache manager that GetSpecificSubmissionFromApplication
                // writes the current selected submission to, so that method must have run first
                // for this one to find a starting point.
                var cacheManager = this.GetCacheFactory().GetCacheManager(ServiceHelper.LoginService.User.Name, typeof(CloneBusiness).FullName);
                var cacheSubmission = (ISubmission)cacheManager.GetData(PreviousSubmissionCacheKey);
                if (cacheSubmission != null)
                {
                    previousSubmission = cacheSubmission.Previous;
                    cacheManager.AddOrUpdate(PreviousSubmissionCacheKey, previousSubmission);
                }
                else
                {
                    var currentSelectedSubmission = (ISubmission)cacheManager.GetData(CurrentSelectedSubmissionCacheKey);
                    if (currentSelectedSubmission != null)
                    {
                        previousSubmission = currentSelectedSubmission.Previous;
                        cacheManager.AddOrUpdate(PreviousSubmissionCacheKey, previousSubmission);
                    }
                }
                
                // Both branches feed the same conversion; a null Previous (the first sequence)
                // gives a null model.
                mySub = await this.ToSummisionModel(previousSubmission);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetPreviousSubmissionFromSubmissionCached throws exception", ex);
                }
            }

            return await Task.FromResult(mySub);
        }

        /// <summary>
        /// Gets specific submission from application
        /// </summary>
        /// <param name="appID">application ID</param>
        /// <param name="sequence">submission sequence</param>
        /// <returns></returns>
        public async Task<Models.Submission> GetSpecificSubmissionFromApplication(long appID, int sequence)
        {
            Models.Submission mySub = null;
            try
            {
                // cache current selected Submission to avoid call multiple back and forth times which slows the performance
                ISubmission submission = null;

                var userCacheManager = this.GetCacheFactory().GetCacheManager(ServiceHelper.LoginService.User.Name, typeof(CloneBusiness).FullName);
                // in case App or sequence changed, get submission from server again
                ISubmission cachedSubmission = (ISubmission)userCacheManager.GetData(CurrentSelectedSubmissionCacheKey);

                if (cachedSubmission == null
                    || (cachedSubmission.Application.ID != appID)
                    || (cachedSubmission != null && cachedSubmission.SequenceNumber != sequence))
                {
                    
                    // Loads the full application and takes the requested sequence from it; if no
                    // sequence matches, submission may be null and that null is what gets cached.
                    IEctdApplication application = await GetApplicationFunc().GetApplication(appID, true, null, false, false, false);
                    submission = application.GetSubmission(sequence);
                }
                else
                {
                    submission = cachedSubmission;
                }

                // The cache is written when nothing was cached, the application changed or the
                // sequence changed.
                if (cachedSubmission == null || cachedSubmission.Application.ID != appID || cachedSubmission.SequenceNumber != sequence)
                {
                    // The new selection replaces the old one in the cache; the cached
                    // previous-submission entry is left as it is.
                    userCacheManager.AddOrUpdate(CurrentSelectedSubmissionCacheKey, submission);
                }

                mySub = await ToSummisionModel(submission);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetSpecificSubmissionFromApplication throws exception", ex);
                }
            }

            return await Task.FromResult(mySub);
        }

        /// <summary>
        /// Gets a list of granted applications with clone selections.
        /// </summary>
        /// <param name="writeDeleteOnly"></param>
        /// <returns></returns>
        public async Task<GrantedEctdApplicationCollection> GetGrantedApplicationsCloneSelections(bool writeDeleteOnly = false)
        {
            try
            {
                var loginService = this.ServiceHelper.LoginService;
                var cacheManager = this.GetCacheFactory().GetCacheManager(loginService.User.Name, typeof(CloneBusiness).FullName);
                var grantedApplications = (GrantedEctdApplicationCollection)cacheManager.GetData(GrantedEctdApplicationCollectionCacheKey);

                if (grantedApplications == null || grantedApplications.Count == 0)
                {
                    // The service call runs on a thread-pool task; a result that is not a
                    // GrantedEctdApplicationCollection becomes null through the "as" cast and
                    // leads to a null return without caching.
                    grantedApplications = await Task.Run(() => GrantedEctdApplication().GetGrantedApplicationsCloneSelections(loginService.User, true) as GrantedEctdApplicationCollection);
                    if (null == grantedApplications)
                    {
                        return await Task.FromResult(default(GrantedEctdApplicationCollection));
                    }
                    cacheManager.AddOrUpdate(GrantedEctdApplicationCollectionCacheKey, grantedApplications);
                }

                GrantedEctdApplicationCollection result = new GrantedEctdApplicationCollection();

                if (writeDeleteOnly)
                {
                    // Cast to the concrete GrantedEctdApplication throws for any element of
                    // another type, and the catch below turns that into a null result.
                    foreach (GrantedEctdApplication grantedApplication in grantedApplications.Cast<GrantedEctdApplication>())
                    {
                        if (grantedApplication.Privileges.GetPrivilege(AccessPrivileges.Write) || grantedApplication.Privileges.GetPrivilege(AccessPrivileges.Delete))
                        {
                            result.Add(grantedApplication);
                        }
                    }
                }

                return await Task.FromResult(writeDeleteOnly ? result : grantedApplications);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetGrantedApplicationsCloneSelections throws exception", ex);
                }
            }
            return await Task.FromResult(default(GrantedEctdApplicationCollection));
        }

        /// <summary>
        /// SectionCloneSettingLoadTreeNA
        /// Called from backend api endpoint to load the tree in Clone Selection Settings 
        /// </summary>
        /// <param name="applicationID">selected application ID</param>
        /// <param name="isRemoveOldCache">whether remove cached tree or not</param>
        /// <returns>a list of ModelBase models</returns>
        public async Task<IList<ModelBase>> SectionCloneSettingLoadTreeAllSubmissions(long applicationID, bool isRemoveOldCache, CancellationToken token)
        {
            IList<ModelBase> childs = new List<ModelBase>();
            try
            {
                var userCacheManager = this.GetCacheFactory().GetCacheManager(ServiceHelper.LoginService.User.Name, typeof(CloneBusiness).FullName);
                
                // The cached folder is not tied to applicationID, so a call for another
                // application reuses it unless isRemoveOldCache is true.
                ILifeCycleFolder lifeCycleFolder = ((ILifeCycleFolder)userCacheManager.GetData(CloneSelectionSettingLifeCycleFolderCacheKey));
                if (isRemoveOldCache && lifeCycleFolder != null)
                {
                    userCacheManager.RemoveData(CloneSelectionSettingLifeCycleFolderCacheKey);
                    lifeCycleFolder = null;
                }

                EctdTreeNode parent = this.CreateEctdTreeNode();

                if (lifeCycleFolder == null)
                {
                    IEctdApplication application = await GetApplicationFunc().GetApplication(applicationID, true, null, false, false, false);
                    if(application == null)
                    {
                        return await Task.FromResult(childs);
                    }
                    lifeCycleFolder = application.GetRootLifeCycle();
                    userCacheManager.AddOrUpdate(CloneSelectionSettingLifeCycleFolderCacheKey, lifeCycleFolder);
                }

                // The root node must be initialized with the folder, then have its text and
                // children refreshed, before the explorer can read its children.
                parent.Initialize(lifeCycleFolder, true);
                parent.RefreshNodeText(true);

                parent.Refresh(null, true);

                int recordCount = 0;

                // recordCount is passed by reference as the explorer requires, but its value is
                // not used afterwards.
                childs = GetApplicationExplorerFunc().GetChildren(parent, ref recordCount, token, 0, false, false, null);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("SectionCloneSettingLoadTreeAllSubmissions throws exception", ex);
                }
            }
            return await Task.FromResult(childs);
        }

        /// <summary>
        /// Get Sequences for Section Clone with hasWritePrivilege and template match
        /// </summary>
        /// <param name="applicationId">int</param>
        /// <param name="template">ITemplate</param>
        /// <returns></returns>
        public async Task<IList<ISubmission>> GetSequencesWithHasWritePrivilege(int applicationId, ITemplate sourceTemplate)
        {
            IList<ISubmission> res = new List<ISubmission>();
            IEctdApplication application = await GetApplicationFunc().GetApplication(applicationId, true, null, false, false, false);
            Hashtable seqTemplateTable = null;
            GrantedEctdApplicationCollection grantedApplications = await this.GetGrantedApplicationsCloneSelections(false);
            var templateTable = GetTemplateTable(grantedApplications);
            if (templateTable != null && application != null)
            {
                // The template table is keyed by application ID strings; a missing key gives null
                // and every sequence is then rejected.
                seqTemplateTable = templateTable[application.ID.ToString()] as Hashtable;
            }
            if (application != null && application.Submissions != null)
            {
                foreach (ISubmission sub in application.Submissions)
                {
                    // The privilege check runs before the table check, so it is made for every
                    // submission even when seqTemplateTable is null.
                    if (CreateGrantedSubmission().HasPrivilege(ServiceHelper.LoginService.User, sub.Application.ID, sub.ID, AccessPrivileges.Write) && seqTemplateTable != null && FilterSequence(sub, seqTemplateTable, sourceTemplate))
                    {
                        res.Add(sub);
                    }
                }
            }
            return await Task.FromResult(res);
        }

        /// <summary>
        /// Lists the sequences the user may read in the given application; it uses the lighter
        /// GetSimpleApplication load and needs no template match.
        /// </summary>
        public async Task<IList<ISubmission>> GetSequencesWithHasReadPrivilege(int applicationId)
        {
            IList<ISubmission> res = new List<ISubmission>();
            IEctdApplication application = await GetApplicationFunc().GetSimpleApplication(applicationId, false);

            if (application != null && application.Submissions != null)
            {
                foreach (ISubmission sub in application.Submissions)
                {
                    if (CreateGrantedSubmission().HasPrivilege(ServiceHelper.LoginService.User, sub.Application.ID, sub.ID, AccessPrivileges.Read))
                    {
                        res.Add(sub);
                    }
                }
            }
            return await Task.FromResult(res);
        }

        /// <summary>
        /// Answers true only when the application, the sequence and the region engine with
        /// primary-submission logic all exist and that logic says the sequence is not primary; an
        /// empty key or any missing piece gives false.
        /// </summary>
        public async Task<bool> IsNonPrimarySubmission(string sequenceNumber, string applicationKey)
        {
            if (applicationKey != "")
            {
                // Convert.ToInt32 throws on text that is not a number or is out of the Int32
                // range, and the exception reaches the caller because nothing here catches it.
                long appID = Convert.ToInt32(applicationKey);
                IEctdApplication application = await GetApplicationFunc().GetApplication(appID, false);
                if (application != null)
                {
                    var submission = application.GetSubmission(Convert.ToInt32(sequenceNumber));
                    if (submission != null)
                    {
                        var regionEngine = GetRegionMefPackage(submission.Region, submission.Version);
                        if (regionEngine != null && regionEngine.EctdPrimarySubmissionLogic != null)
                        {
                            if (!regionEngine.EctdPrimarySubmissionLogic.IsPrimarySubmission(submission))
                            {
                                return await Task.FromResult(true);
                            }
                        }
                    }
                }
            }
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Returns false only when the sequence is found and its privileges include neither Write
        /// nor Delete. An empty key, an unknown application or an unknown sequence all give true.
        /// </summary>
        public async Task<bool> HaveSufficientPrivilegesOnTheSequence(string sequenceNumber, string applicationKey)
        {
            if (applicationKey != "")
            {
                long appID = Convert.ToInt32(applicationKey);
                IEctdApplication application = await GetApplicationFunc().GetApplication(appID, true);
                if (application != null)
                {
                    var submission = application.GetSubmission(Convert.ToInt32(sequenceNumber));
                    if (submission != null)
                    {
                        IPrivileges privileges = submission.Privileges;
                        bool IsWriteOrDelete = privileges.GetPrivilege(AccessPrivileges.Write) || privileges.GetPrivilege(AccessPrivileges.Delete);
                        if (!IsWriteOrDelete)
                        {
                            return await Task.FromResult(false);
                        }
                    }
                }
            }
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Returns false only when the sequence is found and ValidateCloneRegionVersion fails for
        /// it; the submission is passed to its own method as the argument. Every other path returns
        /// true.
        /// </summary>
        public async Task<bool> ValidateCloneToNonPrimarySubmission(string sequenceNumber, string applicationKey)
        {
            if (applicationKey != "")
            {
                long appID = Convert.ToInt32(applicationKey);
                IEctdApplication application = await GetApplicationFunc().GetApplication(appID, true);
                if (application != null)
                {
                    var submission = application.GetSubmission(Convert.ToInt32(sequenceNumber));
                    if (submission != null && !submission.ValidateCloneRegionVersion(submission))
                    {
                        return await Task.FromResult(false);
                    }
                }
            }
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Check to see if the template is included in the web.config outdated list. 
        /// If template is outdated, cannot select "Full Permissions" inside the clone wizard.
        /// </summary>
        /// <param name="fullPermissions">clone options - full permissions</param>
        /// <param name="sequenceNumber">selected destination sequence number.</param>
        /// <param name="applicationName">selected destination application name.</param>
        /// <returns>boolean</returns>
        public async Task<bool> IsFullPermissionNotApplicable(bool incrementalClone, bool fullPermissions, string sequenceNumber, string applicationName, string regionType, string regionDTDVersion)
        {
            string regionTypeTmp = string.Empty;
            string regionVersionTmp = string.Empty;

            if (incrementalClone)
            {
                // sequenceNumber is converted with Convert.ToInt32, so non-numeric text throws; a
                // template that cannot be found means Full Permissions stays allowed.
                IEctdTemplate temp = await GetTemplateInfoFromSubmission(applicationName, Convert.ToInt32(sequenceNumber), "REGIONAL");
                if (temp == null)
                {
                    return await Task.FromResult(false);
                }
                regionTypeTmp = temp.Type;
                regionVersionTmp = temp.Version;
            }
            else
            {
                regionTypeTmp = regionType;
                regionVersionTmp = regionDTDVersion;
            }

            var regionPackage = GetRegionMefPackage(regionTypeTmp, regionVersionTmp);

            if (regionPackage == null)
            {
                return await Task.FromResult(false);
            }

            bool isDTDOutdated = false;

            // A missing setting or a value that does not parse leaves isDTDOutdated false, so the
            // DTD counts as current.
            bool.TryParse(regionPackage?.Configuration?.AppSettings?.Settings?["OutdatedDTD"]?.Value, out isDTDOutdated);

            if (isDTDOutdated && fullPermissions)
            {
                bool cloneFullPermissionOutDatedEnabled = false;
                string enabled = ConfigurationManager.AppSettings["Clone.Outdated.FullPermission.Enabled"];
                if (!string.IsNullOrEmpty(enabled))
                {
                    // The setting counts as enabled only if it parses as true; a value that does
                    // not parse leaves it false, which blocks Full Permissions.
                    Boolean.TryParse(enabled, out cloneFullPermissionOutDatedEnabled);
                }
                if (!cloneFullPermissionOutDatedEnabled)
                {
                    return await Task.FromResult(true);
                }
            }
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Converts to summision model
        /// </summary>
        /// <param name="submission">Submission data model</param>
        /// <returns>Submission model</returns>
        public async Task<Models.Submission> ToSummisionModel(ISubmission submission)
        {
            return await Task.Run(() =>
            {
                if (submission == null)
                {
                    return null;
                }

                Models.Submission mySub = new Models.Submission
                {
                    Id = submission.ID,
                    SequenceNumber = submission.SequenceNumber.ToString("0000"),
                    Description = submission.Description,
                    Destination = submission.Destination,
                    DefaultCopyFolder = submission.DefaultCopyFolder,
                    Status = submission.Status,
                    LocatorID = submission.LocatorID,
                    IchVersion = submission.IchVersion,
                    ElnerenVersion = submission.ElnerenVersion,
                    Region = submission.Region,
                    RegionVersion = submission.RegionVersion,
                    IsBelongToGroupSubmission = submission.IsBelongToGroupSubmission,
                    Privilege = submission.Privileges.GetPrivilegeFlag(typeof(AccessPrivileges))
                };

                return mySub;
            });
        }

        /// <summary>
        /// Converts to ICH view model
        /// </summary>
        /// <param name="template">Template model</param>
        /// <returns>IchViewModel model</returns>
        public async Task<IchViewModel> ToICHViewModel(IEctdTemplate template)
        {
            return await Task.Run(() =>
            {
                if (template == null)
                {
                    return null;
                }

                IchViewModel ichViewModel = new IchViewModel()
                {
                    Ich = template.Name,
                    IchType = template.Type,
                    IchVersion = template.Version,
                };

                return ichViewModel;
            });
        }

        /// <summary>
        /// Converts to regional view model
        /// </summary>
        /// <param name="template">Template model</param>
        /// <returns>RegionViewModel model</returns>
        public async Task<RegionViewModel> ToRegionalViewModel(IEctdTemplate template)
        {
            if (template == null)
            {
                return null;
            }

            return await RegionSupported(template.Name, template.Type, template.Version);
        }

        /// <summary>
        /// Builds a view model for every region DTD known to the TRS application that has a loaded
        /// region package, using the package's regional DTD start sequence. The display name is the
        /// upper-cased region name, a space and the version, for example "eu" with "3.1" gives "EU
        /// 3.1".
        /// </summary>
        private List<RegionViewModel> GetAllRegionTemplates()
        {
            var regionTemplates = new List<RegionViewModel>();

            foreach (IRegionDTDInfo regionDtd in this.GetTrsApplication.Value.RegionDtdInfos)
            {
                var regionPackage = this.GetRegionMefPackage(regionDtd.RegionName, regionDtd.RegionDTDVersion);

                if (regionPackage == null)
                {
                    continue;
                }

                var region = $"{regionDtd.RegionName.ToUpper()} {regionDtd.RegionDTDVersion}";

                var startSequence = regionPackage.EctdRegionDtd.StartSequence;

                regionTemplates.Add(new RegionViewModel
                {
                    Region = region,
                    StartSequence = startSequence,
                    RegionName = regionDtd.RegionName,
                    RegionDTDVersion = regionDtd.RegionDTDVersion
                });
            }

            return regionTemplates;
        }

        /// <summary>
        /// With isGetAll, every region that has a package is listed; otherwise the list comes from
        /// the Region logic's supporting region DTD list.
        /// </summary>
        public async Task<List<RegionViewModel>> GetRegionalList(bool isGetAll = true)
        {
            if (isGetAll)
            {
                return await Task.FromResult(this.GetAllRegionTemplates());
            }

            return await this.GetRegionFunc().GetSupportingRegionDTDList();
        }

        /// <summary>
        /// Looks up the region entry whose display name, region name and DTD version equal the
        /// given template name, type and version; the first match wins and null means unsupported.
        /// </summary>
        private async Task<RegionViewModel> RegionSupported(string templateName, string templateType, string templateVersion, bool isGetAll = true)
        {
            if (this._supportingRegionDTDList == null)
            {
                this._supportingRegionDTDList = await this.GetRegionalList(isGetAll);
            }

            foreach (var regionDTD in this._supportingRegionDTDList)
            {
                if (StringHelper.Equals(regionDTD.Region, templateName, true, true, true)
                    && StringHelper.Equals(regionDTD.RegionName, templateType, true, true, true)
                    && StringHelper.Equals(regionDTD.RegionDTDVersion, templateVersion, true, true, true))
                {
                    return regionDTD;
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Converts an 'VELTATIA.eCTD.Titanium.ServiceProvider.Common.Core.Interface.IEctdApplication' to an '' model
        /// </summary>
        /// <param name="application">IEctdApplication model</param>
        /// <returns>Application model</returns>
        public async Task<VELTATIA.TRS.API.eCTD.Plugin.Models.Application> ToApplicationModel(IEctdApplication application)
        {
            return await Task.Run(() =>
            {
                if (application == null)
                {
                    return null;
                }

                VELTATIA.TRS.API.eCTD.Plugin.Models.Application app = new VELTATIA.TRS.API.eCTD.Plugin.Models.Application
                {
                    ApplicationName = application.Name,
                    Id = application.DataModel.ApplicationKey,
                    ApplicationNumber = application.DataModel.ApplicationNumber,
                    ApplicationType = application.DataModel.ApplicationType,
                    CreatedDate = application.DataModel.CreationDate,
                    Description = application.Description,
                    IsDeleted = application.DataModel.IsDeleted,
                };

                return app;
            });
        }

        /// <summary>
        /// Asks the clone logic for a free destination sequence number. int.MaxValue is turned into
        /// the text "MAX_VALUE", the same marker GetJobOptions reads back as int.MaxValue; any
        /// other number is returned without padding.
        /// </summary>
        public async Task<string> GetAvailableSequenceNumber(int sourceSequenceNumber, int destinationSequenceNumber, string applicationName)
        {
            int availableSequenceNo = this.GetCloneLogic().GetAvailableSequenceNumber(sourceSequenceNumber, destinationSequenceNumber, applicationName);
            if (availableSequenceNo == int.MaxValue)
            {
                return await Task.FromResult("MAX_VALUE");
            }
            return await Task.FromResult(availableSequenceNo.ToString());
        }
        /// <summary>
        /// Get IEctdTemplates and filter with the category include using region selections while category = "REGIONAL"
        /// </summary>
        /// <param name="category">IEctdTemplateCategory</param>
        /// <returns></returns>
        public async Task<IList<IEctdTemplate>> GetEctdTemplatesByCategory(string category, ISubmission sub = null)
        {
            var result = new List<IEctdTemplate>();
            switch (category)
            {
                case "ICH":

                    foreach (IIchDTDInfo ichDtd in this.GetTrsApplication.Value.IchDtdInfos)
                    {
                        // The package is cast with "as", so an ICH version whose package is of
                        // another type yields null and the next call on it throws.
                        VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage package = this.GetTrsApplication.Value.FindIchMefPackage(ichDtd.IchDTDVersion) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
                        var ichTemplateName = "ICH";
                        if (sub != null)
                        {
                            ichTemplateName = this.ObjectGenerator.GetSpecificConfiguration("SpecificICHTemplate", sub.Region, sub.RegionVersion, "ICH");
                        }

                        var templates = package.EctdTemplate.GetEctdTemplatesByCategory("ICH", ichTemplateName, ichDtd.IchDTDVersion);
                        if (templates != null)
                        {
                            result.AddRange(templates.ToArray());
                        }
                    }
                    break;

                case "REGIONAL":
                    foreach (IRegionDTDInfo regionDtd in this.GetTrsApplication.Value.RegionDtdInfos)
                    {
                        var regionType = regionDtd.RegionName;
                        var regionVersion = regionDtd.RegionDTDVersion;
                        var regionEngine = this.GetRegionMefPackage(regionType, regionVersion);
                        // Region DTDs with no package or no template provider are skipped instead
                        // of failing the whole list.
                        if (regionEngine?.EctdTemplate == null)
                        {
                            continue;
                        }
                        var templates = regionEngine.EctdTemplate.GetEctdTemplatesByCategory("REGIONAL", regionType, regionVersion);
                        if (templates != null)
                        {
                            result.AddRange(templates.ToArray());
                        }
                    }

                    break;
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Returns the first regional template that the clone logic says matches the application's
        /// first submission in the given category, or null when the name is unknown or nothing
        /// matches.
        /// </summary>
        public async Task<IEctdTemplate> GetRegionalTemplateWhenApplicationNameTextChanged(string applicationName, string category)
        {
            IEctdTemplate res = null;

            IEctdApplication sourceApp = GetEctdApplication().GetApplication(applicationName);
            if (sourceApp == null)
            {
                return default(IEctdTemplate);
            }

            // The application is loaded again by ID with the full load that exposes Submissions;
            // the lookup by name is only used to find that ID.
            IEctdApplication application = await GetApplicationFunc().GetApplication(sourceApp.ID, true);

            SubmissionCollection submissions = application.Submissions as SubmissionCollection;

            // If the application has no submissions, GetFirst may return null and that null is
            // passed to every template comparison.
            ISubmission submission = submissions.GetFirst();

            IList<IEctdTemplate> templates = await GetEctdTemplatesByCategory("REGIONAL");

            foreach (IEctdTemplate item in templates)
            {
                if (this.GetCloneLogic().CheckSubmissionTemplateIsSame(submission, item, category))
                {
                    res = item;
                    break;
                }
            }
            return await Task.FromResult(res);
        }


        /// <summary>
        /// Finds the template the source sequence uses in the given category: int.MaxValue selects
        /// the last submission, any other value the submission with that sequence number. If no
        /// sequence matches, submission stays null and is still used for the template list and the
        /// comparisons.
        /// </summary>
        public async Task<IEctdTemplate> GetTemplateInfoFromSubmission(string sourceApplicationName, int sourceSequenceNumber, string category)
        {
            IEctdTemplate res = null;
            SubmissionCollection submissions = null;
            IEctdApplication sourceApp = GetEctdApplication().GetApplication(sourceApplicationName);
            if (sourceApp == null)
            {
                return default(IEctdTemplate);
            }

            IEctdApplication application = await GetApplicationFunc().GetApplication(sourceApp.ID, true);
            submissions = application.Submissions as SubmissionCollection;

            ISubmission submission = null;
            if (sourceSequenceNumber == int.MaxValue)
            {
                submission = submissions.GetLast();
            }
            else
            {
                foreach (ISubmission item in submissions)
                {
                    if (item.SequenceNumber == sourceSequenceNumber)
                    {
                        submission = item;
                        break;
                    }
                }
            }

            // The submission is passed on so that, for the ICH category, its region can choose a
            // specific ICH template name.
            IList<IEctdTemplate> templates = await GetEctdTemplatesByCategory(category, submission);

            foreach (IEctdTemplate item in templates)
            {
                if (this.GetCloneLogic().CheckSubmissionTemplateIsSame(submission, item, category))
                {
                    res = item;
                    break;
                }
            }
            return await Task.FromResult(res);
        }

        /// <summary>
        /// Section Clone - retain m1 checkbox
        /// </summary>
        /// <param name="sourceApplicationName"></param>
        /// <param name="sourceSequenceNumber"></param>
        /// <param name="category"></param>
        /// <param name="retainM1"></param>
        /// <returns></returns>
        public async Task<bool> IsEnableRegionList(string sourceApplicationName, int sourceSequenceNumber, string category, bool retainM1)
        {
            var res = false;
            IEctdTemplate temp = await GetTemplateInfoFromSubmission(sourceApplicationName, sourceSequenceNumber, category);
            if (null != temp)
            {
                string cloneClientRegionEnableFlag = System.Configuration.ConfigurationManager.AppSettings["Clone.ClientRegion.Enabled"];
                // A missing setting does not disable the list; only a present value that converts
                // to false does.
                if (cloneClientRegionEnableFlag != null && !new ConvertHelper().ToBoolean(cloneClientRegionEnableFlag))
                {
                    return res;
                }
                // The region package is dereferenced without a null check, so a template with no
                // matching package throws here.
                var regionPackage = this.GetRegionMefPackage(temp.Type, temp.Version);
                var cloneSetting = regionPackage.CloneSettingLogic;

                if (null != cloneSetting)
                {
                    //Region Non - Regional
                    if (!retainM1 || (sourceSequenceNumber != int.MaxValue && cloneSetting.IsValidRegionFromTemplate(temp)))
                    {
                        res = true;
                    }
                    else
                    {
                        res = false;
                    }
                }
            }

            return await Task.FromResult(res);
        }

        /// <summary>
        /// IsApplicationExisted
        /// </summary>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        public async Task<bool> IsApplicationExisted(string applicationName)
        {
            if (GetEctdApplication().Exists(applicationName))
            {
                return await Task.FromResult(true);
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// Get Submisisons From Application Name
        /// </summary>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        public async Task<IList<ISubmission>> GetSubmisisonsFromApplicationName(string applicationName)
        {
            IList<ISubmission> list = new List<ISubmission>();
            foreach (ISubmission submission in GetEctdApplication().GetSubmisisons(applicationName))
            {
                list.Add(submission);
            }

            return await Task.FromResult(list);
        }

        /// <summary>
        /// Returns the clone-queue jobs for the application, as selected by GetJobs for
        /// JobQueueType.Clone and that name.
        /// </summary>
        public async Task<IList<IJob>> GetAllWaitAndInPropressOfCloneJobsWithApplicationName(string applicationName)
        {
            IList<IJob> jobList = CreateCloneJob().GetJobs(JobQueueType.Clone, applicationName);

            return await Task.FromResult(jobList);
        }

        /// <summary>
        /// set retain m1 checkbox disable when is not valid region
        /// </summary>
        /// <param name="regionType"></param>
        /// <param name="regionVersion"></param>
        /// <returns></returns>
        public bool CheckIsValidRegionWithDestinationTemplateName(string regionType, string regionVersion)
        {
            var regionPackage = this.GetRegionMefPackage(regionType, regionVersion);
            return regionPackage.CloneSettingLogic != null && regionPackage.CloneSettingLogic.IsValidRegion(regionType, regionVersion);
        }

        /// <summary>
        /// Returns the first submission of a closed application whose region differs from the given
        /// region, ignoring case. An unknown or open application or one with no submissions gives
        /// null; regionName is not used.
        /// </summary>
        public async Task<ISubmission> GetSubmissionWithDifferentRegion(string appName, string region, string regionName)
        {
            IEctdApplication app = GetEctdApplication().GetApplication(appName);
            if (app == null || app.IsOpen())
            {
                return null;
            }
            // The application is reloaded by ID with the full load so that its Submissions
            // collection is present.
            IEctdApplication application = await GetApplicationFunc().GetApplication(app.ID, true);
            SubmissionCollection subs = application.Submissions as SubmissionCollection;
            if (subs == null || subs.Count <= 0)
            {
                return null;
            }
            var tempSub = subs.OfType<ISubmission>().FirstOrDefault(sub => !string.Equals(sub.Region, region, StringComparison.InvariantCultureIgnoreCase));
            if (tempSub != null)
            {
                return await Task.FromResult(tempSub);
            }
            return null;
        }

        /// <summary>
        /// Returns the first submission of a closed application in the given region whose regional
        /// template version sorts after regionName. An unknown or open application, one with no
        /// submissions or no such submission gives null.
        /// </summary>
        public async Task<ISubmission> GetSubmissionWithHigherDTD(string appName, string region, string regionName)
        {
            IEctdApplication app = GetEctdApplication().GetApplication(appName);
            if (app == null || app.IsOpen())
            {
                return null;
            }
            IEctdApplication application = await GetApplicationFunc().GetApplication(app.ID, true);
            SubmissionCollection subs = application.Submissions as SubmissionCollection;
            if (subs == null || subs.Count <= 0)
            {
                return null;
            }

            // Reads the version part of the submission's REGIONAL template info; a null version
            // becomes an empty string, which never sorts after a non-empty regionName.
            Func<ISubmission, string> getSubTemplateName = (ISubmission sub) => {
                string productName, productType, productVersion;
                sub.GetTemplateInfo("REGIONAL", out productName, out productType, out productVersion);
                return productVersion ?? string.Empty;
            };

            // StrCmpLogicalW compares digit runs as numbers, so "3.10" sorts after "3.2"; both
            // sides are upper-cased first so letter case does not matter.
            var tempSub = subs.OfType<ISubmission>().Where(sub => string.Equals(sub.Region, region, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault(sub => SafeNativeMethods.StrCmpLogicalW(getSubTemplateName(sub).ToUpper(), regionName.ToUpper()) > 0);
            if (tempSub != null)
            {
                return await Task.FromResult(tempSub);
            }
            return null;
        }

        /// <summary>
        /// get job option
        /// </summary>
        /// <param name="jobQueueOptions"></param>
        /// <returns></returns>
        public async Task<IJobOptions> GetJobOptions(Models.JobQueue jobQueueOptions)
        {
            IJobOptions options = CreateJobOptions();
            // Store Job Type -  Get hard-coded value from this.GetString("Clone");
            options.Property.SetValue("Job Type", "Clone");

            options.SourceApplicationName = jobQueueOptions.SourceApplicationName;
            IEctdApplication sourceEctdApplication = GetEctdApplication().GetApplication(jobQueueOptions.SourceApplicationName);
            IEctdApplication application = await GetApplicationFunc().GetApplication(sourceEctdApplication.ID, true);
            // "MAX_VALUE" is the marker GetAvailableSequenceNumber produces; it maps back to
            // int.MaxValue, which GetTemplateInfoFromSubmission and GetICHTemplates treat as the
            // last sequence.
            if (jobQueueOptions.SourceSequenceNumberToString == "MAX_VALUE")
            {
                options.SourceSequenceNumber = int.MaxValue;
            }
            else
            {
                options.SourceSequenceNumber = Convert.ToInt32(jobQueueOptions.SourceSequenceNumberToString);
            }

            options.SourceSequenceNumbers = new ArrayList();
            foreach (var inputSourceSeqNo in jobQueueOptions.SourceSequenceNumbers)
            {
                // "[ALL]" (any case) is kept as the plain text "[ALL]"; every other entry is
                // replaced by the matching ISubmission object, so the list can hold both kinds.
                if (string.Equals(inputSourceSeqNo.SequenceNumber, "[ALL]", StringComparison.InvariantCultureIgnoreCase))
                {
                    options.SourceSequenceNumbers.Add("[ALL]");
                }
                else
                {
                    var sources = application.Submissions as SubmissionCollection;
                    foreach (ISubmission submission in sources)
                    {
                        // Each requested number must parse as Int32; a number with no matching
                        // submission is skipped without an error.
                        if (submission.SequenceNumber == Convert.ToInt32(inputSourceSeqNo.SequenceNumber))
                        {
                            options.SourceSequenceNumbers.Add(submission);
                            break;
                        }
                    }
                }
            }

            //Consolidate Sequences
            if (jobQueueOptions.ConsolidateSequences)
            {
                options.SourceSequenceNumbersAsString = string.Empty;

                // For consolidation the numbers are joined with semicolons, for example "0001" and
                // "0003" give "0001;0003"; an empty list leaves the empty string.
                var sourceSeqNos = jobQueueOptions.SourceSequenceNumbers.Select(x => x.SequenceNumber).ToArray();
                if (sourceSeqNos.Length != 0)
                {
                    options.SourceSequenceNumbersAsString = string.Join(";", sourceSeqNos);
                }
            }

            options.RetainM1 = jobQueueOptions.RetainM1;
            options.RetainM2 = jobQueueOptions.RetainM2;
            options.RetainM3 = jobQueueOptions.RetainM3;
            options.RetainM4 = jobQueueOptions.RetainM4;
            options.RetainM5 = jobQueueOptions.RetainM5;
            options.RetainComments = jobQueueOptions.RetainComments;
            options.RetainElneren = jobQueueOptions.RetainElneren;
            options.CreateLinks = jobQueueOptions.CreateLinks;
            options.ForceCopyLinks = jobQueueOptions.ForceCopyLinks;
            options.NodeExtension = jobQueueOptions.NodeExtension;
            options.StandardizeLinkAndBookmark = jobQueueOptions.StandardizeLinkAndBookmark;
            options.ConvertELNERENToNodeExtension = jobQueueOptions.ConvertELNERENToNodeExtension;
            options.ConvertNodeExtensionToELNEREN = jobQueueOptions.ConvertNodeExtensionToELNEREN;

            options.FullPermissions = jobQueueOptions.FullPermissions;

            options.ConsolidateSequences = jobQueueOptions.ConsolidateSequences;
            options.PreserveLeafID = jobQueueOptions.PreserveLeafID;
            options.IncrementalClone = jobQueueOptions.IncrementalClone;
            options.BatchClone = jobQueueOptions.BatchClone;
            options.SectionClone = jobQueueOptions.SectionClone;
            if (options.SectionClone)
            {
                if (jobQueueOptions.ExclusiveLeaves != null)
                {
                    ArrayList _exclusiveLeaves = new ArrayList();
                    // Each leaf ID is boxed again as a long into an ArrayList; ExclusiveLeaves
                    // stays unset when the model sends null.
                    foreach (long leafId in jobQueueOptions.ExclusiveLeaves)
                    {
                        _exclusiveLeaves.Add(Convert.ToInt64(leafId));
                    }
                    options.ExclusiveLeaves = _exclusiveLeaves;
                }
            }

            options.DestinationApplicationName = jobQueueOptions.DestinationApplicationName;
            options.Description = jobQueueOptions.Description;

            // Multiple normal sequences are only read when the destination is "MAX_VALUE"; with a
            // specific destination sequence they are ignored.
            if (jobQueueOptions.DestinationSequenceNumberToString == "MAX_VALUE")
            {
                options.DestinationSequenceNumber = int.MaxValue;
                if(jobQueueOptions.IsCloneMultipleNormalSequence)
                {
                    if (jobQueueOptions.MultipleSequences != null)
                    {
                        options.IsCloneMultipleNormalSequence = jobQueueOptions.IsCloneMultipleNormalSequence;
                        VELTATIA.TRS.API.eCTD.Plugin.Models.CloneMultipleSequence[] sequences = jobQueueOptions.MultipleSequences?.ToArray();
                        System.Collections.Specialized.OrderedDictionary multipleSequencesList = new System.Collections.Specialized.OrderedDictionary();

                        foreach (var sequence in sequences)
                        {
                            // The ordered dictionary keeps the input order, and a repeated source
                            // number overwrites its earlier destination while keeping its first
                            // position.
                            multipleSequencesList[sequence.SourceSequenceNumber] = sequence.DestinationSequenceNumber;
                        }

                        options.MultipleSequences = multipleSequencesList;
                    }
                }
            }
            else
            {
                options.DestinationSequenceNumber = Convert.ToInt32(jobQueueOptions.DestinationSequenceNumberToString);
            }

            options.CopyFolder = jobQueueOptions.DefaultCopyFolder;
            options.OutputFolder = jobQueueOptions.DefaultOutputFolder;

            options.CopyFile = jobQueueOptions.CopyFile;

            options.IchDtdVersion = jobQueueOptions.IchDtdVersion;
            options.Region = jobQueueOptions.Region;
            options.RegionalDtdVersion = jobQueueOptions.RegionalDtd;

            // The file-exists action is copied only for incremental clones; other clones keep the
            // options' default.
            if (jobQueueOptions.IncrementalClone)
            {
                options.FileExistAction = jobQueueOptions.FileExistAction;
            }

            // Send E-mail Notification When Finished
            options.SendEmailNotification = false;
            TurnOffAlertSetting targetTurnOffAlertSetting = new TurnOffAlertSetting();
            // The user's notification settings are read with a fresh TurnOffAlertSetting passed
            // in; a result of another type becomes null through "as" and the Settings access then
            // throws.
            var currentTurnOffAlertSettings = this.GetPropertyService().GetProperty(SendEmailSettingsKey, targetTurnOffAlertSetting) as TurnOffAlertSetting;

            if (currentTurnOffAlertSettings.Settings != null)
            {
                // Looks for the entry whose Type matches the Job Status message type, ignoring
                // case; without one, e-mail notification stays off.
                int index = Array.FindIndex(currentTurnOffAlertSettings.Settings, t => t.Type.Equals(TrsNotificationTypeConstants.MESSAGETYPES["Job Status"].ToString(), StringComparison.OrdinalIgnoreCase));

                if (index != -1)
                {
                    options.SendEmailNotification = currentTurnOffAlertSettings.Settings[index].Value;
                }
            }

            // The cluster is set last, after all other options are filled in, and the presenter
            // works on these options.
            this.SetCluster(options, jobQueueOptions);

            return await Task.FromResult(options);
        }

        /// <summary>
        /// create job
        /// </summary>
        /// <param name="jobQueueOptions"></param>
        /// <returns></returns>
        public async Task CreateJob(Models.JobQueue jobQueueOptions)
        {
            var srcOptions = await GetJobOptions(jobQueueOptions);
            if (!jobQueueOptions.BatchClone)
            {
                InsertJobToDB(srcOptions);
            }
            else
            {
                var batchCloneJobs = new List<IJobOptions>();
                foreach (var batchCloneJob in jobQueueOptions.BatchCloneJobs)
                {
                    var batchCloneJobOpt = await GetJobOptions(batchCloneJob);
                    batchCloneJobs.Add(batchCloneJobOpt);
                }
                // An empty batch queues nothing.
                if (batchCloneJobs.Count > 0)
                {
                    this.CloneClusteringSettings(srcOptions, batchCloneJobs.ToArray());
                    foreach (var destOptions in batchCloneJobs)
                    {
                        InsertJobToDB(destOptions);
                    }
                }
            }
        }

        /// <summary>
        /// Copies every value under the source's "Clustering" property key, turned into a string,
        /// onto a "Clustering" key of each destination. Missing sources, an empty destination
        /// array, or a missing or empty source key leave the destinations unchanged.
        /// </summary>
        private void CloneClusteringSettings(IJobOptions source, IJobOptions[] dests)
        {
            if (source == null || dests == null || dests.Length == 0)
            {
                return;
            }
            var sourceClustersProperty = source.Property.OpenSubKey("Clustering");
            if (sourceClustersProperty == null)
            {
                return;
            }
            var sourceClustersPropertyNames = sourceClustersProperty.GetValueNames();
            if (sourceClustersPropertyNames == null || sourceClustersPropertyNames.Length == 0)
            {
                return;
            }
            // Values are read once into an array so the same strings are written to every
            // destination.
            string[] sourceClustersPropertyValues = new string[sourceClustersPropertyNames.Length];
            for (int i = 0; i < sourceClustersPropertyNames.Length; i++)
            {
                sourceClustersPropertyValues[i] = Convert.ToString(sourceClustersProperty.GetValue(sourceClustersPropertyNames[i]));
            }
            foreach (var runItem in dests)
            {
                var targetClustersProperty = runItem.Property.CreateSubKey("Clustering");
                for (int i = 0; i < sourceClustersPropertyNames.Length; i++)
                {
                    targetClustersProperty.SetValue(sourceClustersPropertyNames[i], sourceClustersPropertyValues[i]);
                }
            }
        }

        /// <summary>
        /// Writes one clone job to the database and records a queued entry in the audit trail. For
        /// a section clone, the excluded leaves are first written to a temp file under the copy
        /// folder and its name is stored in the options. The data model is reset to fixed defaults,
        /// then given the user, the destination application as item name and the destination
        /// sequence text as sub-item name.
        /// </summary>
        private void InsertJobToDB(IJobOptions options)
        {
            if (options.SectionClone)
            {
                // A fresh JobOptions instance is used only to create the temp file; the name is
                // stored only when one is returned.
                var fileName = (CreateJobOptions() as JobOptions).CreateSectionCloneTempFile(options.CopyFolder, options.ExclusiveLeaves);
                if (fileName != null)
                {
                    options.SectionCloneTempFileName = fileName;
                }
            }

            var job = CreateCloneJob();
            job.DataModel.JobStatus = 0;
            job.DataModel.UserName = "";
            job.DataModel.CreationDate = DateTime.MaxValue;
            job.DataModel.StartDate = DateTime.MaxValue;
            job.DataModel.EndDate = DateTime.MaxValue;
            job.DataModel.ItemKey = 0;
            job.DataModel.SubItemKey = 0;
            job.DataModel.Priority = 2;
            job.DataModel.ServerName = "";
            job.DataModel.Parameter = "";
            job.DataModel.ItemName = string.Empty;
            job.DataModel.SubItemName = string.Empty;

            job.JobType = JobQueueType.Clone;

            // The real user name replaces the empty default set above.
            job.DataModel.UserName = this.ServiceHelper.LoginService.User.Name;
            job.DataModel.ItemName = options.DestinationApplicationName;

            if (options.IsCloneMultipleNormalSequence && options.MultipleSequences != null && options.MultipleSequences.Count > 0)
            {
                // For multiple normal sequences the sub-item name lists the destination numbers in
                // insertion order, skipping empty ones, for example "0005,0006".
                var finalSubItemName = string.Join(",", options.MultipleSequences.Cast<System.Collections.DictionaryEntry>().Select(entry => entry.Value?.ToString()).Where(val => !string.IsNullOrEmpty(val)));
                job.DataModel.SubItemName = finalSubItemName;
                
            }
            else
            {
                // Otherwise int.MaxValue shows as "ALL" and any other number is padded to four
                // digits, for example 12 gives "0012".
                job.DataModel.SubItemName = options.DestinationSequenceNumber == int.MaxValue ? "ALL" : options.DestinationSequenceNumber.ToString("0000");
            }
            job.Options = options;
            // The options must be attached before InsertDb so they are saved with the job.
            job.InsertDb();

            var jobName = Enum.GetName(typeof(JobQueueType), job.JobType);

            // The audit entry is written after InsertDb, using job.ID and the job type name with
            // the item and sub-item names set above as message arguments.
            ServiceHelper.AuditTrailService.Audit(
                new TrsHistory(
                    job.ID,
                    12,
                    "AuditTrail.Job.Queued.3",
                    new string[]
                        {
                        jobName,
                        job.DataModel.ItemName,
                        job.DataModel.SubItemName
                        }
                    )
               );
        }

        /// <summary>
        /// Applies the user's cluster choice to the job options through a cluster selection
        /// presenter named after the login service. A cluster is added only when a non-blank name
        /// was chosen, and the presenter is closed in either case.
        /// </summary>
        public void SetCluster(IJobOptions options, Models.JobQueue jobQueueOptions)
        {
            var presenter = CreateClusterSelectionPresenter();
            presenter.Name = ServiceHelper.LoginService.Service;
            presenter.JobOptions = options;

            if (!string.IsNullOrWhiteSpace(jobQueueOptions.SelectedClusterName))
            {
                presenter.AddCluster(jobQueueOptions.SelectedClusterName);
            }
            presenter.Close();
        }

        /// <summary>
        /// Finds the region package for the type and DTD version through the TRS application; an
        /// unknown pair can give null, and callers that do not check for it throw.
        /// </summary>
        public IClientMefPackage GetRegionMefPackage(string regionType, string regionDTDVersion)
        {
            return (IClientMefPackage)this.GetTrsApplication.Value.FindRegionMefPackage(regionType, regionDTDVersion);
        }

        /// <summary>
        /// Returns the ICH templates matching the source sequence, where int.MaxValue selects the
        /// last submission. The submission's region can choose a specific ICH template name. An
        /// unknown application gives null; an unmatched sequence passes a null submission, which
        /// falls back to the default "ICH" name.
        /// </summary>
        public async Task<IList<IEctdTemplate>> GetICHTemplates(string sourceApplicationName, int sourceSequenceNumber)
        {
            SubmissionCollection submissions = null;
            IEctdApplication sourceApp = GetEctdApplication().GetApplication(sourceApplicationName);
            if (sourceApp == null)
            {
                return null;
            }

            IEctdApplication application = await GetApplicationFunc().GetApplication(sourceApp.ID, true);
            submissions = application.Submissions as SubmissionCollection;
            ISubmission submission = null;
            if (sourceSequenceNumber == int.MaxValue)
            {
                submission = submissions.GetLast();
            }
            else
            {
                foreach (ISubmission item in submissions)
                {
                    if (item.SequenceNumber == sourceSequenceNumber)
                    {
                        submission = item;
                        break;
                    }
                }
            }

            return await Task.FromResult(await GetEctdTemplatesByCategory("ICH", submission));

        }


        /// <summary>
        /// Clear clone cache
        /// </summary>
        public Task ClearCache()
        {
            string userName = ServiceHelper.LoginService.User.Name;
            var cacheManager = GetCacheFactory().GetCacheManager(userName, typeof(CloneBusiness).FullName);
            cacheManager.ClearCache();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            GetApplicationFunc = null;
            GetServiceHelper = null;
            GetTrsApplication = null;
            GrantedEctdApplication = null;
            CreateGrantedSubmission = null;
            CreateClusterSelectionPresenter = null;
            CreateCloneJob = null;
            CreateJobOptions = null;
            GetEctdApplication = null;
            GetCloneLogic = null;
            GetRegionFunc = null;
            GetApplicationExplorerFunc = null;
            CreateEctdTreeNode = null;
            GetCacheFactory = null;
        }
    }
}
