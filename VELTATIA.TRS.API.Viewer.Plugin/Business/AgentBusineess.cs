/*
 * Runs the viewer agent's on-demand work on dossiers stored in DMS repositories. It covers manual
 * discovery, manual caching, the paged sequence and dossier management views, inactive flags,
 * correspondence flags, volume-access checks and notifications about new submissions. Data moves
 * from DMS folders and backbone files, through IJobDossierManager (which builds and validates
 * dossier and submission entities), to InsertOrUpdateSubmission or the caching agent. Each step is
 * recorded as a caching job through BusinessLogger and, for user actions, as an audit-trail entry.
 * Services come lazily from the DI container. Paged results are kept in the DossierManager cache
 * under keys prefixed by the login session, and page sizes come from MaxProccesingSubmission.
 */
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Admin;
using VELTATIA.TRS.API.Viewer.Plugin.Models.CorrespondenceView;
using VELTATIA.TRS.API.Viewer.Plugin.Models.SequenceManagement;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Job.Service.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.Agents.Discovery.Interface;
using System.Threading;
using VELTATIA.TRS.API.Viewer.Plugin.Models.DossierManagement;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Agent;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System.IO;
using System.Text.RegularExpressions;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Cache;
using Microsoft.AspNetCore.Http;
using Unity;
using Unity;
using log4net;
using VELTATIA.TRS.Viewer.Common.Service;
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;
using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;
using DmsFile = VELTATIA.TRS.Viewer.DmsUtility.DmsFile;
using StringHelper = VELTATIA.TRS.Viewer.Utilities.StringHelper;
using Util = VELTATIA.TRS.Viewer.Utilities.Util;
using ArchiveRepository = VELTATIA.TRS.Viewer.Entity.DossierView.ArchiveRepository;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    using DI = VELTATIA.TRS.Viewer.Plugin;
    using Viewer = VELTATIA.TRS.Viewer;

    /// <summary>
    /// Most public methods start from a dossier key or a repository description and read the DMS
    /// with DmsCredential. They record their progress as caching jobs, so calls that create a job
    /// must add it (AddCachingJob) before any log entry or status update uses its Id.
    /// </summary>
    public class AgentBusineess : ViewerBaseBusiness
    {
        /// <summary>
        /// Loaded lazily from the viewer settings. An empty value counts as not loaded, so an empty
        /// setting is read again on every access.
        /// </summary>
        protected string EAEUIndexFilename
        {
            get
            {
                if (string.IsNullOrEmpty(_eaeuIndexFileName))
                {
                    _eaeuIndexFileName = ViewerAppSettings.GetEAEUIndexFileName();
                }
                return _eaeuIndexFileName;
            }
        }

        private static readonly ILog _log = LogManager.GetLogger(typeof(AgentBusineess));

        /// <summary>
        /// Resolved once in the constructor and used for all database reads of dossiers and their
        /// submissions.
        /// </summary>
        private DossierManager _dossierManager;

        /// <summary>
        /// Static, so every instance shares one job settings object. Each constructor writes the
        /// configured system user name into it, and the agents resolved later receive this object
        /// as their constructor argument.
        /// </summary>
        private static JobSettingsConfiguration _jobSettings = new JobSettingsConfiguration();
        /// <summary>
        /// Read once per process from the SystemUserName app setting. This is the account that
        /// AgentUser looks up.
        /// </summary>
        private static string _userName = ViewerAppSettings.Configuration?.AppSettings.Settings?["SystemUserName"].Value;
        private VELTATIA.TRS.Viewer.UserManagement.Entity.TrsVwrUser _agentUser;

        /// <summary>
        /// Maps a repository's ArchiveType text to the job type used when creating caching jobs.
        /// Every lookup by ArchiveType uses the indexer, so a repository type missing from this map
        /// throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, Viewer.Entity.JobType> _jobTypes = new Dictionary<string, Viewer.Entity.JobType>();
        private VELTATIA.TRS.Viewer.Agents.Interface.IJobDossierManager _jobDossierManager;
        private ApiUserService _apiUserService;
        private ApiLoginService _apiLoginService;
        private IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// The session id from the current HTTP context with its hyphens removed, for example
        /// "a1-b2" becomes "a1b2". It prefixes every cache key, so each session keeps its own paged
        /// state. With no HTTP context it is null, and the keys start directly with the underscore.
        /// </summary>
        private string LoginSection => _httpContextAccessor?.HttpContext?.Items["SessionId"]?.ToString().Replace("-", "");
        private readonly bool _compatibleFirstDoc = true;
        private int INVALID_SEQUENCE_NUMBER = -8;
        private string _eaeuIndexFileName = string.Empty;
        /// <summary>
        /// Maps a repository's ArchiveType to the named IAgent registration used for dossier
        /// discovery. GetDossierListForDossierManagement returns null for types not listed here.
        /// </summary>
        protected Dictionary<string, string> DiscoveryDmsAgent = new Dictionary<string, string>
        {
            { "TortenexVault", "DiscoveryTortenexAgent" },
            { "File System", "DiscoveryFSAgent" },
            { "AmazonS3", "DiscoveryAmazonS3Agent" },
            { "Documentum", "DiscoveryDctmAgent"},
            { "FirstDoc", "DiscoveryFDAgent"},
            { "SharePoint2013", "DiscoverySPAgent"},
            {"Cara", "DiscoveryCaraAgent" },
        };
        /// <summary>
        /// Recorded on every caching job this class creates.
        /// </summary>
        protected string MachineName = Environment.MachineName;
        private const int Unsupport_DTD = -9; // same value in caching error code
        /// <summary>
        /// These values are compared with Submission.ErrorCode as set by validation.
        /// AddCachingLogSubmissionFailed and GetManualDiscoveryDossier branch on them, and
        /// Unlicensed_Mix_Dossier is produced by the license check in
        /// GetSubmissionLastModifiedDate.
        /// </summary>
        private const int Cannot_Read_Index = 1;
        private const int Invalid_M1 = 2;
        private const int Sub_Not_Allow = 3;
        private const int Unknown_Sequence_M1 = 4;
        private const int Dtd_Not_Support = 5;
        private const int Sequence_Number_Mismatch = 6;
        private const int Unlicensed_Mix_Dossier = 9;
        /// <summary>
        /// The object-type code passed to GetUserGrantedAccess when reading the current user's
        /// repository grants for the dossier management list.
        /// </summary>
        private const long RepositoryAccessObjectType = 6;
        private readonly LicenseBusiness _licenseBusiness;

        /// <summary>
        /// Fills the archive-type-to-job-type map and resolves the services the methods use. The
        /// resolved services are _dossierManager, the API user and login services, the HTTP context
        /// accessor and the license business.
        /// </summary>
        public AgentBusineess() : base()
        {
            _jobSettings.UserName = _userName;
            _jobTypes.Add("File System", Viewer.Entity.JobType.FileSystem);
            _jobTypes.Add("Documentum", Viewer.Entity.JobType.Documentum);
            _jobTypes.Add("FirstDoc", Viewer.Entity.JobType.FirstDoc);
            _jobTypes.Add("SharePoint2013", Viewer.Entity.JobType.SharePoint2013);
            _jobTypes.Add("TortenexVault", Viewer.Entity.JobType.TortenexVault);
            _jobTypes.Add("AmazonS3", Viewer.Entity.JobType.AmazonS3);
            _jobTypes.Add("Cara", Viewer.Entity.JobType.Cara);

            _dossierManager = DI.DIContainerAccess.Instance.Resolve<DossierManager>();
            _apiUserService = DI.DIContainerAccess.Instance.Resolve<ApiUserService>();
            _apiLoginService = DI.DIContainerAccess.Instance.Resolve<ApiLoginService>();
            _httpContextAccessor = DI.DIContainerAccess.Instance.Resolve<IHttpContextAccessor>();
            _licenseBusiness = DI.DIContainerAccess.Instance.Resolve<LicenseBusiness>();
            // bool.TryParse writes false into the out field whenever parsing fails. If the
            // CompatibleFirstDoc setting is missing or not a boolean, the field becomes false
            // despite its true initializer.
            bool.TryParse(ViewerAppSettings.Configuration?.AppSettings.Settings["CompatibleFirstDoc"]?.Value, out _compatibleFirstDoc);
        }

        /// <summary>
        /// Resolved lazily by the configured system user name. On failure the error is logged and
        /// null is returned, and because the field stays null the lookup is tried again on the next
        /// access.
        /// </summary>
        protected virtual VELTATIA.TRS.Viewer.UserManagement.Entity.TrsVwrUser AgentUser
        {
            get
            {
                if (_agentUser == null)
                {
                    try
                    {
                        _agentUser = DI.DIContainerAccess.Instance.ResolveFunc<IUserManagementService, VELTATIA.TRS.Viewer.UserManagement.Entity.TrsVwrUser>(e => e.GetUserByName(_jobSettings.UserName));
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Get AgentUser Error: ", ex);
                    }
                }

                return _agentUser;
            }
        }

        /// <summary>
        /// Gets the cache manager.
        /// </summary>
        private ICacheManager _cacheManager;
        /// <summary>
        /// Created on first use from the injected GetCacheFactory for the "DossierManager" region,
        /// keyed by the DossierManager type name. GetCacheFactory must already be set by property
        /// injection when this is first read.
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
        /// Gets or sets the get cache factory.
        /// </summary>
        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        /// <summary>
        /// Every job and job-log call in this class goes through the logger owned by
        /// JobDossierManager, so reading it also resolves that manager.
        /// </summary>
        protected IJobLogger BusinessLogger => JobDossierManager.BusinessLogger;

        /// <summary>
        /// Resolved once with AgentUser as its constructor argument, which makes AgentUser resolve
        /// first. Some methods use the _jobDossierManager field directly, and they rely on an
        /// earlier call through this property in the same flow having filled it.
        /// </summary>
        protected IJobDossierManager JobDossierManager
        {
            get
            {
                return _jobDossierManager ?? (_jobDossierManager = DI.DIContainerAccess.Instance.Resolve<IJobDossierManager>(new List<object> { this.AgentUser }));
            }
        }

        /// <summary>
        /// The boolean passed to the container selects the transactional or non-transactional data
        /// access. A new instance is resolved on every call.
        /// </summary>
        protected Viewer.Dossier.DataAccess.Interface.IDossierDBAccess GetDossierDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                return DI.DIContainerAccess.Instance.Resolve<Viewer.Dossier.DataAccess.Interface.IDossierDBAccess>(new List<object>() { true });
            }
            return DI.DIContainerAccess.Instance.Resolve<Viewer.Dossier.DataAccess.Interface.IDossierDBAccess>(new List<object>() { false });
        }
        /// <summary>
        /// Resolves a fresh dossier manager business for each call, built on a new data-access
        /// object and the current user. Two calls in one method therefore work on separate
        /// instances.
        /// </summary>
        protected Viewer.Dossier.Interface.IDossierManagerBusiness GetDossierManagerBusiness(bool isTransaction = false)
        {
            return DI.DIContainerAccess.Instance.Resolve<Viewer.Dossier.Interface.IDossierManagerBusiness>(new List<object>() { GetDossierDBAccess(isTransaction), CurrentUser });
        }

        /// <summary>
        /// Picks the region- and type-specific eCTD manager by named registration. That manager is
        /// given a granted-object business built on a non-transactional ACL data access, and the
        /// current user.
        /// </summary>
        private Viewer.Ectd.Interface.IEctdManagerBusiness GetEctdManagerBusiness(string regionName, string ectdType)
        {
            var aclBusiness = DI.DIContainerAccess.Instance.Resolve<Viewer.UserManagement.DataAccess.Interface.IAclEntryDBAccess>(new List<object>() { false }); ;
            var grantedBusiness = DI.DIContainerAccess.Instance.Resolve<Viewer.UserManagement.Interface.IGrantedObjectBusiness>(new List<object>() { aclBusiness });
            // The registration name is the region upper-cased, then the dossier type in sentence
            // case, then "Manager". For example, region "us" contributes "US" to the front of the
            // name.
            return DI.DIContainerAccess.Instance.Resolve<Viewer.Ectd.Interface.IEctdManagerBusiness>($"{regionName.ToUpper()}{StringHelper.ToSentenceCase(ectdType)}Manager", new List<object> { grantedBusiness, CurrentUser });
        }

        private Viewer.Administration.DataAccess.Interface.IRepositorySettingsDBAccess GetRepositorySettingsDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                return DI.DIContainerAccess.Instance.Resolve<Viewer.Administration.DataAccess.Interface.IRepositorySettingsDBAccess>(new List<object>() { true });
            }
            return DI.DIContainerAccess.Instance.Resolve<Viewer.Administration.DataAccess.Interface.IRepositorySettingsDBAccess>(new List<object>() { false });
        }
        /// <summary>
        /// Any resolution failure is logged here and then thrown again to the caller.
        /// </summary>
        private Viewer.Administration.Interface.IRepositorySettingsBusiness GetRepositorySettingsBusiness(bool isTransaction = false)
        {
            try
            {
                return DI.DIContainerAccess.Instance.Resolve<Viewer.Administration.Interface.IRepositorySettingsBusiness>(new List<object>() { GetRepositorySettingsDBAccess(isTransaction) });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Repository Settings Business.", ex);
                throw ex;
            }
        }

        private Viewer.UserManagement.Interface.IGrantedObjectBusiness _grantedBusiness;
        /// <summary>
        /// Resolved once per instance on a non-transactional ACL data access. It is used to read
        /// and evaluate the current user's access rights.
        /// </summary>
        private Viewer.UserManagement.Interface.IGrantedObjectBusiness GrantedBusiness
        {
            get
            {
                if (_grantedBusiness == null)
                {
                    var accessDBAccess = DI.DIContainerAccess.Instance.Resolve<Viewer.UserManagement.DataAccess.Interface.IAclEntryDBAccess>(new List<object>() { false });
                    _grantedBusiness = DI.DIContainerAccess.Instance.Resolve<Viewer.UserManagement.Interface.IGrantedObjectBusiness>(new List<object>() { accessDBAccess });
                }
                return _grantedBusiness;
            }
        }

        /// <summary>
        /// Manually re-caches the requested sequences of one dossier. It first checks the DMS for
        /// sequences or the whole dossier that have disappeared and deletes those from the
        /// database. It then validates the remaining submissions and runs the caching agent. It
        /// returns one ManualCacheResult per reported sequence, or null when the dossier is not in
        /// the database.
        /// </summary>
        public List<ManualCacheResult> CacheDossier(long dossierKey, string submission, string userTimeZone)
        {
            var result = new List<ManualCacheResult>();
            var sequenceNumbers = new string[] { };
            var subs = new List<string>();
            if (!string.IsNullOrEmpty(submission))
            {
                // The request is a comma-separated list with no trimming, so "0001,0002" gives
                // ["0001","0002"] and "0001, 0002" keeps the leading space. An empty or null
                // request leaves the array empty.
                sequenceNumbers = submission.Split(',');
            }

            subs = sequenceNumbers.ToList();
            bool isDossierInDms = false;
            // Loads the database dossier restricted to the requested sequences. With an empty
            // array, whatever GetDBEctdApplication returns for no sequences is used.
            var dbDossier = _dossierManager.GetDBEctdApplication(dossierKey, sequenceNumbers, false);
            if (dbDossier == null)
            {
                return null;
            }

            var dmsFolderSequences = new List<DmsFolder>();
            // The DMS presence checks run only for dossiers in the Ectd stage. Other stages go
            // straight to validation and caching below.
            if (dbDossier.Stage == DossierStage.Ectd)
            {
                if (dbDossier.Repository.NonHierarchyStructure != null && dbDossier.Repository.NonHierarchyStructure.Value)
                {
                    // non-hierarchy
                    Viewer.Ectd.Entity.EctdApplication dossier = (Viewer.Ectd.Entity.EctdApplication)JobDossierManager.GetNonHierarchyArchivedDossierInformation(0, dbDossier.Name, dbDossier.Repository);
                    // A null result means the dossier is no longer in the non-hierarchical
                    // repository. isDossierInDms is then set to true, and that flag drives
                    // whole-dossier deletion below.
                    if (dossier == null)
                    {
                        isDossierInDms = true;
                    }
                    else
                    {
                        // Each requested sequence that the DMS no longer lists, but that is still
                        // in the database and not a Grouped submission, goes through the same
                        // sequence of steps. Its cache is cleaned, the record deleted, privileges
                        // revoked, it is dropped from dbDossier, and it is reported as
                        // DELETED_SEQUENCE_ERROR.
                        foreach (var sub in sequenceNumbers)
                        {
                            Submission submissionInfo = dossier?.Submissions.Values.FirstOrDefault(e => e.SequenceNumber.Equals(sub));
                            if (submissionInfo == null)
                            {
                                // deal with deleted sequence
                                submissionInfo = dbDossier.Submissions.Values.FirstOrDefault(e => e.SequenceNumber == sub);
                                // Grouped submissions are skipped here. Sequences the database
                                // does not know are also skipped and stay in subs.
                                if (submissionInfo != null && submissionInfo.GroupedSubmissionType != GroupedSubmissionType.Grouped)
                                {
                                    JobDossierManager.CleanSubmissionCache(dbDossier, submissionInfo);
                                    JobDossierManager.DeleteSubmission(submissionInfo, dbDossier, Viewer.Entity.JobType.None, true);
                                    DI.DIContainerAccess.Instance.ResolveFunc<IUserManagementService>(e => e.RevokeSubmissionPrivileges(submissionInfo));

                                    // Removing the sequence from dbDossier keeps it out of the
                                    // validation, caching and result loops below.
                                    dbDossier.Submissions.Remove(sub);

                                    var sequenceResult = new ManualCacheResult
                                    {
                                        SubmssionSequence = sub,
                                        Result = Viewer.Agents.Caching.Interface.CachingErrorCode.DELETED_SEQUENCE_ERROR,
                                        LastCachedDateFormat = VELTATIA.TRS.Common.Utility.Helper.DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(submissionInfo.LastCachedDate, userTimeZone)
                                    };
                                    result.Add(sequenceResult);
                                    // subs holds the requested sequences still to be reported. A
                                    // deleted sequence leaves it, so it is not reported again with
                                    // a success code.
                                    subs.Remove(sub);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // For hierarchical repositories the dossier is the DMS folder at
                    // ArchiveLocation, and its sequence folders come from its child folders.
                    DmsFolder dmsDossier = VELTATIA.TRS.Viewer.DmsUtility.DmsAccessUtil.GetInformationDmsFolder(dbDossier.ArchiveLocation, DmsCredential);
                    if (dmsDossier == null)
                    {
                        isDossierInDms = true;
                    }
                    else
                    {
                        dmsFolderSequences =
                            JobDossierManager.GetSequenceFolders(dmsDossier.ChildFolders, dbDossier.DossierType);
                        // A dossier folder without any sequence folders is treated the same as a
                        // missing dossier.
                        if (dmsFolderSequences == null || dmsFolderSequences.Count == 0)
                        {
                            isDossierInDms = true;
                        }
                        if (isDossierInDms)
                        {
                            // When the dossier is gone, it is reloaded with all its submissions,
                            // so every stored sequence can be cleaned up rather than only the
                            // requested ones.
                            dbDossier = _dossierManager.GetDBEctdApplication(dossierKey, null, false);
                            if (dbDossier == null)
                            {
                                return null;
                            }
                            // For example, if 5 sequences are stored and 2 were requested, the
                            // loop below walks all 5 keys. subs still holds only the original 2.
                            if (dbDossier.Submissions != null && dbDossier.Submissions.Count > sequenceNumbers.Length)
                            {
                                sequenceNumbers = dbDossier.Submissions.Keys.ToArray();
                            }
                        }
                        // When the dossier is gone, dmsFolderSequences is empty or null, so every
                        // non-grouped stored sequence falls into the deletion branch.
                        foreach (var sub in sequenceNumbers)
                        {
                            DmsFolder dmsFolder = dmsFolderSequences?.FirstOrDefault(e => e.Name.Equals(sub));
                            if (dmsFolder == null)
                            {
                                Submission submissionInfo = dbDossier.Submissions.Values.FirstOrDefault(e => e.SequenceNumber == sub);
                                if (submissionInfo != null && submissionInfo.GroupedSubmissionType != GroupedSubmissionType.Grouped)
                                {
                                    JobDossierManager.CleanSubmissionCache(dbDossier, submissionInfo);
                                    JobDossierManager.DeleteSubmission(submissionInfo, dbDossier, Viewer.Entity.JobType.None, true);
                                    DI.DIContainerAccess.Instance.ResolveFunc<IUserManagementService>(e => e.RevokeSubmissionPrivileges(submissionInfo));

                                    dbDossier.Submissions.Remove(sub);

                                    var sequenceResult = new ManualCacheResult
                                    {
                                        SubmssionSequence = sub,
                                        Result = Viewer.Agents.Caching.Interface.CachingErrorCode.DELETED_SEQUENCE_ERROR,
                                        LastCachedDateFormat = VELTATIA.TRS.Common.Utility.Helper.DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(submissionInfo.LastCachedDate, userTimeZone)
                                    };
                                    result.Add(sequenceResult);
                                    subs.Remove(sub);
                                }
                            }
                        }
                    }
                }

                // The dossier record is removed under its own caching job with JobType.None. The
                // job is added before the delete so that the delete can log against its Id, and it
                // is marked Successful afterwards.
                if (isDossierInDms)
                {
                    var jobInfo = BusinessLogger.CreateCachingJob(dbDossier, MachineName, Viewer.Entity.JobType.None, true);
                    long jobId = BusinessLogger.AddCachingJob(jobInfo);
                    // Use delete dossier by agent, to avoid deleting the dossier that the admin remove access for agent admin
                    JobDossierManager.DeleteDossierByAgent(dbDossier, jobId);
                    JobDossierManager.BusinessLogger.UpdateCachingJob(jobId, Viewer.Entity.JobStatus.Successful);
                }
            }

            // From here on sequenceNumbers holds only the requested sequences that were not
            // deleted.
            sequenceNumbers = subs.ToArray();
            int cacheResult = 0;
            if (!isDossierInDms)
            {
                // Archived-stage dossiers skip revalidation. For others, a submission whose
                // validation reports Updated gets LastCachedDate reset to DateTime.MinValue, so
                // the caching agent treats it as never cached.
                if (dbDossier.Stage != DossierStage.Archived)
                {
                    foreach (var sub in dbDossier.Submissions.Values)
                    {
                        if (JobDossierManager.ValidateSubmission(sub, dbDossier) == Viewer.Entity.Job.ValidateSubmissionEnum.Updated)
                        {
                            sub.LastCachedDate = DateTime.MinValue;
                        }
                    }
                }
                // cacheResult stays 0 when the dossier is gone, because caching is skipped in that
                // case.
                cacheResult = ProcessCachingDossier(dbDossier);
            }
            // When requested sequences remain, every submission still in dbDossier is reported.
            // The code is DELETED_SEQUENCE_ERROR if the dossier is gone, otherwise SUCCESS_CACHE;
            // cacheResult is not used on this branch.
            if (sequenceNumbers.Length > 0)
            {
                foreach (var sub in dbDossier.Submissions.Values)
                {
                    // LastCachedDate is converted from server local time to the caller's time
                    // zone.
                    var subResult = new ManualCacheResult
                    {
                        SubmssionSequence = sub.SequenceNumber,
                        Result = isDossierInDms ? Viewer.Agents.Caching.Interface.CachingErrorCode.DELETED_SEQUENCE_ERROR : Viewer.Agents.Caching.Interface.CachingErrorCode.SUCCESS_CACHE,
                        LastCachedDateFormat = VELTATIA.TRS.Common.Utility.Helper.DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(sub.LastCachedDate, userTimeZone)
                    };
                    result.Add(subResult);
                }
            }
            else if (dbDossier.Submissions != null && dbDossier.Submissions.Count > 0)
            {
                // With no remaining requested sequences, for example an empty request, a single
                // result carrying the caching agent's code is built from the first submission in
                // the dictionary.
                var firstSubmission = dbDossier.Submissions.Values.FirstOrDefault();
                if (firstSubmission != null)
                {
                    result.Add(new ManualCacheResult()
                    {
                        LastCachedDateFormat = VELTATIA.TRS.Common.Utility.Helper.DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(firstSubmission.LastCachedDate, userTimeZone),
                        Result = cacheResult,
                        SubmssionSequence = firstSubmission.SequenceNumber
                    });
                }

                // For an empty request the audit entry lists every sequence of the dossier, joined
                // with commas.
                if (string.IsNullOrEmpty(submission))
                {
                    submission = string.Join(',', dbDossier.Submissions?.Values?.Select(x => x.SequenceNumber));
                }
                
            }

            // The audit is written on every path that reaches here, including when the dossier was
            // deleted. The dossier's sequence count is then refreshed from the database.
            LogManualCacheSuccessful(dbDossier.Name, submission, dbDossier.RepositoryOrConnectionName);
            JobDossierManager.UpdateSequenceCountDossier(dossierKey);

            return result;
        }

        /// <summary>
        /// Builds a new Regex on every call. It returns true when any part of the input matches the
        /// pattern.
        /// </summary>
        private bool RegularExpressionMatch(string regularExpression, string stringNeedValidate)
        {
            var regex = new Regex(regularExpression);
            return regex.Match(stringNeedValidate).Success;
        }

        /// <summary>
        /// The setting defaults to "0". int.Parse throws FormatException when the configured value
        /// is not an integer.
        /// </summary>
        public int GetMaxNumberOfSequencesToProccessing()
        {
            return int.Parse(ViewerAppSettings.GetViewerConfigValue("MaxNumberOfSequencesToProccessing", "0"));
        }

		/// <summary>
		/// Turns one DMS child folder into a tree node with the "folder" icon and the folder's full
		/// path. The node's children are not loaded here.
		/// </summary>
		private ManualDiscoverNode GetChildrentNodes(DmsFolder dmsChildFolder,
			ManualDiscoverRespository repo)
		{
			var candidateNode = new ManualDiscoverNode()
			{
				Name = dmsChildFolder.Name,
				Icon = "folder",
				Path = dmsChildFolder.FullPath
			};
			return candidateNode;
		}
		/// <summary>
		/// Builds the first level of the manual-discovery tree from the direct child folders of the
		/// repository's archive path.
		/// </summary>
		public List<ManualDiscoverNode> InitTreeView(ManualDiscoverRespository repo)
		{
			List<ManualDiscoverNode> firstLoadNodes = new List<ManualDiscoverNode>();
			var dmsFolder = DmsAccessUtil
				.GetInformationDmsFolder(repo.ArchivePath, DmsCredential);
			foreach (var dmsChildFolder in dmsFolder.ChildFolders)
			{
				ManualDiscoverNode childNodes = GetChildrentNodes(dmsChildFolder, repo);
				firstLoadNodes.Add(childNodes);
			}
			return firstLoadNodes;
		}

		/// <summary>
		/// Expands one tree node. If the node's folder is recognised as a dossier, the result is
		/// DOSSIER with no child nodes. Otherwise the folder's direct children are returned as
		/// nodes with the result FOLDER.
		/// </summary>
		public ExpandManualDiscoverResult ExpandNode(ManualDiscoverNode expandNode, ManualDiscoverRespository repo)
		{
			var expandNodeResult = new ExpandManualDiscoverResult()
			{
				ListNodes = new List<ManualDiscoverNode>(),
				ExpandResult = ExpandResult.FOLDER
			};
			var dmsFolder = DmsAccessUtil
				.GetInformationDmsFolder(expandNode.Path, DmsCredential);
			// GetManualDiscoveryDossier also returns a non-null model for folder names with
			// invalid file-name characters, so such folders are reported as DOSSIER too.
			if (GetManualDiscoveryDossier(
				expandNode, repo) != null)
            {
                expandNodeResult.ExpandResult = ExpandResult.DOSSIER;
				return expandNodeResult;
            }
			foreach (var dmsChildFolder in dmsFolder.ChildFolders)
			{
				ManualDiscoverNode childNodes = GetChildrentNodes(dmsChildFolder, repo);
				expandNodeResult.ListNodes.Add(childNodes);
			}
			if (expandNodeResult.ListNodes.Count == 0)
			{
				if (expandNodeResult.ExpandResult != ExpandResult.FOLDER)
				{
					expandNodeResult.ExpandResult = ExpandResult.EMPTY;
				}
			}
			return expandNodeResult;
		}

        /// <summary>
        /// Reads a DMS folder as a candidate dossier for manual discovery. It returns null when the
        /// folder is not recognised as a dossier. Otherwise it returns the dossier's name, path,
        /// region, type, license support and the list of submissions that can be discovered, with
        /// dates in the current user's time zone and format.
        /// </summary>
        public ManualDiscoverDossier GetManualDiscoveryDossier(ManualDiscoverNode manualDiscoverNode, ManualDiscoverRespository repo)
        {
            var user = _apiLoginService.User;
            var userTimeZone = _apiUserService.GetCurrentTimeZoneUser(user);
            var format = _apiUserService.GetUserDateTimeFormat(user);
            Dossier dbDossier = null;
            ManualDiscoverDossier model = null;
            var archiveRepository = new ArchiveRepository()
            {
                ArchiveName = repo.ArchiveName,
                SearchingLevel = repo.SearchingLevel,
                Key = repo.Key,
                ArchivePath = repo.ArchivePath,
                ArchiveType = repo.ArchiveType
            };
            var dmsDossier = DmsAccessUtil.GetInformationDmsFolder(manualDiscoverNode.Path, DmsCredential);
			// A folder whose name contains a character from Path.GetInvalidFileNameChars stops
			// here. The model marks it ContainsSpecialCharacters, with isSupportRegion set to true
			// and no dossier details.
			if (dmsDossier != null && dmsDossier.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				model = new ManualDiscoverDossier
				{
					ContainsSpecialCharacters = true,
					isSupportRegion = true
				};
				return model;
			}
            // Non-hierarchical repositories are looked up by dossier name only. Hierarchical ones
            // are read from the folder itself, with depth 1 and manual discovery mode.
            if (repo.IsNonHeriachy)
            {
                dbDossier = JobDossierManager.GetNonHierarchyArchivedDossierInformation(0, dmsDossier.Name, archiveRepository);
            }
            else
            {
                dbDossier = JobDossierManager.GetArchivedDossierInformation(dmsDossier, archiveRepository, 1, Viewer.Entity.DiscoveryMode.Manual);
            }
            if (dbDossier != null)
            {
                model = new ManualDiscoverDossier
                {
                    DossierName = dbDossier.Name,
                    FullPath = dbDossier.RelativePath,
                    RegionName = dbDossier.Region,
                    DossierType = dbDossier.DossierType
                };
                var ectdDossier = dbDossier as Viewer.Ectd.Entity.EctdApplication;
                // The license check depends on the dossier type. Non-eCTD dossiers are checked by
                // subtype. EAEU is checked by the type and region joined together, for example
                // "EAEU" followed by the region. All other types are checked by region alone.
                if (model.DossierType == "Non-eCTD")
                {
                    model.isSupportRegion = DI.DIContainerAccess.Instance.Resolve<LicenseBusiness>().IsSupportNonEctd(dbDossier.Subtype);
                }
                else if (model.DossierType == Viewer.Entity.ApplicationType.EAEU.ToString())
                {
                    model.isSupportRegion = DI.DIContainerAccess.Instance.Resolve<LicenseBusiness>().GetDtdSupport($"{model.DossierType}{model.RegionName}");
                }
                else
                {
                    model.isSupportRegion = DI.DIContainerAccess.Instance.Resolve<LicenseBusiness>().GetDtdSupport(model.RegionName);
                }
                if (ectdDossier != null)
                {
                    var submissions = new List<ManualCacheSubmission>();
                    foreach (Viewer.Ectd.Entity.Submission submission in ectdDossier.Submissions.Values)
                    {
                        // Submissions whose error code is Invalid_M1 (2) or Sub_Not_Allow (3) are
                        // left out of the list offered for discovery. All other codes, including
                        // 0, are listed with their code.
                        if (submission.ErrorCode != Invalid_M1 && submission.ErrorCode != Sub_Not_Allow)
                        {
                            string dossierType = !string.IsNullOrEmpty(submission.DossierType) ? submission.DossierType : model.DossierType;
                            // The submission's own type is used if it has one, otherwise the
                            // dossier's type. A type equal to the name of ApplicationType.ECTD
                            // gives "index.xml", EAEU gives the configured EAEU index file name,
                            // and any other type gives "submissionunit.xml".
                            string indexPath = dossierType == Viewer.Entity.ApplicationType.ECTD.ToString() ? "index.xml" : dossierType == Viewer.Entity.ApplicationType.EAEU.ToString() ? EAEUIndexFilename : "submissionunit.xml";
                            ManualCacheSubmission manualSubmission = new ManualCacheSubmission
                            {
                                IndexPath = indexPath,
                                RegionalPath = submission.RegionalObjectId,
                                RegionalObjectId = submission.RegionalObjectId,
                                IndexObjectId = submission.IndexObjectId,
                                RegionName = submission.RegionName,
                                SequenceNumber = submission.SequenceNumber,
                                LastModifiedDate = submission.LastModifiedDate,
                                LastCachedDate = submission.LastCachedDate,
                                LastModifiedDateFormat = submission.LastModifiedDate == DateTime.MinValue ? "" : VELTATIA.TRS.Common.Utility.Helper.DateTimeHelper.ConvertDateTimeFromLocalZone2UserZoneString(submission.LastModifiedDate, userTimeZone, format),
                                ErrorCode = submission.ErrorCode,
                                DossierType = dossierType
                            };
                            submissions.Add(manualSubmission);
                        }
                    }
                    model.Submissions = submissions;
                }
            }
            return model;
        }

        private string GetRelativePath(string fullPath, ArchiveRepository repository)
        {
            return DmsAccessUtil.GetRelativePath(fullPath, repository.ArchivePath, repository.ArchiveType);
        }
        /// <summary>
        /// Discovers an eCTD dossier and the chosen submissions from the DMS. It builds an
        /// in-memory dossier from the request and validates each submission's backbone. It inserts
        /// the dossier if it is new, then inserts or updates each submission under one caching job.
        /// The returned list holds only the entries produced for failed submissions.
        /// </summary>
        public List<ManualDicoveryEctdResult> ManualDiscoverEctdDossier(ManualDiscoverEctdRequest request)
        {
            var repository = request.Respository;
            // An empty or null submission list is rejected with an exception before any DMS or
            // database access.
            if (request.Submissions == null || request.Submissions.Count == 0)
            {
                throw new Exception("Invalid request"); //Invalid request
            }

            var result = new List<ManualDicoveryEctdResult>();
            var archiveRepository = new ArchiveRepository()
            {
                ArchiveName = repository.ArchiveName,
                SearchingLevel = repository.SearchingLevel,
                Key = repository.Key,
                ArchivePath = repository.ArchivePath,
                ArchiveType = repository.ArchiveType
            };

            // The in-memory dossier is built from the request rather than from the database. Its
            // RelativePath is derived from the full path relative to the repository's archive
            // path, and IsFirstDoc is derived from the repository.
            var dmsEctdApplication = new Viewer.Ectd.Entity.EctdApplication
            {
                DossierType = request.DossierType,
                Region = request.RegionName,
                Repository = archiveRepository,
                Name = request.DossierName,
                IsFirstDoc = DmsAccessUtil.IsFirstDocDossier(archiveRepository),
                Stage = DossierStage.Ectd,
                RelativePath = archiveRepository == null ? request.DossierFullPath.TrimEnd(Path.DirectorySeparatorChar) : GetRelativePath(request.DossierFullPath, archiveRepository)
            };

            var submissions = new Dictionary<string, Viewer.Ectd.Entity.Submission>();
            // Each request entry becomes a submission object in the submissions dictionary, keyed
            // by sequence number. A later duplicate sequence replaces an earlier one.
            foreach (var sub in request.Submissions)
            {
                string dossierType = request.DossierType;
                string filePath = $"{dmsEctdApplication.ArchiveLocation}\\{sub.SequenceNumber}\\{sub.IndexPath}";
                // For hierarchical, non-EAEU dossiers the sequence folder decides the real dossier
                // type, which lets eCTD and eCTD4 sequences live in one dossier. The index path is
                // chosen again from that type.
                if (dossierType != "EAEU" && !request.Respository.IsNonHeriachy)
                {
                    var dmsFolderSequence = DmsAccessUtil.GetInformationDmsFolder($"{dmsEctdApplication.ArchiveLocation}\\{sub.SequenceNumber}", DmsCredential);
                    if(dmsFolderSequence == null)
                    {
                        // A sequence whose folder cannot be found is skipped. It produces no
                        // submission, no result entry and no job log.
                        continue;
                    }
                    dossierType = JobDossierManager.GetDossierType(dmsFolderSequence);
                    if (string.IsNullOrEmpty(dossierType))
                    {
                        dossierType = request.DossierType;
                    }
                    // Only "eCTD" maps to "index.xml". Any other detected type, such as eCTD4,
                    // uses "submissionunit.xml".
                    sub.IndexPath = dossierType == "eCTD" ? "index.xml" : "submissionunit.xml";
                    filePath = $"{dmsEctdApplication.ArchiveLocation}\\{sub.SequenceNumber}\\{sub.IndexPath}";
                }
                var dmsBackboneFile = DmsAccessUtil.GetFile(filePath, DmsCredential, sub.IndexObjectId);

                var lastModifiedDate = JobDossierManager.GetSubmissionLastModifiedDate(dmsEctdApplication, dmsBackboneFile);
                var submission = new Viewer.Ectd.Entity.Submission(dmsEctdApplication.Region)
                {
                    DossierKey = dmsEctdApplication.DossierKey,
                    SequenceNumber = sub.SequenceNumber,
                    LastModifiedDate = lastModifiedDate,
                    LastCachedDate = DateTime.MinValue,
                    DossierType = dossierType
                };
                // The region- and type-specific manager fills in the rest of the submission from
                // the dossier and the backbone location.
                submission = GetEctdManagerBusiness(dmsEctdApplication.Region, dossierType).BuildSubmission(submission, dmsEctdApplication);
                // Non-hierarchical repositories keep the error code already sent in the request.
                // Hierarchical ones are validated again here.
                submission.ErrorCode = request.Respository.IsNonHeriachy ? sub.ErrorCode : (int)JobDossierManager.ValidateSubmission(submission, dmsEctdApplication);
                submission.RegionalObjectId = sub.RegionalObjectId;
                submission.IndexObjectId = sub.IndexObjectId;
                submissions[sub.SequenceNumber] = submission;
            }

            // The job is created now but is added only on the path actually taken, so its Id is
            // valid only after AddCachingJob.
            var job = BusinessLogger.CreateCachingJob(dmsEctdApplication, MachineName,
                        _jobTypes[request.Respository.ArchiveType], true);
            var sequenceNumbers = request.Submissions.Select(s => s.SequenceNumber).ToArray();
            var dbDossier = _dossierManager.GetEctdApplicationWihSubmissions(archiveRepository, request.DossierName, sequenceNumbers);
            bool isNewDossier = dbDossier == null;

            // The whole job fails when the number of submissions with errors reaches the number
            // requested. For example, with 3 requested and all 3 failing, it stops here. With 3
            // requested, 1 skipped for a missing folder and 2 failing, 2 >= 3 is false and
            // processing continues.
            if (submissions.Values.Count(s => s.ErrorCode != 0) >= request.Submissions.Count)
            {
                BusinessLogger.AddCachingJob(job);
                foreach (var sub in submissions.Values)
                {
                    AddCachingLogSubmissionFailed(dmsEctdApplication, sub, job, result);
                }
                BusinessLogger.UpdateCachingJob(job.Id, Viewer.Entity.JobStatus.Failed);
                LogManualDiscoverySuccessful(request.DossierName, request.Respository.ArchiveName);
                return result;
            }

            // A dossier missing from the database is inserted first. Its type is taken from the
            // first built submission when that has one.
            if (dbDossier == null)
            {
                try
                {
                    if (submissions != null && submissions.Count > 0)
                    {
                        string dossierTypeSub = submissions.Values?.FirstOrDefault()?.DossierType;
                        dmsEctdApplication.DossierType = !string.IsNullOrEmpty(dossierTypeSub) ? dossierTypeSub : dmsEctdApplication.DossierType;
                    }
                    // The _jobDossierManager field was already filled by the earlier
                    // JobDossierManager calls in this method. A null result or a zero DossierKey
                    // counts as a failed insert.
                    dbDossier = _jobDossierManager.InsertDossier(dmsEctdApplication) as Viewer.Ectd.Entity.EctdApplication;
                    if (dbDossier == null || dbDossier.DossierKey == 0)
                    {
                        BusinessLogger.AddCachingJob(job);
                        BusinessLogger.AddCachingLogDossierFailed(dmsEctdApplication, job.Id, Viewer.Entity.JobLogActionType.Create, "");
                        LogManualDiscoverySuccessful(request.DossierName, request.Respository.ArchiveName);
                        return result;
                    }
                    // The agent user is granted read access on the new dossier. dbDossier keeps
                    // the inserted entity for the submission loop.
                    JobDossierManager.SetReadPrivilege(dmsEctdApplication, AgentUser);
                }
                catch (Exception e)
                {
                    BusinessLogger.AddCachingJob(job);
                    BusinessLogger.AddCachingLogDossierFailed(dbDossier, job.Id, Viewer.Entity.JobLogActionType.Create, e.Message);
                    LogManualDiscoverySuccessful(request.DossierName, request.Respository.ArchiveName);
                    return result;
                }
            }

            // From here on the job exists in the log, and every submission's outcome is recorded
            // against its Id.
            BusinessLogger.AddCachingJob(job);
            bool isProcessedSubToCaching = false;
            List<string> notification = new List<string>();
            foreach (var sub in submissions.Values)
            {
                // Failed submissions are logged and counted as processed. Only Invalid_M1
                // continues to be inserted or updated; every other error code skips the
                // submission.
                if (sub.ErrorCode != 0)
                {
                    AddCachingLogSubmissionFailed(dbDossier, sub, job, result);
                    isProcessedSubToCaching = true;
                    if (sub.ErrorCode != Invalid_M1)
                    {
                        continue;
                    }
                    // This drops every INVALID_M1 entry collected so far, not only this
                    // submission's, so none of them appear in the returned list.
                    result.RemoveAll(e => e.Result == DiscoerySubmisionResult.INVALID_M1);
                }
                // Newness is decided before InsertOrUpdateSubmission adds the sequence to the
                // dossier. A dossier that was just inserted makes every sequence count as new.
                bool isSubmissionNew = isNewDossier || IsNewSubmission(dbDossier, sub.SequenceNumber);

                // NOTUPATED means an existing sequence needed no change. Any other result marks
                // the job as having processed something.
                if (InsertOrUpdateSubmission(job, dbDossier, sub) != DiscoerySubmisionResult.NOTUPATED)
                {
                    isProcessedSubToCaching = true;
                    if (isSubmissionNew && !string.IsNullOrWhiteSpace(sub.SequenceNumber))
                    {
                        notification.Add(sub.SequenceNumber);
                    }
                }
            }

            // When nothing was processed, the job stays as added without a final status, and no
            // audit entry is written.
            if (isProcessedSubToCaching)
            {
                BusinessLogger.UpdateCachingJob(job.Id, Viewer.Entity.JobStatus.Successful);
                LogManualDiscoverySuccessful(request.DossierName, request.Respository.ArchiveName);
            }

            return result;
        }

        /// <summary>
        /// Maps a submission's error code to a job-log action and a result entry.
        /// Unknown_Sequence_M1 and Cannot_Read_Index both become INVALID_XML. Invalid_M1 becomes
        /// INVALID_M1, Sequence_Number_Mismatch becomes INVALID_SEQUENCE_NUMBER, and
        /// Dtd_Not_Support becomes DTD_NOT_SUPPORTED. Any other code, such as Sub_Not_Allow, logs
        /// nothing and adds nothing.
        /// </summary>
        private void AddCachingLogSubmissionFailed(Viewer.Ectd.Entity.EctdApplication dbDossier, Viewer.Ectd.Entity.Submission submission,
            CachingJob job, List<ManualDicoveryEctdResult> result)
        {
            if (submission.ErrorCode == Unknown_Sequence_M1)
            {
                BusinessLogger.AddCachingLogSubmissionFailed(dbDossier, submission, job.Id,
                Viewer.Entity.JobLogActionType.InvalidXml, "", "", "", "");
                result.Add(new ManualDicoveryEctdResult
                {
                    SubmssionSequence = submission.SequenceNumber,
                    Result = DiscoerySubmisionResult.INVALID_XML
                });
            }
            else if (submission.ErrorCode == Invalid_M1)
            {
                BusinessLogger.AddCachingLogSubmissionFailed(dbDossier, submission, job.Id,
                     Viewer.Entity.JobLogActionType.InvalidXml, "", "", "", "");
                result.Add(new ManualDicoveryEctdResult
                {
                    SubmssionSequence = submission.SequenceNumber,
                    Result = DiscoerySubmisionResult.INVALID_M1
                });
            }
            else if (submission.ErrorCode == Cannot_Read_Index)
            {
                BusinessLogger.AddCachingLogSubmissionFailed(dbDossier, submission, job.Id,
                     Viewer.Entity.JobLogActionType.InvalidXml, "", "", "", "");
                result.Add(new ManualDicoveryEctdResult
                {
                    SubmssionSequence = submission.SequenceNumber,
                    Result = DiscoerySubmisionResult.INVALID_XML
                });
            }
            else if (submission.ErrorCode == Sequence_Number_Mismatch)
            {
                BusinessLogger.AddCachingLogSubmissionFailed(dbDossier, submission, job.Id,
                     Viewer.Entity.JobLogActionType.InvalidSeqNumber, "", "", "", "");
                result.Add(new ManualDicoveryEctdResult
                {
                    SubmssionSequence = submission.SequenceNumber,
                    Result = DiscoerySubmisionResult.INVALID_SEQUENCE_NUMBER
                });
            }
            else if (submission.ErrorCode == Dtd_Not_Support)
            {
                BusinessLogger.AddCachingLogSubmissionFailed(dbDossier, submission, job.Id,
                     Viewer.Entity.JobLogActionType.DtdNotSupportXml, "", "", "", "");
                result.Add(new ManualDicoveryEctdResult
                {
                    SubmssionSequence = submission.SequenceNumber,
                    Result = DiscoerySubmisionResult.DTD_NOT_SUPPORTED
                });
            }
        }

        /// <summary>
        /// Writes a discovered submission into a database dossier. An existing sequence is updated
        /// only when the DMS shows a change, and a new sequence is inserted with LastCachedDate
        /// reset. It returns NOTUPATED when nothing was written, SUCCESS when a write was done, or
        /// FAIL when the update affected no rows.
        /// </summary>
        private DiscoerySubmisionResult InsertOrUpdateSubmission(Viewer.JobView.Entity.CachingJob job, Viewer.Ectd.Entity.EctdApplication dbDossier, Viewer.Ectd.Entity.Submission submission)
        {
            var discoveryResult = DiscoerySubmisionResult.NOTUPATED;
            if (dbDossier.Submissions.ContainsKey(submission.SequenceNumber))
            {
                // Update LastModifiedDate
                var dbSubmission = dbDossier.Submissions[submission.SequenceNumber];
                // The dates are compared before the object ids. Suppose the stored LastCachedDate
                // is 10:00 and the stored LastModifiedDate is 09:00. A new LastModifiedDate of
                // 11:00 updates. 09:30 updates only if IndexObjectId or RegionalObjectId differ,
                // compared ignoring case.
                if (submission.LastModifiedDate > dbSubmission.LastCachedDate && submission.LastModifiedDate > dbSubmission.LastModifiedDate ||
                    string.Compare(dbSubmission.IndexObjectId, submission.IndexObjectId, true) != 0 ||
                    string.Compare(dbSubmission.RegionalObjectId, submission.RegionalObjectId, true) != 0)
                {
                    int dbResult = 0;
                    dbSubmission.LastModifiedDate = submission.LastModifiedDate;
                    dbSubmission.RegionalObjectId = submission.RegionalObjectId;
                    dbSubmission.IndexObjectId = submission.IndexObjectId;
                    // When both object ids are set after the copy, the dates and the object ids
                    // are written together. Otherwise only the LastModifiedDate is written.
                    if (!string.IsNullOrEmpty(dbSubmission.RegionalObjectId) && !string.IsNullOrEmpty(dbSubmission.IndexObjectId))
                    {
                        dbResult = _jobDossierManager.UpdateSubmissionLastModifiedDateAndRegionalObjectId(dbSubmission);
                    }
                    else
                    {
                        dbResult = _jobDossierManager.UpdateSubmissionLastModifiedDate(dbSubmission);
                    }
                    // dbResult is taken as the number of affected rows, and zero is recorded as a
                    // failed modification.
                    if (dbResult > 0)
                    {
                        BusinessLogger.AddCachingLogSubmissionCompleted(dbDossier, dbSubmission, job.Id,
                            Viewer.Entity.JobLogActionType.Modify);
                        discoveryResult = DiscoerySubmisionResult.SUCCESS;
                    }
                    else
                    {
                        BusinessLogger.AddCachingLogSubmissionFailed(dbDossier, dbSubmission, job.Id, Viewer.Entity.JobLogActionType.Modify,
                        "", "", "", "");
                        discoveryResult = DiscoerySubmisionResult.FAIL;
                    }
                }
            }
            else
            {
                // A new sequence is inserted as never cached and attached to the database
                // dossier's key. InsertArchivedSubmission writes its own job log with the Create
                // action.
                submission.LastCachedDate = DateTime.MinValue;
                submission.DossierKey = dbDossier.DossierKey;
                _jobDossierManager.InsertArchivedSubmission(submission, dbDossier,
                    dbDossier.Repository, job,Viewer.Entity.JobLogActionType.Create);
                discoveryResult = DiscoerySubmisionResult.SUCCESS;
            }
            return discoveryResult;
        }

        /// <summary>
        /// Discovers a non-eCTD dossier folder and inserts it as a new dossier under one caching
        /// job. It returns true only when the insert succeeds, and false when the dossier already
        /// exists, when the insert fails, or when any exception occurs.
        /// </summary>
        public bool ManualDiscoverNoneEctdDossier(ManualDiscoverNoneEctdRequest request)
        {
            Viewer.JobView.Entity.CachingJob newJob = null;
            var repository = request.Respository;
            var archiveRepository = new ArchiveRepository()
            {
                ArchiveName = repository.ArchiveName,
                SearchingLevel = repository.SearchingLevel,
                Key = repository.Key,
                ArchivePath = repository.ArchivePath,
                ArchiveType = repository.ArchiveType
            };
            // Trailing backslashes are trimmed before the name is appended, so an archive path
            // ending in "\" with name "ABC" gives the path followed by a single "\ABC".
            var dossierPath = repository.ArchivePath.TrimEnd('\\') + $@"\{request.DossierName}";
            int depth = 1;
            DmsFolder dmsDossierFolder = DmsAccessUtil.GetInformationDmsFolder(dossierPath, DmsCredential);
            Dossier dbDossier = JobDossierManager.GetNoneEctdArchivedDossierInformation(dmsDossierFolder, archiveRepository, depth);
            try
            {
                // A dossier with the same name in this repository ends the call without creating a
                // job. The audit entry is still written.
                var dbDossierEntiy = _dossierManager.GetDossierEntiyByName(archiveRepository, request.DossierName);
                if (dbDossierEntiy != null)
                {
                    LogManualDiscoverySuccessful(request.DossierName, request.Respository.ArchiveName);
                    return false;
                }

                // The job is created and added before the insert, so both the failure and success
                // logs below have a valid job Id.
                newJob = BusinessLogger.CreateCachingJob(dbDossier, MachineName,
                    _jobTypes[request.Respository.ArchiveType], true);

                BusinessLogger.AddCachingJob(newJob);

                // A null entity or a zero DossierKey means the insert failed. The job is then
                // marked Failed and a Create failure is logged.
                dbDossierEntiy = _jobDossierManager.InsertDossier(dbDossier);
                if (dbDossierEntiy == null || dbDossierEntiy.DossierKey == 0)
                {
                    BusinessLogger.UpdateCachingJob(
                        newJob.Id, Viewer.Entity.JobStatus.Failed);
                    BusinessLogger.AddCachingLogDossierFailed(dbDossier, newJob.Id,
                        Viewer.Entity.JobLogActionType.Create, "");
                    LogManualDiscoverySuccessful(request.DossierName, request.Respository.ArchiveName);
                    return false;
                }
                JobDossierManager.SetReadPrivilege(dbDossier, AgentUser);
                BusinessLogger.UpdateCachingJob(
                    newJob.Id, Viewer.Entity.JobStatus.Successful);

                BusinessLogger.AddCachingLogDossierCompleted(dbDossier, newJob.Id,
                    Viewer.Entity.JobLogActionType.Create);

                LogManualDiscoverySuccessful(request.DossierName, request.Respository.ArchiveName);

                return true;
            }
            catch (Exception ex)
            {
                // The job is updated only if it was created before the exception. The full
                // exception text goes into the dossier failure log.
                if (newJob != null)
                {
                    BusinessLogger.UpdateCachingJob(
                    newJob.Id, Viewer.Entity.JobStatus.Failed);
                    BusinessLogger.AddCachingLogDossierFailed(dbDossier, newJob.Id,
                         Viewer.Entity.JobLogActionType.Create, ex.ToString());
                }
                LogManualDiscoverySuccessful(request.DossierName, request.Respository.ArchiveName);
                return false;
            }
        }

        /// <summary>
        /// Writes the manual-discovery audit entry for the current user. Failures are only logged
        /// and never reach the caller.
        /// </summary>
        private void LogManualDiscoverySuccessful(string dossierName, string respositoryName)
        {
            try
            {
                DI.DIContainerAccess.Instance.ResolveFunc<Viewer.AuditTrail.Service.Contract.IAuditTrailService, string>(e => e.GetConfiguration("manual-discovery-dossier-successful"));
                var description = "manual-discovery-dossier-successful";
                // Audit parameters are joined with the "[_Spt_]" separator, for example
                // "D1[_Spt_]Repo".
                var parameters = $"{dossierName}[_Spt_]{respositoryName}";
                var audit = new Viewer.AuditTrail.Entity.AuditTrailEntity()
                {
                    ActionType = Viewer.Entity.ActionType.ManualDiscoverDossier,
                    AuditDateTime = DateTime.Now,
                    Description = description,
                    ObjectType = Viewer.Entity.ObjectType.Repository,
                    UserName = CurrentUser.FullName,
                    Parameters = parameters
                };
                DI.DIContainerAccess.Instance.ResolveFunc<Viewer.AuditTrail.Service.Contract.IAuditTrailService, int>(e => e.Add(audit));
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Writes the manual-cache audit entry for the current user. Any failure, including a null
        /// sequence list, is caught and only logged.
        /// </summary>
        private void LogManualCacheSuccessful(string dossierName, string sequences, string respositoryName)
        {
            try
            {
                DI.DIContainerAccess.Instance.ResolveFunc<Viewer.AuditTrail.Service.Contract.IAuditTrailService, string>(e => e.GetConfiguration("manual-cache-dossier-successful"));
                var description = "manual-cache-dossier-successful";
                // Commas in the sequence list become semicolons, so "0001,0002" is stored as
                // "0001;0002" between the separators.
                var parameters = $"{dossierName}[_Spt_]{sequences.Replace(',', ';')}[_Spt_]{respositoryName}";
                var audit = new Viewer.AuditTrail.Entity.AuditTrailEntity()
                {
                    ActionType = Viewer.Entity.ActionType.ManualDiscoverDossier,
                    AuditDateTime = DateTime.Now,
                    Description = description,
                    ObjectType = Viewer.Entity.ObjectType.Repository,
                    UserName = CurrentUser.FullName,
                    Parameters = parameters
                };
                DI.DIContainerAccess.Instance.ResolveFunc<Viewer.AuditTrail.Service.Contract.IAuditTrailService, int>(e => e.Add(audit));
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Checks the DMS for correspondence on an Ectd-stage dossier and stores the flag when it
        /// differs from the database value. IsUpdated reports whether the value changed, and
        /// hasCorrespondence reports the value found; both are false when the dossier is missing or
        /// not in the Ectd stage.
        /// </summary>
        public UpdateCorrespondenceViewModel UpdateDossierHasCorrespondence(long dossierKey)
        {
            bool updatedCorrespondence = false;
            bool isUpdated = false;
            bool hasCorrespondence = false;
            var ectdApplication = _dossierManager.GetEctdApplicationWihSubmissions(dossierKey, true);
            // The dossier must exist, have a repository and be in the Ectd stage. Otherwise both
            // returned flags stay false.
            if (ectdApplication != null && ectdApplication.Repository != null && ectdApplication.Stage == DossierStage.Ectd)
            {
                //Tortenex
                if (ectdApplication.Repository.ArchiveType == "TortenexVault" &&
                    ectdApplication.Repository.NonHierarchyStructure.HasValue && ectdApplication.Repository.NonHierarchyStructure.Value)
                {
                    updatedCorrespondence = JobDossierManager.HasCorrespondenceVV(ectdApplication.Name, ectdApplication.Repository.ArchivePath, AgentUser);
                }
                else
                {
                    //Others    
                    updatedCorrespondence = JobDossierManager.HasCorrespondence(ectdApplication, AgentUser);
                }
                hasCorrespondence = updatedCorrespondence;
                // The update runs inside one caching job only when the value changed, so unchanged
                // dossiers produce no job.
                if (updatedCorrespondence != ectdApplication.HasCorrespondence)
                {
                    isUpdated = true;
                    JobDossierManager.BusinessLogger.ExecuteActionInOneCacheJob(ectdApplication,
                _jobTypes[ectdApplication.ArchiveType], MachineName, (CachingJob job) =>
                {
                    ectdApplication.HasCorrespondence = updatedCorrespondence;
                    try
                    {
                        JobDossierManager.UpdateDossier(ectdApplication);
                        BusinessLogger.AddCachingLogDossierCompleted(ectdApplication, job.Id, Viewer.Entity.JobLogActionType.UpdateCorrespondence);
                    }
                    catch (Exception ex)
                    {
                        _log.ErrorFormat("There is an error during updating Correspondence information for '{0}' dossier. {1}",
                            ectdApplication.Name, ex);
                        BusinessLogger.AddCachingLogDossierFailed(ectdApplication, job.Id, Viewer.Entity.JobLogActionType.UpdateCorrespondence, ex.Message);
                        // After logging and recording the job failure, the exception is thrown on
                        // to ExecuteActionInOneCacheJob.
                        throw ex;
                    }
                });
                }
            }
            return new UpdateCorrespondenceViewModel() { IsUpdated = isUpdated, hasCorrespondence = hasCorrespondence };

        }

        /// <summary>
        /// Checks whether the agent user's DMS credential can reach the given path. Any exception
        /// is logged and reported as CanAccess false; UserName is always the agent user's name.
        /// </summary>
        public AccessVolumeResult CheckAdminVolumeAccess(AccessVolume accessVolume)
        {
            var result = new AccessVolumeResult
            {
                UserName = AgentUser.Name
            };

            try
            {
                if (!DmsAccessUtil.CanAccessVolume(DmsAccessUtil.CreateDmsCredential(AgentUser), accessVolume.Path))
                {
                    _log.Error($"Can't access to {accessVolume.Path}. Please check the credential mapping for AgentAdmin account.");
                    result.CanAccess = false;
                }
                else
                {
                    result.CanAccess = true;
                }
            }
            catch (Exception ex)
            {
                _log.Error("CheckAdminVolumeAccess", ex);
                result.CanAccess = false;
            }
            return result;
        }

        /// <summary>
        /// Like CheckAdminVolumeAccess, but fills ErrorMsg from the supplied resource strings. When
        /// the cache is kept in the DMS, it also requires a credential mapping for the cache
        /// location.
        /// </summary>
        public AccessVolumeResult CheckAdminVolumeAccessManualCache(AccessVolume accessVolume, Dictionary<string, string> resouces = null)
        {
            var result = new AccessVolumeResult
            {
                UserName = AgentUser.Name
            };

            try
            {
                var dmsCredential = DmsAccessUtil.CreateDmsCredential(AgentUser);
                if (!DmsAccessUtil.CanAccessVolume(dmsCredential, accessVolume.Path))
                {
                    _log.Error($"Can't access to {accessVolume.Path}. Please check the credential mapping for AgentAdmin account.");
                    // The message is formatted with the DMS user name. If resouces is null or
                    // lacks the key, the exception is caught below and the result is CanAccess
                    // false with no ErrorMsg.
                    result.ErrorMsg = string.Format(resouces["Dossier.NoMapping.RepoLocation"], dmsCredential.UserName);
                    result.CanAccess = false;
                }
                else
                {
                    // Only a DMS-based cache path needs the extra check. A missing cache-location
                    // credential or missing mappings return CanAccess false immediately.
                    if (CacheConfiguration.Instance.IsDMSCachePath())
                    {
                        var dmsCacheLocationCredential = DmsAccessUtil.CreateDmsCacheLocationCredential(DmsCredential);
                        if (dmsCacheLocationCredential?.DmsMappings == null)
                        {
                            result.CanAccess = false;
                            result.ErrorMsg = string.Format(resouces["Dossier.NoMapping.CacheLocation"], dmsCacheLocationCredential?.UserName);
                            return result;
                        }
                    }
                    result.CanAccess = true;
                }
            }
            catch (Exception ex)
            {
                _log.Error("CheckAdminVolumeAccess", ex);
                result.CanAccess = false;
            }
            return result;
        }

        /// <summary>
        /// Sets or clears the inactive flag on submissions in pages of MaxProccesingSubmission,
        /// writing an audit entry per page. It returns true when any update call succeeded, and
        /// false for cancellation, an empty list or no success.
        /// </summary>
        public bool UpdateInactiveSubmission(long dossierKey, List<SequenceModel> SubmissionUpdates, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }
            if (SubmissionUpdates == null || SubmissionUpdates?.Count == 0)
            {
                return false;
            }
            bool updateInactive = false;
            bool updateActive = false;
            // For example, 250 updates with a page size of 100 give Math.Ceiling(2.5) = 3 pages,
            // with 100, 100 and 50 items.
            int totalPages = (int)Math.Ceiling((double)SubmissionUpdates.Count / MaxProccesingSubmission);
            for (int currentPage = 1; currentPage <= totalPages; currentPage++)
            {
                var pagedItems = SubmissionUpdates.Skip((currentPage - 1) * MaxProccesingSubmission).Take(MaxProccesingSubmission).ToList();
                if (pagedItems == null || pagedItems.Count == 0)
                {
                    break;
                }
                var sequenceUpdatesInactive = pagedItems.Where(x => x.Inactive).Select(s => s.SubmissionKey).ToList();
                if (sequenceUpdatesInactive?.Count > 0)
                {
                    try
                    {
                        // The flag value 1 marks the submission keys inactive and 0 marks them
                        // active. A return value of zero or more counts as success.
                        updateInactive = GetDossierManagerBusiness().UpdateInactiveSubmission(sequenceUpdatesInactive, 1) >= 0;
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Cannot update sequence list to Inactive:", ex);
                    }
                }
                var sequenceUpdatesActive = pagedItems.Where(x => !x.Inactive).Select(s => s.SubmissionKey).ToList();
                if (sequenceUpdatesActive?.Count > 0)
                {
                    try
                    {
                        updateActive = GetDossierManagerBusiness().UpdateInactiveSubmission(sequenceUpdatesActive, 0) >= 0;
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Cannot update sequence list to Active:", ex);
                    }
                }
                // The two flags are not reset between pages. Once any page succeeds, every later
                // page also writes its audit entry.
                if (updateInactive || updateActive)
                {
                    var inactive = pagedItems.Where(x => x.Inactive).Select(s => s.SequenceNumber).ToList();
                    var dossier = _dossierManager.GetDossierEntityByKey(dossierKey);
                    DI.DIContainerAccess.Instance.ResolveFunc<Viewer.AuditTrail.Service.Contract.IAuditTrailService, string>(e => e.GetConfiguration("dossier-open"));
                    string description = string.Format("sequence.management.inactive.without.active");
                    // With inactive ["0001","0003"] and active ["0002"], the parameters become the
                    // archive location, then "0001,0003", then "0002", separated by "[_Spt_]", and
                    // the with-active description is used.
                    string parameters = $"{dossier.ArchiveLocation}[_Spt_]{string.Join(",", inactive)}";
                    var active = pagedItems.Where(x => !x.Inactive).Select(s => s.SequenceNumber).ToList();
                    if (active != null && active.Count > 0)
                    {
                        description = string.Format("sequence.management.inactive.with.active");
                        parameters = $"{dossier.ArchiveLocation}[_Spt_]{string.Join(",", inactive)}[_Spt_]{string.Join(",", active)}";
                    }
                    var audit = new Viewer.AuditTrail.Entity.AuditTrailEntity()
                    {
                        ActionType = Viewer.Entity.ActionType.FLAG,
                        AuditDateTime = DateTime.Now,
                        Description = description,
                        ObjectType = Viewer.Entity.ObjectType.Submission,
                        UserName = CurrentUser.FullName,
                        Parameters = parameters
                    };
                    DI.DIContainerAccess.Instance.ResolveFunc<Viewer.AuditTrail.Service.Contract.IAuditTrailService, int>(e => e.Add(audit));

                }
            }
            if (updateInactive || updateActive)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Drives the paged sequence management view. Page 0 returns the full sequence list from
        /// the database, or from a DMS refresh, with NextPage 1. Each later page checks a slice of
        /// submissions for newer backbone files, rediscovers and re-caches them, and returns the
        /// session's cached list. NextPage is -1 after the last page, and null is returned for
        /// cancellation, invalid input, a missing dossier or any error.
        /// </summary>
        public SequenceManagementResult GetSequenceManagementInfo(long dossierKey, int pageNumber, bool isRefresh, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }
            if (dossierKey <= 0 || pageNumber < 0)
            {
                return null;
            }
            // Session- and dossier-specific key for the database dossier that later pages update
            // and return.
            var CACHE_APPLICATION_KEY = $"{LoginSection}_GetDBDossier_{dossierKey}";
            // Page 0 starts a fresh pass. Both session cache entries for this dossier are dropped,
            // so later pages reload from the database.
            if (pageNumber == 0)
            {
                var CACHE_DMS_DOSSIER_WITH_FULL_SEQUENCE = $"{LoginSection}_DossierWithFullSequenceInDMS_{dossierKey}";
                CacheManager.RemoveData(CACHE_DMS_DOSSIER_WITH_FULL_SEQUENCE);
                CacheManager.RemoveData(CACHE_APPLICATION_KEY);
            }
            try
            {
                List<Viewer.Ectd.Entity.Submission> removedSequences = new List<Viewer.Ectd.Entity.Submission>();
                var user = _apiLoginService.User;
                var userTimeZone = _apiUserService.GetCurrentTimeZoneUser(user);
                var format = _apiUserService.GetUserDateTimeFormat(user);
                // A refresh compares the DMS with the database, applies additions and deletions,
                // and collects the deleted sequences into removedSequences. Without refresh the
                // stored dossier is read as it is.
                var dossier = isRefresh ?
                    GetDossierWithFullSequence(dossierKey, false, Viewer.Entity.DiscoveryMode.Refresh, removedSequences) :
                    _dossierManager.GetDBEctdApplication(dossierKey, null, false);
                if (dossier == null)
                {
                    return null;
                }
                SequenceManagementResult result = new SequenceManagementResult
                {
                    DossierKey = dossier.DossierKey,
                    DossierName = dossier.Name,
                    RegionName = dossier.Region,
                };
                // removedSequences can be non-empty only after a refresh.
                if (pageNumber == 0)
                {
                    // Deleted sequences are put back into the list so the view can show them with
                    // IsDeleted set and an empty modified-date text.
                    if (removedSequences != null && removedSequences.Count > 0)
                    {
                        foreach (var sequence in removedSequences)
                        {
                            if (!dossier.Submissions.ContainsKey(sequence.SequenceNumber))
                                dossier.Submissions[sequence.SequenceNumber] = sequence;
                        }
                    }
                    // Grouped submissions are hidden, and the rest are ordered by sequence text in
                    // descending order, so "0010" comes before "0009".
                    result.SequenceList = dossier.Submissions?.Values?.Where(s => s.GroupedSubmissionType != GroupedSubmissionType.Grouped).OrderByDescending(s => s.SequenceNumber).Select(s => new SequenceManagementDossierSubmission()
                    {
                        SequenceNumber = s.SequenceNumber,
                        LastModifiedDate = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(s.LastModifiedDate, userTimeZone),
                        LastCachedDate = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(s.LastCachedDate, userTimeZone),
                        Inactive = s.Inactive,
                        SubmissionKey = s.SubmissionKey,
                        IsDeleted = removedSequences.Any(e => e.SequenceNumber == s.SequenceNumber),
                        HasAccess = s.CanAccess,
                        LastModifiedDateFormat = s.LastModifiedDate == DateTime.MinValue || removedSequences.Any(e => e.SequenceNumber == s.SequenceNumber) ? "" : VELTATIA.TRS.Common.Utility.Helper.DateTimeHelper.ConvertDateTimeFromLocalZone2UserZoneString(s.LastModifiedDate, userTimeZone, format),
                        LastCachedDateFormat = s.LastCachedDate == DateTime.MinValue ? "" : VELTATIA.TRS.Common.Utility.Helper.DateTimeHelper.ConvertDateTimeFromLocalZone2UserZoneString(s.LastCachedDate, userTimeZone, format)
                    }).ToList();
                    result.NextPage = 1;
                    return result;
                }
                // The database dossier is loaded once per session pass and kept in the cache.
                // ProcessDiscoverySubmission below writes into this object.
                var newDossier = CacheManager.GetData(CACHE_APPLICATION_KEY) as Viewer.Ectd.Entity.EctdApplication;
                if (newDossier == null)
                {
                    newDossier = _dossierManager.GetDBEctdApplication(dossier.DossierKey, null, false);
                    CacheManager.AddOrUpdate(CACHE_APPLICATION_KEY, newDossier);
                }
                int nextPage = -1;
                // Page p covers submission keys from (p-1) times the page size, in the
                // dictionary's enumeration order. For example, page 2 with size 100 covers keys
                // 100 to 199.
                var totalPages = (int)Math.Ceiling((double)dossier.Submissions.Count / MaxProccesingSubmission);
                var pageSequences = dossier.Submissions.Keys.Skip((pageNumber - 1) * MaxProccesingSubmission).Take(MaxProccesingSubmission).ToList();
                string sequencesForCaching = string.Empty;
                foreach (var seq in pageSequences)
                {
                    Viewer.Ectd.Entity.Submission submission = dossier.Submissions[seq];
                    // Inactive and deleted sequences are not checked against the DMS.
                    if (submission.Inactive || removedSequences.Any(e => e != null && e.SequenceNumber == seq))
                    {
                        continue;
                    }
                    try
                    {
                        var dmsCredential = CreateDmsCredential();
                        var dmsBackboneFile = DmsAccessUtil.GetFile(submission.SubmissionPath + "\\" + submission.IchBackboneFilePath, dmsCredential);
                        var lastModifiedDate = JobDossierManager.GetSubmissionLastModifiedDate(dossier, dmsBackboneFile);
                        // A backbone modified after the last caching marks the sequence for
                        // caching and rediscovery. A DMS error for one sequence is logged and the
                        // loop moves on to the next.
                        if (lastModifiedDate > submission.LastCachedDate)
                        {
                            sequencesForCaching += (string.IsNullOrEmpty(sequencesForCaching) ? "" : ",") + seq;

                            _log.Info($"Submission {seq} LastModifiedDate changed: {submission.LastModifiedDate} -> {lastModifiedDate}");
                            var discoveryResult = new List<ManualDicoveryEctdResult>();

                            var job = BusinessLogger.CreateCachingJob(dossier, MachineName,
                                        _jobTypes[dossier.ArchiveType], true);
                            BusinessLogger.AddCachingJob(job);

                            submission.LastModifiedDate = lastModifiedDate;

                            // Each changed sequence gets its own caching job. The separate update
                            // log from AddLogDiscoveryForUpdate is written only when the discovery
                            // changed the stored submission.
                            if (this.ProcessDiscoverySubmission(submission, newDossier, discoveryResult, job) != DiscoerySubmisionResult.NOTUPATED)
                            {
                                this.AddLogDiscoveryForUpdate(dossier, submission);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Failed to get LastModifiedDate for submission " + seq, ex);
                    }
                }

                // The changed sequences of this page are passed as one comma-separated list, for
                // example "0001,0004".
                if (sequencesForCaching.Length > 0)
                {
                    CacheDossier(dossierKey, sequencesForCaching, userTimeZone);
                }

                // With 3 pages, pages 1 and 2 return the next page number and page 3 returns -1.
                if (pageNumber < totalPages)
                {
                    nextPage = pageNumber + 1;
                }

                if (removedSequences != null && removedSequences.Count > 0)
                {
                    foreach (var sequence in removedSequences)
                    {
                        if (!newDossier.Submissions.ContainsKey(sequence.SequenceNumber))
                            newDossier.Submissions[sequence.SequenceNumber] = sequence;
                    }
                }
                // Unlike page 0, this list is not sorted and comes from the cached dossier.
                result.SequenceList = newDossier.Submissions.Values.Where(sub => sub.GroupedSubmissionType != GroupedSubmissionType.Grouped).Select(
                    sub => new SequenceManagementDossierSubmission()
                    {
                        SequenceNumber = sub.SequenceNumber,
                        LastModifiedDate = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(sub.LastModifiedDate, userTimeZone),
                        LastCachedDate = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(sub.LastCachedDate, userTimeZone),
                        Inactive = sub.Inactive,
                        SubmissionKey = sub.SubmissionKey,
                        IsDeleted = removedSequences != null && removedSequences.Any(e => e != null && e.SequenceNumber == sub.SequenceNumber),
                        HasAccess = sub.CanAccess,
                        LastModifiedDateFormat = sub.LastModifiedDate == DateTime.MinValue || removedSequences.Any(e => e.SequenceNumber == sub.SequenceNumber) ? "" : VELTATIA.TRS.Common.Utility.Helper.DateTimeHelper.ConvertDateTimeFromLocalZone2UserZoneString(sub.LastModifiedDate, userTimeZone, format),
                        LastCachedDateFormat = sub.LastCachedDate == DateTime.MinValue ? "" : VELTATIA.TRS.Common.Utility.Helper.DateTimeHelper.ConvertDateTimeFromLocalZone2UserZoneString(sub.LastCachedDate, userTimeZone, format)
                    }).ToList();
                result.NextPage = nextPage;
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("GetSequenceManagementInfo failed:", ex);
                return null;
            }
        }
        /// <summary>
        /// Brings a database dossier in line with the DMS. Sequences found only in the DMS are
        /// built, validated, inserted and cached. Sequences found only in the database are
        /// collected into removedSequences and, in Refresh mode, deleted. It returns the updated
        /// dbDossier, or null when its hierarchical DMS folder is missing or has no child folders.
        /// </summary>
        public Viewer.Ectd.Entity.EctdApplication GetDossierWithFullSequence(Viewer.Ectd.Entity.EctdApplication dbDossier, bool isUseCache = false,
            Viewer.Entity.DiscoveryMode discoveryMode = default, List<Viewer.Ectd.Entity.Submission> removedSequences = null)
        {
            Viewer.Ectd.Entity.EctdApplication newDossier = null;
            // Sequence comparisons ignore case in both directions, because both sets are built
            // with StringComparer.OrdinalIgnoreCase.
            var dbSequences = new HashSet<string>(dbDossier.Submissions.Values.Select(x => x.SequenceNumber), StringComparer.OrdinalIgnoreCase);
            HashSet<string> dmsSequences = new HashSet<string>();

            // Hierarchical repositories list the sequence folders directly under the dossier
            // folder. Non-hierarchical ones read the whole dossier through the job dossier
            // manager.
            if (dbDossier.Repository.NonHierarchyStructure == null || !dbDossier.Repository.NonHierarchyStructure.Value)
            {
                var dmsDossier = DmsAccessUtil.GetInformationDmsFolder(dbDossier.ArchiveLocation, DmsCredential);
                if (dmsDossier == null)
                {
                    return null;
                }
                var dmsFolders = dmsDossier.ChildFolders;
                if (dmsFolders == null || dmsFolders.Count == 0)
                {
                    return null;
                }
                // Only folders whose names are all digits count as sequences. "0003" matches,
                // while "0003-old" and "Working" do not.
                var filteredFolders = dmsFolders.FindAll(s => RegularExpressionMatch("^\\d+$", s.Name));
                dmsSequences = new HashSet<string>(filteredFolders.Select(f => f.Name), StringComparer.OrdinalIgnoreCase);
                var addedSequences = GetAddedSequences(dbSubmissions: dbSequences, dmsSubmissions: dmsSequences);
                if (addedSequences != null && addedSequences.Count > 0)
                {
                    var addedFolders = filteredFolders.FindAll(f => addedSequences.Contains(f.Name));
                    // Only the added folders are filled into a clone of the database dossier, so
                    // newDossier carries just the new sequences while keeping the dossier's other
                    // values.
                    newDossier = Util.CloneObject(dbDossier) as Viewer.Ectd.Entity.EctdApplication;
                    JobDossierManager.FillArchivedSubmisionInfo(newDossier, addedFolders, discoveryMode, dbDossier);
                }
            }
            else
            {
                // The DMS read returns every sequence, so the dictionary is cut down below to the
                // added ones. A null read leaves dmsSequences empty.
                var dossier = JobDossierManager.GetNonHierarchyArchivedDossierInformation(dbDossier.DossierKey, dbDossier.Name, dbDossier.Repository);
                newDossier = dossier as Viewer.Ectd.Entity.EctdApplication;
                dmsSequences = new HashSet<string>(newDossier?.Submissions?.Values?.Select(x => x.SequenceNumber) ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);

                var addedSequences = GetAddedSequences(dbSubmissions: dbSequences, dmsSubmissions: dmsSequences);
                if (addedSequences != null && addedSequences.Count > 0)
                {
                    // For example, with the database holding {0000,0001} and the DMS
                    // {0000,0001,0002}, only 0002 remains in newDossier. When nothing was added,
                    // the full list stays in newDossier.
                    foreach (var kvp in newDossier.Submissions.Where(kvp => !addedSequences.Contains(kvp.Key, StringComparer.OrdinalIgnoreCase)).ToList())
                    {
                        newDossier.Submissions.Remove(kvp.Key);
                    }
                }
            }

            // Grouped submissions are never treated as deleted, because GetDeletedSequences
            // excludes them.
            var deletedSequences = GetDeletedSequences(dbDossier.Submissions, dmsSequences);
            if (deletedSequences != null && deletedSequences.Count > 0)
            {
                foreach (var sequence in deletedSequences)
                {
                    string path = sequence.SubmissionPath + "\\" + sequence.IchBackboneFilePath;
                    if (removedSequences != null)
                    {
                        removedSequences.Add(sequence);
                    }
                    // Actual deletion happens only in Refresh mode, and only when the sequence's
                    // backbone path is not marked inactive. Other modes just report the sequence
                    // through removedSequences.
                    if (!JobDossierManager.IsInactiveDossierOrSequence(dbDossier.Repository, path) && discoveryMode == Viewer.Entity.DiscoveryMode.Refresh)
                    {
                        var submission = dbDossier.Submissions[sequence.SequenceNumber];
                        submission = GetEctdManagerBusiness(dbDossier.Region, dbDossier.DossierType).BuildSubmission(submission, dbDossier);
                        // A Primary grouped submission also removes its non-primary partner from
                        // that partner's own dossier.
                        if (submission.GroupedSubmissionType == GroupedSubmissionType.Primary)
                        {
                            var nonPrimarySubmission = (submission as IGroupSubmission).NonPrimarySubmission;
                            if (nonPrimarySubmission != null)
                            {
                                var groupedDossier = _dossierManager.GetEctdApplicationWihSubmissions(nonPrimarySubmission.DossierKey, false);
                                JobDossierManager.DeleteSubmission(nonPrimarySubmission, groupedDossier, _jobTypes[dbDossier.ArchiveType], true);
                            }
                        }
                        JobDossierManager.DeleteSubmission(submission, dbDossier, _jobTypes[dbDossier.ArchiveType], true);
                        dbDossier.Submissions.Remove(sequence.SequenceNumber);
                    }
                }
            }

            // All new sequences share one caching job, which is marked Successful after each
            // sequence that is written.
            if (newDossier != null && newDossier.Submissions != null && newDossier.Submissions.Count > 0)
            {
                var job = BusinessLogger.CreateCachingJob(newDossier, MachineName,
                           _jobTypes[dbDossier.ArchiveType], true);
                BusinessLogger.AddCachingJob(job);
                var result = new List<ManualDicoveryEctdResult>();

                List<Viewer.Ectd.Entity.Submission> submissions = newDossier.Submissions.Values.ToList();
                List<string> notification = new List<string>();
                foreach (var sub in submissions)
                {
                    // A sequence's own type wins over the dossier's type, so a mixed dossier
                    // builds each sequence with the matching region manager.
                    string dossierType = !string.IsNullOrEmpty(sub.DossierType) ? sub.DossierType : newDossier.DossierType;

                    var submission = GetEctdManagerBusiness(newDossier.Region, dossierType).BuildSubmission(sub, newDossier);

                    sub.DossierKey = dbDossier.DossierKey;

                    string path = submission.SubmissionPath + "\\" + submission.IchBackboneFilePath;
                    // Sequences under an inactive path are dropped from newDossier, so they are
                    // neither written nor cached.
                    if (JobDossierManager.IsInactiveDossierOrSequence(dbDossier.Repository, path))
                    {
                        newDossier.Submissions.Remove(sub.SequenceNumber);
                        continue;
                    }

                    // A written sequence is added to both dossiers, so the returned dossier and
                    // the caching pass both see it.
                    if (this.ProcessDiscoverySubmission(submission, dbDossier, result, job) != DiscoerySubmisionResult.NOTUPATED)
                    {
                        BusinessLogger.UpdateCachingJob(job.Id, Viewer.Entity.JobStatus.Successful);
                        LogManualDiscoverySuccessful(dbDossier.Name, dbDossier.Repository.ArchiveName);
                        dbDossier.Submissions[sub.SequenceNumber] = submission;
                        if (!string.IsNullOrWhiteSpace(sub.SequenceNumber))
                        {
                            notification.Add(sub.SequenceNumber);
                        }
                        newDossier.Submissions[sub.SequenceNumber] = submission;
                    }
                }
                // Written sequences trigger one notification for the dossier. An empty list is
                // ignored by the enqueue method.
                EnqueueNewSubmissionDossierNotification(dbDossier, notification);

                if (newDossier.Submissions != null && newDossier.Submissions.Count > 0)
                {
                    // Only the new sequences are cached, and only if any remain after the inactive
                    // filter.
                    this.ProcessCachingDossier(newDossier);
                }
            }
       
            // The database dossier is returned even when no sequences were added or removed.
            return dbDossier;
        }

        /// <summary>
        /// Queues one pending notification about new sequences to the group configured in
        /// task-management settings. Any failure is logged and never thrown.
        /// </summary>
        private void EnqueueNewSubmissionDossierNotification(Viewer.Ectd.Entity.EctdApplication dossier, IEnumerable<string> sequenceNumbers)
        {
            // For example, [" 0002", "0001", "0002", ""] becomes ["0001", "0002"]: blank entries
            // are dropped, the rest trimmed, duplicates removed ignoring case, and the result
            // sorted.
            var normalizedSequenceNumbers = (sequenceNumbers ?? Enumerable.Empty<string>())
                .Where(sequence => !string.IsNullOrWhiteSpace(sequence))
                .Select(sequence => sequence.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(sequence => sequence)
                .ToList();

            // Nothing is queued for a null or unsaved dossier, or when no sequences remain after
            // normalising.
            if (dossier == null || dossier.DossierKey <= 0 || normalizedSequenceNumbers.Count == 0)
            {
                return;
            }

            try
            {
                // The setting must parse as a positive group key. Otherwise only a warning is
                // logged.
                if (!long.TryParse(new AutoAssignmentRuleBusiness().GetConfigsByKeyName("VELTATIA.TaskManagement.Notification.NewSequenceGroup")?.ConfigValue, out long recipientGroupKey) || recipientGroupKey <= 0)
                {
                    _log.Warn("Skip new submission notification because VELTATIA.TaskManagement.Notification.NewSequenceGroup is missing or invalid.");
                    return;
                }

                var dataContext = new TaskAlertTemplateContext
                {
                    DossierName = dossier.Name,
                    NewSubmissionCount = normalizedSequenceNumbers.Count.ToString(),
                    SequenceList = string.Join(Environment.NewLine, normalizedSequenceNumbers),
                    DossierUrl = BuildDossierUrl(dossier)
                };

                // The recipient is written as "group:" followed by the key. DedupKey combines the
                // dossier key and the sorted sequences, for example
                // "NewSubmissionDossier:12:0001,0002", so the same set for the same dossier gives
                // the same key.
                var queueItem = new TaskNotificationQueueItem
                {
                    EventType = TaskNotificationEventType.NewSubmissionDossier,
                    NotificationType = TaskNotificationType.Notification,
                    TaskId = dossier.DossierKey,
                    RecipientUserName = $"group:{recipientGroupKey}",
                    Message = TaskAlertTemplateService.Instance.Render("noti-new-submission-dossier", dataContext),
                    ExecuteAt = DateTime.Now,
                    Status = TaskNotificationQueueStatus.Pending,
                    AttemptCount = 0,
                    DedupKey = $"NewSubmissionDossier:{dossier.DossierKey}:{string.Join(",", normalizedSequenceNumbers)}",
                    CreatedBy = AgentUser?.Name ?? Environment.MachineName,
                    UpdatedBy = AgentUser?.Name ?? Environment.MachineName
                };

                DI.DIContainerAccess.Instance.Resolve<Viewer.Dossier.Service.Contract.IDossierService>().UpsertTaskNotificationQueue(queueItem);
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to enqueue new submission notification for dossier {dossier.DossierKey}.", ex);
            }
        }

        /// <summary>
        /// Returns false when there is no dossier or no sequence number, and true when the dossier
        /// has no submission dictionary.
        /// </summary>
        private static bool IsNewSubmission(Viewer.Ectd.Entity.EctdApplication dossier, string sequenceNumber)
        {
            if (dossier == null || string.IsNullOrWhiteSpace(sequenceNumber))
            {
                return false;
            }

            if (dossier.Submissions == null)
            {
                return true;
            }

            return !dossier.Submissions.ContainsKey(sequenceNumber);
        }

        /// <summary>
        /// Builds a sign-in link that returns to the viewer outline for this dossier. The dossier
        /// key, name and, for archived dossiers, an archive-type marker are serialised to JSON,
        /// RSA-encrypted with the configured public key, and URL-encoded into the Info parameter.
        /// It returns an empty string without a dossier or without a current request.
        /// </summary>
        private string BuildDossierUrl(Viewer.Ectd.Entity.EctdApplication dossier)
        {
            if (dossier == null)
            {
                return string.Empty;
            }

            var baseUrl = GetCurrentRequestHost();
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                return string.Empty;
            }

            CryptographyProvider cryptographyProvider = CryptographyProvider.InitializeFactories();
            string publicKey = System.Configuration.ConfigurationManager.AppSettings["Cryptography:PublicKey"];
            // The archive-type entry is null for every stage except Archived.
            var obj = new Dictionary<string, object>
            {
                ["dossierKey"] = dossier.DossierKey,
                ["dossierName"] = dossier.Name,
                ["dossierArchiveType"] = dossier.Stage == DossierStage.Archived ? "ectdExpress" : null
            };

            string info = System.Text.Json.JsonSerializer.Serialize(obj);

            // The encrypted value is placed after the base URL and the fixed return path.
            IEncodeString result = cryptographyProvider.ExecuteCreation(CryptographyAlgorithm.RSA, info, false, publicKey);
            return baseUrl + "signin?returnUrl=viewer/outline?Info=" + Util.UrlEncode(result.EncryptValue);
        }

        /// <summary>
        /// Builds the base URL of the current request, including any path base, always ending with
        /// one "/". It returns an empty string outside a request.
        /// </summary>
        private string GetCurrentRequestHost()
        {
            var request = _httpContextAccessor?.HttpContext?.Request;
            if (request == null)
            {
                return string.Empty;
            }

            string pathBase = request.PathBase.HasValue ? request.PathBase.Value.TrimEnd('/') : string.Empty;
            return $"{request.Scheme}://{request.Host}{pathBase}/";
        }

        /// <summary>
        /// Loads the database dossier by key and synchronises it with the DMS through the entity
        /// overload. When isUseCache is true, the result is read from and stored in the session
        /// cache.
        /// </summary>
        public Viewer.Ectd.Entity.EctdApplication GetDossierWithFullSequence(long dossierKey, bool isUseCache = false,
            Viewer.Entity.DiscoveryMode discoveryMode = default, List<Viewer.Ectd.Entity.Submission> removedSequences = null)
        {
            var CACHE_DMS_DOSSIER_WITH_FULL_SEQUENCE = $"{LoginSection}_DossierWithFullSequenceInDMS_{dossierKey}";
            Viewer.Ectd.Entity.EctdApplication newDossier = null;
            // A cached result returns at once, so no DMS comparison runs and removedSequences is
            // not filled.
            if (isUseCache)
            {
                newDossier = CacheManager.GetData(CACHE_DMS_DOSSIER_WITH_FULL_SEQUENCE) as Viewer.Ectd.Entity.EctdApplication;
                if (newDossier != null)
                {
                    return newDossier;
                }
            }
            var dbDossier = _dossierManager.GetDBEctdApplication(dossierKey, null, false);
            var res = GetDossierWithFullSequence(dbDossier, isUseCache, discoveryMode, removedSequences);
            // Only results computed from a database dossier that exists are cached.
            if (isUseCache && dbDossier != null)
            {
                CacheManager.AddOrUpdate(CACHE_DMS_DOSSIER_WITH_FULL_SEQUENCE, res);
            }
            return res;
        }

        /// <summary>
        /// Returns stored, non-grouped submissions whose sequence is not among the DMS sequences,
        /// using the set's own comparer.
        /// </summary>
        private List<Viewer.Ectd.Entity.Submission> GetDeletedSequences(Dictionary<string, Viewer.Ectd.Entity.Submission> dbSubmissions, HashSet<string> dmsSubmissions)
        {
            return dbSubmissions.Values
                .Where(sub => sub.GroupedSubmissionType != GroupedSubmissionType.Grouped && !dmsSubmissions.Contains(sub.SequenceNumber))
                .ToList();
        }
        /// <summary>
        /// Returns the DMS sequences missing from the database set. For example, a database set of
        /// {0000,0001} and DMS sequences {0000,0001,0002} give [0002].
        /// </summary>
        private List<string> GetAddedSequences(HashSet<string> dbSubmissions, HashSet<string> dmsSubmissions)
        {
            List<string> addedSequences = new List<string>();
            foreach (var sub in dmsSubmissions)
            {
                if (!dbSubmissions.Contains(sub))
                {
                    addedSequences.Add(sub);
                }
            }
            return addedSequences;
        }

        /// <summary>
        /// Drives the paged dossier management list for one repository. Without refresh it returns
        /// the dossiers already in the database if there are any. Otherwise it runs the
        /// repository's discovery agent over one page of DMS dossier folders not yet in the
        /// database, and after the last page it deletes database dossiers whose folders are gone.
        /// It returns the database list as it then stands, or null for cancellation, invalid input,
        /// unknown repository types or errors.
        /// </summary>
        public DossierManagementResult GetDossierListForDossierManagement(CancellationToken cancellationToken,
            int repositoryKey, string timeZone, int pageNumber = 0, bool isRefresh = false)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            if (repositoryKey <= 0 || pageNumber < 0)
            {
                return null;
            }

            try
            {
                var dbRepo = GetRepositorySettingsBusiness().GetArchiveRepository(repositoryKey);

                if (dbRepo == null)
                {
                    return null;
                }
                var archiveType = dbRepo.ArchiveType;

                // The repository's ArchiveType picks the discovery agent. Types missing from
                // DiscoveryDmsAgent return null.
                if (!DiscoveryDmsAgent.TryGetValue(archiveType, out var agentName))
                {
                    return null;
                }

                // Both keys are per session and repository. The inserted-dossier key holds the DMS
                // folders still to be discovered across pages.
                var CACHE_DMS_DOSSIER_POSTFIX_KEY = $"{LoginSection}_AllDmsDossierInRepository_{repositoryKey}";
                var CACHE_DMS_POSTFIX_KEY = $"{LoginSection}_InsertedDmsDossierInRepository_{repositoryKey}";

                var dossierResult = new DossierManagementResult()
                {
                    Dossiers = new List<DossierManagementItem>(),
                    NextPage = -1
                };

                // A non-refresh call starts a new pass by clearing both cache entries.
                if (!isRefresh)
                {
                    CacheManager.RemoveData(CACHE_DMS_DOSSIER_POSTFIX_KEY);
                    CacheManager.RemoveData(CACHE_DMS_POSTFIX_KEY);
                    var dbDossiers = JobDossierManager.GetArchivedDossierListFromDB(dbRepo)?.Select(e => e.Value)?.ToList();

                    dossierResult.NextPage = 1; // for db

                    dossierResult.Dossiers = ConvertToDossierManagementItem(dbDossiers, timeZone);
                    if (dossierResult.Dossiers != null && dossierResult.Dossiers.Count > 0) //for db
                    {
                        dossierResult.NextPage = -1;
                        return dossierResult;
                    }

                    // When the database has no dossiers yet, the method falls through to discovery
                    // with pageNumber set to -1.
                    pageNumber = -1;
                }


                var discoverAgent = DI.DIContainerAccess.Instance.Resolve<Viewer.Agents.Interface.IAgent>(agentName, new List<object> { _jobSettings }) as IDiscoveryAgent;

                int nextPage = -1;

                if (discoverAgent != null)
                {
                    // A non-hierarchical TortenexVault repository is processed by the agent in one
                    // call, so there is no paging and NextPage stays -1.
                    if (archiveType == "TortenexVault" && dbRepo.NonHierarchyStructure != null && dbRepo.NonHierarchyStructure.Value)
                    {
                        discoverAgent.ProcesssArchiveDossier(dbRepo, DmsCredential);
                    }
                    else
                    {
                        DmsFolder dossierFolder = DmsAccessUtil.GetInformationDmsFolder(dbRepo.ArchivePath, DmsCredential);
                        var dmsDossiers = dossierFolder?.ChildFolders;
                        // A repository folder with no child folders returns the result as it
                        // stands, without reading the database list.
                        if (dmsDossiers == null || dmsDossiers.Count == 0)
                        {
                            return dossierResult;
                        }

                        // Filter with db
                        var dmsDossiersFilteredDb = CacheManager.GetData(CACHE_DMS_POSTFIX_KEY) as List<DmsFolder>;
                        // The folders not yet in the database are computed once per pass and
                        // cached. If discovery adds dossiers to the database, recomputing on each
                        // page would shrink the list and move the page offsets; the cached list
                        // keeps them stable. Name matching here is case-sensitive.
                        if (dmsDossiersFilteredDb == null || dmsDossiersFilteredDb.Count == 0)
                        {
                            var dbDossier = JobDossierManager.GetArchivedDossierListFromDB(dbRepo)?.Select(e => e.Value)?.ToList();
                            if (dbDossier != null && dbDossier.Count > 0)
                            {
                                HashSet<string> dbNames = new HashSet<string>(dbDossier.Select(a => a.Name));
                                dmsDossiersFilteredDb = dmsDossiers.Where(e => !dbNames.Contains(e.Name)).ToList();
                            }
                            else
                            {
                                dmsDossiersFilteredDb = dmsDossiers;
                            }
                            CacheManager.AddOrUpdate(CACHE_DMS_POSTFIX_KEY, dmsDossiersFilteredDb);
                        }
                        // Page p discovers folders from (p-1) times the page size. For example,
                        // 230 folders with size 100 give 3 pages, and page 3 discovers the last
                        // 30.
                        int totalPages = (int)Math.Ceiling((double)dmsDossiersFilteredDb.Count / MaxProccesingSubmission);

                        foreach (var dossierDmsFolder in dmsDossiersFilteredDb.Skip((pageNumber - 1) * MaxProccesingSubmission).Take(MaxProccesingSubmission).ToList())
                        {
                            discoverAgent.DiscoverArchiveDossier(dbRepo, DmsCredential, dossierDmsFolder);
                        }
                        if (pageNumber < totalPages)
                        {
                            nextPage = pageNumber + 1;
                        }
                        // The deletion sweep runs only once, after the last page. Active database
                        // dossiers whose names are not among the DMS folders (ignoring case) are
                        // checked, and those whose archive folder is missing or empty are deleted.
                        if (nextPage == -1)
                        {
                            List<Viewer.Entity.DossierView.Dossier> notInDmsDossierList = new List<Viewer.Entity.DossierView.Dossier>();
                            var dbDossierMap = JobDossierManager.GetArchivedDossierListFromDB(dbRepo);

                            notInDmsDossierList = dbDossierMap?.Select(e => e.Value)?.ToList()?.Where(e => !dmsDossiers.Any(d => d.Name.Equals(e.Name, StringComparison.OrdinalIgnoreCase))).ToList();
                            if (notInDmsDossierList.Count > 0)
                            {
                                notInDmsDossierList = notInDmsDossierList.Where(e => !e.Inactive).ToList();
                                foreach (var dossier in notInDmsDossierList)
                                {
                                    DmsFolder dmsFolder = DmsAccessUtil.GetInformationDmsFolder(dossier.ArchiveLocation, DmsCredential);
                                    if (dmsFolder == null || dmsFolder.ChildFolders == null || dmsFolder.ChildFolders.Count == 0)
                                    {
                                        ProcessDeleteDossier(dossier);
                                    }
                                }
                            }
                        }
                    }
                }
                // The returned list is read again after discovery and deletion, so it reflects
                // what this page changed.
                var dbDossiers1 = JobDossierManager.GetArchivedDossierListFromDB(dbRepo)?.Select(e => e.Value)?.ToList();

                dossierResult.NextPage = nextPage;
                dossierResult.Dossiers = ConvertToDossierManagementItem(dbDossiers1, timeZone);
                return dossierResult;
            }
            catch (Exception ex)
            {
                _log.Error("GetDossierListForDossierManagement failed:", ex);
                return null;
            }
        }

        /// <summary>
        /// Converts database dossiers into list items the current user is licensed to see, with
        /// access rights and the last caching date in the given time zone. A null LastCachingDate
        /// stays null.
        /// </summary>
        private List<DossierManagementItem> ConvertToDossierManagementItem(List<Viewer.Entity.DossierView.Dossier> dossiers, string timeZone)
        {
            var accesses = GrantedBusiness.GetUserGrantedAccess(CurrentUser.ID, RepositoryAccessObjectType, true);
            bool eStarPrivilege = DI.DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eStar");
            bool eCopyPrivilege = DI.DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator.UserPrivilegeBusiness>().CheckFeatureLicenseOfUser("eCopy");
            var result = new List<DossierManagementItem>();
            if (dossiers == null || dossiers.Count == 0)
            {
                return result;
            }

            // Non-eCTD dossiers with subtype eStar or eCopy (ignoring case) depend on the user's
            // feature license for that product. Every other dossier goes through HasLicense.
            result = dossiers.Where(x =>
                    x.DossierType == "Non-eCTD" && x.Subtype.Equals("eStar", StringComparison.OrdinalIgnoreCase) ? eStarPrivilege :
                    x.DossierType == "Non-eCTD" && x.Subtype.Equals("eCopy", StringComparison.OrdinalIgnoreCase) ? eCopyPrivilege :
                    HasLicense(x))
                .Select(
                dossier => new DossierManagementItem()
                {
                    DossierKey = dossier.DossierKey,
                    Name = dossier.Name,
                    Region = dossier.Region,
                    DossierType = dossier.DossierType,
                    LastCachingDate = dossier.LastCachingDate == null ? dossier.LastCachingDate : DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone((DateTime)dossier.LastCachingDate, timeZone),
                    Inactive = dossier.Inactive,
                    HasAccess = GrantedBusiness.HasAccessRight(accesses, CurrentUser.ID, dossier, Viewer.Entity.ObjectType.Repository, true),
                    SequenceCount = dossier.SequenceCount
                }).ToList();
            return result;
        }

        /// <summary>
        /// Decides license support by dossier type. Non-eCTD is checked by subtype. EAEU and eCTD
        /// are checked by region. eCTD4 is checked by the type and region joined, for example
        /// "eCTD4" followed by the region. Any other type is unlicensed.
        /// </summary>
        private bool HasLicense(Viewer.Entity.DossierView.Dossier dossier)
        {
            if (dossier.DossierType == "Non-eCTD" && _licenseBusiness.IsSupportNonEctd(dossier.Subtype))
            {
                return true;
            }
            if ((dossier.DossierType == "EAEU" || dossier.DossierType == "eCTD") && _licenseBusiness.GetDtdSupport(dossier.Region))
            {
                return true;
            }
            if (dossier.DossierType == "eCTD4" && _licenseBusiness.GetDtdSupport(dossier.DossierType + dossier.Region))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets or clears the inactive flag on dossiers of one repository in pages of
        /// MaxProccesingSubmission, writing an audit entry per page. It returns false for
        /// cancellation, an empty list or an unknown repository.
        /// </summary>
        public bool UpdateInactiveDossier(int repositoryKey, List<DossierManagementInactive> dossierUpdates, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }
            if (dossierUpdates == null || dossierUpdates?.Count == 0)
            {
                return false;
            }
            var dbRepo = this.GetRepositorySettingsBusiness().GetArchiveRepository(repositoryKey);
            if (dbRepo == null)
            {
                return false;
            }
            bool updateInactive = false;
            bool updateActive = false;
            int totalPages = (int)Math.Ceiling((double)dossierUpdates.Count / MaxProccesingSubmission);
            for (int currentPage = 1; currentPage <= totalPages; currentPage++)
            {
                var pagedItems = dossierUpdates.Skip((currentPage - 1) * MaxProccesingSubmission).Take(MaxProccesingSubmission).ToList();
                if (pagedItems == null || pagedItems.Count == 0)
                {
                    break;
                }
                var dossierUpdatesInactive = pagedItems.Where(x => x.Inactive).Select(s => s.DossierKey).ToList();
                if (dossierUpdatesInactive?.Count > 0)
                {
                    try
                    {
                        updateInactive = GetDossierManagerBusiness().UpdateInactiveDossier(dossierUpdatesInactive, 1) >= 0;
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Cannot update dossier list to Inactive:", ex);
                    }
                }
                var dossierUpdatesActive = pagedItems.Where(x => !x.Inactive).Select(s => s.DossierKey).ToList();
                if (dossierUpdatesActive?.Count > 0)
                {
                    try
                    {
                        updateActive = GetDossierManagerBusiness().UpdateInactiveDossier(dossierUpdatesActive, 0) >= 0;
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Cannot update dossier list to Active:", ex);
                    }
                }
                // As in UpdateInactiveSubmission, the flags carry over between pages. The audit
                // lists dossier names under the repository's archive path.
                if (updateInactive || updateActive)
                {
                    var inactive = pagedItems.Where(x => x.Inactive).Select(s => s.DossierName).ToList();
                    DI.DIContainerAccess.Instance.ResolveFunc<Viewer.AuditTrail.Service.Contract.IAuditTrailService, string>(e => e.GetConfiguration("dossier-open"));
                    string description = string.Format("dossier.management.inactive.without.active");
                    string parameters = $"{dbRepo.ArchivePath}[_Spt_]{string.Join(",", inactive)}";

                    var active = pagedItems.Where(x => !x.Inactive).Select(s => s.DossierName).ToList();
                    if(active != null && active.Count > 0)
                    {
                        description = string.Format("dossier.management.inactive.with.active");
                        parameters = $"{dbRepo.ArchivePath}[_Spt_]{string.Join(",", inactive)}[_Spt_]{string.Join(",", active)}";
                    }    

                    var audit = new Viewer.AuditTrail.Entity.AuditTrailEntity()
                    {
                        ActionType = Viewer.Entity.ActionType.FLAG,
                        AuditDateTime = DateTime.Now,
                        Description = description,
                        ObjectType = Viewer.Entity.ObjectType.Repository,
                        UserName = CurrentUser.FullName,
                        Parameters = parameters
                    };
                    DI.DIContainerAccess.Instance.ResolveFunc<Viewer.AuditTrail.Service.Contract.IAuditTrailService, int>(e => e.Add(audit));

                }
            }
            if (updateInactive || updateActive)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the current backbone modification date for each requested sequence from the DMS.
        /// Dates are formatted in the user's time zone and format, and an error code is set when a
        /// mixed dossier's sequence is unlicensed. Sequences whose folder or backbone file cannot
        /// be found are left out, and an exception ends the loop and returns what was gathered so
        /// far.
        /// </summary>
        public List<SubmissionLastModifiedDateModel> GetSubmissionLastModifiedDate(SubmissionLastModifiedDateRequest model, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }
            var result = new List<SubmissionLastModifiedDateModel>();
            if (model == null || model.Repository == null || model.Items == null || model.Items.Count == 0)
            {
                return result;
            }
            try
            {
                var user = _apiLoginService.User;
                var userTimeZone = _apiUserService.GetCurrentTimeZoneUser(user);
                var format = _apiUserService.GetUserDateTimeFormat(user);
                var repository = model.Repository;
                var archiveRepository = new ArchiveRepository()
                {
                    ArchiveName = repository.ArchiveName,
                    SearchingLevel = repository.SearchingLevel,
                    Key = repository.Key,
                    ArchivePath = repository.ArchivePath,
                    ArchiveType = repository.ArchiveType
                };
                var dmsEctdApplication = new Viewer.Ectd.Entity.EctdApplication
                {
                    IsFirstDoc = DmsAccessUtil.IsFirstDocDossier(archiveRepository)
                };
                foreach (var sub in model.Items)
                {
                    int errorCode = 0;
                    string filePath = $"{model.DossierPath.TrimEnd('\\')}\\{sub.SequenceNumber}\\{sub.IndexPath}";

                    // For non-EAEU dossiers the sequence folder decides the index file and the
                    // region. eCTD sequences use the eCTD region lookup and all others the eCTD4
                    // one.
                    if (model.DossierType != "EAEU")
                    {
                        var dmsFolderSequence = DmsAccessUtil.GetInformationDmsFolder($"{model.DossierPath.TrimEnd('\\')}\\{sub.SequenceNumber}", DmsCredential);
                        if (dmsFolderSequence == null)
                        {
                            continue;
                        }
                        string dossierType = JobDossierManager.GetDossierType(dmsFolderSequence);

                        sub.IndexPath = dossierType == "eCTD" ? "index.xml" : "submissionunit.xml";
                        filePath = $"{model.DossierPath.TrimEnd('\\')}\\{sub.SequenceNumber}\\{sub.IndexPath}";

                        var region = dossierType == "eCTD" ? JobDossierManager.GetEctdRegion(dmsFolderSequence) : JobDossierManager.GetEctd4Region(dmsFolderSequence);
                        if (!string.IsNullOrEmpty(region))
                        {
                            // A licensed type and region combination keeps error code 0. Otherwise
                            // the sequence is marked Unlicensed_Mix_Dossier (9) but is still
                            // returned.
                            errorCode = _licenseBusiness.CheckLicenseMixDossier(dossierType, region) ? 0 : Unlicensed_Mix_Dossier;
                        }
                    }
                    DmsFile dmsBackboneFile = null;
                    // Non-hierarchical repositories locate the backbone by its object id as well
                    // as by path.
                    if (repository.IsNonHeriachy)
                    {
                        dmsBackboneFile = DmsAccessUtil.GetFile(filePath, DmsCredential, sub.IndexObjectId);
                    }
                    else
                    {
                        dmsBackboneFile = DmsAccessUtil.GetFile(filePath, DmsCredential);
                    }

                    // GetSubmissionLastModifiedDate here receives an application that only carries
                    // IsFirstDoc. DateTime.MinValue gives an empty formatted date.
                    if (dmsBackboneFile != null)
                    {
                        var lastModifiedDate = JobDossierManager.GetSubmissionLastModifiedDate(dmsEctdApplication, dmsBackboneFile);
                        result.Add(new SubmissionLastModifiedDateModel
                        {
                            ErrorCode = errorCode,
                            SequenceNumber = sub.SequenceNumber,
                            LastModifiedDate = lastModifiedDate,
                            LastModifiedDateFormat = lastModifiedDate == DateTime.MinValue ? "" : VELTATIA.TRS.Common.Utility.Helper.DateTimeHelper.ConvertDateTimeFromLocalZone2UserZoneString(lastModifiedDate, userTimeZone, format),
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("GetSubmissionLastModifiedDate failed:", ex);
            }
            return result;
        }


        /// <summary>
        /// Removes a dossier that has disappeared from the DMS under one caching job. All its
        /// submissions are deleted first, then the dossier itself through the agent deletion, and
        /// then the job is marked Successful.
        /// </summary>
        private void ProcessDeleteDossier(VELTATIA.TRS.Viewer.Entity.DossierView.Dossier dossier)
        {
            var job = BusinessLogger.CreateCachingJob(dossier, MachineName, Viewer.Entity.JobType.None, true);
            BusinessLogger.AddCachingJob(job);

            JobDossierManager.DeleteAllSubmissions(dossier.Repository, dossier.Name, Viewer.Entity.JobType.None);

            JobDossierManager.DeleteDossierByAgent(dossier, job.Id);

            BusinessLogger.UpdateCachingJob(job.Id, Viewer.Entity.JobStatus.Successful);
        }
        /// <summary>
        /// Records a completed "Update" log for one submission under a job of its own, which is
        /// marked Successful straight away.
        /// </summary>
        public void AddLogDiscoveryForUpdate(Viewer.Ectd.Entity.EctdApplication dossier, Viewer.Ectd.Entity.Submission submission)
        {
            Viewer.JobView.Entity.CachingJob job = BusinessLogger.CreateCachingJob(dossier, MachineName,
                _jobTypes[dossier.ArchiveType], true);

            BusinessLogger.AddCachingJob(job);

            BusinessLogger.UpdateCachingJob(job.Id, Viewer.Entity.JobStatus.Successful);

            BusinessLogger.AddCachingLogSubmissionCompleted(dossier, submission, job.Id,
                    "Update");
        }

        /// <summary>
        /// Validates a submission against a dossier and writes it with InsertOrUpdateSubmission.
        /// Invalid submissions are logged and return NOTUPATED, except Invalid_M1, which is still
        /// written. Any exception is logged and also returns NOTUPATED.
        /// </summary>
        private DiscoerySubmisionResult ProcessDiscoverySubmission(Viewer.Ectd.Entity.Submission submission, Viewer.Ectd.Entity.EctdApplication dossier,
           List<ManualDicoveryEctdResult> discoveryResult, Viewer.JobView.Entity.CachingJob job)
        {
            try
            {
                submission.ErrorCode = (int)JobDossierManager.ValidateSubmission(submission, dossier);

                if (submission.ErrorCode != 0)
                {
                    AddCachingLogSubmissionFailed(dossier, submission, job, discoveryResult);
                    if (submission.ErrorCode != Invalid_M1)
                    {
                        return DiscoerySubmisionResult.NOTUPATED;
                    }
                    // Every INVALID_M1 entry in the shared result list is removed, so a written
                    // Invalid_M1 submission is not reported as failed.
                    discoveryResult.RemoveAll(e => e.Result == DiscoerySubmisionResult.INVALID_M1);
                }
                // Insert or Update submission
                return InsertOrUpdateSubmission(job, dossier, submission);
            }
            catch (Exception ex)
            {
                _log.Error("ProcessDiscoverySubmission failed:", ex);
                return DiscoerySubmisionResult.NOTUPATED;
            }
        }
        /// <summary>
        /// Runs the caching agent over a dossier. A mixed dossier is split into an eCTD clone and
        /// an eCTD4 clone, each holding only its own sequences. The method returns the agent's
        /// result code, or 0 when the agent throws before a code is set.
        /// </summary>
        private int ProcessCachingDossier(Viewer.Ectd.Entity.EctdApplication dossier)
        {
            int cachingResult = 0;
            var cachingAgent = DI.DIContainerAccess.Instance.Resolve<Viewer.Agents.Interface.IAgent>("CachingAgent", new List<object> { _jobSettings }) as Viewer.Agents.Caching.Interface.ICachingAgent;
            try
            {
                if (!dossier.IsMixedDossier)
                {
                    // The first submission's type is written back onto the dossier passed in, so
                    // the caller's dossier object changes as well.
                    string dossierType = dossier.Submissions?.Values?.FirstOrDefault()?.DossierType ?? dossier.DossierType;
                    dossier.DossierType = dossierType;
                    cachingResult = cachingAgent.ProcessCachingDossier(dossier, true);
                }
                else
                {
                    // The clone is emptied and refilled with the eCTD sequences only. Submission
                    // objects are shared with the original dossier.
                    var x = Util.CloneObject(dossier) as Viewer.Ectd.Entity.EctdApplication;
                    x.DossierType = "eCTD";
                    x.Submissions.Clear();
                    foreach (var sub in dossier.Submissions.Values)
                    {
                        if (sub.DossierType == "eCTD")
                        {
                            x.Submissions[sub.SequenceNumber] = sub;
                        }
                    }
                    cachingResult = cachingAgent.ProcessCachingDossier(x, true);
                    var xe = Util.CloneObject(dossier) as Viewer.Ectd.Entity.EctdApplication;
                    // The eCTD4 part is copied into an Ectd4Application, so the agent receives the
                    // eCTD4 dossier class.
                    xe = Util.CopyTo<Viewer.Ectd.Entity.EctdApplication, Ectd4Application>(xe);
                    xe.DossierType = "eCTD4";
                    xe.Submissions.Clear();
                    foreach (var sub in dossier.Submissions.Values)
                    {
                        if (sub.DossierType == "eCTD4")
                        {
                            xe.Submissions[sub.SequenceNumber] = sub;
                        }
                    }
                    // A failure of the eCTD part is kept; the eCTD4 result is taken only after an eCTD success.
                    var ectd4Result = cachingAgent.ProcessCachingDossier(xe, true);
                    if (cachingResult == Viewer.Agents.Caching.Interface.CachingErrorCode.SUCCESS_CACHE)
                    {
                        cachingResult = ectd4Result;
                    }
                }

            }
            catch (Exception ex)
            {
                _log.Error("ProcessCachingDossier failed:", ex);
            }

            // For a mixed dossier this is the eCTD code if that part failed, otherwise the eCTD4
            // code.
            return cachingResult;
        }
    }
}
