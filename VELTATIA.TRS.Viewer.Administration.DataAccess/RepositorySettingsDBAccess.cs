/*
 * Reads and writes archive repository rows for the administration screens and the discovery work,
 * through the _dbAccess that GeneralDBAccess supplies. Every read builds on SELECT and passes
 * through Read, which maps each column by name to an ArchiveRepository. Every write is a single
 * statement with '?' placeholders, and its parameter list must follow the placeholders' order.
 * Flag turns nullable booleans into 0, 1 or DBNull, and P builds each parameter. The UpdatingBy
 * methods claim and release a repository for a machine, and the reset also clears the same column
 * on eCTD connections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Utilities;
using DbParameter = VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter;

namespace VELTATIA.TRS.Viewer.Administration.DataAccess
{
    /// <summary>
    /// The archive repositories the viewer discovers dossiers in, in VWR_ArchiveRepository. Flags are
    /// stored as 0/1. Deleting a repository marks it deleted; deleting it "by physics" removes the
    /// row. UpdatingBy names the machine whose discovery agent is working on the repository.
    /// </summary>
    public class RepositorySettingsDBAccess : GeneralDBAccess, IRepositorySettingsDBAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Read maps columns by name, so the table must keep every column Read asks for; a missing
        /// one makes the DataRow indexer throw.
        /// </summary>
        private const string SELECT = "SELECT * FROM VWR_ArchiveRepository";

        public RepositorySettingsDBAccess()
        {
        }

        public RepositorySettingsDBAccess(bool usingTransaction)
            : base(usingTransaction)
        {
        }

        public List<ArchiveRepository> GetAllArchiveRepository(bool includeDeleted)
        {
            // Without includeDeleted the filter drops soft-deleted rows; either way the list is
            // sorted by ArchiveName and needs no parameters.
            return Read(SELECT + (includeDeleted ? string.Empty : " WHERE IsDeleted = 0") + " ORDER BY ArchiveName", new List<DbParameter>());
        }

        /// <summary>The repositories of the types and with the names given (comma-separated; empty means any).</summary>
        public List<ArchiveRepository> GetArchiveRepositories(string repositoryTypes, string repositoryNames, bool includeDeleted)
        {
            // Conditions and parameters grow in the same order, so each '?' in the WHERE clause
            // lines up with its value.
            var parameters = new List<DbParameter>();
            var conditions = new List<string>();
            if (!includeDeleted) conditions.Add("IsDeleted = 0");
            AddInList(conditions, parameters, "ArchiveType", repositoryTypes);
            AddInList(conditions, parameters, "ArchiveName", repositoryNames);
            // Example: types "A, B", names empty, includeDeleted false gives " WHERE IsDeleted = 0
            // AND ArchiveType IN (?, ?)" with two ArchiveType parameters; with includeDeleted true
            // and both lists empty there is no WHERE clause and every row comes back.
            var where = conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", conditions);
            return Read(SELECT + where + " ORDER BY ArchiveName", parameters);
        }

        public ArchiveRepository GetArchiveRepository(int repositoryKey)
        {
            // FirstOrDefault gives null when no row has the key; a soft-deleted repository is
            // still returned, since no IsDeleted filter applies here.
            return Read(SELECT + " WHERE RepositoryKey = ?", new List<DbParameter> { P("RepositoryKey", repositoryKey) }).FirstOrDefault();
        }

        public int CountDossiers(ArchiveRepository repository)
        {
            if (repository == null) return 0;
            return _dbAccess.ExecuteScalar("SELECT COUNT(*) FROM VWR_ArchiveDossier WHERE RepositoryKey = ?", new List<DbParameter> { P("RepositoryKey", repository.Key) });
        }

        /// <summary>Adds the repository and gives it its new key.</summary>
        public bool InsertArchiveRepository(ArchiveRepository repository)
        {
            // IsDeleted is written as the literal 0, so thirteen parameters fill the thirteen
            // placeholders in column order; UpdatingBy is not in the column list. RETURNING
            // RepositoryKey makes the insert yield a one-row table holding the new key.
            const string sql = "INSERT INTO VWR_ArchiveRepository (ArchiveName, ArchiveType, ArchivePath, ImageUrl, SearchingLevel, NonHierarchyStructure, " +
                               "IsDeleted, Status, IsForTMF, AutoValidation, ExportXMLReportType, ValidateFromDate, IsSupported, LastModifyDate) " +
                               "VALUES (?, ?, ?, ?, ?, ?, 0, ?, ?, ?, ?, ?, ?, ?) RETURNING RepositoryKey";
            var table = _dbAccess.ExecuteQuery(sql, new List<DbParameter>
            {
                P("ArchiveName", repository.ArchiveName), P("ArchiveType", repository.ArchiveType), P("ArchivePath", repository.ArchivePath),
                P("ImageUrl", repository.ImageUrl), P("SearchingLevel", repository.SearchingLevel), P("NonHierarchyStructure", Flag(repository.NonHierarchyStructure)),
                P("Status", repository.Status), P("IsForTMF", Flag(repository.IsForTMF)), P("AutoValidation", Flag(repository.AutoValidation)),
                P("ExportXMLReportType", repository.ExportXMLReportType), P("ValidateFromDate", Util.DotnetDateToSqlDate(repository.ValidateFromDate)),
                P("IsSupported", Flag(repository.IsSupported)), P("LastModifyDate", Util.DotnetDateToSqlDate(repository.LastModifyDate))
            });
            // No returned row is reported as false; otherwise the key is stored on the repository
            // even when it is not positive, and only a positive key counts as success.
            if (table.Rows.Count == 0) return false;
            repository.Key = Util.Db2Int(table.Rows[0][0]);
            return repository.Key > 0;
        }

        public int UpdateArchiveRepository(ArchiveRepository repository)
        {
            const string sql = "UPDATE VWR_ArchiveRepository SET ArchiveName = ?, ArchiveType = ?, ArchivePath = ?, ImageUrl = ?, SearchingLevel = ?, " +
                               "NonHierarchyStructure = ?, IsForTMF = ?, IsSupported = ? WHERE RepositoryKey = ?";
            // Only the descriptive fields and three flags change; Status, the auto-validation
            // settings, LastModifyDate, IsDeleted and UpdatingBy keep their values and have their
            // own methods. Returns the affected row count, 0 for an unknown key.
            return _dbAccess.ExecuteNonQuery(sql, new List<DbParameter>
            {
                P("ArchiveName", repository.ArchiveName), P("ArchiveType", repository.ArchiveType), P("ArchivePath", repository.ArchivePath),
                P("ImageUrl", repository.ImageUrl), P("SearchingLevel", repository.SearchingLevel), P("NonHierarchyStructure", Flag(repository.NonHierarchyStructure)),
                P("IsForTMF", Flag(repository.IsForTMF)), P("IsSupported", Flag(repository.IsSupported)), P("RepositoryKey", repository.Key)
            });
        }

        /// <summary>The automatic validation of the repository's new sequences: on or off, from which date, and the report it exports.</summary>
        public int UpdateAutoValidationArchive(ArchiveRepository repository)
        {
            return _dbAccess.ExecuteNonQuery("UPDATE VWR_ArchiveRepository SET AutoValidation = ?, ValidateFromDate = ?, ExportXMLReportType = ? WHERE RepositoryKey = ?",
                new List<DbParameter>
                {
                    P("AutoValidation", Flag(repository.AutoValidation)), P("ValidateFromDate", Util.DotnetDateToSqlDate(repository.ValidateFromDate)),
                    P("ExportXMLReportType", repository.ExportXMLReportType), P("RepositoryKey", repository.Key)
                });
        }

        public int UpdateStatusRepository(ArchiveRepository repository)
        {
            return _dbAccess.ExecuteNonQuery("UPDATE VWR_ArchiveRepository SET Status = ? WHERE RepositoryKey = ?",
                new List<DbParameter> { P("Status", repository.Status), P("RepositoryKey", repository.Key) });
        }

        public int DeleteArchiveRepository(int repositoryKey)
        {
            // A soft delete: the row stays, so GetArchiveRepository still finds it and
            // CountDossiers still counts its dossiers, while reads with includeDeleted false skip
            // it.
            return _dbAccess.ExecuteNonQuery("UPDATE VWR_ArchiveRepository SET IsDeleted = 1 WHERE RepositoryKey = ?",
                new List<DbParameter> { P("RepositoryKey", repositoryKey) });
        }

        public bool DeleteArchiveRepositoryByPhysics(int repositoryKey)
        {
            // Removes only the repository row, not its dossiers in VWR_ArchiveDossier; true when
            // at least one row went.
            return _dbAccess.ExecuteNonQuery("DELETE FROM VWR_ArchiveRepository WHERE RepositoryKey = ?",
                new List<DbParameter> { P("RepositoryKey", repositoryKey) }) > 0;
        }

        /// <summary>Marks the repository as worked on by the machine; null or empty releases it.</summary>
        public int UpdateRepositoryUpdatingBy(int repositoryKey, string machineName)
        {
            // An empty name is sent as null, the same as null, so a release is always written one
            // way.
            return _dbAccess.ExecuteNonQuery("UPDATE VWR_ArchiveRepository SET UpdatingBy = ? WHERE RepositoryKey = ?",
                new List<DbParameter> { P("UpdatingBy", string.IsNullOrEmpty(machineName) ? null : machineName), P("RepositoryKey", repositoryKey) });
        }

        public string GetRepositoryUpdatingBy(int repositoryKey)
        {
            // Reads the whole row; null both when no repository has the key and when nobody holds
            // it.
            return GetArchiveRepository(repositoryKey)?.UpdatingBy;
        }

        public int UpdateArchiveRepositoryLastModifyDate(int repositoryKey, DateTime? date)
        {
            return _dbAccess.ExecuteNonQuery("UPDATE VWR_ArchiveRepository SET LastModifyDate = ? WHERE RepositoryKey = ?",
                new List<DbParameter> { P("LastModifyDate", Util.DotnetDateToSqlDate(date)), P("RepositoryKey", repositoryKey) });
        }

        /// <summary>Releases every repository and eCTD connection the machine's agents still hold.</summary>
        public void ResetRepositoriesAndConnectionsUpdatingBy(string machineName)
        {
            // With no machine name nothing is released and no statement runs.
            if (string.IsNullOrEmpty(machineName)) return;
            var parameters = new List<DbParameter> { P("UpdatingBy", machineName) };
            _dbAccess.ExecuteNonQuery("UPDATE VWR_ArchiveRepository SET UpdatingBy = NULL WHERE UpdatingBy = ?", parameters);
            _dbAccess.ExecuteNonQuery("UPDATE VWR_Ectd_Connection SET UpdatingBy = NULL WHERE UpdatingBy = ?", parameters);
            if (Log.IsDebugEnabled) Log.DebugFormat("Repositories and connections held by {0} released", machineName);
        }

        private List<ArchiveRepository> Read(string sql, List<DbParameter> parameters)
        {
            // Rows become ArchiveRepository objects in query order, and an empty result gives an
            // empty list. Status and ExportXMLReportType are checked for DBNull so a NULL column
            // reads as null, and NonHierarchyStructure goes through Db2Boolable while the other
            // flags use Db2Bool.
            return _dbAccess.ExecuteQuery(sql, parameters).Rows.Cast<DataRow>().Select(row => new ArchiveRepository
            {
                Key = Util.Db2Int(row["RepositoryKey"]),
                ArchiveName = Util.Db2String(row["ArchiveName"]),
                ArchiveType = Util.Db2String(row["ArchiveType"]),
                ArchivePath = Util.Db2String(row["ArchivePath"]),
                ImageUrl = Util.Db2String(row["ImageUrl"]),
                SearchingLevel = Util.Db2Int(row["SearchingLevel"]),
                NonHierarchyStructure = Util.Db2Boolable(row["NonHierarchyStructure"]),
                IsDeleted = Util.Db2Bool(row["IsDeleted"]),
                Status = row["Status"] == DBNull.Value ? (int?)null : Util.Db2Int(row["Status"]),
                IsForTMF = Util.Db2Bool(row["IsForTMF"]),
                AutoValidation = Util.Db2Bool(row["AutoValidation"]),
                ExportXMLReportType = row["ExportXMLReportType"] == DBNull.Value ? (int?)null : Util.Db2Int(row["ExportXMLReportType"]),
                ValidateFromDate = Util.DbDateToNullableDate(row["ValidateFromDate"]),
                IsSupported = Util.Db2Bool(row["IsSupported"]),
                LastModifyDate = Util.DbDateToNullableDate(row["LastModifyDate"]),
                UpdatingBy = Util.Db2String(row["UpdatingBy"])
            }).ToList();
        }

        private static void AddInList(List<string> conditions, List<DbParameter> parameters, string column, string commaSeparated)
        {
            // Example: "A, B,,A " splits into "A", " B", "", "A ", is trimmed, loses the empty
            // entry and the repeat, leaving A and B; Distinct compares case-sensitively, so "a"
            // and "A" both stay.
            var values = (commaSeparated ?? string.Empty).Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).Distinct().ToList();
            // A null or blank list adds no condition, so it matches any value rather than none.
            if (values.Count == 0) return;
            // One '?' and one parameter per value, all under the column's name; since the names
            // repeat, only the list order tells the values apart.
            conditions.Add(column + " IN (" + string.Join(", ", values.Select(v => "?")) + ")");
            parameters.AddRange(values.Select(v => P(column, v)));
        }

        private static object Flag(bool? value)
        {
            // true gives 1, false gives 0, and null gives DBNull.Value so the column is written as
            // NULL.
            return value.HasValue ? (value.Value ? 1 : 0) : DBNull.Value;
        }

        private static DbParameter P(string name, object value)
        {
            return new DbParameter { Name = name, Value = value };
        }
    }
}
