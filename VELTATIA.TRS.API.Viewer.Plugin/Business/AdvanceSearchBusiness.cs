/*
 * Turns saved advanced-search filters between the API model (AdvanceSearch with its criteria) and
 * the entity (SearchFilter) that the dossier layer stores, and applies the current user's rights,
 * time zone and preferences on the way. Each public method gets an IAdvancedSearchBusiness from
 * the container, built with a cached data-access object and CurrentUser from the base class. It
 * calls that business and maps the result with the private converter methods. Saving runs
 * IsModelValid first, then the duplicate-criteria check, then the write. Deleting resets the
 * user's stored search selection to 0, which GetUserSearchPreference then reads back.
 */
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.API.Viewer.Plugin.Models.AdvanceSearch;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using System.Threading.Tasks;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    public class AdvanceSearchBusiness : ViewerBaseBusiness
    {
        #region Fields Declaration
        /// <summary>
        /// Created on first use by GetAdvancedSearchDBAccess and then reused for the life of this
        /// instance, one for transactional access and one for non-transactional access.
        /// </summary>
        private IAdvancedSearchDBAccess _advancedSearchDBAccessWithTransaction;
        private IAdvancedSearchDBAccess _advancedSearchDBAccessWithoutTransaction;
        private UserManagementBussiness _userManagementBussiness;
        private ApiLoginService _apiLoginService;
        private ApiUserService _apiUserService;
        /// <summary>
        /// Shared by all instances; every failure path here logs through it before throwing.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(AdvanceSearchBusiness));
       
        #endregion
        #region Constructors
        /// <summary>
        /// Both API services are taken from the container rather than injected. The user-management
        /// business passed in is used only by IsAdmin.
        /// </summary>
        public AdvanceSearchBusiness(UserManagementBussiness userManagementBussiness)
        {
            _apiUserService = DIContainerAccess.Instance.Resolve<ApiUserService>();
            _apiLoginService = DIContainerAccess.Instance.Resolve<ApiLoginService>();
            _userManagementBussiness = userManagementBussiness;
        }

        /// <summary>
        /// The flag is passed to the container as the single constructor argument. The resolved
        /// object is stored in the matching field, so later calls with the same flag get the same
        /// instance.
        /// </summary>
        private IAdvancedSearchDBAccess GetAdvancedSearchDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
                return _advancedSearchDBAccessWithTransaction ?? (_advancedSearchDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IAdvancedSearchDBAccess>(new List<object> { true }));
            return _advancedSearchDBAccessWithoutTransaction ?? (_advancedSearchDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IAdvancedSearchDBAccess>(new List<object> { false }));
        }
        /// <summary>
        /// The user-group data access is resolved first with the transaction flag and then handed
        /// to the business as its constructor argument. Each call builds a new pair.
        /// </summary>
        protected IUserGroupBusiness CreateUserGroupBusiness(bool isTransaction = false)
        {
            var userGroupDBAccess = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface.IUserGroupDBAccess>(new List<object> { isTransaction });
            return DIContainerAccess.Instance.Resolve<IUserGroupBusiness>(new List<object> { userGroupDBAccess });
        }
        /// <summary>
        /// A new business object is resolved on every call, but it wraps the cached data access and
        /// the CurrentUser value at the time of the call.
        /// </summary>
        private VELTATIA.TRS.Viewer.Dossier.Interface.IAdvancedSearchBusiness GetAdvancedSearchBusiness(bool isTransaction = false)
        {
            return DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.Dossier.Interface.IAdvancedSearchBusiness>(new List<object> { GetAdvancedSearchDBAccess(isTransaction), CurrentUser });
        }

        /// <summary>
        /// Each read resolves a new ACL data access, always non-transactional, and a new privileges
        /// business around it.
        /// </summary>
        protected IUserPrivilegesBusiness UserPrivilegesBusiness
        {
            get
            {
                var aclEntryDBAccess = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface.IAclEntryDBAccess>(new List<object> { false });
                return DIContainerAccess.Instance.Resolve<IUserPrivilegesBusiness>(new List<object> { aclEntryDBAccess });
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Get all granted advance search
        /// </summary>
        public IEnumerable<AdvanceSearch> GetGrantedSearchFilters()
        {
            try
            {
                // Sorting with OrderByDescending on IsPublic puts public filters before private
                // ones, and each group is then ordered by name.
                IEnumerable<SearchFilter> searchFilters = GetAdvancedSearchBusiness()
                      .GetGrantedSearchFilters(CurrentUser.ID)
                      .OrderByDescending(s => s.IsPublic)
                      .ThenBy(s => s.SearchName);
                // The Select is deferred, so the mapping runs only when the caller enumerates the
                // result.
                return searchFilters?.Select(s => SearchFilter2AdvanceSearch(s));
            }
            catch (Exception ex)
            {
                _log.Error(@"Failed to get advance search", ex);
                // The caller gets a generic message only; the original exception goes to the log.
                throw new Exception("Failed to get all advance search");
            }
        }

        public List<AdvanceSearch> GetSearchFiltersForDeleteSection()
        {
            var user = _apiLoginService.User;
            var timeZone = _apiUserService.GetCurrentTimeZoneUser(user);
            var format = _apiUserService.GetUserDateTimeFormat(user);
            List<SearchFilter> searchFilters = new List<SearchFilter>();
            // Admins may delete any available filter. Everyone else may delete only granted
            // filters whose UserKey is their own ID.
            if (IsUserInAdminGroup(CurrentUser.ID))
            {
                searchFilters = GetAvailableSearchFilters();
            }
            else
            {
                searchFilters = GetAdvancedSearchBusiness().GetGrantedSearchFilters(CurrentUser.ID)
                        .Where(s => s.UserKey == CurrentUser.ID).ToList();
            }
            // Same ordering as GetGrantedSearchFilters, but materialised into a list so
            // CreatedDate can be changed in place.
            var results = searchFilters?.OrderByDescending(s => s.IsPublic)
                       .ThenBy(s => s.SearchName)
                       .Select(s => SearchFilter2AdvanceSearch(s)).ToList();
            results.ForEach(item =>
            {
                // Stored dates are in server-local time (SaveAdvancedSearch writes DateTime.Now),
                // so each one is moved into the user's zone before it is returned.
                item.CreatedDate = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(item.CreatedDate, timeZone);
            });
            return results;
        }
        public List<AdvanceSearch> GetSearchFiltersForEditSection()
        {
            var user = _apiLoginService.User;
            var timeZone = _apiUserService.GetCurrentTimeZoneUser(user);
            var format = _apiUserService.GetUserDateTimeFormat(user);
            List<SearchFilter> searchFilters = new List<SearchFilter>();
            // Unlike the delete list, a non-admin here gets every granted filter, including public
            // filters owned by other users.
            if (IsUserInAdminGroup(CurrentUser.ID))
            {
                searchFilters = GetAvailableSearchFilters();
            }
            else
            {
                searchFilters = (GetAdvancedSearchBusiness()
                .GetGrantedSearchFilters(CurrentUser.ID));
            }
            var results = searchFilters?.OrderByDescending(s => s.IsPublic)
                        .ThenBy(s => s.SearchName)
                        .Select(s => SearchFilter2AdvanceSearch(s))
                        .ToList();
            results.ForEach(item =>
            {
                item.CreatedDate = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(item.CreatedDate, timeZone);
            });
            return results;
        }

        private bool IsUserInAdminGroup(long userKey)
        {
            try
            {
                // Admin membership comes from IUserManagementService. This is a different test
                // from IsAdmin below, which checks for a system group.
                return DIContainerAccess.Instance.ResolveFunc<IUserManagementService, bool>(e => e.IsUserInAdminGroup(userKey));
            }
            catch (Exception ex)
            {
                _log.Error("Failed to check user in Adminitrators group.", ex);
                throw ex;
            }
        }
        private List<SearchFilter> GetAvailableSearchFilters()
        {
            try
            {
                // Returns every filter the dossier service reports as available, with no user
                // filtering. Only admins reach this call.
                return DIContainerAccess.Instance.ResolveFunc<IDossierService, List<SearchFilter>>(e => e.GetAvailableSearchFilters());
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get available search fitlers", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get Advanced Search
        /// </summary>
        /// <param name="searchKey"></param>
        /// <returns></returns>
        public AdvanceSearch GetAdvancedSearch(long searchKey)
        {
            // Starts from an empty model, so an unknown key returns a blank AdvanceSearch instead
            // of null.
            AdvanceSearch output = new AdvanceSearch();
            var entity = GetAdvancedSearchBusiness().GetAdvancedSearch(searchKey);
            if (entity != null)
            {
                output = SearchFilter2AdvanceSearch(entity);
            }
            return output;
        }

        /// <summary>
        ///  Get Dossier Name For Search Criteria Dropdown
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DossierSearchName> GetDossierSearchNameList()
        {
            // Entries are ordered by display Name. IsCriteriaValid matches against their Value.
            return GetAdvancedSearchBusiness().GetDossierSearchNameList().OrderBy(i => i.Name);
        }

        /// <summary>
        ///  Get Metadate Name For Search Criteria Dropdown
        /// </summary>
        /// <returns></returns>
        public IEnumerable<MetadataSearchName> GetMetadataSearchNameList()
        {
            // This business is built with only the non-transactional data access and without
            // CurrentUser, unlike the one from GetAdvancedSearchBusiness.
            var DBAccess = DIContainerAccess.Instance.Resolve<IAdvancedSearchDBAccess>(new List<object> { false });
            var metadataSearchNames = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.Dossier.Interface.IAdvancedSearchBusiness>(new List<object>
            {
                DBAccess
            }).GetMetadataSearchNameList();
            return metadataSearchNames.OrderBy(i => i.Name);
        }

        /// <summary>
        /// Check is public advanced search provilege
        /// </summary>
        /// <returns></returns>
        public bool IsPublicSearchPrivilege()
        {
            long currentUserKey = CurrentUser.ID;
            var applicationId = 6;
            // The raw privilege data is loaded for the current user and application and mapped
            // onto the ViewerAdminPrivileges flags.
            var userPrivileges = PrivilegeHelper.LoadPrivileges(typeof(ViewerAdminPrivileges),
                UserPrivilegesBusiness.GetUserViewerAdminPrivileges(currentUserKey, applicationId, true));
            bool output = false;
            // If no privileges are loaded, the answer stays false.
            if (userPrivileges != null)
            {
                output = userPrivileges.GetPrivilege(ViewerAdminPrivileges.ManageAdvancedSearch);
            }
            return output;
        }

        /// <summary>
        /// Save Filter User select for Dossier search
        /// </summary>
        /// <param name="searchKey"></param>
        /// <returns></returns>
        public bool SaveSearchFilter(long searchKey)
        {
            long userKey = CurrentUser.ID;
            // Stores the chosen search key as the current user's selection. DeleteAdvanceSearch
            // passes 0 to clear it.
            return GetAdvancedSearchBusiness().SaveSearchFilter(searchKey, userKey);
        }

        /// <summary>
        /// Get User Search Preference
        /// </summary>
        public string GetUserSearchPreference()
        {
            long userKey = CurrentUser.ID;
            var userGroupBusiness = CreateUserGroupBusiness();
            var userPreferences = userGroupBusiness.GetUserPreferences(userKey);
            // The match on the config name is exact and case-sensitive. A user with no such entry
            // gets "0".
            var config = userPreferences.FirstOrDefault(s => s.ConfigName.Equals(@"AdvancedSearch.SearchKey"));
            if (config == null)
                return "0";
            // The stored key is returned only if it still names a filter the user can see in the
            // edit list. For example, a stored "42" comes back as "42" while filter 42 is listed,
            // and as "0" once that filter is deleted or no longer granted.
            var listadvancedsearch = GetSearchFiltersForEditSection();
            if (listadvancedsearch != null)
                if (listadvancedsearch.Count > 0 && listadvancedsearch.Any(s => s.Id.ToString() == config.ConfigValue))
                    return config.ConfigValue;
            return "0";
        }

        private SearchFilter AdvanceSearch2SearchFilter(AdvanceSearch model)
        {
            // UserKey is always the current user, never the value in the model. CreatedDate and
            // Owner are not copied; SaveAdvancedSearch fills them in.
            return new SearchFilter()
            {
                Id = model.Id,
                IsPublic = model.IsPublic,
                SearchCriteriaList = model.SearchCriteriaList.Select(sc => AdvanceSearchCriteria2AdvancedSearchCriteria(sc)).ToList(),
                SearchName = model.SearchName,
                UserKey = CurrentUser.ID,
                IsFavorite = model.IsFavorite
            };
        }

        private AdvanceSearch SearchFilter2AdvanceSearch(SearchFilter entity)
        {
            // A null criteria list stays null rather than becoming empty. UserName is taken from
            // Owner and is null when no owner is loaded.
            var output = new AdvanceSearch
            {
                CreatedDate = entity.CreatedDate,
                Id = entity.Id,
                IsPublic = entity.IsPublic,
                SearchCriteriaList = entity.SearchCriteriaList?.Select(i => AdvancedSearchCriteria2AdvanceSearchCriteria(i)).ToList(),
                SearchName = entity.SearchName,
                UserKey = entity.UserKey,
                UserName = entity.Owner?.Name,
                IsFavorite = entity.IsFavorite
            };
            return output;
        }

        private AdvanceSearchCriteria AdvancedSearchCriteria2AdvanceSearchCriteria(AdvancedSearchCriteria entity)
        {
            return new AdvanceSearchCriteria
            {
                Id = entity.Id,
                AttributeName = entity.AttributeName,
                AttributeValue = entity.AttributeValue,
                CriteriaName = entity.CriteriaName,
                Filter = entity.Filter,
                ObjectType = entity.ObjectType,
                Operator = entity.Operator
            };
        }

        private AdvancedSearchCriteria AdvanceSearchCriteria2AdvancedSearchCriteria(AdvanceSearchCriteria model)
        {
            return new AdvancedSearchCriteria
            {
                AttributeName = model.AttributeName,
                AttributeValue = model.AttributeValue,
                CriteriaName = model.CriteriaName,
                Filter = model.Filter,
                Id = model.Id,
                ObjectType = model.ObjectType,
                Operator = model.Operator
            };
        }


        public AdvanceSearch SaveAdvancedSearch(AdvanceSearch model)
        {
            // A model with Id 0 is treated as new. This is read before the null check, and the
            // null-conditional keeps it from throwing.
            var isAdd = (model?.Id == 0);

            if (model == null)
                return null;
            // Validation runs before any mapping or data access, so an invalid model never reaches
            // the store.
            if (!IsModelValid(model))
            {
                _log.Info("AdvanceSearch model is invalid");
                throw new Exception("The provided model contains invalid values.");
            }
            var searchEntity = AdvanceSearch2SearchFilter(model);
            if (isAdd)
            {
                // New filters are stamped with server-local time, which the list methods later
                // convert to the user's zone.
                searchEntity.CreatedDate = DateTime.Now;
            }
            else
            {
                // For an update, the existing row is loaded without criteria only to carry its
                // CreatedDate and Owner over to the entity being saved.
                var entity = GetAdvancedSearchBusiness().GetAdvanceSearchWithoutCriteria(model.Id);
                searchEntity.CreatedDate = entity.CreatedDate;
                searchEntity.Owner = entity.Owner;
            }
            if (!CheckDuplicatedCriteria(searchEntity))
            {
                var result = GetAdvancedSearchBusiness().SaveAdvancedSearch(searchEntity);
                var output = result == null ? null : SearchFilter2AdvanceSearch(result);
                // Only newly added filters get UserName set, from the current user's name.
                if (isAdd && output != null)
                {
                    output.UserName = CurrentUser.Name;
                }
                return output;
            }
            _log.Info("Duplicated Search Criteria of the advanced search " + searchEntity.SearchName);
            // Duplicates are rejected with an exception instead of being saved.
            throw new Exception("Existed Search Criteria in this Advance Search.");

        }
        /// <summary>
        /// Criteria count as duplicates when both AttributeName and AttributeValue match ignoring
        /// case; Operator and Filter are not compared. For example, ("Status","Open") and
        /// ("status","OPEN") give a count of 2 and the method returns true. It relies on
        /// IsModelValid having already rejected empty values, and an empty list gives false.
        /// </summary>
        private bool CheckDuplicatedCriteria(SearchFilter advancedSearch)
        {
            var result = false;
            foreach (var criteria in advancedSearch.SearchCriteriaList)
            {
                // Each criterion is compared with the whole list, itself included, so a count
                // above 1 means another matching entry exists. The loop stops at the first such
                // hit.
                result = advancedSearch.SearchCriteriaList.Count(s => s.AttributeValue.Equals(criteria.AttributeValue, StringComparison.InvariantCultureIgnoreCase) && s.AttributeName.Equals(criteria.AttributeName, StringComparison.InvariantCultureIgnoreCase)) > 1;
                if (result)
                {
                    break;
                }
            }
            return result;
        }

        public async Task<bool> DeleteAdvanceSearch(List<long> searchIds)
        {
            try
            {
                // A null or empty list returns false without calling the service. The
                // Task.FromResult wrappers only give the synchronous result an async signature.
                if (searchIds == null || !searchIds.Any())
                    return await Task.FromResult(false);

                var result = DIContainerAccess.Instance.ResolveFunc<IDossierService, bool>(e => e.DeleteAdvanedSearch(searchIds));
                if (result)
                {
                    // After a successful delete, the user's saved selection is reset to 0, so it
                    // cannot point at a removed filter.
                    SaveSearchFilter(0);
                }
                return await Task.FromResult(result);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to delete advanced search", ex);
                // The original exception is kept as the inner exception, under a fixed message.
                throw new Exception("DeleteAdvancedSearch", ex);
            }
        }
        /// <summary>
        /// Get Advance Search Public Data (Each Tenant)
        /// </summary>
        public List<AdvanceSearch> GetAdvanceSearchPublicData()
        {
            // Uses the same public-first, then name, ordering as the other lists.
            var thisSearchFilter = GetAdvancedSearchBusiness()
                .GetAdvanceSearchPublicDataByUserkey()
                .OrderByDescending(s => s.IsPublic)
                .ThenBy(s => s.SearchName);

            var advancedSearches = thisSearchFilter?.Select(s => SearchFilter2AdvanceSearch(s)).ToList();

            return advancedSearches;
        }

        #endregion
        #region Favorite
        public bool InsertAdvancedSearchFavorite(AdvancedSearchFavoriteModel model)
        {
            // Only the model's Id is used. The business resolves the user through the CurrentUser
            // it was built with.
            return GetAdvancedSearchBusiness().InsertAdvancedSearchFavorite(model.Id);
        }

        public bool DeleteAdvancedSearchFavorite(AdvancedSearchFavoriteModel model)
        {
            return GetAdvancedSearchBusiness().DeleteAdvancedSearchFavorite(model.Id);
        }

        /// <summary>
        /// Share Feature
        /// Get All Search Filter
        /// </summary>
        public List<SearchFilter> GetAllSearchFilter()
        {
            return GetAdvancedSearchBusiness().GetAllSearchFilter();
        }

        /// <summary>
        /// Get Favirote by user key
        /// </summary>
        public List<FavoriteAdvancedSearch> GetFavoriteByUser(long userKey)
        {
            return GetAdvancedSearchBusiness().GetFavoriteByUser(userKey);
        }
        #endregion

        #region Validate Advanced Search
        /// <summary>
        /// Checks in order, and the first failure returns false: a non-empty name, at least one
        /// criterion, then every criterion.
        /// </summary>
        public bool IsModelValid(AdvanceSearch model)
        {
            if (string.IsNullOrEmpty(model.SearchName)) return false;

            if (model.SearchCriteriaList == null || !model.SearchCriteriaList.Any()) return false;

            foreach (var criteria in model.SearchCriteriaList)
            {
                if (!IsCriteriaValid(criteria))
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Each call fetches both the metadata and dossier name lists again, so a model with n
        /// criteria costs 2n lookups.
        /// </summary>
        public bool IsCriteriaValid(AdvanceSearchCriteria criteria)
        {
            if (!Enum.IsDefined(typeof(SearchCriteriaType), criteria.ObjectType))
                return false;
            if (string.IsNullOrEmpty(criteria.CriteriaName))
                return false;
            var metadataSearchNames = GetMetadataSearchNameList();
            var dossierSearchNames = GetDossierSearchNameList();

            // AttributeName must equal the Value of some metadata or dossier entry. A null name
            // simply fails to match here, and the next check rejects it.
            bool containsItem = metadataSearchNames.Any(item => item.Value == criteria.AttributeName)
                             || dossierSearchNames.Any(item => item.Value == criteria.AttributeName);
            if (string.IsNullOrEmpty(criteria.AttributeName) || !containsItem)
                return false;
            // The Filter and Operator values are checked against their enums, so an out-of-range
            // integer is rejected even though it casts.
            if (!Enum.IsDefined(typeof(FilterType), criteria.Filter))
                return false;
            if (string.IsNullOrEmpty(criteria.AttributeValue))
                return false;
            if (!Enum.IsDefined(typeof(SearchOperator), criteria.Operator))
                return false;

            return true;
        }
        /// <summary>
        /// Returns true as soon as the user belongs to any group flagged IsSystem. A user with no
        /// groups returns false.
        /// </summary>
        public bool IsAdmin(long userKey)
        {
            var groupOfUser = _userManagementBussiness.GetGroupOfUser(userKey);
            foreach (var grp in groupOfUser)
            {
                if (grp.IsSystem)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
