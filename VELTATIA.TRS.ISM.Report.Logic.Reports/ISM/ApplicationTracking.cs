/*
 * Builds a tracking report that lists granted eCTD applications and paper publications together,
 * with each one's format, submission or application type, drug product and region. GetVariables
 * defines four multiple-choice filters, and GetDataListForVariable supplies their choice lists.
 * GetData stores the chosen values in fields, fetches application metadata from the repository,
 * and passes it through Format and GetReportDataSource. Format adds eCTD rows from the
 * granted-application data set and then calls FormatPublication for paper rows. Both read the
 * filter fields, so GetData must set them first. Repositories, data sets and the region list come
 * from injected factories on first use and are cached for the life of the instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using MetaData = VELTATIA.TRS.Common.Core.Logic.MetaData;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.ISM.Region.Core.Base.Interface;
using VELTATIA.TRS.ISM.Report.Interface;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.ISM.Report.Logic.Reports.eCTD;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.ISM
{
    public class ApplicationTracking : AbstractEctdReport
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IDBEctdMetaDataRepository _dbEctdMetaDataRepository;
        private IMetadataNameValue _metadataNameValue;

        /// <summary>
        /// Unity fills this factory by property injection. The property below calls it once and
        /// keeps the result.
        /// </summary>
        [Dependency]
        protected Func<IDBEctdMetaDataRepository> GetDBEctdMetaDataRepository { get; set; }

        public IDBEctdMetaDataRepository DBEctdMetaDataRepository
        {
            get
            {
                // If no factory was injected this returns null and keeps returning null. A factory
                // set later is still picked up, because the cache stays empty until creation
                // succeeds.
                if (_dbEctdMetaDataRepository == null && GetDBEctdMetaDataRepository != null)
                {
                    _dbEctdMetaDataRepository = GetDBEctdMetaDataRepository();
                }

                return _dbEctdMetaDataRepository;
            }
        }

        /// <summary>
        /// GetData fills these from the request's first four criteria, and Format and
        /// FormatPublication read them. The value "[ALL]" means that filter is off.
        /// </summary>
        private string _drug = string.Empty;
        private string _appFormat = string.Empty;
        private string _appType = string.Empty;
        private string _appID = string.Empty;

        /// <summary>
        /// FormatPublication calls this once per paper publication, so each publication's options
        /// are parsed into a fresh object.
        /// </summary>
        [Dependency]
        public Func<PubOptions> CreatePubOptions { get; set; }

        [Dependency]
        public Func<MetaData> GetCommonMetaData { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.Region.Core.Base.Logic.PubPublication> CreatePubPublication { get; set; }

        /// <summary>
        /// Used in two ways: once for the cached MetadataNameValue below, and again for one new
        /// instance per metadata row in FormatPublication.
        /// </summary>
        [Dependency]
        public Func<IMetadataNameValue> CreateMetadataNameValue { get; set; }

        public IMetadataNameValue MetadataNameValue
        {
            get
            {
                // If no factory was injected this stays null, and DSPubMetadataNameValue would
                // then have nothing to call.
                if (_metadataNameValue == null)
                {
                    if(CreateMetadataNameValue != null)
                    {
                        _metadataNameValue = CreateMetadataNameValue();
                    }
                }
                return _metadataNameValue;
            }
        }

        private DataSet _dsGrantedAppDS = null;
        /// <summary>
        /// Granted eCTD applications for the logged-in user. They are loaded on first use and
        /// shared by the application ID choice list and Format.
        /// </summary>
        private DataSet DSGrantedApp
        {
            get
            {
                if (_dsGrantedAppDS == null)
                {
                    _dsGrantedAppDS = EctdApplication.GetGrantedApplicationDataSet(ServiceHelper.LoginService.User, true, false);
                }
                return _dsGrantedAppDS;
            }
        }

        /// <summary>
        /// Names of the known regions. Format and FormatPublication fill the Region column only
        /// when the value appears in this list; any other value leaves the cell empty.
        /// </summary>
        public IList<string> Regions
        {
            get
            {
                if (_regions == null)
                {
                    _regions = ReportUtility.RegionalObject.GetRegionalList()
                                            .Select(x => x.Name)
                                            .ToList();
                }

                return _regions;
            }
        }
        private IList<string> _regions = null;

        private PubPublicationCollection _pubColl = null;
        /// <summary>
        /// Cached granted publications. Case 4 of GetDataListForVariable reloads this field
        /// directly, so after a choice list is built the cache holds that newer collection.
        /// </summary>
        private PubPublicationCollection IsmPubPublicationCollection
        {
            get
            {
                if (_pubColl == null)
                {
                    _pubColl = (PubPublicationCollection)CreatePubPublication().GetGrantedPubPublications();
                }
                return _pubColl;
            }
        }
        private DataSet _dsPubMetadataNameValue = null;
        /// <summary>
        /// All active publication metadata rows, loaded with a null publication and sorted by
        /// publicationkey. The sort is required because FindRows in FormatPublication searches on
        /// the view's sort key to get one publication's rows.
        /// </summary>
        private DataSet DSPubMetadataNameValue
        {
            get
            {
                if (_dsPubMetadataNameValue == null)
                {
                    _dsPubMetadataNameValue = MetadataNameValue.GetAllActiveDataSet((IPubPublication)null);
                    _dsPubMetadataNameValue.Tables[0].DefaultView.Sort = "publicationkey";
                }
                return _dsPubMetadataNameValue;
            }
        }
        public override string Category { get { return "Tracking"; } }

        public override string Product
        {
            get
            {
                return "Administration";
            }
        }

        public override string Name { get { return ResourceManager.GetString("Report.ISM.ApplicationPublicationTracking"); } }

        public override string Description { get { return ResourceManager.GetString("Report.ISM.ApplicationPublicationSubmittedToDifferentRegions"); } }

        public override long ID { get { return -1013; } }

        /// <summary>
        /// IDs 1 to 4 line up with CriteriaValues[0] to [3] read by GetData and with the cases in
        /// GetDataListForVariable, so reordering or renumbering must change all three.
        /// </summary>
        public override IList<ReportVariable> GetVariables()
        {
            var variables = new List<ReportVariable>();

            var var = new ReportVariable(this) { ID = 1, Name = "Report.ISM.DrugProduct", Type = DataType.MultipleChoice, Description = "Report.ISM.DrugProduct", DefaultValue = "[ALL]" };
            variables.Add(var);
            
            var = new ReportVariable(this) { ID = 2, Name = "Report.ISM.ApplicationFormat", Type = DataType.MultipleChoice, Description = "Report.ISM.ApplicationFormat", DefaultValue = "[ALL]" };
            variables.Add(var);
            // Submission or application type
            var = new ReportVariable(this) { ID = 3, Name = "Report.ISM.ApplicationType", Type = DataType.MultipleChoice, Description = "Report.ISM.ApplicationType", DefaultValue = "[ALL]" };
            variables.Add(var);
            // Application ID
            var = new ReportVariable(this) { ID = 4, Name = "Report.eCTD.ApplicationID", Type = DataType.MultipleChoice, Description = "Report.eCTD.ApplicationID", DefaultValue = "[ALL]", DependableColumns = new string[] { "Application Format" } };
            variables.Add(var);

            // Name and Description start as resource keys and are replaced here with localized
            // text. A null description stays null.
            foreach (var v in variables)
            {
                v.Name = ResourceManager.GetString(v.Name);
                if (v.Description != null)
                {
                    v.Description = ResourceManager.GetString(v.Description);
                }
            }

            return variables;
        }

        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            switch (var.ID)
            {
                case 1:
                    return ReportUtility.GetDrugProduct();
                case 2:
                    // These are fixed choices, and Format compares the selected value against
                    // these exact strings.
                    return ReportUtility.StringList(true, "Paper", "eCTD");
                case 3:
                    // The list starts with "[ALL]" and then adds each Submission Type value, in
                    // the ascending order that GetMetadataCollection sorts by.
                    var list = new ArrayList { "[ALL]" };
                    //using the metadata name Submission Type
                    var collectionSubmissionType = GetMetadataCollection("Submission Type");
                    foreach (IMetaData submissionType in collectionSubmissionType)
                        list.Add(submissionType.DataModel.MetadataValue);                  
                    return list;
                case 4:
                    // The choices depend on the format picked for variable 2. "eCTD" gives "[ALL]"
                    // plus the eCTD application names, "Paper" gives "[ALL]" plus the publication
                    // names, and "[ALL]" gives both. Any other value gives only "[ALL]".
                    string applicationFormat = Convert.ToString(dataRequest.GetCriteriaValueById(2));
                    var appIdList = new ArrayList();
                    appIdList.Add("[ALL]");
                    if (applicationFormat == "eCTD" || applicationFormat == "[ALL]")
                    {
                        foreach (DataRow r in DSGrantedApp.Tables[0].Rows)
                        {
                            appIdList.Add(r["ApplicationName"].ToString());
                        }
                    }
                    if (applicationFormat == "Paper" || applicationFormat == "[ALL]")
                    {
                        // This reloads the granted publications on every call and replaces the
                        // collection that IsmPubPublicationCollection returns.
                        _pubColl = (PubPublicationCollection)CreatePubPublication().GetGrantedPubPublications();
                        foreach (IPubPublication publicationObj in _pubColl)
                        {
                            appIdList.Add(publicationObj.DataModel.PublicationName);
                        }
                    }                        
                    return appIdList;
                default:
                    return base.GetDataListForVariable(dataRequest, var);
            }
        }

        public override ReportDataSource GetData(DataRequest dataRequest)
        {            
            try
            {
                // Criteria are read by position to match variables 1 to 4. A null value throws on
                // ToString and is reported through the general handler below.
                _drug = dataRequest.CriteriaValues[0].Value.ToString();
                _appFormat = dataRequest.CriteriaValues[1].Value.ToString();
                _appType = dataRequest.CriteriaValues[2].Value.ToString();
                _appID = dataRequest.CriteriaValues[3].Value.ToString();
                // Only the drug and application type go to the repository. The format and
                // application ID are applied afterwards in Format.
                var dt = DBEctdMetaDataRepository.GetApplicationMetaDataForReport(_drug, _appType);
                // Format builds the five-column table, GetReportDataSource projects it into report
                // rows, and ApplyDataRequestOption then applies the request's options.
                return ReportUtility.ApplyDataRequestOption(GetReportDataSource(Format(dt, dataRequest.UseDefaultSort())), dataRequest);
            }
            catch (FaultException fex)
            {
                // When the fault carries a detail that the base class can read, that detail is
                // logged and returned as the error text. Otherwise the fault's own message is
                // returned.
                var fault = fex.CreateMessageFault();
                if (fault.HasDetail)
                {
                    var detail = GetCustomErrorDetail(fault);
                    if (detail != null)
                    {
                        Log.Error(detail.ErrorDetails, fex);

                        return new ReportDataSource
                        {
                            ErrorMessage = detail.ErrorDetails
                        };
                    }
                }                

                return new ReportDataSource { ErrorMessage = fex.Message };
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
                // Any other exception's text comes from ApiLogHelper. Every catch returns a data
                // source, so callers see failures only through ErrorMessage.
                var exh = new ApiLogHelper();
                var errorMessage = exh.HandleMessageException(ex);
                return new ReportDataSource
                {
                    ErrorMessage = errorMessage
                };
            }
        }

        private DataTable Format(DataTable dtReport, bool useDefaultSort)
        {
            // A result with no columns gives an empty table, and GetReportDataSource turns that
            // into a null data source.
            if (dtReport.Columns.Count == 0)
                return new DataTable();
            DataTable table = SetCustomTable();
            if (_appFormat == "[ALL]" || _appFormat == "eCTD")
            {
                Hashtable htApplication = new Hashtable(); // Hashtable instead of DataTable for faster search
                Hashtable htEctdApplicationID = new Hashtable();
                string drugProduct = string.Empty;                
                foreach (DataRow dr in DSGrantedApp.Tables[0].Rows)
                {
                    object applicationKey = dr["ApplicationKey"];
                    string applicationName = dr["ApplicationName"].ToString();
                    // An application ID filter keeps only the eCTD application whose name equals
                    // it exactly.
                    if (_appID != "[ALL]" && applicationName != _appID)
                    {
                        continue;
                    }
                    DataRow row = table.NewRow();
                    row["Application Name"] = applicationName;
                    row["Application Format"] = "eCTD";
                    
                    // The key is formatted straight into the filter expression, so a key of 42
                    // gives "metadataname = 'Product' and applicationkey=42".
                    DataRow[] drProduct = dtReport.Select(string.Format("metadataname = 'Product' and applicationkey={0} ", applicationKey));
                    // With a drug filter set, an application with no Product rows is dropped. With
                    // "[ALL]" it is kept even without one, and Drug Product stays empty.
                    if (_drug != "[ALL]" && drProduct.Length == 0)
                    {
                        continue;
                    }

                    // This takes the first Product row when unfiltered, or the row that equals the
                    // filter. If Product rows exist but none matches, the row is still added with
                    // Drug Product empty, because only zero Product rows causes a skip.
                    foreach (DataRow r in drProduct)
                    {
                        if (_drug != "[ALL]" && _drug == r["metadatavalue"].ToString())
                        {
                            row["Drug Product"] = r["metadatavalue"];
                            break;
                        }
                        else if (_drug == "[ALL]")
                        {
                            row["Drug Product"] = r["metadatavalue"];
                            break;
                        }
                    }

                    //Pivotal , Supportive , Scientific Discussion, Master File
                    DataRow[] drAppType = dtReport.Select(string.Format("metadataname = 'Submission Type' and applicationkey={0}", applicationKey));
                    if (_appType != "[ALL]" && drAppType.Length == 0)
                    {
                        continue;
                    }
                    // Empty values are passed over, so the first non-empty Submission Type that
                    // passes the filter fills the cell.
                    foreach (DataRow r in drAppType)
                    {
                        if (r["MetadataValue"].ToString() != string.Empty)
                        {
                            if (_appType != "[ALL]" && _appType == r["MetadataValue"].ToString())
                            {
                                row["Submission/Application Type"] = r["MetadataValue"].ToString();
                                break;
                            }
                            else if (_appType == "[ALL]")
                            {
                                row["Submission/Application Type"] = r["MetadataValue"].ToString();
                                break;
                            }
                        }
                    }

                    string region = dr["Region"].ToString();
                    if (Regions.Contains(region))
                    {
                        row["Region"] = region;
                    }

                    table.Rows.Add(row);
                }
            }
            //Formating Publication Applications Now.
            if (_appFormat == "[ALL]" || _appFormat == "Paper")
                FormatPublication(ref table);
            if (useDefaultSort)
            {
                // Only the view is sorted. GetReportDataSource reads DefaultView, so the sort
                // order reaches the output.
                table.DefaultView.Sort = "Application Name";
            }
            return table;
        }

        /// <summary>
        /// Adds one row per granted publication that passes the ID, drug and type filters. Any
        /// exception is logged and swallowed, so rows added before the failure remain and the
        /// report still returns.
        /// </summary>
        private void FormatPublication(ref DataTable table)
        {
            try
            {
                Hashtable htPublication = new Hashtable(); // Hashtable instead of DataTable for faster search
                foreach (IPubPublication publicationObj in IsmPubPublicationCollection)
                {

                    if (_appID != "[ALL]" && publicationObj.DataModel.PublicationName != _appID)
                    {
                        continue;
                    }
                    DataRow row = table.NewRow();
                    row["Application Name"] = publicationObj.DataModel.PublicationName;

                    PubOptions options = CreatePubOptions();
                    options.InitializeOptions(publicationObj.DataModel.Options);
                    // For paper rows the Submission/Application Type is the publication's output
                    // type, parsed from its stored options, not a metadata value.
                    row["Submission/Application Type"] = options.OutputType.ToString();
                    //Get metadata value of the publication
                    MetadataNameValueCollection ctcColl = new MetadataNameValueCollection();
                    // This uses the publicationkey sort set in DSPubMetadataNameValue. A
                    // publication with no metadata gets an empty array, which leaves its drug,
                    // region and format cells empty.
                    DataRowView[] drs = DSPubMetadataNameValue.Tables[0].DefaultView.FindRows(publicationObj.DataModel.PublicationKey);

                    foreach (DataRowView dr in drs)
                    {
                        IMetadataNameValue ctc = CreateMetadataNameValue();
                        ctc.Db2Object(dr.Row);
                        ctcColl.Add(ctc);
                    }
                    string drug = string.Empty; string type=string.Empty;
                    foreach (MetadataNameValue ctc in ctcColl)
                    {
                        // Metadata names are matched by exact text. Drug Product is checked
                        // separately, while Region and Application Format are alternatives to each
                        // other.
                        if (ctc.MetadataName.Name == "Drug Product")
                        {
                            drug = ctc.MetadataValue.Value;
                            row["Drug Product"] = drug;
                        }
                        if (ctc.MetadataName.Name == "Region")
                        {
                            if (Regions.Contains(ctc.MetadataValue.Value))
                            {
                                row["Region"] = ctc.MetadataValue.Value;
                            }
                        }
                        else if (ctc.MetadataName.Name == "Application Format")
                        {
                            type = ctc.MetadataValue.Value;
                            // A paper row's Application Format comes from its metadata, so it
                            // stays empty when the publication has no Application Format entry.
                            row["Application Format"] = ctc.MetadataValue.Value;
                        }
                    }
                    // A paper row is added only after all its metadata is read, so the drug filter
                    // compares against the last value found and the type filter against the row's type.
                    if ((_drug == "[ALL]" || _drug == drug) && (_appType == "[ALL]" || _appType == row["Submission/Application Type"].ToString()))
                    {
                        table.Rows.Add(row);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// These column names are the keys used in Format, FormatPublication and
        /// GetReportDataSource, so renaming one means changing all of them.
        /// </summary>
        private DataTable SetCustomTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("Application Name"));
            dt.Columns.Add(new DataColumn("Application Format"));
            dt.Columns.Add(new DataColumn("Submission/Application Type"));
            dt.Columns.Add(new DataColumn("Drug Product"));
            dt.Columns.Add(new DataColumn("Region"));
            return dt;
        }

        private CollectionBase GetMetadataCollection(string metaDataName)
        {
            // The Select call with an empty filter returns every row, sorted by metadatavalue
            // ascending. Each row is then loaded into a new MetaData object.
            DataSet dsMetadata = DBEctdMetaDataRepository.RetrieveMetadatabyName(metaDataName);
            var mdc = new MetaDataCollection();
            var filteredDS = dsMetadata.Tables[0].Select("", "metadatavalue asc");
            foreach (DataRow dr in filteredDS)
            {
                IMetaData objIMetaData = new MetaData();
                objIMetaData.Data2Object(dr);
                mdc.Add(objIMetaData);
            }
            return mdc;
        }
        private ReportDataSource GetReportDataSource(DataTable dtReport)
        {
            // A table without columns gives null rather than an empty data source.
            if (dtReport.Columns.Count == 0)
                // Returning Null data object end
                return null;
            ReportDataSource dataSource = new ReportDataSource();
            // Setting up columns
            dataSource.Columns = new[]
            {
                 new ReportColumn { Field = "applicationName", Title = "Report.ISM.ApplicationName" }
                ,new ReportColumn { Field = "applicationFormat", Title = "Report.ISM.ApplicationFormat" }
                ,new ReportColumn { Field = "applicationType", Title = "Report.ISM.SubmissionApplicationType" }
                ,new ReportColumn { Field = "drugProduc", Title = "Report.ISM.DrugProduct" }
                ,new ReportColumn { Field = "region", Title = "Report.eCTD.Region" }
            };
            // Adding data
            // -- This query is ported from the Isam DataAddapter
            // -- If the database query is changed, this section will need to be modified correspondingly
            dataSource.Data = dtReport.DefaultView
                .OfType<DataRowView>()
                .Select(row => new
                {
                    applicationName = row["Application Name"]
                    , applicationFormat = row["Application Format"]
                    , applicationType = row["Submission/Application Type"]
                    , drugProduc = row["Drug Product"]
                    , region = row["Region"]
                });
            dataSource.Total = dataSource.Data.Count();
            // Localizing column name
            foreach (var column in dataSource.Columns)
            {
                // Titles start as resource keys and are replaced with localized text after the
                // rows are counted.
                column.Title = ResourceManager.GetString(column.Title);
            }
            return dataSource;
        }
    }
}
