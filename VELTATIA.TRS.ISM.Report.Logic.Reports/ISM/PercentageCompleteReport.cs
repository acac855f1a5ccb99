/*
 * Builds a "percentage complete" tracking report for either an eCTD application or a publication.
 * GetVariables and GetDataListForVariable supply the report's three criteria: product, object,
 * then sequence. GetData turns those criteria into a sorted list of per-outline leaf Items,
 * gathered by GetDataFromEctdXpress or GetDataFromPublisher. It counts document and placeholder
 * nodes into a Summary table and a Detail table linked by an integer KEY. GetReportDataSource then
 * reshapes both tables into a nested ReportDataSource. Privilege denials are recorded in instance
 * fields during the fetch and raised afterwards as a CustomException, which GetData turns into an
 * error message on the returned data source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using System.Linq;
using System.Reflection;
using Unity;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.ISM.Report.Logic.Reports.eCTD;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.ISM
{
    public partial class PercentageCompleteReport : AbstractEctdReport 
    {
        #region private Fields
        /// <summary>
        /// Holds the publication service once it has been resolved, so the injected factory runs at
        /// most once while it keeps returning a non-null value.
        /// </summary>
        private IPublication _ipublication;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region for eCTD Xpress
        /// <summary>
        /// Application list cached for the life of this report instance by the Applications
        /// property; it is never refreshed.
        /// </summary>
        private EctdApplicationCollection apps = null;
        #endregion

        #region for Publisher
        /// <summary>
        /// Publication list cached by the Publications property on first use; it is never
        /// refreshed.
        /// </summary>
        private CollectionBase pubs = null;
        #endregion

        [Dependency]
        public Func<IPublication> GetPublicationService { get; set; }
        protected IPublication Publication
        {
            get
            {
                // Stays null when no factory was injected, so callers such as Publications depend
                // on the container having set GetPublicationService.
                if(_ipublication == null && GetPublicationService != null)
                {
                    _ipublication = GetPublicationService();
                }

                return _ipublication;
            }
        }
        #endregion

        #region constructor
        public PercentageCompleteReport() : base()
        {
        }
        #endregion

        /// <summary>
        /// Get Report Category
        /// </summary>
        public override string Category
        {
            get
            {
                return "Tracking";
            }
        }

        /// <summary>
        /// Get Report Product
        /// </summary>
        public override string Product
        {
            get
            {
                return "Administration";
            }
        }

        /// <summary>
        /// Get Report Name from ResourceManager
        /// </summary>
        public override string Name
        {
            get
            {
                return ResourceManager.GetString("Report.ISM.PercentageCompleteReport");
            }
        }

        /// <summary>
        /// Get Report Description from ResourceManager
        /// </summary>
        public override string Description
        {
            get
            {
                return ResourceManager.GetString("Report.ISM.PercentageCompleteReport.Description");
            }
        }

        /// <summary>
        /// Override the ID Property to distinguish it from other Reports
        /// </summary>
        public override long ID
        {
            get
            {
                return -1023;
            }
        }

        /// <summary>
        /// Reset to true by GetData before each fetch and cleared when any requested submission
        /// lacks access privileges.
        /// </summary>
        private bool isFullPrivilegeApp = true;
        private bool isFullPrivilegePub = true;
        private String _objName = string.Empty;
        private String _objType = string.Empty;
        /// <summary>
        /// Only the most recent denial is kept, so with several denied submissions or publications
        /// the error names the last one.
        /// </summary>
        private string pubPrivilegeMessage = string.Empty;
        private string appPrivilegeMessage = string.Empty;

        /// <summary>
        /// Builds a list sorted by key, where each key is "application/submission" and each value
        /// is an ArrayList of Items, one per leaf of that submission. It returns an empty list when
        /// the application does not exist. Any submission without access privileges is skipped, and
        /// isFullPrivilegeApp is set to false, which makes GetData reject the whole request.
        /// </summary>
        public SortedList GetDataFromEctdXpress(string appName, string seq)
        {
            SortedList ds = new SortedList();
            IEctdApplication appPrev = EctdApplication.GetApplication(appName);
            if (appPrev == null)
                return ds;

            // The object from GetApplication only proves the application exists; the opened
            // instance replaces it and is the one whose submissions and leaves are read.
            appPrev = EctdApplication.Open(appName);

            foreach (ISubmission sub in EctdApplication.GetSubmisisons(appName))
            {
                // "[ALL]" keeps every submission; any other value keeps only the submission whose
                // name equals it exactly.
                if (seq != "[ALL]" && sub.Name != seq)
                {
                    continue;
                }
                IPrivileges iPri = sub.Privileges;

                // A missing privileges object is treated the same as an access flag of zero.
                if (iPri == null || iPri.GetPrivilegeFlag(typeof(AccessPrivileges)) == 0)
                {
                    ShowAppPrivilegeMessage(sub);
                    isFullPrivilegeApp = false;
                    continue;
                }

                // Leaves are read from the opened application's copy of the submission, looked up
                // by sequence number, not from the enumerated one.
                ISubmission prevSub = appPrev.GetSubmission(sub.SequenceNumber);
                ArrayList tb_S = new ArrayList();
                foreach (ILeafObject leaf in prevSub.Leaves)
                {
                    // Type, title and module are captured before leafTemp may be swapped, so an
                    // Operation row shows its own type and title but the referenced leaf's
                    // document location.
                    ILeafObject leafTemp = leaf;
                    Items items = new Items();

                    items.nodeType = leafTemp.LeafType.ToString();
                    items.nodeTitle = leafTemp.Name;
                    items.extraInfo = leafTemp.Module.ToString();

                    // get dms, repo, docID
                    if (leafTemp.LeafType == LeafType.Operation && leaf.ReferenceLeaf != null)
                        leafTemp = leaf.ReferenceLeaf;

                    // A failure while reading the rendition is logged and the item is still added,
                    // with blank DMS, repository and document ID.
                    try
                    {
                        if (leafTemp.DmsRendition != null)
                        {
                            items.dms = leafTemp.DmsRendition.Dms;
                            items.repository = leafTemp.DmsRendition.Volume;
                            items.documentID = leafTemp.DmsRendition.VersionID;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message, ex);
                    }

                    tb_S.Add(items);

                }

                // The indexer overwrites on a duplicate key, so two submissions producing the same
                // "application/submission" name leave only the later leaf list.
                ds[appPrev.Name + "/" + prevSub.Name] = tb_S;
            }
            return ds;
        }
        /// <summary>
        /// One detail row per leaf; every field defaults to an empty string so absent values print
        /// blank. extraInfo fills the Module or Node Number column depending on the product.
        /// </summary>
        internal class Items
        {
            public String nodeType = string.Empty;
            public String nodeTitle = string.Empty;
            public String extraInfo = string.Empty;
            public String dms = string.Empty;
            public String repository = string.Empty;
            public String documentID = string.Empty;
        }

        /// <summary>
        /// Loaded on first use and reused by both the object list (criterion 2) and the sequence
        /// list (criterion 3).
        /// </summary>
        private EctdApplicationCollection Applications
        {
            get
            {
                if (apps == null)
                {
                    apps = EctdApplication.GetApplications() as EctdApplicationCollection;
                }
                return apps;
            }
        }

        private CollectionBase Publications
        {
            get
            {
                // Only the returned collection is kept; the three out collections are discarded.
                if (pubs == null)
                {
                    CollectionBase cbPro;
                    CollectionBase cbPub;
                    CollectionBase cbPrep;
                    pubs = Publication.GetPublications(false, out cbPro, out cbPub, out cbPrep, false, false);
                }
                return pubs;
            }
        }

        /// <summary>
        /// KEY is the zero-based index of the outline in the sorted list; it ties each summary row
        /// to its detail rows.
        /// </summary>
        private DataTable SetSummaryTable()
        {
            DataTable tb = new DataTable("Summary");
            tb.Columns.Add(new DataColumn("KEY", typeof(int)));
            tb.Columns.Add(new DataColumn("Outline"));
            tb.Columns.Add(new DataColumn("Percentage Complete"));
            tb.Columns.Add(new DataColumn("Document Nodes", typeof(int)));
            tb.Columns.Add(new DataColumn("Placeholder Nodes", typeof(int)));
            tb.Columns.Add(new DataColumn("Total Nodes", typeof(int)));
            return tb;
        }

        /// <summary>
        /// GetData writes detail rows by column index, so this order must match: index 4 is Module
        /// for applications and Node Number for publications.
        /// </summary>
        private DataTable SetDetailTable(bool isEctdApp)
        {
            DataTable tb = new DataTable("Detail");
            tb.Columns.Add(new DataColumn("KEY", typeof(int)));
            tb.Columns.Add(new DataColumn("Outline"));
            tb.Columns.Add(new DataColumn("Node Type"));
            tb.Columns.Add(new DataColumn("Node Title"));
            if (isEctdApp)
            {
                tb.Columns.Add(new DataColumn("Module"));
            }
            else
            {
                tb.Columns.Add(new DataColumn("Node Number"));
            }

            tb.Columns.Add(new DataColumn("DMS"));
            tb.Columns.Add(new DataColumn("Repository"));
            tb.Columns.Add(new DataColumn("Document ID"));
            return tb;
        }

        private string ShowPubPrivilegeMessage(IPublication pub)
        {
            // Stores the message in pubPrivilegeMessage as well as returning it, because GetData
            // reads the field after the fetch.
            pubPrivilegeMessage = "The user does not have access privileges to [Category]: " + pub.PublicationType.Product.Category?.ToString()
                + " [Product]: " + pub.PublicationType.Product?.ToString()
                + " [Publication Type]: " + pub.PublicationType?.ToString()
                + " [Publication]: " + pub.Name;
            return pubPrivilegeMessage;
        }

        private string ShowAppPrivilegeMessage(ISubmission sub)
        {
            // Stores the text in appPrivilegeMessage for GetData to throw; GetDataFromEctdXpress
            // ignores the return value.
            appPrivilegeMessage = "The user does not have access privileges to [Application]: " + sub.Application.Name
                + " [Submission]: " + sub.Name;
            return appPrivilegeMessage;
        }

        /// <summary>
        /// Reshapes the two-table DataSet into the nested form the report renderer uses, with one
        /// summary object per outline. Each object carries an array of its detail rows, matched on
        /// the KEY in column 0. bApp picks both the title and the source column of the fourth
        /// detail field.
        /// </summary>
        private ReportDataSource GetReportDataSource(DataSet ds, bool bApp)
        {
            // ReportDataSource
            ReportDataSource dataSource = new ReportDataSource
            {
                Columns = new ReportColumn[]
                {
                    new ReportColumn { Field = "outline", Title = ResourceManager.GetString("Report.ISM.Outline") },
                    new ReportColumn { Field = "percentage", Title = ResourceManager.GetString("Report.ISM.PercentageComplete") },
                    new ReportColumn { Field = "docNodes", Title =  ResourceManager.GetString("Report.ISM.DocumentNodes"), Type = "numeric" },
                    new ReportColumn { Field = "placehoders", Title = ResourceManager.GetString("Report.ISM.PlaceholderNodes"), Type = "numeric" },
                    new ReportColumn { Field = "totalNodes", Title = ResourceManager.GetString("Report.ISM.TotalNodes"), Type = "numeric" },
                },
                Detail = new ReportDetailDataSource
                {
                    Columns = new ReportColumn[]
                    {
                         new ReportColumn { Field = "outline", Title = ResourceManager.GetString("Report.ISM.Outline") },
                         new ReportColumn { Field = "nodeType", Title = ResourceManager.GetString("Report.ISM.NodeType") },
                         new ReportColumn { Field = "nodeTitle", Title = ResourceManager.GetString("Report.ISM.NodeTitle") },
                         new ReportColumn { Field = "module", Title = bApp? ResourceManager.GetString("Report.eCTD.Module") : ResourceManager.GetString("Report.ISM.NodeNumber") },
                         new ReportColumn { Field = "dms", Title = ResourceManager.GetString("Report.eCTD.DMS") },
                         new ReportColumn { Field = "repository", Title = ResourceManager.GetString("Report.ISM.Repository") },
                         new ReportColumn { Field = "docID", Title = ResourceManager.GetString("Report.ISM.DocumentID") }
                     }
                }
            };

            // Detail rows are filtered per summary row by comparing KEY values, so the
            // DataRelation added in GetData is not needed here. Each summary row scans the whole
            // detail view.
            dataSource.Data = ds.Tables[0].DefaultView.OfType<DataRowView>().Select(row => new
            {
                outline = row["Outline"],
                percentage = row["Percentage Complete"],
                docNodes = Convert.ToInt64(row["Document Nodes"]),
                placehoders = Convert.ToInt64(row["Placeholder Nodes"]),
                totalNodes = Convert.ToInt64(row["Total Nodes"]),
                detail = ds.Tables[1].DefaultView.OfType<DataRowView>().Where(x => (int)x[0] == (int)row[0]).Select(x => new
                {
                    outline = x["Outline"],
                    nodeType = x["Node Type"],
                    nodeTitle = x["Node Title"],
                    module = bApp? x["Module"] : x["Node Number"],
                    dms = x["DMS"],
                    repository = x["Repository"],
                    docID = x["Document ID"],
                }).ToArray()
            }).ToArray();

            // Counts summary rows (outlines), not detail rows, and is computed before
            // ApplyDataRequestOption is applied in GetData.
            dataSource.Total = dataSource.Data.Count();

            return dataSource;
        }

        /// <summary>
        /// Overridden Function for getting Report Variable from Database
        /// </summary>
        /// <returns>List of ReportVariables needed to get data</returns>
        public override IList<ReportVariable> GetVariables()
        {
            // Builds three dependent criteria: product (ID 1), application or publication (ID 2)
            // and sequences (ID 3). GetDataListForVariable and GetData rely on these IDs and this
            // order.
            var list = new List<ReportVariable>();

            var oProducts = ReportUtility.GetProductsLicense();
            ReportVariable productVariable = new ReportVariable(this)
            {
                ID = 1,
                Name = "Report.ISM.SelectProduct", // "Select Product"
                Type = DataType.SelectBox,
                Description = "Report.ISM.SelectTheProductToView"
            };
            // The first licensed product that matches sets the default and stops the loop. A
            // non-matching product met earlier sets it to empty, so the default ends up empty only
            // when no product matches.
            foreach (var oP in oProducts)
            {
                if (oP.Name == "eCTDXPress")
                {
                    productVariable.DefaultValue = "Application";
                    break;
                }
                else if (oP.Name == "VELVOVOPublisher" || oP.Name == "Publisher")
                {
                    productVariable.DefaultValue = "Publication";
                    break;
                }
                else
                {
                    productVariable.DefaultValue = string.Empty;
                }
            }
            productVariable.ValueExecuteEnableEvent = new string[] { "Application" };
            list.Add(productVariable);

            ReportVariable objectVariable = new ReportVariable(this)
            {
                ID = 2,
                Name = "Report.ISM.ApplicationPublication",
                Type = DataType.CheckBoxList,
                Description = "Report.ISM.SelectTheApplicationPublicationToView",
                DefaultValue = string.Empty,
                DependableColumns = new string[] { "Select Product" }
            };
            list.Add(objectVariable);

            // Defaults to "[ALL]", the same token GetDataFromEctdXpress treats as every
            // submission, and starts disabled.
            ReportVariable sequenceVariable = new ReportVariable(this)
            {
                ID = 3,
                Name = "Report.ISM.Sequences",
                Type = DataType.CheckBoxList,
                Description = "Report.ISM.SelectTheSequenceToView",
                DefaultValue = "[ALL]",
                DependableColumns = new string[] { "Select Product", "Application/Publication" },
                IsDisable = true
            };
            list.Add(sequenceVariable);

            // Name and Description hold resource keys until this loop replaces them with localized
            // text, so the keys above must exist in ResourceManager.
            foreach (var item in list)
            {
                item.Name = ResourceManager.GetString(item.Name);
                if (item.Description != null)
                {
                    item.Description = ResourceManager.GetString(item.Description);
                }
            }

            return list;
        }

        /// <summary>
        /// Overriden method to retrieve the list of appropriate key values for requested variable
        /// </summary>
        /// <param name="dataRequest"></param>
        /// <param name="var"></param>
        /// <returns></returns>
        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            // The switch uses the variable IDs assigned in GetVariables; any other ID goes to the
            // base class.
            switch (var.ID)
            {
                case 1:
                    var list = new List<string>();
                    var oProducts = ReportUtility.GetProductsLicense();
                    // Each licensed product adds at most one entry, so "Application" and
                    // "Publication" can both appear when both products are licensed.
                    foreach (var oP in oProducts)
                    {
                        if (oP.Name == "eCTDXPress")
                        {
                            list.Add("Application");
                        }
                        else if (oP.Name == "VELVOVOPublisher")
                        {
                            list.Add("Publication");
                        }
                    }
                    return ReportUtility.StringList(false, list);
                case 2:
                    // Criterion 2 depends on the product chosen in criterion 1; any value other
                    // than "Application" or "Publication" yields an empty list.
                    string selectedProduct = Convert.ToString(dataRequest.GetCriteriaValueById(1));
                    var arr1 = new ArrayList();
                    if (selectedProduct == "Application")
                    {
                        foreach (IEctdApplication application in Applications)
                            arr1.Add(application.Name);
                    }
                    else if (selectedProduct == "Publication")
                    {
                        foreach (IPublication publication in Publications)
                        {
                            arr1.Add(publication.Name);
                        }
                    }

                    return arr1;
                case 3:
                    string selectProduct = Convert.ToString(dataRequest.GetCriteriaValueById(1));
                    string selectRequire = Convert.ToString(dataRequest.GetCriteriaValueById(2));
                    var arr2 = new ArrayList();

                    // "[ALL]" is always the first choice. Real sequences are added only for an
                    // application that has been selected, so a publication gets only "[ALL]".
                    arr2.Add("[ALL]");
                    if (selectProduct == "Application" && selectRequire != "[SELECT]")
                    {
                        IEctdApplication app = null;
                        // Finds the application by exact name match in the cached list; if none
                        // matches, only "[ALL]" is returned.
                        foreach (IEctdApplication tempApp in Applications)
                        {
                            if (tempApp.Name == selectRequire)
                            {
                                app = tempApp;
                                break;
                            }
                        }

                        if (app != null)
                        {
                            foreach (ISubmission sub in app.GetSubmisisons(app.Name))
                            {
                                arr2.Add(sub.Name);
                            }
                        }
                    }
                    
                    return arr2;
                default:
                    return base.GetDataListForVariable(dataRequest, var);
            }
        }

        public override ReportDataSource GetData(DataRequest dataRequest)
        {
            try
            {
                // Any product value except "Publication", compared case-insensitively, is treated
                // as an application, including an empty one.
                bool bSelectedApp = string.Compare(dataRequest.CriteriaValues[0].Value.ToString(), "Publication", true) != 0;
                string selectedObjectName = dataRequest.CriteriaValues[1].Value.ToString();

                // An unselected object is reported through the CustomException handler below as a
                // localized "please select" message, not as data.
                if (selectedObjectName == "[SELECT]" || selectedObjectName == string.Empty)
                {
                    throw new CustomException(bSelectedApp ? ResourceManager.GetString("Report.MSG.PleaseSelectAnApplication") : ResourceManager.GetString("Report.MSG.PleaseSelectAPublication"));
                }

                SortedList sl = null;


                if (bSelectedApp)
                {
                    isFullPrivilegeApp = true;
                    // The third criterion is passed unchanged as the sequence filter, so "[ALL]"
                    // or one submission name.
                    sl = GetDataFromEctdXpress(selectedObjectName, dataRequest.CriteriaValues[2].Value.ToString());

                    // The flag is an instance field that is set back to true before each fetch, so
                    // a denial applies only to the current request.
                    if (!isFullPrivilegeApp)
                        throw new CustomException(appPrivilegeMessage);

                }
                else
                {
                    // The publication path uses its own flag and message field;
                    // GetDataFromPublisher is expected to fill them the same way.
                    isFullPrivilegePub = true;
                    sl = GetDataFromPublisher(selectedObjectName);
                    if (!isFullPrivilegePub)
                        throw new CustomException(pubPrivilegeMessage);
                }


                // GetDataFromEctdXpress always returns a list, so a null here can only come from
                // the publication path; the caller then gets null instead of a data source.
                if (sl == null)
                    return null;

                DataSet ds = new DataSet();

                DataTable dtSummary = SetSummaryTable();
                DataTable dtDetail = SetDetailTable(bSelectedApp);

                // Index i becomes the KEY for both tables, so the summary row and its detail rows
                // share the outline's position in the sorted list.
                for (int i = 0; i < sl.Count; i++)
                {
                    string key = sl.GetKey(i) as string;
                    var items = sl[key] as ICollection;
                    int tempPh = 0;
                    int tempDoc = 0;

                    foreach (Items item in items)
                    {
                        DataRow row = dtDetail.NewRow();
                        row[0] = i;
                        row[1] = key;
                        row[2] = item.nodeType;
                        row[3] = item.nodeTitle;
                        row[4] = item.extraInfo;
                        row[5] = item.dms;
                        row[6] = item.repository;
                        row[7] = item.documentID;
                        dtDetail.Rows.Add(row);

                        //percentage complete
                        if (item.nodeType.ToLower().IndexOf("placeholder") < 0)
                            tempDoc++;
                        else
                            tempPh++;
                    }

                    int total = tempDoc + tempPh;
                    DataRow r = dtSummary.NewRow();
                    r[0] = i;
                    r[1] = key;
                    // Integer division truncates. For example, 2 documents and 1 placeholder give
                    // 200 / 3 = 66, shown as "66 %". An outline with no leaves shows "0 %" instead
                    // of dividing by zero.
                    r[2] = total == 0 ? "0 %" : (tempDoc * 100 / total).ToString() + " %";
                    r[3] = tempDoc;
                    r[4] = tempPh;
                    r[5] = total;
                    dtSummary.Rows.Add(r);
                }

                // The DataSet starts empty, so after merging Summary is Tables[0] and Detail is
                // Tables[1]; GetReportDataSource relies on that order.
                ds.Merge(dtSummary);
                ds.Merge(dtDetail);

                // Relates KEY to KEY without creating constraints, so no unique or foreign-key
                // constraint is added to either table.
                DataRelation relDetail = new DataRelation("Detail",
                    ds.Tables[0].Columns[0],
                    ds.Tables[1].Columns[0], false);

                ds.Relations.Add(relDetail);

                // Paging, sorting or filtering requested in dataRequest is applied to the nested
                // data source built here.
                return ReportUtility.ApplyDataRequestOption(GetReportDataSource(ds, bSelectedApp), dataRequest);
            }
            catch(FaultException fe)
            {
                // A service fault that carries a CustomErrorDetail is reported with that detail's
                // text; otherwise the fault's own message is used.
                System.ServiceModel.Channels.MessageFault mf = fe.CreateMessageFault();
                if (mf.HasDetail)
                {
                    CustomErrorDetail customErrorDetail = GetCustomErrorDetail(mf);
                    if (customErrorDetail != null)
                    {
                        Log.Error(customErrorDetail.ErrorDetails, fe);
                        return new ReportDataSource() { ErrorMessage = customErrorDetail.ErrorDetails };
                    }
                }

                //use default
                return new ReportDataSource() { ErrorMessage = fe.Message };
            }
            catch (CustomException ci)
            {
                // Covers the "please select" and privilege-denial messages raised above, which
                // reach the user unchanged.
                Log.Error(ci.Message, ci);
                return new ReportDataSource() { ErrorMessage = ci.Message };
            }
            catch (Exception e)
            {
                // Any other failure is turned into a message by ApiLogHelper and still returned as
                // a data source, so GetData never throws to its caller.
                var apiLogHelper = new ApiLogHelper();
                var errorMessage = apiLogHelper.HandleMessageException(e);
                return new ReportDataSource() { ErrorMessage = errorMessage };
            }
        }
    }
}
