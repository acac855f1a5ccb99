/*
 * Storage for saved advanced searches. A search filter and its criteria can be created, updated,
 * deleted and read by search key. Filters can be listed in full, as public, or as granted to a
 * user. Metadata attribute names and values are listed for building criteria, and each user's
 * favorite searches can be added, checked, removed and listed.
 */
using System.Collections.Generic;
using System.Data;
using System;
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface
{
    public interface IAdvancedSearchDBAccess
    {
        void CreateAdvancedSearchInfo(SearchFilter advancedSearch);
        void UpdateAdvancedSearchInfo(SearchFilter advancedSearch);
        void DeleteAdvancedSearch(long searchKey);
        SearchFilter GetAdvancedSearch(long searchKey, long userId);
        List<SearchFilter> GetGrantedSearchFilters(long userKey);
        List<SearchFilter> GetAllSearchFilter();
        void UpdateSearchCriteria(AdvancedSearchCriteria searchCriteria);
        void AddSearchCriteria(AdvancedSearchCriteria searchCriteria, long searchKey);
        void DeleteAdvanedSearchCriteria(long searchCriteriaKey);
        List<AdvancedSearchCriteria> GetSearchCriteriaList(long searchKey);
        List<MetadataSearchName> GetMetadataNameList();
        List<SearchFilter> GetAdvanceSearchPlublic();
        Dictionary<string, string> GetMetadataList();
        int InsertAdvancedSearchFavorite(long searchKey,long userId);
        int CheckExistedAdvancedSearchFavorite(long searchKey, long userId);
        int DeleteAdvancedSearchFavorite(long searchKey, long userId);
        List<FavoriteAdvancedSearch> GetFavoriteByUser(long userKey);
    }
}
