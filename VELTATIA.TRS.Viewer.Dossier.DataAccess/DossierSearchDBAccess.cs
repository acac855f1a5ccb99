/*
 * Builds and runs SQL over the viewer index tables to find dossiers by advanced criteria, by
 * free-text keyword, by document or RFM path, by grouped application numbers and by regional
 * navigation, and turns the rows into Dossier entities. The query text uses positional ?
 * placeholders, so each builder appends DbParameter objects to a shared list in the same order as
 * its placeholders appear, and the user key for the favourite-dossier join is added last. The
 * advanced search path must set MainTable from the configuration before BuildQuery runs, because
 * the metadata and outer-query builders read its Name and Alias. BuildQuery then places
 * dossier-column conditions, metadata subqueries and joined tables inside the outer query from
 * CombineFavoriteDossiers. GetDossiers and the single-dossier lookups load the repository and
 * connection lists only when rows come back, and hand each row to DbToDossier.
 */
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Common.Configuration.AppSetting;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

    /// <summary>
    /// Provides data access objects by querying data from TMF (viewer index schema)
    /// </summary>
    public class DossierSearchDBAccess : DossierDBAccess, IDossierSearchDBAccess
    {
        /// <summary>
        /// Maps a dossier-column filter to its SQL fragment; only Contains and NotContain are
        /// mapped, so BuildConditionQueryForDossier accepts no other filter (the dictionary lookup
        /// throws for other keys).
        /// </summary>
        private static readonly Dictionary<FilterType, string> _filterOperators = new Dictionary<FilterType, string>()
        {
            { FilterType.Contains, "LIKE ?" },
            { FilterType.NotContain, "NOT LIKE ?" }
        };

        /// <summary>
        /// Boolean operator placed between the IN and NOT IN metadata conditions when both exist.
        /// </summary>
        private static readonly Dictionary<SearchOperator, string> _joinedMetadataOperatorConditions = new Dictionary<SearchOperator, string>()
        {
            { SearchOperator.Or, "OR" },
            { SearchOperator.And, "AND" }
        };

        /// <summary>
        /// Set operator used to combine metadata subqueries inside one IN list: Or becomes union,
        /// And becomes intersect, so each dossier key has to appear in any or in all subqueries.
        /// </summary>
        private static readonly Dictionary<SearchOperator, string> _joinedMetadataConditions = new Dictionary<SearchOperator, string>()
        {
            { SearchOperator.Or, "union" },
            { SearchOperator.And, "intersect" }
        };

        /// <summary>
        /// Attribute key compared as a string against AdvancedSearchCriteria.AttributeName; a match
        /// switches both the SQL and the parameter list to the grouped-submission form.
        /// </summary>
        private static readonly string applicationNumberAttributeKey = "107";

        /// <summary>
        /// Instance state set by GetDossiersBySearchCriteria and read later in the same call by the
        /// metadata and outer-query builders; it is overwritten on each advanced search.
        /// </summary>
        private TableInfo MainTable { get; set; }

        /// <summary>
        /// One logger per class; the catch blocks log the failing keyword or path before
        /// rethrowing.
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger(typeof(DossierSearchDBAccess));

        /// <summary>
        /// Get dossiers by advanced search criteria
        /// </summary>
        public List<Dossier> GetDossiersBySearchCriteria(List<DossierSearchCriteria> dossierCriteriaConfig, List<AdvancedSearchCriteria> adavancedSearchCriteria, long userKey)
        {
            // Any() is called on both lists, so neither may be null; if either is empty there is
            // nothing to match, so no query is run and an empty list is returned.
            if (!dossierCriteriaConfig.Any() || !adavancedSearchCriteria.Any())
            {
                return new List<Dossier>();
            }

            List<DbParameter> parameters = new List<DbParameter>();
            // Must come before BuildQuery, which dereferences MainTable through
            // BuildConditionQueryForMetadata and CombineFavoriteDossiers.
            MainTable = GetMainTable(dossierCriteriaConfig);
            var query = BuildQuery(dossierCriteriaConfig, adavancedSearchCriteria, parameters, userKey);
            // Runs only when the connection's provider string contains the configured SQL provider
            // name; GetDossier below compares the provider with "Postgre" exactly instead.
            if (_dbAccess.GetConnectionInstance().Provider.IndexOf(AppSetting.SQLDbProviderCompareName) >= 0)
            {
                // Runs after every parameter exists, so the bracket escaping reaches dossier and
                // metadata values alike; the long UserKey is skipped because only string values
                // are changed.
                BuildParametersWithSpecialCharacters(parameters);
            }
            return GetDossiers(query, parameters);
        }

        public List<Dossier> GetGroupSubmissionByApplicationNumberKeys(List<AdvancedSearchCriteria> applicationNumberCriterias, long userKey)
        {

            // A null or empty list returns an empty result, so the FirstOrDefault in
            // BuildGroupSubmissionQuery always has an item.
            if (applicationNumberCriterias == null || !applicationNumberCriterias.Any())
            {
                return new List<Dossier>();
            }

            List<DbParameter> parameters = new List<DbParameter>();
            var query = BuildGroupSubmissionQuery(applicationNumberCriterias, parameters, userKey);
            return GetDossiers(query, parameters);
        }

        private string BuildGroupSubmissionQuery(List<AdvancedSearchCriteria> applicationNumberCriterias, List<DbParameter> parameters, long userKey)
        {
            List<string> conditions = new List<string>();
            // The first criterion's operator joins all conditions; operators on later criteria are
            // ignored here.
            var opearator = applicationNumberCriterias.FirstOrDefault().Operator;

            foreach (var criteria in applicationNumberCriterias)
            {
                // Each value is wrapped for a substring match, e.g. "A12" becomes "%A12%"; the
                // value is not upper-cased and the SQL applies no UPPER.
                String value = "%" + criteria.AttributeValue + "%";
                // Three placeholders per criterion: metadata Value, then NPRAppNumber twice for
                // the PR and NPR dossier keys of grouped submissions; the three Add calls below
                // follow this order.
                conditions.Add(@"(DOSSIER.DossierKey IN (SELECT SUB.DossierKey 
                            FROM VWR_INDX_SUBMISSION SUB
                            WHERE (SUB.SubmissionKey IN (select SubmissionKey from VWR_INDX_METADATA where Value LIKE  ?) OR
							DOSSIER.DossierKey IN (select PRDossierKey from VWR_GROUPEDSUBMISSION where NPRAppNumber LIKE ?) OR
							DOSSIER.DossierKey IN (select NPRDossierKey from VWR_GROUPEDSUBMISSION where NPRAppNumber LIKE ?)))) ");
                parameters.Add(new DbParameter() { Name = "Value", Value = value });
                parameters.Add(new DbParameter() { Name = "NPRAppNumber", Value = value });
                parameters.Add(new DbParameter() { Name = "NPRAppNumber", Value = value });
            }

            // Enum.GetName yields "And" or "Or", so two criteria with Or give "(cond1) Or
            // (cond2)"; SQL reads these keywords in any case.
            var strWhere=string.Join($" {Enum.GetName(typeof(SearchOperator), opearator)} ", conditions).Trim();

            // The outer query adds a per-dossier submission count and the user's favourite marker.
            // Its user key placeholder comes after those of the conditions.
            var query = String.Format(@"SELECT x.*,(SELECT COUNT(*) FROM VWR_INDX_SUBMISSION f where f.DossierKey = x.DossierKey) as SubmissionCount, y.DossierKey as FavoriteDossier 
                        FROM 
                        ( 
                            SELECT DISTINCT DOSSIER.* 
                            FROM VWR_ARCHIVEDOSSIER DOSSIER
                            WHERE {0}
                        ) x 
                        LEFT JOIN 
                        (
                            SELECT DossierKey FROM VWR_FavoriteDossier 
                            WHERE UserKey = ? AND TMFViewKey IS NULL
                        ) y ON x.DossierKey = y.DossierKey",strWhere);
            parameters.Add(new DbParameter() { Name = "UserKey", Value = userKey });
            return query;
        }

        public IEnumerable<Dossier> GetDossierByRegionalNavigate(IEnumerable<RegionalCriteria> criteria, string appNumber, long userKey)
        {
            // Parameters start empty and are filled by the builder in placeholder order before
            // GetDossiers runs the query.
            List<DbParameter> parameters = new List<DbParameter>();
            var query = BuildQueryForNavigateByURL(criteria, parameters, appNumber, userKey);
            return GetDossiers(query, parameters);
        }

        private TableInfo GetMainTable(List<DossierSearchCriteria> dossierCriteriaConfig)
        {
            // The main table is the table of the first configured criterion that has no
            // JoinedTable; if every criterion names a joined table the result is null.
            return dossierCriteriaConfig.Select(x => x.Table).Where(i => string.IsNullOrEmpty(i.JoinedTable)).FirstOrDefault();
        }

        /// <summary>
        /// Get dossiers by free-text search 
        /// </summary>
        public List<Dossier> SearchDossiers(string keyword, string wildcard, long userKey)
        {
            try
            {
                var dossiers = new List<Dossier>();
                // The wildcard at the start, the end or both ends of the keyword decides the match
                // kind; GetFilterType shows the cases.
                var filterType = GetFilterType(keyword, wildcard);
                var conditionQuery = GetConditionQuery(filterType, keyword);
                // Example with wildcard "*": keyword "*abc*" gives "%ABC%", "*abc" gives "%ABC",
                // "abc*" gives "ABC%", and "abc" is matched with = as "ABC".
                var paramValue = GetParamValue(filterType, keyword, wildcard);
                if (_dbAccess.GetConnectionInstance().Provider.IndexOf(AppSetting.SQLDbProviderCompareName) >= 0)
                {
                    // For the configured SQL provider this replaces the value, so a keyword whose
                    // text starts with "[" gets its bracket escaped as "[[]".
                    paramValue = GetParamValueWithBracketSQL(filterType, keyword, wildcard);
                }

                // Gives 1 when a dossier's submissions carry two or more distinct non-null
                // DossierType values, otherwise 0; e.g. types A, A, B give 1.
                string HasMultipleTypes = @" (SELECT CASE WHEN COUNT(DISTINCT s2.DossierType) >= 2 THEN 1 ELSE 0 END FROM VWR_INDX_SUBMISSION s2 WHERE s2.DossierKey = x.DossierKey AND s2.DossierType IS NOT NULL ) AS HasMultipleTypes ";

                // Four branches joined by UNION, which also removes duplicate rows: name or type
                // matches in non-deleted repositories, the same for non-deleted ECTD connections,
                // then metadata value matches reached through a repository and through a
                // connection.
                var query = String.Format(@"
                                        SELECT  x.*, y.DossierKey as FavoriteDossier, (SELECT COUNT(ValidationKey) FROM VWR_Indx_ValidateSubmission WHERE DossierKey = x.DossierKey) as ValidationStatus,
						                                {2} FROM 
                                        (
                                            SELECT DISTINCT DOSSIER.*
                                            FROM VWR_ArchiveDossier DOSSIER
                                            WHERE DOSSIER.RepositoryKey IN (SELECT ARCHIVEREPOSITORYDB.RepositoryKey FROM VWR_ArchiveRepository ARCHIVEREPOSITORYDB WHERE ARCHIVEREPOSITORYDB.IsDeleted  = 0) AND 
													(UPPER(DOSSIER.DossierName) {0} OR UPPER(DOSSIER.DossierType) {0} )

                                            UNION

											SELECT DISTINCT DOSSIER.*
                                            FROM VWR_ArchiveDossier DOSSIER
                                            WHERE DOSSIER.ECTDConnectionKey IN (SELECT ECTD.ECTDConnectionKey FROM VWR_Ectd_Connection ECTD WHERE ECTD.IsDeleted  = 0) AND
													(UPPER(DOSSIER.DossierName) {0} OR UPPER(DOSSIER.DossierType) {0} )

											UNION

                                            SELECT DISTINCT DOSSIER.*
                                            FROM VWR_ArchiveDossier DOSSIER
                                            JOIN VWR_ArchiveRepository REPOSITORY 
                                            ON DOSSIER.RepositoryKey = REPOSITORY.RepositoryKey AND 
                                            REPOSITORY.IsDeleted = 0
                                            INNER JOIN VWR_Indx_Submission SUBMISSION
                                            ON SUBMISSION.DossierKey = DOSSIER.DossierKey
                                            INNER JOIN VWR_Indx_Metadata METADATA
                                            ON METADATA.SubmissionKey = SUBMISSION.SubmissionKey
                                            AND 
                                             (UPPER(METADATA.Value) {1} OR 
                                              UPPER(METADATA.Value) {1})
                                        
                                            UNION
                                        
                                            SELECT DISTINCT DOSSIER.*
                                            FROM VWR_ArchiveDossier DOSSIER
                                            JOIN VWR_Ectd_Connection ECTD 
                                            ON DOSSIER.ECTDConnectionKey = ECTD.EctdConnectionKey
                                            INNER JOIN VWR_Indx_Submission SUBMISSION
                                            ON SUBMISSION.DossierKey = DOSSIER.DossierKey
                                            INNER JOIN VWR_Indx_Metadata METADATA
                                            ON METADATA.SubmissionKey = SUBMISSION.SubmissionKey
                                            AND UPPER(METADATA.Value) {1} 
                                       ) x 
			                           LEFT JOIN 
                                       (
                                            SELECT DossierKey 
                                            FROM VWR_FavoriteDossier 
                                            WHERE UserKey = ? 
                                            AND TMFViewKey IS NULL
                                       ) y 
                                       ON x.DossierKey = y.DossierKey", conditionQuery, conditionQuery, HasMultipleTypes);

                // Placeholders bind by position: {0} appears twice in each of the first two
                // branches (four values), {1} twice in the third and once in the fourth (three
                // values), then the favourite join's user key, eight in all.
                var cmd = _dbAccess.GetCommandInstance(query);
                cmd.AddParameter("DossierName", paramValue);
                cmd.AddParameter("DossierType", paramValue);
                cmd.AddParameter("DossierName", paramValue);
                cmd.AddParameter("DossierType", paramValue);
                cmd.AddParameter("Value", paramValue);
                cmd.AddParameter("Value", paramValue);
                cmd.AddParameter("Value", paramValue);
                cmd.AddParameter("UserKey", userKey);
                var dt = _dbAccess.ExecuteQuery(cmd);
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // The repository and connection lists are loaded only when the query
                        // returns rows, and are shared by every row passed to DbToDossier.
                        var allRepository = RepositorySettingsDBAccess.GetAllArchiveRepository(false);
                        var allEctdConns = ConnectionManagerDBAccess.GetAllUnDeletedConnections(true);
                        foreach (DataRow dr in dt.Rows)
                        {
                            var dossier = DbToDossier(allRepository, allEctdConns, dr);
                            dossiers.Add(dossier);
                        }
                    }
                }
                return dossiers;
            }
            catch (Exception ex)
            {
                // The keyword is logged with the exception before it is rethrown, so callers still
                // receive the failure.
                _log.Error("Failed to search dossiers by name / type / metadata value: " + keyword, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get dossier by document path (file URL)
        /// </summary>
        public Dossier GetDossier(string documentPath)
        {
            try
            {
                Dossier dossier = null;
                DataTable dt = null;
                IVwrDbCommand cmd = null;
                // PostgreSQL is reached through a set-returning function called with SELECT; every
                // other provider goes through a stored procedure with a named parameter.
                if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                {
                    // Backslashes become forward slashes, so "a\b\c.pdf" is looked up as
                    // "a/b/c.pdf"; the stored procedure branch gets the path unchanged.
                    documentPath = documentPath.Replace("\\", "/");
                    var querySql = "select * from fnvwrgetdossierbydocpath(?);";
                    cmd = _dbAccess.GetCommandInstance(querySql);
                }
                else
                {
                    cmd = _dbAccess.GetCommandInstance("spVWRGetDossierByDocPath");
                    cmd.CommandType = CommandType.StoredProcedure;
                }
                cmd.AddParameter("DocumentPath", documentPath);
                dt = _dbAccess.ExecuteQuery(cmd);
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        var allRepository = RepositorySettingsDBAccess.GetAllArchiveRepository(false);
                        var allEctdConns = ConnectionManagerDBAccess.GetAllUnDeletedConnections(true);
                        // Only the first row is used even if the path matches several; with no
                        // rows the method returns null.
                        dossier = DbToDossier(allRepository, allEctdConns, dt.Rows[0]);
                    }
                }
                return dossier;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get a Dossier by document path: " + documentPath, ex);
                throw;
            }
        }
        public List<string> GetSubmissionFromMetadata(string keyword, long dossierKey)
        {
            try
            {
                List<string> submissionSequences = new List<string>();
                List<dynamic> submissionKeyValues = new List<dynamic>();
                // The keyword is bound as given, so the caller supplies any % wildcards; UPPER on
                // both sides makes the match case-insensitive.
                var querySql = "SELECT * FROM VWR_Indx_Metadata WHERE UPPER(Value) LIKE UPPER(?)";
                var cmd = _dbAccess.GetCommandInstance(querySql);
                // With a positional placeholder the name is only a label; the single value binds
                // to the one ?.
                cmd.AddParameter("@Value", keyword);
                var dt = _dbAccess.ExecuteQuery(cmd);

                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // Matches are gathered from every dossier first and filtered by dossier in
                        // the second query; anonymous objects in a dynamic list are read by member
                        // name at run time.
                        submissionKeyValues.Add(new
                        {
                            Value = Convert.ToString(row["Value"]),
                            SubmissionKey = Convert.ToInt64(row["SubmissionKey"])
                        });
                    }
                }

                querySql = "SELECT * FROM VWR_Indx_Submission WHERE DossierKey=?";
                cmd = _dbAccess.GetCommandInstance(querySql);
                cmd.AddParameter("@DossierKey", dossierKey);
                dt = _dbAccess.ExecuteQuery(cmd);

                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        var submissionKey = Convert.ToInt64(row["SubmissionKey"]);
                        var sequence = Convert.ToString(row["SequenceNumber"]);
                        // Each matching metadata row of a submission adds that submission's
                        // sequence, so a submission with two matching values appears twice in the
                        // result.
                        foreach (var kv in submissionKeyValues)
                        {
                            if (kv.SubmissionKey == submissionKey)
                            {
                                submissionSequences.Add(sequence);
                            }
                        }
                    }
                }

                return submissionSequences;

            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetSubmissionFromMetadata", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get dossier by file RFM path (file URL)
        /// </summary>
        public Dossier GetDossierByRfmPath(string documentPath)
        {
            try
            {
                Dossier dossier = null;
                DataTable dt = null;
                IVwrDbCommand cmd = null;
                // Same flow as GetDossier, but the function and procedure look up RFM paths.
                if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                {
                    documentPath = documentPath.Replace("\\", "/");
                    var querySql = "select * from fnvwrgetdossierbyrfmpath(?);";
                    cmd = _dbAccess.GetCommandInstance(querySql);
                }
                else
                {
                    cmd = _dbAccess.GetCommandInstance("spVWRGetDossierByRfmPath");
                    cmd.CommandType = CommandType.StoredProcedure;
                }
                cmd.AddParameter("DocumentPath", documentPath);
                dt = _dbAccess.ExecuteQuery(cmd);
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        var allRepository = RepositorySettingsDBAccess.GetAllArchiveRepository(false);
                        var allEctdConns = ConnectionManagerDBAccess.GetAllUnDeletedConnections(true);
                        dossier = DbToDossier(allRepository, allEctdConns, dt.Rows[0]);
                    }
                }
                return dossier;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get a Dossier by document path: " + documentPath, ex);
                throw;
            }
        }

        private List<Dossier> GetDossiers(string query, List<DbParameter> parameters)
        {
            var dossiers = new List<Dossier>();
            // An empty query string returns an empty list without touching the database.
            if (!string.IsNullOrEmpty(query))
            {
                // This overload takes the prepared parameter list, whose order must match the ?
                // placeholders in the query text.
                var dt = _dbAccess.ExecuteQuery(query, parameters);
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        var allConns = ConnectionManagerDBAccess.GetAllUnDeletedConnections(true);
                        var allRepositories = RepositorySettingsDBAccess.GetAllArchiveRepository(false);

                        foreach (DataRow dr in dt.Rows)
                        {
                            // A repository key takes precedence; a row with a usable repository
                            // key is dropped when that key is not in the loaded repository list,
                            // and the connection key is then not checked.
                            if (!Convert.IsDBNull(dr["RepositoryKey"]) && Util.Db2Int(dr["RepositoryKey"].ToString()) != -1)
                            {
                                var repositoryKey = Util.Db2Int(dr["RepositoryKey"].ToString());

                                if (allRepositories.FirstOrDefault(_repo => _repo.Key == repositoryKey) == null)
                                {
                                    continue;
                                }
                            }
                            else if (!Convert.IsDBNull(dr["ECTDConnectionKey"]) && Util.Db2Int(dr["ECTDConnectionKey"].ToString()) != -1)
                            {
                                var ectdConnectionKey = Util.Db2Int(dr["ECTDConnectionKey"].ToString());

                                if (allConns.FirstOrDefault(_conn => _conn.Key == ectdConnectionKey) == null)
                                {
                                    continue;
                                }
                            }

                            var dossier = DbToDossier(allRepositories, allConns, dr);
                            // Each dossier that passes the filter also gets its URL from
                            // GetDossierURL before it is added.
                            dossier.EncryptedUrl = GetDossierURL(dossier);
                            dossiers.Add(dossier);
                        }
                    }
                }
            }

            return dossiers;
        }

        private string GetConditionQuery(FilterType filterType, string value)
        {
            string conditionQuery = string.Empty;
            // An empty value gives an empty condition, and GetParamValue gives an empty parameter
            // value.
            if (string.IsNullOrEmpty(value))
            {
                return conditionQuery;
            }

            switch (filterType)
            {
                case FilterType.StartWith:
                case FilterType.EndWith:
                case FilterType.Contains:
                    // All wildcard forms share one LIKE placeholder; the wildcard sits in the
                    // parameter value built by GetParamValue.
                    conditionQuery = " LIKE ? ";
                    break;
                case FilterType.Equals:
                    // Exact match; the parameter is upper-cased and the query applies UPPER to the
                    // column, so the comparison ignores case.
                    conditionQuery = " = ? ";
                    break;
            }
            return conditionQuery;
        }

        private string GetParamValue(FilterType filterType, string value, string wildcard)
        {
            string paramValue = string.Empty;
            if (!string.IsNullOrEmpty(value))
            {
                switch (filterType)
                {
                    case FilterType.Contains:
                        // Example with wildcard "**": "**abc**" drops two characters at the front,
                        // then SubStringEnd drops two at the end, leaving "abc", and the result is
                        // "%ABC%".
                        paramValue = value.Remove(0, wildcard.Length);
                        paramValue = SubStringEnd(paramValue, wildcard);
                        paramValue = "%" + paramValue.ToUpper() + "%";
                        break;
                    case FilterType.StartWith:
                        paramValue = value.Remove(0, wildcard.Length);
                        // The user's wildcard at the start is replaced by %, so "*abc" matches
                        // values that end in "ABC".
                        paramValue = "%" + paramValue.ToUpper();
                        break;
                    case FilterType.EndWith:
                        paramValue = SubStringEnd(value, wildcard);
                        // The wildcard at the end becomes %, so "abc*" matches values that start
                        // with "ABC".
                        paramValue = paramValue.ToUpper() + "%";
                        break;
                    case FilterType.Equals:
                        paramValue = value.ToUpper() ?? "";
                        break;
                }
            }
            return paramValue;
        }
        private string GetParamValueWithBracketSQL(FilterType filterType, string value, string wildcard)
        {
            string paramValue = string.Empty;
            if (!string.IsNullOrEmpty(value))
            {
                switch (filterType)
                {
                    case FilterType.Contains:
                        paramValue = value.Remove(0, wildcard.Length);
                        paramValue = SubStringEnd(paramValue, wildcard);
                        // A leading "[" is rewritten as "[[]", which LIKE reads as a literal
                        // bracket: "*[ab*" becomes "%[[]ab%"; in this branch the value is not
                        // upper-cased and is wrapped in % on both sides whatever the filter type.
                        if (paramValue.IndexOf("[") == 0)
                            paramValue = "%" + paramValue.Remove(0, 1).Insert(0, "[[]") + "%";
                        else
                            paramValue = "%" + paramValue.ToUpper() + "%";
                        break;
                    case FilterType.StartWith:
                        paramValue = value.Remove(0, wildcard.Length);
                        if (paramValue.IndexOf("[") == 0)
                            paramValue = "%" + paramValue.Remove(0, 1).Insert(0, "[[]") + "%";
                        else
                            paramValue = "%" + paramValue.ToUpper();
                        break;
                    case FilterType.EndWith:
                        paramValue = SubStringEnd(value, wildcard);
                        if (paramValue.IndexOf("[") == 0)
                            paramValue = "%" + paramValue.Remove(0, 1).Insert(0, "[[]") + "%";
                        else
                            paramValue = paramValue.ToUpper() + "%";
                        break;
                    case FilterType.Equals:
                        paramValue = value.ToUpper() ?? "";
                        break;
                }
            }
            return paramValue;
        }

        private FilterType GetFilterType(string value, string wildcard)
        {
            var filterType = FilterType.Equals;
            if (!string.IsNullOrEmpty(value))
            {
                // Both ends are checked first, so a keyword equal to the wildcard, such as "*",
                // counts as Contains; it then reduces to an empty string and becomes "%%".
                if (value.StartsWith(wildcard, StringComparison.InvariantCultureIgnoreCase) && value.EndsWith(wildcard, StringComparison.InvariantCultureIgnoreCase))
                {
                    return FilterType.Contains;
                }
                else if (value.StartsWith(wildcard, StringComparison.InvariantCultureIgnoreCase))
                {
                    return FilterType.StartWith;
                }
                else if (value.EndsWith(wildcard, StringComparison.InvariantCultureIgnoreCase))
                {
                    return FilterType.EndWith;
                }
            }
            return filterType;
        }

        private string SubStringEnd(string value, string endValue)
        {
            var result = string.Empty;
            if (!string.IsNullOrEmpty(value))
            {
                // Removes endValue.Length characters from the end without checking what they are,
                // so the caller must already know the value ends with endValue and is at least
                // that long.
                result = value.Substring(0, value.Length - endValue.Length);
            }
            return result;
        }

        private String BuildConditionQueryForMetadata(List<AdvancedSearchCriteria> searchCriteriaList, SearchOperator searchOperator, List<DbParameter> parameters, long userKey)
        {
            string conditionQuery = string.Empty;
            List<string> containsConditionList = new List<string>();
            List<string> doesNotContainConditionList = new List<string>();

            // Only criteria of object type Metadata are used here; dossier-column criteria are
            // handled by BuildConditionQueryForDossier.
            List<AdvancedSearchCriteria> metadataCriteriaList = searchCriteriaList.Where(s => s.ObjectType == SearchCriteriaType.Metadata).ToList();
            // Group conditions by metadata attribute, separately for the contains operator and the others
            Dictionary<string, List<AdvancedSearchCriteria>> containGroupByAttributeValues = new Dictionary<string, List<AdvancedSearchCriteria>>();
            Dictionary<string, List<AdvancedSearchCriteria>> doesNotContainGroupByAttributeValues = new Dictionary<string, List<AdvancedSearchCriteria>>();
            metadataCriteriaList.ForEach(criteria =>
            {
                // Every filter other than Contains, NotContain included, goes into the second
                // group and so into the NOT IN part.
                if (criteria.Filter == FilterType.Contains)
                {
                    if (containGroupByAttributeValues.ContainsKey(criteria.AttributeName))
                        containGroupByAttributeValues[criteria.AttributeName].Add(criteria);
                    else
                        containGroupByAttributeValues.Add(criteria.AttributeName, new List<AdvancedSearchCriteria> { criteria });
                }
                else
                {
                    if (doesNotContainGroupByAttributeValues.ContainsKey(criteria.AttributeName))
                        doesNotContainGroupByAttributeValues[criteria.AttributeName].Add(criteria);
                    else
                        doesNotContainGroupByAttributeValues.Add(criteria.AttributeName, new List<AdvancedSearchCriteria> { criteria });
                }
            });
            // One counter runs across both loops, so parameter names stay unique across all
            // metadata conditions.
            int parameterIndex = 0;
            foreach (string attrName in containGroupByAttributeValues.Keys)
            {
                var containAttributeValues = containGroupByAttributeValues[attrName];
                foreach (var criteria in containAttributeValues)
                {
                    // Trimmed before the parameter is built so surrounding spaces are not part of
                    // the LIKE pattern.
                    criteria.AttributeValue = criteria.AttributeValue.Trim();
                    // Each criterion gets its own subquery, built in the same iteration that adds
                    // its parameters, so placeholders and values stay aligned.
                    containsConditionList.Add(BuildMedataCondition(attrName, new List<AdvancedSearchCriteria> { criteria }, userKey));
                    parameterIndex = AddMedataConditionParameters(parameters, attrName, new List<AdvancedSearchCriteria> { criteria }, userKey, parameterIndex);
                }
            }

            foreach (string attrName in doesNotContainGroupByAttributeValues.Keys)
            {
                var doesNotContainAttributeValues = doesNotContainGroupByAttributeValues[attrName];
                foreach (var criteria in doesNotContainAttributeValues)
                {
                    doesNotContainConditionList.Add(BuildMedataCondition(attrName, new List<AdvancedSearchCriteria> { criteria }, userKey));
                    parameterIndex = AddMedataConditionParameters(parameters, attrName, new List<AdvancedSearchCriteria> { criteria }, userKey, parameterIndex);

                }
            }

            if (containsConditionList.Count > 0)
            {
                // Example with And and two Contains criteria: "D.DossierKey IN (sub1 intersect
                // sub2)", where D is the main table alias.
                conditionQuery = (MainTable.Alias + ".DossierKey IN (" + string.Join($" {_joinedMetadataConditions[searchOperator]} ", containsConditionList) + ")").Trim();
            }

            if (containsConditionList.Count > 0 && doesNotContainConditionList.Count > 0)
            {
                // Example with Or: "D.DossierKey IN (...) OR D.DossierKey NOT IN (...)"; the IN
                // part always comes first, matching the order in which parameters were added.
                conditionQuery += $" {_joinedMetadataOperatorConditions[searchOperator]} ";
            }

            if (doesNotContainConditionList.Count > 0)
            {
                // The set operator is swapped: with And the excluded sets are joined by union, so
                // a dossier matching any excluded value is dropped; with Or they are intersected,
                // so only dossiers matching every excluded value are dropped.
                conditionQuery += (MainTable.Alias + ".DossierKey NOT IN (" + string.Join($" {_joinedMetadataConditions[searchOperator == SearchOperator.And ? SearchOperator.Or : SearchOperator.And]} ", doesNotContainConditionList) + ")").Trim();
            }

            return conditionQuery;
        }

        private int AddMedataConditionParameters(List<DbParameter> parameters, string attributeName, List<AdvancedSearchCriteria> criteriaItems, long userKey, int index)
        {
            foreach (var criteria in criteriaItems)
            {
                // The application number form needs four values, in the order of its placeholders:
                // attribute key, metadata value, then the PR and NPR grouped-submission patterns.
                if (attributeName == applicationNumberAttributeKey)
                {
                    var attrNameKeyParam = new DbParameter()
                    {
                        Name = $"{"AttrNameKey"}_{index++}",
                        Value = Convert.ToInt64(attributeName),
                    };
                    parameters.Add(attrNameKeyParam);

                    // GetParameter overwrites Name with the filter type, so the indexed name is
                    // set after the call.
                    var valueParam = GetParameter(criteria.Filter, criteria.AttributeValue);
                    valueParam.Name = $"{"Value"}_{index++}";
                    parameters.Add(valueParam);

                    var PRDOSSIERKEYParam = GetParameter(criteria.Filter, criteria.AttributeValue);
                    PRDOSSIERKEYParam.Name = $"{"PRDOSSIERKEY"}_{index++}";
                    parameters.Add(PRDOSSIERKEYParam);

                    var NPRDOSSIERKEYParam = GetParameter(criteria.Filter, criteria.AttributeValue);
                    NPRDOSSIERKEYParam.Name = $"{"NPRDOSSIERKEY"}_{index++}";
                    parameters.Add(NPRDOSSIERKEYParam);
                }
                else
                {
                    var valueParam = GetParameter(criteria.Filter, criteria.AttributeValue);
                    valueParam.Name = $"{"Value"}_{index++}";
                    parameters.Add(valueParam);
                }
            }

            // Other attributes get their attribute key after all value parameters, matching the
            // "AND METADATA.AttrNameKey = ?" that closes their subquery.
            if (attributeName != applicationNumberAttributeKey)
                parameters.Add(new DbParameter()
                {
                    Name = $"{"AttrNameKey"}_{index++}",
                    Value = Convert.ToInt64(attributeName),
                });

            // Example from index 0: a plain attribute uses Value_0 and AttrNameKey_1 and returns
            // 2; an application-number criterion next uses AttrNameKey_2, Value_3, PRDOSSIERKEY_4
            // and NPRDOSSIERKEY_5 and returns 6.
            return index;
        }

        private string BuildMedataCondition(string attributeName, List<AdvancedSearchCriteria> criteriaItems, long userKey)
        {

            // String comparison against the application number key decides which subquery shape is
            // used; AddMedataConditionParameters makes the same test so the parameters match.
            if (attributeName == applicationNumberAttributeKey)
            {
                return BuildQueryForApplicationNumberCondition(attributeName, criteriaItems, userKey);
            }
            else
            {
                return BuildQueryForMedataCondition(attributeName, criteriaItems, userKey);
            }
        }

        private string BuildQueryForApplicationNumberCondition(string attributeName, List<AdvancedSearchCriteria> criteriaItems, long userKey)
        {
            // Returns dossier keys whose submissions match the metadata value or belong to a
            // grouped submission whose NPR application number matches.
            var condition = @"select distinct SUBMISSION.DossierKey from 
				VWR_Indx_Submission SUBMISSION
				WHERE ";

            bool isFirst = true;
            foreach (var criteria in criteriaItems)
            {
                if (isFirst)
                {
                    // Four placeholders in order: attribute key, metadata value, then the NPR
                    // application number pattern for the PR submission and for the NPR submission.
                    condition = condition + @" ( 
					SUBMISSION.SubmissionKey IN (select SubmissionKey from VWR_Indx_Metadata where AttrNameKey = ? AND UPPER(Value) LIKE ?) OR
					SUBMISSION.SubmissionKey IN (select PRSUBKEY from VWR_GROUPEDSUBMISSION where UPPER(NPRAppNumber) LIKE ?) OR
					SUBMISSION.SubmissionKey IN (select NPRSUBKEY from VWR_GROUPEDSUBMISSION where UPPER(NPRAppNumber) LIKE ? 
				)";
                    isFirst = false;
                }
                else
                {
                    // Later criteria are prefixed with their own Operator, formatted by enum name
                    // ("And" or "Or").
                    condition = condition + String.Format(@"
					{0} ( 
					SUBMISSION.{1} IN (select {2} from {3} where {4} = ? AND {5} LIKE ?) OR
					SUBMISSION.{6} IN (select {7} from {8} where {9} LIKE ?) OR
					SUBMISSION.{10} IN (select {11} from {12} where {13} LIKE ? 
				)", criteria.Operator, "SubmissionKey", "SubmissionKey", "VWR_Indx_Metadata", "AttrNameKey", "Value",
                        "SubmissionKey", "PRSUBKEY", "VWR_GROUPEDSUBMISSION", "UPPER(NPRAppNumber)",
                        "SubmissionKey", "NPRSUBKEY", "VWR_GROUPEDSUBMISSION", "UPPER(NPRAppNumber)");
                }
            }

            // Closes the bracket opened before the first criterion's block.
            condition = condition + ")";

            return condition;
        }

        private string BuildQueryForMedataCondition(string attributeName, List<AdvancedSearchCriteria> criteriaItems, long userKey)
        {
            var condition = @"select distinct SUBMISSION.DossierKey from 
		                            VWR_Indx_Submission SUBMISSION
		                            inner join VWR_Indx_Metadata METADATA
		                            ON METADATA.SubmissionKey = SUBMISSION.SubmissionKey
									AND (";

            // A single criterion gives one LIKE placeholder; within this class each call passes a
            // one-item list, so this is the branch taken.
            if (criteriaItems.Count < 2)
            {
                condition += @"
										(UPPER(METADATA.Value) LIKE ?)";
            }
            else
            {
                bool isFirst = true;
                foreach (var criteria in criteriaItems)
                {
                    if (isFirst)
                    {
                        condition += @"
									(
										(UPPER(METADATA.Value) LIKE ?) 
									)";
                        isFirst = false;
                    }
                    else
                    {
                        // Further criteria are joined by their own Operator name, each with one
                        // more LIKE placeholder.
                        condition += $@"
									{criteria.Operator} (
										(UPPER(METADATA.{"Value"}) LIKE ?) 
									)";
                    }
                }
            }
            // The attribute key placeholder comes after all value placeholders, which is why
            // AddMedataConditionParameters adds it last.
            condition += @"
									)
									AND METADATA.AttrNameKey = ? ";

            return condition;
        }


        private string BuildQueryForNavigateByURL(IEnumerable<RegionalCriteria> criterias, List<DbParameter> parameters, string appNumber, long userKey)
        {
            string conditionQuery = string.Empty;
            int criteriaIndex = 0;

            foreach (var criteria in criterias)
            {
                // Three values per criterion, in placeholder order: criterion Name binds to
                // dossier.Region, AttributeValue to iMeta.AttrName, and appNumber to
                // metdata.Value.
                parameters.Add(new DbParameter() { Value = criteria.Name });
                parameters.Add(new DbParameter() { Value = criteria.AttributeValue });
                var param = new DbParameter();
                param.Value = appNumber;
                parameters.Add(param);
                // Only the last criterion omits "union".
                if (++criteriaIndex == criterias.Count())
                {
                    // Each criterion adds one SELECT; all of them are joined with union, so a
                    // dossier matching any criterion is returned once.
                    conditionQuery = conditionQuery + @"select distinct dossier.* from VWR_ARCHIVEDOSSIER dossier
                            inner join VWR_Indx_Submission submissions on submissions.DossierKey = dossier.DossierKey
                            inner join VWR_Indx_Metadata metdata on metdata.SubmissionKey = submissions.SubmissionKey
                            inner join VWR_Indx_AttributeName iMeta on iMeta.AttrNameKey = metdata.AttrNameKey
                            where dossier.Region = ? and iMeta.AttrName = ? and metdata.Value = ?";
                } else
                    conditionQuery = conditionQuery + @"select distinct dossier.* from VWR_ARCHIVEDOSSIER dossier
                            inner join VWR_Indx_Submission submissions on submissions.DossierKey = dossier.DossierKey
                            inner join VWR_Indx_Metadata metdata on metdata.SubmissionKey = submissions.SubmissionKey
                            inner join VWR_Indx_AttributeName iMeta on iMeta.AttrNameKey = metdata.AttrNameKey
                            where dossier.Region = ? and iMeta.AttrName = ? and metdata.Value = ?
						   union 
							";
            }

            // The outer query adds the favourite marker and keeps only dossiers whose repository
            // or ECTD connection is not marked deleted.
            conditionQuery = $@"select x.*,y.DossierKey as FavoriteDossier from ({conditionQuery}) x 	
						   LEFT JOIN 
                           (
                            SELECT DossierKey 
                            FROM VWR_FavoriteDossier 
                            WHERE UserKey = ? 
                            AND TMFViewKey IS NULL
                            ) y 
                            ON x.DossierKey = y.DossierKey
							WHERE x.RepositoryKey IN 
						    (SELECT ARCHIVEREPOSITORYDB.RepositoryKey 
							FROM VWR_ArchiveRepository ARCHIVEREPOSITORYDB 
							WHERE ARCHIVEREPOSITORYDB.IsDeleted = 0)
							OR x.ECTDConnectionKey IN
							(SELECT ECTDCONNECTIONDB.ECTDConnectionKey
							FROM VWR_Ectd_Connection ECTDCONNECTIONDB
							WHERE ECTDCONNECTIONDB.IsDeleted = 0)";

            // Added after every criterion's values because its placeholder is the last one in the
            // query.
            parameters.Add(new DbParameter()
            {
                Name = "DBColumn.FavoriteColumnUserKey",
                Value = userKey
            });

            return conditionQuery;
        }

        private DbParameter GetParameter(FilterType filterType, string filterValue)
        {
            var dbParam = new DbParameter();
            // Only Contains and NotContain fill in Name and Value; for any other filter the
            // parameter comes back with neither set.
            switch (filterType)
            {
                case FilterType.Contains:
                case FilterType.NotContain:
                    // Example: "ab" becomes "%AB%". NotContain gets the same positive pattern,
                    // because its negation comes from NOT LIKE or NOT IN in the SQL.
                    dbParam.Value = "%" + filterValue.ToUpper() + "%";
                    dbParam.Name = filterType.ToString();
                    break;
            }
            return dbParam;
        }
        /// <summary>
        /// Build a condition query for the Dossier's properties (e.g. Product, Region, Name)
        /// </summary>
        /// <param name="dossierCriteriaConfig">Dossier's properties</param>
        /// <param name="advancedSearchCriteria">Dossier's properties values</param>
        /// <param name="searchOperator">Logic condition operator between multiple properties</param>
        private string BuildConditionQueryForDossier(List<DossierSearchCriteria> dossierCriteriaConfig, List<AdvancedSearchCriteria> advancedSearchCriteria, SearchOperator searchOperator, List<DbParameter> parameters)
        {
            List<string> conditions = new List<string>();
            // Only criteria of object type Dossier become column conditions here.
            var criteriaItems = advancedSearchCriteria.Where(s => s.ObjectType == SearchCriteriaType.Dossier).ToList();

            foreach (var searchCriteria in criteriaItems)
            {
                // A criterion is matched to its configuration by CriteriaName against DisplayName,
                // ignoring case; an unmatched criterion adds neither a condition nor a parameter,
                // so the two lists stay aligned.
                var dossierCriteria = dossierCriteriaConfig.FirstOrDefault(s => s.Criteria.DisplayName.Equals(searchCriteria.CriteriaName, StringComparison.InvariantCultureIgnoreCase));

                if (dossierCriteria != null)
                {
                    // Example: alias "D", column "Product" and Contains give "UPPER(D.Product)
                    // LIKE ?".
                    conditions.Add($@"UPPER({dossierCriteria.Table.Alias}.{dossierCriteria.Criteria.ColumnName}) {_filterOperators[searchCriteria.Filter]}");
                    parameters.Add(GetParameter(searchCriteria.Filter, searchCriteria.AttributeValue));
                }
            }
            // The enum name ("And" or "Or") joins the conditions; with no matching criteria the
            // result is empty and BuildQuery leaves it out.
            var queryCondition = (string.Join($" {searchOperator} ", conditions)).Trim();
            return queryCondition;
        }

        /// <summary>
        /// Build search query from search criteria on the search form (contains clause query and condition query)
        /// </summary>
        /// <param name="dossierCriteriaConfig">Represent configuration of criteria (e.g: Product, Region, Name)</param>
        /// <param name="advancedSearchCriteria">Represent criteria values have been input from search form</param>
        private string BuildQuery(List<DossierSearchCriteria> dossierCriteriaConfig, List<AdvancedSearchCriteria> advancedSearchCriteria, List<DbParameter> parameters, long userKey)
        {
            List<string> conditions = new List<string>();
            foreach (var criteria in advancedSearchCriteria)
            {
                // Values are trimmed in place, so the caller's criterion objects are changed as
                // well.
                criteria.AttributeValue = criteria.AttributeValue.Trim();
            }
            // The first criterion's operator joins dossier and metadata conditions and the
            // conditions inside each group; the list is non-empty because
            // GetDossiersBySearchCriteria returns early on empty input.
            var searchOperator = advancedSearchCriteria.FirstOrDefault().Operator;
            string clauseQuery = BuildClauseQuery(dossierCriteriaConfig, advancedSearchCriteria);

            // Dossier condition parameters are added before metadata ones, matching their order in
            // the WHERE clause built below.
            string conditionDossierQuery = BuildConditionQueryForDossier(dossierCriteriaConfig, advancedSearchCriteria, searchOperator, parameters);
            if (!string.IsNullOrEmpty(conditionDossierQuery))
                conditions.Add(conditionDossierQuery);

            string conditionMetadataQuery = BuildConditionQueryForMetadata(advancedSearchCriteria, searchOperator, parameters, userKey);

            if (!string.IsNullOrEmpty(conditionMetadataQuery))
                conditions.Add(conditionMetadataQuery);

            // The user key binds to the favourite join, which follows every condition in the query.
            parameters.Add(new DbParameter() { Name = "UserKey", Value = userKey });

            // The dossier and metadata condition groups are joined with the same operator, e.g.
            // "cond1 And cond2".
            return CombineFavoriteDossiers(clauseQuery, string.Join($" {searchOperator} ", conditions));
        }

        private string CombineFavoriteDossiers(string clauseQuery, string conditionQuery)
        {
            // Gives 1 when a dossier's submissions carry at least two distinct non-null
            // DossierType values.
            string HasMultipleTypes = @" (SELECT CASE WHEN COUNT(DISTINCT s2.DossierType) >= 2 THEN 1 ELSE 0 END FROM VWR_INDX_SUBMISSION s2 WHERE s2.DossierKey = x.DossierKey AND s2.DossierType IS NOT NULL ) AS HasMultipleTypes ";
            // The inner query uses MainTable's name and alias and the joins from BuildClauseQuery;
            // the workflow join takes only rows with Type 0 and null ReviewSequence and
            // SectionPath. Because x.* is grouped, the GROUP BY list has to name every column of
            // the main table, so a column added there must be added here too.
            return $@"SELECT x.*, z.Status as WorkflowStatus, (SELECT COUNT(*) FROM VWR_INDX_SUBMISSION f where f.DossierKey = x.DossierKey) as SubmissionCount, y.DossierKey as FavoriteDossier,
						(SELECT COUNT(ValidationKey) FROM VWR_Indx_ValidateSubmission WHERE DossierKey = x.DossierKey) as ValidationStatus, 
						{HasMultipleTypes}
                        FROM 
                        ( 
                            SELECT DISTINCT {MainTable.Alias}.* 
                            FROM {MainTable.Name} {MainTable.Alias}
                            {clauseQuery} 
                            WHERE {conditionQuery} 
                        ) x 
                        LEFT JOIN 
                        (
                            SELECT DossierKey FROM VWR_FavoriteDossier 
                            WHERE UserKey = ? AND TMFViewKey IS NULL
                        ) y ON x.DossierKey = y.DossierKey
                    LEFT JOIN  VWR_INDX_WORKFLOW_STATUS z on x.DossierKey= z.DossierKey and z.Type = 0 and z.ReviewSequence is null and z.SectionPath is null 
					GROUP BY x.DossierKey, x.Region, x.DossierType, x.DossierSubType, x.SequenceCount, x.ModifiedDate, x.RepositoryKey, x.DossierName, x.RelativePath, x.Product, x.IsManualClassify, x.EctdConnectionKey, x.IsContainsCorrespondence,
					x.LastOpenedDate, x.LastCachingDate, x.UpdatingBy,y.DossierKey, z.Status, x.UpdatedDate, x.ValidatedDate, x.ValidatedBy, x.Inactive
					ORDER BY x.DossierKey	";
        }

        private string BuildClauseQuery(List<DossierSearchCriteria> dossierCriteriaConfig, List<AdvancedSearchCriteria> advancedSearchCriteria)
        {
            string clause = string.Empty;
            // Collects the AttributeName of each dossier-type criterion; these values are compared
            // with each configuration's DisplayName on the next line.
            var criteria = advancedSearchCriteria.Where(x => x.ObjectType == SearchCriteriaType.Dossier).Select(x => x.AttributeName).ToList().Distinct();
            // Only tables with a join operator whose criterion is in use are joined, and Distinct
            // keeps a table shared by several criteria from being joined twice.
            var tables = dossierCriteriaConfig.Where(x => !string.IsNullOrEmpty(x.Table.JoinedOperator) && criteria.Contains(x.Criteria.DisplayName)).Select(x => x.Table).Distinct();
            foreach (var table in tables)
            {
                // Example: operator "INNER JOIN", name T, alias t, condition "t.Id = D.Id" gives
                // "INNER JOIN T t ON t.Id = D.Id".
                clause += $"{table.JoinedOperator} {table.Name} {table.Alias} ON {table.JoinedCondition} ";
            }

            return clause.Trim();
        }
        private void BuildParametersWithSpecialCharacters(List<DbParameter> parameters)
        {
            // Nothing to escape when the list is null or empty.
            if (parameters == null || parameters.Count == 0)
                return;

            foreach (var item in parameters)
            {
                // Only string values are changed; numeric values such as the user key pass through
                // as they are.
                if (item.Value is string)
                {
                    var val = item.Value.ToString();
                    // Every "[" becomes "[[]", so a value "%[x%" is sent as "%[[]x%" and LIKE
                    // matches the bracket literally.
                    val = val.Replace("[", "[[]");
                    val = val.Replace("]", "]");
                    item.Value = val;
                }
            }
        }

    }
}
