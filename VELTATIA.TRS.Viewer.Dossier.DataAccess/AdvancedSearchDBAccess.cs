/*
 * Stores saved advanced searches, their criteria rows and each user's favorite links, and reads
 * them back as SearchFilter, AdvancedSearchCriteria, FavoriteAdvancedSearch and MetadataSearchName
 * objects. Writes use stored procedures or parameterized SQL through the inherited _dbAccess, and
 * inserts copy the generated ID back onto the entity passed in. A caller therefore creates a
 * search first and then adds criteria under its Id. Reads turn each DataRow into an entity through
 * the private DB2 helpers, and GetAdvancedSearch also asks the favorite table whether the
 * requesting user has marked the search. Most methods log a failure and throw it again.
 */
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>
    /// Data-access class for saved searches; every database call goes through the _dbAccess member
    /// it gets from GeneralDBAccess.
    /// </summary>
    public class AdvancedSearchDBAccess: GeneralDBAccess, IAdvancedSearchDBAccess
    {
        /// <summary>
        /// One logger per class type, shared by every catch block below.
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger(typeof(AdvancedSearchDBAccess));

        public AdvancedSearchDBAccess()
        {

        }

        /// <summary>
        /// Passes the transaction flag to GeneralDBAccess; this class does no transaction handling
        /// of its own.
        /// </summary>
        public AdvancedSearchDBAccess(bool usingTransaction) : base(usingTransaction)
        {

        }

        /// <summary>
        /// Inserts a search header and writes the new key back to advancedSearch.Id, so the
        /// caller's object changes in place.
        /// </summary>
        public void CreateAdvancedSearchInfo(SearchFilter advancedSearch)
        {
            try
            {
                IVwrDbCommand dbCommand = _dbAccess.GetCommandInstance("spVWRInsertSearch");
        
                dbCommand.CommandType = CommandType.StoredProcedure;
                // The output parameter is seeded with 0L so the provider treats it as a 64-bit
                // value that can hold the generated ID.
                dbCommand.AddOutParameter("ID", 0L);
                dbCommand.AddParameter("USERKEY", advancedSearch.UserKey);
                dbCommand.AddParameter("SEARCHNAME", advancedSearch.SearchName);
                // The bool becomes 1 or 0; DB2AdvanceSearch accepts this back as "1" (or "true").
                dbCommand.AddParameter("ISPUBLIC", advancedSearch.IsPublic ? 1 : 0);
                dbCommand.AddParameter("CREATEDDATE", advancedSearch.CreatedDate);

                int result = _dbAccess.ExecuteNonQuery(dbCommand);
                // The generated key is read only after ExecuteNonQuery has run, because the output
                // value does not exist before then.
                advancedSearch.Id = Util.Db2Long(dbCommand.GetOuputParamValue());

            }
            catch (Exception ex)
            {
                // Every public method except GetMetadataList logs here and throws the same
                // exception again, so callers still receive the failure.
                _log.Error("Failed to create advanced search info", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Sends only ID, SEARCHNAME and ISPUBLIC, so this call does not change the owner or the
        /// created date.
        /// </summary>
        public void UpdateAdvancedSearchInfo(SearchFilter advancedSearch)
        {
            try
            {
                IVwrDbCommand dbCommand = _dbAccess.GetCommandInstance("spVWRUpdateSearch");
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.AddParameter("ID", advancedSearch.Id);
                dbCommand.AddParameter("SEARCHNAME", advancedSearch.SearchName);
                dbCommand.AddParameter("ISPUBLIC", advancedSearch.IsPublic ? 1 : 0);

                int result = _dbAccess.ExecuteNonQuery(dbCommand);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to update advanced search info", ex);
                throw ex;
            }

        }
        /// <summary>
        /// Removes a saved search in two steps, favorites first and then the search itself.
        /// </summary>
        public void DeleteAdvancedSearch(long searchKey)
        {
            try
            {
                // Table and column names are fixed literals in the format string; only the key
                // value is passed as a parameter.
                string deleteADVFavorite = String.Format("delete from {0} where {1} = ?", "VWR_FAVORITE_ADVANCEDSEARCH", "ADVANCEDSEARCHKEY");
                IVwrDbCommand dbCommand = _dbAccess.GetCommandInstance(deleteADVFavorite);
                dbCommand.AddParameter("ADVANCEDSEARCHKEY", searchKey);
                // Every user's favorite link to this search is deleted before the search row, so
                // no favorite still refers to a removed search.
                int resultFavorite = _dbAccess.ExecuteNonQuery(dbCommand);

                // A separate command object is built for the stored procedure and does not reuse
                // the first SQL command.
                IVwrDbCommand dbCommand2 = _dbAccess.GetCommandInstance("spVWRDeleteSearch");
                dbCommand2.CommandType = CommandType.StoredProcedure;
                dbCommand2.AddParameter("ID", searchKey);
                int result = _dbAccess.ExecuteNonQuery(dbCommand2);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to delete an advanced search", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Returns null unless exactly one row matches the key; zero rows or duplicate rows both
        /// give null.
        /// </summary>
        public SearchFilter GetAdvancedSearch(long searchKey, long userId)
        {
            try
            {
                SearchFilter searchFilter = null;

                string sql = "SELECT * FROM VWR_ADVANCEDSEARCH WHERE id = ?";
                IVwrDbCommand dbCommand = _dbAccess.GetCommandInstance(sql);
                dbCommand.AddParameter("ID", searchKey);

                DataTable dataTable = _dbAccess.ExecuteQuery(dbCommand);
                if (dataTable != null && dataTable.Rows.Count == 1)
                {
                    searchFilter = DB2AdvanceSearch(dataTable.Rows[0]);
                    // IsFavorite depends on who asks: the same search can be a favorite for one
                    // userId and not for another.
                    int resultCheckExist = this.CheckExistedAdvancedSearchFavorite(searchKey, userId);
                    // A count of 2 (duplicate favorite rows) still gives true; only 0 gives false.
                    searchFilter.IsFavorite = resultCheckExist > 0 ? true : false;
                }
                  

                return searchFilter;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get an advanced search", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the user's own searches plus every public one in a single query, so a public
        /// search owned by this user appears once and not twice.
        /// </summary>
        public List<SearchFilter> GetGrantedSearchFilters(long userKey)
        {
            try
            {
                List<SearchFilter> filters = new List<SearchFilter>();

                string sql = "SELECT * FROM VWR_ADVANCEDSEARCH WHERE userkey = ? OR ispublic = 1";
                IVwrDbCommand dbCommand = _dbAccess.GetCommandInstance(sql);
                dbCommand.AddParameter("userkey", userKey);

                DataTable dataTable = _dbAccess.ExecuteQuery(dbCommand);
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        filters.Add(DB2AdvanceSearch(row));
                    }
                }

                return filters;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get a list of advanced search", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Loads every saved search, whoever owns it and whether it is public or not.
        /// </summary>
        public List<SearchFilter> GetAllSearchFilter()
        {
            try
            {
                List<SearchFilter> filters = new List<SearchFilter>();

                string sql = "SELECT * FROM VWR_ADVANCEDSEARCH";

                DataTable dataTable = _dbAccess.ExecuteQuery(sql);
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        filters.Add(DB2AdvanceSearch(row));
                    }
                }

                return filters;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get a all list of advanced search", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Criteria are stored in mixed forms: ObjectType and Filter as short numbers, Operator as
        /// its enum name. DB2AdvanceSearchCriteria reads both forms back.
        /// </summary>
        public void UpdateSearchCriteria(AdvancedSearchCriteria searchCriteria)
        {
            try
            {
                IVwrDbCommand dbCommand = _dbAccess.GetCommandInstance("spVWRUpdateSearchCriteria");
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.AddParameter("ID", searchCriteria.Id);
                dbCommand.AddParameter("OBJECTTYPE", (short)searchCriteria.ObjectType);
                dbCommand.AddParameter("ATTRIBUTENAME", searchCriteria.AttributeName);
                dbCommand.AddParameter("FILTER", (short)searchCriteria.Filter);
                dbCommand.AddParameter("ATTRIBUTEVALUE", searchCriteria.AttributeValue);
                dbCommand.AddParameter("SEARCHOPERATOR", searchCriteria.Operator.ToString());

                int result = _dbAccess.ExecuteNonQuery(dbCommand);
                
            }
            catch (Exception ex)
            {
                _log.Error("Failed to update advanced search criteria", ex);
                throw ex;
            }
        }
        /// <summary>
        /// searchKey links the new criterion to an existing search, whose Id comes from
        /// CreateAdvancedSearchInfo.
        /// </summary>
        public void AddSearchCriteria(AdvancedSearchCriteria searchCriteria, long searchKey)
        {
            try
            {  
                IVwrDbCommand dbCommand = _dbAccess.GetCommandInstance("spVWRInsertSearchCriteria");
                dbCommand.CommandType = CommandType.StoredProcedure;
                // As with search creation, the generated key goes through this output parameter
                // into searchCriteria.Id after execution.
                dbCommand.AddOutParameter("ID", 0L);
                dbCommand.AddParameter("SEARCHKEY", searchKey);
                dbCommand.AddParameter("OBJECTTYPE", (short)searchCriteria.ObjectType);
                dbCommand.AddParameter("ATTRIBUTENAME", searchCriteria.AttributeName);
                dbCommand.AddParameter("FILTER", (short)searchCriteria.Filter);
                dbCommand.AddParameter("ATTRIBUTEVALUE", searchCriteria.AttributeValue);
                // Operator.ToString() writes the member name, not its number, so renaming an enum
                // member breaks rows already saved.
                dbCommand.AddParameter("SEARCHOPERATOR", searchCriteria.Operator.ToString());

                int result = _dbAccess.ExecuteNonQuery(dbCommand);
                searchCriteria.Id = Util.Db2Long(dbCommand.GetOuputParamValue());
            }
            catch (Exception ex)
            {
                _log.Error("Faield to add search criteria", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes one criterion by its own key; the search it belongs to is not touched.
        /// </summary>
        public void DeleteAdvanedSearchCriteria(long searchCriteriaKey)
        {
            try
            {
                IVwrDbCommand dbCommand = _dbAccess.GetCommandInstance("spVWRDeleteSearchCriteria");
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.AddParameter("ID", searchCriteriaKey);
                int result = _dbAccess.ExecuteNonQuery(dbCommand);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to delete advanced search criteria", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Returns an empty list, never null, when the search has no criteria or the query returns
        /// no table.
        /// </summary>
        public List<AdvancedSearchCriteria> GetSearchCriteriaList(long searchKey)
        {
            try
            {
                List<AdvancedSearchCriteria> criteriaList = new List<AdvancedSearchCriteria>();

                string sql = "SELECT * FROM vwr_advancedsearchcriteria WHERE searchkey = ?";
                IVwrDbCommand dbCommand = _dbAccess.GetCommandInstance(sql);
                dbCommand.AddParameter("SEARCHKEY", searchKey);

                DataTable dataTable = _dbAccess.ExecuteQuery(dbCommand);
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        criteriaList.Add(DB2AdvanceSearchCriteria(row));
                    }
                }

                return criteriaList;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get a list of advanced search criteria", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds dropdown pairs from the attribute-name table: Value comes from AttrNameKey, Name
        /// from DisplayName.
        /// </summary>
        public List<MetadataSearchName> GetMetadataNameList()
        {
            try
            {
                List<MetadataSearchName> metadataNames = new List<MetadataSearchName>();
                

                string sql = "SELECT * FROM VWR_Indx_AttributeName";
                DataTable dataTable = _dbAccess.ExecuteQuery(sql);
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        metadataNames.Add(new MetadataSearchName
                        {
                            Value = Convert.ToString(row["AttrNameKey"]),
                            Name = Convert.ToString(row["DisplayName"])
                        });
                    }
                }

                return metadataNames;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetMetadataNameList", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Only public searches, with no owner filter, unlike GetGrantedSearchFilters.
        /// </summary>
        public List<SearchFilter> GetAdvanceSearchPlublic()
        {
            try
            {
                List<SearchFilter> filters = new List<SearchFilter>();

                string sql = "SELECT * FROM VWR_ADVANCEDSEARCH WHERE ISPUBLIC = 1";
                DataTable dataTable = _dbAccess.ExecuteQuery(sql);
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        filters.Add(DB2AdvanceSearch(row));
                    }
                }
                return filters;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get a list of advanced search", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Maps AttrName, not AttrNameKey, to its display name, so the keys differ from the values
        /// in GetMetadataNameList.
        /// </summary>
        public Dictionary<string, string> GetMetadataList()
        {
            Dictionary<string, string> metadataNames = new Dictionary<string, string>();

            string sql = "SELECT * FROM VWR_Indx_AttributeName";
            // This query sits outside any try block, so a failure here reaches the caller without
            // being logged.
            DataTable dataTable = _dbAccess.ExecuteQuery(sql);
            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    // The try covers one row at a time, but the catch throws again, so the first
                    // bad row stops the whole loop.
                    try
                    {
                        // On a duplicate AttrName the first row read wins and later rows are
                        // skipped. For example, rows (A, "One") then (A, "Two") keep "One".
                        if (!metadataNames.ContainsKey(Convert.ToString(row["AttrName"])))
                            metadataNames.Add(
                            Convert.ToString(row["AttrName"]),
                            Convert.ToString(row["DisplayName"])
                            );
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Failed to GetMetadataNameList", ex);
                        throw ex;
                    }
                }
            }

            return metadataNames;
        }

        /// <summary>
        /// Returns the provider's affected-row count, normally 1 for the single inserted link.
        /// </summary>
        public int InsertAdvancedSearchFavorite(long searchKey,long userId)
        {
            try
            {
                // The ? markers are positional, so the USERKEY, ADVANCEDSEARCHKEY column order
                // must match the order the parameters are added below.
                string query = String.Format("insert into {0} ({1}, {2}) values (?,?)", "VWR_FAVORITE_ADVANCEDSEARCH", "USERKEY", "ADVANCEDSEARCHKEY");

                IVwrDbCommand dbCommand = _dbAccess.GetCommandInstance(query);
                dbCommand.AddParameter("USERKEY", userId);
                dbCommand.AddParameter("ADVANCEDSEARCHKEY", searchKey);
                return _dbAccess.ExecuteNonQuery(dbCommand);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to InsertAdvancedSearchFavorite", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Returns how many favorite rows link this user to this search; GetAdvancedSearch treats
        /// any count above zero as a favorite.
        /// </summary>
        public int CheckExistedAdvancedSearchFavorite(long searchKey, long userId)
        {
            try
            {
                // FavoriteCount is the column alias that the read below looks up by name; changing
                // one requires changing the other.
                string query = String.Format("select count (*) as FavoriteCount from {0} where {1} = ? and {2} = ?", "VWR_FAVORITE_ADVANCEDSEARCH", "USERKEY", "ADVANCEDSEARCHKEY");

                IVwrDbCommand dbCommand = _dbAccess.GetCommandInstance(query);
                dbCommand.AddParameter("USERKEY", userId);
                dbCommand.AddParameter("ADVANCEDSEARCHKEY", searchKey);
                DataTable dataTable = _dbAccess.ExecuteQuery(dbCommand);
                // No table or no row counts as "not a favorite" and returns 0 instead of throwing.
                if (dataTable == null || dataTable.Rows.Count == 0)
                    return 0;
                return Convert.ToInt32(dataTable.Rows[0]["FavoriteCount"]);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to InsertAdvancedSearchFavorite", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Removes only this user's link; other users' favorites of the same search remain.
        /// </summary>
        public int DeleteAdvancedSearchFavorite(long searchKey, long userId)
        {
            try
            {
                // The placeholders are bound in the order userId, then searchKey, matching the
                // where clause.
                string query = String.Format("delete from {0} where {1} = ? and {2} = ?", "VWR_FAVORITE_ADVANCEDSEARCH", "USERKEY", "ADVANCEDSEARCHKEY");

                IVwrDbCommand dbCommand = _dbAccess.GetCommandInstance(query);
                dbCommand.AddParameter("USERKEY", userId);
                dbCommand.AddParameter("ADVANCEDSEARCHKEY", searchKey);
                return _dbAccess.ExecuteNonQuery(dbCommand);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to InsertAdvancedSearchFavorite", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the raw link rows (keys only); getting the searches themselves needs a separate
        /// GetAdvancedSearch call for each AdvancedSearchKey.
        /// </summary>
        public List<FavoriteAdvancedSearch> GetFavoriteByUser(long userKey)
        {
            try
            {
                List<FavoriteAdvancedSearch> favoriteAdvancedSearches = new List<FavoriteAdvancedSearch>();

                string sql = "SELECT * FROM VWR_FAVORITE_ADVANCEDSEARCH WHERE USERKEY = ?";
                IVwrDbCommand dbCommand = _dbAccess.GetCommandInstance(sql);
                dbCommand.AddParameter("USERKEY", userKey);

                DataTable dataTable = _dbAccess.ExecuteQuery(dbCommand);
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        favoriteAdvancedSearches.Add(DB2FavoriteAdvancedSearch(row));
                    }
                }

                return favoriteAdvancedSearches;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get a all list of advanced search", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Turns one VWR_ADVANCEDSEARCH row into a SearchFilter; the row must have all five column
        /// names used below, or indexing throws.
        /// </summary>
        private SearchFilter DB2AdvanceSearch(DataRow row)
        {
            SearchFilter filter = new SearchFilter();
           
            filter.Id = Util.Db2Long(row["ID"]);
            filter.UserKey = Util.Db2Long(row["USERKEY"]);
            filter.CreatedDate = Util.Db2Date(row["CREATEDDATE"]);
            // The stored flag may come back as text or a number, so both "true" (any case) and "1"
            // count as 1. For example, "True" gives 1, while "0", "False" or an empty value give
            // 0, and that 0 or 1 then goes to Util.Db2Bool.
            filter.IsPublic = Util.Db2Bool(row["ISPUBLIC"].ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase) || row["ISPUBLIC"].ToString().Equals("1", StringComparison.InvariantCultureIgnoreCase) ? 1 : 0);
            filter.SearchName = Util.Db2String(row["SEARCHNAME"]);

            return filter;
        }
        /// <summary>
        /// Rebuilds a criterion by parsing each column's text. Enum.Parse accepts both the numeric
        /// text saved for ObjectType and Filter (e.g. "3") and the name text saved for Operator.
        /// </summary>
        private AdvancedSearchCriteria DB2AdvanceSearchCriteria(DataRow row)
        {
            AdvancedSearchCriteria criteria = new AdvancedSearchCriteria();

            criteria.Id = Util.Db2Long(row["ID"]);
            // A null column is interpolated as an empty string, and Enum.Parse throws on that, so
            // one such row makes GetSearchCriteria fail for the whole list.
            criteria.ObjectType = (VELTATIA.TRS.Viewer.AdvancedSearch.Entity.SearchCriteriaType)Enum.Parse(typeof(VELTATIA.TRS.Viewer.AdvancedSearch.Entity.SearchCriteriaType), $"{row["OBJECTTYPE"]}");
            // Interpolation turns DBNull into an empty string, so AttributeName and AttributeValue
            // are never null here.
            criteria.AttributeName = $"{row["ATTRIBUTENAME"]}";
            criteria.Filter = (VELTATIA.TRS.Viewer.Entity.FilterType)Enum.Parse(typeof(VELTATIA.TRS.Viewer.Entity.FilterType), $"{row["FILTER"]}");
            criteria.AttributeValue = $"{row["ATTRIBUTEVALUE"]}";
            criteria.Operator = (VELTATIA.TRS.Viewer.AdvancedSearch.Entity.SearchOperator)Enum.Parse(typeof(VELTATIA.TRS.Viewer.AdvancedSearch.Entity.SearchOperator), $"{row["SEARCHOPERATOR"]}");

            return criteria;
        }
        /// <summary>
        /// Copies the three key columns of a favorite link; any other columns of the row are
        /// ignored.
        /// </summary>
        private FavoriteAdvancedSearch DB2FavoriteAdvancedSearch(DataRow row)
        {
            FavoriteAdvancedSearch favorite = new FavoriteAdvancedSearch();
            favorite.FavoriteKey = Util.Db2Long(row["FAVORITEKEY"]);
            favorite.UserKey = Util.Db2Long(row["USERKEY"]);
            favorite.AdvancedSearchKey = Util.Db2Long(row["ADVANCEDSEARCHKEY"]);
            return favorite;
        }
    }
}
