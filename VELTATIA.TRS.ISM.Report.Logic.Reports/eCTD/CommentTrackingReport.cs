/*
 * Builds an eCTD comment tracking report that lists top-level comments, each with its replies
 * nested beneath it. GetData reads the filter criteria by position, turns comment type and status
 * names into keys, and fetches a flat comment table from the comment repository. FormatCom splits
 * that table into a sorted master table and a ChildTable, and links the two by ID in a DataSet.
 * GetReportDataSource projects that DataSet into master rows that carry nested detail records.
 * GetData sets _sortBy before FormatCom reads it, and any exception raised inside GetData is
 * returned as a ReportDataSource with an ErrorMessage instead of being rethrown.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using Unity;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.eCTD
{
    /// <summary>
    /// Report with ID -1006 in the Tracking category. GetData reads the criteria by index, so it
    /// depends on the order of the variables built in GetVariables.
    /// </summary>
    public class CommentTrackingReport : AbstractEctdReport
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created on first use by the DBCommentRepository getter and reused after that.
        /// </summary>
        private IDBCommentRepository _dbCommentRepository;
        private ICustomStatus _customStatus;

        [Dependency]
        public Func<IDBCommentRepository> GetDBCommentRepository { get; set; }
        [Dependency]
        public Lazy<IUserService> UserService { get; set; }
        protected IDBCommentRepository DBCommentRepository
        {
            get
            {
                // The factory runs at most once per instance. If no factory was injected, the
                // property returns null.
                if (_dbCommentRepository == null && GetDBCommentRepository != null)
                {
                    _dbCommentRepository = GetDBCommentRepository();
                }

                return _dbCommentRepository;
            }
        }

        [Dependency]
        public Func<ICustomStatus> GetCustomStatusService { get; set; }
        protected ICustomStatus customStatus
        {
            get
            {
                if (_customStatus == null && GetCustomStatusService != null)
                {
                    _customStatus = GetCustomStatusService();
                }

                return _customStatus;
            }
        }

        /// <summary>
        /// Set from criterion index 4 in GetData and used as the sort expression for
        /// DataTable.Select and DefaultView.Sort in FormatCom. Its possible values are the column
        /// names offered for ID 5 in GetDataListForVariable.
        /// </summary>
        private string _sortBy = string.Empty;

        public override string Category
        {
            get
            {
                return "Tracking";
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
            get { return ResourceManager.GetString("Report.eCTD.CommentTracking"); }
        }

        public override string Description
        {
            get { return ResourceManager.GetString("Report.eCTD.ReportProviesCompleteOutline"); }
        }

        public override long ID
        {
            get { return -1006; }
        }

        /// <summary>
        /// Names and Descriptions start out as resource keys and are translated in the loop at the
        /// end. GetData reads these six criteria as CriteriaValues 0 to 5, so their order must stay
        /// as it is.
        /// </summary>
        public override IList<ReportVariable> GetVariables()
        {
            List<ReportVariable> vars = new List<ReportVariable>();

            ReportVariable var = new ReportVariable(this) { ID = 1, Name = "Report.eCTD.Application", Type = DataType.MultipleSelect, Description = "Report.eCTD.Application", DefaultValue = "[ALL]" };
            vars.Add(var);

            // The Sequence choices depend on the Application selection. GetDataListForVariable
            // passes the value of criterion 1 when it builds this list.
            var = new ReportVariable(this) { ID = 2, Name = "Report.eCTD.Sequence", Type = DataType.MultipleSelect, Description = "Report.eCTD.Sequence", DefaultValue = "[ALL]", DependableColumns = new string[] { "Application" } };
            vars.Add(var);

            var = new ReportVariable(this) { ID = 3, Name = "Report.eCTD.Type", Type = DataType.SingleSelect, Description = "Report.eCTD.Type", DefaultValue = "[ALL]" };
            vars.Add(var);

            var = new ReportVariable(this) { ID = 4, Name = "Report.eCTD.Status", Type = DataType.SingleSelect, Description = "Report.eCTD.Status", DefaultValue = "[ALL]" };
            vars.Add(var);

            // This variable has no Description, so the translation loop below skips it.
            var = new ReportVariable(this) { ID = 5, Name = "Report.eCTD.SortBy", Type = DataType.SingleSelect, DefaultValue = "Application" };
            vars.Add(var);

            // Defaults to the logged-in user's name, and to null when no user is logged in.
            var = new ReportVariable(this) { ID = 6, Name = "Report.eCTD.SearchBy", Type = DataType.MultipleSelect, Description = "Report.eCTD.SearchBy", DefaultValue = ServiceHelper.LoginService.User?.Name };
            vars.Add(var);

            foreach (ReportVariable v in vars)
            {
                v.Name = ResourceManager.GetString(v.Name);
                if (v.Description != null)
                {
                    v.Description = ResourceManager.GetString(v.Description);
                }
            }

            return vars;
        }

        /// <summary>
        /// Returns the selectable values for each variable ID and falls back to the base class for
        /// any other ID.
        /// </summary>
        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            switch (var.ID)
            {
                case 1:
                    return GetApplicationList("[ALL]");
                case 2:
                    return GetSubmissionList(Convert.ToString(dataRequest.GetCriteriaValueById(1)), "[ALL]");
                case 3:
                    return GetCustomStatus("Comment Type");
                case 4:
                    return GetCustomStatus("Comment Status");
                case 5:
                    // These strings become _sortBy, so each one must be a column of the table
                    // returned by the repository.
                    return new string[] { "Application", "Sequence", "Comment Type", "Comment Status" };
                case 6:
                    return ReportUtility.GetUserList(this);
            }

            return base.GetDataListForVariable(dataRequest, var);
        }

        public override ReportDataSource GetData(DataRequest dataRequest)
        {
            try
            {
                long commentTypeID = 0;
                long commentStatusID = 0;
                // Indexes follow the order in GetVariables: 0 application, 1 sequence, 2 type, 3
                // status, 4 sort, 5 search by.
                string app = dataRequest.CriteriaValues[0].Value.ToString();
                string seq = dataRequest.CriteriaValues[1].Value.ToString();
                _sortBy = dataRequest.CriteriaValues[4].Value.ToString();
                string searchBy = dataRequest.CriteriaValues[5].Value.ToString();

                // Type and status are not checked here. A value of "[ALL]" leaves their keys at 0.
                if (string.IsNullOrEmpty(app) || string.IsNullOrEmpty(seq) || string.IsNullOrEmpty(searchBy))
                {
                    throw new CustomException(ResourceManager.GetString("Report.ISM.PropertyValueIsNotValid"));
                }

                string commentType = dataRequest.CriteriaValues[2].Value.ToString();
                // "[ALL]" keeps the key at 0. A name that does not resolve gives -1 from
                // GetCustomStatusKey.
                if (commentType != "[ALL]")
                {
                    commentTypeID = GetCustomStatusKey(commentType, "Comment Type");
                }

                string commentStatus = dataRequest.CriteriaValues[3].Value.ToString();
                if (commentStatus != "[ALL]")
                {
                    commentStatusID = GetCustomStatusKey(commentStatus, "Comment Status");
                }
                DataTable dtReport = DBCommentRepository.GetCommentsTrackingReport(app, seq, commentTypeID, commentStatusID, searchBy);

                // FormatCom builds the DataSet, GetReportDataSource turns it into report rows, and
                // ApplyDataRequestOption then applies the request options to the result.
                return ReportUtility.ApplyDataRequestOption(GetReportDataSource(FormatCom(dtReport, dataRequest.UseDefaultSort())), dataRequest);
            }
            catch (FaultException fex)
            {
                // If the fault carries a CustomErrorDetail, its text is logged and returned.
                // Otherwise the exception message is returned without logging.
                var fault = fex.CreateMessageFault();

                if (fault.HasDetail)
                {
                    CustomErrorDetail inner = GetCustomErrorDetail(fault);

                    if (inner != null)
                    {
                        Log.Error(inner.ErrorDetails, fex);

                        return new ReportDataSource() { ErrorMessage = inner.ErrorDetails };
                    }
                }

                return new ReportDataSource() { ErrorMessage = fex.Message };
            }
            catch (CustomException cex)
            {
                Log.Error(cex.Message, cex);
                return new ReportDataSource() { ErrorMessage = cex.Message };
            }
            catch (Exception ex)
            {
                // ApiLogHelper supplies the message for any other exception.
                string finalMessage = new ApiLogHelper().HandleMessageException(ex);
                return new ReportDataSource() { ErrorMessage = finalMessage };
            }
        }

        /// <summary>
        /// Passes the StatusName of every status of the given type to ReportUtility.StringList. The
        /// cast throws if the service returns a different collection type.
        /// </summary>
        private IEnumerable GetCustomStatus(string status)
        {
            CustomStatusCollection customStatusList = (CustomStatusCollection)customStatus.GetCustomStatusCollection(status);

            return ReportUtility.StringList(true, customStatusList.OfType<CustomStatus>().Select(x => x.DataModel.StatusName));
        }

        /// <summary>
        /// Returns -1 when no status matches the name and type, which keeps it distinct from the 0
        /// that GetData uses for "[ALL]".
        /// </summary>
        private long GetCustomStatusKey(string customstatus, string statustype)
        {
            ICustomStatus cus = customStatus.GetCustomStatus(customstatus, statustype);
            if (cus == null)
                return -1;
            return cus.ID;
        }

        /// <summary>
        /// Returns null when the repository table has no columns. Otherwise it returns a DataSet
        /// where table 0 holds top-level comments and table 1 holds each comment and its replies.
        /// </summary>
        private DataSet FormatCom(DataTable dtReport, bool useDefaultSort)
        {
            if (dtReport.Columns.Count == 0)
                return null;

            DataTable dtCustomDT = GetCustomTable();

            var user = ServiceHelper.LoginService.User;
            string userTimeZone = UserService.Value.GetCurrentTimeZoneUser(user);

            foreach (DataRow dr in dtReport.Rows)
            {
                // Pads the sequence to four digits, for example "7" becomes "0007". int.Parse
                // throws on a value that is not numeric.
                dr["Sequence"] = int.Parse(dr["Sequence"].ToString()).ToString("0000");
                // Rebuilds the value with Local kind and unchanged ticks so the time zone
                // conversion treats it as local time. The result is then stored as text in
                // year-month name-day 24-hour format.
                DateTime dt = new DateTime(Convert.ToDateTime(dr["Creation Date"]).Ticks, DateTimeKind.Local);
                dr["Creation Date"] = DateTimeHelper.ConvertDateTimeToUserTimeZone(dt, userTimeZone).ToString("yyyy-MMM-dd HH:mm:ss");
            }

            // Top-level comments are the rows whose ParentKey is 0, sorted by the chosen column.
            DataRow[] drsp = dtReport.Select("ParentKey=0", _sortBy);
            foreach (DataRow dr in drsp)
            {
                // Finds the direct replies of this comment. Select returns an array, so removing
                // rows from dtReport inside the inner loop does not disturb it.
                DataRow[] chlidList = dtReport.Select(string.Format("ParentKey='{0}'", dr["ID"].ToString()), _sortBy);

                // The top-level comment itself becomes the first child row, so each detail list
                // starts with the original comment and then its replies.
                DataRow newRow = dtCustomDT.NewRow();
                newRow["ID"] = dr["ID"].ToString();
                newRow["Author"] = dr["Author"].ToString();
                newRow["Date"] = dr["Creation Date"].ToString();
                newRow["Type"] = dr["Comment Type"].ToString();
                newRow["Status"] = dr["Comment Status"].ToString();
                newRow["Note"] = dr["Description"].ToString();
                dtCustomDT.Rows.Add(newRow);

                foreach (DataRow drchild in chlidList)
                {
                    DataRow newRow2 = dtCustomDT.NewRow();
                    // Each reply takes the parent's ID rather than its own, so the relation and
                    // the ID match in GetReportDataSource group it under the top-level comment.
                    newRow2["ID"] = dr["ID"].ToString();
                    newRow2["Author"] = drchild["Author"].ToString();
                    newRow2["Date"] = drchild["Creation Date"].ToString();
                    newRow2["Type"] = drchild["Comment Type"].ToString();
                    newRow2["Status"] = drchild["Comment Status"].ToString();
                    newRow2["Note"] = drchild["Description"].ToString();
                    dtCustomDT.Rows.Add(newRow2);

                    // Removing the reply keeps it out of the master table built below. Rows whose
                    // ParentKey points to another reply are never matched above and stay in
                    // dtReport.
                    dtReport.Rows.Remove(drchild);
                }
            }

            // Clone copies only the schema. Importing rows through the sorted DefaultView puts
            // them into dtRes in _sortBy order.
            dtReport.DefaultView.Sort = _sortBy;
            DataTable dtRes = dtReport.Clone();
            dtRes.TableName = dtReport.TableName;

            foreach (DataRowView row in dtReport.DefaultView)
            {
                dtRes.ImportRow(row.Row);
            }

            // Drops the columns that the detail rows already carry. Remove throws if any of these
            // columns is missing from the repository table.
            dtRes.Columns.Remove("IsDeleted");
            dtRes.Columns.Remove("Author");
            dtRes.Columns.Remove("Creation Date");
            dtRes.Columns.Remove("Comment Type");
            dtRes.Columns.Remove("Comment Status");
            dtRes.Columns.Remove("ParentKey");
            dtRes.Columns.Remove("AccessType");
            dtRes.Columns.Remove("Description");

            // The master table is merged first, so it becomes Tables[0], and ChildTable becomes
            // Tables[1].
            DataSet ds = new DataSet();
            ds.Merge(dtRes);
            ds.Merge(dtCustomDT);

            // Passing true creates a unique constraint on the master ID and a foreign key on the
            // child ID. Adding the relation fails if two master rows share an ID.
            var dataRe = new DataRelation("Description", ds.Tables[0].Columns["ID"], ds.Tables[1].Columns["ID"], true);
            ds.Relations.Add(dataRe);

            return ds;
        }

        /// <summary>
        /// Defines the detail table. Columns created without a type hold strings.
        /// </summary>
        private DataTable GetCustomTable()
        {
            DataTable cusDataTable = new DataTable("ChildTable");

            DataColumn cusDataColumn = new DataColumn("ID");
            cusDataTable.Columns.Add(cusDataColumn);
            cusDataColumn = new DataColumn("Author");
            cusDataTable.Columns.Add(cusDataColumn);
            cusDataColumn = new DataColumn("Date");
            cusDataTable.Columns.Add(cusDataColumn);
            cusDataColumn = new DataColumn("Type");
            cusDataTable.Columns.Add(cusDataColumn);
            cusDataColumn = new DataColumn("Status");
            cusDataTable.Columns.Add(cusDataColumn);
            cusDataColumn = new DataColumn("Note");
            cusDataTable.Columns.Add(cusDataColumn);

            return cusDataTable;
        }

        /// <summary>
        /// Builds the master and detail column definitions, translates their titles, and wraps the
        /// DataSet rows as anonymous objects with the matching field names.
        /// </summary>
        private ReportDataSource GetReportDataSource(DataSet ds)
        {
            ReportDataSource reportds = new ReportDataSource()
            {
                Columns = new ReportColumn[]
                {
                    new ReportColumn() { Field = "application", Title = "Report.eCTD.Application" },
                    new ReportColumn() { Field = "sequence", Title = "Report.eCTD.Sequence" },
                    new ReportColumn() { Field = "objectName", Title = "Report.eCTD.ObjectName" },
                    new ReportColumn() { Field = "subject", Title = "Report.eCTD.Subject" }
                },
                Detail = new ReportDetailDataSource
                {
                    Columns = new ReportColumn[]
                    {
                        new ReportColumn() { Field = "author", Title = "Report.eCTD.Author" },
                        new ReportColumn() { Field = "date", Title = "Report.eCTD.Date", Type = "date" },
                        new ReportColumn() { Field = "type", Title = "Report.eCTD.Type" },
                        new ReportColumn() { Field = "status", Title = "Report.eCTD.Status" },
                        new ReportColumn() { Field = "note", Title = "Report.eCTD.Note" }
                    }
                }
            };

            // Titles start out as resource keys and are replaced with their translated text.
            foreach (ReportColumn col in reportds.Columns)
            {
                col.Title = ResourceManager.GetString(col.Title);
            }

            foreach (ReportColumn col in reportds.Detail.Columns)
            {
                col.Title = ResourceManager.GetString(col.Title);
            }
            // The records query for each row is deferred. Each time it is enumerated, it scans
            // every child row and compares IDs as strings.
            var tt = (from row in ds.Tables[0].DefaultView.OfType<DataRowView>()
                      select new
                      {
                          application = row["Application"],
                          sequence = row["Sequence"],
                          objectName = row["Object Name"],
                          subject = row["Subject"],
                          records = from x in ds.Tables[1].DefaultView.OfType<DataRowView>()
                                    where x["ID"].ToString() == row["ID"].ToString()
                                    select new { author = x["Author"], date = x["Date"], type = x["Type"], status = x["Status"], note = x["Note"] }
                      });

            reportds.Data = tt;

            // Count enumerates the query and counts only master rows, not the nested records.
            reportds.Total = reportds.Data.Count();

            return reportds;
        }
    }
}
