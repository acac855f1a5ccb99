/*
 * Builds a sequence tracking report that lists, for each chosen region, the submitted sequences of
 * eCTD applications with their submission type and date. GetVariables declares three chained
 * criteria (region, application, sequence), and GetDataListForVariable fills each list from the
 * value picked in the previous one. GetData stores the chosen values in instance fields, then
 * collects compile dates from the job queue keyed by "application-sequence". It hands that map to
 * each region's package to build a region table, merges the tables into one five-column table and
 * wraps it as a ReportDataSource. The fields are set only by GetData, so GetRegionTable and
 * FormatDataSet rely on GetData having run first in the same call. Failures are returned as an
 * ErrorMessage on the result rather than thrown to the caller.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.ISM.Report.Logic.Reports;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Unity;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.eCTD
{
    /// <summary>
    /// Represents eCTD Sequence Tracking report
    /// </summary>
    public class SequenceTracking : AbstractEctdReport
    {
        /// <summary>
        /// Get Regional List
        /// </summary>
        private IEnumerable<IRegionalObject> _regionalList;
        /// <summary>
        /// Regional List
        /// </summary>
        public IEnumerable<IRegionalObject> RegionalList => _regionalList ?? (_regionalList = ReportUtility.RegionalObject.GetRegionalDescriptionList(false)
                .Where(x => !string.IsNullOrEmpty(x.Description))
                .OrderBy(x => x.Description));

        /// <summary>
        /// Delegate to DB calls
        /// </summary>
        [Dependency]
        public Func<IDBSubmissionRepository> GetDBSubmissionRepository { get; set; }

        /// <summary>
        /// DB calls
        /// </summary>
        private IDBSubmissionRepository _dbSubmissionRepository;
        /// <summary>
        /// The repository is created once, on first use, from the injected factory and then reused.
        /// If the factory was never injected, the property yields null and is tried again on the
        /// next access.
        /// </summary>
        protected IDBSubmissionRepository SubmissionRepository => _dbSubmissionRepository ?? (_dbSubmissionRepository = GetDBSubmissionRepository?.Invoke());
        /// <summary>
        /// Ectd Template Delegate to WCF Service
        /// </summary>
        [Dependency]
        public Func<IDBEctdTemplateRepository> GetDBEctdTemplateRepository { get; set; }

        /// <summary>
        /// DB calls
        /// </summary>
        private IDBEctdTemplateRepository _dbEctdTemplateRepository;
        /// <summary>
        /// Created lazily like the other repositories; GetApplicationRegion uses it to look up the
        /// template type of an application.
        /// </summary>
        protected IDBEctdTemplateRepository EctdTemplateRepository => _dbEctdTemplateRepository ?? (_dbEctdTemplateRepository = GetDBEctdTemplateRepository?.Invoke());
        /// <summary>
        /// Application Delegate to WCF Service
        /// </summary>
        [Dependency]
        public Func<IDBApplicationRepository> GetDBApplicationRepository { get; set; }

        /// <summary>
        /// DB calls
        /// </summary>
        private IDBApplicationRepository _dbApplicationRepository;
        /// <summary>
        /// Created lazily; GetApplications uses it to list the applications of a region.
        /// </summary>
        protected IDBApplicationRepository ApplicationRepository => _dbApplicationRepository ?? (_dbApplicationRepository = GetDBApplicationRepository?.Invoke());

        [Dependency]
        public Func<IDBJobQueueRepository> GetDBJobQueueRepository { get; set; }
        private IDBJobQueueRepository _dbJobQueueRepository;
        /// <summary>
        /// Created lazily; GetSuccessCompiledSubmissions reads the finished compile jobs through
        /// it.
        /// </summary>
        protected IDBJobQueueRepository DBJobQueueRepository => _dbJobQueueRepository ?? (_dbJobQueueRepository = GetDBJobQueueRepository?.Invoke());
        /// <summary>
        /// These three fields hold the criteria of the current GetData call and are read later by
        /// GetRegionTable and FormatDataSet. They keep the previous call's values until GetData
        /// overwrites them.
        /// </summary>
        private string _regional = null;
        private string application = string.Empty;
        private string sequence = string.Empty;

        /// <summary>
        /// Get The Category Name of the Report
        /// </summary>
        public override string Category => "Tracking";
        /// <summary>
        /// Get Name of the product
        /// </summary>
        public override string Product
        {
            get { return "eCTDXPress"; }
        }

        /// <summary>
        /// Get Name of the Report
        /// </summary>
        public override string Name => ResourceManager.GetString("Report.eCTD.SequenceTracking");
        /// <summary>
        /// Get the Description of the Report
        /// </summary>
		public override string Description => ResourceManager.GetString("Report.eCTD.SubmissionSubmittedToEURegionalsCountriesOfApplication.");

        /// <summary>
        /// Get ID of the Report
        /// </summary>
        public override long ID => -1010;
        /// <summary>
        /// Get Variables of the Report
        /// </summary>
        /// <returns>List of ReportVariable</returns>
		public override IList<ReportVariable> GetVariables()
        {

            // The IDs 1 to 3 must match the cases in GetDataListForVariable, and the order of
            // adding must match the positional reads CriteriaValues[0..2] in GetData. Reordering
            // these entries would make GetData read the wrong criterion.
            var criterias = new List<ReportVariable>();
            var secureCriteria = new ReportVariable(this)
            {
                ID = 1,
                Name = "Report.eCTD.Regional",
                Type = DataType.Choice,
                DefaultValue = "[ALL]"
            };
            criterias.Add(secureCriteria);

            secureCriteria = new ReportVariable(this)
            {
                ID = 2,
                Name = "Report.eCTD.Application",
                Type = DataType.MultipleChoice,
                DefaultValue = "[ALL]",
                DependableColumns = new string[] { "Regional" }
            };
            criterias.Add(secureCriteria);

            secureCriteria = new ReportVariable(this)
            {
                ID = 3,
                Name = "Report.eCTD.Sequence",
                Type = DataType.MultipleChoice,
                DefaultValue = "[ALL]",
                DependableColumns = new string[] { "Application" }
            };
            criterias.Add(secureCriteria);

            foreach (var criteria in criterias)
            {
                // Names start as resource keys and are replaced here with their localized text, so
                // the keys are no longer available after this loop.
                criteria.Name = ResourceManager.GetString(criteria.Name);
            }

            return criterias;
        }

        /// <summary>
        /// Get DataList for Selected Variable
        /// </summary>
        /// <param name="dataRequest">dataRequest</param>
        /// <param name="var">var</param>
        /// <returns>IEnumerable</returns>
        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            // Each list depends on the value already chosen for the criterion before it: regions
            // need nothing, applications need the region, and sequences need the application.
            switch (var.ID)
            {
                case 1:
                    // Only regions with a non-empty description are offered, sorted by that
                    // description, because the description later becomes the region's table and
                    // column name.
                    return ReportUtility.StringList(true, RegionalList.Select(x => x.Name));
                case 2:
                    // The region value may be "[ALL]", and it is passed unchanged to the
                    // application lookup.
                    var region = Convert.ToString(dataRequest.GetCriteriaValueById(1));
                    return ReportUtility.StringList(true, GetApplications(region));
                case 3:
                    var applicationName = Convert.ToString(dataRequest.GetCriteriaValueById(2));
                    // Sequences come from the base class's non-deleted submission list for the
                    // chosen application, always with the "[ALL]" filter.
                    return GetSubmissionNotDeleteList(applicationName, "[ALL]");

            }

            // Any other variable ID falls back to the base implementation.
            return base.GetDataListForVariable(dataRequest, var);
        }

        /// <summary>
        /// Called To Get the Actual Data to Generate Report
        /// </summary>
        /// <param name="dataRequest">dataRequest</param>
        /// <returns>ReportDataSource</returns>
        public override ReportDataSource GetData(DataRequest dataRequest)
        {
            try
            {
                // Values are read by position, not by ID, so they depend on the order set in
                // GetVariables. A null value throws here, and the general catch below turns that
                // into an error message.
                _regional = dataRequest.CriteriaValues[0].Value.ToString();
                application = dataRequest.CriteriaValues[1].Value.ToString();
                sequence = dataRequest.CriteriaValues[2].Value.ToString();

                //Condition added to ignore validation for the valid regional name if application is [All]
                if (application != "[ALL]")
                {
                    //Validation to check valid regional name 
                    if (_regional == "[ALL]")
                    {
                        // When a specific application is chosen with region "[ALL]", the region is
                        // taken from the application's template type. For example, an application
                        // whose first template row has Type "eu" gives "EU". An empty result means
                        // the application has no template, which is reported as an invalid name.
                        _regional = GetApplicationRegion(application);
                        if (_regional == string.Empty)
                        {
                            throw new CustomException(ResourceManager.GetString("Report.eCTD.InvalidApplicationName"));
                        }
                    }
                }

                //Validate sequence name 
                if (string.IsNullOrEmpty(sequence))
                {
                    throw new CustomException(ResourceManager.GetString("Report.ISM.PropertyValueIsNotValid"));
                }

                // The map of compile dates is built once and shared by every region table below.
                // For "[ALL]" the application value is passed to the job queue as it stands.
                SortedList<string, DateTime> successCompiledSubs = GetSuccessCompiledSubmissions(application);

                List<DataTable> regionalData = new List<DataTable>();
                // A single region yields one table. For "[ALL]", one table is built per region in
                // RegionalList, and any of these may be null; FormatDataSet skips those.
                if (_regional != "[ALL]")
                    regionalData.Add(GetRegionTable(_regional, successCompiledSubs));
                else
                {
                    foreach (var item in RegionalList)
                    {
                        regionalData.Add(GetRegionTable(item.Name, successCompiledSubs));
                    }
                }

                DataTable dtReport = FormatDataSet(regionalData, dataRequest.UseDefaultSort());

                // The merged table is converted to the UI model first, and only then are the
                // request's options applied to it.
                return ReportUtility.ApplyDataRequestOption(GetReportDataSource(dtReport), dataRequest);
            }
            catch (FaultException soapEx)
            {
                // A service fault may carry a custom error detail; its text is logged and returned
                // in preference to the fault's own message.
                MessageFault fault = soapEx.CreateMessageFault();
                if (fault.HasDetail)
                {
                    var customErrorDetail = GetCustomErrorDetail(fault);
                    if (customErrorDetail != null)
                    {
                        Log.Error(customErrorDetail.ErrorDetails, soapEx);
                        return new ReportDataSource { ErrorMessage = customErrorDetail.ErrorDetails };
                    }

                }
                return new ReportDataSource { ErrorMessage = soapEx.Message };
            }
            catch (CustomException customEx)
            {
                Log.Error(customEx.Message, customEx);
                return new ReportDataSource { ErrorMessage = customEx.Message };
            }
            catch (Exception ex)
            {
                // Any other exception is turned into a user message by ApiLogHelper, and an error
                // result is returned instead of rethrowing.
                string message = new ApiLogHelper().HandleMessageException(ex);
                return new ReportDataSource { ErrorMessage = message };
            }
        }


        /// <summary>
        /// Picks the region's DTD entry with the highest RegionDTDVersion (the name is matched
        /// without regard to case) and finds the package registered under that full name. It
        /// returns null when no DTD is known, the package is not an IClientMefPackage, or the
        /// package has no sequence tracking report. RegionalList names must be unique, or
        /// ToDictionary throws. The table is named after the region's description, for example
        /// "Europe" for region "EU", and FormatDataSet relies on that name.
        /// </summary>
        private DataTable GetRegionTable(string regionName, SortedList<string, DateTime> successCompiledSubs)
        {
            var regDtdInfo = TrsApplication.RegionDtdInfos.Where(r1 => r1.RegionName.Equals(regionName, StringComparison.CurrentCultureIgnoreCase)).OrderByDescending(t => t.RegionDTDVersion).Select(t => t.FullName).FirstOrDefault();
            if (string.IsNullOrEmpty(regDtdInfo))
                return null;
            var clsObj = TrsApplication.FindMEFPackage(regDtdInfo) as IClientMefPackage;
            DataTable regionalData = clsObj?.SequenceTrackingReport?.FormatRegionReport(successCompiledSubs, regionName, RegionalList.ToDictionary(x => x.Name), application, sequence);
            if (regionalData != null)
                regionalData.TableName = RegionalList.Where(x => x.Name == regionName).Select(x => x.Description).FirstOrDefault();
            return regionalData;
        }

        /// <summary>
        /// Format Dataset into DataTable for Getting Report Data
        /// </summary>
        /// <param name="DataRequest for filter conditions and Dataset for actual data">dataset and dataRequest</param>
        /// <returns>DataTable</returns>
        private DataTable FormatDataSet(List<DataTable> RegionalData, bool useDefaultSort)
        {
            // The result always has the same five untyped (string) columns, whatever the regional
            // value.
            DataTable dtReport = SetCustomTable(_regional);
            foreach (var regionData in RegionalData)
            {
                if (regionData == null)
                    continue;
                foreach (DataRow row in regionData.Rows)
                {
                    // The table name serves both as the Region value and as the name of the column
                    // holding the date. A region table therefore has to contain a column named
                    // after its own description, for example row["Europe"]. Passing true accepts
                    // the row at once, so it is not left as an added change.
                    dtReport.LoadDataRow(new object[] { row["Application ID"], row["Sequence"], row["Submission Type"],
                        regionData.TableName, row[regionData.TableName]}, true);
                }
            }
            // The columns hold strings, so this sort compares Application ID and then Sequence as
            // text, not as numbers.
            if (useDefaultSort)
                dtReport.DefaultView.Sort = "Application ID,Sequence";
            return dtReport;
        }

        /// <summary>
        /// This Method sets the Column Name On result Data
        /// </summary>
        private DataTable SetCustomTable(string regional)
        {
            DataTable dtReport = new DataTable();
            dtReport.Columns.Add(new DataColumn("Application ID"));
            dtReport.Columns.Add(new DataColumn("Sequence"));
            dtReport.Columns.Add(new DataColumn("Submission Type"));
            dtReport.Columns.Add(new DataColumn("Region"));
            dtReport.Columns.Add(new DataColumn("Submission Date"));
            return dtReport;
        }

        /// <summary>
        /// Each finished compile job stores its source application and sequence in an XML Options
        /// field. These become the key, for example "A1-0003" from values "A1" and "0003". Only the
        /// first EndDate seen for a key is kept, so later rows with the same key are ignored. A row
        /// whose EndDate is not a DateTime fails the cast and is skipped silently by the empty
        /// catch. Missing option elements give null parts, which concatenate to the key "-".
        /// </summary>
        private SortedList<string, DateTime> GetSuccessCompiledSubmissions(string app)
        {
            var successCompiledSubs = DBJobQueueRepository.GetSuccessCompiledSubmissions(app);
            SortedList<string, DateTime> submissions = new SortedList<string, DateTime>();
            foreach (DataRow dr in successCompiledSubs.Rows)
            {
                try
                {
                    JobOptions options = new JobOptions(dr["Options"].ToString());
                    string srcAppName, srcSeqNumber;
                    srcAppName = options.SourceApplicationName;
                    srcSeqNumber = options.SourceSequenceNumber;
                    var key = srcAppName + "-" + srcSeqNumber;
                    if (!submissions.ContainsKey(key))
                    {
                        submissions[key] = (DateTime)dr["EndDate"];
                    }
                }
                catch { }
            }

            return submissions;
        }

        /// <summary>
        /// Only the first row's Type is used, uppercased; when there are no rows, the empty string
        /// tells GetData the application is unknown.
        /// </summary>
        private string GetApplicationRegion(string applicationName)
        {
            string region = string.Empty;
            DataTable dtregion = EctdTemplateRepository.GetTemplateType(applicationName);
            if (dtregion.Rows.Count > 0)
            {
                region = dtregion.Rows[0]["Type"].ToString().ToUpper();
            }
            return region;
        }

        /// <summary>
        /// GetApplications method retrieves applications associated with a specific regional code by querying the application repository and returning a list of application names.
        /// </summary>
        private IEnumerable GetApplications(string regional)
        {
            // The names are produced lazily from the returned table's ApplicationName column; a
            // null value becomes an empty string through Convert.ToString.
            var apps = ApplicationRepository.GetApplicationByRegional(regional);
            return apps.Rows.OfType<DataRow>()
                    .Select(row => Convert.ToString(row["ApplicationName"]));
        }

        /// <summary>
        /// Convert Data to UIModel. Adding Header Column with display name and Data
        /// </summary>
        /// <param name="DataTable dtReport">dtReport</param>
        /// <returns>ReportDataSource</returns>
        private ReportDataSource GetReportDataSource(DataTable dtReport)
        {
            // A table without columns gives a null data source, which is passed on unchanged to
            // ApplyDataRequestOption.
            if (dtReport.Columns.Count == 0)
                return null;

            ReportDataSource ads = new ReportDataSource
            {
                Columns = new List<ReportColumn>
                    {
                        new ReportColumn { Field = "applicationID", Title = "Report.eCTD.ApplicationID", },
                        new ReportColumn { Field = "sequence", Title = "Report.eCTD.Sequence", },
                        new ReportColumn { Field = "submissionType", Title = "Report.eCTD.SubmissionType"},
                        new ReportColumn { Field = "region", Title = "Report.eCTD.Region"},
                        new ReportColumn { Field = "submissionDate", Title = "Report.eCTD.SubmissionDate"}
                    }
            };

            // Rows are read through DefaultView, so the sort set in FormatDataSet applies. The
            // anonymous property names must match the Field values of the columns above.
            var data = from DataRowView row in dtReport.DefaultView
                       select new { applicationID = row["Application ID"], sequence = row["Sequence"], submissionType = row["Submission Type"], region = row["Region"], submissionDate = row["Submission Date"] };
            ads.Data = data;
            // Count enumerates the deferred query once just to fill Total; Data stays a query over
            // the view.
            ads.Total = ads.Data.Count();

            foreach (var col in ads.Columns)
                col.Title = ResourceManager.GetString(col.Title);

            return ads;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Wraps a job's XML options string. If the XML is malformed, the error is only logged at
        /// debug level and the document stays empty, so every property then returns null.
        /// </summary>
        public class JobOptions
        {
            private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            private readonly XmlDocument _document = new XmlDocument();

            /// <summary>
            /// Create JobOptions object from xml options
            /// </summary>
            /// <param name="options">job options as xml</param>
            public JobOptions(string options)
            {
                try
                {
                    _document.LoadXml(options);
                }
                catch (Exception e)
                {
                    _log.Debug("JobOptions", e);
                }
            }

            public string SourceApplicationName
            {
                get { return GetStringValue("SourceApplicationName"); }
            }

            public string SourceSequenceNumber
            {
                get { return GetStringValue("SourceSequenceNumber"); }
            }

            /// <summary>
            /// Get string attribute value from job options
            /// </summary>
            /// <param name="name">name</param>
            /// <returns>value</returns>
            private string GetStringValue(string name)
            {
                // The default passed here is null, so a missing element yields null, not an empty
                // string.
                object value = GetValue(name, null);
                return value?.ToString();
            }

            /// <summary>
            /// Get attribute value from job options
            /// </summary>
            /// <param name="name">name</param>
            /// <returns>value</returns>
            private object GetValue(string name, object defaultValue)
            {
                try
                {
                    // The first element with this tag name anywhere in the document is used, and
                    // its "value" attribute is returned. When the element exists but has no such
                    // attribute, XmlElement.GetAttribute returns an empty string rather than the
                    // default.
                    var nodes = _document.GetElementsByTagName(name);
                    if (nodes.Count > 0)
                    {
                        var node = (XmlElement)nodes[0];
                        return node.GetAttribute("value");
                    }
                }
                catch (Exception e)
                {
                    _log.Debug("GetValue", e);
                }
                return defaultValue;
            }
        }
    }
}
