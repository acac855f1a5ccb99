/*
 * Builds a report of actions recorded against eCTD application nodes, filtered by action,
 * application, sequence, acting user and a date range. GetVariables declares six criteria, and
 * GetDataListForVariable fills the pickers for the first four; the sequence list depends on the
 * chosen application. GetData reads the criteria by position in declaration order, validates them,
 * widens the dates to whole days and queries the history repository. FormatANH then rewrites each
 * row, GetReportDataSource projects the rows into report columns, and ReportUtility applies the
 * request options. Failures come back as an ErrorMessage on the returned data source rather than
 * as exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using Unity;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.eCTD
{
    public class ApplicationNodeHistoryReport : AbstractEctdReport
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created lazily from the injected factory on the first read of
        /// DBEctdVAppNodeHistoryRepository, and null while no factory is set.
        /// </summary>
        private IDBEctdVAppNodeHistoryRepository _dbEctdVAppNodeHistoryRepository;

        [Dependency]
        public Func<IDBEctdVAppNodeHistoryRepository> GetDBEctdVAppNodeHistoryRepository { get; set; }

        protected IDBEctdVAppNodeHistoryRepository DBEctdVAppNodeHistoryRepository
        {
            get
            {
                if (_dbEctdVAppNodeHistoryRepository == null && GetDBEctdVAppNodeHistoryRepository != null)
                {
                    _dbEctdVAppNodeHistoryRepository = GetDBEctdVAppNodeHistoryRepository();
                }
                return _dbEctdVAppNodeHistoryRepository;
            }
        }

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
                return ResourceManager.GetString("Report.eCTD.eCTDXPressApplicationNodeHistory");
            }
        }

        public override string Description
        {
            get
            {
                return ResourceManager.GetString("Report.eCTD.ActionsPerformedSpecific");
            }
        }

        public override long ID
        {
            get
            {
                return -1005;
            }
        }

        public override IList<ReportVariable> GetVariables()
        {
            // Name and Description start out as resource keys and are translated in the loop at
            // the end. The IDs 1–6 are what GetDataListForVariable switches on. The list order is
            // also the positional order in which GetData reads CriteriaValues[0] to [5], so
            // reordering entries would shift which value GetData treats as which criterion.
            IList<ReportVariable> variables = new List<ReportVariable>();

            ReportVariable var = new ReportVariable(this) { ID = 1, Name = "Report.eCTD.Action", Type = DataType.EnumerableValues, Description = "Report.eCTD.Action", DefaultValue = "[ALL]" };
            variables.Add(var);

            var = new ReportVariable(this) { ID = 2, Name = "Report.eCTD.Application", Type = DataType.UserList, Description = "Report.eCTD.Application", DefaultValue = "[ALL]" };
            variables.Add(var);

            // Listing Application as a dependable column ties the sequence choices to the
            // application pick; GetDataListForVariable reads criterion ID 2 to build them.
            var = new ReportVariable(this) { ID = 3, Name = "Report.eCTD.Sequence", Type = DataType.UserList, Description = "Report.eCTD.Sequence", DefaultValue = "[ALL]", DependableColumns = new string[] { "Application" } };
            variables.Add(var);

            // Defaults to the logged-in user's name, or null when there is no user.
            var = new ReportVariable(this) { ID = 4, Name = "Report.eCTD.ActionBy", Type = DataType.UserList, Description = "Report.eCTD.ActionBy", DefaultValue = ServiceHelper.LoginService.User?.Name };
            variables.Add(var);

            // The two date criteria have no default, so GetData rejects the request until both
            // hold parseable dates.
            var = new ReportVariable(this) { ID = 5, Name = "Report.eCTD.StartDate", Type = DataType.Date, Description = "Report.eCTD.StartDate" };
            variables.Add(var);

            var = new ReportVariable(this) { ID = 6, Name = "Report.eCTD.EndDate", Type = DataType.Date, Description = "Report.eCTD.EndDate" };
            variables.Add(var);

            foreach (var v in variables)
            {
                v.Name = ResourceManager.GetString(v.Name);
                v.Description = ResourceManager.GetString(v.Description);
            }

            return variables;
        }

        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            // The date criteria (IDs 5 and 6) and any unknown ID fall through to the base class.
            switch (var.ID)
            {
                case 1:
                    {
                        return ReportUtility.StringList(true, GetActionCodesString());
                    }
                case 2:
                    {
                        return GetApplicationList();
                    }
                case 3:
                    {
                        // The selected application name, which may be "[ALL]", is passed unchanged
                        // to the submission lookup.
                        string appName = Convert.ToString(dataRequest.GetCriteriaValueById(2));
                        return GetSubmissionList(appName);
                    }
                case 4:
                    {
                        return ReportUtility.GetUserList(this);
                    }
                default:
                    return base.GetDataListForVariable(dataRequest, var);
            }
        }

        public override ReportDataSource GetData(DataRequest dataRequest)
        {
            try
            {
                string actionCode = dataRequest.CriteriaValues[0].Value.ToString();
                int actionCodeNumber = 0;
                // "[ALL]" leaves the action code at 0 for the repository query; any other text is
                // mapped to its number through ReportUtility.GetActionCode.
                if (actionCode != "[ALL]")
                    actionCodeNumber = ReportUtility.GetActionCode(actionCode);

                string applicationName = dataRequest.CriteriaValues[1].Value.ToString();
                string submissionSequence = dataRequest.CriteriaValues[2].Value.ToString();
                string actionBy = dataRequest.CriteriaValues[3].Value.ToString();
                DateTime startDate;
                DateTime endDate;
                // Any empty text criterion, or a missing or unparseable date, raises the not-valid
                // message. Because the condition stops at the first failure and a failure throws,
                // startDate and endDate are both assigned once execution passes this check.
                if (string.IsNullOrEmpty(applicationName) || string.IsNullOrEmpty(submissionSequence) || string.IsNullOrEmpty(actionBy) || dataRequest.CriteriaValues[4].Value == null || !DateTime.TryParse(dataRequest.CriteriaValues[4].Value.ToString(), out startDate)
                    || dataRequest.CriteriaValues[5].Value == null || !DateTime.TryParse(dataRequest.CriteriaValues[5].Value.ToString(), out endDate))
                {
                    throw new CustomException(ResourceManager.GetString("Report.ISM.PropertyValueIsNotValid"));
                }
                // The dates are stretched to the start and end of their days, so picking the same
                // date for both covers that whole day. The pair is then refused with the end-date
                // message when ReportUtility.IsValidDate returns false.
                startDate = ReportUtility.GetStartOfDay(startDate);
                endDate = ReportUtility.GetEndOfDay(endDate);

                if (!ReportUtility.IsValidDate(startDate, endDate))
                    throw new CustomException(ResourceManager.GetString("Report.ISM.EndDateShouldBeLaterThanStartDate"));

                DataTable dtReport = DBEctdVAppNodeHistoryRepository.GetApplicationNodeHistory(applicationName, actionCodeNumber, submissionSequence, actionBy, startDate, endDate);
                // The default sort is set inside FormatANH only when the request asks for it;
                // ReportUtility.ApplyDataRequestOption then receives the projected source along
                // with the request.
                return ReportUtility.ApplyDataRequestOption(GetReportDataSource(FormatANH(dtReport, dataRequest.UseDefaultSort())), dataRequest);
            }
            catch (CustomException e)
            {
                // Validation failures are logged and their localized text is returned as the
                // report's error message.
                Log.Error(e.Message, e);
                return new ReportDataSource() { ErrorMessage = e.Message };
            }
            catch (System.ServiceModel.FaultException e)
            {
                // A fault with detail is inspected through GetCustomErrorDetail; if that yields
                // nothing, the fault's own message is returned.
                var faultMsg = e.CreateMessageFault();
                if (faultMsg.HasDetail)
                {
                    var reDetail = GetCustomErrorDetail(faultMsg);
                    if (reDetail != null)
                    {
                        Log.Error(reDetail.ErrorDetails, e);
                        return new ReportDataSource() { ErrorMessage = reDetail.ErrorDetails };
                    }
                }
                return new ReportDataSource() { ErrorMessage = e.Message };
            }
            catch (Exception ex)
            {
                // Any other exception is turned into message text by
                // ApiLogHelper.HandleMessageException, and that text is returned.
                var error = new ApiLogHelper().HandleMessageException(ex);
                return new ReportDataSource() { ErrorMessage = error };
            }
        }

        private IEnumerable GetActionCodesString()
        {
            IDictionary<string, int> actionCodes = new ActionCodeHelper().GetNodeActionCodes();
            // Returns every node action code name except the one whose value is 4351, ordered
            // alphabetically by name.
            return actionCodes.Where(x => x.Value != 4351).Select(y => y.Key).OrderBy(x => x).ToList();
        }

        private DataTable FormatANH(DataTable dtReport, bool useDefaultSort)
        {
            IResourceService rs = ServiceHelper.ResourceService;
            string actionStringFormat;
            foreach (DataRow row in dtReport.Rows)
            {
                // Pads the sequence number to four digits, for example 7 becomes "0007" and 123
                // becomes "0123", replacing the number with text in the row.
                row["Sequence"] = Convert.ToInt32(row["Sequence"]).ToString("0000");
                if (row["File Path"] == DBNull.Value || row["File Path"].ToString() == "")
                    row["File Path"] = "N/A";
                try
                {
                    // The resource string acts as a composite format, with Param0–Param5 filling
                    // {0}–{5}. If the lookup throws, the row shows an error line containing the
                    // resource id instead, so one bad resource does not stop the whole report.
                    actionStringFormat = rs.GetString(row["StringResourceId"].ToString());
                }
                catch
                {
                    actionStringFormat = "ERROR RETRIEVING RESOURCE: " + row["StringResourceId"].ToString();
                }
                row["Action"] = string.Format(actionStringFormat, row["Param0"], row["Param1"], row["Param2"], row["Param3"], row["Param4"], row["Param5"]);
            }

            // The filter and sort apply only to DefaultView, which is what GetReportDataSource
            // enumerates; the underlying rows stay unfiltered.
            dtReport.DefaultView.RowFilter = "Action is not null";
            if (useDefaultSort)
            {
                // The default is newest first. A non-empty ApplicationNodeHistoryReportSort app
                // setting replaces it with its own sort expression.
                dtReport.DefaultView.Sort = "[Action Date DateTime] Desc";
                string defSort = ConfigurationManager.AppSettings.Get("ApplicationNodeHistoryReportSort");
                if (!defSort.IsNullOrEmpty())
                    dtReport.DefaultView.Sort = defSort;
            }

            return dtReport;
        }

        private ReportDataSource GetReportDataSource(DataTable dtReport)
        {
            ReportDataSource reportDataSource = new ReportDataSource();
            // Each Field must match a property name of the anonymous rows built below. The first
            // title concatenates into the resource key "Report.eCTD.ActionDateDateTime" before the
            // translation loop runs.
            reportDataSource.Columns = new[] {
                new ReportColumn { Field = "actionDate", Title = "Report.eCTD.ActionDate" + "DateTime", Type="date" },
                new ReportColumn { Field = "action", Title = "Report.eCTD.Action" },
                new ReportColumn { Field = "actionBy", Title = "Report.eCTD.ActionBy" },
                new ReportColumn { Field = "filePath", Title = "Report.eCTD.FilePath" },
                new ReportColumn { Field = "application", Title = "Report.eCTD.Application" },
                new ReportColumn { Field = "sequence", Title = "Report.eCTD.Sequence" }
            };

            foreach (ReportColumn col in reportDataSource.Columns)
            {
                col.Title = ResourceManager.GetString(col.Title);
            }

            // Data is a deferred query over the filtered and sorted view. Count() enumerates it
            // once for Total, and every later enumeration reads the view again.
            reportDataSource.Data = dtReport.DefaultView.OfType<DataRowView>().Select(row => new
            {
                actionDate = row["Action Date DateTime"],
                action = row["Action"],
                actionBy = row["Action By"],
                filePath = row["File Path"],
                application = row["Application"],
                sequence = row["Sequence"]
            });

            reportDataSource.Total = reportDataSource.Data.Count();
            return reportDataSource;
        }

    }
}
