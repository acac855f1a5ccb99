/*
 * Builds the eCTD audit trail report from four positional criteria: action, user, start date and
 * end date. GetVariables declares those criteria, and GetDataListForVariable supplies the action
 * and user choices. GetData checks the criteria, widens the dates to whole days and queries a
 * repository that is created on first use from an injected factory. FormatAT then rewrites each
 * row's Action code into localized text, hides filtered rows and sets the sort, and
 * GetReportDataSource projects the view into report columns. Validation errors, service faults and
 * other exceptions are caught in GetData and returned as a ReportDataSource carrying only an
 * ErrorMessage.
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
using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Logic.Helper;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.eCTD
{
    /// <summary>
    /// Audit trail across eCTD and selected ISM actions for one user and an inclusive day range.
    /// </summary>
    public class AuditTrailReport : AbstractEctdReport
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Cached repository, filled the first time DBEctdVAuditTrailRepository is read and reused
        /// for the life of this report instance.
        /// </summary>
        private IDBEctdVAuditTrailRepository _dbEctdVAuditTrailRepository;
        /// <summary>
        /// Keys are boxed ints, so lookups must also pass an int; a long or string key with the
        /// same number would not match, which is why PopulateActionCodes converts with
        /// Convert.ToInt32.
        /// </summary>
        private Hashtable exclutionList = new Hashtable();

        public AuditTrailReport()
        {
            // Action code 4351 is kept out of the action choice list.
            exclutionList.Add(4351, 4351);
        }

        /// <summary>
        /// Injected by Unity; if it is never set, the repository property stays null and GetData's
        /// query throws, which the general catch turns into an error message.
        /// </summary>
        [Dependency]
        public Func<IDBEctdVAuditTrailRepository> GetDBEctdVAuditTrailRepository { get; set; }

        protected IDBEctdVAuditTrailRepository DBEctdVAuditTrailRepository
        {
            get
            {
                // The factory is called at most once per instance while it returns a non-null
                // repository.
                if (_dbEctdVAuditTrailRepository == null && GetDBEctdVAuditTrailRepository != null)
                {
                    _dbEctdVAuditTrailRepository = GetDBEctdVAuditTrailRepository();
                }
                return _dbEctdVAuditTrailRepository;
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
                return ResourceManager.GetString("Report.eCTD.AuditTrail");
            }
        }

        public override string Description
        {
            get
            {
                return ResourceManager.GetString("Report.eCTD.ReportDisplaysDetail");
            }
        }

        public override long ID
        {
            get
            {
                return -1003;
            }
        }

        /// <summary>
        /// The IDs 1 to 4 must keep this order, because GetData reads the criteria by position:
        /// index 0 is action, 1 is user, 2 is start and 3 is end.
        /// </summary>
        public override IList<ReportVariable> GetVariables()
        {
            IList<ReportVariable> variables = new List<ReportVariable>();

            ReportVariable var = new ReportVariable(this) { ID = 1, Name = "Report.eCTD.Action", Type = DataType.EnumerableValues, Description = "Report.eCTD.Action", DefaultValue = "[ALL]" };
            variables.Add(var);

            // The default is the logged-in user's name, or null when there is no user.
            var = new ReportVariable(this) { ID = 2, Name = "Report.eCTD.ActionBy", Type = DataType.UserList, Description = "Report.eCTD.ActionBy", DefaultValue = ServiceHelper.LoginService.User?.Name };
            variables.Add(var);

            // The date variables have no default, so the caller must supply both or GetData
            // rejects the request.
            var = new ReportVariable(this) { ID = 3, Name = "Report.eCTD.StartDate", Type = DataType.Date, Description = "Report.eCTD.StartDate" };
            variables.Add(var);

            var = new ReportVariable(this) { ID = 4, Name = "Report.eCTD.EndDate", Type = DataType.Date, Description = "Report.eCTD.EndDate" };
            variables.Add(var);

            // Name and Description are built as resource keys and are swapped for localized text
            // here.
            foreach (var v in variables)
            {
                v.Name = ResourceManager.GetString(v.Name);
                v.Description = ResourceManager.GetString(v.Description);
            }

            return variables;
        }

        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            // Only the action and user variables have custom lists; the two date variables fall
            // through to the base implementation.
            switch (var.ID)
            {
                case 1:
                    {
                        return PopulateActionCodes();
                    }
                case 2:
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
                // A null criterion value makes ToString throw here, so the request ends in the
                // general catch rather than the validation message.
                string actionCode = dataRequest.CriteriaValues[0].Value.ToString();
                // Unlike the node history report, "[ALL]" is passed to GetActionCode too, so its
                // mapping decides what it matches.
                int actionCodeNumber = ReportUtility.GetActionCode(actionCode);

                string actionBy = dataRequest.CriteriaValues[1].Value.ToString();
                DateTime startDate;
                DateTime endDate;
                // Criteria are read by position: 0 action, 1 user, 2 start, 3 end; all must be
                // present and both dates must parse.
                if (string.IsNullOrEmpty(actionBy) || dataRequest.CriteriaValues[2].Value == null || !DateTime.TryParse(dataRequest.CriteriaValues[2].Value.ToString(), out startDate)
                    || dataRequest.CriteriaValues[3].Value == null || !DateTime.TryParse(dataRequest.CriteriaValues[3].Value.ToString(), out endDate))
                {
                    throw new CustomException(ResourceManager.GetString("Report.ISM.PropertyValueIsNotValid"));
                }
                // Whole-day bounds make the end date inclusive.
                startDate = ReportUtility.GetStartOfDay(startDate);
                endDate = ReportUtility.GetEndOfDay(endDate);

                if (!ReportUtility.IsValidDate(startDate, endDate))
                    throw new CustomException(ResourceManager.GetString("Report.ISM.EndDateShouldBeLaterThanStartDate"));

                // The action code, user and whole-day bounds go straight to the repository, which
                // returns a raw table that FormatAT then changes in place.
                DataTable dtReport = DBEctdVAuditTrailRepository.GetAuditTrailReport(actionCodeNumber, actionBy, startDate, endDate);
                // The table is formatted and projected first, and the request options are applied
                // to the finished data source last.
                return ReportUtility.ApplyDataRequestOption(GetReportDataSource(FormatAT(dtReport, dataRequest.UseDefaultSort())), dataRequest);
            }
            catch (System.ServiceModel.FaultException e)
            {
                // The detail text is logged and returned only when the fault carries a
                // CustomErrorDetail; any other fault returns its message without logging.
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
            catch (CustomException e)
            {
                // These are the validation failures thrown above, so their localized message
                // reaches the caller as the report error.
                Log.Error(e.Message, e);
                return new ReportDataSource() { ErrorMessage = e.Message };
            }
            catch (Exception ex)
            {
                // Any other failure, such as a bad Sequence value or a missing repository, ends
                // here.
                var error = new ApiLogHelper().HandleMessageException(ex);
                return new ReportDataSource() { ErrorMessage = error };
            }
        }

        /// <summary>
        /// The codes are listed in the order the helper yields them and are not sorted, unlike the
        /// node history report.
        /// </summary>
        private IEnumerable PopulateActionCodes()
        {
            ActionCodeHelper ach = new ActionCodeHelper();
            List<string> acList = new List<string>();


            // "[ALL]" is always listed first, ahead of the eCTD and ISM codes.
            acList.Add("[ALL]");
            foreach (var ac in ach.GetEctdActionCodes())
            {
                // The eCTD codes are filtered against the exclusion table, while the ISM codes
                // below use an allow list instead.
                if (!exclutionList.Contains(Convert.ToInt32(ac.Value)))
                {
                    acList.Add(ac.Key.ToString());
                }
            }
            foreach (var ac in ach.GetISMActionCodes())
            {
                // Only ISM codes listed in ReportUtility.UserActionCode are offered.
                if (ReportUtility.UserActionCode.Contains(Convert.ToInt32(ac.Value)))
                {
                    acList.Add(ac.Key.ToString());
                }
            }

            return acList;
        }

        private DataTable FormatAT(DataTable dtReport, bool useDefaultSort)
        {
            IResourceService rs = ServiceHelper.ResourceService;
            string actionStringFormat;

            // Authoring sequence create, delete and update actions are kept only when Param1 names
            // eCTDXPress.
            string authoring_sequence_create = 6101.ToString();
            string authoring_sequence_delete = 6102.ToString();
            string authoring_sequence_update = 6103.ToString();

            foreach (DataRow row in dtReport.Rows)
            {
                string ac = row["Action"].ToString();
                if ((ac == authoring_sequence_create) ||
                    (ac == authoring_sequence_delete) ||
                    (ac == authoring_sequence_update))
                {
                    string app = row["Param1"].ToString();
                    // The comparison ignores case, so a Param1 of "ectdxpress" keeps the row.
                    if (String.Compare(app, "eCTDXPress", true) != 0)
                    {
                        // A null Action marks the row for removal by the row filter below, and
                        // skips formatting.
                        row["Action"] = DBNull.Value;
                        continue;
                    }
                }
                // "N/A" sequences are left as they are; others are padded to four digits, e.g. 7
                // becomes "0007".
                if (row["Sequence"].ToString() != "N/A")
                    row["Sequence"] = Convert.ToInt32(row["Sequence"]).ToString("0000");
                try
                {
                    // A missing resource yields an error text in the row instead of failing the
                    // whole report.
                    actionStringFormat = rs.GetString(row["StringResourceId"].ToString());
                }
                catch
                {
                    actionStringFormat = "ERROR RETRIEVING RESOURCE: " + row["StringResourceId"].ToString();
                }
                // This overwrites the numeric code with the formatted text, so the authoring-code
                // check above must run before it.
                row["Action"] = string.Format(actionStringFormat, row["Param0"], row["Param1"], row["Param2"], row["Param3"], row["Param4"], row["Param5"]);
            }

            // Removes the rows nulled above for authoring actions of other applications.
            dtReport.DefaultView.RowFilter = "Action is not null";
            if (useDefaultSort)
            {
                // Newest first unless the AuditTrailReportSort setting gives a DataView sort
                // expression that replaces it.
                dtReport.DefaultView.Sort = "[Action Date DateTime] Desc";
                string defSort = ConfigurationManager.AppSettings.Get("AuditTrailReportSort");
                if (!defSort.IsNullOrEmpty())
                    dtReport.DefaultView.Sort = defSort;
            }

            return dtReport;
        }

        /// <summary>
        /// This report has no File Path column, unlike the node history report; the projection
        /// below must use these same five Field names.
        /// </summary>
        private ReportDataSource GetReportDataSource(DataTable dtReport)
        {
            ReportDataSource reportDataSource = new ReportDataSource();
            reportDataSource.Columns = new[] {
                new ReportColumn { Field = "actionDate", Title = "Report.eCTD.ActionDate", Type="date" },
                new ReportColumn { Field = "action", Title = "Report.eCTD.Action" },
                new ReportColumn { Field = "actionBy", Title = "Report.eCTD.ActionBy" },
                new ReportColumn { Field = "application", Title = "Report.eCTD.Application" },
                new ReportColumn { Field = "sequence", Title = "Report.eCTD.Sequence" }
            };

            foreach (ReportColumn col in reportDataSource.Columns)
            {
                col.Title = ResourceManager.GetString(col.Title);
            }

            // Projected from DefaultView, so the filter and sort set in FormatAT apply.
            reportDataSource.Data = dtReport.DefaultView.OfType<DataRowView>().Select(row => new
            {
                actionDate = row["Action Date DateTime"],
                action = row["Action"],
                actionBy = row["Action By"],
                application = row["Application"],
                sequence = row["Sequence"]
            });

            // The total counts the rows left after the row filter, before ApplyDataRequestOption
            // runs in GetData.
            reportDataSource.Total = reportDataSource.Data.Count();
            return reportDataSource;
        }
    }
}
