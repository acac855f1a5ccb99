/*
 * Builds the publication status tracking report. GetVariables declares a publication criterion and
 * a status criterion, and GetDataListForVariable supplies the choices for each. GetData reads both
 * chosen values, fetches a table from the publication repository and passes it through FormatSS,
 * then GetReportDataSource, then the request options. FormatSS marks rows of ungranted
 * publications deleted and may set a sort on the table's DefaultView. GetReportDataSource projects
 * that view, so deleted rows never reach the output. Errors thrown in GetData come back as a
 * ReportDataSource that holds only an error message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.ISM.Report.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using System.ServiceModel.Description;
using System.ServiceModel;
using VELTATIA.TRS.WCF.DB.Objects;
using Log = log4net.LogManager;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.Publisher
{
    /// <summary>
    /// Builds the publication-status tracking report. When every publication is requested, it keeps
    /// only the publications the user has been granted.
    /// </summary>
    public class IPUBPublicationStatus : AbstractPublisherReport
    {
        /// <summary>
        /// Filled by the CustomStatus getter on its first read. After that the factory is not
        /// called again for this instance.
        /// </summary>
        private ICustomStatus _customStatus;
        [Dependency]
        public Func<IProducts> GetProducts { get; set; }

        [Dependency]
        public Func<TrsUser> _trsUser { get; set; }

        [Dependency]
        public Func<IGrantedObject> _iGrantedObject { get; set; }

        [Dependency]
        public Func<ICustomStatus> GetCustomStatusService { get; set; }

        /// <summary>
        /// Resolved lazily through the injected factory and cached. It stays null while no factory
        /// is injected, and case 2 below would then fail.
        /// </summary>
        public ICustomStatus CustomStatus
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

        [Dependency]
        public Func<IDBPublicationRepository> GetIDBPublicationRepository { get; set; }

        /// <summary>
        /// Filled by DBPublicationRepository on its first read, so every later call on this
        /// instance uses the same repository object.
        /// </summary>
        private IDBPublicationRepository _dbPublicationRepository;
        public IDBPublicationRepository DBPublicationRepository
        {
            get
            {
                // Without an injected factory this getter returns null, and the repository call in
                // GetData then throws; the general catch turns that into an error message.
                if (_dbPublicationRepository == null && GetIDBPublicationRepository != null)
                {
                    _dbPublicationRepository = GetIDBPublicationRepository();
                }
                return _dbPublicationRepository;
            }
        }

        public IPUBPublicationStatus()
        {

        }
        /// <summary>
        /// A single logger, named after this type and shared by all instances.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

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
                return "Publisher";
            }
        }

        public override string Name
        {
            get
            {
                return ResourceManager.GetString("Report.Publisher.PublicationStatus");
            }
        }

        public override string Description
        {
            get
            {
                return ResourceManager.GetString("Report.Publisher.IPUBPublicationStatus.Description");
            }

        }

        public override long ID
        {
            get
            {
                return -1024;
            }
        }

        /// <summary>
        /// Variable IDs 1 and 2 match CriteriaValues indexes 0 and 1 read in GetData.
        /// </summary>
        public override IList<ReportVariable> GetVariables()
        {
            ReportVariable reportVariable;
            List<ReportVariable> lstReportVariable = new List<ReportVariable>();
            reportVariable = new ReportVariable(this);
            reportVariable.ID = 1;
            reportVariable.Name = ResourceManager.GetString("Report.Pub.Publication");
            reportVariable.Type = DataType.Optional;
            reportVariable.Description = ResourceManager.GetString("Report.Pub.Publication");
            // GetData compares the chosen publication with this exact text to decide
            // IsAllPublications.
            reportVariable.DefaultValue = "[ALL]";
            lstReportVariable.Add(reportVariable);

            reportVariable = new ReportVariable(this);
            reportVariable.ID = 2;
            reportVariable.Name = ResourceManager.GetString("Report.eCTD.Status");
            reportVariable.Type = DataType.List;
            reportVariable.Description = ResourceManager.GetString("Report.eCTD.Status");
            // GetData passes the chosen status to the repository as it is. This class does not
            // interpret "[ALL]" or "[None]" for status itself.
            reportVariable.DefaultValue = "[ALL]";
            lstReportVariable.Add(reportVariable);

            return lstReportVariable;
        }

        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            switch (var.ID)
            {
                case 1: //Publication
                    // The publication choices come from the inherited GetPublicationList.
                    return GetPublicationList();
                case 2: //Status
                    List<string> list = new List<string>();
                    // "[ALL]" and "[None]" always lead the list. After them come the non-system
                    // custom submission statuses.
                    list.Add("[ALL]");
                    list.Add("[None]");

                    // Statuses whose IsSystem is true are skipped. The rest keep the order in
                    // which the collection returns them.
                    foreach (ICustomStatus cs in CustomStatus.GetCustomStatusCollection("Submission Status"))
                    {
                        if (!cs.IsSystem) list.Add(cs.Name);
                    }
                    return list;
                default:
                    // Any other variable ID falls back to the base class behaviour.
                    return base.GetDataListForVariable(dataRequest, var);
            }
        }

        public override ReportDataSource GetData(DataRequest dataRequest)
        {
            try
            {
                // Criteria are read by position: index 0 is the publication and index 1 is the
                // status. A missing entry or a null Value throws, and the general catch below
                // reports it.
                string publication = dataRequest.CriteriaValues[0].Value.ToString();
                string status = dataRequest.CriteriaValues[1].Value.ToString();
                // FormatSS applies the grant filter whether one publication or every one is named.
                IsAllPublications = publication == "[ALL]";
                var dt = DBPublicationRepository.GetPublicationInStatusForReport(publication, status);
                // Order matters. FormatSS marks rows and sets the sort, GetReportDataSource
                // projects the view, and only then are the request options applied.
                // GetReportDataSource gives null when the table has no columns, and that null is
                // passed on here.
                return ReportUtility.ApplyDataRequestOption(GetReportDataSource(FormatSS(dt, dataRequest.UseDefaultSort())), dataRequest);
            }
            catch (FaultException ex)
            {
                // For a fault that carries detail, GetCustomErrorDetail is asked for a custom
                // error. When one is found, its ErrorDetails text is logged and returned.
                var fault = ex.CreateMessageFault();
                if (fault.HasDetail)
                {
                    var error = GetCustomErrorDetail(fault);
                    if (error != null)
                    {
                        Log.Error(error.ErrorDetails, ex);
                        return new ReportDataSource
                        {
                            ErrorMessage = error.ErrorDetails
                        };
                    }
                }
                // Reached when the fault has no detail or no custom error is found. This path
                // returns the exception message without logging it.
                return new ReportDataSource
                {
                    ErrorMessage = ex.Message
                };
            }
            catch (CustomException cex)
            {
                // The CustomException message is both logged and returned to the caller.
                Log.Error(cex.Message, cex);
                return new ReportDataSource
                {
                    ErrorMessage = cex.Message
                };
            }
            catch (Exception ex)
            {
                // ApiLogHelper turns any other exception into the message text that is returned.
                var message = new ApiLogHelper().HandleMessageException(ex);
                return new ReportDataSource
                {
                    ErrorMessage = message
                };
            }
        }

        /// <summary>
        /// Rows for publications not in GrantedPublications are marked deleted, whichever
        /// publication was requested. The DefaultView used later leaves them out.
        /// </summary>
        private DataTable FormatSS(DataTable dtReport, bool useDefaultSort)
        {
            // Example: if GrantedPublications holds keys 5 and 7, a row with Publication Key 9 is
            // marked deleted, and rows with key 5 or 7 stay.
            foreach (DataRow row in dtReport.Rows)
            {
                // Publication Key must convert to Int64. A DBNull value there would throw and end
                // up in the general catch in GetData.
                if (!GrantedPublications.ContainsKey(Convert.ToInt64(row["Publication Key"])))
                {
                    row.Delete();
                    continue;
                }
            }
            if (useDefaultSort)
            {
                // Only the DefaultView is sorted. When useDefaultSort is false, the view keeps the
                // order the repository returned.
                dtReport.DefaultView.Sort = "Publication";
            }
            return dtReport;
        }

        private ReportDataSource GetReportDataSource(DataTable dtReport)
        {
            // A table with no columns gives null rather than an empty source.
            if (dtReport.Columns.Count == 0)
                return null;

            // The three columns declared below are the only ones shown. Other columns in the table
            // are ignored.
            ReportDataSource ds = new ReportDataSource();
            ds.Columns = new ReportColumn[] {
                    new ReportColumn() {
                        Field = "publication",
                        Title = ResourceManager.GetString("Report.Pub.Publication")
                    },
                    new ReportColumn() {
                        Field = "status",
                        Title = ResourceManager.GetString("Report.eCTD.Status")
                    },
                    new ReportColumn() {
                        Field = "creationDate",
                        Title = ResourceManager.GetString("Report.eCTD.CreationDate"),
                        Type = "date"
                    }
            };
            // The field names must match the columns above. creationDate is declared with the date
            // type for display.
            ds.Data = dtReport.DefaultView.OfType<DataRowView>().Select(row => new
            {
                publication = row["Publication"],
                status = row["Status"],
                creationDate = row["Creation Date"]
            });
            // Total counts the view rows left after deleted rows are skipped. Count enumerates the
            // lazy projection once here.
            ds.Total = ds.Data.Count();
            return ds;
        }
    }
}
