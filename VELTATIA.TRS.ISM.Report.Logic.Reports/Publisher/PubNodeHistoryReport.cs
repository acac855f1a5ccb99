using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Unity;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.Publisher
{
    /// <summary>
    /// Publication node history report: filters by action, publication, volume, user and inclusive
    /// day range, and builds action text from resource templates.
    /// </summary>
    public class PubNodeHistoryReport : AbstractPublisherReport
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IDBNodeHistoryRepository _dbNodeHistoryRepository;
        [Dependency]
        public Func<IDBNodeHistoryRepository> GetDBNodeHistoryRepository { get; set; }

        /// <summary>
        /// Resolved lazily from the injected factory and cached; without a factory the property is
        /// null and GetData fails into the general catch.
        /// </summary>
        protected IDBNodeHistoryRepository DBNodeHistoryRepository => _dbNodeHistoryRepository ?? (_dbNodeHistoryRepository = GetDBNodeHistoryRepository?.Invoke());

        public PubNodeHistoryReport() 
        {
        }

        public override string Category => "History";

        public override string Product => "Publisher";

        public override string Name => ResourceManager.GetString("Report.ISM.PublisherNodeHistory");

        public override string Description => ResourceManager.GetString("Report.Publisher.PubNodeHistory.Description");

        /// <summary>
        /// Must stay unique among reports; the audit trail report uses -1011.
        /// </summary>
        public override long ID => -1014;

        public override IList<ReportVariable> GetVariables()
        {
            var res = new List<ReportVariable>();
            // The order of this list sets the criteria positions GetData reads: action 0,
            // publication 1, volume 2, user 3, start 4, end 5.
            var var = new ReportVariable(this)
            {
                ID = 1,
                Name = "Report.eCTD.Action",
                Type = DataType.MultiSelect,
                Description = "Report.eCTD.Action",
                DefaultValue = "[ALL]"
            };
            res.Add(var);

            var = new ReportVariable(this)
            {
                ID = 2,
                Name = "Report.Pub.Publication",
                Type = DataType.Combo,
                Description = "Report.Pub.Publication",
                DefaultValue = "[ALL]"
            };
            res.Add(var);

            // The volume list depends on the chosen publication, so it is rebuilt when Publication
            // changes.
            var = new ReportVariable(this)
            {
                ID = 3,
                Name = "Report.Pub.Volume",
                Type = DataType.Combo,
                Description = "Report.Pub.Volume",
                DefaultValue = "[ALL]",
                DependableColumns = new[] { "Publication" }
            };
            res.Add(var);

            var = new ReportVariable(this)
            {
                ID = 4,
                Name = "Report.eCTD.ActionBy",
                Type = DataType.Combo,
                Description = "Report.eCTD.ActionBy",
                DefaultValue = ServiceHelper.LoginService.User?.Name
            };
            res.Add(var);

            var = new ReportVariable(this)
            {
                ID = 5,
                Name = "Report.eCTD.StartDate",
                Type = DataType.Date,
                Description = "Report.eCTD.StartDate",
                DefaultValue = DateTime.Now,
            };
            res.Add(var);

            var = new ReportVariable(this)
            {
                ID = 6,
                Name = "Report.eCTD.EndDate",
                Type = DataType.Date,
                Description = "Report.eCTD.EndDate",
                DefaultValue = DateTime.Now,
            };
            res.Add(var);

            //localize every name and description of variable
            foreach (var reportVariable in res)
            {
                reportVariable.Name = ResourceManager.GetString(reportVariable.Name);
                if (reportVariable.Description != null)
                {
                    reportVariable.Description = ResourceManager.GetString(reportVariable.Description);
                }
            }

            return res;
        }

        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            switch (var.ID)
            {
                case 1:
                    return GetActionCodesString();
                case 2:
                    return GetPublicationList();
                case 3:
                    // Criterion ID 2 is the publication; a null value turns into an empty string
                    // via Convert.ToString.
                    return GetVolumeList(Convert.ToString(dataRequest.GetCriteriaValueById(2)));
                case 4:
                    return ReportUtility.GetUserList(this);
            }
            return base.GetDataListForVariable(dataRequest, var);
        }

        public override ReportDataSource GetData(DataRequest dataRequest)
        {
            try
            {
                var actionString = dataRequest.CriteriaValues[0].Value.ToString();
                var actionCode = ReportUtility.GetActionCode(actionString);

                // Publication and volume go to the repository as given, including the [ALL]
                // default.
                var publication = dataRequest.CriteriaValues[1].Value.ToString();
                var volume = dataRequest.CriteriaValues[2].Value.ToString();

                var actionByDomainUserName = dataRequest.CriteriaValues[3].Value.ToString();

                DateTime startDate;
                DateTime endDate;
                // Both dates are required; a missing or unparsable value in either gives the same
                // invalid-property message.
                if (dataRequest.CriteriaValues[4].Value == null ||
                    !DateTime.TryParse(dataRequest.CriteriaValues[4].Value.ToString(), out startDate) ||
                    dataRequest.CriteriaValues[5].Value == null ||
                    !DateTime.TryParse(dataRequest.CriteriaValues[5].Value.ToString(), out endDate))
                {
                    throw new CustomException(ResourceManager.GetString("Report.ISM.PropertyValueIsNotValid"));
                }

                // The range is widened to whole days, so equal dates cover that full day.
                startDate = ReportUtility.GetStartOfDay(startDate);
                endDate = ReportUtility.GetEndOfDay(endDate);

                if (!ReportUtility.IsValidDate(startDate, endDate))
                    throw new CustomException(ResourceManager.GetString("Report.ISM.EndDateShouldBeLaterThanStartDate"));

                var report = DBNodeHistoryRepository.GetNodeHistoryForReport(
                    actionCode,
                    publication,
                    volume,
                    actionByDomainUserName,
                    startDate,
                    endDate
                );

                // Formatting and default sort run before request options, so paging sees the final
                // order.
                return ReportUtility.ApplyDataRequestOption(GetReportDataSource(Format(report, dataRequest.UseDefaultSort())), dataRequest);
            }
            catch (FaultException fe)
            {
                // A fault carrying a CustomErrorDetail shows that detail; otherwise the fault's
                // own message is used.
                MessageFault mf = fe.CreateMessageFault();
                if (mf.HasDetail)
                {
                    CustomErrorDetail fault = GetCustomErrorDetail(mf);
                    if (fault != null)
                    {
                        Log.Error(fault.ErrorDetails, fe);
                        return new ReportDataSource { ErrorMessage = fault.ErrorDetails };
                    }

                }

                return new ReportDataSource { ErrorMessage = fe.Message };
            }
            catch (CustomException ce)
            {
                Log.Error(ce.Message, ce);
                return new ReportDataSource { ErrorMessage = ce.Message };
            }
            catch (Exception ex)
            {
                var message = new Common.Core.Logic.Helper.ApiLogHelper().HandleMessageException(ex);
                return new ReportDataSource { ErrorMessage = message };
            }
        }

        private IEnumerable GetActionCodesString()
        {
            // The leading argument is passed as true, and keys are sorted alphabetically, not by
            // code value.
            return ReportUtility.StringList(true, new ActionCodeHelper().GetPubNodeActionCodes().Select(x => x.Key).OrderBy(x => x));
        }

        private DataTable Format(DataTable dtReport, bool useDefaultSort)
        {
            // A table with no columns yields null, and GetReportDataSource then dereferences that
            // null, which ends in the general catch.
            if (dtReport.Columns.Count == 0)
                return null;

            var resSvc = ServiceHelper.ResourceService;

            string res;
            foreach (DataRow dr in dtReport.Rows)
            {
                // Stores the volume as text, so a DBNull becomes an empty string.
                dr["Volume"] = dr["Volume"].ToString();

                try
                {
                    // A missing template becomes inline error text so one bad row does not fail
                    // the report.
                    res = resSvc.GetString(dr["StringResourceId"].ToString());
                }
                catch (Exception ex)
                {
                    res = "ERROR RETRIEVING RESOURCE: " + dr["StringResourceId"].ToString();
                    Log.Error(ex.Message, ex);
                }
                // Placeholders {0} to {5} map to Param0 to Param5; a malformed template throws
                // FormatException outside the try and fails the report into the general catch.
                dr["Action"] = string.Format(res,
                    dr["Param0"].ToString(),
                    dr["Param1"].ToString(),
                    dr["Param2"].ToString(),
                    dr["Param3"].ToString(),
                    dr["Param4"].ToString(),
                    dr["Param5"].ToString()
                );
            }

            if (useDefaultSort)
            {
                // The newest first unless ApplicationNodeHistoryReportSort gives a DataView sort
                // expression.
                dtReport.DefaultView.Sort = "[Action Date DateTime] Desc";
                string reportSort = ConfigurationManager.AppSettings.Get("ApplicationNodeHistoryReportSort");
                if (!StringHelper.IsNullOrEmpty(reportSort, true)) dtReport.DefaultView.Sort = reportSort;
            }
            return dtReport;
        }

        private ReportDataSource GetReportDataSource(DataTable dtReport)
        {
            if (dtReport.Columns.Count == 0)
                return null;

            var dataSource = new ReportDataSource
            {
                Columns = new ReportColumn[]
                {
                    new ReportColumn { Field = "actionDate", Title = ResourceManager.GetString("Report.eCTD.ActionDate"), Type="date" },
                    new ReportColumn { Field = "action", Title = ResourceManager.GetString("Report.eCTD.Action") },
                    new ReportColumn { Field = "actionBy", Title = ResourceManager.GetString("Report.eCTD.ActionBy") },
                    new ReportColumn { Field = "publication", Title = ResourceManager.GetString("Report.Pub.Publication") },
                    new ReportColumn { Field = "volume", Title = ResourceManager.GetString("Report.Pub.Volume") }
                }
            };

            // Data is read from the sorted DefaultView; unlike the audit trail report no row
            // filter is set, so every row is shown.
            dataSource.Data = dtReport.DefaultView.OfType<DataRowView>().Select(row => new
            {
                actionDate = row["Action Date DateTime"],
                action = row["Action"],
                actionBy = row["Action By"],
                publication = row["Publication"],
                volume = row["Volume"]
            });
            // Enumerating the view here sets the total before request options are applied.
            dataSource.Total = dataSource.Data.Count();

            return dataSource;
        }
    }

}
