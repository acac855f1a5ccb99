using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.eCTD
{
    public class FileStatus : AbstractEctdReport
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IDBDmsDocumentRepository _dbDmsDocumentRepository;
        [Dependency]
        public Func<IDBDmsDocumentRepository> GetDBDmsDocumentRepository { get; set; }

        protected IDBDmsDocumentRepository DBDmsDocumentRepository
        {
            get
            {
                // The repository is resolved once from the injected factory and then reused. It
                // stays null if no factory was injected.
                if (_dbDmsDocumentRepository == null && GetDBDmsDocumentRepository != null)
                {
                    _dbDmsDocumentRepository = GetDBDmsDocumentRepository();
                }

                return _dbDmsDocumentRepository;
            }
        }
        /// <summary>
        /// These two fields are filled by GetData and read by FormatFS, so they must be set before
        /// FormatFS runs and they hold the values of the most recent request.
        /// </summary>
        private string _module = string.Empty;
        private bool _checkForNewVersion = false;

        public override string Category => "Tracking";

        public override string Product => "eCTDXPress";

        public override string Name => ResourceManager.GetString("Report.eCTD.FileStatus");

        public override string Description => ResourceManager.GetString("Report.eCTD.DetailAboutFileTypeOfAnyFileAdded");

        public override long ID => -1008;

        public override IList<ReportVariable> GetVariables()
        {
            var variables = new List<ReportVariable>();

            var variable = new ReportVariable(this)
            {
                ID = 1,
                Name = "Report.eCTD.Application",
                Type = DataType.SimpleCombobox,
                Description = "Report.eCTD.Application",
                DefaultValue = string.Empty
            };
            variables.Add(variable);

            variable = new ReportVariable(this)
            {
                ID = 2,
                Name = "Report.eCTD.Sequence",
                Type = DataType.SimpleCombobox,
                Description = "Report.eCTD.Sequence",
                DefaultValue = string.Empty,
                DependableColumns = new[] { "Application" }
            };
            variables.Add(variable);

            variable = new ReportVariable(this)
            {
                ID = 3,
                Name = "Report.eCTD.Module",
                Type = DataType.List,
                Description = "Report.eCTD.Module",
                DefaultValue = "[ALL]"
            };
            variables.Add(variable);

            variable = new ReportVariable(this)
            {
                ID = 4,
                Name = "Report.eCTD.Status",
                Type = DataType.List,
                Description = "Report.eCTD.Status",
                DefaultValue = "[ALL]"
            };
            variables.Add(variable);

            variable = new ReportVariable(this)
            {
                ID = 5,
                Name = "Report.eCTD.DMS",
                Type = DataType.List,
                DefaultValue = "[ALL]"
            };
            variables.Add(variable);

            variable = new ReportVariable(this)
            {
                ID = 6,
                Name = "Report.Pub.CheckForNewVersion",
                Type = DataType.Checkbox,
                Description = "Report.Pub.CheckForNewVersion",
                DefaultValue = false
            };
            variables.Add(variable);

            variables.ForEach(v =>
            {
                // Name and Description hold resource keys until this point and are replaced in
                // place by their translations. The DMS variable has no Description, which is why
                // the null check is needed.
                v.Name = ResourceManager.GetString(v.Name);
                if (v.Description != null)
                {
                    v.Description = ResourceManager.GetString(v.Description);
                }
            });

            return variables;
        }

        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            switch (var.ID)
            {
                case 1: // Application
                    return GetApplicationList(string.Empty);

                case 2: // Submission Sequence
                    // The sequence list depends on the application criterion with ID 1. This
                    // matches the DependableColumns setting of variable 2.
                    return GetSubmissionNotDeleteList(Convert.ToString(dataRequest.GetCriteriaValueById(1)), string.Empty);

                case 3: // Module:
                    return this.ReportUtility.GetModuleList();
                case 4: // Status:
                    // These strings other than "[ALL]" are parsed as LeafStatus names in GetData,
                    // so they must match the enum member names.
                    return new[] { "[ALL]", "Unlocked", "Locked", "Compiled", "Finalized" };
                case 5: // DMS:
                    return this.ReportUtility.GetDmsList();
            }
            return base.GetDataListForVariable(dataRequest, var);
        }

        public override ReportDataSource GetData(DataRequest dataRequest)
        {
            try
            {
                // Criteria are read by position, and the positions follow the variable IDs 1 to 6
                // in GetVariables. Reordering the variables changes what each index means.
                string application = dataRequest.CriteriaValues[0].Value.ToString();
                string sequenceNum = dataRequest.CriteriaValues[1].Value.ToString();
                // "[SELECT]" is the placeholder value of the combo boxes. It is rejected with its
                // own message so the user knows which choice is missing.
                if (string.IsNullOrEmpty(application) || string.IsNullOrEmpty(sequenceNum))
                    throw new CustomException(ResourceManager.GetString("Report.ISM.PropertyValueIsNotValid"));
                if (application == "[SELECT]")
                    throw new CustomException(ResourceManager.GetString("Report.eCTD.SelectAnApplicationFromTheList"));
                if (sequenceNum == "[SELECT]")
                    throw new CustomException(ResourceManager.GetString("Report.eCTD.SelectASequenceFromTheList"));

                _module = dataRequest.CriteriaValues[2].Value.ToString();
                var status = dataRequest.CriteriaValues[3].Value.ToString();
                // -1 is passed to the repository when "[ALL]" is chosen. Any other status must be
                // a LeafStatus name, otherwise Enum.Parse throws and the general catch reports the
                // error.
                var status1 = -1;
                if (status != "[ALL]")
                {
                    status1 = Convert.ToInt32(Enum.Parse(typeof(LeafStatus), status));
                }

                var dms = dataRequest.CriteriaValues[4].Value.ToString();
                _checkForNewVersion = Convert.ToBoolean(dataRequest.CriteriaValues[5].Value);
                var dt = DBDmsDocumentRepository.GetDmsDocumentStatusForReport(application, sequenceNum, status1, dms);

                return this.ReportUtility.ApplyDataRequestOption(this.GetReportDataSource(FormatFS(dt, dataRequest.UseDefaultSort())), dataRequest);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                var messageFault = faultEx.CreateMessageFault();

                // The CustomErrorDetail text is preferred when the fault carries one. Otherwise
                // the fault's own message is returned.
                if (messageFault.HasDetail)
                {
                    var errorDetail = GetCustomErrorDetail(messageFault);
                    if (errorDetail != null)
                    {
                        Log.Error(errorDetail.ErrorDetails, faultEx);
                        return new ReportDataSource() { ErrorMessage = errorDetail.ErrorDetails };
                    }
                }

                return new ReportDataSource() { ErrorMessage = faultEx.Message };
            }
            catch (CustomException cusEx)
            {
                Log.Error(cusEx.Message, cusEx);
                return new ReportDataSource() { ErrorMessage = cusEx.Message };
            }
            catch (Exception e)
            {
                var logHelper = new ApiLogHelper();
                var message = logHelper.HandleMessageException(e);
                return new ReportDataSource() { ErrorMessage = message };
            }
        }

        private DataTable FormatFS(DataTable dtReport, bool useDefaultSort)
        {
            string module;
            var moduleSel = _module;
            // This finds M1 to M5 either at the start of the location followed by a slash, or
            // between slashes later on. For example, "M3/32-BODY/a.pdf" gives M3 and
            // "ROOT/M2/x.pdf" gives M2. It is used only when the row has no Module value.
            var r1 = new Regex(@"(^(?<Module>M[1-5])/)|(\s*/(?<Module>M[1-5])/)");
            dtReport.Columns.Add("Output PDF Version");
            dtReport.Columns.Add("IsLatest");

            foreach (DataRow row in dtReport.Rows)
            {
                if (Convert.ToInt32(row["IsDeleted"]) == 1)
                {
                    // Deleted rows stay in the table with a Deleted state. DefaultView, which
                    // GetReportDataSource reads, leaves them out, so this is how every filter in
                    // this loop removes a row from the report.
                    row.Delete();
                }
                else
                {
                    string location = row["Location"].ToString();
                    module = row["Module"].ToString();
                    try
                    {
                        if (!StringHelper.IsNullOrEmpty(module, true))
                        {
                            // This takes the single character two places after the first dash and
                            // prefixes it with M. For example, "eCTD - 3 Quality" becomes "M3". If
                            // there is no dash, IndexOf returns -1, so the second character is
                            // taken. A string too short for this throws, and the catch below drops
                            // the row.
                            module = module.Substring(module.IndexOf("-") + 2, 1).ToUpper();
                            row["Module"] = "M" + module;
                        }
                        else
                        {
                            module = location;
                            if (StringHelper.IsNullOrEmpty(module, true))
                            {
                                row.Delete();
                                continue;
                            }

                            // The location is upper-cased first so that a lower-case path such as
                            // "m3/" still matches the upper-case pattern.
                            module = module.ToUpper();
                            var m1 = r1.Match(module);

                            if (m1.Success)
                            {
                                row["Module"] = m1.Groups["Module"].Value;
                            }
                            else
                            {
                                row.Delete();
                                continue;
                            }
                        }

                        // The module filter is applied after normalisation, so the selected value
                        // must be in the "M1".."M5" form.
                        if (moduleSel != "[ALL]")
                        {
                            if (moduleSel != row["Module"].ToString())
                            {
                                row.Delete();
                                continue;
                            }
                        }

                        // show PDFVersion
                        row["Output PDF Version"] = "Default";
                        if (!string.IsNullOrEmpty(location))
                        {
                            // The text after '#' is the PDF version, for example "m1/a.pdf#1.4"
                            // gives "1.4". A '#' at index 0 or as the last character leaves
                            // "Default" in place.
                            int hashIndex = location.IndexOf("#");
                            if (hashIndex > 0 && hashIndex < location.Length - 1) row["Output PDF Version"] = location.Substring(hashIndex + 1);
                        }
                    }
                    catch
                    {
                        row.Delete();
                        continue;
                    }

                    // The stored status number is turned into its LeafStatus name for display.
                    row["Status"] =
                        Enum.GetName(typeof(LeafStatus), Convert.ToInt32(row["Status"]));

                    var fileType = row["File Type"].ToString().TrimStart('.');
                    row["File Type"] = fileType;
                    // Single quotes in titles are escaped with a backslash.
                    row["Title"] = row["Title"].ToString().Replace("'", @"\'");
                    row["IsLatest"] = string.Empty;
                    // Backslashes in file IDs and volumes are turned into forward slashes before
                    // they are shown or passed to IsLatestVersion.
                    row["File ID"] = row["File ID"].ToString().Replace("\\", "/");
                    row["Volume"] = row["Volume"].ToString().Replace("\\", "/");
                    bool dmsCanSupportVersion = false;
                    // A repository and an endpoint lookup are made for every remaining row, keyed
                    // by that row's DMS.
                    using (var dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                    {
                        var dmsEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(row["DMS"].ToString());
                        dmsCanSupportVersion = dmsMetaRepository.CanSupportVersion(dmsEndpoint);
                    }

                    // The version check runs only when the user asked for it and the row's DMS
                    // reports version support. Otherwise IsLatest stays empty.
                    if (dmsCanSupportVersion && _checkForNewVersion)
                    {
                        var dms = row["DMS"].ToString();
                        var volume = row["Volume"].ToString();
                        var fileId = row["File ID"].ToString();
                        var bindVersion = row["Bind Version"].ToString();
                        try
                        {
                            // Lower-casing gives "true" or "false". A failed lookup fills the cell
                            // with a message rather than dropping the row.
                            row["IsLatest"] = this.ReportUtility
                                .IsLatestVersion(volume, dms, fileId, bindVersion).ToString().ToLower();
                        }
                        catch (Exception)
                        {
                            row["IsLatest"] = "Cannot Retrieve File Information";
                        }
                    }
                }
            }
            // These columns are needed inside the loop and are removed only after it finishes.
            dtReport.Columns.Remove("IsDeleted");
            dtReport.Columns.Remove("Location");

            return dtReport;
        }

        private ReportDataSource GetReportDataSource(DataTable dtReport)
        {
            // A table without columns yields null instead of a data source.
            if (dtReport.Columns.Count == 0) return null;
            var dataSource = new ReportDataSource
            {
                Columns = new ReportColumn[] {new ReportColumn{ Field = "module", Title = "Report.eCTD.Module"},
                                              new ReportColumn{ Field = "dms", Title ="Report.eCTD.DMS"},
                                              new ReportColumn{ Field = "status", Title = "Report.eCTD.Status"},
                                              new ReportColumn{ Field= "fileType", Title = "Report.eCTD.FileType"},
                                              new ReportColumn{ Field = "title", Title = "Report.eCTD.Title"},
                                              new ReportColumn {Field = "volume", Title = "Report.Pub.Volume"},
                                              new ReportColumn{ Field="fileId",Title="Report.eCTD.FileID"},
                                              new ReportColumn{ Field="bindVersion", Title = "Report.eCTD.BindVersion"},
                                              new ReportColumn{ Field="pdfVersion", Title = "Report.eCTD.OutputPDFVersion"},
                                              new ReportColumn{ Field="isLatest",Title="Report.eCTD.IsLatest"}
                },
                Data = dtReport.DefaultView.OfType<DataRowView>().Select(row =>
                    new
                    {
                        module = row["Module"],
                        dms = row["DMS"],
                        status = row["Status"],
                        fileType = row["File Type"],
                        title = row["Title"],
                        volume = row["Volume"],
                        fileId = row["File ID"],
                        bindVersion = row["Bind Version"],
                        pdfVersion = row["Output PDF Version"],
                        isLatest = row["IsLatest"]
                    }
                )
            };

            foreach (var column in dataSource.Columns)
            {
                column.Title = ResourceManager.GetString(column.Title);
            }

            // The row count is taken from the projected view, so rows marked deleted are not
            // counted.
            dataSource.Total = dataSource.Data.Count();
            return dataSource;
        }
    }
}
