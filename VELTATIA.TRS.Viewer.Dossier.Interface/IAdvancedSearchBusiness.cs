/*
 * Defines the operations on saved search filters. It covers saving, reading with or without
 * criteria, deleting by a list of keys, per-user grants, public and favorite filters, and the
 * lists of dossier and metadata search names.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.Dossier.Interface
{
    public interface IAdvancedSearchBusiness
    {
        /// <summary>
        /// Takes a whole list of keys, unlike the other methods, which take one key.
        /// </summary>
        bool DeleteAdvancedSearch(List<long> searchKeyList);
        List<SearchFilter> GetGrantedSearchFilters(long userKey);
        List<DossierSearchName> GetDossierSearchNameList();
        List<MetadataSearchName> GetMetadataSearchNameList();
        bool SaveSearchFilter(long searchKey, long userKey);
        SearchFilter SaveAdvancedSearch(SearchFilter search);
        SearchFilter GetAdvanceSearchWithoutCriteria(long searchKey);
        SearchFilter GetAdvancedSearch(long searchKey);
        List<SearchFilter> GetAvailableSearchFilters();
        List<SearchFilter> GetAdvanceSearchPublicDataByUserkey();
        /// <summary>
        /// The favorite calls take only an id, with no user key, unlike GetFavoriteByUser.
        /// </summary>
        bool InsertAdvancedSearchFavorite(long id);
        bool DeleteAdvancedSearchFavorite(long id);
        List<SearchFilter> GetAllSearchFilter();
        List<FavoriteAdvancedSearch> GetFavoriteByUser(long userKey);
    }
}
