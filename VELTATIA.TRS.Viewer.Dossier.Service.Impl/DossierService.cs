/*
 * Exposes dossier, eCTD application, submission, task, advanced-search and dossier-search
 * operations as one service class. Nearly every method forwards its call to a business component
 * or data-access object resolved from DIContainerAccess. Data-access objects are created lazily
 * and cached in instance fields, one per transaction mode, so later calls on the same instance
 * reuse them. Business components are resolved anew on every call, given the cached
 * non-transactional access object and, for most, the CurrentUser from BaseService. Task save,
 * close, escalator and notification-queue calls go straight to the transactional IDossierDBAccess.
 * Most search operations log failures and convert them to fault exceptions through
 * ProcessException, while the eCTD and task forwards let exceptions reach the caller unconverted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using log4net;
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.Common.Service;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.Exceptions;
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity.Job;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Administration.Entity;

namespace VELTATIA.TRS.Viewer.Dossier.Service.Impl
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

    public partial class DossierService : BaseService, IDossierService
    {
        /// <summary>
        /// Shared by the logging error paths below, by the local ProcessException helper and by
        /// ProcessInvalidToken.
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger(typeof(DossierService));
        /// <summary>
        /// Lazily cached access objects, one pair per interface: one built with a true argument and
        /// one with false. Each field stays null until the matching Get...DBAccess method first
        /// asks for that mode, and is then reused for the rest of this service instance's lifetime.
        /// </summary>
        private IDossierDBAccess _dossierDBAccessWithTransaction = null;
        private IDossierDBAccess _dossierDBAccessWithoutTransaction = null;
        private IAdvancedSearchDBAccess _advancedSearchDBAccessWithTransaction = null;
        private IAdvancedSearchDBAccess _advancedSearchDBAccessWithoutTransaction = null;
        private IDossierSearchDBAccess _dossierSearchDBAccessWithTransaction = null;
        private IDossierSearchDBAccess _dossierSearchDBAccessWithoutTransaction = null;
        private IValidateSubmissionDBAccess _validateSubmissionDBAccessWithTransaction = null;
        private IValidateSubmissionDBAccess _validateSubmissionDBAccessWithoutTransaction = null;

        #region ECTD Services

        /// <summary>
        /// The business component already receives CurrentUser through its constructor, and this
        /// call also passes it explicitly as an argument alongside the name.
        /// </summary>
        public List<Dossier> GetListDossiers(string dossierName)
        {
            return GetDossierManagerBusiness().GetDossierListFromDBByName(dossierName, CurrentUser);
        }

        /// <summary>
        /// The favorite is keyed by the userKey argument rather than by CurrentUser, so the caller
        /// decides whose favorite list changes.
        /// </summary>
        public bool AddFavorite(long userKey, int dossierKey)
        {
            return GetDossierManagerBusiness().AddFavorite(userKey, dossierKey);
        }

        /// <summary>
        /// Returns the Submission built by the business component for this application and sequence
        /// number.
        /// </summary>
        public Submission CreateSubmission(EctdApplication application, string sequenceNumber)
        {
            return GetDossierManagerBusiness().CreateSubmission(application, sequenceNumber);
        }

        /// <summary>
        /// Returns nothing, so any result reaches the caller only through changes to the
        /// application object passed in.
        /// </summary>
        public void FillEctdApplication(EctdApplication application, string sequenceNumber)
        {
            GetDossierManagerBusiness().FillEctdApplication(application, sequenceNumber);
        }

        public bool DeleteDossier(long dossierKey)
        {
            return GetDossierManagerBusiness().DeleteDossier(dossierKey);
        }

        public bool DeleteEctdApplication(EctdApplication eCTD)
        {
            return GetDossierManagerBusiness().DeleteEctdApplication(eCTD);
        }

        public bool DeleteFavorite(long userKey, int dossierKey)
        {
            return GetDossierManagerBusiness().DeleteFavorite(userKey, dossierKey);
        }

        public void DownloadEctdApplication(EctdApplication application, string sequenceNumber)
        {
            GetDossierManagerBusiness().DownloadEctdApplication(application, sequenceNumber);
        }

        public EctdApplication GetApplicationWithoutSubmission(long dossierKey)
        {
            return GetDossierManagerBusiness().GetApplicationWithoutSubmission(dossierKey);
        }

        public Dossier GetArchivedDossierByNameRepositoryKey(string dossierName, long repositoryKey)
        {
            return GetDossierManagerBusiness().GetArchivedDossierByNameRepositoryKey(dossierName, repositoryKey);
        }

        public List<Dossier> GetArchivedDossierListFromDB(ArchiveRepository repository)
        {
            return GetDossierManagerBusiness().GetArchivedDossierListFromDB(repository);
        }

        public string GetDossierUpdatingBy(long dossierKey)
        {
            return GetDossierManagerBusiness().GetDossierUpdatingBy(dossierKey);
        }

        public EctdApplication GetEctdApplicationByKey(long key)
        {
            return GetDossierManagerBusiness().GetEctdApplicationByKey(key);
        }

        /// <summary>
        /// The repository type and order strings and topRecord are passed through untouched: this
        /// layer neither parses the strings nor checks the range of topRecord.
        /// </summary>
        public List<Dossier> GetEctdDossierNeedToUpdate(string repositoryTypes, string repositoriesOrder, string machineName, Collection<string> dossierTypes, int topRecord)
        {
            return GetDossierManagerBusiness().GetEctdDossierNeedToUpdate(repositoryTypes, repositoriesOrder, machineName, dossierTypes, topRecord);
        }

        public List<Dossier> GetIdleDossiers(string repositoryTypes, string repositoriesOrder, Collection<string> dossierTypes, string machineName, DateTime lastIdleDate)
        {
            return GetDossierManagerBusiness().GetIdleDossiers(repositoryTypes, repositoriesOrder, dossierTypes, machineName, lastIdleDate);
        }

        /// <summary>
        /// Calls the one-argument GetInitialDossier overload; GetInitialDossierWithRefresh below
        /// reaches the overload that also takes the synchronize flag.
        /// </summary>
        public Dossier GetInitialDossier(long dossierKey)
        {
            return GetDossierManagerBusiness().GetInitialDossier(dossierKey);
        }

        public Dossier GetDossier(long dossierKey)
        {
            return GetDossierManagerBusiness().GetDossier(dossierKey);
        }

        /// <summary>
        /// The service exposes a separate operation name, while the business call is an overload of
        /// GetInitialDossier with doesSynchronizeRepository added.
        /// </summary>
        public Dossier GetInitialDossierWithRefresh(long dossierKey, bool doesSynchronizeRepository)
        {
            return GetDossierManagerBusiness().GetInitialDossier(dossierKey, doesSynchronizeRepository);
        }

        public Dossier GetInProgressDossierByNameConnectionkey(string dossierName, long connectionKey)
        {
            return GetDossierManagerBusiness().GetInProgressDossierByNameConnectionkey(dossierName, connectionKey);
        }

        /// <summary>
        /// When the caller omits submissions, null is handed to the business component as is, with
        /// no conversion to an empty array here.
        /// </summary>
        public Dossier GetInProgressDossierByName(string dossierName, long connectionKey, string[] submissions = null)
        {
            return GetDossierManagerBusiness().GetInProgressDossierByName(dossierName, connectionKey, submissions);
        }

        public List<Dossier> GetInProgressDossierListFromDB(EctdConnection connection)
        {
            return GetDossierManagerBusiness().GetInProgressDossierListFromDB(connection);
        }

        public List<Dossier> GetMostRecentUsedDossiers(string machineName, Collection<string> dossierTypes)
        {
            return GetDossierManagerBusiness().GetMostRecentUsedDossiers(machineName, dossierTypes);
        }

        /// <summary>
        /// Maps to the four-argument overload of GetMostRecentUsedDossiers, whereas
        /// GetMostRecentUsedDossiers above uses the two-argument one without repository types or
        /// order.
        /// </summary>
        public List<Dossier> GetMostRecentUsedDossiersWithOrder(string repositoryTypes, string repositoriesOrder, string machineName, Collection<string> dossierTypes)
        {
            return GetDossierManagerBusiness().GetMostRecentUsedDossiers(repositoryTypes, repositoriesOrder, machineName, dossierTypes);
        }

        public List<Dossier> GetNonEctdDossierList()
        {
            return GetDossierManagerBusiness().GetNonEctdDossierList();
        }

        public List<Dossier> GetNonEctdDossiersListRelatedToSubType(int subTypeKey)
        {
            return GetDossierManagerBusiness().GetNonEctdDossiersListRelatedToSubType(subTypeKey);
        }

        public List<string> GetNonPrimarySequenceNumberssByDossierKey(long nonDossierKey)
        {
            return GetDossierManagerBusiness().GetNonPrimarySequenceNumberssByDossierKey(nonDossierKey);
        }

        /// <summary>
        /// Forwards to the DmsFolder overload of the business GetSequenceFolder, while the
        /// operation below uses the path-based overload.
        /// </summary>
        public List<DmsFolder> GetDmsSequenceFolder(DmsFolder dmsFolder)
        {
            return GetDossierManagerBusiness().GetSequenceFolder(dmsFolder);
        }

        /// <summary>
        /// When sequenceNumber is omitted, the empty string default is forwarded as is.
        /// </summary>
        public List<string> GetSequenceFolder(string dossierPath, string sequenceNumber = "")
        {
            return GetDossierManagerBusiness().GetSequenceFolder(dossierPath, sequenceNumber);
        }

        /// <summary>
        /// Uses the transactional access object directly, bypassing the business layer, so no
        /// CurrentUser is passed with the save.
        /// </summary>
        public TaskSaveResult SaveTaskInformation(TaskSaveModel model, string description)
        {
            return GetDossierDBAccess(true).SaveTaskInformation(model, description);
        }

        /// <summary>
        /// Task reads go straight to the cached non-transactional access object, without a business
        /// component or CurrentUser.
        /// </summary>
        public TaskDetailsResult GetTaskInformation(long taskId)
        {
            return GetDossierDBAccess().GetTaskInformation(taskId);
        }

        public TaskDetailsResult GetTaskDetailsAndHistory(long taskId)
        {
            return GetDossierDBAccess().GetTaskDetailsAndHistory(taskId);
        }

        public TaskAttachmentModel GetTaskAttachment(long attachmentId)
        {
            return GetDossierDBAccess().GetTaskAttachment(attachmentId);
        }

        public List<TaskAlertCandidateModel> GetTaskAlertCandidates()
        {
            return GetDossierDBAccess().GetTaskAlertCandidates();
        }

        /// <summary>
        /// Uses the transactional access object, as do the escalator and notification-queue calls
        /// that follow; updatedBy is supplied by the caller, not taken from CurrentUser.
        /// </summary>
        public List<TaskDetailsResult> CloseOpenTasksBySubmission(long dossierKey, string sequenceNumber, string updatedBy)
        {
            return GetDossierDBAccess(true).CloseOpenTasksBySubmission(dossierKey, sequenceNumber, updatedBy);
        }

        public void UpdateTaskEscalator(long taskId, long escalatorUserId, string updatedBy)
        {
            GetDossierDBAccess(true).UpdateTaskEscalator(taskId, escalatorUserId, updatedBy);
        }

        public void UpsertTaskNotificationQueue(TaskNotificationQueueItem item)
        {
            GetDossierDBAccess(true).UpsertTaskNotificationQueue(item);
        }

        /// <summary>
        /// maxRows and lockOwner are passed through unchecked. The claim and the two Mark calls
        /// below share the same cached transactional access object on this instance.
        /// </summary>
        public List<TaskNotificationQueueItem> ClaimDueTaskNotificationQueueItems(int maxRows, string lockOwner)
        {
            return GetDossierDBAccess(true).ClaimDueTaskNotificationQueueItems(maxRows, lockOwner);
        }

        public void MarkTaskNotificationQueueSent(long queueId, string updatedBy)
        {
            GetDossierDBAccess(true).MarkTaskNotificationQueueSent(queueId, updatedBy);
        }

        public void MarkTaskNotificationQueueFailed(long queueId, string error, string updatedBy)
        {
            GetDossierDBAccess(true).MarkTaskNotificationQueueFailed(queueId, error, updatedBy);
        }

        public Submission GetSubmissionByKey(long subKey)
        {
            return GetDossierManagerBusiness().GetSubmissionByKey(subKey);
        }

        public List<Submission> GetSubmissionsWithGroupedSubmissionType(EctdApplication dossier)
        {
            return GetDossierManagerBusiness().GetSubmissionsWithGroupedSubmissionType(dossier);
        }

        public bool RegularExpressionMatch(string regularExpression, string stringNeedValidate)
        {
            return GetDossierManagerBusiness().RegularExpressionMatch(regularExpression, stringNeedValidate);
        }

        /// <summary>
        /// Entity.DossierView.Dossier is the same type the Dossier alias at the top of the
        /// namespace names.
        /// </summary>
        public void SetDossierPrivilege(Entity.DossierView.Dossier dossier, TrsVwrUser user)
        {
            GetDossierManagerBusiness().SetDossierPrivilege(dossier, user);
        }

        public bool UpdateClassifyDossier(Dossier dossier)
        {
            return GetDossierManagerBusiness().UpdateClassifyDossier(dossier);
        }

        /// <summary>
        /// Returns the int produced by the business component unchanged; this layer does not
        /// interpret it.
        /// </summary>
        public int UpdateDossier(Dossier dossier)
        {
            return GetDossierManagerBusiness().UpdateDossier(dossier);
        }

        public bool UpdateDossiersInRepository(ArchiveRepository repository)
        {
            return GetDossierManagerBusiness().UpdateDossiersInRepository(repository);
        }

        public int UpdateDossierUpdatingBy(long dossierKey, string machineName)
        {
            return GetDossierManagerBusiness().UpdateDossierUpdatingBy(dossierKey, machineName);
        }

        public int UpdateLastCachingDateForDossier(long dossierKey, DateTime lastCacheDate)
        {
            return GetDossierManagerBusiness().UpdateLastCachingDateForDossier(dossierKey, lastCacheDate);
        }

        public void UpdateSubmissionLastCachedDate(int submissionKey, DateTime lastUpdateTime)
        {
            GetDossierManagerBusiness().UpdateSubmissionLastCachedDate(submissionKey, lastUpdateTime);
        }

        public int UpdateSubmissionLastModifiedDate(Submission dbSubmission)
        {
            return GetDossierManagerBusiness().UpdateSubmissionLastModifiedDate(dbSubmission);
        }

        public int UpdateDossierLastOpenedDate(long dossierKey, DateTime lastOpenDate)
        {
            return GetDossierManagerBusiness().UpdateDossierLastOpenedDate(dossierKey, lastOpenDate);
        }

        public int InsertDossier(Dossier dossier)
        {
            return GetDossierManagerBusiness().InsertDossier(dossier);
        }

        /// <summary>
        /// The service gives each business overload of GetDossier, GetDossierList and
        /// GetDossierDictionary its own operation name, picked by whether an ArchiveRepository or
        /// an EctdConnection is supplied.
        /// </summary>
        public Dossier GetDossierWithRepository(ArchiveRepository repository, string dossierName)
        {
            return GetDossierManagerBusiness().GetDossier(repository, dossierName);
        }

        public Dossier GetDossierWithConnection(EctdConnection ectdConnection, string dossierName)
        {
            return GetDossierManagerBusiness().GetDossier(ectdConnection, dossierName);
        }

        public List<Dossier> GetDossierList(ArchiveRepository repository)
        {
            return GetDossierManagerBusiness().GetDossierList(repository);
        }

        public Dictionary<string, Dossier> GetDictionaryDossier(ArchiveRepository repository)
        {
            return GetDossierManagerBusiness().GetDossierDictionary(repository);
        }

        public List<Dossier> GetDossierListWithConnection(EctdConnection ectdConnection)
        {
            return GetDossierManagerBusiness().GetDossierList(ectdConnection);
        }

        public Dictionary<string, Dossier> GetDossierDictionaryWithConnection(EctdConnection ectdConnection)
        {
            return GetDossierManagerBusiness().GetDossierDictionary(ectdConnection);
        }

        public string GetRelativePath(string fullPath, ArchiveRepository repository)
        {
            return GetDossierManagerBusiness().GetRelativePath(fullPath, repository);
        }

        /// <summary>
        /// result starts as false and is replaced only by the business call's return value. On an
        /// exception the error is logged and the exception rethrown, so a false return always comes
        /// from the business component, never from a failure.
        /// </summary>
        public bool ResetSubmissionCaching(long dossierKey, int sequenceCount)
        {
            var result = false;
            try
            {
                result = GetDossierManagerBusiness().ResetSubmissionCaching(dossierKey, sequenceCount);
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("Failded to update last caching date. Exception: {0}", ex));
                throw ex;
            }

            return result;
        }

        public Dictionary<string, List<string>> GetSequenceMetadataAttribute(long dossierKey)
        {
            return GetDossierManagerBusiness().GetSequenceMetadataAttribute(dossierKey);
        }

        public Dictionary<long, List<string>> GetRegulatoryActivitiesByDossier(long dossierKey)
        {
            return GetDossierManagerBusiness().GetRegulatoryActivitiesByDossier(dossierKey);
        }

        #endregion

        #region Advanced Search Service

        /// <summary>
        /// Unlike the other advanced-search methods, this resolves a fresh non-transactional access
        /// object on every call instead of the cached field. It passes only that object, without
        /// CurrentUser, to the business component.
        /// </summary>
        public List<MetadataSearchName> GetMetadataNameList()
        {
            var daos = DIContainerAccess.Instance.Resolve<IAdvancedSearchDBAccess>(new List<object> { false });
            var search = DIContainerAccess.Instance.Resolve<IAdvancedSearchBusiness>(new List<object> { daos });
            return search.GetMetadataSearchNameList();
        }

        /// <summary>
        /// The search methods below follow one pattern: on failure they log the error and then
        /// throw the FaultException that ProcessException&lt;AdvancedSearchFault&gt; builds, tagged
        /// with an operation name.
        /// </summary>
        public List<SearchFilter> GetGrantedSearchFilters(long userKey)
        {
            try
            {
                return GetAdvancedSearchBusiness().GetGrantedSearchFilters(userKey);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to save an advanced search", ex);
                throw ProcessException<AdvancedSearchFault>(ex, "GetAdvancedSearchList");
            }
        }
        public List<SearchFilter> GetAvailableSearchFilters()
        {
            try
            {
                return GetAdvancedSearchBusiness().GetAvailableSearchFilters();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get available search fitlers", ex);
                throw ProcessException<AdvancedSearchFault>(ex, "GetAvailableSearchFilters");
            }
        }

        public bool DeleteAdvanedSearch(List<long> searchKeyList)
        {
            try
            {
                return GetAdvancedSearchBusiness().DeleteAdvancedSearch(searchKeyList);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to delete a list of advanced search", ex);
                throw ProcessException<AdvancedSearchFault>(ex, "DeleteAdvanedSearch");
            }
        }

        public List<DossierSearchName> GetDossierSearchNameList()
        {
            try
            {
                return GetAdvancedSearchBusiness().GetDossierSearchNameList();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to save an advanced search", ex);
                throw ProcessException<AdvancedSearchFault>(ex, "GetDossierSearchNameList");
            }
        }

        /// <summary>
        /// Only AdvancedSeachException is caught and converted, through the two-type
        /// ProcessException overload. Any other exception leaves this method unchanged and unlogged
        /// here.
        /// </summary>
        public SearchFilter SaveAdvancedSearch(SearchFilter advancedSearch)
        {
            try
            {
                return GetAdvancedSearchBusiness().SaveAdvancedSearch(advancedSearch);
            }
            catch (AdvancedSeachException ex)
            {
                _log.Error("Failed to save an advanced search", ex);
                throw ProcessException<AdvancedSearchFault, AdvancedSeachException>(ex, "SaveAdvancedSearch");
            }
        }

        public SearchFilter GetAdvancedSearch(long searchKey)

        {
            try
            {
                return GetAdvancedSearchBusiness().GetAdvancedSearch(searchKey);
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("Failed to GetAdvancedSearch by key {0}", searchKey), ex);
                throw ProcessException<AdvancedSearchFault>(ex, "GetAdvancedSearch");
            }
        }

        /// <summary>
        /// This path converts failures to a fault without logging them at this level.
        /// </summary>
        public bool SaveSearchFilter(long searchKey, long userKey)
        {
            try
            {
                return GetAdvancedSearchBusiness().SaveSearchFilter(searchKey, userKey);
            }
            catch (Exception ex)
            {
                throw ProcessException<AdvancedSearchFault>(ex, "SaveSearchFilter");
            }
        }

        /// <summary>
        /// Sits in the advanced-search region but goes through the dossier-search business and
        /// reports failures as DossierSearchFault.
        /// </summary>
        public List<Dossier> GetDossiersBySearchKey(bool checkRight, long searchKey)
        {
            try
            {
                return GetDossierSearchBusiness().GetDossiersBySearchKey(checkRight, searchKey);
            }
            catch (Exception ex)
            {
                throw ProcessException<DossierSearchFault>(ex, "GetDossiersBySearchKey");
            }
        }
        #endregion

        #region Dossier Search Service

        /// <summary>
        /// Passes null as the second business argument; GetAllDossiers below does the same.
        /// </summary>
        public List<Dossier> SearchDossiers(string keyword)
        {
            try
            {
                return GetDossierSearchBusiness().SearchDossiers(keyword, null);
            }
            catch (Exception ex)
            {
                throw ProcessException<DossierSearchFault>(ex, "SearchDossiers");
            }
        }

        public List<Dossier> GetAllDossiers(bool checkRight)
        {
            try
            {
                return GetDossierSearchBusiness().GetAllDossiers(checkRight, null);
            }
            catch (Exception ex)
            {
                throw ProcessException<DossierSearchFault>(ex, "GetAllDossiers");
            }
        }
        /// <summary>
        /// No try/catch here, so failures from the integration business reach the caller
        /// unconverted. The same holds for the overload below and for GetLeafByFullPath.
        /// </summary>
        public List<Dossier> GetDossiersByApplicationNumber(string applicationNumber, string regionName, string dossierType, string sequenceNumber)
        {           
            return GetTRSIntegrationServiceBusiness().GetDossiers(applicationNumber, regionName, dossierType, sequenceNumber);
        }

        public List<Dossier> GetDossiersByApplicationName(string applicationName, string regionName, string submissionNumber)
        {            
            return GetTRSIntegrationServiceBusiness().GetDossiers(applicationName, regionName, submissionNumber);            
        }

        /// <summary>
        /// Uses the local non-generic ProcessException, which logs the error and chooses the fault
        /// conversion by exception type.
        /// </summary>
        public Dossier GetDossierByDocumentPath(string documentPath, bool checkPrivilege)
        {
            try
            {
                return GetDossierSearchBusiness().GetDossier(documentPath, checkPrivilege);
            }
            catch (Exception ex)
            {
                throw ProcessException(ex, "GetDossierByDocumentPath");
            }
        }

        /// <summary>
        /// Queries the data-access object directly, so no business component or CurrentUser is
        /// involved.
        /// </summary>
        public Dossier GetDossierByRfmPath(string documentPath)
        {
            try
            {
                return GetDossierSearchDBAccess().GetDossierByRfmPath(documentPath);
            }
            catch (Exception ex)
            {
                throw ProcessException(ex, "GetDossierByRfmPath");
            }
        }

        public List<Leaf> GetLeafByFullPath(string fullPath, string dmsSource, string dmsObjectId)
        {            
            return GetTRSIntegrationServiceBusiness().GetLeafByFullPath(fullPath, dmsSource, dmsObjectId);            
        }

        /// <summary>
        /// Like GetInProgressDossierByName, an omitted submissions array reaches the business
        /// component as null.
        /// </summary>
        public EctdApplication GetEctdApplicationByName(ArchiveRepository repository, string name, string[] submissions = null)
        {
            return GetDossierManagerBusiness().GetEctdApplicationByName(repository, name, submissions);
        }

        /// <summary>
        /// Nested null-coalescing picks the field for the requested mode and fills it on first use.
        /// Example: with isTransaction true and the field still null, the method resolves with
        /// {true}, stores the result and returns it; every later true call returns the stored
        /// object.
        /// </summary>
        private IAdvancedSearchDBAccess GetAdvancedSearchDBAccess(bool isTransaction = false)
        {

            return isTransaction ? _advancedSearchDBAccessWithTransaction ?? (_advancedSearchDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IAdvancedSearchDBAccess>(new List<object> { true }))
                : _advancedSearchDBAccessWithoutTransaction ?? (_advancedSearchDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IAdvancedSearchDBAccess>(new List<object> { false }));
        }

        /// <summary>
        /// Same lazy pattern as above, for the dossier-search access pair.
        /// </summary>
        private IDossierSearchDBAccess GetDossierSearchDBAccess(bool isTransaction = false)
        {

            return isTransaction ? _dossierSearchDBAccessWithTransaction ?? (_dossierSearchDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IDossierSearchDBAccess>(new List<object> { true }))
                : _dossierSearchDBAccessWithoutTransaction ?? (_dossierSearchDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IDossierSearchDBAccess>(new List<object> { false }));
        }


        /// <summary>
        /// A new business component is resolved on every call, with constructor arguments in the
        /// order access object, then CurrentUser. Every call site in this class passes no argument,
        /// so it always gets the non-transactional access object.
        /// </summary>
        private IAdvancedSearchBusiness GetAdvancedSearchBusiness(bool isTransaction = false)
        {
            return DIContainerAccess.Instance.Resolve<IAdvancedSearchBusiness>(new List<object> { GetAdvancedSearchDBAccess(isTransaction), CurrentUser });
        }

        private IDossierDBAccess GetDossierDBAccess(bool isTransaction = false)
        {

            // Same lazy pattern for the dossier access pair. The task write methods call this
            // directly with true; all other callers use false.
            return isTransaction ? _dossierDBAccessWithTransaction ?? (_dossierDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { true }))
                : _dossierDBAccessWithoutTransaction ?? (_dossierDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false }));
        }

        /// <summary>
        /// Every call in this class omits isTransaction, so each business component built here
        /// wraps the non-transactional dossier access object.
        /// </summary>
        private IDossierManagerBusiness GetDossierManagerBusiness(bool isTransaction = false)
        {
            return DIContainerAccess.Instance.Resolve<IDossierManagerBusiness>(new List<object> { GetDossierDBAccess(isTransaction), CurrentUser });
        }

        private IDossierSearchBusiness GetDossierSearchBusiness(bool isTransaction = false)
        {
            return DIContainerAccess.Instance.Resolve<IDossierSearchBusiness>(new List<object> { GetDossierSearchDBAccess(isTransaction), CurrentUser });
        }

        /// <summary>
        /// Unlike the other business factories, this passes only the access object, with no
        /// CurrentUser, to the integration business.
        /// </summary>
        private ITRSIntegrationServiceBusiness GetTRSIntegrationServiceBusiness(bool isTransaction = false)
        {                        
            return DIContainerAccess.Instance.Resolve<ITRSIntegrationServiceBusiness>(new List<object> { GetDossierDBAccess(isTransaction) });            
        }

        /// <summary>
        /// Returns the fault instead of throwing it, so callers write throw ProcessException(...).
        /// A DossierSearchException goes through the two-type overload; any other exception goes
        /// through the one-type overload. Both produce a DossierSearchFault.
        /// </summary>
        private FaultException ProcessException(Exception ex, string methodName)
        {
            _log.Error("Cannot process " + methodName + ".", ex);
            if ((ex as DossierSearchException) != null)
            {
                var exception = ex as DossierSearchException;
                return ProcessException<DossierSearchFault, DossierSearchException>(exception, methodName);
            }
            return ProcessException<DossierSearchFault>(ex, methodName);
        }

        /// <summary>
        /// The null-conditional operator means a missing CurrentUser passes a null name to
        /// ClearCredentialCache. The cache is cleared before the base completion logic runs.
        /// </summary>
        protected override void ProcessServiceOperationCompleted()
        {
            DmsAccessUtil.ClearCredentialCache(CurrentUser?.Name);
            base.ProcessServiceOperationCompleted();
        }

        /// <summary>
        /// Overrides without calling the base, so an invalid token only produces this debug entry.
        /// With the default empty additionMessage the text reads "Token is invalid. .".
        /// </summary>
        protected override void ProcessInvalidToken(string additionMessage = "")
        {
            _log.Debug("Token is invalid. " + additionMessage + ".");
        }

        #endregion

        #region Tortenex Dossier Context

        /// <summary>
        /// The Tortenex operations below are plain forwards to the dossier business component. The
        /// correspondence call maps to the differently named GetTortenexAppHasCorrespondence.
        /// </summary>
        public string OpenTortenexRepository(string volume, string dmsFileObjectId, string dmsFileName)
        {
            return GetDossierManagerBusiness().OpenTortenexRepository(volume, dmsFileObjectId, dmsFileName);
        }

        public Dictionary<string, bool> GetAppHasCorrespondence(string repositoryPath, List<CorrespondenceTortenex> configs)
        {
            return GetDossierManagerBusiness().GetTortenexAppHasCorrespondence(repositoryPath, configs);
        }

        public Dictionary<string, bool> GetChangedAppsFromTortenex(ArchiveRepository repo)
        {
            return GetDossierManagerBusiness().GetChangedAppsFromTortenex(repo);
        }

        public Dictionary<string, bool> GetChangedAppFromTortenexByDossierName(ArchiveRepository repo, string dossierName)
        {
            return GetDossierManagerBusiness().GetChangedAppFromTortenexByDossierName(repo, dossierName);
        }

        /// <summary>
        /// Writes to TortenexSubmissionErrorCache directly, without any business or data-access
        /// component, so the error is not stored in the database by this call.
        /// </summary>
        public void AddSubmissionError(string dossierName, string indexObjId)
        {
            TortenexSubmissionErrorCache.AddSubmissionError(dossierName, indexObjId);
        }
        #endregion Tortenex Dossier Context

        /// <summary>
        /// The grouped-submission, task-list and dossier-item reads below query the
        /// non-transactional access object directly, with no business layer.
        /// </summary>
        public List<GroupedSubmission> ViewGroupSubmission(long dossierKey)
        {
            return GetDossierDBAccess().ViewGroupSubmission(dossierKey);
        }

        public List<GroupSubmissionAddtionalData> ViewGSAdditionalData(long dossierKey)
        {
            return GetDossierDBAccess().ViewGSAdditionalData(dossierKey);
        }

        public List<SubmissionListTaskItem> GetSubmissionListTasksByDossierKey(long dossierKey)
        {
            return GetDossierDBAccess().GetSubmissionListTasksByDossierKey(dossierKey);
        }

        public SubmissionTaskDetailItem GetSubmissionTaskDetailByTaskId(long taskId)
        {
            return GetDossierDBAccess().GetSubmissionTaskDetailByTaskId(taskId);
        }

        public List<DossierItem> GetDossierItems(ArchiveRepository repo)
        {
            return GetDossierDBAccess().GetDossierItems(repo);
        }

        /// <summary>
        /// Forwards the flag and date together in one business call, which returns an int that this
        /// layer passes back unchanged.
        /// </summary>
        public int UpdateHasCorrespondenceAndLastCachingDateForDossier(long dossierKey, bool hasCorrespondence, DateTime lastCachingDate)
        {
            return GetDossierManagerBusiness().UpdateHasCorrespondenceAndLastCachingDateForDossier(dossierKey, hasCorrespondence, lastCachingDate);
        }

        /// <summary>
        /// No user key is passed here, unlike AddFavorite; the business component gets only the
        /// dossier key and the CurrentUser given to its constructor.
        /// </summary>
        public bool IsFavoriteDossier(long dossierKey)
        {
            return GetDossierManagerBusiness().IsFavoriteDossier(dossierKey);
        }

        public TaskHistoriesModel GetHistoryByTaskId(long taskId)
        {
            return GetDossierDBAccess().GetHistoryByTaskId(taskId);
        }

        #region TaskManagent
        /// <summary>
        /// The RFI-link and related-task changes use the non-transactional access object, unlike
        /// SaveTaskInformation and the notification-queue calls, which request the transactional
        /// one.
        /// </summary>
        public bool RemoveRfiLink(long RfiLinkId)
        {
            return GetDossierDBAccess().RemoveRfiLink(RfiLinkId);
        }

        public long AddRfiLink(TaskRfiLinkModel taskRfiLink)
        {
            return GetDossierDBAccess().AddRfiLink(taskRfiLink);
        }

        public long AddRelatedTask(RelatedTaskModel relatedTask)
        {
            return GetDossierDBAccess().AddRelatedTask(relatedTask);
        }

        public bool DeleteRelatedTask(long relatedtaskid)
        {
            return GetDossierDBAccess().DeleteRelatedTask(relatedtaskid);
        }

        public List<TaskListBySequence> GetTaskBySequenceAndDossierKey(long dossierKey, string sequenceNumber)
        {
            return GetDossierDBAccess().GetTaskBySequenceAndDossierKey(dossierKey, sequenceNumber);
        }

        public TaskModel GetTask(long taskId)
        {
            return GetDossierDBAccess().GetTask(taskId);
        }

        /// <summary>
        /// Returns the string the access object builds from saveModel; nothing in this method
        /// stores it. GenerateStringHistoryUpdate below works the same way.
        /// </summary>
        public string GenerateStringHistoryCreate(TaskSaveModel saveModel)
        {
            return GetDossierDBAccess().GenerateStringHistoryCreate(saveModel);
        }

        public string GenerateStringHistoryUpdate(TaskSaveModel saveModel)
        {
            return GetDossierDBAccess().GenerateStringHistoryUpdate(saveModel);
        }

        #endregion
    }
}
