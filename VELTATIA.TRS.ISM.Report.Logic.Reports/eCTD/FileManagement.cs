/*
 * Builds a report of the files used in eCTD submissions. GetVariables declares seven criteria, and
 * GetDataListForVariable supplies pick lists for the first four. GetData reads the criteria by
 * position, validates the dates and fetches rows from a DMS document repository that is resolved
 * on first use. FormatFM then marks unwanted rows deleted and derives the module and output PDF
 * version, and GetReportDataSource projects the remaining rows into nine localized columns.
 * OpenReport sets instance state that later GetVariables and GetData calls read, and GetData sets
 * _module and IsAllApplications before FormatFM reads them.
 */
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.ISM.Report.Interface;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Logging.Timer;
using Unity;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.eCTD
{
    /// <summary>
    /// Reports under the "Tracking" category for the "eCTDXPress" product, relying on inherited
    /// members such as ResourceManager, IsAllApplications, GrantedAppplications and
    /// EctdApplication.
    /// </summary>
    public class FileManagement : AbstractEctdReport
    {
        /// <summary>
        /// Factory set by Unity through the [Dependency] attribute; DBDmsDocumentRepository calls
        /// it at most once per instance once it has produced a value.
        /// </summary>
        [Dependency]
        public Func<IDBDmsDocumentRepository> GetDBDmsDocumentRepository { get; set; }

        private IDBDmsDocumentRepository _dbDmsDocumentRepository;

        protected IDBDmsDocumentRepository DBDmsDocumentRepository
        {
            get
            {
                // Resolves the repository lazily and caches it; if no factory was injected the
                // property returns null, and GetData's call on it then fails inside its generic
                // exception handler.
                if (_dbDmsDocumentRepository == null && GetDBDmsDocumentRepository != null)
                {
                    _dbDmsDocumentRepository = GetDBDmsDocumentRepository();
                }
                return _dbDmsDocumentRepository;
            }
        }
        private string selectedModules = string.Empty;
        /// <summary>
        /// Filled by GetData from criterion index 2 and compared by FormatFM against the derived
        /// "M1".."M5" module; "[ALL]" turns that filter off.
        /// </summary>
        private string _module = string.Empty;
        private string _checkForNewVersion = string.Empty;
        private string _applicationName = string.Empty;
        /// <summary>
        /// Set by OpenReport and used by GetVariables as the default for the File ID variable.
        /// </summary>
        private string _objectId = string.Empty;
        private string _sequence = string.Empty;
        /// <summary>
        /// Set only by OpenReport; when true, GetData ignores the "created after" criterion and
        /// uses DateTime.MinValue.
        /// </summary>
        private bool _isXmlPost = false;

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        public FileManagement()
            : base()
        {
        }

        /// <summary>
        /// Has an effect only if called before GetVariables and GetData, because those read
        /// _objectId and _isXmlPost when they run.
        /// </summary>
        public void OpenReport(string appName, string seq, string objId)
        {
            _applicationName = appName;
            _objectId = objId;
            _sequence = seq;
            _isXmlPost = true;
        }

        public override string Category
        {
            get { return "Tracking"; }
        }
        public override string Product
        {
            get { return "eCTDXPress"; }
        }
        public override string Name
        {
            get { return ResourceManager.GetString("Report.eCTD.FileManagementReport"); }
        }
        public override string Description
        {
            get { return ResourceManager.GetString("Report.ISM.DetailedInformationOfFilesUsed"); }
        }
        public override long ID
        {
            get { return -1009; }
        }

        /// <summary>
        /// Returns variables with IDs 1 to 7 in this order; GetData reads CriteriaValues by index 0
        /// to 6, so the request must keep the same order.
        /// </summary>
        public override IList<Interface.Models.ReportVariable> GetVariables()
        {
            var reportVariables = new List<Interface.Models.ReportVariable>();

            var reportVariable = new Interface.Models.ReportVariable(this) { ID = 1, Name = "Report.eCTD.Application", Type = DataType.ObjectId, Description = "Report.eCTD.Application", DefaultValue = "[ALL]" };
            reportVariables.Add(reportVariable);

            // Depends on the Application column, so its pick list (case 2 below) is filtered by
            // the value chosen for variable 1.
            reportVariable = new Interface.Models.ReportVariable(this) { ID = 2, Name = "Report.eCTD.Sequence", Type = DataType.ObjectId, Description = "Report.eCTD.Sequence", DefaultValue = "[ALL]", DependableColumns = new string[] { "Application" } };
            reportVariables.Add(reportVariable);

            reportVariable = new Interface.Models.ReportVariable(this) { ID = 3, Name = "Report.eCTD.Module", Type = DataType.String, Description = "Report.eCTD.Module", DefaultValue = "[ALL]" };
            reportVariables.Add(reportVariable);

            // Has no Description, which is why the localizing loop below checks for null.
            reportVariable = new Interface.Models.ReportVariable(this) { ID = 4, Name = "Report.eCTD.DMS", Type = DataType.String, DefaultValue = "[ALL]" };
            reportVariables.Add(reportVariable);

            reportVariable = new Interface.Models.ReportVariable(this) { ID = 5, Name = "Report.eCTD.FileID", Type = DataType.Search, Description = "Report.eCTD.FileID", DefaultValue = _objectId.Trim() == string.Empty ? string.Empty : _objectId };
            reportVariables.Add(reportVariable);

            // The lower date bound defaults to ReportUtility.GetMinDateOfFiles. The upper bound
            // below has no default, and GetData rejects a request whose value for it is null or
            // does not parse.
            reportVariable = new Interface.Models.ReportVariable(this) { ID = 6, Name = "Report.eCTD.CreatedAfter", Type = DataType.Date, Description = "Report.eCTD.FilesCreatedAfterTheFollowingDate", DefaultValue = ReportUtility.GetMinDateOfFiles() };
            reportVariables.Add(reportVariable);

            reportVariable = new Interface.Models.ReportVariable(this) { ID = 7, Name = "Report.eCTD.CreatedBefore", Type = DataType.Date, Description = "Report.eCTD.FilesCreatedBeforeTheFollowingDate" };
            reportVariables.Add(reportVariable);

            foreach (var variable in reportVariables)
            {
                // Names and descriptions start as resource keys and are replaced here with
                // localized text.
                variable.Name = ResourceManager.GetString(variable.Name);
                if (variable.Description != null)
                {
                    variable.Description = ResourceManager.GetString(variable.Description);
                }
            }

            return reportVariables;
        }

        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            switch (var.ID)
            {
                case 1:
                    return GetApplicationList("[ALL]");
                case 2:
                    // Convert.ToString turns a missing application value into an empty string
                    // rather than null.
                    return GetSubmissionNotDeleteList(Convert.ToString(dataRequest.GetCriteriaValueById(1)), "[ALL]");
                case 3:
                    return ReportUtility.GetModuleList();
                case 4:
                    return ReportUtility.GetDmsList();
                default:
                    return base.GetDataListForVariable(dataRequest, var);
            }
        }

        public override ReportDataSource GetData(DataRequest dataRequest)
        {
            try
            {
                // Criteria are read by position, and ToString on a null Value throws; the generic
                // catch below turns that into an error message.
                string appName = dataRequest.CriteriaValues[0].Value.ToString();
                string sequenceSID = dataRequest.CriteriaValues[1].Value.ToString();
                _module = dataRequest.CriteriaValues[2].Value.ToString();
                string dmsSID = dataRequest.CriteriaValues[3].Value.ToString();
                string fileID = dataRequest.CriteriaValues[4].Value.ToString();

                DateTime creationDateAfter, creationDateBefore;
                // Requires an application, a sequence and two parseable dates. Module, DMS and
                // file ID are not checked here.
                if (string.IsNullOrEmpty(appName) || string.IsNullOrEmpty(sequenceSID) ||
                    dataRequest.CriteriaValues[5].Value == null || !DateTime.TryParse(dataRequest.CriteriaValues[5].Value.ToString(), out creationDateAfter) ||
                    dataRequest.CriteriaValues[6].Value == null || !DateTime.TryParse(dataRequest.CriteriaValues[6].Value.ToString(), out creationDateBefore))
                {
                    throw new CustomException(ResourceManager.GetString("Report.ISM.PropertyValueIsNotValid"));
                }

                // When the report is opened through OpenReport, the lower date bound is dropped so
                // that files of any age are included.
                if (_isXmlPost)
                {
                    creationDateAfter = DateTime.MinValue;
                }

                // Widens the range to whole days, so giving the same day for both bounds covers
                // that entire day.
                creationDateAfter = ReportUtility.GetStartOfDay(creationDateAfter);
                creationDateBefore = ReportUtility.GetEndOfDay(creationDateBefore);

                if (!ReportUtility.IsValidDate(creationDateAfter, creationDateBefore))
                    throw new CustomException(ResourceManager.GetString("Report.ISM.CreatedBeforeAfterEndDateShouldBeLaterThanStartDate"));

                
                // The query filters by application, sequence, DMS, file ID and dates only; module
                // filtering happens later in FormatFM through _module.
                DataTable dtReport = DBDmsDocumentRepository.GetDmsDocumentsForReport(appName, sequenceSID, dmsSID, fileID, creationDateAfter, creationDateBefore);

                
                // Must be set before FormatFM runs, because it chooses how read privilege is
                // checked for each row.
                IsAllApplications = appName == "[ALL]";
                // Pipeline: FormatFM filters and shapes the table, GetReportDataSource projects
                // it, and ApplyDataRequestOption applies the request's options.
                return ReportUtility.ApplyDataRequestOption(GetReportDataSource(FormatFM(dtReport, dataRequest.UseDefaultSort())), dataRequest);
            }
            catch (FaultException fe)
            {
                // Reads the WCF fault; when a custom error detail is present, its text is logged
                // and returned instead of the raw fault message.
                var faultMessage = fe.CreateMessageFault();
                if (faultMessage.HasDetail)
                {
                    CustomErrorDetail faultDetail = GetCustomErrorDetail(faultMessage);
                    if (faultDetail != null)
                    {
                        Log.Error(faultDetail.ErrorDetails, fe);
                        return new ReportDataSource { ErrorMessage = faultDetail.ErrorDetails };
                    }
                }

                return new ReportDataSource { ErrorMessage = fe.Message };
            }
            catch (CustomException cstex)
            {
                Log.Error(cstex.Message, cstex);
                return new ReportDataSource { ErrorMessage = cstex.Message };
            }
            catch (Exception ex)
            {
                // Every failure ends as a ReportDataSource carrying ErrorMessage, so callers get
                // no exception from GetData.
                var errorMessage = new ApiLogHelper().HandleMessageException(ex);
                return new ReportDataSource { ErrorMessage = errorMessage };

            }
        }

        /// <summary>
        /// Rows are only marked with Delete. The table's DefaultView, which GetReportDataSource
        /// reads, shows only current rows, so marked rows drop out of the report.
        /// </summary>
        private DataTable FormatFM(DataTable dtReport, bool useDefaultSort)
        {
            string strModule;
            // Caches read privilege per submission key for this call, but only for results
            // obtained through EctdApplication.HasPrivilege.
            Dictionary<long, bool> privileges = new Dictionary<long, bool>();
            // Accepts M1 to M5 either at the start followed by a slash or between slashes:
            // "M2/a.pdf" gives M2, and "X/M3/b.pdf" gives M3.
            Regex moduleRegex = new Regex(@"(^(?<Module>M[1-5])/)|(\s*/(?<Module>M[1-5])/)");

            // Added before the loop so that every kept row can receive a value.
            dtReport.Columns.Add("Output PDF Version");
            foreach (DataRow row in dtReport.Rows)
            {
                // Rows flagged IsDeleted = 1 are excluded from the report.
                if (Convert.ToInt32(row["IsDeleted"]) == 1)
                {
                    row.Delete();
                    continue;
                }

                string location = row["Location"].ToString();

                strModule = row["Module"].ToString();
                try
                {
                    if (!StringHelper.IsNullOrEmpty(strModule, true))
                    {
                        // Takes the character two positions after the first "-": for "Module - 2
                        // Summary", "-" is at index 7, so index 9 gives "2" and the module becomes
                        // "M2". A value too short for this throws, and the catch below drops the
                        // row.
                        strModule = strModule.Substring(strModule.IndexOf("-") + 2, 1).ToUpper();
                        row["Module"] = "M" + strModule;
                    }
                    else
                    {
                        // Without a module value, the module is derived from the location path,
                        // which is uppercased first so that the regex matches a lowercase "m".
                        strModule = location;
                        if (StringHelper.IsNullOrEmpty(strModule, true))
                        {
                            row.Delete();
                            continue;
                        }

                        strModule = strModule.ToUpper();
                        Match moduleMatch = moduleRegex.Match(strModule);
                        if (moduleMatch.Success)
                        {
                            row["Module"] = moduleMatch.Groups["Module"].Value;
                        }
                        else
                        {
                            row.Delete();
                            continue;
                        }
                    }

                    // Keeps only rows whose derived module equals the selected one, for example
                    // "M3".
                    if (_module != "[ALL]")
                    {
                        if (_module != row["Module"].ToString())
                        {
                            row.Delete();
                            continue;
                        }
                    }
                }
                catch
                {
                    // Any failure while deriving or filtering the module drops the row instead of
                    // failing the report.
                    row.Delete();
                    continue;
                }

                // Pads the sequence to four digits, so 7 becomes "0007".
                row["Sequence"] = Convert.ToInt32(row["Sequence"]).ToString("0000");

                // A row without a file ID refers to another leaf node. A reference key of 0 drops
                // the row; otherwise the DMS, volume and file ID are copied from the referenced
                // row.
                if (row["File ID"] == DBNull.Value)
                {
                    if (Convert.ToInt64(row["ReferenceLeafNodeKey"]) == 0)
                    {
                        row.Delete();
                        continue;
                    }
                    else
                    {
                        string leafnodekeyStr = row["ReferenceLeafNodeKey"].ToString();
                        // Select returns only current rows, so a referenced row already marked
                        // deleted earlier in this loop is not found and the placeholders are used.
                        var foundRow = dtReport.Select("leafnodekey=" + leafnodekeyStr);
                        if (foundRow.Length == 0)
                        {
                            row["DMS"] = " ";
                            row["Volume"] = "X";
                            row["File ID"] = "X";
                        }
                        else
                        {
                            row["DMS"] = foundRow[0]["DMS"];
                            row["Volume"] = foundRow[0]["Volume"];
                            row["File ID"] = foundRow[0]["File ID"];
                        }

                        // The asterisk on the title marks a file taken from a referenced leaf
                        // node.
                        row["File Title"] = row["File Title"].ToString() + "*";
                    }
                }

                long appKey = Convert.ToInt64(row["Application Key"]);
                long subKey = Convert.ToInt64(row["Submission Key"]);

                bool privilege;
                if (privileges.ContainsKey(subKey))
                {
                    privilege = bool.Parse(privileges[subKey].ToString());
                }
                else
                {
                    // For all applications, membership in GrantedAppplications decides and the
                    // result is not cached. For a single application, the per-submission check is
                    // cached under the submission key.
                    if (IsAllApplications)
                    {
                        privilege = GrantedAppplications.ContainsKey(appKey);
                    }
                    else
                    {
                        privilege = EctdApplication.HasPrivilege(appKey, subKey, Common.Data.Interface.Enums.AccessPrivileges.Read);
                        privileges.Add(subKey, privilege);
                    }
                }

                if (!privilege)
                {
                    row.Delete();
                } 
                else
                {
                    // The output version is the text after the first '#' in the original location:
                    // "a.pdf#1.7" gives "1.7". A '#' at the very start or end leaves "Default".
                    row["Output PDF Version"] = "Default";
                    if (!string.IsNullOrEmpty(location))
                    {
                        int pos = location.IndexOf('#');
                        if (pos > 0 && pos < location.Length - 1)
                            row["Output PDF Version"] = location.Substring(pos + 1);
                    }
                }
            }

            // Sorts by application, sequence, module and title unless the FileManagementReportSort
            // app setting provides another non-empty sort expression.
            if (useDefaultSort)
            {
                dtReport.DefaultView.Sort = "Application, Sequence, Module, File Title";
                var cfgSort = ConfigurationManager.AppSettings.Get("FileManagementReportSort");
                if (!StringHelper.IsNullOrEmpty(cfgSort, true))
                    dtReport.DefaultView.Sort = cfgSort;
            }

            return dtReport;
        }

        private ReportDataSource GetReportDataSource(DataTable dtReport)
        {
            if (dtReport.Columns.Count == 0)
                return null;

            ReportDataSource ds = new ReportDataSource();
            ds.Columns = new ReportColumn[]
            {
                new ReportColumn {Field = "application", Title = "Report.eCTD.Application"},
                new ReportColumn {Field = "sequence", Title = "Report.eCTD.Sequence"},
                new ReportColumn {Field = "module", Title = "Report.eCTD.Module"},
                new ReportColumn {Field = "creationDate", Title = "Report.eCTD.CreationDate", Type="date"},
                new ReportColumn {Field = "dms", Title = "Report.eCTD.DMS"},
                new ReportColumn {Field = "fileTitle", Title = "Report.eCTD.FileTitle"},
                new ReportColumn {Field = "volume", Title = "Report.Pub.Volume"},
                new ReportColumn {Field = "fileId", Title = "Report.eCTD.FileID"},
                new ReportColumn {Field = "pdfVersion", Title = "Report.eCTD.OutputPDFVersion"}
            };

            // A deferred query over DefaultView, so only rows not marked deleted appear, in the
            // view's sort order. It is enumerated again on each use, such as Count below.
            ds.Data = from row in dtReport.DefaultView.OfType<DataRowView>()
                      select new
                      {
                          application = row["Application"],
                          sequence = row["Sequence"],
                          module = row["Module"],
                          creationDate = row["Creation Date"],
                          dms = row["DMS"],
                          fileTitle = row["File Title"],
                          volume = row["Volume"],
                          fileId = row["File ID"],
                          pdfVersion = row["Output PDF Version"]
                      };

            foreach (var column in ds.Columns)
            {
                // Column titles start as resource keys and are localized here.
                column.Title = ResourceManager.GetString(column.Title);
            }

            // Total is the number of rows in the view after FormatFM's filtering.
            ds.Total = ds.Data.Count();

            return ds;
        }
    }
}
