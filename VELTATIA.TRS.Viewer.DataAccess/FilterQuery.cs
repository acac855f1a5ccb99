using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.Report;
using DbParameter = VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter;

namespace VELTATIA.TRS.Viewer.DataAccess
{
    /// <summary>
    /// The column filters of a report grid (column, kind, value) as conditions of a WHERE, the values
    /// as parameters. Only the columns a report names are filtered; a filter of another column or of
    /// no kind (None) leaves the rows as they are. Text compares in any case. A coded column's value
    /// is the codes the controller made of the text ("1,3"; -1 any, -2 none); a date column takes
    /// the date kinds.
    /// </summary>
    public static class FilterQuery
    {
        // Each text kind under the names the screens send it by: the comparison and the value's pattern.
        private static readonly (FilterType[] Types, string Compare, string Pattern)[] TextKinds =
        {
            (new[] { FilterType.Contains, FilterType.Contain }, "LIKE", "%{0}%"),
            (new[] { FilterType.DoesNotContain, FilterType.DoesNotContains, FilterType.NotContain }, "NOT LIKE", "%{0}%"),
            (new[] { FilterType.StartsWith, FilterType.StartWith }, "LIKE", "{0}%"),
            (new[] { FilterType.EndsWith, FilterType.EndWith }, "LIKE", "%{0}"),
            (new[] { FilterType.EqualTo, FilterType.Equal, FilterType.Equals, FilterType.IsEqual }, "LIKE", "{0}"),
            (new[] { FilterType.NotEqualTo, FilterType.DoesNotEqual, FilterType.NotEquals, FilterType.IsNotEqual }, "NOT LIKE", "{0}"),
            (new[] { FilterType.IsEmpty, FilterType.Empty, FilterType.IsNull, FilterType.Null, FilterType.IsEmptyForText }, "LIKE", ""),
            (new[] { FilterType.NotIsEmpty, FilterType.NotEmpty, FilterType.NotIsNull, FilterType.NotNull, FilterType.IsNotEmptyForText }, "NOT LIKE", "")
        };

        private static readonly (FilterType[] Types, string Compare)[] DateKinds =
        {
            (new[] { FilterType.After, FilterType.GreaterThan }, ">"),
            (new[] { FilterType.OnOrAfter, FilterType.GreaterThanOrEqualTo }, ">="),
            (new[] { FilterType.Before, FilterType.LessThan }, "<"),
            (new[] { FilterType.OnOrBefore, FilterType.LessThanOrEqualTo }, "<=")
        };

        /// <summary>The grid's column names (any case) and their SQL: the alias and the name.</summary>
        public static Dictionary<string, string> Columns(string alias, params string[] names)
        {
            return names.ToDictionary(name => name, name => alias + name, StringComparer.OrdinalIgnoreCase);
        }

        public static void Add(StringBuilder where, List<DbParameter> parameters, List<FilterObject> filters,
            Dictionary<string, string> texts, Dictionary<string, string> codes, Dictionary<string, string> dates)
        {
            foreach (var filter in filters)
            {
                var text = TextKinds.FirstOrDefault(kind => kind.Types.Contains(filter.Type));
                var date = DateKinds.FirstOrDefault(kind => kind.Types.Contains(filter.Type));
                if ((text.Types == null && date.Types == null) || filter.ColumnName == null)
                {
                    continue;
                }
                if (codes.TryGetValue(filter.ColumnName, out var column))
                {
                    var values = (filter.Value ?? string.Empty).Split(',').Select(v => int.TryParse(v, out var code) ? code : -1).ToList();
                    if (!values.Contains(-1))
                    {
                        where.Append(" AND ").Append(column).Append(" IN (").Append(string.Join(", ", values.Select(v => "?"))).Append(')');
                        parameters.AddRange(values.Select(v => new DbParameter { Name = filter.ColumnName, Value = v }));
                    }
                }
                else if (dates.TryGetValue(filter.ColumnName, out column))
                {
                    if (date.Types != null && DateTime.TryParse(filter.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
                    {
                        where.Append(" AND ").Append(column).Append(' ').Append(date.Compare).Append(" ?");
                        parameters.Add(new DbParameter { Name = filter.ColumnName, Value = value });
                    }
                }
                else if (texts.TryGetValue(filter.ColumnName, out column) && text.Types != null)
                {
                    var value = (filter.Value ?? string.Empty).ToLowerInvariant().Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
                    where.Append(" AND LOWER(COALESCE(").Append(column).Append(", '')) ").Append(text.Compare).Append(" ?");
                    parameters.Add(new DbParameter { Name = filter.ColumnName, Value = string.Format(text.Pattern, value) });
                }
            }
        }
    }
}
