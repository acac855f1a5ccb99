using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;
using VELTATIA.TRS.Common.Configuration;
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
    /// Publisher audit-trail report: filters by action, user and inclusive day range, turns each
    /// row's resource template into action text and hides review audits not raised by the
    /// publisher.
    /// </summary>
    public class PubAuditTrail : AbstractPublisherReport
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IDBPubVAuditTrailRepository _dbPubVAuditTrailRepository;
        [Dependency]
        public Func<IDBPubVAuditTrailRepository> GetDBPubVAuditTrailRepository { get; set; }

        /// <summary>
        /// The repository is resolved on first use and cached; if no factory was injected this
        /// stays null and GetData fails into the general catch.
        /// </summary>
        public IDBPubVAuditTrailRepository DBPubVAuditTrailRepository => _dbPubVAuditTrailRepository ?? (_dbPubVAuditTrailRepository = GetDBPubVAuditTrailRepository?.Invoke());

        public PubAuditTrail() 
        {
        }

        public override string Category => "History";

        public override string Product => "Publisher";

        public override string Name => ResourceManager.GetString("Report.ISM.PublisherAuditTrail");

        public override string Description => ResourceManager.GetString("Report.Publisher.PubAuditTrail.Description");

        /// <summary>
        /// Report IDs are negative and must stay unique across reports; the node history report
        /// uses -1014.
        /// </summary>
        public override long ID => -1011;

        public override IList<ReportVariable> GetVariables()
        {
            var res = new List<ReportVariable>();
            var var = new ReportVariable(this)
            {
                ID = 1,
                Name = "Report.eCTD.Action",
                Type = DataType.MultiSelect,
                Description = "Report.eCTD.Action",
                DefaultValue = "[ALL]"
            };
            // Variable IDs double as positions in CriteriaValues, so ID 1 is read as
            // CriteriaValues[0] in GetData; reordering these breaks the lookups there.
            res.Add(var);

            var = new ReportVariable(this)
            {
                ID = 2,
                Name = "Report.eCTD.ActionBy",
                Type = DataType.Combo,
                Description = "Report.eCTD.ActionBy",
                DefaultValue = ServiceHelper.LoginService.User?.Name
            };
            res.Add(var);

            var = new ReportVariable(this)
            {
                ID = 3,
                Name = "Report.eCTD.StartDate",
                Type = DataType.Date,
                Description = "Report.eCTD.StartDate",
            };
            res.Add(var);

            var = new ReportVariable(this)
            {
                ID = 4,
                Name = "Report.eCTD.EndDate",
                Type = DataType.Date,
                Description = "Report.eCTD.EndDate",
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
                    return PopulateActionCodes();
                case 2:
                    return ReportUtility.GetUserList(this);
            }
            return base.GetDataListForVariable(dataRequest, var);
        }

        public override ReportDataSource GetData(DataRequest dataRequest)
        {
            try
            {
                // A null criterion value throws here and reaches the general catch, not the
                // invalid-property message.
                var actionString = dataRequest.CriteriaValues[0].Value.ToString();
                var actionCode = ReportUtility.GetActionCode(actionString);

                var actionByDomainUserName = dataRequest.CriteriaValues[1].Value.ToString();

                DateTime startDate;
                DateTime endDate;
                // Both dates are required; a missing or unparsable date gives one message for
                // either field.
                if (dataRequest.CriteriaValues[2].Value == null ||
                    !DateTime.TryParse(dataRequest.CriteriaValues[2].Value.ToString(), out startDate) ||
                    dataRequest.CriteriaValues[3].Value == null ||
                    !DateTime.TryParse(dataRequest.CriteriaValues[3].Value.ToString(), out endDate))
                {
                    throw new CustomException(ResourceManager.GetString("Report.ISM.PropertyValueIsNotValid"));
                }

                // Widening to whole days makes the range inclusive, so the same start and end date
                // covers that full day.
                startDate = ReportUtility.GetStartOfDay(startDate);
                endDate = ReportUtility.GetEndOfDay(endDate);
                
                if (!ReportUtility.IsValidDate(startDate, endDate))
                    throw new CustomException(ResourceManager.GetString("Report.ISM.EndDateShouldBeLaterThanStartDate"));

                var report = DBPubVAuditTrailRepository.GetPubVAuditTrailForReport(actionCode, actionByDomainUserName, startDate, endDate);

                // Format runs before paging and request options so filtering and sorting apply to
                // the whole result.
                return ReportUtility.ApplyDataRequestOption(GetReportDataSource(Format(report, dataRequest.UseDefaultSort())), dataRequest);
            }
            catch (FaultException fe)
            {
                // Service faults may carry a CustomErrorDetail; its text is preferred over the
                // generic fault message.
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

        /// <summary>
        /// The [ALL] entry is first, then every publisher code, then only the ISM codes the user's
        /// role allows.
        /// </summary>
        private IEnumerable PopulateActionCodes()
        {
            var ach = new ActionCodeHelper();
            var lActionCodeString = new List<string>();
            //add [ALL] first so that the combo does not default to the first value
            lActionCodeString.Add("[ALL]");

            //populate all the publisher action codes
            foreach (var item in ach.GetPubActionCodes())
            {
                lActionCodeString.Add(item.Key.ToString());
            }

            //populate only the action codes that the user's role has permission for
            foreach (var item in ach.GetISMActionCodes())
            {
                // Item values are converted to int, so a value that is not numeric throws here.
                if (ReportUtility.UserActionCode.Contains(Convert.ToInt32(item.Value)))
                {
                    lActionCodeString.Add(item.Key.ToString());
                }
            }

            return lActionCodeString;
        }

        private DataTable Format(DataTable dtReport, bool useDefaultSort)
        {
            // A table with no columns yields null, and GetReportDataSource then dereferences that
            // null, which ends in the general catch.
            if (dtReport.Columns.Count == 0)
                return null;

            var resSvc = ServiceHelper.ResourceService;

            string res;

            //Temporary: product publication review audits are shown for the publisher only
            var auditTrailCode1ProdPubApproved = Convert.ToInt32(AuditTrailCode.Pub_ProdPubApproved).ToString();
            var auditTrailCode2ProdPubNeedsRedo = Convert.ToInt32(AuditTrailCode.Pub_ProdPubNeedsRedo).ToString();
            var auditTrailCode3ProdPubRejected = Convert.ToInt32(AuditTrailCode.Pub_ProdPubRejected).ToString();

            foreach (DataRow dr in dtReport.Rows)
            {
                var audittrailcode = dr["Action"].ToString();
                if (audittrailcode == auditTrailCode1ProdPubApproved ||
                    audittrailcode == auditTrailCode2ProdPubNeedsRedo ||
                    audittrailcode == auditTrailCode3ProdPubRejected)
                {
                    var app = dr["Param1"].ToString();
                    //hide these audits unless they come from the publisher
                    if (!string.Equals(app, "VELVOVOPublisher", StringComparison.InvariantCulture) && !string.Equals(app, "Publisher", StringComparison.InvariantCulture))
                    {
                        // A null Action marks the row hidden; the row filter below drops it, so
                        // Action must not be refilled for it.
                        dr["Action"] = DBNull.Value;
                        continue;
                    }
                }

                if (dr["Volume"].ToString() != "N/A") dr["Volume"] = dr["Volume"].ToString();
                try
                {
                    // Templates use positional placeholders {0} to {5} filled from Param0 to
                    // Param5; a missing resource is shown inline instead of failing the report.
                    res = resSvc.GetString(dr["StringResourceId"].ToString());
                }
                catch (Exception ex)
                {
                    Log.Error("ERROR RETRIEVING RESOURCE: " + dr["StringResourceId"].ToString(), ex);
                    res = "ERROR RETRIEVING RESOURCE: " + dr["StringResourceId"].ToString();
                }
                // A template with a brace pattern string.Format cannot parse throws
                // FormatException, which is not caught here and ends the whole report in the
                // general catch.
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
                // The newest entries come first unless the AuditTrailReportSort setting names
                // another sort expression, which must use DataView sort syntax.
                dtReport.DefaultView.Sort = "[Action Date DateTime] Desc";
                string reportSort = ConfigurationManager.AppSettings.Get("AuditTrailReportSort");
                if (!StringHelper.IsNullOrEmpty(reportSort, true)) dtReport.DefaultView.Sort = reportSort;
            }

            // Set after the loop so rows hidden above are left out of the view, its count and the
            // grid.
            dtReport.DefaultView.RowFilter = "Action is not null";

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

            // Rows are read from DefaultView, so the sort and row filter set in Format are
            // applied; field names must match the column Field values.
            dataSource.Data = dtReport.DefaultView.OfType<DataRowView>().Select(row => new
            {
                actionDate = row["Action Date DateTime"],
                action = row["Action"],
                actionBy = row["Action By"],
                publication = row["Publication"],
                volume = row["Volume"]
            });
            // Total counts the filtered view, not the raw table, so hidden audits are not counted.
            dataSource.Total = dataSource.Data.Count();

            return dataSource;
        }
    }
}
