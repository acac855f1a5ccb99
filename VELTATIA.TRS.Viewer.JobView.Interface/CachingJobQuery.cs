/*
 * Builds the SQL text and positional parameters for caching job report queries. Where appends one
 * AND clause per set field of the condition and adds the matching DbParameter to the caller's list
 * in the same order as the "?" markers, then lets FilterQuery add the grid's column filters.
 * OrderAndPage then appends sorting and LIMIT/OFFSET, which take no parameters. Because the
 * markers are positional, the caller must bind parameters in exactly the order they were added,
 * and any parameters added before Where must match markers that come earlier in the text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.JobView.Entity;
using DbParameter = VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter;

namespace VELTATIA.TRS.Viewer.JobView.DataAccess
{
    /// <summary>
    /// The WHERE, ORDER BY and paging parts of a caching job report query, with the grid's column
    /// filters. A filter value of "-1" or an empty one means "any"; dates are "yyyy/MM/dd" (the
    /// day) or a full date and time. Only job columns can be sorted on; anything else sorts by
    /// StartDateTime.
    /// </summary>
    internal static class CachingJobQuery
    {
        /// <summary>
        /// Sortable columns, matched case-insensitively and always written back with this spelling,
        /// so the sort text given by the caller never reaches the ORDER BY clause.
        /// </summary>
        internal static readonly string[] Columns =
        {
            "Id", "JobId", "StartDateTime", "EndDateTime", "StatusFlag", "JobType", "UpdatingBy", "FolderName",
            "DossierType", "Region", "RepositoryKey", "IsArchivedRepository", "IsManual"
        };

        /// <summary>
        /// alias is prefixed directly to each column name, so it must include its dot, for example
        /// "j.".
        /// </summary>
        internal static string Where(CachingJobReportPagingCondition condition, List<DbParameter> parameters, string alias = "")
        {
            // "1 = 1" lets every later condition start with " AND" whether or not an earlier one
            // was added.
            var where = new StringBuilder(" WHERE 1 = 1");
            AddNumber(where, parameters, alias + "Id", condition.Id);
            AddNumber(where, parameters, alias + "JobId", condition.JobId);
            AddCode(where, parameters, alias + "JobType", condition.JobType);
            AddCode(where, parameters, alias + "DossierType", condition.DossierType);
            AddCode(where, parameters, alias + "StatusFlag", condition.Status);
            // Both date bounds compare against StartDateTime: the end date bounds when a job
            // started, not when it ended.
            if (TryDate(condition.StartDateTime, false, out var from))
            {
                where.Append(" AND ").Append(alias).Append("StartDateTime >= ?");
                parameters.Add(new DbParameter { Name = "From", Value = from });
            }
            if (TryDate(condition.EndDateTime, true, out var to))
            {
                where.Append(" AND ").Append(alias).Append("StartDateTime <= ?");
                parameters.Add(new DbParameter { Name = "To", Value = to });
            }
            // The manual filter only narrows the result: when IsManual is false, manual and other
            // jobs are both returned.
            if (condition.IsManual)
            {
                where.Append(" AND ").Append(alias).Append("IsManual = ?");
                parameters.Add(new DbParameter { Name = "IsManual", Value = true });
            }
            // The job grid's column filters; a job's repository name is that of its archive repository.
            var texts = FilterQuery.Columns(alias, "FolderName", "UpdatingBy");
            // RepositoryName has no column, so it filters on a subquery of the archive name.
            // Without an alias, the outer column is qualified with the table name so that it is
            // not read as the subquery's own a.RepositoryKey.
            texts["RepositoryName"] = $"(SELECT a.ArchiveName FROM VWR_ArchiveRepository a WHERE a.RepositoryKey = {(alias.Length == 0 ? "VWR_CachingJob." : alias)}RepositoryKey)";
            FilterQuery.Add(where, parameters, condition.FilterObjectList, texts,
                FilterQuery.Columns(alias, "JobType", "DossierType", "StatusFlag"), FilterQuery.Columns(alias, "StartDateTime", "EndDateTime"));
            return where.ToString();
        }

        internal static string OrderAndPage(string sortColumn, string sortType, int pageIndex, int pageSize, string alias = "")
        {
            // A null or unknown sort column falls back to StartDateTime, and any direction but
            // ASC, in any case, becomes DESC.
            var column = Columns.FirstOrDefault(c => string.Equals(c, sortColumn, StringComparison.OrdinalIgnoreCase)) ?? "StartDateTime";
            var direction = string.Equals(sortType, "ASC", StringComparison.OrdinalIgnoreCase) ? "ASC" : "DESC";
            // Id breaks ties between rows with equal sort values, so rows do not shift between
            // pages.
            var order = $" ORDER BY {alias}{column} {direction}, {alias}Id {direction}";
            // A pageSize of 0 or less returns every row, unpaged.
            if (pageSize <= 0)
            {
                return order;
            }
            // pageIndex is 1-based, and 0 or a negative index means the first page. For example,
            // pageIndex 3 with pageSize 20 gives OFFSET 40.
            var offset = Math.Max(pageIndex - 1, 0) * pageSize;
            return order + $" LIMIT {pageSize} OFFSET {offset}";
        }

        private static void AddNumber(StringBuilder where, List<DbParameter> parameters, string column, long value)
        {
            // Zero and negative ids mean no filter. The parameter is named after the column, alias
            // included.
            if (value > 0)
            {
                where.Append(" AND ").Append(column).Append(" = ?");
                parameters.Add(new DbParameter { Name = column, Value = value });
            }
        }

        /// <summary>A comma-separated list of codes; "-1" or empty means any.</summary>
        private static void AddCode(StringBuilder where, List<DbParameter> parameters, string column, string value)
        {
            // For example, " 2, x, -1,3" keeps 2 and 3, giving "IN (?, ?)" with two parameters
            // both named after the column. Negatives, including "-1", and non-numbers are dropped,
            // and an empty result adds no condition.
            var codes = (value ?? string.Empty).Split(',').Select(v => v.Trim())
                .Where(v => int.TryParse(v, out var code) && code >= 0).Select(int.Parse).ToList();
            if (codes.Count == 0)
            {
                return;
            }
            where.Append(" AND ").Append(column).Append(" IN (").Append(string.Join(", ", codes.Select(c => "?"))).Append(")");
            parameters.AddRange(codes.Select(c => new DbParameter { Name = column, Value = c }));
        }

        private static bool TryDate(string text, bool endOfDay, out DateTime value)
        {
            value = DateTime.MinValue;
            // Empty, whitespace or "-1" means no bound, and the method returns false.
            if (string.IsNullOrWhiteSpace(text) || text.Trim() == "-1")
            {
                return false;
            }
            if (DateTime.TryParseExact(text.Trim(), "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                // A bare day is parsed exactly. As an end bound it becomes the last tick before
                // the next midnight, so the whole day is included.
                value = endOfDay ? value.AddDays(1).AddTicks(-1) : value;
                return true;
            }
            // Any other text falls back to a lenient invariant-culture parse and is used exactly
            // as given, without extending to the end of the day. If that parse fails, the method
            // returns false and no bound is added.
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
        }
    }
}
