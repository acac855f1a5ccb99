/*
 * Reads and records caching log entries through an ILogDBAccess supplied to the constructor. The
 * success check, the insert and the log-condition query pass straight through to it.
 * GetCachingLogRecodByJobCondition instead fetches several pages of 300 rows and appends them to
 * the first page's report. It then narrows the merged list in memory with FilterData and
 * FilterByStringProperties and fills each entry's StartDateTimeString for the given zone and
 * format. Both query methods catch any exception, log its message and return whatever report they
 * hold at that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.Report;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.JobView.DataAccess.Interface;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.JobView.Interface;

namespace VELTATIA.TRS.Viewer.JobView.Logic
{
    public class LogViewBusiness : ILogViewBusiness
    {
        private static ILog _log = LogManager.GetLogger(typeof(LogViewBusiness));

        /// <summary>
        /// Data store behind every call; set once by the constructor.
        /// </summary>
        private ILogDBAccess _dbAccess;

        /// <summary>
        /// Rows asked for per page by the job-condition query, and also the step used to decide how
        /// many pages to fetch.
        /// </summary>
        private const int QUERY_SIZE = 300;

        /// <summary>
        /// Only a filter on this exact, case-sensitive column name triggers the date comparisons in
        /// FilterByStringProperties.
        /// </summary>
        private const string STARTDATETIME_COLUMN = "StartDateTime";

        public bool IsAllLogSuccess(long jobId)
        {
            return _dbAccess.IsAllLogSuccess(jobId);
        }

        public bool AddCachingLog(CachingLog log)
        {
            return _dbAccess.Add(log);
        }

        public LogViewBusiness(ILogDBAccess dbAccess)
        {
            _dbAccess = dbAccess;
        }

        /// <summary>
        /// Overwrites PageIndex and PageSize on the caller's condition object and leaves PageIndex
        /// at the last page requested.
        /// </summary>
        public LogViewReport GetCachingLogRecodByJobCondition(CachingJobReportPagingCondition condition, string timeZoneid = "", string timeFormat = "")
        {
            var retVal = new LogViewReport();

            var lstLogViewObjectType = new List<ObjectType>();
            lstLogViewObjectType.Add(ObjectType.Submission);
            lstLogViewObjectType.Add(ObjectType.Dossier);
            lstLogViewObjectType.Add(ObjectType.File);
            lstLogViewObjectType.Add(ObjectType.Unknown);

            try
            {
                condition.PageIndex = 1;
                condition.PageSize = QUERY_SIZE;
                // The number of pages to fetch is derived from the count of
                // condition.FilterObjects.
                var filteredObjects = condition.FilterObjects.Count;
                retVal = _dbAccess.GetCachingLogRecodByJobCondition(condition);

                int exitCount = 0;
                // Fetches pages while the count exceeds the rows already covered. With 450 filter
                // objects: after page 1, 450 > 0 fetches page 2, 450 > 300 fetches page 3, and 450
                // > 600 stops. A count of 0 fetches page 1 only.
                while (filteredObjects > (condition.PageIndex - 1) * condition.PageSize)
                {
                    condition.PageIndex += 1;
                    var jobUnitViewReport = _dbAccess.GetCachingLogRecodByJobCondition(condition);
                    if (jobUnitViewReport != null)
                    {
                        retVal.LogViewlList.AddRange(jobUnitViewReport.LogViewlList);
                        exitCount = 0;
                    }
                    else
                    {
                        // A null page is retried by stepping PageIndex back, up to six times in a
                        // row, and the seventh null moves on. exitCount is reset only by a
                        // successful page, so once six retries are used up, later null pages are
                        // skipped at once until one succeeds.
                        if (exitCount < 6)
                        {
                            condition.PageIndex -= 1;
                            exitCount += 1;
                        }
                    }
                }

                // The null-conditional lets a null page-1 report with no further pages return null
                // without throwing.
                if (retVal?.LogViewlList.Count > 0)
                {
                    // Filtering runs after all pages are merged and uses FilterObjectList, a
                    // different list from the FilterObjects counted above.
                    retVal.LogViewlList = FilterData(condition.FilterObjectList, retVal.LogViewlList);
                    foreach (var item in retVal.LogViewlList)
                    {
                        // DateTime.MinValue is formatted without zone conversion; other values go
                        // through DateTimeHelper with timeZoneid. StartDateTime itself is not
                        // changed, so the date filters compare unconverted values. An empty
                        // timeFormat formats like the default ToString().
                        item.StartDateTimeString = item.StartDateTime > DateTime.MinValue ? DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(item.StartDateTime, timeZoneid).ToString(timeFormat) : item.StartDateTime.ToString(timeFormat);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. retVal may still hold pages merged before the
                // failure, unfiltered entries, or the empty report created at the start.
                _log.ErrorFormat("Fail to get Caching Log Report {0}", ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Single query passed through to the store. On an exception it returns the empty
        /// LogViewReport created here, not null.
        /// </summary>
        public LogViewReport GetCachingLogRecordByLogCondition(CachingLogReportPagingCondition condition)
        {
            var retVal = new LogViewReport();
            try
            {
                retVal = _dbAccess.GetCachingLogRecordByLogCondition(condition);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Fail to get Caching Log Paging: {0}", ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Applies each filter whose Type is not None, in list order, each narrowing the previous
        /// result, so they combine as AND. With no active filter the input list itself is returned.
        /// </summary>
        private List<CachingLog> FilterData(List<FilterObject> filterObjects, List<CachingLog> result)
        {
            var retVal = result;
            var filterExpression = filterObjects.Where(x => x.Type != FilterType.None).ToList();
            if (filterExpression.Count == 0)
            {
                return retVal;
            }

            //filter the result after the full text query
            foreach (var item in filterExpression)
            {
                retVal = FilterByStringProperties(item.ColumnName, item.Value, item.Type, retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Looks up propertyName by reflection on each row and compares the lowercased ToString()
        /// of its value, so "PDF" matches "pdf". A name with no such property makes GetProperty
        /// return null and the GetValue call throw, which ends in the catch of
        /// GetCachingLogRecodByJobCondition.
        /// </summary>
        private List<CachingLog> FilterByStringProperties(string propertyName, string value, FilterType filterType, List<CachingLog> result)
        {
            DateTime dt;
            switch (filterType)
            {
                case FilterType.Contains:
                    {
                        // In the negative string tests a row whose property is null always passes,
                        // whatever the filter asks; the positive tests leave it out.
                        result = result.Where(x =>
                                    x.GetType().GetProperty(propertyName).GetValue(x, null) != null &&
                                    x.GetType().GetProperty(propertyName).GetValue(x, null).ToString().ToLower().Contains(value.ToLower())).ToList();
                        break;
                    }
                case FilterType.DoesNotContains:
                    {
                        result = result.Where(x =>
                                x.GetType().GetProperty(propertyName).GetValue(x, null) == null ||
                                !x.GetType().GetProperty(propertyName).GetValue(x, null).ToString().ToLower().Contains(value.ToLower())).ToList();
                        break;
                    }
                case FilterType.EndWith:
                    {
                        result = result.Where(x =>
                                    x.GetType().GetProperty(propertyName).GetValue(x, null) != null &&
                                    x.GetType().GetProperty(propertyName).GetValue(x, null).ToString().ToLower().EndsWith(value.ToLower())).ToList();
                        break;
                    }
                case FilterType.StartWith:
                    {
                        result = result.Where(x => x.GetType().GetProperty(propertyName).GetValue(x, null) != null &&
                                                   x.GetType().GetProperty(propertyName).GetValue(x, null).ToString().ToLower().StartsWith(value.ToLower())).ToList();
                        break;
                    }
                case FilterType.Equal:
                    {
                        result = result.Where(x =>
                                    x.GetType().GetProperty(propertyName).GetValue(x, null) != null &&
                                    x.GetType().GetProperty(propertyName).GetValue(x, null).ToString().ToLower() == value.ToLower()).ToList();
                        break;
                    }
                case FilterType.DoesNotEqual:
                    {
                        result = result.Where(x =>
                                    x.GetType().GetProperty(propertyName).GetValue(x, null) == null ||
                                    x.GetType().GetProperty(propertyName).GetValue(x, null).ToString().ToLower() != value.ToLower()).ToList();
                        break;
                    }
                // NotNull and Null treat an empty string the same as a null value.
                case FilterType.NotNull:
                    {
                        result = result.Where(x =>
                                       x.GetType().GetProperty(propertyName).GetValue(x, null) != null &&
                                       !string.IsNullOrEmpty(x.GetType().GetProperty(propertyName).GetValue(x, null).ToString())).ToList();
                        break;
                    }
                case FilterType.Null:
                    {
                        result = result.Where(x =>
                                      x.GetType().GetProperty(propertyName).GetValue(x, null) == null ||
                                      string.IsNullOrEmpty(x.GetType().GetProperty(propertyName).GetValue(x, null).ToString())).ToList();

                        break;
                    }
                // If value does not parse, TryParse sets dt to DateTime.MinValue. After then keeps
                // every row later than that, while Before keeps none. Parsing uses the current
                // culture.
                case FilterType.After:
                    {
                        DateTime.TryParse(value, out dt);
                        // For any column other than StartDateTime, the date filters leave the list
                        // unchanged.
                        if (propertyName == STARTDATETIME_COLUMN)
                        {
                            result = result.Where(x => x.StartDateTime > dt).ToList();
                        }
                        break;
                    }
                case FilterType.OnOrAfter:
                    {
                        DateTime.TryParse(value, out dt);
                        if (propertyName == STARTDATETIME_COLUMN)
                        {
                            result = result.Where(x => x.StartDateTime >= dt).ToList();
                        }
                        break;
                    }
                case FilterType.Before:
                    {
                        DateTime.TryParse(value, out dt);
                        if (propertyName == STARTDATETIME_COLUMN)
                        {
                            result = result.Where(x => x.StartDateTime < dt).ToList();
                        }
                        break;
                    }
                case FilterType.OnOrBefore:
                    {
                        DateTime.TryParse(value, out dt);
                        if (propertyName == STARTDATETIME_COLUMN)
                        {
                            result = result.Where(x => x.StartDateTime <= dt).ToList();
                        }
                        break;
                    }
            }
            // Filter types with no case above also return the list unchanged.
            return result;
        }
    }
}
