/*
 * Searches the eCTD applications granted to the logged-in user and returns one model per
 * application key. Both search methods load the granted-application data set, where one
 * application can span several rows. They merge those rows by ApplicationKey while summing
 * submission counts, and admit an application only when its criteria pass
 * MetaDataExistForApplication. The advanced search first narrows a shared candidate key list with
 * one repository query per criterion, and at the end filters by submission statuses gathered
 * across rows. Dependencies are resolved lazily from injected factories and released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class SearchApplication : IDisposable
    {
        /// <summary>
        /// One logger per declaring type, shared by all instances and also handed to the timing
        /// scope that wraps each search.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Cached instances behind the lazy properties below; each stays null until its property is
        /// first read while a factory is set.
        /// </summary>
        private IEctdApplication _ectdApplication;
        private IServiceHelper _serviceHelper;
        private IUserService _userService;
        private IDBApplicationRepository _dbApplicationRepository;

        [global::Unity.Dependency]
        public Func<IEctdApplication> GetEctdApplication { get; set; }
        /// <summary>
        /// Calls the factory on first access and caches the result. It returns null when no factory
        /// was injected, and calls the factory again on the next read if the factory returned null.
        /// The other three properties follow the same pattern.
        /// </summary>
        public IEctdApplication EctdApplication
        {
            get
            {
                if (_ectdApplication == null && GetEctdApplication != null)
                {
                    _ectdApplication = GetEctdApplication();
                }
                return _ectdApplication;
            }
        }

        [global::Unity.Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        public IServiceHelper ServiceHelper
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

        [global::Unity.Dependency]
        public Func<IUserService> GetUserService { get; set; }
        public IUserService UserService
        {
            get
            {
                if (_userService == null && GetUserService != null)
                {
                    _userService = GetUserService();
                }
                return _userService;
            }
        }

        [global::Unity.Dependency]
        public Func<IDBApplicationRepository> GetDBApplicationRepository { get; set; }
        public IDBApplicationRepository DBApplicationRepository
        {
            get
            {
                if (_dbApplicationRepository == null && GetDBApplicationRepository != null)
                {
                    _dbApplicationRepository = GetDBApplicationRepository();
                }
                return _dbApplicationRepository;
            }
        }

        #region NAmE: SearchApplications
        /// <summary>
        /// Search Application by name 
        /// </summary>
        /// <returns>List application found</returns>
        private const string _defaultCondition = "[ select ]";
        /// <summary>
        /// Runs a single-criterion search. When the criterion name is the placeholder, every
        /// granted application is returned. Otherwise no candidate key list is passed on, so only
        /// an APPLICATION ID criterion can match, by substring of the application name.
        /// Cancellation or any exception yields an empty sequence instead of throwing, and the
        /// exception is logged.
        /// </summary>
        public async Task<IEnumerable<Models.SearchApplicationModel>> SearchApplicationsByName(Models.SearchCriteriaModel criteria, CancellationToken token)
        {
            IEnumerable<Models.SearchApplicationModel> retVal = Enumerable.Empty<Models.SearchApplicationModel>();
            // Resolved before the timing scope; used to shift each CreationDate from the server's
            // local zone into the user's zone.
            var currentTimezone = UserService.GetCurrentTimeZoneUser(ServiceHelper?.LoginService?.User);
            using (LogTimerFactory.WebServiceTimer(Log, "SearchApplicationsByName"))
            {

                if (string.IsNullOrEmpty(criteria?.Name))
                {
                    Log.Info("Search criteria is invalid!");
                    return await Task.FromResult(retVal);
                }

                if (token.IsCancellationRequested)
                {
                    return await Task.FromResult(Enumerable.Empty<Models.SearchApplicationModel>());
                }

                var dsData = EctdApplication.GetGrantedApplicationDataSet(ServiceHelper.LoginService.User, true, true, null);
                // Treats a null data set or null Tables as zero rows; when Tables is not null,
                // Tables[0] itself must exist.
                if ((dsData?.Tables?[0].Rows.Count ?? 0) == 0)
                {
                    Log.Debug("There is no granted applications to current user.");
                    return await Task.FromResult(retVal);
                }
                try
                {
                    // Keyed by ApplicationKey so that several rows of one application fold into
                    // one model. Example: two rows for key 7 with submissions 3 and DBNull give
                    // one model with NumberOfSubmissions 3.
                    var dictApps = new Dictionary<long, Models.SearchApplicationModel>();
                    foreach (DataRow dRow in dsData.Tables[0].Rows)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return await Task.FromResult(Enumerable.Empty<Models.SearchApplicationModel>());
                        }

                        long key = Convert.ToInt64(dRow["ApplicationKey"]);
                        var name = dRow["ApplicationName"].ToString();

                        // ===> If app already exist, update number of submissions
                        if (dictApps.ContainsKey(key))
                        {
                            dictApps[key].NumberOfSubmissions += dRow["submissions"] == DBNull.Value ? 0 : Convert.ToInt32(dRow["submissions"]);
                        }
                        else if (criteria.Name == _defaultCondition || MetaDataExistForApplication(criteria.Name, criteria.Value.Trim(), name, key))
                        {
                            var app = new Models.SearchApplicationModel();
                            app.ApplicationKey = key;
                            app.ApplicationName = name;
                            app.CreationDate = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(Convert.ToDateTime(dRow["CreationDate"]), currentTimezone);
                            app.Description = Convert.ToString(dRow["Description"]);
                            app.Region = Convert.ToString(dRow["region"]);
                            app.NumberOfSubmissions = dRow["submissions"] == DBNull.Value ? 0 : Convert.ToInt32(dRow["submissions"]);
                            dictApps.Add(key, app);
                        }
                    }
                    retVal = dictApps.Values;
                }
                catch (Exception ex)
                {
                    Log.Error("SearchApplicationsByName throws exception", ex);
                }
                finally
                {
                    // Runs on success, on mid-loop cancellation and on failure alike.
                    dsData.Dispose();
                }
                return await Task.FromResult(retVal);
            }
        }
        #endregion

        #region NAME: SearchApplicationsAdvance
        /// <summary>
        /// Combines several criteria with AND. Entries named with the placeholder are ignored, a
        /// 'Submission Status' entry becomes a status filter, and every other entry must match the
        /// application. Like the name search, it returns an empty sequence on cancellation or
        /// exception.
        /// </summary>
        public async Task<IEnumerable<Models.SearchApplicationModel>> SearchApplicationsAdvance(IList<Models.SearchCriteriaModel> listCriterias, CancellationToken token)
        {
            IEnumerable<Models.SearchApplicationModel> retVal = Enumerable.Empty<Models.SearchApplicationModel>();
            using (LogTimerFactory.WebServiceTimer(Log, "SearchApplicationsAdvance"))
            {
                if ((listCriterias?.Count ?? 0) == 0)
                {
                    Log.Info("Search criterias are invalid!");
                    return await Task.FromResult(retVal);
                }

                if (token.IsCancellationRequested)
                {
                    return await Task.FromResult(Enumerable.Empty<Models.SearchApplicationModel>());
                }

                var dsData = EctdApplication.GetGrantedApplicationDataSet(ServiceHelper.LoginService.User, true, true, null);
                if ((dsData?.Tables?[0].Rows.Count ?? 0) == 0)
                {
                    Log.Debug("There is no granted applications to current user.");
                    return await Task.FromResult(retVal);
                }
                long customStatusKey = 0;
                // Only the first 'Submission Status' entry is taken, and its Value must parse as a
                // long. It is removed from the caller's list so the metadata loops below never see
                // it. A key of 0 means no status filter.
                var customStatusValue = listCriterias.FirstOrDefault(c => c.Name == "Submission Status");
                if (customStatusValue != null)
                {
                    customStatusKey = Convert.ToInt64(customStatusValue.Value);
                    listCriterias.Remove(customStatusValue);
                }

                try
                {
                    var dictApps = new Dictionary<long, Models.SearchApplicationModel>();
                    var appStatus = new Dictionary<long, List<long>>();
                    // Null means no metadata query has run yet; each BuildAppListByMetadataFilter
                    // call intersects it with the keys its query returns.
                    SortedList<long, long> availableAppList = null;
                    foreach (var item in listCriterias)
                    {
                        if (item.Name != _defaultCondition)
                        {
                            BuildAppListByMetadataFilter(item.Name, item.Value.Trim(), ref availableAppList);
                        }
                    }

                    foreach (DataRow dRow in dsData.Tables[0].Rows)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return await Task.FromResult(Enumerable.Empty<Models.SearchApplicationModel>());
                        }

                        long key = Convert.ToInt64(dRow["ApplicationKey"]);
                        var name = dRow["ApplicationName"].ToString();
                        // -1 marks a row without a status; such rows add no entry to appStatus.
                        long appStatusKey = dRow["status"] == DBNull.Value ? -1 : Convert.ToInt64(dRow["status"]);

                        // Statuses are gathered as a distinct list per admitted key across all its
                        // rows. The status filter therefore matches if any submission row carries
                        // the wanted status.
                        if (dictApps.ContainsKey(key))
                        {
                            dictApps[key].NumberOfSubmissions += dRow["submissions"] == DBNull.Value ? 0 : Convert.ToInt32(dRow["submissions"]);
                            if (appStatusKey != -1)
                            {
                                List<long> listStatus;
                                if (appStatus.ContainsKey(key))
                                {
                                    listStatus = appStatus[key];
                                }
                                else
                                {
                                    listStatus = new List<long>();
                                    appStatus[key] = listStatus;
                                }
                                if (!listStatus.Contains(appStatusKey))
                                {
                                    listStatus.Add(appStatusKey);
                                }
                            }
                        }
                        else
                        {
                            var addApp = true;
                            // Every non-placeholder criterion must pass. The first failing one
                            // rejects this row, and a later row with the same key is tested again.
                            foreach (var item in listCriterias)
                            {
                                if (item.Name != _defaultCondition && !MetaDataExistForApplication(item.Name, item.Value.Trim(), name, key, availableAppList))
                                {
                                    addApp = false;
                                    break;
                                }
                            }
                            if (addApp)
                            {
                                var app = new Models.SearchApplicationModel();
                                app.ApplicationKey = key;
                                app.ApplicationName = name;
                                app.CreationDate = Convert.ToDateTime(dRow["CreationDate"]);
                                app.Description = Convert.ToString(dRow["Description"]);
                                app.Region = Convert.ToString(dRow["region"]);
                                app.NumberOfSubmissions = dRow["submissions"] == DBNull.Value ? 0 : Convert.ToInt32(dRow["submissions"]);
                                dictApps.Add(key, app);

                                if (appStatusKey != -1)
                                {
                                    var lstStatus = new List<long>();
                                    lstStatus.Add(appStatusKey);
                                    appStatus[key] = lstStatus;
                                }
                            }
                        }
                    }

                    var lstApps = new List<Models.SearchApplicationModel>();
                    // Runs after all rows are merged, so the status test sees every status of an
                    // application, not just its first row's.
                    ApplyStatusFilter(customStatusKey, dictApps, appStatus, ref lstApps);
                    retVal = lstApps;
                }
                catch (Exception ex)
                {
                    Log.Error("SearchApplicationsAdvance throws exception", ex);
                }
                finally
                {
                    dsData.Dispose();
                }

                return await Task.FromResult(retVal);
            }
        }

        /// <summary>
        /// Narrows availableAppList to the applications whose metadata matches one criterion. An
        /// empty or null value, or an APPLICATION ID criterion, leaves the list unchanged;
        /// APPLICATION ID is matched by name in MetaDataExistForApplication instead. Otherwise the
        /// uppercased name and value go to a repository query. The list becomes the returned keys
        /// that were already in it, or all returned keys on the first call. Example: list {1, 3, 5}
        /// and query keys {3, 4, 5} give {3, 5}.
        /// </summary>
        private void BuildAppListByMetadataFilter(string strMetaName, string strMetaVal, ref SortedList<long, long> availableAppList)
        {
            if (strMetaVal == string.Empty || strMetaVal == null)
            {
                return;
            }

            if (string.Compare(strMetaName, "APPLICATION ID", true) == 0)
            {
                return;
            }

            strMetaName = strMetaName.ToUpper();
            strMetaVal = strMetaVal.ToUpper();
            var returnTable = new DataSet();
            // Submission type has its own repository query; any other name is looked up as a
            // generic metadata name.
            if (strMetaName == "SUBMISSION TYPE")
            {
                returnTable = DBApplicationRepository.GetApplicationKeyBySubmissionTypeMetaData(strMetaVal);
            }
            else
            {
                returnTable = DBApplicationRepository.GetApplicationKeyByMetaData(strMetaName, strMetaVal);
            }
            var apps = new SortedList<long, long>();
            foreach (var row in returnTable.Tables[0].Rows)
            {
                var key = Convert.ToInt64(((DataRow)row)[0]);
                if (availableAppList == null || availableAppList.ContainsKey(key))
                {
                    apps[key] = key;
                }
            }
            availableAppList = apps;
        }

        /// <summary>
        /// Refills appList from the merged applications. With customStatusKey 0 all are kept;
        /// otherwise only those whose collected statuses include it are kept. Example: key 12 with
        /// statuses {2, 5} is kept for status 5 and dropped for status 3. An application with no
        /// non-null status is dropped whenever a status is requested.
        /// </summary>
        private void ApplyStatusFilter(long customStatusKey, Dictionary<long, Models.SearchApplicationModel> allAppItems, Dictionary<long, List<long>> appStatus, ref List<Models.SearchApplicationModel> appList)
        {
            appList.Clear();
            if (customStatusKey == 0)
            {
                appList.AddRange(allAppItems.Values);
            }
            else
            {
                foreach (var item in allAppItems.Values)
                {
                    if (appStatus.ContainsKey(item.ApplicationKey) && appStatus[item.ApplicationKey].Contains(customStatusKey))
                    {
                        appList.Add(item);
                    }
                }
            }
        }
        #endregion

        #region NAME: MetaDataExistForApplication
        /// <summary>
        /// Decides whether one criterion matches an application, and an empty value never matches.
        /// APPLICATION ID matches by case-insensitive substring of the application name, so value
        /// 'abc' matches 'XABC-01'. Any other name matches only when the key is in the prebuilt
        /// candidate list, and never when that list is null.
        /// </summary>
        private bool MetaDataExistForApplication(string strMetaName, string strMetaVal, string applicationName, long applicationKey, SortedList<long, long> availableAppList = null)
        {
            if (string.IsNullOrEmpty(strMetaVal))
            {
                return false;
            }

            if (string.Compare(strMetaName, "APPLICATION ID", true) == 0)
            {
                if (applicationName.IndexOf(strMetaVal, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    return true;
                }
                return false;
            }

            return availableAppList?.ContainsKey(applicationKey) ?? false;
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Disposes the eCTD application and the repository only if they were created. It also
        /// clears the factories so the getters cannot create new ones. The service helper is
        /// dropped but not disposed.
        /// </summary>
        public void Dispose()
        {
            _ectdApplication?.Dispose();
            GetEctdApplication = null;

            _serviceHelper = null;
            GetServiceHelper = null;

            _dbApplicationRepository?.Dispose();
            GetDBApplicationRepository = null;
        }
        #endregion
    }
}
