/*
 * Stores audit entries in VWR_AuditTrail and builds filtered, sorted, paged reports from it, and
 * reads a document's DMS audit trail from VWR_DmsAuditTrail. GetAuditTrailRecordByPaging builds
 * one WHERE clause and one positional parameter list. The user-name and date checks, AddCode and
 * FilterQuery.Add all append to that same pair, so each '?' must be added in step with its
 * parameter. Both the COUNT query and the page query use that clause, so the total counts every
 * match while the list holds only one page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using VELTATIA.TRS.Viewer.AuditTrail.DataAccess.Interface;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using DbParameter = VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter;

namespace VELTATIA.TRS.Viewer.AuditTrail.DataAccess
{
    /// <summary>
    /// The viewer's audit trail in VWR_AuditTrail. A report filters by user name (contained, any
    /// case), object type and action type (codes; "-1" or empty for any) and date range
    /// ("yyyy/MM/dd" days or "yyyy-MM-dd HH:mm:ss" times, both ends included), newest first
    /// unless sorted otherwise, narrowed by the grid's column filters.
    /// </summary>
    public class AuditTrailDBAccess : GeneralDBAccess, IAuditTrailDBAccess
    {
        /// <summary>
        /// ORDER BY only ever takes one of these names: a requested sort column is matched against
        /// them, and anything else falls back to AuditDateTime.
        /// </summary>
        private static readonly string[] SortColumns = { "Id", "UserName", "AuditDateTime", "ActionType", "ObjectType", "Description" };
        /// <summary>
        /// Only these two layouts are accepted, in the invariant culture; an unparsable date leaves
        /// that end of the range open.
        /// </summary>
        private static readonly string[] DateFormats = { "yyyy/MM/dd", "yyyy-MM-dd HH:mm:ss" };

        public AuditTrailDBAccess()
        {
        }

        public AuditTrailDBAccess(bool usingTransaction)
            : base(usingTransaction)
        {
        }

        public long Add(AuditTrailEntity auditTrail)
        {
            const string sql = "INSERT INTO VWR_AuditTrail (UserName, AuditDateTime, ActionType, ObjectType, Description, Parameters) VALUES (?, ?, ?, ?, ?, ?) RETURNING Id";
            var table = _dbAccess.ExecuteQuery(sql, new List<DbParameter>
            {
                P(auditTrail.UserName), P(auditTrail.AuditDateTime ?? DateTime.Now), P((int)auditTrail.ActionType),
                P((int)auditTrail.ObjectType), P(auditTrail.Description), P(auditTrail.Parameters)
            });
            // A query that returns no row gives key 0; the key is also written back onto the
            // entity.
            auditTrail.Id = table.Rows.Count == 0 ? 0 : Util.Db2Long(table.Rows[0][0]);
            return auditTrail.Id;
        }

        public AuditTrailReport GetAuditTrailRecordByPaging(AuditTrailReportPagingCondition condition)
        {
            var parameters = new List<DbParameter>();
            // With "1 = 1" every filter can begin with " AND", whatever came before it.
            var where = new StringBuilder(" WHERE 1 = 1");
            if (!string.IsNullOrWhiteSpace(condition.UserName))
            {
                where.Append(" AND LOWER(UserName) LIKE ?");
                // The name's own backslash, % and _ each get a backslash prefix; backslashes go
                // first so the ones added for % and _ are not escaped again.
                parameters.Add(P("%" + condition.UserName.Trim().ToLowerInvariant().Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%"));
            }
            AddCode(where, parameters, "ObjectType", condition.ObjectType);
            AddCode(where, parameters, "ActionType", condition.ActionType);
            if (DateTime.TryParseExact(condition.FromDate ?? string.Empty, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var from))
            {
                where.Append(" AND AuditDateTime >= ?");
                parameters.Add(P(from));
            }
            if (DateTime.TryParseExact(condition.ToDate ?? string.Empty, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var to))
            {
                where.Append(" AND AuditDateTime < ?");
                // The upper bound is exclusive, so it moves one step past ToDate. Only the time
                // layout has ':', so a day moves on to midnight of the next day, which keeps the
                // whole day, and a time moves on one second.
                parameters.Add(P(condition.ToDate.Contains(':') ? to.AddSeconds(1) : to.AddDays(1)));
            }
            // The grid's column filters; the description is made from resources after the query.
            FilterQuery.Add(where, parameters, condition.FilterObjectList, FilterQuery.Columns("", "UserName"),
                FilterQuery.Columns("", "ActionType", "ObjectType"), FilterQuery.Columns("", "AuditDateTime"));
            // A copy of the parameter list is passed, and paging is added only to the later query,
            // so the total ignores paging.
            var total = _dbAccess.ExecuteScalar("SELECT COUNT(*) FROM VWR_AuditTrail" + where, parameters.ToList());
            var column = SortColumns.FirstOrDefault(c => string.Equals(c, condition.SortColumn, StringComparison.OrdinalIgnoreCase)) ?? "AuditDateTime";
            // Any value other than "ASC" sorts descending; the Id tie-breaker keeps rows with
            // equal sort values in a fixed order across pages.
            var direction = string.Equals(condition.SortType, "ASC", StringComparison.OrdinalIgnoreCase) ? "ASC" : "DESC";
            var sql = $"SELECT * FROM VWR_AuditTrail{where} ORDER BY {column} {direction}, Id {direction}";
            if (condition.PageSize > 0)
            {
                // PageIndex counts from 1, and 0 also gives the first page. PageSize 20 with
                // PageIndex 3 gives OFFSET 40. With PageSize 0 there is no LIMIT, which
                // GetAllAuditTrailRecord relies on.
                sql += $" LIMIT {condition.PageSize} OFFSET {Math.Max(condition.PageIndex - 1, 0) * condition.PageSize}";
            }
            var entries = _dbAccess.ExecuteQuery(sql, parameters).Rows.Cast<DataRow>().Select(row => new AuditTrailEntity
            {
                Id = Util.Db2Long(row["Id"]),
                UserName = Util.Db2String(row["UserName"]),
                AuditDateTime = Util.DbDateToNullableDate(row["AuditDateTime"]),
                ActionType = (ActionType)Util.Db2Int(row["ActionType"]),
                ObjectType = (ObjectType)Util.Db2Int(row["ObjectType"]),
                Description = Util.Db2String(row["Description"]),
                Parameters = Util.Db2String(row["Parameters"])
            }).ToList();
            return new AuditTrailReport { AuditTrailList = entries, TotalRecord = total };
        }

        /// <summary>
        /// The DMS audit trail of one document of a repository (VWR_DmsAuditTrail), newest first,
        /// in the columns a DMS audit record has.
        /// </summary>
        public DataTable GetDmsAuditTrail(string objectId, long repositoryKey)
        {
            // The aliases give the rows the column names of a DMS audit record; Id breaks ties
            // between events with the same time.
            const string sql = "SELECT EventName AS event_name, UserName AS user_name, EventTime AS time_stamp_sort, OldStatus AS old_status, NewStatus AS new_status, Description AS description " +
                               "FROM VWR_DmsAuditTrail WHERE RepositoryKey = ? AND ObjectId = ? ORDER BY EventTime DESC, Id DESC";
            return _dbAccess.ExecuteQuery(sql, new List<DbParameter> { P(repositoryKey), P(objectId) });
        }

        private static void AddCode(StringBuilder where, List<DbParameter> parameters, string column, string value)
        {
            // Example: "2, x, -1, 5" keeps 2 and 5 and gives "IN (?, ?)". Entries that are not
            // numbers or are negative, such as "-1", are dropped, and when none remain the column
            // is not filtered.
            var codes = (value ?? string.Empty).Split(',').Select(v => v.Trim())
                .Where(v => int.TryParse(v, out var code) && code >= 0).Select(int.Parse).ToList();
            if (codes.Count > 0)
            {
                where.Append(" AND ").Append(column).Append(" IN (").Append(string.Join(", ", codes.Select(c => "?"))).Append(")");
                parameters.AddRange(codes.Select(c => P(c)));
            }
        }

        /// <summary>
        /// Parameters are positional, so they must be added in the same order as their '?' markers.
        /// </summary>
        private static DbParameter P(object value)
        {
            return new DbParameter { Value = value };
        }
    }
}
