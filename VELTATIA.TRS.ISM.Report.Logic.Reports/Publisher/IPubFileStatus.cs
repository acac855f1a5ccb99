/*
 * Builds the Publisher "file status" tracking report, which lists each publication file with its
 * DMS location, file type and, optionally, whether its bound version is the latest. GetVariables
 * defines five criteria. GetDataListForVariable fills their pick lists. GetData reads the chosen
 * values in the same order, asks the publication repository for the raw table and passes it
 * through FormatFS, which filters and rewrites rows. GetReportDataSource then maps the rows to
 * report columns. GetData stores the status filter and the version-check flag in instance fields,
 * and FormatFS reads them, so FormatFS depends on GetData having set them first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Unity;
using VELTATIA.TRS.ISM.Report.Interface;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Configuration;
using System.ServiceModel;
using VELTATIA.TRS.WCF.DB.Objects;
using Log = log4net.LogManager;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.Publisher
{
    /// <summary>
    /// Report with ID -1022 in the Tracking category of the Publisher product; its name and
    /// description come from resource keys.
    /// </summary>
    public class IPubFileStatus : AbstractPublisherReport
    {
        /// <summary>
        /// Status filter for the current GetData call, already mapped back from its translated
        /// label to "[ALL]", "Published" or "Unpublished"; FormatFS compares each row's Status
        /// against it.
        /// </summary>
        private string _status;
        /// <summary>
        /// Factory set by Unity property injection; the repository property below calls it once,
        /// when first needed.
        /// </summary>
        [Dependency]
        public Func<IDBPublicationRepository> GetIDBPublicationRepository { get; set; }
        private IDBPublicationRepository _dbPublicationRepository;
        /// <summary>
        /// Lazily creates and caches the repository on first read. If no factory was injected it
        /// returns null, and the call in GetData then throws a NullReferenceException, which the
        /// general catch turns into an error message.
        /// </summary>
        public IDBPublicationRepository DBPublicationRepository
        {
            get
            {
                if (_dbPublicationRepository == null && GetIDBPublicationRepository != null)
                {
                    _dbPublicationRepository = GetIDBPublicationRepository();
                }
                return _dbPublicationRepository;
            }
        }
        public IPubFileStatus()
        {

        }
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
                return ResourceManager.GetString("Report.Publisher.PublisherFileStatus");
            }
        }

        public override string Description
        {
            get
            {
                return ResourceManager.GetString("Report.Publisher.FileStatusDescription");
            }

        }

        public override long ID
        {
            get
            {
                return -1022;
            }
        }

        /// <summary>
        /// Set by GetData from the fifth criterion; when true, FormatFS asks the DMS whether each
        /// non-file-system row holds the latest version, which means one lookup per such row.
        /// </summary>
        private bool _checkForNewVersion = false;
        /// <summary>
        /// Criteria are returned in ID order 1 to 5, and GetData reads CriteriaValues by position 0
        /// to 4, so adding or reordering variables here means updating those indexes too.
        /// </summary>
        public override IList<ReportVariable> GetVariables()
        {
            ReportVariable reportVariable;
            List<ReportVariable> lstReportVariable = new List<ReportVariable>();
            reportVariable = new ReportVariable(this);
            reportVariable.ID = 1;
            reportVariable.Name = "Report.Pub.Publication";
            reportVariable.Type = DataType.Optional;
            reportVariable.Description = "Report.Pub.Publication";
            reportVariable.DefaultValue = "[ALL]";
            lstReportVariable.Add(reportVariable);

            reportVariable = new ReportVariable(this);
            reportVariable.ID = 2;
            reportVariable.Name = "Report.Pub.Volume";
            reportVariable.Type = DataType.Optional;
            reportVariable.Description = "Report.Pub.Volume";
            // Ties the volume list to the chosen publication; case 2 of GetDataListForVariable
            // reads criterion 1 to build it.
            reportVariable.DependableColumns = new string[] { "Publication" };
            reportVariable.DefaultValue = "[ALL]";
            lstReportVariable.Add(reportVariable);

            reportVariable = new ReportVariable(this);
            reportVariable.ID = 3;
            reportVariable.Name = "Report.eCTD.Status";
            reportVariable.Type = DataType.List;
            reportVariable.Description = "Report.eCTD.Status";
            reportVariable.DefaultValue = "[ALL]";
            lstReportVariable.Add(reportVariable);

            reportVariable = new ReportVariable(this);
            reportVariable.ID = 4;
            reportVariable.Name = "Report.eCTD.DMS";
            reportVariable.Type = DataType.List;
            reportVariable.DefaultValue = "[ALL]";
            lstReportVariable.Add(reportVariable);

            reportVariable = new ReportVariable(this);
            reportVariable.ID = 5;
            reportVariable.Name = "Report.Pub.CheckForNewVersion";
            reportVariable.Type = DataType.Boolean;
            reportVariable.Description = "Report.Pub.CheckForNewVersion";
            reportVariable.DefaultValue = false;
            lstReportVariable.Add(reportVariable);

            // Names and descriptions start as resource keys and are swapped for translated text
            // here; variable 4 has no description, so the null check leaves it null.
            foreach (ReportVariable variable in lstReportVariable)
            {
                variable.Name = ResourceManager.GetString(variable.Name);
                if (variable.Description != null)
                {
                    variable.Description = ResourceManager.GetString(variable.Description);
                }
            }

            return lstReportVariable;
        }
        /// <summary>
        /// Supplies pick-list values by variable ID; unknown IDs fall through to the base report.
        /// </summary>
        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            var translatedpublished = ResourceManager.GetString("Report.Publisher.Published");
            var translatedunpublished = ResourceManager.GetString("Report.Publisher.Unpublished");
            switch (var.ID)
            {
                case 1:
                    return GetPublicationList();
                case 2:
                    // Criterion 1 is the selected publication, so the volume list only offers
                    // volumes of that publication.
                    return GetVolumeList(Convert.ToString(dataRequest.GetCriteriaValueById(1)));
                case 3:
                    // The status list shows translated labels. GetData turns them back into
                    // "Published" or "Unpublished" before it checks the status.
                    return ReportUtility.StringList(true, translatedpublished, translatedunpublished);
                case 4:
                    return ReportUtility.GetDmsList();
                default:
                    return base.GetDataListForVariable(dataRequest, var);
            }
        }
        /// <summary>
        /// Errors are returned as a ReportDataSource with ErrorMessage set rather than thrown, so
        /// callers always get a result object.
        /// </summary>
        public override ReportDataSource GetData(DataRequest dataRequest)
        {
            try
            {
                string publication = dataRequest.CriteriaValues[0].Value.ToString();
                string volume = dataRequest.CriteriaValues[1].Value.ToString();
                // The status arrives as a translated label; for example a German label for
                // Published becomes "Published" here, while "[ALL]" passes through unchanged.
                _status = dataRequest.CriteriaValues[2].Value.ToString();
                if (_status == ResourceManager.GetString("Report.Publisher.Published"))
                {
                    _status = "Published";
                }
                else if (_status == ResourceManager.GetString("Report.Publisher.Unpublished"))
                {
                    _status = "Unpublished";
                }
                string dms = dataRequest.CriteriaValues[3].Value.ToString();
                _checkForNewVersion = Convert.ToBoolean(dataRequest.CriteriaValues[4].Value);

                // Any value that is neither "[ALL]" nor a known label is rejected; the
                // CustomException is caught below, logged, and returned as the error message.
                if (_status != "[ALL]" && _status != "Published" && _status != "Unpublished")
                {
                    throw new CustomException(ResourceManager.GetString("Report.Publisher.InvalidStatusValue"));
                }

                var dt = DBPublicationRepository.GetObjectInfoReport(publication, volume, dms);

                // FormatFS alters the fetched table in place, then GetReportDataSource maps it to
                // report columns, and ReportUtility.ApplyDataRequestOption applies the request's
                // options to the result.
                return ReportUtility.ApplyDataRequestOption(GetReportDataSource(FormatFS(dt, dataRequest.UseDefaultSort())), dataRequest);
            }
            catch (FaultException ex)
            {
                // A WCF fault with a custom error detail is logged and reported with that detail;
                // otherwise the fault's own message is returned without logging.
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
                return new ReportDataSource
                {
                    ErrorMessage = ex.Message
                };
            }
            catch (CustomException cex)
            {
                Log.Error(cex.Message, cex);
                return new ReportDataSource
                {
                    ErrorMessage = cex.Message
                };
            }
            catch (Exception ex)
            {
                var message = new ApiLogHelper().HandleMessageException(ex);
                return new ReportDataSource
                {
                    ErrorMessage = message
                };
            }
        }

        /// <summary>
        /// Rewrites the repository table in place: it filters by status, derives the file type and
        /// PDF flag, normalises paths, fills in missing file data from a related row and optionally
        /// checks the version. The helper columns it reads are removed only after the loop, because
        /// the lookups need them until then.
        /// </summary>
        private DataTable FormatFS(DataTable dtReport, bool useDefaultSort)
        {
            dtReport.Columns.Add("IsLatest");
            dtReport.Columns.Add("Node Key");
            foreach (DataRow row in dtReport.Rows)
            {
                // Status matching ignores case. A deleted row drops out of DefaultView, which is
                // the only view GetReportDataSource reads, so filtered rows never reach the
                // output.
                if (_status != "[ALL]" && string.Compare(_status, row["Status"].ToString(), true) != 0)
                {
                    row.Delete();
                    continue;
                }
                // The IsPdf column arrives holding a file extension, not a flag; for example
                // ".pdf" becomes "pdf" and ".docx" becomes "docx". File Type is derived from it
                // before the column is overwritten with Yes or No below.
                var fileType = row["IsPdf"].ToString().TrimStart('.');

                if (StringHelper.IsNullOrEmpty(fileType, true))
                {
                    row["File Type"] = "Unknown";
                }
                else
                {
                    row["File Type"] = fileType;
                }

                // A row counts as PDF when the extension contains "pdf" in any case, so "pdf"
                // gives Yes, while "docx" or an empty value gives No.
                if (StringHelper.IsNullOrEmpty(fileType, true) || fileType.ToLower().IndexOf("pdf") < 0)
                {
                    row["IsPdf"] = ResourceManager.GetString("Report.Publisher.No");
                }
                else
                {
                    row["IsPdf"] = ResourceManager.GetString("Report.Publisher.Yes");
                }

                row["File Title"] = row["File Title"].ToString().Replace("'", "\\'");
                row["IsLatest"] = "";
                // Checked before the next line, because ToString turns DBNull into an empty string
                // and the missing ID could no longer be detected afterwards.
                var hasNoFileId = row["File ID"] == System.DBNull.Value;
                // Backslashes become forward slashes, so a value like "a\b" is shown as "a/b".
                row["File ID"] = row["File ID"].ToString().Replace("\\", "/");
                row["DMS Volume"] = row["DMS Volume"].ToString().Replace("\\", "/");
                row["Location"] = row["Location"].ToString().Replace("\\", "/");
                // A row with no File ID takes its DMS, volume and file ID from the row whose
                // documentnodekey equals this row's ReferenceObjectKey. If no such row exists, "X"
                // placeholders are used. Either way the title gets a trailing "*" to mark the
                // borrowed data.
                if (hasNoFileId)
                {
                    var documentNodeKey = row["ReferenceObjectKey"].ToString();
                    DataRow[] rows = dtReport.Select(string.Format("documentnodekey ={0}", documentNodeKey));
                    if (rows.Length == 0)
                    {
                        row["DMS"] = " ";
                        // DataTable column lookup falls back to a case-insensitive match, so "Dms
                        // Volume" here and "IsPDF" and "isLatest" in GetReportDataSource resolve
                        // to the columns with other casing.
                        row["Dms Volume"] = "X";
                        row["File ID"] = "X";
                    }
                    else
                    {
                        row["DMS"] = rows[0]["DMS"];
                        row["Dms Volume"] = rows[0]["Dms Volume"];
                        row["File ID"] = rows[0]["File ID"];
                    }
                    row["File Title"] = row["File Title"].ToString() + "*";
                }

                // File-system rows and runs without the version check keep IsLatest as an empty
                // string.
                if (row["DMS"].ToString() != "File System" && _checkForNewVersion)
                {
                    var dms = row["DMS"].ToString();
                    var dmsVolume = row["DMS Volume"].ToString();
                    var fileID = row["File ID"].ToString();
                    var bindVer = row["Bind Version"].ToString();
                    try
                    {
                        // Stores "true" or "false". A failed lookup stores a message in its place
                        // and is logged, so one unreachable file does not stop the report.
                        row["IsLatest"] = ReportUtility.IsLatestVersion(dmsVolume, dms, fileID, bindVer).ToString().ToLower();
                    }
                    catch (Exception ex)
                    {
                        row["IsLatest"] = "Cannot Retrieve File Information";
                        Log.Error("Cannot Retrieve File Information", ex);
                    }
                }
                // Copied to the new "Node Key" column before NodeKey is removed after the loop.
                row["Node Key"] = row["NodeKey"];
            }
            dtReport.Columns.Remove("ReferenceObjectKey");
            dtReport.Columns.Remove("NodeKey");
            if (useDefaultSort)
            {
                // Sorting is applied to DefaultView, not to the rows themselves, and the
                // projection in GetReportDataSource enumerates that view.
                dtReport.DefaultView.Sort = "Publication, Volume, File Title";
            }
            return dtReport;
        }

        /// <summary>
        /// Maps the formatted table to report output; each Field name must match a property of the
        /// anonymous row objects built below, or that column shows no data.
        /// </summary>
        private ReportDataSource GetReportDataSource(DataTable dtReport)
        {
            if (dtReport.Columns.Count == 0)
                return null;

            ReportDataSource ds = new ReportDataSource();
            ds.Columns = new ReportColumn[] {
                    new ReportColumn() {
                        Field = "publication",
                        Title = ResourceManager.GetString("Report.Pub.Publication")
                    },
                    new ReportColumn() {
                        Field = "volume",
                        Title = ResourceManager.GetString("Report.Pub.Volume")
                    },
                    new ReportColumn() {
                        Field = "status",
                        Title = ResourceManager.GetString("Report.eCTD.Status")
                    },
                    new ReportColumn() {
                        Field = "dms",
                        Title = ResourceManager.GetString("Report.eCTD.DMS")
                    },
                    new ReportColumn() {
                        Field = "fileTitle",
                        Title = ResourceManager.GetString("Report.Publisher.FileTitle")
                    },
                    new ReportColumn() {
                        Field = "dmsvolume",
                        Title = ResourceManager.GetString("Report.Pub.DmsVolume")
                    },
                    new ReportColumn() {
                        Field = "fileType",
                        Title = ResourceManager.GetString("Report.eCTD.FileType")
                    },
                    new ReportColumn() {
                        Field = "fileId",
                        Title = ResourceManager.GetString("Report.eCTD.FileID")
                    },
                    new ReportColumn() {
                        Field = "bindVersion",
                        Title = ResourceManager.GetString("Report.eCTD.BindVersion")
                    },
                    new ReportColumn() {
                        Field = "outputPDFVersion",
                        Title = ResourceManager.GetString("Report.eCTD.OutputPDFVersion")
                    },
                    new ReportColumn() {
                        Field = "isPdf",
                        Title = ResourceManager.GetString("Report.Publisher.IsPDF")
                    },
                    new ReportColumn() {
                        Field = "isLatest",
                        Title = ResourceManager.GetString("Report.Publisher.Is Latest")
                    },
                    new ReportColumn() {
                        Field = "location",
                        Title = ResourceManager.GetString("Report.Publisher.Location")
                    },
                    new ReportColumn() {
                        Field = "nodekey",
                        Title = ResourceManager.GetString("Report.Pub.NodeKey")
                    }
            };
            // Reading from DefaultView carries over the sort and leaves out deleted rows. The
            // projection is lazy, so Count below enumerates it once to get the total.
            ds.Data = dtReport.DefaultView.OfType<DataRowView>().Select(row => new
            {
                publication = row["Publication"],
                volume = row["Volume"],
                status = row["Status"],
                dms = row["DMS"],
                fileType = row["File Type"],
                isPdf = row["IsPDF"],
                location = row["Location"],
                fileTitle = row["File Title"],
                fileId = row["File ID"],
                bindVersion = row["Bind Version"],
                outputPDFVersion = row["Output PDF Version"],
                isLatest = row["isLatest"],
                dmsvolume = row["DMS Volume"],
                nodekey = row["Node Key"]
            });
            ds.Total = ds.Data.Count();
            return ds;
        }
    }
}
