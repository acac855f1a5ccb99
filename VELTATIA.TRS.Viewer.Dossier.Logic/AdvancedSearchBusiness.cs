/*
 * Manages saved advanced search filters: it lists them with their owners attached, saves them
 * after checking that the name is unique, and stores a user's chosen search key as a user
 * preference. Simple reads use the injected _dbAccess directly. Multi-step writes run in lambdas
 * passed to the base-class ExecuteActionWithoutDbTransaction, which supplies the access object.
 * SaveAdvancedSearch first calls CheckExistingSearchName, which loads the granted filters, and
 * then SaveAdvancedSearchInfo, which adds or updates depending on the Id; an update ends by
 * deleting stored criteria that are missing from the incoming list. Most public methods log a
 * failure and rethrow it as AdvancedSeachException with a message key, while the two favorite
 * methods return false instead.
 */
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Entity.Exceptions;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.Viewer.Dossier.Logic
{
    /// <summary>
    /// AdvancedSearch business class for handling Advanced Search related process.
    /// <para>Version: 1.0.0</para>
    /// <para>Created Date: Nov 22, 2018 9:40:40 AM</para>
    /// </summary>
    public class AdvancedSearchBusiness : BaseBusiness, IAdvancedSearchBusiness
    {
        /// <summary>
        /// A single static logger shared by every instance; each catch block writes the original
        /// exception here, because the exception rethrown to callers carries only a key and a
        /// message.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(AdvancedSearchBusiness));

        /// <summary>
        /// Used by the direct read calls; the lambda-based writes work on the parameter handed in
        /// by ExecuteActionWithoutDbTransaction, not on this field.
        /// </summary>
        private IAdvancedSearchDBAccess _dbAccess = null;

        /// <summary>
        /// Constructor of AdvancedSearchBusiness class.
        /// </summary>
        /// <param name="user"></param>
        public AdvancedSearchBusiness(IAdvancedSearchDBAccess dbAccess, TrsVwrUser user) : base(user)
        {
            // There is no null check. A null dbAccess only shows up when a read method first uses
            // it inside its try block, where it is reported as an AdvancedSeachException.
            _dbAccess = dbAccess;
        }

        /// <summary>
        /// Delete the advanced searches by search keys.
        /// </summary>
        /// <param name="searchKeyList"></param>
        /// <returns></returns>
        public bool DeleteAdvancedSearch(List<long> searchKeyList)
        {
            // Stays false only on paths that never reach the return, because the catch always
            // throws. In practice the method returns true or throws.
            bool result = false;

            try
            {
                // Keys are deleted one call at a time in list order. The first failure stops the
                // loop, and this method does not restore keys that were already deleted.
                this.ExecuteActionWithoutDbTransaction<IAdvancedSearchDBAccess>(e =>
                {
                    foreach (long item in searchKeyList)
                    {
                        e.DeleteAdvancedSearch(item);
                    }
                });

                // An empty list performs no deletes and still returns true. A null list fails in
                // the foreach and is rethrown as the wrapped exception below.
                result = true;
            }
            catch (Exception ex)
            {
                _log.Error("Faield to delete list of advanced search", ex);
                // Callers get only this key and message; the underlying cause is available only
                // through the log entry above.
                throw new AdvancedSeachException("AdvancedSeach.FailureDeletingSearch", "Failed to delete a list of advanced search");
            }

            return result;
        }

        /// <summary>
        /// Get a list of search name list by user key.
        /// </summary>
        /// <param name="userKey"></param>
        /// <returns></returns>
        public List<SearchFilter> GetGrantedSearchFilters(long userKey)
        {
            List<SearchFilter> result;
            try
            {
                // Gets the filters granted to the given user. Their Owner is then filled in from
                // the full user list, which is loaded once rather than once per filter.
                List<SearchFilter> filters = _dbAccess.GetGrantedSearchFilters(userKey);

                List<TrsVwrUser> users = this.ExecuteActionWithoutDbTransaction<IUserGroupDBAccess, List<TrsVwrUser>>(e => e.GetUsers(true));

                foreach (SearchFilter item in filters)
                {
                    // Owner lookup is a linear scan matching user ID to the filter's UserKey, so
                    // the cost grows as filters times users.
                    TrsVwrUser ownerUser = users.FirstOrDefault(u => u.ID.Equals(item.UserKey));

                    // A filter whose UserKey matches no loaded user keeps whatever Owner the data
                    // layer gave it.
                    if (ownerUser != null)
                    {
                        item.Owner = ownerUser;
                    }
                }

                // Sorted by name with the default string comparer. OrderBy is stable, so filters
                // with equal names keep the order the data layer returned.
                result = filters.OrderBy(s => s.SearchName).ToList();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get a list of Advanced Search", ex);
                throw new AdvancedSeachException("AdvancedSeach.FailureGettingSearch", "Failed to get a list of Advanced Search");
            }
            return result;
        }

        /// <summary>
        /// Get advanced search attribute name list.
        /// </summary>
        /// <returns></returns>
        public List<DossierSearchName> GetDossierSearchNameList()
        {
            try
            {
                List<DossierSearchName> result = new List<DossierSearchName>();

                // Built from the in-memory configuration singleton rather than the database, in
                // the order that configuration lists the criteria.
                foreach (DossierSearchCriteria item in DossierCriteriaConfiguration.Instance.DossierSearchCriteriaList)
                {
                    // Value carries the criteria's identifier and Name carries its display text,
                    // matching the Name/Value shape of the metadata list.
                    result.Add(new DossierSearchName() { Name = item.Criteria.DisplayName, Value = item.Criteria.Value });
                }

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get a list of Dossier Criteria Name", ex);
                throw new AdvancedSeachException("AdvancedSeach.FailureGettingDossierCriteria", "Failed to get list of attribute name");
            }
        }

        /// <summary>
        /// Get metadata search name list from DB.
        /// </summary>
        /// <returns></returns>
        public List<MetadataSearchName> GetMetadataSearchNameList()
        {
            try
            {
                // Straight pass-through. GetAdvancedSearch also uses this list to turn metadata
                // attribute values into display names.
                return _dbAccess.GetMetadataNameList();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get a list of Attribute name list", ex);
                throw new AdvancedSeachException("AdvancedSeach.FailureGettingAttributeCriteria", "Failed to get list of attribute name");
            }
        }




        /// <summary>
        /// Save search filter.
        /// </summary>
        /// <param name="searchKey"></param>
        /// <param name="userKey"></param>
        /// <returns></returns>
        public bool SaveSearchFilter(long searchKey, long userKey)
        {
            // Both user-group objects are resolved from the container here instead of being
            // injected. The resolved DB access object is passed in as the constructor argument of
            // the business object.
            try
            {
                // get user group dbaccess object from Container.
                IUserGroupDBAccess userGroupDBAccess = DIContainerAccess.Instance.Resolve<IUserGroupDBAccess>(new List<object>() { false });

                // get user group business object from Container.
                IUserGroupBusiness userGroupBussiness = DIContainerAccess.Instance.Resolve<IUserGroupBusiness>(new List<object>() { userGroupDBAccess });

                // A single preference entry whose value is the search key as text; for example,
                // searchKey 42 is stored as "42" for userKey.
                List<UserPreference> filters = new List<UserPreference>()
                {
                    new UserPreference()
                    {
                        // The preference is stored under this fixed config name, so any code
                        // reading the chosen search back must use the same string.
                        ConfigName = "AdvancedSearch.SearchKey",
                        ConfigValue = $"{searchKey}",
                        UserKey = userKey
                    }
                };

                // Save user search key and save user preference
                filters = userGroupBussiness.SaveUserPreferences(filters);

                // Success is judged by the Ids that come back. For example, a returned Id of 15
                // gives true, while 0 or a negative Id means the entry was not stored and gives
                // false.
                return (!filters.Exists(s => s.Id <= 0)); // return true if all are successfull.
            }
            catch (Exception ex)
            {
                _log.Error("Failed to save a search filter", ex);
                throw new AdvancedSeachException("AdvancedSearch.FailureSaveFilter", "Failed to save an search filter");
            }
        }

        /// <summary>
        /// Save an advanced search filter.
        /// </summary>
        /// <param name="search"> the Search data.</param>
        /// <returns></returns>
        public SearchFilter SaveAdvancedSearch(SearchFilter search)
        {
            try
            {
                // Uniqueness is checked against the filters granted to the current user, using
                // CurrentUser.ID rather than the UserKey held on the search.
                if (!CheckExistingSearchName(search, this.CurrentUser.ID))
                {
                    return SaveAdvancedSearchInfo(search);
                }
                else
                {
                    _log.Error($"Existed the Search name: {search.SearchName} for saving data");
                    // A duplicate name is both logged and thrown under the ExistingSearch key, so
                    // callers can tell a name clash apart from a storage failure.
                    throw new AdvancedSeachException("AdvancedSeach.ExistingSearch", $"Existed the search name: {search.SearchName} for saving data");
                }
            }
            catch (AdvancedSeachException ex)
            {
                // Only AdvancedSeachException is caught here; any other exception type leaves this
                // method unwrapped.
                throw ex;
            }

        }


        /// <summary>
        /// Get advanced search infomation.
        /// </summary>
        /// <param name="searchKey"></param>
        /// <returns></returns>
        public SearchFilter GetAdvanceSearchWithoutCriteria(long searchKey)
        {
            try
            {
                // The lookup is scoped to the current user. A missing or inaccessible search
                // returns null instead of throwing.
                SearchFilter filter = _dbAccess.GetAdvancedSearch(searchKey, this.CurrentUser.ID);

                if (filter == null)
                {
                    return null;
                }

                // The owner is fetched separately by the filter's UserKey, so this costs one extra
                // lookup per call.
                IUserGroup user = this.ExecuteActionWithoutDbTransaction<IUserGroupDBAccess, IUserGroup>(e => e.GetUserGroup(filter.UserKey));

                // Owner is set only when the returned group is a TrsVwrUser; any other IUserGroup
                // implementation leaves Owner unset.
                if (user != null && user is TrsVwrUser)
                {
                    filter.Owner = user as TrsVwrUser;
                }

                return filter;
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to GetBasicSearch by key: {searchKey}", ex);
                throw new AdvancedSeachException("AdvancedSearch.FailureGettingSearch", "Failed to get an advanced search");
            }
        }

        /// <summary>
        /// Get Advanced Search infomation and search criterias
        /// </summary>
        /// <param name="searchKey"></param>
        /// <returns></returns>
        public SearchFilter GetAdvancedSearch(long searchKey)
        {
            try
            {
                SearchFilter filter = _dbAccess.GetAdvancedSearch(searchKey, this.CurrentUser.ID);

                if (filter != null)
                {
                    // Criteria are stored apart from the search header and are loaded by key only
                    // after the header lookup succeeds.
                    filter.SearchCriteriaList = _dbAccess.GetSearchCriteriaList(searchKey);

                    // The metadata list is loaded once before the loop. If it fails, its
                    // AdvancedSeachException is caught below and wrapped again under
                    // FailureGettingSearch.
                    List<MetadataSearchName> metadataList = GetMetadataSearchNameList();

                    foreach (AdvancedSearchCriteria criteria in filter.SearchCriteriaList)
                    {
                        switch (criteria.ObjectType)
                        {
                            case SearchCriteriaType.DOSSIER:
                                // Dossier criteria have no lookup table here, so the raw attribute
                                // name is used as the display name.
                                criteria.CriteriaName = criteria.AttributeName;
                                break;
                            case SearchCriteriaType.METADATA:
                                // Matched case-insensitively on Value. For example, AttributeName
                                // "title" matches an entry whose Value is "TITLE", and that
                                // entry's Name becomes the display name.
                                MetadataSearchName metadata = metadataList.FirstOrDefault(s => s.Value.Equals(criteria.AttributeName, StringComparison.InvariantCultureIgnoreCase));

                                // When no metadata entry matches, CriteriaName stays as loaded.
                                // Criteria of any other ObjectType are not touched at all.
                                if (metadata != null)
                                {
                                    criteria.CriteriaName = metadata.Name;
                                }
                                break;
                        }
                    }
                }

                return filter;
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to GetAdvancedSearch by key: {searchKey}", ex);
                throw new AdvancedSeachException("AdvancedSearch.FailureGettingSearch", "Failed to save an advanced search");
            }
        }

        /// <summary>
        /// Get a list of saved search filters.
        /// </summary>
        /// <returns></returns>
        public List<SearchFilter> GetAvailableSearchFilters()
        {
            List<SearchFilter> result;
            try
            {
                // Takes every filter in the system rather than only the granted ones, then
                // attaches owners the same way GetGrantedSearchFilters does.
                List<SearchFilter> filters = _dbAccess.GetAllSearchFilter();

                List<TrsVwrUser> users = this.ExecuteActionWithoutDbTransaction<IUserGroupDBAccess, List<TrsVwrUser>>(e => e.GetUsers(true));

                foreach (SearchFilter item in filters)
                {
                    TrsVwrUser ownerUser = users.FirstOrDefault(u => u.ID.Equals(item.UserKey));

                    if (ownerUser != null)
                    {
                        item.Owner = ownerUser;
                    }
                }

                // Uses the same stable name sort as the granted list, so both lists come back in
                // the same order for matching names.
                result = filters.OrderBy(s => s.SearchName).ToList();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get available search filters in system", ex);
                throw new AdvancedSeachException("AdvancedSeach.FailureGettingSearch", "available search filters in system.");
            }
            return result;
        }

        /// <summary>
        ///  Get a list of public search filters.
        /// </summary>
        /// <returns></returns>
        public List<SearchFilter> GetAdvanceSearchPublicDataByUserkey()
        {
            List<SearchFilter> filters, result;
            try
            {
                // Public filters are returned without owners attached, unlike the two other sorted
                // list methods.
                filters = _dbAccess.GetAdvanceSearchPlublic();

                result = filters.OrderBy(s => s.SearchName).ToList();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get a list of Advanced Search", ex);
                throw new AdvancedSeachException("AdvancedSeach.FailureGettingSearch", "Failed to get a list of Advanced Search");
            }
            return result;
        }

        /// <summary>
        /// Insert AdvancedSearch Favorite 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool InsertAdvancedSearchFavorite(long id)
        {
            try
            {
                long result = _dbAccess.InsertAdvancedSearchFavorite(id, this.CurrentUser.ID);
                // Any positive count from the data layer counts as success; zero means nothing was
                // inserted.
                return result > 0;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to InsertAdvancedSearchFavorite", ex);
                // Failures are logged and turned into false, so callers cannot tell a storage
                // error from a zero-row result.
                return false;
            }
        }

        /// <summary>
        /// Delete Advanced Search Favorite 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool DeleteAdvancedSearchFavorite(long id)
        {
            try
            {
                long result = _dbAccess.DeleteAdvancedSearchFavorite(id, this.CurrentUser.ID);
                // As with insert, only a positive count means a favorite row of the current user
                // was removed.
                return result > 0;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to DeleteAdvancedSearchFavorite", ex);
                // Like the insert, this method returns false instead of throwing.
                return false;
            }
        }

        /// <summary>
        /// Get All Search Filter
        /// </summary>
        /// <returns></returns>
        public List<SearchFilter> GetAllSearchFilter()
        {
            try
            {
                // Returned unsorted and without owners, unlike GetAvailableSearchFilters, which
                // reads the same data.
                return _dbAccess.GetAllSearchFilter();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetAllSearchFilter", ex);
                throw new AdvancedSeachException("AdvancedSearch.FailureGettingSearch", "Failed to get the list search filters of Advanced Search");
            }
        }

        /// <summary>
        /// Get Favorite Seach by user
        /// </summary>
        /// <returns></returns>
        public List<FavoriteAdvancedSearch> GetFavoriteByUser(long userKey)
        {
            try
            {
                // Takes the user key from the caller instead of CurrentUser, so it can read
                // another user's favorites.
                return _dbAccess.GetFavoriteByUser(userKey);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetFavoriteByUser", ex);
                throw new AdvancedSeachException("AdvancedSearch.FailureGettingSearch", "Failed to get the list favorite search filters of Advanced Search");
            }
        }

        /// <summary>
        /// Check the existing Search Name while saving a search filter.
        /// </summary>
        /// <param name="search"></param>
        /// <returns> TRUE if existing search name, FALSE if not existing search name</returns>
        private bool CheckExistingSearchName(SearchFilter search, long userKey)
        {
            bool isExisting = false;

            // A null search is reported as not existing, so the check passes.
            if (search != null)
            {
                // Loaded through GetGrantedSearchFilters, so a failure here already arrives as an
                // AdvancedSeachException.
                List<SearchFilter> searchList = GetGrantedSearchFilters(userKey).ToList();


                // An Id of zero or below marks a search that has never been stored; the same rule
                // picks add or update when saving.
                if (search.Id <= 0)// adding new search
                {
                    isExisting = IsExistingSearchNameWhenAddingNewSearch(search, userKey, searchList);
                }
                else
                {
                    isExisting = IsExistingSearchNameWhenUpdatingSearch(search, userKey, searchList);
                }
            }

            return isExisting;
        }

        /// <summary>
        /// Check existing search name while user is adding new search filter
        /// </summary>
        /// <param name="search"></param>
        /// <param name="userKey"></param>
        /// <param name="searchList"></param>
        /// <returns></returns>
        private bool IsExistingSearchNameWhenAddingNewSearch(SearchFilter search, long userKey, List<SearchFilter> searchList)
        {
            // check the existing search name
            if (search.IsPublic)
            {
                // A public search clashes with any granted name regardless of its owner. For
                // example, "reports" from another user blocks a new public "Reports".
                return searchList.Exists(s => s.SearchName.Equals(search.SearchName, StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                // A private search clashes only with the user's own filters of the same name,
                // ignoring case.
                return searchList.Exists(s => s.UserKey == userKey && s.SearchName.Equals(search.SearchName, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Check existing search name while user is updating search filter
        /// </summary>
        /// <param name="search"></param>
        /// <param name="userKey"></param>
        /// <param name="searchList"></param>
        /// <returns></returns>
        private bool IsExistingSearchNameWhenUpdatingSearch(SearchFilter search, long userKey, List<SearchFilter> searchList)
        {
            if (search.IsPublic)
            {
                // Excluding the search's own Id lets an update keep its current name while still
                // blocking names used by other filters.
                return searchList.Exists(s => s.Id != search.Id && s.SearchName.Equals(search.SearchName, StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                // In the private case, names are compared only within the user's own filters,
                // again excluding the search itself.
                return searchList.Exists(s => s.UserKey == userKey && s.Id != search.Id && s.SearchName.Equals(search.SearchName, StringComparison.InvariantCultureIgnoreCase));
            }
        }


        /// <summary>
        /// Save advanced search infomation.
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        private SearchFilter SaveAdvancedSearchInfo(SearchFilter search)
        {
            try
            {
                // The same Id rule as in CheckExistingSearchName, so the uniqueness check and the
                // write always agree on add versus update.
                if (search.Id <= 0)// adding
                {
                    AddAdvancedSearch(search);
                }
                else//updating
                {
                    UpdateAdvancedSearch(search);
                }

                // The same instance that was passed in is returned, carrying whatever state the
                // data-layer calls left on it.
                return search;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to save an advanced search", ex);
                // Wraps any add or update failure under the FailureSaving key, naming the search
                // in the message.
                throw new AdvancedSeachException("AdvancedSeach.FailureSaving", $"Failed to save an advanced search name: {search.SearchName}");
            }
        }

        /// <summary>
        /// Add an advanced search including Search info and criterias
        /// </summary>
        /// <param name="search"></param>
        private void AddAdvancedSearch(SearchFilter search)
        {
            this.ExecuteActionWithoutDbTransaction<IAdvancedSearchDBAccess>(e =>
            {
                // The search header is written first because each criterion below is linked
                // through search.Id, read after this call.
                e.CreateAdvancedSearchInfo(search);

                foreach (AdvancedSearchCriteria item in search.SearchCriteriaList)
                {
                    // Each criterion is added with its own call, in list order. An empty list
                    // leaves the search with no criteria.
                    e.AddSearchCriteria(item, search.Id);
                }
            });
        }

        /// <summary>
        /// Update an advanced search
        /// </summary>
        /// <param name="advancedSearch"></param>
        private void UpdateAdvancedSearch(SearchFilter advancedSearch)
        {
            this.ExecuteActionWithoutDbTransaction<IAdvancedSearchDBAccess>(e =>
            {
                // The header is updated first. Then each incoming criterion is added when its Id
                // is zero or below, or updated otherwise.
                e.UpdateAdvancedSearchInfo(advancedSearch);

                foreach (AdvancedSearchCriteria item in advancedSearch.SearchCriteriaList)
                {
                    if (item.Id <= 0) // adding
                    {
                        e.AddSearchCriteria(item, advancedSearch.Id);
                    }
                    else // updating
                    {
                        e.UpdateSearchCriteria(item);
                    }
                }

                // Runs after the adds and updates, on the same access object. It removes stored
                // criteria that the incoming list no longer carries.
                DeleteSearchCriteria(e, advancedSearch);
            });
        }

        /// <summary>
        /// Delete the search criterias.
        /// </summary>
        /// <param name="dbAccess">the IAdvancedSearchDBAccess object.</param>
        /// <param name="advancedSearch">SearchFilter object.</param>
        private void DeleteSearchCriteria(IAdvancedSearchDBAccess dbAccess, SearchFilter advancedSearch)
        {
            // Re-reads the stored criteria, so the comparison uses the current database rows
            // rather than a list cached earlier.
            List<AdvancedSearchCriteria> previousCriteriaList = dbAccess.GetSearchCriteriaList(advancedSearch.Id);

            // Compares by Id only. For example, stored Ids 3, 5 and 8 against incoming Ids 3, 8
            // and 0 select only 5 for deletion.
            List<AdvancedSearchCriteria> exceptionList = GetExceptionCriteriaList(advancedSearch.SearchCriteriaList, previousCriteriaList);

            foreach (AdvancedSearchCriteria item in exceptionList)
            {
                // Criteria are deleted one by one by their stored Id.
                dbAccess.DeleteAdvanedSearchCriteria(item.Id);
            }
        }

        /// <summary>
        /// Get a list of exception criteria
        /// </summary>
        /// <param name="currentList"></param>
        /// <param name="previousList"></param>
        /// <returns></returns>
        private List<AdvancedSearchCriteria> GetExceptionCriteriaList(List<AdvancedSearchCriteria> currentList, List<AdvancedSearchCriteria> previousList)
        {
            List<AdvancedSearchCriteria> exceptionList = new List<AdvancedSearchCriteria>();

            foreach (AdvancedSearchCriteria item in previousList)
            {
                // A stored criterion is kept when any incoming criterion has the same Id; each
                // check scans the whole current list.
                if (currentList.FirstOrDefault(s => (s.Id == item.Id)) == null)
                {
                    exceptionList.Add(item);
                }
            }

            // Holds stored criteria with no matching incoming Id. If previousList is empty, the
            // result is empty too.
            return exceptionList;
        }

    }
}
