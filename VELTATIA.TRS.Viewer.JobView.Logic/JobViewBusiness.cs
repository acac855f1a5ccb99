/*
 * Business logic for caching job records: add, update, lookup and delete calls go to the injected
 * IJobDBAccess, and export lists are built, filtered in memory and written to CSV files.
 * GetCachingJobExport fetches one page from the data layer, applies the column filters one after
 * another, then formats start and end times into the user's time zone. ExportAndDeleteCachingJob
 * trims the export list, can delete the listed records in batches, writes one job CSV plus
 * numbered log CSVs, and then commits or rolls back through _dbAccess depending on whether every
 * file was saved. The lookup methods log their exceptions and return an empty report or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.Report;
using VELTATIA.TRS.Viewer.JobView.DataAccess.Interface;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.JobView.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;

namespace VELTATIA.TRS.Viewer.JobView.Logic
{
    public class JobViewBusiness : IJobViewBusiness
    {
        #region Private Variable

        /// <summary>
        /// A single static logger shared by all instances; it records the exceptions that
        /// GetCachingJobReport, GetById and ExportAndDeleteCachingJob catch and do not rethrow.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(JobViewBusiness));

        /// <summary>
        /// GetCachingJobExport asks only for page 1 at this size, so its in-memory filters run only
        /// over the records that one page returns.
        /// </summary>
        private const int PAGE_SIZE = 300;

        /// <summary>
        /// Largest number of ids passed to one DeleteCachingJobAndCachingLogRecord call; larger id
        /// sets are split into batches of this size.
        /// </summary>
        private const int MAXIMUM_RECORD_DELETE = 300;
        #endregion

        #region Protected Variable

        /// <summary>
        /// The deletes, the final HandleTransaction and the final Rollback in
        /// ExportAndDeleteCachingJob all go through this one instance.
        /// </summary>
        protected IJobDBAccess _dbAccess;
        #endregion

        #region Constructor

        /// <summary>
        /// No null check is made here; GetCachingJobExport and the commit or rollback step test for
        /// null, but the other methods call _dbAccess directly.
        /// </summary>
        public JobViewBusiness(IJobDBAccess dbAccess)
        {
            _dbAccess = dbAccess;
        }
        #endregion

        #region General

        public long AddCachingJob(CachingJob job)
        {
            return _dbAccess.Add(job);
        }

        public int UpdateCachingJob(long jobId, DateTime endTime, JobStatus status)
        {
            return _dbAccess.Update(jobId, endTime, status);
        }

        public List<CachingJob> GetCachingJobExport(CachingJobReportPagingCondition condition, string timeZoneid = "", string timeFormat = "")
        {
            List<CachingJob> result = new List<CachingJob>();

            if (_dbAccess != null)
            {
                // This overwrites the caller's paging values on the condition object itself, so
                // the caller sees PageIndex 1 and PageSize 300 after the call.
                condition.PageIndex = 1;
                condition.PageSize = PAGE_SIZE;
                result = _dbAccess.GetCachingJobRecordExport(condition);
            }
            // If _dbAccess is null the list stays empty and no filtering or formatting happens. A
            // null FilterObjectList would throw inside FilterData, and this method does not catch
            // it.
            if(result.Count > 0)
            {
                result = FilterData(condition.FilterObjectList, result);

                foreach (var res in result)
                {
                    // A null StartDateTime compares false with MinValue, so it takes the second
                    // branch and the string becomes null through ?.; a value equal to MinValue
                    // also takes that branch and is formatted without time zone conversion.
                    res.StartDateTimeString = (res.StartDateTime > DateTime.MinValue) ? DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(res.StartDateTime.Value, timeZoneid).ToString(timeFormat) : res.StartDateTime?.ToString(timeFormat);
                    res.EndDateTimeString = (res.EndDateTime > DateTime.MinValue) ? DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(res.EndDateTime.Value, timeZoneid).ToString(timeFormat) : res.EndDateTime?.ToString(timeFormat);
                }
            }

            return result;
        }

        public int DeleteCachingJobRecord(CachingJobReportPagingCondition condition)
        {
            return _dbAccess.DeleteCachingJobRecord(condition);
        }

        /// <summary>
        /// If the data layer throws, the error is logged and a new, empty JobViewReport is returned
        /// instead of null.
        /// </summary>
        public JobViewReport GetCachingJobReport(CachingJobReportPagingCondition condition)
        {
            var jobViewReport = new JobViewReport();
            try
            {
                jobViewReport = _dbAccess.GetCachingJobRecordByPaging(condition);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Fail to get Caching Job Paging: {0}", ex.Message);
            }

            return jobViewReport;
        }

        /// <summary>
        /// Returns null both when the data layer throws and when it returns no record, so callers
        /// must check for null.
        /// </summary>
        public CachingJob GetById(long id)
        {
            CachingJob cachingJob = null;
            try
            {
                cachingJob = _dbAccess.GetById(id);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Fail to get CachingJob object by Id: {0}", ex.Message);
            }

            return cachingJob;
        }

        /// <summary>
        /// This method is used to export and delete caching jobs
        /// </summary>
        /// <param name="condition"> condition for filter </param>
        /// <param name="exportLocation"> export file location </param>
        /// <param name="limitedRecordExport"> number of record will be limited in the exported file</param>
        /// <param name="jobViewExportedList">reference jobview list which will be exported</param>
        /// <param name="isDeleted">a flag to make decision that is there rows will be deleted or not</param>
        public List<string> ExportAndDeleteCachingJob(CachingJobReportPagingCondition condition, string exportLocation, int limitedRecordExport, Dictionary<string, string> headerReportName, Dictionary<string, string> reportLogHeaderName, List<CachingJobReportCSVModel> jobViewExportedList, LogViewReport logViewReport, bool isDeleted = false)
        {
            bool result = false;
            var fileNames = new List<string>();
            try
            {
                // Example: 500 rows with a limit of 300 keep the first 300; the other 200 are
                // neither deleted nor written to the job file. A null list skips this step, but
                // with isDeleted set the Select below throws, the catch sets result to false and
                // Rollback runs.
                if (jobViewExportedList != null && jobViewExportedList.Count > 0 && jobViewExportedList.Count > limitedRecordExport)
                {
                    jobViewExportedList = jobViewExportedList.Take(limitedRecordExport).ToList();
                }

                var logDB = DIContainerAccess.Instance.Resolve<ILogDBAccess>(new List<object> { false});

                if (isDeleted)
                {
                    var ids = jobViewExportedList.Select(x => x.Id).ToArray();
                    if (ids.Length > MAXIMUM_RECORD_DELETE)
                    {
                        // Ceiling division: 650 ids give (650 + 299) / 300 = 3 batches of 300, 300
                        // and 50.
                        var pages = (ids.Length + MAXIMUM_RECORD_DELETE - 1) / MAXIMUM_RECORD_DELETE;
                        for (int i = 0; i < pages; i++)
                        {
                            var idsDeleted = ids.Skip(i * MAXIMUM_RECORD_DELETE).Take(MAXIMUM_RECORD_DELETE).ToArray();
                            _dbAccess.DeleteCachingJobAndCachingLogRecord(idsDeleted);
                        }
                    }
                    else
                    {
                        // This also covers an empty list, where an empty id array is passed in one
                        // call.
                        _dbAccess.DeleteCachingJobAndCachingLogRecord(ids);
                    }

                    // The deletes are issued before any file is written, so whether the work is
                    // committed or rolled back at the end depends on the file writes that follow.
                    result = IsExportFileSuccess(headerReportName, reportLogHeaderName, jobViewExportedList, logViewReport.LogViewlList, exportLocation, "CachingLog_{0}.csv", "CachingJob.csv", result, fileNames, limitedRecordExport);
                    
                }
                else
                {
                    result = IsExportFileSuccess(headerReportName, reportLogHeaderName, jobViewExportedList, logViewReport.LogViewlList, exportLocation, "CachingLog_{0}.csv", "CachingJob.csv", result, fileNames, limitedRecordExport);
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to export and delete caching job", e);
                result = false;
            }

            // The transaction is committed only when the job file and every log file saved; an
            // exception or any failed save leads to Rollback. fileNames is returned in both cases
            // and can list files that were written before a failure.
            if (result)
            {
                if(_dbAccess!=null)
                    _dbAccess.HandleTransaction();
            }
            else
            {
                if (_dbAccess != null)
                    _dbAccess.Rollback();
            }
            return fileNames;
        }

        #endregion

        #region Support Method
        /// <summary>
        /// The incoming result value is overwritten at once by the job file save. Log files are
        /// written only if the job file saved. Logs are split into chunks of recordsLimit, so 650
        /// logs with a limit of 300 give CachingLog_1 with 300, CachingLog_2 with 300 and
        /// CachingLog_3 with 50.
        /// </summary>
        private static bool IsExportFileSuccess(Dictionary<string, string> headerReportName, Dictionary<string, string> reportLogHeaderName, List<CachingJobReportCSVModel> jobReport, List<CachingLog> logReport, string exportLocation, string FILENAME_TEMPLATE_LOG, string FILENAME_TEMPLATE_JOB, bool result, List<string> fileNames, int recordsLimit)
        {
            CachingJobReportCSVConverter jobReportCSVConverter = new CachingJobReportCSVConverter(jobReport, headerReportName);
            int count = 0;
            TempFile tempFileLog = new TempFile();
            var fileName = tempFileLog.GetTempFileName(FILENAME_TEMPLATE_JOB);

            result = jobReportCSVConverter.SaveContent(jobReportCSVConverter.GetCSVContent(), fileName);
           
            if (result)
            {
                fileNames.Add(fileName);
                // The loop goes on while the next chunk's start index is still below the log
                // count; with no logs, no log file is written.
                while (logReport.Count - count * recordsLimit > 0)
                {
                    List<CachingLog> logViewTempList = new List<CachingLog>();
                    int index = count * recordsLimit;
                    // A full chunk is taken when more than recordsLimit logs remain from index;
                    // otherwise the chunk holds only what is left.
                    if (logReport.Count - index > recordsLimit)
                    {
                        logViewTempList.AddRange(logReport.GetRange(index, recordsLimit));
                    }
                    else
                    {
                        logViewTempList.AddRange(logReport.GetRange(index, logReport.Count - index));
                    }
                    count++;
                    // count is increased before it goes into the name, so the log files are
                    // numbered from 1.
                    string fileNameLog = string.Format(FILENAME_TEMPLATE_LOG, count);
                    CachingLogReportCSVConverter logReportCsvConverter = new CachingLogReportCSVConverter(logViewTempList, reportLogHeaderName);


                    fileName = new TempFile().GetTempFileName(fileNameLog);

                    result = logReportCsvConverter.SaveContent(logReportCsvConverter.GetCSVContent(), fileName);
                   
                    // When a log file fails to save, the loop stops and the failure is returned.
                    if (result)
                    {
                        fileNames.Add(fileName);
                       
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Filters of type None are ignored. Each remaining filter runs on the output of the one
        /// before it, so a row must pass every filter. With no active filters the same list
        /// instance comes back.
        /// </summary>
        private List<CachingJob> FilterData(List<FilterObject> filterObjects, List<CachingJob> result)
        {
            var temp = result;
            var otherFilterObjs = filterObjects.Where(x => x.Type != FilterType.None).ToList();
            if (otherFilterObjs.Count == 0) return temp;
            foreach (var filterObj in otherFilterObjs)
            {
                temp = FilterByStringProperties(filterObj.ColumnName, filterObj.Value, filterObj.Type, temp);
            }
            return temp;
        }
        private List<CachingJob> FilterByStringProperties(string propertyName, string value, FilterType filterType, List<CachingJob> result)
        {
            DateTime dt;
            switch (filterType)
            {
                case FilterType.Contain:
                    // In the negative text filters a null property value passes; the positive ones drop
                    // it. The property name must exist on CachingJob; otherwise GetProperty returns
                    // null and the lambda throws.
                    result = result.Where(x => x.GetType().GetProperty(propertyName).GetValue(x, null) != null && x.GetType().GetProperty(propertyName).GetValue(x, null).ToString().ToLower().Contains(value.ToLower())).ToList();
                    break;
                case FilterType.NotContain:
                    result = result.Where(x => x.GetType().GetProperty(propertyName).GetValue(x, null) == null || !x.GetType().GetProperty(propertyName).GetValue(x, null).ToString().ToLower().Contains(value.ToLower())).ToList();
                    break;
                case FilterType.EndWith:
                    result = result.Where(x => x.GetType().GetProperty(propertyName).GetValue(x, null) != null && x.GetType().GetProperty(propertyName).GetValue(x, null).ToString().ToLower().EndsWith(value.ToLower())).ToList();
                    break;
                case FilterType.StartWith:
                    result = result.Where(x => x.GetType().GetProperty(propertyName).GetValue(x, null) != null && x.GetType().GetProperty(propertyName).GetValue(x, null).ToString().ToLower().StartsWith(value.ToLower())).ToList();
                    break;
                // The comparison uses the lower-cased string form of the property value, so a
                // value of "abc" matches a property whose text is "ABC".
                case FilterType.Equals:
                    result = result.Where(x => x.GetType().GetProperty(propertyName).GetValue(x, null) != null && x.GetType().GetProperty(propertyName).GetValue(x, null).ToString().ToLower() == value.ToLower()).ToList();
                    break;
                case FilterType.NotEquals:
                    result = result.Where(x => x.GetType().GetProperty(propertyName).GetValue(x, null) == null || x.GetType().GetProperty(propertyName).GetValue(x, null).ToString().ToLower() != value.ToLower()).ToList();
                    break;
                // A property counts as empty when its value is null or its ToString() gives an
                // empty string; NotEmpty keeps exactly the rows that Empty drops.
                case FilterType.NotEmpty:
                    result = result.Where(x => x.GetType().GetProperty(propertyName).GetValue(x, null) != null && !string.IsNullOrEmpty(x.GetType().GetProperty(propertyName).GetValue(x, null).ToString())).ToList();
                    break;
                case FilterType.Empty:
                    result = result.Where(x => x.GetType().GetProperty(propertyName).GetValue(x, null) == null || string.IsNullOrEmpty(x.GetType().GetProperty(propertyName).GetValue(x, null).ToString())).ToList();
                    break;
                case FilterType.After:
                    // If the text does not parse, dt stays DateTime.MinValue, so After keeps every
                    // row whose date is set. Only StartDateTime and EndDateTime are handled; any
                    // other column name leaves the list unchanged.
                    DateTime.TryParse(value, out dt);
                    if (propertyName == "StartDateTime")
                    {
                        result = result.Where(x => x.StartDateTime > dt).ToList();
                    }
                    else if (propertyName == "EndDateTime")
                    {
                        result = result.Where(x => x.EndDateTime > dt).ToList();
                    }
                    break;
                case FilterType.OnOrAfter:
                    // A null date compares false against dt, so in this and the other date filters
                    // rows with no value are always dropped.
                    DateTime.TryParse(value, out dt);
                    if (propertyName == "StartDateTime")
                    {
                        result = result.Where(x => x.StartDateTime >= dt).ToList();
                    }
                    else if (propertyName == "EndDateTime")
                    {
                        result = result.Where(x => x.EndDateTime >= dt).ToList();
                    }
                    break;
                case FilterType.Before:
                    DateTime.TryParse(value, out dt);
                    if (propertyName == "StartDateTime")
                    {
                        result = result.Where(x => x.StartDateTime < dt).ToList();
                    }
                    else if (propertyName == "EndDateTime")
                    {
                        result = result.Where(x => x.EndDateTime < dt).ToList();
                    }
                    break;
                case FilterType.OnOrBefore:
                    // Like the other date cases, an unparsed value leaves dt at MinValue, so
                    // OnOrBefore then keeps only rows whose date is exactly MinValue.
                    DateTime.TryParse(value, out dt);
                    if (propertyName == "StartDateTime")
                    {
                        result = result.Where(x => x.StartDateTime <= dt).ToList();
                    }
                    else if (propertyName == "EndDateTime")
                    {
                        result = result.Where(x => x.EndDateTime <= dt).ToList();
                    }
                    break;            
            }

            // A filter type that matches no case falls through the switch and the list is returned
            // unchanged.
            return result;
        }
        #endregion
    }
}
