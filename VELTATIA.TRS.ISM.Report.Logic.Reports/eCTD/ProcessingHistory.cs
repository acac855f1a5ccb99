/*
 * Builds a processing-history report from job-queue records. It declares four criteria
 * (application, sequence, start date and end date) and supplies dropdown lists for the first two.
 * GetData checks the dates, queries the job queue repository and passes the resulting table to
 * Format. Format collapses the flat rows into one parent row per job key, with error, warning and
 * information counts, plus child log rows linked by JobID. GetReportDataSource then projects these
 * into a summary/detail data source with localized titles. Format rebuilds the shared _ptable and
 * _ctable fields on every call, and GetData returns failures as an ErrorMessage instead of
 * throwing.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.eCTD
{
    public class ProcessingHistory : AbstractEctdReport
    {
        /// <summary>
        /// Cache for the repository, filled on first use of JobQueueRepository from the injected
        /// factory.
        /// </summary>
        private IDBJobQueueRepository _dbJobQueueRepository;
        /// <summary>
        /// Unity sets this factory through property injection. It is only invoked when
        /// JobQueueRepository is first read.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IDBJobQueueRepository>? GetDBJobQueueRepository { get; set; }

        /// <summary>
        /// The ??= stores the factory result so that later reads reuse one repository instance. If
        /// the factory is unset, the result is null and the next read tries again.
        /// </summary>
        protected IDBJobQueueRepository JobQueueRepository =>
            _dbJobQueueRepository ??= GetDBJobQueueRepository?.Invoke()!;

        static readonly log4net.ILog Log = log4net.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType!
        );

        /// <summary>
        /// Parent (one row per job) and child (one row per log entry) tables. Both stay null until
        /// Format calls GetCustomColumn, which replaces them on each run.
        /// </summary>
        DataTable _ptable = null;
        DataTable _ctable = null;

        #region Eligibility
        public override string Category
        {
            get
            {
                return "History";
            }
        }

        public override string Product
        {
            get
            {
                return "eCTDXPress";
            }
        }

        public override string Name
        {
            get
            {
                return ResourceManager.GetString("Report.eCTD.ProcessingHistory");
            }
        }

        public override string Description
        {
            get
            {
                return ResourceManager.GetString("Report.eCTD.DetailedListingOfValidationErrorsAndWarningEncountered");
            }
        }

        public override long ID
        {
            get
            {
                return -1004L;
            }
        }
        #endregion

        /// <summary>
        /// Declares the criteria in the order GetData reads them by position: index 0 is
        /// application, 1 is sequence, 2 is start date and 3 is end date. The IDs 1 to 4 are the
        /// values GetDataListForVariable switches on.
        /// </summary>
        public override IList<ReportVariable> GetVariables()
        {
            List<ReportVariable> lst = new List<ReportVariable>(1);
            ReportVariable var = new ReportVariable(this);
            var.ID = 1L;
            var.Name = "Report.eCTD.Application";
            var.Type = Interface.Models.DataType.DropdownList;
            var.Description = "Report.eCTD.SelectApplicationFromTheTistToViewProcessHistory";
            var.DefaultValue = "[ALL]";
            lst.Add(var);

            var = new ReportVariable(this);
            var.ID = 2L;
            var.Name = "Report.eCTD.Sequence";
            var.Type = Interface.Models.DataType.DropdownList;
            var.Description = "Report.eCTD.SelectSequenceFromTheList";
            var.DefaultValue = "[ALL]";
            // The sequence list depends on the chosen application. GetDataListForVariable builds
            // it from the criterion with ID 1.
            var.DependableColumns = new string[] { "Application" };
            lst.Add(var);

            var = new ReportVariable(this);
            var.ID = 3L;
            var.Name = "Report.eCTD.StartDate";
            var.Type = Interface.Models.DataType.Date;
            var.Description = "Report.eCTD.StartDateForReportGeneration";
            lst.Add(var);

            var = new ReportVariable(this);
            var.ID = 4L;
            var.Name = "Report.eCTD.EndDate";
            var.Type = Interface.Models.DataType.Date;
            var.Description = "Report.eCTD.EndDate";
            lst.Add(var);

            // Names and descriptions are set above as resource keys and are only turned into
            // localized text here, after all four variables exist.
            foreach (ReportVariable _var in lst)
            {
                _var.Name = ResourceManager.GetString(_var.Name);
                if (_var.Description != null)
                    _var.Description = ResourceManager.GetString(_var.Description);
            }

            return lst;
        }

        /// <summary>
        /// Supplies dropdown contents by variable ID. Application gets the full list with an
        /// "[ALL]" entry, and sequence is filtered by the application currently selected. All other
        /// IDs fall back to the base class.
        /// </summary>
        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            switch (var.ID)
            {
                case 1L:
                    return GetApplicationList("[ALL]"); 

                case 2L:
                    // Reads the application criterion (ID 1) from the same request, so the
                    // sequence list follows the current application choice.
                    return GetSubmissionList(Convert.ToString(dataRequest.GetCriteriaValueById(1L)), "[ALL]");
                    
            }

            return base.GetDataListForVariable(dataRequest, var);
        }

        public override ReportDataSource? GetData(DataRequest dataRequest)
        {
            try
            {
                // Criteria are read by position, matching the order in GetVariables. A null
                // application or sequence value throws here, and the general catch below turns
                // that into an error message.
                string application = dataRequest.CriteriaValues[0].Value!.ToString()!;
                string sequence = dataRequest.CriteriaValues[1].Value!.ToString()!;
                DateTime startDate;
                DateTime endDate;
                // Both dates must be present and parseable. Otherwise a CustomException with a
                // localized message is thrown, which the matching catch logs and returns as
                // ErrorMessage.
                if (dataRequest.CriteriaValues[2].Value == null || !DateTime.TryParse(dataRequest.CriteriaValues[2].Value!.ToString(), out startDate)
                    || dataRequest.CriteriaValues[3].Value == null || !DateTime.TryParse(dataRequest.CriteriaValues[3].Value!.ToString(), out endDate))
                    throw new CustomException(ResourceManager.GetString("Report.ISM.PropertyValueIsNotValid"));

                // Dates are normalized by ReportUtility before the range check, and these values
                // are the ones sent to the repository.
                startDate = ReportUtility.GetStartOfDay(startDate);
                endDate = ReportUtility.GetEndOfDay(endDate);

                if (!ReportUtility.IsValidDate(startDate, endDate))
                    throw new CustomException(ResourceManager.GetString("Report.ISM.EndDateShouldBeLaterThanStartDate"));

                // Only the first table of the returned DataSet is used. It is the flat input that
                // Format groups by JobKey.
                DataTable dt = JobQueueRepository.GetProcessingHistory(application, sequence, startDate, endDate).Tables[0];
                // The pipeline is: Format groups rows into parent and child tables,
                // GetReportDataSource projects and localizes them, and ApplyDataRequestOption
                // applies the request's options last.
                return ReportUtility.ApplyDataRequestOption(GetReportDataSource(Format(dt, dataRequest.UseDefaultSort())), dataRequest);
            }
            catch (System.ServiceModel.FaultException fex)
            {
                // A service fault with a readable CustomErrorDetail is logged and its ErrorDetails
                // returned. Without detail, or when the detail cannot be read, the fault's own
                // message is returned.
                var messageFault = fex.CreateMessageFault();
                if (messageFault.HasDetail)
                {
                    CustomErrorDetail myErrorDetail = GetCustomErrorDetail(messageFault);
                    if (myErrorDetail != null)
                    {
                        Log.Error(myErrorDetail.ErrorDetails, fex);
                        return new ReportDataSource() { ErrorMessage = myErrorDetail.ErrorDetails };
                    }
                }
                // This path returns the fault message without writing to the log.
                return new ReportDataSource() { ErrorMessage = fex.Message };
            }
            catch (CustomException e)
            {
                Log.Error(e.Message, e);
                return new ReportDataSource() { ErrorMessage = e.Message };
            }
            catch (Exception e)
            {
                // Any other exception is handed to ApiLogHelper, which produces the message text
                // returned to the caller.
                string errorMessage = new ApiLogHelper().HandleMessageException(e);
                return new ReportDataSource() { ErrorMessage = errorMessage };
            }
        }

        /// <summary>
        /// Groups the flat result by JobKey. Each distinct key yields one parent row; each of its
        /// rows that has an ErrorType yields one child row. The return is a DataSet with the sorted
        /// parent table first, the child table second, and a "Log" relation between them on JobID.
        /// </summary>
        private DataSet Format(DataTable dtReport, bool useDefaultSort)
        {
            // A result without columns returns null and nothing more is built.
            if (dtReport.Columns.Count == 0)
                return null;

            IResourceService resourceService = ServiceHelper.ResourceService;
            // Recreates both tables, so rows from any earlier run are dropped before this run
            // fills them.
            GetCustomColumn();

            // Records the job keys already handled. Rows after the first for the same key are
            // skipped, because that first row already gathered all of them through Select.
            Hashtable hshJobs = new Hashtable();

            foreach (DataRow row in dtReport.Rows)
            {
                // Failures are caught per row. A job that throws part-way is logged and
                // contributes neither its parent row nor any child rows, since those are only
                // added at the end of this block.
                try
                {
                    if (hshJobs.Contains(row["JobKey"].ToString()))
                    {
                        continue;
                    }

                    DataRow drPref = _ptable.NewRow();
                    // The key is recorded before the row is built. If building then throws, later
                    // rows for the same job are still skipped, so the job is not retried.
                    hshJobs.Add(row["JobKey"].ToString(), row["JobKey"].ToString());

                    // JobID is column 0, the column the DataRelation and the detail matching in
                    // GetReportDataSource join on. "Job ID" carries the same key for display.
                    drPref["JobID"] = row["JobKey"].ToString();
                    drPref["Job ID"] = row["JobKey"].ToString();
                    drPref["Application ID"] = row["Application"].ToString();


                    List<string> sequenceList = new() { "All", "ALL" };
                    string sequence = row["Sequence"].ToString()!;

                    // "All" in any casing is copied unchanged. Numeric sequences are zero-padded
                    // to four digits, for example "7" becomes "0007" and "123" becomes "0123".
                    // Other text is copied as it is.
                    if (!sequenceList.Contains(sequence, StringComparer.OrdinalIgnoreCase)) 
                    {
                        if (int.TryParse(row["Sequence"].ToString(), out int sequenceNumeric))
                        {
                            drPref["Sequence"] = sequenceNumeric.ToString("0000");
                        }
                        else
                        {
                            // Defensive: handle nulls or non-numeric values gracefully
                            drPref["Sequence"] = row["Sequence"].ToString();
                        }
                    }
                    else
                        drPref["Sequence"] = row["Sequence"].ToString();

                    // A null date leaves the cell empty. Otherwise it is formatted with the
                    // current culture's abbreviated month name.
                    if (row["Action Date"] != DBNull.Value)
                        drPref["Action Date"] = Convert.ToDateTime(row["Action Date"]).ToString("yyyy-MMM-dd HH:mm:ss");

                    // A job type code not listed in GetJobTypeString maps to an empty string. A
                    // non-numeric code throws and drops the whole job through the row-level catch.
                    drPref["Job Type"] = GetJobTypeString(Convert.ToInt32(row["Job Type"].ToString()));
                    // The numeric result code is cast to JobQueueStatus before being stored in the
                    // Result column.
                    drPref["Result"] = (JobQueueStatus)Convert.ToInt32(row["Result"].ToString());

                    // Per-job counters for child rows whose ErrorType is 0, 1 or 2. Any other type
                    // is listed as Unknown and not counted.
                    int cntEr = 0;
                    int cntWa = 0;
                    int cntIn = 0;
                    List<DataRow> childRows = new List<DataRow>();

                    // Collects every row of this job, including the current one, by filtering the
                    // source table on JobKey.
                    DataRow[] children = dtReport.Select(string.Format("JobKey={0}", row["JobKey"].ToString()));

                    foreach (DataRow child in children)
                    {
                        // Rows without an ErrorType carry no log entry. A job whose rows all lack
                        // one still gets a parent row, with all counts at zero.
                        if (child["ErrorType"] == DBNull.Value)
                        {
                            continue;
                        }
                        DataRow drChild = _ctable.NewRow();
                        string resourceMsg;
                        try
                        {
                            string regionType = string.Empty;
                            string regionVersion = string.Empty;


                            // A region value such as "abc_1.0" splits into type "abc" and version
                            // "1.0". Only the first two parts are used. Without an underscore,
                            // both stay empty.
                            if (child["Region"].ToString().IndexOf("_") >= 0)
                            {
                                regionType = child["Region"].ToString().Split('_')[0];
                                regionVersion = child["Region"].ToString().Split('_')[1];
                            }


                            string ichVersion = child["ICH"].ToString();
                            string elnerenVersion = child["ELNEREN"].ToString();
                            // The resource text found here becomes the format string for the Log
                            // column below.
                            resourceMsg = GetDescriptionMessageLog(child["StringResourceId"].ToString(),
                                                                regionType,
                                                                regionVersion,
                                                                ichVersion,
                                                                elnerenVersion);
                        }
                        catch (Exception e)
                        {
                            // If the lookup throws, a placeholder naming the resource id is used
                            // and the error is logged, so the entry is still listed.
                            resourceMsg = "ERROR RETRIEVING RESOURCE: " + child["StringResourceId"].ToString();
                            Log.Error(e.Message, e);
                        }
                        drChild["JobID"] = child["JobKey"];
                        // The group comes from the dotted resource id. For example, "A.B.C.12"
                        // gives "B-C" (see GetErrorGroupFromResourceString).
                        drChild["Error Group"] = this.GetErrorGroupFromResourceString(child["StringResourceId"].ToString());
                        // The comparison is on the trimmed text of ErrorType, so values such as "
                        // 1" still match.
                        string strType = child["ErrorType"].ToString().Trim();
                        if (string.Compare(strType, "0", true) == 0)
                        {
                            cntIn++;
                            drChild["Error Type"] = "Information";
                        }
                        else if (string.Compare(strType, "1", true) == 0)
                        {
                            cntWa++;
                            drChild["Error Type"] = "Warning";
                        }
                        else if (string.Compare(strType, "2", true) == 0)
                        {
                            cntEr++;
                            drChild["Error Type"] = "Error";
                        }
                        else
                            drChild["Error Type"] = "Unknown";

                        // The resource text can use placeholders {0} to {5}, filled from Param0 to
                        // Param5. A text with a malformed placeholder makes string.Format throw,
                        // and the row-level catch then drops this job.
                        drChild["Log"] = string.Format(resourceMsg,
                            child["Param0"].ToString(),
                            child["Param1"].ToString(),
                            child["Param2"].ToString(),
                            child["Param3"].ToString(),
                            child["Param4"].ToString(),
                            child["Param5"].ToString());
                        // Child rows are buffered so they are added only after the parent row,
                        // once every child of the job has been built.
                        childRows.Add(drChild);
                    }

                    drPref["Errors"] = cntEr;
                    drPref["Warnings"] = cntWa;
                    drPref["Information"] = cntIn;
                    _ptable.Rows.Add(drPref);
                    foreach (DataRow dr in childRows)
                        _ctable.Rows.Add(dr);
                }
                catch (Exception e)
                {
                    Log.Error("Report", e);
                }
            }
            // Default sorting is taken from the ApplicationNodeHistoryReportSort app setting as a
            // DataView sort expression. It applies only when that setting has a value.
            if (useDefaultSort)
            {
                var sortApplicationNode = System.Configuration.ConfigurationManager.AppSettings.Get("ApplicationNodeHistoryReportSort");
                if (!StringHelper.IsNullOrEmpty(sortApplicationNode, true))
                    _ptable.DefaultView.Sort = sortApplicationNode;
            }
            // The sort order is fixed into a new table: the schema is cloned and rows are imported
            // in DefaultView order, because merging the original table would not keep the view's
            // order.
            DataTable _ptableSort = _ptable.Clone();
            _ptableSort.TableName = _ptable.TableName;

            foreach (DataRowView dataRowView in _ptable.DefaultView)
            {
                _ptableSort.ImportRow(dataRowView.Row);
            }

            DataSet ds = new DataSet();
            ds.Merge(_ptableSort);
            ds.Merge(_ctable);
            // Joins column 0 of both tables (JobID). Passing true creates constraints, so parent
            // JobIDs must be unique, which the hshJobs check ensures.
            DataRelation rellog = new DataRelation("Log", ds.Tables[0].Columns[0], ds.Tables[1].Columns[0]!, true);
            ds.Relations.Add(rellog);
            return ds;
        }

        /// <summary>
        /// Lookup order is the region package, then ICH, then ELNEREN, then the ISM resource service,
        /// and the first non-empty text wins. If nothing is found, the resource id itself is
        /// returned. If an exception is thrown, it is logged at Debug level and whatever was found
        /// before it is returned.
        /// </summary>
        private string GetDescriptionMessageLog(string resourceId, string regionType, string regionVersion, string ichVersion, string elnerenVersion)
        {
            string descriptionMessage = null;

            try
            {
                // Find Version Region
                VELTATIA.TRS.Common.Package.Interface.IClientMefPackage mefPackageRegion = TrsApplication.FindRegionMefPackage(regionType, regionVersion);
                // All three packages are resolved before any text lookup. If one of these calls
                // throws, none of the following sources is tried.
                VELTATIA.TRS.Common.Package.Interface.IClientMefPackage mefPackageIch = TrsApplication.FindIchMefPackage(ichVersion);
                VELTATIA.TRS.Common.Package.Interface.IClientMefPackage mefPackageELNEREN = TrsApplication.FindElnerenMefPackage(elnerenVersion);

                // Find Description Country(Region)
                if (string.IsNullOrEmpty(descriptionMessage))
                {
                    // ?. skips a package that was not found. A null or empty result passes the
                    // lookup on to the next source.
                    descriptionMessage = mefPackageRegion?.PluginResourceService.GetString(resourceId);
                }

                // Find Description ICH
                if (string.IsNullOrEmpty(descriptionMessage))
                {
                    descriptionMessage = mefPackageIch?.PluginResourceService.GetString(resourceId);
                }

                // Find ELNEREN Package
                if (string.IsNullOrEmpty(descriptionMessage))
                {
                    descriptionMessage = mefPackageELNEREN?.PluginResourceService.GetString(resourceId);
                }

                // Find Description ISM
                if (string.IsNullOrEmpty(descriptionMessage))
                {
                    descriptionMessage = GetServiceHelper().ResourceService?.GetString(resourceId);
                }


                // Error not found
                if (string.IsNullOrEmpty(descriptionMessage))
                {
                    descriptionMessage = resourceId;
                }

            }
            catch (Exception e)
            {
                Log.Debug("GetDescriptionMessageLog for Report History", e);
            }
            return descriptionMessage;
        }

        /// <summary>
        /// Defines the parent and child schemas. Every column is created without a type, so each is
        /// a string column. Column 0 of both tables must stay JobID, because Format's relation and
        /// GetReportDataSource's detail matching use index 0.
        /// </summary>
        private void GetCustomColumn()
        {
            _ptable = new DataTable("Parent");
            _ctable = new DataTable("Child");

            DataColumn dcPJobID = new DataColumn("JobID");
            DataColumn dcPJobKey = new DataColumn("Job ID");
            DataColumn dcPApplicationID = new DataColumn("Application ID");
            DataColumn dcPSequence = new DataColumn("Sequence");
            DataColumn dcPActionDate = new DataColumn("Action Date");
            DataColumn dcPJobType = new DataColumn("Job Type");
            DataColumn dcPErrors = new DataColumn("Errors");
            DataColumn dcPWarnings = new DataColumn("Warnings");
            DataColumn dcPInformation = new DataColumn("Information");
            DataColumn dcPResult = new DataColumn("Result");

            DataColumn dcClog = new DataColumn("Log");

            _ptable.Columns.AddRange(new DataColumn[] { dcPJobID, dcPJobKey, dcPApplicationID, dcPSequence, dcPActionDate, dcPJobType, dcPErrors, dcPWarnings, dcPInformation, dcPResult });
            _ctable.Columns.Add(new DataColumn("JobID"));
            _ctable.Columns.Add(new DataColumn("Error Group"));
            _ctable.Columns.Add(new DataColumn("Error Type"));
            _ctable.Columns.Add(dcClog);
        }
        /// <summary>
        /// Maps a numeric job type to its display text. Codes not listed return an empty string.
        /// </summary>
        private string GetJobTypeString(int jobtype)
        {
            string strType = string.Empty;
            switch (jobtype)
            {

                case (int)JobType.Unknown:
                    strType = "Unknown";
                    break;
                case (int)JobType.Compilation:
                    strType = "Compile";
                    break;
                case (int)JobType.Import:
                    strType = "Import";
                    break;
                case (int)JobType.Clone:
                    strType = "Clone";
                    break;
                case (int)JobType.Archive:
                    strType = "Archive";
                    break;
                case (int)JobType.Publish:
                    strType = "Publish";
                    break;
                case (int)JobType.PDFRendition:
                    strType = "PDFRendition";
                    break;
                case (int)JobType.TOCGeneration:
                    strType = "TOCGeneration";
                    break;
                case (int)JobType.LeafCompile:
                    strType = "LeafCompile";
                    break;
                case (int)JobType.ValidationStandalone:
                    strType = "ValidationStandalone";
                    break;
                case (int)JobType.ValidationViewer:
                    strType = "ValidationViewer";
                    break;
                case (int)JobType.SectionValidate:
                    strType = "SectionValidate";
                    break;
                case (int)JobType.AutoBuildingSubmission:
                    strType = "AutoBuildingSubmission";
                    break;
                case (int)JobType.AutoPublishing:
                    strType = "AutoPublishing";
                    break;
                case (int)JobType.PdfValidate:
                    strType = "PdfValidate";
                    break;
                case (int)JobType.AutoBuildingSubmission365:
                    strType = "AutoBuildingSubmission365";
                    break;
            }

            return strType;
        }
        /// <summary>
        /// Drops the first dot-separated segment and joins the middle ones with hyphens. The last
        /// segment must be numeric. For example, "A.B.C.12" gives "B-C". If the last segment is not
        /// numeric, the segments gathered so far are returned without the final trim, so "A.B.X"
        /// gives "B-". A text with one segment, or two segments, gives an empty result.
        /// </summary>
        private string GetErrorGroupFromResourceString(string strMessage)
        {
            string result = string.Empty;
            try
            {
                string[] arrayMsg = strMessage.Split('.');

                for (int i = 1; i < arrayMsg.Length; i++)
                {
                    try
                    {
                        if (i == arrayMsg.Length - 1)
                        {
                            int num;
                            if (int.TryParse(arrayMsg[i], out num))
                            {
                                break;
                            }
                            else
                            {
                                return result;
                            }
                        }
                        else
                        {
                            result = result + arrayMsg[i] + "-";
                        }
                    }
                    catch
                    {
                        result += arrayMsg[i];
                    }
                }
                // Removes the trailing hyphen left by the join, for example "B-C-" becomes "B-C".
                result = result.Trim('-');
                return result;
            }
            catch
            {
                return result;
            }
        }
        /// <summary>
        /// Projects the parent table into summary rows, each with its child rows attached as
        /// detail. Data and detail are lazy LINQ queries that are evaluated when enumerated, and
        /// Total is computed by enumerating Data once.
        /// </summary>
        private ReportDataSource GetReportDataSource(DataSet ds)
        {
            ReportDataSource reportDataSource = new ReportDataSource
            {
                Columns = new[] { // Summary
                    new ReportColumn
                        {
                            // Field names must equal the property names of the anonymous objects
                            // built below, and Title holds a resource key until the localization
                            // loop.
                            Field = "jobID",
                            Title = "Report.eCTD.JobID",
                            Type = "numeric"
                        },
                        new ReportColumn
                        {
                            Field = "appID",
                            Title = "Report.eCTD.ApplicationID"
                        },
                        new ReportColumn
                        {
                            Field = "sequence",
                            Title = "Report.eCTD.Sequence"
                        },
                        new ReportColumn
                        {
                            Field = "actionDate",
                            Title = "Report.eCTD.ActionDate",
                            Type = "date"
                        },
                        new ReportColumn
                        {
                            Field = "jobType",
                            Title = "Report.eCTD.JobType"
                        },
                        new ReportColumn
                        {
                            Field = "errors",
                            Title = "Report.eCTD.Errors",
                            Type = "numeric"
                        },
                        new ReportColumn
                        {
                            Field = "warnings",
                            Title = "Report.eCTD.Warnings",
                            Type = "numeric"
                        },
                        new ReportColumn
                        {
                            Field = "info",
                            Title = "Report.eCTD.Information",
                            Type = "numeric"
                        },
                        new ReportColumn
                        {
                            Field = "result",
                            Title = "Report.eCTD.Result"
                        }
                },
                Detail = new ReportDetailDataSource
                {
                    Columns = new[] { // Detail
                        new ReportColumn
                        {
                            // These detail fields match the properties of the inner anonymous
                            // objects built from the child table.
                            Field = "errorGroup",
                            Title = "Report.eCTD.ErrorGroup"
                        },
                        new ReportColumn
                        {
                            Field = "errorType",
                            Title = "Report.eCTD.ErrorType"
                        },
                        new ReportColumn
                        {
                            Field = "log",
                            Title = "Report.eCTD.Log"
                        }
                    }
                }
            };

            // parent data
            reportDataSource.Data = ds.Tables[0].DefaultView
                .OfType<DataRowView>()
                .Select(row => new
                {
                    jobID = Convert.ToInt64(row["Job ID"]),
                    appID = row["Application ID"],
                    sequence = row["Sequence"],
                    actionDate = row["Action Date"],
                    jobType = row["Job Type"],
                    errors = Convert.ToInt64(row["Errors"]),
                    warnings = Convert.ToInt64(row["Warnings"]),
                    info = Convert.ToInt64(row["Information"]),
                    result = row["Result"],
                    detail = ds.Tables[1].DefaultView.OfType<DataRowView>().Where(x => Convert.ToString(x[0]) == Convert.ToString(row[0])).Select(x => new
                    {
                        errorGroup = x["Error Group"],
                        errorType = x["Error Type"],
                        log = x["Log"]
                    })
                });

            // total rows in the data, simple count instead
            reportDataSource.Total = reportDataSource.Data.Count();

            // localize report header
            foreach (ReportColumn column in reportDataSource.Columns)
            {
                // Replaces each resource key with its localized text, after all columns are
                // defined.
                column.Title = ResourceManager.GetString(column.Title);
            }

            // localize report detail header
            foreach (ReportColumn column in reportDataSource.Detail.Columns)
            {
                // The detail column titles are localized in the same way.
                column.Title = ResourceManager.GetString(column.Title);
            }

            return reportDataSource;
        }

    }
}
