/*
 * Builds an eCTD tracking report that lists each sequence with its application, zero-padded
 * sequence number, status name and creation date. GetVariables defines three filters: application,
 * a sequence filter that depends on the application, and status. GetDataListForVariable supplies
 * each filter's choices, and GetData reads the chosen values by position. GetData queries the
 * submission repository, then FormatSS rewrites values and deletes rows the user may not view, and
 * GetReportDataSource projects the table's default view into four columns. The repository and
 * status service come from injected factories on first use and are cached. GetData sets
 * IsAllApplications before FormatSS reads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.eCTD
{
    public class SequenceStatus : AbstractEctdReport
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private IDBSubmissionRepository _dbSubmissionRepository;
        private ICustomStatus _customStatus;

        [Dependency]
        public Func<IDBSubmissionRepository> GetDBSubmissionRepository { get; set; }

        /// <summary>
        /// Calls the injected factory once, on first access, and reuses the result afterwards; it
        /// stays null for as long as no factory has been injected.
        /// </summary>
        protected IDBSubmissionRepository SubmissionRepository
        {
            get
            {
                if (_dbSubmissionRepository == null && GetDBSubmissionRepository != null)
                {
                    _dbSubmissionRepository = GetDBSubmissionRepository();
                }

                return _dbSubmissionRepository;
            }
        }

        [Dependency]
        public Func<ICustomStatus> GetCustomStatusService { get; set; }

        /// <summary>
        /// Lazily created and cached the same way as SubmissionRepository; GetDataListForVariable,
        /// GetSequenceStatusKey and FormatSS all go through it.
        /// </summary>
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

        public override string Category => "Tracking";

        public override string Product => "eCTDXPress";

        public override string Name => ResourceManager.GetString("Report.eCTD.SequenceStatus");

        public override string Description => ResourceManager.GetString("Report.eCTD.DetailsOfSpecificStatusToEachSubmissionIneCTDXPress");

        public override long ID
        {
            get
            {
                return -1007L;
            }
        }

        public override IList<ReportVariable> GetVariables()
        {
            var reportVars = new List<ReportVariable>();

            // The IDs 1, 2 and 3 are the cases GetDataListForVariable switches on. GetData reads
            // CriteriaValues at indexes 0, 1 and 2, so it relies on this same order.
            ReportVariable variable = new ReportVariable(this)
            {
                ID = 1L,
                Name = "Report.eCTD.Application",
                Type = DataType.ComboBox,
                Description = "Report.eCTD.Application",
                DefaultValue = "[ALL]",
            };
            reportVars.Add(variable);

            // DependableColumns ties the sequence choices to the application; case 2 of
            // GetDataListForVariable reads criterion 1 to filter them.
            variable = new ReportVariable(this)
            {
                ID = 2L,
                Name = "Report.eCTD.Sequence",
                Type = DataType.ComboBox,
                Description = "Report.eCTD.Sequence",
                DefaultValue = "[ALL]",
                DependableColumns = new string[] { "Application" }
            };
            reportVars.Add(variable);

            variable = new ReportVariable(this)
            {
                ID = 3L,
                Name = "Report.eCTD.Status",
                Type = DataType.MultiCheckbox,
                Description = "Report.eCTD.Status",
                DefaultValue = "[ALL]",
            };
            reportVars.Add(variable);

            //Resource
            foreach (var item in reportVars)
            {
                // Name and Description hold resource keys up to this point and are replaced here
                // by localized text.
                item.Name = ResourceManager.GetString(item.Name);
                if (item.Description != null)
                    item.Description = ResourceManager.GetString(item.Description);
            }

            return reportVars;
        }        

        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            switch (var.ID)
            {
                case 1L:
                    // Passes the same "[ALL]" token that the variables use as their default.
                    var Apps = GetApplicationList("[ALL]");
                    return Apps;
                case 2L:
                    // Convert.ToString turns a null criterion into an empty string instead of
                    // throwing.
                    var applicationKey = Convert.ToString(dataRequest.GetCriteriaValueById(1L));
                    var Seqs = GetSubmissionNotDeleteList(applicationKey, "[ALL]");
                    return Seqs;
                case 3L:
                    // Choices are the status names from the "Submission Status" collection; OfType
                    // skips any entries that are not CustomStatus.
                    return ReportUtility.StringList(true, customStatus.GetCustomStatusCollection("Submission Status")
                                                                        .OfType<CustomStatus>()
                                                                        .Select(x => x.DataModel.StatusName));
            }
            return base.GetDataListForVariable(dataRequest, var);
        }

        public override ReportDataSource GetData(DataRequest dataRequest)
        {
            try
            {
                // Expects the criteria in variable order. A null Value throws here and is handled
                // by the general catch below.
                string appKey = dataRequest.CriteriaValues[0].Value.ToString();
                string subKey = dataRequest.CriteriaValues[1].Value.ToString();
                string stat = dataRequest.CriteriaValues[2].Value.ToString();

                // An empty application or sequence raises a CustomException, which the catch below
                // turns into an ErrorMessage instead of letting it propagate.
                if (string.IsNullOrEmpty(appKey) || string.IsNullOrEmpty(subKey))
                {
                    throw new CustomException(this.ResourceManager.GetString("Report.ISM.PropertyValueIsNotValid"));
                }

                // A key of 0 stands for "[ALL]". A status name that is not found becomes -1
                // through GetSequenceStatusKey, so "all" and "unknown" reach the repository as
                // different keys.
                long statusKey = 0;
                if (stat != "[ALL]")
                {
                    statusKey = GetSequenceStatusKey(stat);
                }

                DataTable dtReport = SubmissionRepository.GetSequenceStatusForReport(appKey, subKey, statusKey);
                // Must be set before FormatSS runs, because FormatSS picks its permission check
                // from this flag.
                IsAllApplications = appKey == "[ALL]";

                // Formatting and row filtering happen first, then the column projection, then the
                // request's own options are applied to the result.
                return ReportUtility.ApplyDataRequestOption(GetReportDataSource(FormatSS(dtReport, dataRequest.UseDefaultSort())), dataRequest);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                // When the fault carries a CustomErrorDetail, its text is logged and returned;
                // otherwise the plain exception message is returned without logging.
                System.ServiceModel.Channels.MessageFault fault = ex.CreateMessageFault();
                if (fault.HasDetail)
                {
                    var customErrorDetail = fault.GetDetail<VELTATIA.TRS.WCF.DB.Objects.CustomErrorDetail>();
                    if (customErrorDetail != null)
                    {
                        Log.Error(customErrorDetail.ErrorDetails, ex);
                        return new ReportDataSource { ErrorMessage = customErrorDetail.ErrorDetails };
                    }
                }
                return new ReportDataSource { ErrorMessage = ex.Message };
            }
            catch (CustomException ex)
            {
                Log.Error(ex.Message, ex);
                return new ReportDataSource { ErrorMessage = ex.Message };
            }
            catch (Exception ex)
            {
                // Any other exception is handed to the helper, and its message is returned inside
                // the data source rather than rethrown.
                var message = new ApiLogHelper().HandleMessageException(ex);
                return new ReportDataSource { ErrorMessage = message };
            }
        }

        private long GetSequenceStatusKey(string status)
        {
            ICustomStatus stObj = customStatus.GetCustomStatus(status, "Submission Status");
            // Returns -1 when no status with that name exists in the "Submission Status" group.
            return stObj == null ? -1 : stObj.ID;
        }

        private DataTable FormatSS(DataTable dtReport, bool useDefaultSort)
        {
            // Caches the view permission per submission key so HasPrivilege runs once per
            // submission; it is only filled in the single-application branch.
            var ht = new Dictionary<long, bool>();
            var cStatusCollection = (CustomStatusCollection)customStatus.GetCustomStatusCollection("Submission Status");

            foreach (DataRow row in dtReport.Rows)
            {
                // Pads the number to four digits, so 7 becomes "0007"; a non-numeric value makes
                // Convert.ToInt32 throw.
                row["Sequence"] = Convert.ToInt32(row["Sequence"]).ToString("0000");

                // An empty or null status, or a status key missing from the collection, is shown
                // as "N/A". Otherwise the stored key is replaced by the status name.
                if (row["Status"] == System.DBNull.Value || row["Status"].ToString() == "")
                    row["Status"] = "N/A";
                else
                {
                    var cs = cStatusCollection.GetByID(Convert.ToInt64(row["Status"]));
                    if (cs != null)
                        row["Status"] = cs.Name;
                    else
                        row["Status"] = "N/A";
                        
                }

                // Keys are parsed as Int32 and widened to long, so values beyond the Int32 range
                // throw.
                long appKey = Convert.ToInt32(row["ApplicationKey"]);
                long subkey = Convert.ToInt32(row["SubmissionKey"]);
                bool allowViewReport;

                if (ht.ContainsKey(subkey))
                {
                    allowViewReport = bool.Parse(ht[subkey].ToString());
                }
                else
                {
                    // In all-applications mode only the application-level grant is checked, not
                    // each submission.
                    if (IsAllApplications)
                    {
                        allowViewReport = GrantedAppplications.ContainsKey(appKey);
                    }
                    else
                    {
                        allowViewReport = EctdApplication.HasPrivilege(appKey, subkey, AccessPrivileges.View);
                        ht.Add(subkey, allowViewReport);
                    }
                }

                if (!allowViewReport)
                {
                    // The deleted row is left out of DefaultView, whose default row-state filter
                    // shows current rows only, and DefaultView is what GetReportDataSource reads.
                    row.Delete();
                }
            }

            if (useDefaultSort)
            {
                // Sorts by application and then sequence unless the "SubmissionStatusReportSort"
                // app setting supplies a non-empty sort expression, which then takes its place.
                dtReport.DefaultView.Sort = "Application, Sequence";
                string orderBy = ConfigurationManager.AppSettings.Get("SubmissionStatusReportSort");
                if (!StringHelper.IsNullOrEmpty(orderBy, true)) dtReport.DefaultView.Sort = orderBy;
            }

            return dtReport;
        }

        private ReportDataSource GetReportDataSource(DataTable dtReport)
        {
            // A query result with no columns yields null instead of an empty data source.
            if (dtReport.Columns.Count == 0)
                return null;

            var rds = new ReportDataSource();
            rds.Columns = new[] {
                new ReportColumn { Field = "application", Title = "Report.eCTD.Application" },
                new ReportColumn { Field = "sequence", Title = "Report.eCTD.Sequence" },
                new ReportColumn { Field = "status", Title = "Report.eCTD.Status" },
                new ReportColumn { Field = "creationDate", Title = "Report.eCTD.CreationDate", Type= "date" },
            };

            // Reads the sorted and filtered view; note the source column is named "Creation Date",
            // with a space.
            rds.Data = dtReport.DefaultView.OfType<DataRowView>()
                                            .Select(row => new { Application = row["Application"], Sequence = row["Sequence"], Status = row["Status"], CreationDate = row["Creation Date"] });

            // Count enumerates the projection, so Total equals the number of visible rows.
            rds.Total = rds.Data.Count();

            foreach (var col in rds.Columns)
            {
                // Titles start as resource keys and are localized only after the columns are
                // built.
                col.Title = ResourceManager.GetString(col.Title);
            }

            return rds;
        }
    }
}
