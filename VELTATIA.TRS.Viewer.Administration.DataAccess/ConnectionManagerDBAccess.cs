/*
 * Reads and writes eCTD connection rows through the inherited _dbAccess, using positional "?"
 * parameters. Every lookup starts from SELECT and maps rows with the private Read, and lookups
 * differ only in the WHERE and ORDER BY text appended. Deleted rows are filtered by IsDeleted = 0
 * and disabled ones by the Enabled fragment. Values builds the ordered parameter list that insert
 * and update share, so its order must follow their placeholders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Utilities;
using DbParameter = VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter;

namespace VELTATIA.TRS.Viewer.Administration.DataAccess
{
    /// <summary>
    /// The eCTD publishing systems the viewer reads in-progress dossiers from, in VWR_Ectd_Connection.
    /// DBType is stored as the DatabaseType number; a connection of status Disable or Disabled is
    /// disabled. Deleting a connection marks it deleted; deleting it "by physics" removes the row.
    /// UpdatingBy names the machine whose agent is working on the connection.
    /// </summary>
    public class ConnectionManagerDBAccess : GeneralDBAccess, IConnectionManagerDBAccess
    {
        /// <summary>
        /// Logger named after the declaring class, used only for debug tracing of UpdatingBy
        /// changes.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Selects every column, because Read maps each field by column name.
        /// </summary>
        private const string SELECT = "SELECT * FROM VWR_Ectd_Connection";
        /// <summary>
        /// Built once from the enum numbers, which are written into the SQL text. COALESCE turns a
        /// null Status into 0, so such a row counts as enabled unless 0 is the value of Disable or
        /// Disabled.
        /// </summary>
        private static readonly string Enabled = " AND COALESCE(Status, 0) NOT IN (" + (int)RepositoryStatus.Disable + ", " + (int)RepositoryStatus.Disabled + ")";

        public ConnectionManagerDBAccess()
        {
        }

        public ConnectionManagerDBAccess(bool usingTransaction)
            : base(usingTransaction)
        {
        }

        /// <summary>Throws when another connection not deleted has the connection's name (names compare ignoring case).</summary>
        public void CheckExistingEctdConnection(EctdConnection connection)
        {
            // Parameters bind by position, so the list order follows the two placeholders. Leaving
            // out the connection's own key lets a connection keep its name or change only its
            // case. For a connection whose key matches no row, every row that is not deleted is
            // compared.
            var same = Read(SELECT + " WHERE IsDeleted = 0 AND LOWER(ConnectionName) = LOWER(?) AND ECTDConnectionKey <> ?",
                new List<DbParameter> { P("ConnectionName", connection.Name), P("ECTDConnectionKey", connection.Key) });
            if (same.Count > 0)
                throw new DuplicateNameException("The eCTD connection '" + connection.Name + "' already exists.");
        }

        /// <summary>Adds the connection and gives it its new key.</summary>
        public bool InsertEctdConnection(EctdConnection connection)
        {
            // The ten placeholders take Values in order. IsDeleted is fixed at 0, and RETURNING
            // hands back the generated key as a one-row table.
            const string sql = "INSERT INTO VWR_Ectd_Connection (ConnectionName, DataSource, DBType, DBUser, DBPassword, SqlCatalog, EctdUser, EctdPassword, " +
                               "ApiAddressUrl, Status, IsDeleted) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, 0) RETURNING ECTDConnectionKey";
            var table = _dbAccess.ExecuteQuery(sql, Values(connection));
            // No returned row means the insert gave no key; connection.Key is left unchanged then.
            if (table.Rows.Count == 0) return false;
            connection.Key = Util.Db2Int(table.Rows[0][0]);
            // Success needs a positive key; a key of 0 or less is reported as failure even though
            // it was stored.
            return connection.Key > 0;
        }

        public bool UpdateEctdConnection(EctdConnection connection)
        {
            // The columns match the order of Values, so the key appended afterwards binds to the
            // final placeholder in the WHERE clause.
            const string sql = "UPDATE VWR_Ectd_Connection SET ConnectionName = ?, DataSource = ?, DBType = ?, DBUser = ?, DBPassword = ?, SqlCatalog = ?, " +
                               "EctdUser = ?, EctdPassword = ?, ApiAddressUrl = ?, Status = ? WHERE ECTDConnectionKey = ?";
            var parameters = Values(connection);
            parameters.Add(P("ECTDConnectionKey", connection.Key));
            // True only when at least one row changed, so an unknown key gives false.
            return _dbAccess.ExecuteNonQuery(sql, parameters) > 0;
        }

        public bool UpdateStatusEctdConnection(EctdConnection connection)
        {
            return _dbAccess.ExecuteNonQuery("UPDATE VWR_Ectd_Connection SET Status = ? WHERE ECTDConnectionKey = ?",
                new List<DbParameter> { P("Status", connection.Status), P("ECTDConnectionKey", connection.Key) }) > 0;
        }

        public bool DeleteEctdConnection(int connectionKey)
        {
            // Soft delete: the row stays and is still returned by
            // GetEctdConnectionByConnectionKey, GetAllConnections and GetEctdConnections.
            return _dbAccess.ExecuteNonQuery("UPDATE VWR_Ectd_Connection SET IsDeleted = 1 WHERE ECTDConnectionKey = ?",
                new List<DbParameter> { P("ECTDConnectionKey", connectionKey) }) > 0;
        }

        public bool DeleteEctdConnectionByPhysics(int connectionKey)
        {
            // Removes the row itself, and returns false when no row has the key.
            return _dbAccess.ExecuteNonQuery("DELETE FROM VWR_Ectd_Connection WHERE ECTDConnectionKey = ?",
                new List<DbParameter> { P("ECTDConnectionKey", connectionKey) }) > 0;
        }

        /// <summary>The connection if it is not deleted.</summary>
        public EctdConnection GetEctdConnection(int connectionKey)
        {
            // Null for an unknown key or for a connection marked deleted.
            return Read(SELECT + " WHERE IsDeleted = 0 AND ECTDConnectionKey = ?", new List<DbParameter> { P("ECTDConnectionKey", connectionKey) }).FirstOrDefault();
        }

        /// <summary>The connection, deleted or not.</summary>
        public EctdConnection GetEctdConnectionByConnectionKey(int connectionKey)
        {
            return Read(SELECT + " WHERE ECTDConnectionKey = ?", new List<DbParameter> { P("ECTDConnectionKey", connectionKey) }).FirstOrDefault();
        }

        /// <summary>The connections to databases of the type, the disabled ones too when isAll is set.</summary>
        public IList<EctdConnection> GetAllUnDeletedConnections(DatabaseType databaseType, bool isAll)
        {
            // DBType is stored as the enum's number in text form, so the filter binds that text.
            // Without isAll, disabled connections are dropped as well.
            return Read(SELECT + " WHERE IsDeleted = 0 AND DBType = ?" + (isAll ? string.Empty : Enabled) + " ORDER BY ConnectionName",
                new List<DbParameter> { P("DBType", ((int)databaseType).ToString()) });
        }

        public IList<EctdConnection> GetAllUnDeletedConnections(bool includeDisable)
        {
            return Read(SELECT + " WHERE IsDeleted = 0" + (includeDisable ? string.Empty : Enabled) + " ORDER BY ConnectionName", new List<DbParameter>());
        }

        public IList<EctdConnection> GetAllConnections()
        {
            // Every row, including deleted and disabled ones, sorted by name.
            return Read(SELECT + " ORDER BY ConnectionName", new List<DbParameter>());
        }

        /// <summary>The connections, deleted ones too, with the names given (comma-separated; empty means every connection).</summary>
        public IList<EctdConnection> GetEctdConnections(string connectionNames)
        {
            // Splits, trims and drops blanks and duplicates, so " a, b,,a " becomes a and b.
            // Distinct compares case-sensitively, so "A" and "a" are both kept.
            var names = (connectionNames ?? string.Empty).Split(',').Select(n => n.Trim()).Where(n => n.Length > 0).Distinct().ToList();
            // A null, empty or comma-only string returns every connection, deleted ones included.
            if (names.Count == 0) return GetAllConnections();
            // One placeholder per name, bound by position, so all parameters can share the name
            // ConnectionName.
            return Read(SELECT + " WHERE ConnectionName IN (" + string.Join(", ", names.Select(n => "?")) + ") ORDER BY ConnectionName",
                names.Select(n => P("ConnectionName", n)).ToList());
        }

        public int CountDossiers(EctdConnection connection)
        {
            // A null connection counts as zero without querying.
            if (connection == null) return 0;
            // Counts archive dossier rows that reference this connection's key.
            return _dbAccess.ExecuteScalar("SELECT COUNT(*) FROM VWR_ArchiveDossier WHERE ECTDConnectionKey = ?", new List<DbParameter> { P("ECTDConnectionKey", connection.Key) });
        }

        /// <summary>Marks the connection as worked on by the machine; null or empty releases it.</summary>
        public int UpdateCTDConnectionUpdatingBy(int connectionKey, string machineName)
        {
            // The level check skips building the debug message when debug logging is off.
            if (Log.IsDebugEnabled) Log.DebugFormat("eCTD connection {0} held by '{1}'", connectionKey, machineName);
            // An empty name is stored as null, so null and "" both release the connection.
            return _dbAccess.ExecuteNonQuery("UPDATE VWR_Ectd_Connection SET UpdatingBy = ? WHERE ECTDConnectionKey = ?",
                new List<DbParameter> { P("UpdatingBy", string.IsNullOrEmpty(machineName) ? null : machineName), P("ECTDConnectionKey", connectionKey) });
        }

        public string GeteCTDConnectionUpdatingBy(int connectionKey)
        {
            // Goes through the lookup that includes deleted rows, and gives null when no row has
            // the key.
            return GetEctdConnectionByConnectionKey(connectionKey)?.UpdatingBy;
        }

        /// <summary>
        /// The order must match the placeholders of both INSERT and UPDATE. DBType is written as
        /// its number in text, so a member with value 3 is stored as "3".
        /// </summary>
        private static List<DbParameter> Values(EctdConnection connection)
        {
            return new List<DbParameter>
            {
                P("ConnectionName", connection.Name), P("DataSource", connection.DataSource), P("DBType", ((int)connection.DBType).ToString()),
                P("DBUser", connection.DBUser), P("DBPassword", connection.DBPassword), P("SqlCatalog", connection.Catalog),
                P("EctdUser", connection.EctdUser), P("EctdPassword", connection.EctdPassword), P("ApiAddressUrl", connection.ApiAddressUrl),
                P("Status", connection.Status)
            };
        }

        private List<EctdConnection> Read(string sql, List<DbParameter> parameters)
        {
            return _dbAccess.ExecuteQuery(sql, parameters).Rows.Cast<DataRow>().Select(row => new EctdConnection
            {
                Key = Util.Db2Int(row["ECTDConnectionKey"]),
                Name = Util.Db2String(row["ConnectionName"]),
                DataSource = Util.Db2String(row["DataSource"]),
                DBType = Enum.TryParse(Util.Db2String(row["DBType"]), true, out DatabaseType type) ? type : DatabaseType.UnKnown,
                DBUser = Util.Db2String(row["DBUser"]),
                DBPassword = Util.Db2String(row["DBPassword"]),
                Catalog = Util.Db2String(row["SqlCatalog"]),
                EctdUser = Util.Db2String(row["EctdUser"]),
                EctdPassword = Util.Db2String(row["EctdPassword"]),
                ApiAddressUrl = Util.Db2String(row["ApiAddressUrl"]),
                Status = Util.Db2Int(row["Status"]),
                IsDeleted = Util.Db2Bool(row["IsDeleted"]),
                UpdatingBy = Util.Db2String(row["UpdatingBy"])
            }).ToList();
        }

        private static DbParameter P(string name, object value)
        {
            return new DbParameter { Name = name, Value = value };
        }
    }
}
