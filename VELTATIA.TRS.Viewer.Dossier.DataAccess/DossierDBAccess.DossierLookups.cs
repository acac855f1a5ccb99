/*
 * Reads and updates rows of the VWR_ArchiveDossier table for the partial DossierDBAccess class,
 * turning each row into a dossier entity through the DbToDossier family of converters. Every
 * method first checks the shared _dbAccess handle and returns an empty list, null,
 * DateTime.MinValue or -1 when it is absent. After that it builds SQL with positional ? markers
 * and adds the matching parameters in the same order. The two batch queries pick dossiers that no
 * other machine is updating, narrowed by repository names and a filter clause; the eCTD variant
 * also requires stale cached submissions. Repository and eCTD connection entities either come from
 * joined columns in the same row or are looked up by key through the repository-settings and
 * connection-manager accessors.
 */
#region using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using log4net;
using System.Linq;
using VELTATIA.TRS.Viewer.Utilities;

#endregion using

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>
    /// Dossier table database access class
    /// </summary>
    public partial class DossierDBAccess : GeneralDBAccess, IDossierDBAccess, VELTATIA.TRS.Viewer.DataAccess.Interface.IDbTransaction
    {
        /// <summary>
        /// Returns every Non-eCTD dossier whose subtype matches the given subtype key, or an empty
        /// list when there is no database access.
        /// </summary>
        public List<Entity.DossierView.Dossier> GetNonEctdDossiersListRelatedToSubType(int subTypeKey)
        {
            List<Entity.DossierView.Dossier> dossierList = new List<Entity.DossierView.Dossier>();
            if (_dbAccess == null)
            {
                return dossierList;
            }

            // The subquery turns SubtypeKey into the subtype's Type text, because DossierSubtype
            // holds that text rather than the key.
            string query = "select * from VWR_ArchiveDossier where DossierType = 'Non-eCTD' and DossierSubtype in (select Type from VWR_Subtype where SubtypeKey = ?)";
            IVwrDbCommand command = _dbAccess.GetCommandInstance(query);
            command.AddParameter("SubtypeKey", subTypeKey);
            DataTable dossierTable = _dbAccess.ExecuteQuery(command);

            // The repository list is fetched once before the loop and handed to DbToDossier for
            // every row, with a null connection list, so no repository query runs per row.
            List<ArchiveRepository> repositories = RepositorySettingsDBAccess.GetAllArchiveRepository(false);

            foreach (DataRow dataRow in dossierTable.Rows)
            {
                Entity.DossierView.Dossier dossier = null;
                dossier = DbToDossier(repositories, null, dataRow);
                dossierList.Add(dossier);
            }

            return dossierList;
        }

        /// <summary>
        /// Get not updating dossier list regarding to conditions
        /// </summary>
        /// <param name="repositoryTypes">Repository types</param>
        /// <param name="repositoryNames">Repository names</param>
        /// <param name="machineName">Name of current machine</param>
        /// <param name="dossierTypes">Dossier Type</param>
        /// <returns>List of not updating dossier</returns>
        public List<Entity.DossierView.Dossier> GetNotUpdatingDossierList(string repositoryTypes, string repositoryNames, string machineName, Collection<string> dossierTypes)
        {
            // This list stays empty when there is no database access or when no filter at all is
            // supplied.
            var dossierList = new List<Entity.DossierView.Dossier>();
            try
            {
                if (_dbAccess != null)
                {
                    // At least one filter must be present. A non-null dossierTypes collection
                    // counts even when it is empty, so an empty collection alone still runs the
                    // query.
                    if (!string.IsNullOrEmpty(repositoryTypes.Trim()) || !string.IsNullOrEmpty(repositoryNames.Trim()) || dossierTypes != null)
                    {
                        _log.Info("Start getting not updating dossiers.");

                        var repositoryTypeArray = SplitString(repositoryTypes, ",");
                        var repositoryNamesArray = SplitString(repositoryNames, ",");
                        // LEFT JOINs keep dossiers that have no repository or no eCTD connection.
                        // For those rows the joined key columns are DBNull, which the row loops
                        // below test before building the related entities.
                        var dbConnectionTable = string.Format("LEFT JOIN {0} r ON r.{1} = d.{2} LEFT JOIN {3} e ON e.{4} = d.{5}"
                            , "VWR_ArchiveRepository", "RepositoryKey", "RepositoryKey"
                            , "VWR_Ectd_Connection", "EctdConnectionKey", "ECTDConnectionKey");

                        // The returned clause is appended after the UpdatingBy condition. Any ?
                        // markers it holds are bound by position from the parameter list built
                        // below.
                        var filterQuery = GetFilterQueryDossierList(repositoryTypes, repositoryNames, machineName, dossierTypes);

                        _log.InfoFormat("Filters: {0}", filterQuery);

                        // Build the query to find all Dossier record match conditions

                        var query = string.Format(@"SELECT *, r.{4} as {5} FROM {0} d {1} " +
                            "WHERE ((d.{2} IS NULL OR d.{2} = '') OR d.{2} = ?) {3}", "VWR_ArchiveDossier", dbConnectionTable, "UpdatingBy", filterQuery, "Status", "ArchiveRepositoryStatus");

                        // Create parameter for query command for avoiding injection query
                        List<DbParameter> parameters = new List<DbParameter>();
                        // The first ? in the WHERE clause is the UpdatingBy test, so machineName
                        // must be the first parameter. Rows whose UpdatingBy is null, empty or
                        // this machine's name are kept, so dossiers claimed by another machine are
                        // left out. In the select, r.Status is aliased ArchiveRepositoryStatus so
                        // it is not confused with other Status columns.
                        parameters.Add(new DbParameter { Name = "UpdatingBy", Value = machineName });

                        // All ArchiveName values are added before all ConnectionName values, each
                        // upper-cased. For names "a,b" the parameters are UpdatingBy, A, B, A, B.
                        // That order must match the order of ? markers in filterQuery, because
                        // binding is positional.
                        if (repositoryNamesArray != null)
                        {
                            foreach (var archiveName in repositoryNamesArray)
                            {
                                parameters.Add(new DbParameter { Name = "ArchiveName", Value = archiveName.ToUpper() });
                            }

                            foreach (var connectionName in repositoryNamesArray)
                            {
                                parameters.Add(new DbParameter { Name = "ConnectionName", Value = connectionName.ToUpper() });
                            }
                        }


                        // Execute query
                        var dataTable = _dbAccess.ExecuteQuery(query.Trim(), parameters);

                        // If there are 2 types
                        if (repositoryNamesArray != null && repositoryNamesArray.Length > 1)
                        {
                            // We have to filter records base on repository_name
                            foreach (var matchRepositoryName in repositoryNamesArray)
                            {
                                // DataTable.Select takes an expression string, so single quotes in
                                // the name are doubled to stay inside the literal. For example,
                                // o'hara becomes 'O''HARA'. Each row must match either the
                                // repository's ArchiveName or the connection's ConnectionName.
                                var dataRows = dataTable.Select(string.Format(" {0} = '{2}' OR {1} = '{2}' ", "ArchiveName",
                                    "ConnectionName", matchRepositoryName.ToUpperInvariant().Replace("'", "''")));
                                // Results are appended name by name, so the list is grouped in the
                                // order the names were given, not in database order.
                                dossierList.AddRange(dataRows.Select(dataRow =>
                                {
                                    // A dossier with no repository or no connection row gets null
                                    // for that part instead of an entity built from empty columns.
                                    var repository = Convert.IsDBNull(dataRow["RepositoryKey"]) ? null : DbToRepository(dataRow);
                                    var ectdConnection =
                                        Convert.IsDBNull(dataRow["EctdConnectionKey"]) ? null : DB2Connection(dataRow);
                                    return DbToDossier(dataRow, repository, ectdConnection);
                                }));
                            }
                        }
                        else
                        {
                            // With one name or none, the SQL filter already narrows the rows, so
                            // every returned row is converted in database order.
                            foreach (DataRow dataRow in dataTable.Rows)
                            {
                                var repository = Convert.IsDBNull(dataRow["RepositoryKey"]) ? null : DbToRepository(dataRow);
                                var ectdConnection = Convert.IsDBNull(dataRow["EctdConnectionKey"]) ? null : DB2Connection(dataRow);
                                var dossier = DbToDossier(dataRow, repository, ectdConnection);
                                dossierList.Add(dossier);
                            }
                        }

                        _log.InfoFormat("Finished getting not updating dossiers. Found: {0}", dossierList.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                // The log entry records the filter inputs that led to the failure, and the
                // exception is then passed on to the caller.
                var logMessage = string.Format("Error occurred when trying to get not updating dossiers. Repository types: '{0}'; Repository names: '{1}'; Machine name: '{2}'", repositoryTypes, repositoryNames, machineName);
                _log.Error(logMessage, ex);
                throw ex;
            }

            // An empty list is returned when access was missing or no filter was given; an empty
            // list is not an error.
            return dossierList;
        }

        /// <summary>
        /// Get not updating ectd dossier list regarding to conditions
        /// </summary>
        /// <param name="repositoryTypes">Repository types</param>
        /// <param name="repositoryNames">Repository names</param>
        /// <param name="machineName">Current machine</param>
        /// <param name="dossierTypes">Dossier type</param>
        /// <param name="topRecord">Number of records</param>
        /// <returns>List of ectd dossiers</returns>
        public List<Entity.DossierView.Dossier> GetEctdDossierNeedToUpdate(
            string repositoryTypes,
            string repositoryNames,
            string machineName,
            Collection<string> dossierTypes,
            int topRecord = 0)
        {
            // Filled only when database access exists and at least one filter is given, as in
            // GetNotUpdatingDossierList.
            var dossierList = new List<Entity.DossierView.Dossier>();
            try
            {
                if (_dbAccess != null)
                {
                    // Same filter-presence rule as the non-eCTD list: a non-null dossierTypes
                    // collection alone is enough to run the query.
                    if (!string.IsNullOrEmpty(repositoryTypes.Trim()) || !string.IsNullOrEmpty(repositoryNames.Trim()) || dossierTypes != null)
                    {
                        _log.Info("Start getting not updating dossiers.");

                        var repositoryNamesArray = SplitString(repositoryNames, ",");
                        var dbConnectionTable = string.Format("LEFT JOIN {0} r ON r.{1} = d.{2} LEFT JOIN {3} e ON e.{4} = d.{5}"
                            , "VWR_ArchiveRepository", "RepositoryKey", "RepositoryKey"
                            , "VWR_Ectd_Connection", "EctdConnectionKey", "ECTDConnectionKey");

                        // This is the same filter clause as in GetNotUpdatingDossierList, so the
                        // parameter order built below must also match it.
                        var filterQuery = GetFilterQueryDossierList(repositoryTypes, repositoryNames, machineName, dossierTypes);

                        // The inner join keeps only dossiers with at least one submission whose
                        // cache is stale. That means a cached date older than the modified date,
                        // or no cached date while a modified date exists. A dossier with several
                        // stale submissions yields several joined rows, which the GROUP BY later
                        // folds into one.
                        var joinSubmissionTable = " inner join VWR_Indx_Submission Sub on Sub.DossierKey = d.DossierKey and ((Sub.LastCachedDate < Sub.LastModifiedDate) or (Sub.LastCachedDate is null and Sub.LastModifiedDate is not null)) ";

                        // A positive topRecord caps the result. For example, 50 appends "OFFSET 0
                        // ROWS FETCH FIRST 50 ROWS ONLY". Zero or a negative value appends
                        // nothing, so every match is returned.
                        var limitedRecord = topRecord > 0
                            ? string.Format("OFFSET 0 ROWS FETCH FIRST {0} ROWS ONLY", topRecord)
                            : "";

                        // This correlated subquery yields 1 when the dossier's submissions carry
                        // at least two distinct non-null DossierType values, and 0 otherwise. It
                        // is not part of the GROUP BY because it depends only on d.DossierKey,
                        // which is grouped.
                        var hasMultipleTypes = " (SELECT CASE WHEN COUNT(DISTINCT s2.DossierType) >= 2 THEN 1 ELSE 0 END FROM VWR_INDX_SUBMISSION s2 WHERE s2.DossierKey = d.DossierKey AND s2.DossierType IS NOT NULL ) AS HasMultipleTypes "; 
                        _log.InfoFormat("Filters: {0}", filterQuery);

                        var query =
                           "SELECT " +
                         " d.DossierKey, d.DossierName, d.DossierType" +
                         " ,d.DossierSubtype, d.ECTDConnectionKey, d.IsContainsCorrespondence" +
                         ", d.IsManualClassify,d.LastCachingDate,d.LastOpenedDate" +
                         ",d.ModifiedDate,d.Product,d.Region,d.RelativePath" +
                         ",d.RepositoryKey,d.SequenceCount,d.UpdatingBy" +
                         ",d.UpdatedDate, d.Inactive" +
                         ", r.ArchiveName, r.ArchivePath, r.ArchiveType" +
                         ", r.IsDeleted, r.RepositoryKey, r.SearchingLevel, r.UpdatingBy" +
                         ", r.NonHierarchyStructure" +
                         ", e.ConnectionName, e.DataSource" +
                         ", e.DBPassword, e.DBType, e.DBUser, e.EctdConnectionKey" +
                         ", e.EctdPassword, e.EctdUser, e.Status, e.IsDeleted, e.SqlCatalog, e.UpdatingBy" +
                         ", e.ApiAddressUrl" +
                         ", r.Status as ArchiveRepositoryStatus" +
                         $", {hasMultipleTypes}" +
                         $" FROM VWR_ArchiveDossier d {dbConnectionTable} {joinSubmissionTable}" +
                         $" WHERE ((d.UpdatingBy IS NULL OR d.UpdatingBy = '') OR d.UpdatingBy = ?) {filterQuery}" +
                         " group by d.DossierKey, d.DossierName, d.DossierType" +
                         " ,d.DossierSubtype, d.ECTDConnectionKey, d.IsContainsCorrespondence" +
                         ", d.IsManualClassify,d.LastCachingDate,d.LastOpenedDate" +
                         ",d.ModifiedDate,d.Product,d.Region,d.RelativePath" +
                         ",d.RepositoryKey,d.SequenceCount,d.UpdatingBy" +
                         ",d.UpdatedDate, d.Inactive" +
                         ", r.ArchiveName, r.ArchivePath, r.ArchiveType" +
                         ", r.IsDeleted, r.RepositoryKey, r.SearchingLevel, r.UpdatingBy" +
                         ", r.NonHierarchyStructure" +
                         ", e.ConnectionName, e.DataSource" +
                         ", e.DBPassword, e.DBType, e.DBUser, e.EctdConnectionKey" +
                         ", e.EctdPassword, e.EctdUser, e.Status" +
                         ", e.IsDeleted, e.SqlCatalog, e.UpdatingBy" +
                         ", e.ApiAddressUrl" +
                         ",r.Status" +
                         " ORDER BY max(Sub.LastModifiedDate) ASC " +
                         $"{limitedRecord}";

                        // Create parameter for query command for avoiding injection query
                        List<DbParameter> parameters = new List<DbParameter>();
                        // machineName fills the UpdatingBy marker, which precedes any markers from
                        // filterQuery. The query orders rows by max(Sub.LastModifiedDate)
                        // ascending, so the dossiers changed longest ago come first and survive
                        // the topRecord cap.
                        parameters.Add(new DbParameter { Name = "UpdatingBy", Value = machineName });

                        // The name parameters follow the same ArchiveName-then-ConnectionName
                        // order as in GetNotUpdatingDossierList, to match the positional markers
                        // in filterQuery.
                        if (repositoryNamesArray != null)
                        {
                            foreach (var archiveName in repositoryNamesArray)
                            {
                                parameters.Add(new DbParameter { Name = "ArchiveName", Value = archiveName.ToUpper() });
                            }

                            foreach (var connectionName in repositoryNamesArray)
                            {
                                parameters.Add(new DbParameter { Name = "ConnectionName", Value = connectionName.ToUpper() });
                            }
                        }

                        // Execute query
                        var dataTable = _dbAccess.ExecuteQuery(query.Trim(), parameters);

                        // If there are 2 types
                        if (repositoryNamesArray != null && repositoryNamesArray.Length > 1)
                        {
                            // We have to filter records base on repository_name
                            foreach (var matchRepositoryName in repositoryNamesArray)
                            {
                                // Quotes are doubled for the DataTable expression, and names are
                                // upper-cased to match the upper-cased SQL parameters.
                                var dataRows = dataTable.Select(string.Format(" {0} = '{2}' OR {1} = '{2}' ", "ArchiveName",
                                    "ConnectionName", matchRepositoryName.ToUpperInvariant().Replace("'", "''")));
                                dossierList.AddRange(dataRows.Select(dataRow =>
                                {
                                    var repository = Convert.IsDBNull(dataRow["RepositoryKey"]) ? null : DbToRepository(dataRow);
                                    var ectdConnection = Convert.IsDBNull(dataRow["EctdConnectionKey"]) ? null : DB2Connection(dataRow);
                                    return DbToDossier(dataRow, repository, ectdConnection);
                                }));
                            }
                        }
                        else
                        {
                            foreach (DataRow dataRow in dataTable.Rows)
                            {
                                // Missing joined keys produce null repository or connection parts,
                                // as in the multi-name branch.
                                var repository = Convert.IsDBNull(dataRow["RepositoryKey"]) ? null : DbToRepository(dataRow);
                                var ectdConnection = Convert.IsDBNull(dataRow["EctdConnectionKey"]) ? null : DB2Connection(dataRow);
                                var dossier = DbToDossier(dataRow, repository, ectdConnection);
                                dossierList.Add(dossier);
                                // Only this single-name branch duplicates mixed dossiers; the
                                // multi-name branch above adds each row once.
                                if ((dossier as EctdApplication)?.IsMixedDossier == true)
                                {
                                    // Because we can not know the lattest LastModifiedDate is belong to which dosserType submission.
                                    // So we have to parse each type of dossier itself.
                                    // Another case for indentify this is HasMultipleTypes.
                                    // However, we need the list for iteration let it be.
                                    var appAnotherType = Util.CloneObject(dossier) as EctdApplication;
                                    // The clone gets the other type. A dossier typed "eCTD" yields
                                    // an extra "eCTD4" entry, and any other type yields an extra
                                    // "eCTD" entry, so the caller handles both types.
                                    appAnotherType.DossierType = dossier.DossierType == "eCTD" ? "eCTD4":"eCTD";
                                    dossierList.Add(appAnotherType);
                                }
                            }
                        }
                        // The count includes the extra clones added for mixed dossiers, so it can
                        // exceed the number of database rows.
                        _log.InfoFormat("Finished getting not updating dossiers. Found: {0}", dossierList.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                var logMessage = string.Format("Error occurred when trying to get not updating dossiers. Repository types: '{0}'; Repository names: '{1}'; Machine name: '{2}'", repositoryTypes, repositoryNames, machineName);
                _log.Error(logMessage, ex);
                throw ex;
            }

            return dossierList;
        }

        /// <summary>
        /// Get dossier instnace regarding to the passed id
        /// </summary>
        /// <param name="dossierKey">dossierKey</param>
        /// <returns>Dossier instance</returns>
        public Entity.DossierView.Dossier GetDossier(long dossierKey)
        {
            // Returns null when there is no database access, or when the key matches zero rows or
            // more than one.
            if (_dbAccess == null)
            {
                return null;
            }

            string hasMultipleTypes = " (SELECT CASE WHEN COUNT(DISTINCT s2.DossierType) >= 2 THEN 1 ELSE 0 END FROM VWR_INDX_SUBMISSION s2 WHERE s2.DossierKey = d.DossierKey AND s2.DossierType IS NOT NULL ) AS HasMultipleTypes ";
            // The query selects every dossier column plus the HasMultipleTypes flag, computed the
            // same way as in GetEctdDossierNeedToUpdate.
            var query = string.Format("Select d.*, {2} from {0} d where {1} = ?", "VWR_ArchiveDossier", "DossierKey", hasMultipleTypes);
            var command = _dbAccess.GetCommandInstance(query);
            command.AddParameter("DossierKey", dossierKey);
            DataTable dossierTable = _dbAccess.ExecuteQuery(command);
            // Exactly one row is required; an ambiguous key is treated the same as a missing one.
            if (dossierTable.Rows.Count != 1)
            {
                return null;
            }
            // Repository and connection are loaded by the keys stored on the row. Util.Db2Int
            // converts the raw column values to the int the lookups take.
            ArchiveRepository repositorty = RepositorySettingsDBAccess.GetArchiveRepository(Util.Db2Int(dossierTable.Rows[0]["RepositoryKey"]));
            EctdConnection ectdConnection = ConnectionManagerDBAccess.GetEctdConnection(Util.Db2Int(dossierTable.Rows[0]["ECTDConnectionKey"]));

            // This overload receives ready-made repository and connection entities rather than
            // lists.
            Entity.DossierView.Dossier dossier = DbToDossier(dossierTable.Rows[0], repositorty, ectdConnection);
            return dossier;
        }

        /// <summary>
        /// Finds a dossier by name within one repository; returns null when there is no database
        /// access, the repository is null or nothing matches.
        /// </summary>
        public Entity.DossierView.Dossier GetDossier(ArchiveRepository repository, string dossierName)
        {
            if (_dbAccess == null || repository == null)
            {
                return null;
            }

            // Only two ? markers appear, bound in order to RepositoryKey and then DossierName.
            string query = string.Format("Select * from {0} where {1} = ? and {3} = ?", "VWR_ArchiveDossier", "RepositoryKey"
                , repository.Key, "DossierName");

            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(new DbParameter { Name = "RepositoryKey", Value = repository.Key });
            parameters.Add(new DbParameter { Name = "DossierName", Value = dossierName });

            DataTable dossierTable = _dbAccess.ExecuteQuery(query, parameters);
            // When several rows match, only the first is used.
            if (dossierTable.Rows.Count == 0)
            {
                return null;
            }

            // The caller's repository object is reused as is, and no eCTD connection is attached.
            Entity.DossierView.Dossier dossier = DbToDossier(dossierTable.Rows[0], repository, null);
            return dossier;
        }

        /// <summary>
        /// Get eTCd dossier from DB
        /// </summary>
        /// <param name="dossierKey">Dossier Key</param>
        /// <returns>Entity</returns>
        public EctdApplicationInfo GetEctDossier(long dossierKey)
        {
            // Returns null when there is no database access, or when the key does not match
            // exactly one row.
            if (_dbAccess == null)
            {
                return null;
            }

            // Unlike GetDossier(long), this query does not add the HasMultipleTypes column.
            var query = string.Format("Select * from {0} where {1} = ?", "VWR_ArchiveDossier", "DossierKey");
            var command = _dbAccess.GetCommandInstance(query);
            command.AddParameter("DossierKey", dossierKey);
            DataTable dossierTable = _dbAccess.ExecuteQuery(command);
            if (dossierTable.Rows.Count != 1)
            {
                return null;
            }
            // Related entities are loaded by the keys on the row before conversion.
            ArchiveRepository repositorty = RepositorySettingsDBAccess.GetArchiveRepository(Util.Db2Int(dossierTable.Rows[0]["RepositoryKey"]));
            EctdConnection ectdConnection = ConnectionManagerDBAccess.GetEctdConnection(Util.Db2Int(dossierTable.Rows[0]["ECTDConnectionKey"]));

            // Builds an EctdApplicationInfo instead of a general dossier entity.
            return DbToEctdDossier(dossierTable.Rows[0], repositorty, ectdConnection);
        }

        /// <summary>
        /// Get the dossier's inforamtion by dossier name and ECTD Connection Key
        /// </summary>
        /// <param name="ectdConnection">ECTD Connection</param>
        /// <param name="dossierName">Dossier Name</param>
        /// <returns>Dossier instnace</returns>
        public Entity.DossierView.Dossier GetDossier(EctdConnection ectdConnection, string dossierName)
        {
            // Finds a dossier by name under one eCTD connection; returns null when there is no
            // database access or no row matches.
            if (_dbAccess == null)
            {
                return null;
            }

            // The two markers are bound in order to the connection key and then the dossier name.
            string query = string.Format("Select * from {0} where {1} = ? and {3} = ? ", "VWR_ArchiveDossier", "ECTDConnectionKey"
                , ectdConnection.Key, "DossierName");

            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(new DbParameter { Name = "ECTDConnectionKey", Value = ectdConnection.Key });
            parameters.Add(new DbParameter { Name = "DossierName", Value = dossierName });

            DataTable dossierTable = _dbAccess.ExecuteQuery(query, parameters);
            if (dossierTable.Rows.Count == 0)
            {
                return null;
            }

            // Passes an empty repository list and a one-item connection list to the list-based
            // DbToDossier overload. The dossier is therefore built against the given connection
            // and no repository.
            Entity.DossierView.Dossier dossier = DbToDossier(new List<ArchiveRepository>(), new List<EctdConnection> { ectdConnection }, dossierTable.Rows[0]);
            return dossier;
        }

        /// <summary>
        /// Gets the last modified date of submissions in the repository.
        /// </summary>
        /// <param name="repository">The repository.</param>
        public DateTime GetSubmissionLastModifiedDate(ArchiveRepository repository)
        {
            // DateTime.MinValue is the result when there is no access, no repository or no
            // submission.
            DateTime lastModifiedDate = DateTime.MinValue;

            if (_dbAccess == null || repository == null)
            {
                return lastModifiedDate;
            }

            // ROW_NUMBER sorts the repository's submissions newest first, and the outer filter
            // keeps row 1, so at most one row, the latest LastModifiedDate, comes back.
            string query = @"select LastModifiedDate from (";
            query += " select ROW_NUMBER() over(order by i.LastModifiedDate desc) rownumber, i.LastModifiedDate";
            query += " from VWR_ArchiveDossier d, VWR_Indx_Submission i";
            query += " where d.RepositoryKey = ?";
            query += " and d.DossierKey = i.DossierKey";
            query += " ) a where a.rownumber = 1 ";

            // Create parameter for query command for avoiding injection query
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(new DbParameter { Name = "RepositoryKey", Value = repository.Key });

            DataTable dataTable = _dbAccess.ExecuteQuery(query, parameters);
            if (dataTable == null || dataTable.Rows.Count <= 0)
            {
                return lastModifiedDate;
            }

           // The value is converted to text and read back with DateTime.Parse, so it depends on
           // the current culture's date format.
           return DateTime.Parse(dataTable.Rows[0][0].ToString());
        }

        /// <summary>
        /// GetArchivedDossier
        /// </summary>
        public Entity.DossierView.Dossier GetArchivedDossierByNameAndRepositoryKey (string dossierName, long repositoryKey)
        {
            // A null or empty name, or a key of zero or less, returns null without querying.
            if (_dbAccess == null || string.IsNullOrEmpty(dossierName) || repositoryKey <= 0)
            {
                return null;
            }

            // The key is a long, so it is written into the SQL text directly. Only the name is
            // passed as a parameter.
            var query = $"Select * from VWR_ArchiveDossier where DossierName = ? and RepositoryKey = {repositoryKey}";
            // Tao parameter cho query tranh tinh trang sql injection
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(new DbParameter { Name = "DossierName", Value = dossierName });

            DataTable dossierTable = _dbAccess.ExecuteQuery(query, parameters);
            if (dossierTable.Rows.Count <= 0)
            {
                return null;
            }
            // The repository is reloaded from the key on the row. When several rows match, the
            // first is used.
            var repositorty = RepositorySettingsDBAccess.GetArchiveRepository(Util.Db2Int(dossierTable.Rows[0]["RepositoryKey"]));

            Entity.DossierView.Dossier dossier = DbToDossier(dossierTable.Rows[0], repositorty, null);
            return dossier;
        }

        /// <summary>
        /// Get dosiser when he was inworking phrase by name and connection key
        /// </summary>
        public Entity.DossierView.Dossier GetInprogressByNameAndConnectionKey(string dossierName, long connectionKey)
        {
            // A null or empty name, or a connection key of zero or less, returns null without
            // querying.
            if (_dbAccess == null || string.IsNullOrEmpty(dossierName) || connectionKey <= 0)
            {
                return null;
            }

            // The numeric connection key is embedded in the SQL text, and the name is bound as the
            // single parameter.
            var query = $"Select * from VWR_ArchiveDossier where DossierName = ? and ECTDConnectionKey = {connectionKey}";
            // Tao parameter cho query tranh tinh trang sql injection
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(new DbParameter { Name = "DossierName", Value = dossierName });

            DataTable dossierTable = _dbAccess.ExecuteQuery(query, parameters);
            if (dossierTable.Rows.Count <= 0)
            {
                return null;
            }
            // Only the eCTD connection is attached; the dossier's repository part stays null.
            var ectdConnection = ConnectionManagerDBAccess.GetEctdConnection(Util.Db2Int(dossierTable.Rows[0]["ECTDConnectionKey"]));

            Entity.DossierView.Dossier dossier = DbToDossier(dossierTable.Rows[0], null, ectdConnection);
            return dossier;
        }

        /// <summary>
        /// Update dossier information
        /// </summary>
        /// <param name="dossier">Dossier</param>
        /// <returns>Number of result row</returns>
        public int UpdateDossier(Entity.DossierView.Dossier dossier)
        {
            // -1 tells the caller that no update ran because there is no database access.
            if (_dbAccess == null)
            {
                return -1;
            }
            // Overwrites nine columns of the row identified by DossierKey.
            string query = string.Format(
                "Update {0} set {1}=?,{2}=?,{3}=?,{4}=?,{5}=?,{6}=?,{7}=?,{8}=?,{9}=? where {10}=?"
                , "VWR_ArchiveDossier"
                , "DossierName"
                , "DossierType"
                , "RelativePath"
                , "Region"
                , "ModifiedDate"
                , "DossierSubtype"
                , "IsContainsCorrespondence"
                , "LastOpenedDate"
                , "LastCachingDate"
                , "DossierKey");

            // Parameters follow the SET column order with DossierKey last, because the markers are
            // bound by position.
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(new DbParameter { Name = "DossierName", Value = dossier.Name });
            parameters.Add(new DbParameter { Name = "DossierType", Value = dossier.DossierType });
            parameters.Add(new DbParameter { Name = "RelativePath", Value = dossier.RelativePath });
            parameters.Add(new DbParameter { Name = "Region", Value = dossier.Region });
            parameters.Add(new DbParameter { Name = "ModifiedDate", Value = dossier.ModifiedDate });
            parameters.Add(new DbParameter { Name = "DossierSubtype", Value = dossier.Subtype });
            // The boolean is stored as 1 or 0.
            parameters.Add(new DbParameter { Name = "IsContainsCorrespondence", Value = dossier.HasCorrespondence ? 1 : 0 });
            // The date values are passed unconverted, unlike UpdateClassifyDossier, which converts
            // them with DotnetNullableDateToSqlDate.
            parameters.Add(new DbParameter { Name = "LastOpenedDate", Value = dossier.LastOpenedDate });
            parameters.Add(new DbParameter { Name = "LastCachingDate", Value = dossier.LastCachingDate });
            parameters.Add(new DbParameter { Name = "DossierKey", Value = dossier.DossierKey });

            // The result is ExecuteNonQuery's return value, normally the number of rows changed; 0
            // means no row had that key.
            var result = _dbAccess.ExecuteNonQuery(query, parameters);

            return result;
        }


        /// <summary>
        /// Update dossier profile
        /// </summary>
        /// <param name="dossier">Dossier</param>
        /// <returns>Number of result row</returns>
        public int UpdateClassifyDossier(Entity.DossierView.Dossier dossier)
        {
            // -1 signals either missing database access or a failed update; callers cannot tell
            // the two apart.
            var result = -1;
            if (_dbAccess == null)
            {
                return result;
            }

            try
            {
                // Updates only the classification fields and the two dates, leaving name, type and
                // path unchanged.
                string query = string.Format("Update {0} set {1} = ?,{2} = ?,{3} = ?,{4} = ?,{5} = ?,{6} = ?,{7} = ? where {8} = ? "
                    , "VWR_ArchiveDossier"
                    , "DossierSubtype"
                    , "Product"
                    , "Region"
                    , "IsManualClassify"
                    , "IsContainsCorrespondence"
                    , "LastOpenedDate"
                    , "LastCachingDate"
                    , "DossierKey");

                // Create parameter for query command for avoiding injection query
                List<DbParameter> parameters = new List<DbParameter>();
                parameters.Add(new DbParameter { Name = "DossierSubtype", Value = dossier.Subtype });
                parameters.Add(new DbParameter { Name = "Product", Value = dossier.Product });
                parameters.Add(new DbParameter { Name = "Region", Value = dossier.Region });
                // IsManualClassify is always set to 1, marking the classification as a manual one
                // whatever the dossier's previous state.
                parameters.Add(new DbParameter { Name = "IsManualClassify", Value = 1 });
                parameters.Add(new DbParameter { Name = "IsContainsCorrespondence", Value = dossier.HasCorrespondence ? 1 : 0 });
                // Nullable dates go through DotnetNullableDateToSqlDate before binding.
                parameters.Add(new DbParameter { Name = "LastOpenedDate", Value = dossier.LastOpenedDate.DotnetNullableDateToSqlDate() });
                parameters.Add(new DbParameter { Name = "LastCachingDate", Value = dossier.LastCachingDate.DotnetNullableDateToSqlDate() });
                parameters.Add(new DbParameter { Name = "DossierKey", Value = dossier.DossierKey });

                result = _dbAccess.ExecuteNonQuery(query,parameters);
            }
            catch
            {
                // Any exception from the update is swallowed and reported only as -1, and nothing
                // is logged here.
                result = -1;
            }

            // The result is the row count from the update, or -1 when there is no database access
            // or the update failed.
            return result;
        }
    }
}
