/*
 * Builds a tabular report of applications' submissions and of publications, each with its
 * metadata, narrowed by eight user criteria. GetVariables declares the criteria in a fixed order.
 * GetData reads them by that same position into instance fields and a name-to-value filter, then
 * calls Format. Format builds the columns from fixed names, regional packages and an ICH list,
 * then walks granted applications, their submissions and their metadata through sorted DataViews,
 * and afterwards the publications. GetReportDataSource turns the finished table into camel-cased
 * columns and ExpandoObject rows. The filter fields and the lazily loaded DataSets live on the
 * instance, and the DataSets are never reset, so later runs reuse the first data loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;

using log4net;

using Unity;

using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ICH.Base.Logic;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.ISM.Report.Interface;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.ISM.Report.Logic.Reports.eCTD;
using VELTATIA.TRS.ISM.Region.Core.Base.Interface;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.ISM
{
    public class IsmHierarchy : AbstractEctdReport
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Dependencies
        /// <summary>
        /// Unity fills these factory properties. Each call to CreateEctdSubmission gives Format a
        /// new object for one submission row, so rows do not share state.
        /// </summary>
        [Dependency]
        public Func<IEctdSubmission> CreateEctdSubmission { get; set; }
        [Dependency]
        public Func<IEctdMetadata> GetEctdMetadata { get; set; }
        [Dependency]
        public Func<IDBSubmissionRepository> GetDBSubmissionRepository { get; set; }
        /// <summary>
        /// Cached by DBSubmissionRepository on first read. It stays null if no factory was
        /// injected, and DSSubmission then fails when it dereferences it.
        /// </summary>
        private IDBSubmissionRepository _dbSubmissionRepository;
        [Dependency]
        public Func<ReportManager> ReportManager { get; set; }

        /// <summary>
        /// Calls the factory at most once and keeps the result. A null factory returns null on
        /// every read.
        /// </summary>
        protected IDBSubmissionRepository DBSubmissionRepository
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
        public Func<IDBEctdMetaDataRepository> GetDBEctdMetaDataRepository { get; set; }
        private IDBEctdMetaDataRepository _dbEctdMetaDataRepository;

        /// <summary>
        /// Same lazy pattern as DBSubmissionRepository. DSSubmissionEctdMetadata uses this
        /// repository without a null check.
        /// </summary>
        protected IDBEctdMetaDataRepository DBEctdMetaDataRepository
        {
            get
            {
                if (_dbEctdMetaDataRepository == null && GetDBEctdMetaDataRepository != null)
                {
                    _dbEctdMetaDataRepository = GetDBEctdMetaDataRepository();
                }
                return _dbEctdMetaDataRepository;
            }
        }
        #endregion

        public IsmHierarchy()
            : base()
        {
        }

        public override string Category
        {
            get { return "Tracking"; }
        }

        public override string Product
        {
            get { return "Administration"; }
        }

        public override string Name
        {
            get { return ResourceManager.GetString("Report.ISM.ApplicationPublicationMetadataReport"); }
        }

        public override string Description
        {
            get { return ResourceManager.GetString("Report.ISM.ComprehensiveInformationOfCustomHierarchyICHRegional"); }
        }

        public override long ID
        {
            get { return -1017; }
        }

        /// <summary>
        /// Region choices for the Region criterion and the "[ALL]" test in Format. Only regions
        /// with a non-empty description are kept, ordered by description.
        /// </summary>
        public IEnumerable<IRegionalObject> RegionalList
        {
            get
            {
                if (_regionalList == null)
                {
                    // Only the GetRegionalDescriptionList result is captured here. Where and
                    // OrderBy stay deferred, so the filtering and sorting run again on each
                    // enumeration, for example on every Any call in Format and
                    // PopulateSystemMetadata.
                    _regionalList = ReportUtility.RegionalObject.GetRegionalDescriptionList(false).Where(x => !string.IsNullOrEmpty(x.Description)).OrderBy(x => x.Description);
                }
                return _regionalList;
            }
        }

        private IEnumerable<IRegionalObject> _regionalList;

        /// <summary>
        /// Loaded on first use by the DS* properties below and never cleared in this class, so a
        /// second GetData on the same instance sees the same rows.
        /// </summary>
        private DataSet _dsGrantedAppDS;
        private DataSet _dsSubmission;
        private DataSet _dsSubmissionMetadataNameValue;
        private DataSet _dsSubmissionEctdMetadata;
        private PubPublicationCollection _ismPubPublicationCollection;
        private DataSet _dsPubMetadataNameValue;

        /// <summary>
        /// Criterion values written by GetData and read by Format, SetCustomTable,
        /// PopulateSystemMetadata, PopulateEctdMetadata and IsSelectedValue. GetData must set them
        /// before Format runs.
        /// </summary>
        string _region = String.Empty;
        string _appFormat = String.Empty;
        string _prodType = String.Empty;
        string _drugProd = String.Empty;
        string _therapeutic = String.Empty;
        string _agency = String.Empty;
        /// <summary>
        /// Maps a metadata name, such as "Agency", to the exact value a row must carry. It holds
        /// entries only for criteria not left at "[ALL]".
        /// </summary>
        Hashtable _filter = new Hashtable();

        [Dependency]
        public Func<IMetadataNameValue> CreateMetadataNameValue { get; set; }

        /// <summary>
        /// The IDs 1 to 8 match positions 0 to 7 of CriteriaValues in GetData. Reordering or
        /// inserting a variable shifts which field each value lands in.
        /// </summary>
        public override IList<ReportVariable> GetVariables()
        {
            var variables = new List<ReportVariable>();
            ReportVariable var = new ReportVariable(this)
            {
                ID = 1,
                Name = "Report.eCTD.Region",
                Type = DataType.String,
                Description = "Report.ISM.SelectARegion",
                DefaultValue = "[ALL]"
            };
            variables.Add(var);
            var = new ReportVariable(this)
            {
                ID = 2,
                Name = "Report.ISM.ApplicationFormat",
                Type = DataType.String,
                Description = "Report.ISM.ApplicationFormat",
                DefaultValue = "[ALL]"
            };
            variables.Add(var);
            var = new ReportVariable(this)
            {
                ID = 3,
                Name = "Report.ISM.ProductType",
                Type = DataType.String,
                Description = "Report.ISM.SelectProductType",
                DefaultValue = "[ALL]"
            };
            variables.Add(var);
            var = new ReportVariable(this)
            {
                ID = 4,
                Name = "Report.ISM.DrugProduct",
                Type = DataType.String,
                Description = "Report.ISM.SelectAProducte",
                DefaultValue = "[ALL]"
            };
            variables.Add(var);
            var = new ReportVariable(this)
            {
                ID = 5,
                Name = "Report.ISM.TherapeuticArea",
                Type = DataType.String,
                Description = "Report.ISM.SelectATherapeuticArea",
                DefaultValue = "[ALL]"
            };
            variables.Add(var);
            var = new ReportVariable(this)
            {
                ID = 6,
                Name = "Report.ISM.Agency",
                Type = DataType.String,
                Description = "Report.ISM.SelectAnAgency",
                DefaultValue = "[ALL]"
            };
            variables.Add(var);
            var = new ReportVariable(this)
            {
                ID = 7,
                Name = "Report.ISM.PublicationSubmissionStatus",
                Type = DataType.String,
                Description = "Report.ISM.SelectAPublicationSubmissionStatus",
                DefaultValue = "[ALL]"
            };
            variables.Add(var);
            var = new ReportVariable(this)
            {
                ID = 8,
                Name = "Report.ISM.ApprovalStatus",
                Type = DataType.String,
                Description = "Report.ISM.SelectApprovalStatus",
                DefaultValue = "[ALL]"
            };
            variables.Add(var);
            // Name and Description start as resource keys and are swapped for localized text here.
            // A null Description is left as null rather than looked up.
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

        /// <summary>
        /// Supplies the selectable values for one criterion, chosen by its ID.
        /// </summary>
        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            switch (var.ID)
            {
                case 1:
                    {
                        // Only region names from RegionalList are offered, so regions with an
                        // empty description cannot be picked.
                        return this.ReportUtility.StringList(true, RegionalList.Select(x => x.Name));
                    }
                default:
                    {
                        // Other criteria use their variable name as the metadata name for the
                        // value list. The status criterion is redirected to "Submission Status",
                        // the name IsSelectedValue and PopulateSystemMetadata use for it.
                        ArrayList metadataList = ReportUtility.GetMetadataValueList(var.Name == "Publication / Submission Status" ? "Submission Status" : var.Name);

                        return metadataList;
                    }
            }
        }

        public override ReportDataSource GetData(DataRequest dataRequest)
        {
            #region Default Result
            try
            {
                // Index 0 is the Region criterion (ID 1). The indexes below follow the IDs in
                // GetVariables.
                this._region = dataRequest.CriteriaValues[0].Value.ToString();

                // A run with every criterion at "[ALL]" is rejected. For example, Region "[ALL]"
                // with Agency "X" passes, but eight "[ALL]" values throw a CustomException that
                // the handler below returns as an error message. The comparison here ignores case.
                if (string.Compare(_region, "[ALL]", true) == 0)
                {
                    bool bok = true;
                    for (int i = 1; i < dataRequest.CriteriaValues.Count(); i++)
                    {
                        string tmp = dataRequest.CriteriaValues[i].Value.ToString();
                        if (string.Compare(tmp, "[ALL]", true) != 0)
                        {
                            bok = false;
                            break;
                        }
                    }
                    if (bok)
                    {
                        throw new CustomException(ResourceManager.GetString("Report.eCTD.MustSelectSomeValueForAtLeastOneOfTheOtherCriteria"));
                    }
                }

                this._appFormat = dataRequest.CriteriaValues[1].Value.ToString();

                this._prodType = dataRequest.CriteriaValues[2].Value.ToString();

                this._drugProd = dataRequest.CriteriaValues[3].Value.ToString();

                this._therapeutic = dataRequest.CriteriaValues[4].Value.ToString();

                this._agency = dataRequest.CriteriaValues[5].Value.ToString();

                string status = dataRequest.CriteriaValues[6].Value.ToString();

                string approvalStatus = dataRequest.CriteriaValues[7].Value.ToString();

                // Cleared first so values from an earlier run on this instance do not remain as
                // extra conditions.
                this._filter.Clear();
                // Each criterion not left at "[ALL]" becomes a required metadata value. For
                // example, Region "EU" plus Agency "X" gives two entries, and IsSelectedValue
                // keeps only entries whose metadata carries both.
                if (_region != "[ALL]")
                {
                    _filter.Add("Region", _region);
                }
                if (_appFormat != "[ALL]") _filter.Add("Application Format", _appFormat);
                if (_prodType != "[ALL]") _filter.Add("Product Type", _prodType);
                if (_drugProd != "[ALL]") _filter.Add("Drug Product", _drugProd);
                if (_therapeutic != "[ALL]") _filter.Add("Therapeutic Area", _therapeutic);
                if (_agency != "[ALL]") _filter.Add("Agency", _agency);
                if (status != "[ALL]") _filter.Add("Submission Status", status);
                if (approvalStatus != "[ALL]") _filter.Add("Approval Status", approvalStatus);
                #endregion


                // Format logs and returns null on any failure, and GetReportDataSource then
                // returns null for a null table.
                var table = Format(dataRequest.UseDefaultSort());
                var result = GetReportDataSource(table);
                return ReportUtility.ApplyDataDynamicRequestOption(result, dataRequest);
            }
            catch (FaultException ex)
            {
                // A fault that carries a custom detail is logged and reported with that detail's
                // text. Otherwise the fault's own message is returned without logging.
                MessageFault messageFault = ex.CreateMessageFault();
                if (messageFault.HasDetail)
                {
                    var detail = GetCustomErrorDetail(messageFault);
                    if (detail != null)
                    {
                        Log.Error(detail.ErrorDetails, ex);
                        return new ReportDataSource { ErrorMessage = detail.ErrorDetails };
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
                // Any other failure is reported through the message that ApiLogHelper produces
                // from the exception.
                var logHelper = new ApiLogHelper();
                var message = logHelper.HandleMessageException(ex);
                return new ReportDataSource { ErrorMessage = message };
            }
        }

        /// <summary>
        /// Application rows for the current login user. This is the outer loop of Format.
        /// </summary>
        private DataSet DSGrantedApp
        {
            get
            {
                if (_dsGrantedAppDS == null)
                {
                    _dsGrantedAppDS = EctdApplication.GetGrantedApplicationDataSet(ServiceHelper.LoginService.User, true, false, null);
                }
                return _dsGrantedAppDS;
            }
        }

        private DataSet DSSubmission
        {
            get
            {
                if (_dsSubmission == null)
                {
                    _dsSubmission = DBSubmissionRepository.GetAllSubmissionsOrderByApplicationSequenceForReport();
                    // DataView.FindRows only works when Sort is set, and it searches on the sort
                    // column. Format looks up submissions by application key, so this sort must
                    // stay "applicationkey".
                    _dsSubmission.Tables[0].DefaultView.Sort = "applicationkey";
                }
                return _dsSubmission;
            }
        }

        private DataSet DSSubmissionMetadataNameValue
        {
            get
            {
                if (_dsSubmissionMetadataNameValue == null)
                {
                    // The typed null picks the submission overload of GetAllActiveDataSet. Rows
                    // are later matched to submissions through the submissionkey sort.
                    _dsSubmissionMetadataNameValue = CreateMetadataNameValue().GetAllActiveDataSet((IEctdSubmission)null);
                    _dsSubmissionMetadataNameValue.Tables[0].DefaultView.Sort = "submissionkey";
                }
                return _dsSubmissionMetadataNameValue;
            }
        }

        private DataSet DSSubmissionEctdMetadata
        {
            get
            {
                if (_dsSubmissionEctdMetadata == null)
                {
                    _dsSubmissionEctdMetadata = DBEctdMetaDataRepository.GetAllEctdSubmissionMetaDatas();
                    // Sorted on submissionkey for the FindRows lookup in Format that gathers each
                    // submission's eCTD metadata.
                    _dsSubmissionEctdMetadata.Tables[0].DefaultView.Sort = "submissionkey";
                }
                return _dsSubmissionEctdMetadata;
            }
        }

        private PubPublicationCollection IsmPubPublicationCollection
        {
            get
            {
                // Taken once from ReportUtility and reused for every later run on this instance.
                if (_ismPubPublicationCollection == null)
                    _ismPubPublicationCollection = ReportUtility.IsmPublicationCollection;
                return _ismPubPublicationCollection;
            }
        }

        private DataSet DSPubMetadataNameValue
        {
            get
            {
                if (_dsPubMetadataNameValue == null)
                {
                    _dsPubMetadataNameValue = CreateMetadataNameValue().GetAllActiveDataSet((IPubPublication)null);
                    // Sorted on publicationkey so Format can find each publication's name/value
                    // rows with FindRows.
                    _dsPubMetadataNameValue.Tables[0].DefaultView.Sort = "publicationkey";
                }
                return _dsPubMetadataNameValue;
            }
        }


        /// <summary>
        /// Fills a new table in two passes: submissions of matching granted applications first,
        /// then publications, so submission rows always come before publication rows.
        /// </summary>
        private DataTable Format(bool useDefaultSort)
        {
            try
            {
                // Columns are built first because SetCustomTable depends on _region to choose
                // which regional packages add columns.
                var table = SetCustomTable();
                if (table == null)
                    throw new Exception(string.Format(ResourceManager.GetString("Report.ISM.RegionNotSupported"), _region));

                foreach (DataRow recordApp in DSGrantedApp.Tables[0].Rows)
                {
                    // The inherited EctdApplication object is reused, with its DataModel replaced
                    // on each pass. ApplicationKey and ApplicationName below therefore refer to
                    // the current row.
                    EctdApplication.DataModel = EctdApplication.Data2Object(recordApp);

                    string region = recordApp["Region"].ToString();

                    // With "[ALL]", the application's region must be the name of an entry in
                    // RegionalList. Otherwise it must equal the chosen region exactly. For
                    // example, _region "EU" keeps only applications whose Region column is "EU".
                    if ((_region == "[ALL]" && RegionalList != null && RegionalList.Any(x => x.Name == region)) || region == _region)
                    {
                        // FindRows returns every submission row whose applicationkey equals this
                        // application's key. An application with no submissions adds no rows.
                        foreach (var recSubmission in DSSubmission.Tables[0].DefaultView.FindRows(EctdApplication.DataModel.ApplicationKey))
                        {
                            IEctdSubmission ectdSubmission = this.CreateEctdSubmission();
                            ectdSubmission.DataModel = ectdSubmission.Data2Object(recSubmission.Row);

                            MetadataNameValueCollection metadataColl = new MetadataNameValueCollection();
                            // Collects all name/value pairs of this submission into one
                            // collection, which both IsSelectedValue and PopulateSystemMetadata
                            // then read.
                            foreach (var rec in DSSubmissionMetadataNameValue.Tables[0].DefaultView.FindRows(ectdSubmission.DataModel.SubmissionKey))
                            {
                                var obj = CreateMetadataNameValue();
                                obj.Db2Object(rec.Row);
                                metadataColl.Add(obj);
                            }

                            // Submissions whose metadata misses a filter value are skipped before
                            // any row is created. So are submissions with no metadata at all.
                            if (!IsSelectedValue(metadataColl))
                            {
                                continue;
                            }

                            var row = table.NewRow();

                            row["Application/Publication Name"] = EctdApplication.DataModel.ApplicationName;
                            // The sequence is padded to four digits, so 7 becomes "0007". A null
                            // SequenceNumber throws here, and the handler at the end of Format
                            // discards the whole table.
                            row["Sequence"] = ectdSubmission.SequenceNumber.Value.ToString("0000");

                            PopulateSystemMetadata(row, metadataColl);

                            // eCTD metadata is gathered only for submissions. The regional
                            // packages write it into the row through PopulateEctdMetadata.
                            EctdMetadataCollection ectdMetadataColl = new EctdMetadataCollection();
                            foreach (var rec in DSSubmissionEctdMetadata.Tables[0].DefaultView.FindRows(ectdSubmission.DataModel.SubmissionKey))
                            {
                                IEctdMetadata ectdMetadata = GetEctdMetadata();
                                ectdMetadata.DataModel = ectdMetadata.Data2Object(rec.Row);
                                ectdMetadataColl.Add(ectdMetadata);
                            }
                            PopulateEctdMetadata(row, ectdMetadataColl);

                            table.Rows.Add(row);
                        }
                    }
                }


                // Publications do not pass the application region test above. Only IsSelectedValue
                // decides whether they appear, and their Sequence and eCTD columns stay empty.
                foreach (IPubPublication pub in IsmPubPublicationCollection)
                {
                    MetadataNameValueCollection metadataColl = new MetadataNameValueCollection();
                    foreach (var rec in DSPubMetadataNameValue.Tables[0].DefaultView.FindRows(pub.DataModel.PublicationKey))
                    {
                        var obj = CreateMetadataNameValue();
                        obj.Db2Object(rec.Row);
                        metadataColl.Add(obj);
                    }
                    if (!IsSelectedValue(metadataColl))
                    {
                        continue;
                    }

                    var row1 = table.NewRow();
                    row1["Application/Publication Name"] = pub.DataModel.PublicationName;

                    PopulateSystemMetadata(row1, metadataColl);

                    table.Rows.Add(row1);
                }

                return table;
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message, exception);
                return null;
            }
        }

        /// <summary>
        /// Copies known metadata names into the row's columns. Region and Application Format are
        /// overwritten, while the other names append each value followed by "\n". A new cell holds
        /// DBNull, whose text is empty, so the first Product Type "A" gives "A\n" and a second
        /// value "B" gives "A\nB\n".
        /// </summary>
        private void PopulateSystemMetadata(DataRow row, MetadataNameValueCollection metadataColl)
        {
            foreach (MetadataNameValue mVal in metadataColl)
            {
                // Pairs with a missing name or value are skipped, both here and in
                // IsSelectedValue.
                if (mVal.MetadataName.Name == null || mVal.MetadataValue.Value == null)
                {
                    continue;
                }

                switch (mVal.MetadataName.Name)
                {
                    case "Region":
                        // When a region was chosen, only that value is shown. Under "[ALL]", only
                        // values that name an entry in RegionalList are shown.
                        if ((_region == "[ALL]" && RegionalList != null && RegionalList.Any(x => x.Name == mVal.MetadataValue.Value)) || _region == mVal.MetadataValue.Value)
                            row["Region"] = mVal.MetadataValue.Value;
                        break;
                    case "Application Format":
                        if (_appFormat == "[ALL]" || _appFormat == mVal.MetadataValue.Value)
                            row["Application Format"] = mVal.MetadataValue.Value;
                        break;
                    case "Product Type":
                        // With a Product Type criterion set, only the matching value is listed
                        // even if the entry has others. Therapeutic Area and Drug Product follow
                        // the same rule.
                        if (_prodType == "[ALL]" || _prodType == mVal.MetadataValue.Value)
                            row["Product Type"] += mVal.MetadataValue.Value + "\n";
                        break;
                    case "Therapeutic Area":
                        if (_therapeutic == "[ALL]" || _therapeutic == mVal.MetadataValue.Value)
                            row["Therapeutic Area"] += mVal.MetadataValue.Value + "\n";
                        break;
                    case "Drug Product":
                        if (_drugProd == "[ALL]" || _drugProd == mVal.MetadataValue.Value)
                            row["Drug Product"] += mVal.MetadataValue.Value + "\n";
                        break;
                    case "Country Name":
                        // The search ignores case and looks for the value anywhere in the text so
                        // far, so a repeated country is not added twice.
                        if (row["Country Name"].ToString().ToLower().IndexOf(mVal.MetadataValue.Value.ToLower()) == -1)
                            row["Country Name"] += mVal.MetadataValue.Value + "\n";
                        break;
                    // Agency is listed in full even when an Agency criterion is set. This differs
                    // from the filtered columns above.
                    case "Agency":
                        row["Agency"] += mVal.MetadataValue.Value + "\n";
                        break;
                    case "Agency Center":
                        row["Agency Center"] += mVal.MetadataValue.Value + "\n";
                        break;
                    case "Approval Status":
                        row["Approval Status"] += mVal.MetadataValue.Value + "\n";
                        break;
                    case "Submission Status":
                        // The metadata name "Submission Status" fills the column named
                        // "Publication/Submission Status".
                        row["Publication/Submission Status"] += mVal.MetadataValue.Value + "\n";
                        break;
                    case "License":
                        row["License"] += mVal.MetadataValue.Value + "\n";
                        break;
                }
            }
        }

        /// <summary>
        /// Does nothing for a column the table lacks, so a caller can name optional columns without
        /// checking first. When append is true, the value plus "\n" is added to the cell's text.
        /// Otherwise the cell is replaced.
        /// </summary>
        public void AddValue(DataRow row, string column, string val, bool append)
        {
            if (!row.Table.Columns.Contains(column))
                return;

            if (append)
                row[column] += val + "\n";
            else
                row[column] = val;
        }

        /// <summary>
        /// Groups the submission's eCTD metadata by node group key and passes the groups to each
        /// selected region's package, which writes them into the row.
        /// </summary>
        private void PopulateEctdMetadata(DataRow row, EctdMetadataCollection metadataColl)
        {
            // SortedList keeps the groups in ascending key order when a package reads them. A
            // metadata item with a null NodeGroupKey throws at .Value.
            SortedList<long, List<IEctdMetadata>> groupMetaData = new SortedList<long, List<IEctdMetadata>>();
            foreach (IEctdMetadata meta in metadataColl)
            {
                List<IEctdMetadata> list = null;
                if (!groupMetaData.TryGetValue(meta.NodeGroupKey.Value, out list))
                {
                    list = new List<IEctdMetadata>();
                    groupMetaData[meta.NodeGroupKey.Value] = list;
                }
                list.Add(meta);
            }

            // Uses the same region choice and package lookup as SetCustomTable. Under "[ALL]",
            // every listed region's package gets the same row and groups.
            foreach (var r in this.ReportUtility.RegionalObject.GetRegionalList(false))
            {
                if (_region == "[ALL]" || r.Name == _region)
                {
                    // The DTD entry is matched on region name ignoring case. A region without one
                    // is skipped silently, and its columns stay empty.
                    string dtdFile = TrsApplication.RegionDtdInfos.Where(r1 => r1.RegionName.Equals(r.Name, StringComparison.CurrentCultureIgnoreCase))
                        .Select(r1 => r1.FullName).FirstOrDefault();
                    if (!string.IsNullOrEmpty(dtdFile))
                    {
                        var region = TrsApplication.FindMEFPackage(dtdFile) as IClientMefPackage;
                        if (region?.IsmHierarchy != null)
                        {
                            region.IsmHierarchy.AddValueMetaData(row, groupMetaData);
                        }
                        else
                        {
                            // A package that is missing or has no IsmHierarchy only logs a
                            // warning, so the report still runs without that region's values.
                            Log.Warn("IClientMefPackage.IsmHierarhy is null for the region '" + Convert.ToString(region) + "'.");
                        }
                    }
                }
            }
            groupMetaData.Clear();
        }

        /// <summary>
        /// True when the metadata holds every filter key with an exactly equal value, compared with
        /// case. An empty collection always fails, even with no filter at all, so entries without
        /// metadata never appear. When a name appears more than once, any one of its values may
        /// match.
        /// </summary>
        private bool IsSelectedValue(MetadataNameValueCollection mColl)
        {
            // Starts as false, so an empty collection returns false before the filter is ever
            // read.
            bool bval = false;

            // Keeps at most one value for each filterable name, the one compared against _filter
            // at the end.
            Hashtable table = new Hashtable();
            if (mColl.Count == 0)
                return bval;

            foreach (MetadataNameValue mVal in mColl)
            {
                if (mVal.MetadataName.Name == null || mVal.MetadataValue.Value == null)
                {
                    continue;
                }
                switch (mVal.MetadataName.Name)
                {
                    case "Region":
                    case "Application Format":
                    case "Product Type":
                    case "Therapeutic Area":
                    case "Drug Product":
                    case "Agency":
                    case "Submission Status":
                    case "Approval Status":
                        {
                            // Stores the value unless a matching value is already stored. For
                            // example, with filter Product Type "A" and values "B", "A", "C", the
                            // stored value becomes B, then A, and stays A. Only names in this case
                            // list are stored.
                            if (!table.ContainsKey(mVal.MetadataName.Name) || !_filter.ContainsKey(mVal.MetadataName.Name) || string.Compare(table[mVal.MetadataName.Name].ToString(), _filter[mVal.MetadataName.Name].ToString()) != 0)
                                table[mVal.MetadataName.Name] = mVal.MetadataValue.Value;
                        }
                        break;
                    default:
                        // Other names, such as Country Name or License, never take part in
                        // filtering.
                        continue;
                }
            }
            if (_filter.Count == 0)
            {
                bval = true;
            }
            else
            {
                bval = true;
                // Every filter key must be present with an equal value. One missing or different
                // key rejects the entry.
                foreach (string key in _filter.Keys)
                {
                    if (!table.ContainsKey(key) || string.Compare(table[key].ToString(), _filter[key].ToString()) != 0)
                    {
                        bval = false;
                        break;
                    }
                }
            }
            return bval;
        }


        /// <summary>
        /// Skips names already present. Regional packages and the ICH list may repeat a column, and
        /// DataColumnCollection.Add would otherwise throw on a duplicate name.
        /// </summary>
        private void AddTableColumn(DataTable table, string columnName)
        {
            if (table.Columns.Contains(columnName))
                return;

            table.Columns.Add(columnName);
        }

        /// <summary>
        /// Column order here is the order in the report. The fourteen fixed columns come first,
        /// then columns from each selected region's package, then the ICH list.
        /// </summary>
        private DataTable SetCustomTable()
        {
            DataTable table = new DataTable();
            AddTableColumn(table, "Application/Publication Name");
            AddTableColumn(table, "Sequence");
            AddTableColumn(table, "Related Sequence");
            AddTableColumn(table, "Region");
            AddTableColumn(table, "Publication/Submission Status");
            AddTableColumn(table, "Application Format");
            AddTableColumn(table, "Therapeutic Area");
            AddTableColumn(table, "Product Type");
            AddTableColumn(table, "Drug Product");
            AddTableColumn(table, "Country Name");
            AddTableColumn(table, "Agency");
            AddTableColumn(table, "Agency Center");
            AddTableColumn(table, "Approval Status");
            AddTableColumn(table, "License");


            foreach (var r in this.ReportUtility.RegionalObject.GetRegionalList(false))
            {
                if (_region == "[ALL]" || r.Name == _region)
                {
                    string dtdFile = TrsApplication.RegionDtdInfos.Where(r1 => r1.RegionName.Equals(r.Name, StringComparison.CurrentCultureIgnoreCase))
                        .Select(r1 => r1.FullName).FirstOrDefault();
                    if (!string.IsNullOrEmpty(dtdFile))
                    {
                        var region = TrsApplication.FindMEFPackage(dtdFile) as IClientMefPackage;
                        if (region?.IsmHierarchy != null)
                        {
                            region.IsmHierarchy.SetCustomTable(table);
                        }
                        else
                        {
                            Log.Warn("IClientMefPackage.IsmHierarhy is null for the region '" + Convert.ToString(region) + "'.");
                        }
                    }
                }
            }
            // A new instance of the ICH base IsmHierarchy supplies extra column names. Only names
            // not already present are added.
            var list = new VELTATIA.TRS.ISM.ICH.Base.Logic.IsmHierarchy().SetCustomTableICH();
            foreach (string s in list)
            {
                AddTableColumn(table, s);
            }
            return table;
        }

        /// <summary>
        /// Returns null for a null table or one with no columns. Otherwise every column becomes a
        /// report column, and every row becomes an ExpandoObject keyed the same way.
        /// </summary>
        private ReportDataSource GetReportDataSource(DataTable dtReport)
        {
            if (dtReport?.Columns == null || dtReport.Columns.Count == 0)
                return null;

            // Maps column names to resource keys for localized titles. Columns from regional
            // packages are titled through GetUIResource with whatever these entries offer.
            ResourceKey[] resList = new ResourceKey[]
            {
                        new ResourceKey { ResName = "Application/Publication Name", ResKey = "Report.ISM.ApplicationPublicationName" },
                        new ResourceKey { ResName = "Sequence", ResKey = "Report.eCTD.Sequence" },
                        new ResourceKey { ResName = "Related Sequence", ResKey = "Report.ISM.RelatedSequence" },
                        new ResourceKey { ResName = "Region", ResKey = "Report.eCTD.Region" },
                        new ResourceKey { ResName = "Publication/Submission Status", ResKey = "Report.ISM.PublicationSubmissionStatus" },
                        new ResourceKey { ResName = "Application Format", ResKey = "Report.ISM.ApplicationFormat" },
                        new ResourceKey { ResName = "Therapeutic Area", ResKey = "Report.ISM.TherapeuticArea" },
                        new ResourceKey { ResName = "Product", ResKey = "Report.ISM.Product" },
                        new ResourceKey { ResName = "Product Type", ResKey = "Report.ISM.ProductType" },
                        new ResourceKey { ResName = "Drug Product", ResKey = "Report.ISM.DrugProduct" },
                        new ResourceKey { ResName = "Country Name", ResKey = "Report.ISM.CountryName" },
                        new ResourceKey { ResName = "Agency", ResKey = "Report.ISM.Agency" },
                        new ResourceKey { ResName = "Agency Center", ResKey = "Report.ISM.AgencyCenter" },
                        new ResourceKey { ResName = "Approval Status", ResKey = "Report.ISM.ApprovalStatus" },
                        new ResourceKey { ResName = "License", ResKey = "Report.ISM.License" },
                        new ResourceKey { ResName = "ECTD Number", ResKey = "Report.ISM.ECTDNumber" },
                        new ResourceKey { ResName = "Submission Number", ResKey = "Report.ISM.SubmissionNumber" },
                        new ResourceKey { ResName = "Sponsor", ResKey = "Report.ISM.Sponsor" },
                        new ResourceKey { ResName = "Submission Type", ResKey = "Report.eCTD.SubmissionType" },
                        new ResourceKey { ResName = "Description", ResKey = "Report.ISM.Description" },
                        new ResourceKey { ResName = "Active Ingredient", ResKey = "Report.ISM.ActiveIngredient" },
                        new ResourceKey { ResName = "Data Type", ResKey = "Report.ISM.DataType" },
                        new ResourceKey { ResName = "Product Manufacturer", ResKey = "Report.ISM.ProductManufacturer" },
                        new ResourceKey { ResName = "Substance", ResKey = "Report.ISM.Substance" },
                        new ResourceKey { ResName = "Dosage Form", ResKey = "Report.ISM.DosageForm" },
                        new ResourceKey { ResName = "Dosage Strength", ResKey = "Report.ISM.DosageStrength" },
                        new ResourceKey { ResName = "Excipient", ResKey = "Report.ISM.Excipient" },
                        new ResourceKey { ResName = "Indication", ResKey = "Report.ISM.Indication" },
                        new ResourceKey { ResName = "Novel Excipient", ResKey = "Report.ISM.NovelExcipient" }
            };

            ReportDataSource result = new ReportDataSource();
            IList<ReportColumn> columnCollection = new List<ReportColumn>();
            foreach (DataColumn dc in dtReport.Columns)
            {
                ReportColumn column = new ReportColumn
                {
                    Title = this.ReportManager().GetUIResource(resList, dc.ColumnName),
                    Field = char.ToLower(dc.ColumnName.Replace(" ", "").Replace("/", "")[0]) +
                    dc.ColumnName.Replace(" ", "").Replace("/", "").Substring(1),
                    Width = 200
                };
                columnCollection.Add(column);
            }
            result.Columns = columnCollection;


            List<dynamic> dynamicResult = new List<dynamic>();
            foreach (DataRow dr in dtReport.Rows)
            {
                dynamic dynamicItem = new ExpandoObject();
                dynamicResult.Add(dynamicItem);

                foreach (DataColumn dc in dtReport.Columns)
                {
                    var dictionary = (IDictionary<string, object>)dynamicItem;
                    // This must stay the same formula as the Field above, or the row keys will not
                    // match the column fields.
                    string keyName = char.ToLower(dc.ColumnName.Replace(" ", "").Replace("/", "")[0]) +
                    dc.ColumnName.Replace(" ", "").Replace("/", "").Substring(1);
                    // Cells never filled hold DBNull.Value rather than null or an empty string.
                    dictionary[keyName] = dr[dc];
                }
            }

            result.Data = dynamicResult;
            // The total counts every row built here, before ApplyDataDynamicRequestOption in
            // GetData applies the request's options.
            result.Total = result.Data.Count();

            return result;
        }
    }
}
