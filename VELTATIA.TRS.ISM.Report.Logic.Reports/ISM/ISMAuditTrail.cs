/*
 * Builds an audit-trail report of administration actions. GetVariables declares four criteria
 * (action, acting user, start date and end date), and GetDataListForVariable supplies the pick
 * lists for the first two. GetData reads those criteria by position, in the same order they are
 * declared, and checks the dates. It then queries user history through a lazily resolved
 * repository, turns each row's resource template and parameters into readable Action text, and
 * sorts and filters the table view. Finally it projects the view into a three-column data source.
 * Any failure is caught and returned as a data source that carries only an error message.
 */
namespace VELTATIA.TRS.ISM.Report.Logic.Reports.ISM
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using System.ServiceModel;
    using VELTATIA.TRS.Common.AuditTrail.Base;
    using VELTATIA.TRS.Common.AuditTrail.Interface;
    using VELTATIA.TRS.Common.Configuration;    
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Core.Logic.Helper;
    using VELTATIA.TRS.Common.Utility.Helper;
    using VELTATIA.TRS.DB.Interface.Tables;
    using VELTATIA.TRS.Common.Data.Interface;
    using VELTATIA.TRS.ISM.Report.Interface;
    using VELTATIA.TRS.ISM.Report.Interface.Models;
    using VELTATIA.TRS.WCF.DB.Objects;
    using VELTATIA.TRS.WCF.DB.Repository.Interface;
    using log4net;
    using VELTATIA.TRS.Job.Interface;  
    using global::Unity;

    /// <summary>
    /// ISM Audit trail report class
    /// </summary>
    public class ISMAuditTrail : AbstractReportItem
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ISMAuditTrail" /> class.
        /// </summary>
        public ISMAuditTrail()
        {
        }

        /// <summary>
        /// Gets the Repository object for User activity
        /// </summary>
        private IDBUserHistoryRepository _dbUserHistoryRepository;
        /// <summary>
        /// Unity injects a factory rather than the repository itself; DBUserHistoryRepository calls
        /// it on first use and returns null while no factory has been injected.
        /// </summary>
        [Dependency]
        public Func<IDBUserHistoryRepository> GetDBUserHistoryRepository { get; set; }
        public IDBUserHistoryRepository DBUserHistoryRepository 
        {
            get
            {
                // The result is cached once the factory returns non-null; a null result leaves the
                // field empty, so the factory is called again on the next access.
                if (this._dbUserHistoryRepository == null && this.GetDBUserHistoryRepository != null)
                {
                    this._dbUserHistoryRepository = this.GetDBUserHistoryRepository();
                }

                return this._dbUserHistoryRepository;
            }
        }

        #region Report definition

        /// <summary>
        /// Gets the category.
        /// </summary>
        public override string Category => "History";

        /// <summary>
        /// Gets the product.
        /// </summary>
        public override string Product => "Administration";

        /// <summary>
        /// Gets the name.
        /// </summary>
        public override string Name => ResourceManager.GetString("Report.ISM.AdministrationAuditTrail");

        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description => ResourceManager.GetString("Report.ISM.ActionsPerformedInVELVOVOSubmissionManager");

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public override long ID { get { return -1012; } } 

        #endregion

        /// <summary>
        /// Gets the variables.
        /// </summary>
        public override IList<ReportVariable> GetVariables()
        {
            var variables = new List<ReportVariable>();

            // Variable IDs are the keys that GetDataListForVariable switches on, and their list
            // position is the index GetData reads; "[ALL]" is the default action selection.
            var actionVariable = new ReportVariable(this)
            {
                ID = 1,
                Name = "Report.eCTD.Action",
                Type = DataType.StringList,
                Description = "Report.eCTD.Action",
                DefaultValue = "[ALL]"
            };
            variables.Add(actionVariable);

            // The default is the logged-in user's name, or null when no user is logged in, because
            // of the null-conditional access.
            var actionby = new ReportVariable(this)
            {
                ID = 2,
                Name = "Report.eCTD.ActionBy",
                Type = DataType.UserList,
                Description = "Report.eCTD.ActionBy",
                DefaultValue = ServiceHelper.LoginService.User?.Name
            };
            variables.Add(actionby);

            // The date variables have no default, so GetData rejects the request until both dates
            // are supplied.
            var startDate = new ReportVariable(this)
            {
                ID = 3,
                Name = "Report.eCTD.StartDate",
                Type = DataType.DateTime,
                Description = "Report.eCTD.StartDate"
            };
            variables.Add(startDate);

            var endDate = new ReportVariable(this)
            {
                ID = 4,
                Name = "Report.eCTD.EndDate",
                Type = DataType.DateTime,
                Description = "Report.eCTD.EndDate"
            };
            variables.Add(endDate);

            // Names and descriptions are set as resource keys above and replaced here by their
            // localized text.
            foreach (var report in variables)
            {
                report.Name = ResourceManager.GetString(report.Name);
                if (report.Description != null)
                {
                    report.Description = ResourceManager.GetString(report.Description);
                }
            }
            return variables;
        }

        /// <summary>
        /// Gets the data list for variable.
        /// </summary>
        /// <param name="dataRequest">The data request.</param>
        /// <param name="var">The variable.</param>
        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            // Variable 1 gets the action-code list and variable 2 the user list; the date
            // variables fall through to the base class.
            switch (var.ID)
            {
                case 1:
                    return this.PopulateActionCodes();

                case 2:
                    return this.ReportUtility.GetUserList(this);
            }
            return base.GetDataListForVariable(dataRequest, var);
        }

        /// <summary>
        /// The gets the data.
        /// </summary>
        /// <param name="dataRequest">The data request.</param>
        /// <returns>
        /// Return the report data source
        /// </returns>
        public override VELTATIA.TRS.ISM.Report.Interface.Models.ReportDataSource GetData(DataRequest dataRequest)
        {
            try
            {
                // Criteria are read by position, matching the order in GetVariables; a null value
                // here makes ToString throw, which the general catch turns into an error message.
                var actionCodeName = dataRequest.CriteriaValues[0].Value.ToString();
                var actionCode = this.ReportUtility.GetActionCode(actionCodeName);
                var actionBy = dataRequest.CriteriaValues[1].Value.ToString();
                DateTime startDate;
                DateTime endDate;
                // The checks short-circuit, so both dates must be present and parse as DateTime;
                // otherwise the report fails with the "property value is not valid" message.
                if (dataRequest.CriteriaValues[2].Value == null || !DateTime.TryParse(dataRequest.CriteriaValues[2].Value.ToString(), out startDate) || dataRequest.CriteriaValues[3].Value == null || !DateTime.TryParse(dataRequest.CriteriaValues[3].Value.ToString(), out endDate))
                {
                   throw new CustomException(ResourceManager.GetString("Report.ISM.PropertyValueIsNotValid"));
                }

                // A failed date check returns the message that the end date should be later than
                // the start date.
                if (!this.ReportUtility.IsValidDate(startDate, endDate)) throw new CustomException(ResourceManager.GetString("Report.ISM.EndDateShouldBeLaterThanStartDate"));
                startDate = this.ReportUtility.GetStartOfDay(startDate);
                endDate = this.ReportUtility.GetEndOfDay(endDate);
                var dtReport = this.DBUserHistoryRepository.GetUserHistoryForReport(actionCode, actionBy, startDate, endDate);
                // Format localizes the rows and sets the view's sort and filter,
                // GetReportDataSource projects that view, and the data request options are applied
                // last.
                return this.ReportUtility.ApplyDataRequestOption(this.GetReportDataSource(this.Format(dtReport, dataRequest.UseDefaultSort())), dataRequest);
            }
            catch(FaultException fe)
            {
                // A fault whose detail yields a CustomErrorDetail is logged and its ErrorDetails
                // text is returned; any other fault returns its own message without being logged.
                var faultException = fe.CreateMessageFault();
                if (faultException.HasDetail)
                {
                    CustomErrorDetail detail = GetCustomErrorDetail(faultException);
                    if (detail != null)
                    {
                        Log.Error(detail.ErrorDetails, fe);
                        return new VELTATIA.TRS.ISM.Report.Interface.Models.ReportDataSource { ErrorMessage = detail.ErrorDetails };
                    }
                }
                return new VELTATIA.TRS.ISM.Report.Interface.Models.ReportDataSource { ErrorMessage = fe.Message };
            }
            catch (CustomException exn)
            {
                Log.Error(exn.Message, exn);
                return new VELTATIA.TRS.ISM.Report.Interface.Models.ReportDataSource { ErrorMessage = exn.Message };
            }
            catch (Exception ex)
            {
                // Exceptions of any other kind are passed to ApiLogHelper, and the message it
                // produces becomes the report's error text.
                string stringMessage = new ApiLogHelper().HandleMessageException(ex);
                return new VELTATIA.TRS.ISM.Report.Interface.Models.ReportDataSource { ErrorMessage = stringMessage };
            }
        }

        /// <summary>
        /// populate action code list
        /// </summary>
        private IEnumerable PopulateActionCodes()
        {
            // Only the dictionary keys are offered, sorted ascending; the values are ignored here.
            var dict = new VELTATIA.TRS.Common.AuditTrail.Base.ActionCodeHelper().GetISMActionCodes();
            return this.ReportUtility.StringList(true, dict.OrderBy(t => t.Key).Select(x => x.Key));
        }

        /// <summary>
        /// format result table
        /// </summary>
        private DataTable Format(DataTable dtReport, bool useDefaultSort)
        {
            // A result table with no columns yields null instead of a formatted table.
            if (dtReport.Columns.Count == 0) return null;

            var resourceService = ServiceHelper.ResourceService;
            string resourceString;
            foreach (DataRow row in dtReport.Rows)
            {
                try
                {
                    // A resource lookup that throws is replaced by a marker text holding the
                    // failing id, so one bad row does not abort the whole report.
                    resourceString = resourceService.GetString(row["StringResourceId"].ToString());
                }
                catch
                {
                    resourceString = "ERROR RETRIEVING RESOURCE: " + row["StringResourceId"].ToString();
                }
                // The template's placeholders {0} to {5} are filled from Param0 to Param5; for
                // example, "Deleted {0} from {1}" with Param0 "A" and Param1 "B" becomes "Deleted
                // A from B", and unused parameters are ignored.
                row["Action"] = String.Format(resourceString, row["Param0"].ToString(), row["Param1"].ToString(), row["Param2"].ToString(), row["Param3"].ToString(), row["Param4"].ToString(), row["Param5"].ToString());
            }

            if (useDefaultSort)
            {
                // The default order is newest action first; a non-empty AuditTrailReportSort app
                // setting replaces it with its own sort expression.
                dtReport.DefaultView.Sort = "[Action Date DateTime] Desc";
                string reportSort = ConfigurationManager.AppSettings.Get("AuditTrailReportSort");
                if (!StringHelper.IsNullOrEmpty(reportSort, true)) dtReport.DefaultView.Sort = reportSort;
            }
            // The sort and filter act on DefaultView, not on the rows, so rows without Action text
            // are hidden only to readers of the view, as GetReportDataSource is.
            dtReport.DefaultView.RowFilter = "Action is not null";
            return dtReport;
        }

        private VELTATIA.TRS.ISM.Report.Interface.Models.ReportDataSource GetReportDataSource(DataTable dtReport)
        {
            if (dtReport.Columns.Count == 0) return null;
            // The projection reads the view columns "Action Date DateTime", "Action" and "Action
            // By", so those names must match the table returned by the repository.
            var reportDataSource = new VELTATIA.TRS.ISM.Report.Interface.Models.ReportDataSource
            {
                Columns = new[]
                {
                    new ReportColumn { Field = "actionDate", Title = "Report.eCTD.ActionDate", Type = "date" },
                    new ReportColumn { Field = "action", Title = "Report.eCTD.Action" },
                    new ReportColumn { Field = "actionBy", Title = "Report.eCTD.ActionBy" }
                },
                Data = dtReport.DefaultView.OfType<DataRowView>().Select(row => new { actionDate = row["Action Date DateTime"], action = row["Action"], actionBy = row["Action By"] }),
            };
            // Data is a deferred LINQ projection over the view; LongCount enumerates it once here,
            // and each later consumer enumerates it again.
            reportDataSource.Total = reportDataSource.Data.LongCount();
            foreach (var reportDataSourceColumn in reportDataSource.Columns)
            {
                // Column titles are built as resource keys and replaced by their localized text
                // after the data source is built.
                reportDataSourceColumn.Title = ResourceManager.GetString(reportDataSourceColumn.Title);
            }
            return reportDataSource;
        }

    }
}
