/*
 * Builds a history report of remote file manager actions, filtered by action, acting user and a
 * date range. GetVariables declares the four criteria, and GetData reads their values back by
 * position. GetData checks the dates, queries the repository and reshapes the rows in FormatRFM.
 * It then projects them into column data in GetReportDataSource and hands the result to
 * ReportUtility for the request's options. Failures do not propagate: each caught exception
 * becomes a ReportDataSource whose ErrorMessage carries the text.
 */
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.ISM.Report.Interface;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.ISM.Report.Logic.Reports.eCTD;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.ISM
{
    public class RemoteFileManagerHistory : AbstractEctdReport
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region : DB Access :
        /// <summary>
        /// Repository object that provides database access
        /// </summary>
        private IDBRemoteFileManagerHistoryRepository _dbRemoteFileManagerHistoryRepository = null;

        /// <summary>
        /// member injection of DB access object
        /// </summary>
        [Dependency]
        public System.Func<IDBRemoteFileManagerHistoryRepository> GetRemoteFileManagerHistoryRepository { get; set; }

        /// <summary>
        /// DB access object to access the IDBRemoteFileManagerHistoryRepository interface.
        /// All the method specific to the reports proc is available in this interface
        /// </summary>
        protected IDBRemoteFileManagerHistoryRepository DBRemoteFileManagerHistoryRepository
        {
            get
            {
                // The repository is resolved through the injected factory on first access and
                // cached in the field. If no factory was injected, the property keeps returning
                // null.
                if (this._dbRemoteFileManagerHistoryRepository == null && this.GetRemoteFileManagerHistoryRepository != null)
                {
                    this._dbRemoteFileManagerHistoryRepository = this.GetRemoteFileManagerHistoryRepository();
                }

                return this._dbRemoteFileManagerHistoryRepository;
            }
        }
        #endregion : DB Access :

        #region : Report Object Implementation :
        public RemoteFileManagerHistory()
        {
        }

        /// <summary>
        /// Name of the Report
        /// </summary>
        public override string Name
        {
            get
            {
                // The report name and description are looked up as localized resources each time
                // they are read.
                return ResourceManager.GetString("Report.ISM.AdministrationRemoteFileManager");
            }
        }

        /// <summary>
        /// Category Name
        /// </summary>
        public override string Category
        {
            get
            {
                return "History";
            }
        }

        /// <summary>
        /// Product Name
        /// </summary>
        public override string Product
        {
            get
            {
                return "Administration";
            }
        }

        /// <summary>
        /// Description
        /// </summary>
        public override string Description
        {
            get { return ResourceManager.GetString("Report.ISM.DetailedActionOfFileChange"); }
        }

        /// <summary>
        /// report ID
        /// </summary>
        public override long ID
        {
            get
            {
                return -1025;
            }
        }

        /// <summary>
        /// Report Variable
        /// </summary>
        /// <returns></returns>
        public override IList<ReportVariable> GetVariables()
        {
            // The order of this list matters: GetData reads action, user, start date and end date
            // at CriteriaValues positions 0 to 3, matching the order the variables are added here.
            var returnValue = new List<ReportVariable>();
            //Action Type Variable
            var action = new ReportVariable(this);
            action.ID = 1;
            action.Name = "Report.ISM.Action";
            action.Type = DataType.Text;
            action.Description = "Report.ISM.Action";
            // GetData compares against this same literal "[ALL]" and then leaves the action code
            // at 0 instead of looking one up.
            action.DefaultValue = "[ALL]";
            returnValue.Add(action);

            //ActionBy
            var actionBy = new ReportVariable(this);
            actionBy.ID = 2;
            actionBy.Name = "Report.ISM.ActionBy";
            actionBy.Type = DataType.LookupSingle;
            actionBy.Description = "Report.ISM.ActionBy";
            // Defaults to the logged-in user's name, or null when there is no current user,
            // because of the null-conditional access.
            actionBy.DefaultValue = ServiceHelper.LoginService.User?.Name;
            returnValue.Add(actionBy);

            //Start Date Variable
            var startDate = new ReportVariable(this);
            startDate.ID = 3;
            startDate.Name = "Report.ISM.StartDate";
            startDate.Type = DataType.Date;
            startDate.Description = "Report.ISM.StartDate";
            // The start and end dates have no default. GetData rejects the request when either one
            // is missing or cannot be parsed.
            returnValue.Add(startDate);

            //End Date Variable
            var endDate = new ReportVariable(this);
            endDate.ID = 4;
            endDate.Name = "Report.ISM.EndDate";
            endDate.Type = DataType.Date;
            endDate.Description = "Report.ISM.EndDate";
            returnValue.Add(endDate);

            // Names and descriptions are stored above as resource keys and replaced here with
            // localized text. A null description is left as null.
            foreach (var variable in returnValue)
            {
                variable.Name = ResourceManager.GetString(variable.Name);
                if (variable.Description != null)
                {
                    variable.Description = ResourceManager.GetString(variable.Description);
                }
            }

            return returnValue;
        }

        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            // Only the action and user variables supply their own lookup lists. The date
            // variables, and any other ID, fall through to the base report.
            switch (var.ID)
            {
                case 1:
                    return this.ReportUtility.GetRFMActionList();
                case 2:
                    return this.ReportUtility.GetUserList(this);
                default:
                    return base.GetDataListForVariable(dataRequest, var);
            }
        }

        public override ReportDataSource GetData(DataRequest dataRequest)
        {
            try
            {
                //Action Type Filter
                string actionName = dataRequest.CriteriaValues[0].Value.ToString();

                // Stays 0 for "[ALL]". Otherwise it holds the code that ReportUtility maps to the
                // chosen action name, and the value is passed straight to the repository.
                int actionCode = 0;
                if (actionName != "[ALL]")
                    actionCode = this.ReportUtility.GetActionCode(actionName);

                string actionBy = dataRequest.CriteriaValues[1].Value.ToString();

                DateTime startDate;
                DateTime endDate;

                // Both date values must be non-null and parse, otherwise the else branch throws.
                // Because that branch always throws, both dates are assigned whenever execution
                // continues past this block.
                if (dataRequest.CriteriaValues[2].Value != null && DateTime.TryParse(dataRequest.CriteriaValues[2].Value.ToString(), out startDate) &&
                    dataRequest.CriteriaValues[3].Value != null && DateTime.TryParse(dataRequest.CriteriaValues[3].Value.ToString(), out endDate))
                {
                    // The parsed dates are adjusted by ReportUtility's day-boundary helpers before
                    // the range check, so IsValidDate and the query both see the adjusted values.
                    startDate = this.ReportUtility.GetStartOfDay(startDate);
                    endDate = this.ReportUtility.GetEndOfDay(endDate);

                    // A failed range check throws a CustomException, which the handler below turns
                    // into a returned error message.
                    if (!this.ReportUtility.IsValidDate(startDate, endDate))
                        throw new CustomException(ResourceManager.GetString("Report.ISM.CreatedBeforeAfterEndDateShouldBeLaterThanStartDate"));
                }
                else
                {
                    throw new CustomException(ResourceManager.GetString("Report.ISM.PropertyValueIsNotValid"));
                }

                DataTable dtReport = null;

                dtReport = DBRemoteFileManagerHistoryRepository.GetRemoteFileManagerHistoryReport(actionCode, actionBy, startDate, endDate);

                // The data flows through three steps: FormatRFM reshapes the rows,
                // GetReportDataSource projects the view into columns, and ApplyDataRequestOption
                // applies the request's options. The default-sort flag only decides whether
                // FormatRFM sorts the view.
                return this.ReportUtility.ApplyDataRequestOption(GetReportDataSource(FormatRFM(dtReport, dataRequest.UseDefaultSort())), dataRequest);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // A fault that carries a custom error detail is logged and its detail text is
                // returned. Any other fault returns the exception message without logging.
                var faultMessage = ex.CreateMessageFault();

                if (faultMessage.HasDetail)
                {
                    if (GetCustomErrorDetail(faultMessage) is var detail && detail != null)
                    {
                        Log.Error(detail.ErrorDetails, ex);

                        return new ReportDataSource
                        {
                            ErrorMessage = detail.ErrorDetails
                        };
                    }
                }

                return new ReportDataSource
                {
                    ErrorMessage = ex.Message
                };
            }
            catch (CustomException cx)
            {
                // Validation failures raised above arrive here; they are logged and their
                // localized message is returned.
                Log.Error(cx.Message, cx);

                return new ReportDataSource
                {
                    ErrorMessage = cx.Message
                };
            }
            catch (Exception ex)
            {
                // Any other exception is passed to ApiLogHelper, and the message it produces is
                // what the caller sees.
                var message = new ApiLogHelper().HandleMessageException(ex);

                return new ReportDataSource
                {
                    ErrorMessage = message
                };
            }
        }

        /// <summary>
        /// This Method is to change the format of the remote file manager history data table
        /// </summary>
        /// <param name="dtReport"></param>
        /// <returns></returns>
        private DataTable FormatRFM(DataTable dtReport, bool useDefaultSort)
        {
            IResourceService resource = ServiceHelper.ResourceService;
            DataTable dtReturnValue = GetCustomTable();
            // Each repository row produces exactly one output row, copying the user name and the
            // action date.
            foreach (DataRow drReport in dtReport.Rows)
            {
                DataRow dr = dtReturnValue.NewRow();
                dr["ActionBy"] = drReport["UserName"].ToString();
                // ActionDate becomes a fixed "yyyy-MMM-dd HH:mm:ss" string for display, while
                // ActionDateValue keeps the typed date that the default sort uses.
                dr["ActionDate"] = Convert.ToDateTime(drReport["ActionDate"]).ToString("yyyy-MMM-dd HH:mm:ss");
                dr["ActionDateValue"] = Convert.ToDateTime(drReport["ActionDate"]);
                string xslt;
                try
                {
                    // StringResourceId names a composite format string. A failed lookup does not
                    // abort the report; the row gets placeholder text instead. Only the lookup is
                    // guarded here, so a format error at the string.Format call still reaches
                    // GetData's general handler.
                    xslt = resource.GetString(drReport["StringResourceId"].ToString());
                }
                catch
                {
                    xslt = "ERROR RETRIEVING RESOURCE: " + drReport["StringResourceId"].ToString();
                }
                // The six parameters fill placeholders {0} to {5}. For example, a template "Moved
                // {0} to {1}" with Param0 "a.txt" and Param1 "Archive" gives "Moved a.txt to
                // Archive". Parameters with no placeholder are ignored.
                dr["Action"] = string.Format(xslt, drReport["Param0"], drReport["Param1"], drReport["Param2"], drReport["Param3"], drReport["Param4"], drReport["Param5"]);
                dtReturnValue.Rows.Add(dr);
            }
            // The filter and the sort are set on DefaultView rather than on Rows, so only readers
            // of the view, such as GetReportDataSource, see them.
            dtReturnValue.DefaultView.RowFilter = "Action is not null";

            if (useDefaultSort)
            {
                // The sort uses the typed column because the "yyyy-MMM-dd" text would order month
                // abbreviations alphabetically, placing Apr before Jan within the same year.
                dtReturnValue.DefaultView.Sort = "[ActionDateValue] Desc";
            }

            return dtReturnValue;
        }


        /// <summary>
        /// This Method is to constuct a Custom Report data table
        /// </summary>
        /// <returns></returns>
        private DataTable GetCustomTable()
        {
            // ActionDateValue is typed as DateTime so that it sorts chronologically. The other
            // columns keep the default string type.
            DataTable dtReturnValue = new DataTable("ChildTable");
            dtReturnValue.Columns.Add(new DataColumn("ActionBy"));
            dtReturnValue.Columns.Add(new DataColumn("ActionDate"));
            dtReturnValue.Columns.Add(new DataColumn("Action"));
            dtReturnValue.Columns.Add(new DataColumn("ActionDateValue", typeof(DateTime)));
            return dtReturnValue;
        }

        /// <summary>
        /// This method will return the DataSource object from given data table.
        /// </summary>
        /// <param name="dtReport">Source data</param>
        /// <returns>Report DataSource</returns>
        private ReportDataSource GetReportDataSource(DataTable dtReport)
        {
            // GetCustomTable always adds its columns, so this null return is only reached if a
            // table without columns is passed in.
            if (dtReport.Columns.Count == 0)
                return null;

            ReportDataSource returnValue = new ReportDataSource();
            // The lowercase Field values must match the property names of the anonymous objects
            // built below. The titles are resource keys, localized in the loop that follows.
            returnValue.Columns = new[]
                                  {
                                      new ReportColumn
                                      {
                                          Field = "actionBy",
                                          Title = "Report.ISM.ActionBy"
                                      },
                                      new ReportColumn
                                      {
                                          Field = "actionDate",
                                          Title = "Report.ISM.ActionDate",
                                          Type = "date"
                                      },
                                      new ReportColumn
                                      {
                                          Field = "action",
                                          Title = "Report.ISM.Action"
                                      }
                                  };

            // The query is lazy over DefaultView, so it honours the view's filter and sort. It is
            // re-enumerated each time it is read. ActionDateValue is not projected; it only serves
            // sorting.
            returnValue.Data = dtReport.DefaultView.OfType<DataRowView>().Select(
                 row => new
                 {
                     actionBy = row["ActionBy"],
                     actionDate = row["ActionDate"],
                     action = row["Action"]
                 });

            foreach (ReportColumn column in returnValue.Columns)
            {
                column.Title = ResourceManager.GetString(column.Title);
            }

            // Count enumerates the view once, so Total equals the number of rows that pass the
            // view's filter.
            returnValue.Total = returnValue.Data.Count();

            return returnValue;
        }
        #endregion : Report Object Implementation :
    }
}
