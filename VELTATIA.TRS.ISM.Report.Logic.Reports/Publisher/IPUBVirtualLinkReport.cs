/*
 * Builds a tracking report of virtual hyperlinks, bookmarks or annotations for publisher
 * publications, filtered by publication, volume, link text, source file, file IDs and two
 * creation-date ranges. GetVariables declares eleven criteria, and GetDataListForVariable fills
 * their pick lists. GetData reads the criteria by position, checks the dates, and queries the
 * hyperlink, bookmark or annotation repository according to the chosen link type. It then passes
 * the table through FormatDataSet, DistinctTable and GetReportDataSource before applying the
 * request options. GetData stores the link type and both file IDs in instance fields, and
 * FormatDataSet reads them, so FormatDataSet is only meaningful after GetData has set them for the
 * current request.
 */
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using log4net;
using Unity;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.Publisher
{
    /// <summary>
    /// Defines the <see cref="IPUBVirtualLinkReport" />.
    /// </summary>
    public class IPUBVirtualLinkReport : AbstractPublisherReport
    {
        #region Log4Net

        /// <summary>
        /// Defines the Log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Repositories

        /// <summary>
        /// Get IDBPublicationRepository.
        /// </summary>
        [Dependency]
        public Func<IDBPublicationRepository> GetIDBPublicationRepository { get; set; }

        /// <summary>
        /// Defines the _dbPublicationRepository.
        /// </summary>
        private IDBPublicationRepository _dbPublicationRepository = null;

        /// <summary>
        /// Gets the DBPublicationRepository.
        /// </summary>
        protected IDBPublicationRepository DBPublicationRepository
        {
            get
            {
                // Lazily creates the repository from the injected factory and caches it for later
                // calls. If no factory is injected, this returns null. If the factory returns
                // null, it is called again on the next access. The three repository properties
                // below follow the same pattern.
                if (_dbPublicationRepository == null && GetIDBPublicationRepository != null)
                {
                    _dbPublicationRepository = GetIDBPublicationRepository();
                }
                return _dbPublicationRepository;
            }
        }

        /// <summary>
        /// Gets the Report Manager.
        /// </summary>
        [Dependency]
        public Func<ReportManager> ReportManager { get; set; }

        /// <summary>
        /// Gets GetDBHyperlinkRepository.
        /// </summary>
        [Dependency]
        public Func<IDBHyperlinkRepository> GetDBHyperlinkRepository { get; set; }

        /// <summary>
        /// Defines the _dbHyperlinkRepository.
        /// </summary>
        private IDBHyperlinkRepository _dbHyperlinkRepository = null;

        /// <summary>
        /// Gets DBHyperlinkRepository.
        /// </summary>
        protected IDBHyperlinkRepository DBHyperlinkRepository
        {
            get
            {
                // Same lazy caching as the publication repository. GetData dereferences this
                // property directly when the link type is hyperlink, so a missing factory ends in
                // the generic exception handler of GetData.
                if (_dbHyperlinkRepository == null && GetDBHyperlinkRepository != null)
                {
                    _dbHyperlinkRepository = GetDBHyperlinkRepository();
                }
                return _dbHyperlinkRepository;
            }
        }

        /// <summary>
        /// Gets the GetDBBookmarkRepository.
        /// </summary>
        [Dependency]
        public Func<IDBBookmarkRepository> GetDBBookmarkRepository { get; set; }

        /// <summary>
        /// Defines the _dBBookmarkRepository.
        /// </summary>
        private IDBBookmarkRepository _dbBookmarkRepository = null;

        /// <summary>
        /// Gets DBBookmarkRepository.
        /// </summary>
        protected IDBBookmarkRepository DBBookmarkRepository
        {
            get
            {
                // Used only for the bookmark link type. It is created on first access and reused
                // afterwards.
                if (_dbBookmarkRepository == null && GetDBBookmarkRepository != null)
                {
                    _dbBookmarkRepository = GetDBBookmarkRepository();
                }
                return _dbBookmarkRepository;
            }
        }

        /// <summary>
        /// Gets the GetDBAnnotationRepository.
        /// </summary>
        [Dependency]
        public Func<IDBAnnotationRepository> GetDBAnnotationRepository { get; set; }

        /// <summary>
        /// Defines the _dBAnnotationRepository.
        /// </summary>
        private IDBAnnotationRepository _dbAnnotationRepository = null;

        /// <summary>
        /// Gets DBAnnotationRepository.
        /// </summary>
        protected IDBAnnotationRepository DBAnnotationRepository
        {
            get
            {
                // Used only for the annotation link type. It is created on first access and reused
                // afterwards.
                if (_dbAnnotationRepository == null && GetDBAnnotationRepository != null)
                {
                    _dbAnnotationRepository = GetDBAnnotationRepository();
                }
                return _dbAnnotationRepository;
            }
        }

        #endregion

        /// <summary>
        /// Defines the _linkType.
        /// </summary>
        private string _linkType = string.Empty;

        /// <summary>
        /// Defines the _srcFileID.
        /// </summary>
        private string _srcFileID = string.Empty;

        /// <summary>
        /// Defines the _destFileID.
        /// </summary>
        private string _destFileID = string.Empty;
        /// <summary>
        /// Initializes a new instance of the <see cref="IPUBVirtualLinkReport"/> class.
        /// </summary>
        public IPUBVirtualLinkReport()
        {
        }

        /// <summary>
        /// Gets the Category.
        /// </summary>
        public override string Category
        {
            get
            {
                return "Tracking";
            }
        }

        /// <summary>
        /// Gets the Product.
        /// </summary>
        public override string Product
        {
            get
            {
                return "Publisher";
            }
        }

        /// <summary>
        /// Gets the Name.
        /// </summary>
        public override string Name
        {
            get
            {
                // Name and Description are resource keys resolved through ResourceManager at each
                // access, so the displayed text follows the current resources.
                return ResourceManager.GetString("Report.Publisher.VirtualLinkReport");
            }
        }

        /// <summary>
        /// Gets the Description.
        /// </summary>
        public override string Description
        {
            get
            {
                return ResourceManager.GetString("Report.Publisher.IPUBVirtualLinkReport.Description");
            }
        }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        public override long ID
        {
            get
            {
                return -1021;
            }
        }

        /// <summary>
        /// The GetVariables.
        /// </summary>
        /// <returns>The <see cref="IList{ReportVariable}"/>.</returns>
        public override IList<ReportVariable> GetVariables()
        {
            // GetData reads the criteria as CriteriaValues[0] to [10], matching IDs 1 to 11 in
            // this order. Adding, removing or reordering a variable here means changing those
            // indices in GetData as well.
            List<ReportVariable> variables = new List<ReportVariable>();

            ReportVariable reportVariable = new ReportVariable(this)
            {
                ID = 1,
                Name = "Report.Pub.Publication",
                Type = DataType.StringList,
                Description = "Report.Pub.Publication",
                DefaultValue = "[ALL]"
            };
            variables.Add(reportVariable);

            // DependableColumns ties the volume list to the chosen publication.
            // GetDataListForVariable builds the volume list from the value of criterion 1.
            reportVariable = new ReportVariable(this)
            {
                ID = 2,
                Name = "Report.Pub.Volume",
                Type = DataType.StringList,
                Description = "Report.Pub.Volume",
                DependableColumns = new string[] { "Publication" },
                DefaultValue = "[ALL]"
            };
            variables.Add(reportVariable);

            // The default "Hyperlink" is one of the three values offered in
            // GetDataListForVariable. GetData compares it case-insensitively against the names of
            // its repository branches.
            reportVariable = new ReportVariable(this)
            {
                ID = 3,
                Name = "Report.eCTD.SelectLinkType",
                Type = DataType.SingleStringList,
                Description = "Report.eCTD.HyperlinkBookmarkAnnotation",
                DefaultValue = "Hyperlink"
            };
            variables.Add(reportVariable);

            reportVariable = new ReportVariable(this)
            {
                ID = 4,
                Name = "Report.eCTD.LinkTextTitle",
                Type = DataType.String,
                Description = "Report.eCTD.LinkTextTitle",
                DefaultValue = string.Empty
            };
            variables.Add(reportVariable);

            reportVariable = new ReportVariable(this)
            {
                ID = 5,
                Name = "Report.Publisher.SourceFileName",
                Type = DataType.String,
                Description = "Report.Publisher.SourceFileName",
                DefaultValue = string.Empty
            };
            variables.Add(reportVariable);

            reportVariable = new ReportVariable(this)
            {
                ID = 6,
                Name = "Report.Publisher.SourceFileID",
                Type = DataType.String,
                Description = "Report.Publisher.SourceFileID",
                DefaultValue = string.Empty
            };
            variables.Add(reportVariable);

            reportVariable = new ReportVariable(this)
            {
                ID = 7,
                Name = "Report.eCTD.DestinationFileID",
                Type = DataType.String,
                Description = "Report.eCTD.DestinationFileID",
                DefaultValue = string.Empty
            };
            variables.Add(reportVariable);

            // The earliest file date is the default lower bound for both the source and the
            // destination ranges. The two "before" variables below set no DefaultValue.
            DateTime minDate = ReportUtility.GetMinDateOfFiles();
            reportVariable = new ReportVariable(this)
            {
                ID = 8,
                Name = "Report.eCTD.SourceFilesCreatedAfter",
                Type = DataType.DateTime,
                Description = "Report.eCTD.SourceFilesCreatedAfterTheFollowingDate",
                DefaultValue = minDate
            };
            variables.Add(reportVariable);

            reportVariable = new ReportVariable(this)
            {
                ID = 9,
                Name = "Report.eCTD.SourceFilesCreatedBefore",
                Type = DataType.DateTime,
                Description = "Report.eCTD.SourceFilesCreatedBeforeTheFollowingDate",
            };
            variables.Add(reportVariable);

            reportVariable = new ReportVariable(this)
            {
                ID = 10,
                Name = "Report.eCTD.DestinationFilesCreatedAfter",
                Type = DataType.DateTime,
                Description = "Report.eCTD.DestinationFilesCreatedAfterTheFollowingDate",
                DefaultValue = minDate
            };
            variables.Add(reportVariable);

            reportVariable = new ReportVariable(this)
            {
                ID = 11,
                Name = "Report.eCTD.DestinationFilesCreatedBefore",
                Type = DataType.DateTime,
                Description = "Report.eCTD.DestinationFilesCreatedBeforeTheFollowingDate",
            };
            variables.Add(reportVariable);

            // Name is always replaced by its resource text, and Description only when it is set,
            // so every key above must exist as a resource entry.
            foreach (ReportVariable var in variables)
            {
                var.Name = ResourceManager.GetString(var.Name);
                if (var.Description != null)
                {
                    var.Description = ResourceManager.GetString(var.Description);
                }
            }

            return variables;
        }

        /// <summary>
        /// The GetDataListForVariable.
        /// </summary>
        /// <param name="dataRequest">The dataRequest<see cref="DataRequest"/>.</param>
        /// <param name="var">The var<see cref="ReportVariable"/>.</param>
        /// <returns>The <see cref="IEnumerable"/>.</returns>
        public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
        {
            // IDs 1 to 3 get their own pick lists. Every other ID, including the free-text and
            // date criteria, falls through to the base implementation.
            switch (var.ID)
            {
                case 1:
                    return GetPublicationList();
                case 2:
                    // The volume list is filtered by whatever value criterion 1 (publication)
                    // currently holds in the request. That value is converted with
                    // Convert.ToString.
                    return GetVolumeList(Convert.ToString(dataRequest.GetCriteriaValueById(1)));
                case 3:
                    // These three strings are the only values GetData accepts. Any other link type
                    // raises the InvalidLinkType error.
                    return new string[] { "Hyperlink", "Bookmark", "Annotation" };
            }
            return base.GetDataListForVariable(dataRequest, var);
        }

        /// <summary>
        /// The GetData.
        /// </summary>
        /// <param name="dataRequest">The dataRequest<see cref="DataRequest"/>.</param>
        /// <returns>The <see cref="ReportDataSource"/>.</returns>
        public override ReportDataSource GetData(DataRequest dataRequest)
        {
            try
            {

                // Criteria are read by position. If a Value is null, ToString throws, and the
                // error is reported through the generic handler below.
                string publication = dataRequest.CriteriaValues[0].Value.ToString();
                string volume = dataRequest.CriteriaValues[1].Value.ToString();
                // The link type and the two file IDs go into instance fields rather than locals,
                // because FormatDataSet reads them afterwards.
                _linkType = dataRequest.CriteriaValues[2].Value.ToString();
                string linkTextTitle = dataRequest.CriteriaValues[3].Value.ToString();
                string srcFileName = dataRequest.CriteriaValues[4].Value.ToString();
                _srcFileID = dataRequest.CriteriaValues[5].Value.ToString();
                if (_srcFileID == null)
                {
                    _srcFileID = string.Empty;
                }
                _destFileID = dataRequest.CriteriaValues[6].Value.ToString();
                if (_destFileID == null)
                {
                    _destFileID = string.Empty;
                }
                // The conditions short-circuit, so the first date that is null or fails
                // DateTime.TryParse stops evaluation. All four dates must parse, otherwise the
                // request fails with PropertyValueIsNotValid.
                if (dataRequest.CriteriaValues[7].Value == null || !DateTime.TryParse(dataRequest.CriteriaValues[7].Value.ToString(), out DateTime pubDateAfter) ||
                    dataRequest.CriteriaValues[8].Value == null || !DateTime.TryParse(dataRequest.CriteriaValues[8].Value.ToString(), out DateTime pubDateBefore) ||
                    dataRequest.CriteriaValues[9].Value == null || !DateTime.TryParse(dataRequest.CriteriaValues[9].Value.ToString(), out DateTime dstDateAfter) ||
                    dataRequest.CriteriaValues[10].Value == null || !DateTime.TryParse(dataRequest.CriteriaValues[10].Value.ToString(), out DateTime dstDateBefore))
                {
                    throw new CustomException(ResourceManager.GetString("Report.ISM.PropertyValueIsNotValid"));
                }

                // Each after/before pair is checked on its own through ReportUtility.IsValidDate.
                // A separate message names whether the source range or the destination range was
                // rejected.
                if (!ReportUtility.IsValidDate(pubDateAfter, pubDateBefore)) throw new CustomException(ResourceManager.GetString("Report.MSG.CreatedBeforeAfterInvalidDateOfSourceFiles"));
                if (!ReportUtility.IsValidDate(dstDateAfter, dstDateBefore)) throw new CustomException(ResourceManager.GetString("Report.eCTD.CreatedBeforeAfterDestinationFilesEndDateShouldBeLaterThanStartDate"));

                string title = string.Empty;

                // The bounds are adjusted with ReportUtility's start-of-day and end-of-day helpers
                // before querying. The after dates take the start and the before dates take the
                // end.
                pubDateAfter = ReportUtility.GetStartOfDay(pubDateAfter);
                pubDateBefore = ReportUtility.GetEndOfDay(pubDateBefore);
                dstDateAfter = ReportUtility.GetStartOfDay(dstDateAfter);
                dstDateBefore = ReportUtility.GetEndOfDay(dstDateBefore);

                System.Data.DataTable result = null;
                // Lowercasing lets "Hyperlink", "hyperlink" and similar spellings all match. The
                // file ID criteria are not sent to the repositories; FormatDataSet applies them to
                // the returned rows.
                switch (_linkType.ToLower())
                {
                    case "hyperlink":
                        result = DBHyperlinkRepository.GetPubVirtualHyperLinkForReport(
                            publication,
                            volume,
                            linkTextTitle,
                            srcFileName,
                            pubDateAfter,
                            pubDateBefore,
                            dstDateAfter,
                            dstDateBefore);
                        break;
                    case "bookmark":
                        result = DBBookmarkRepository.GetPubVirtualBookmarkForReport(
                            publication,
                            volume,
                            linkTextTitle,
                            srcFileName,
                            pubDateAfter,
                            pubDateBefore,
                            dstDateAfter,
                            dstDateBefore);
                        break;
                    case "annotation":
                        result = DBAnnotationRepository.GetPubVirtualAnnotationForReport(
                            publication,
                            volume,
                            linkTextTitle,
                            srcFileName,
                            pubDateAfter,
                            pubDateBefore,
                            dstDateAfter,
                            dstDateBefore);
                        break;
                    default:
                        throw new CustomException(ResourceManager.GetString("Report.eCTD.InvalidLinkType"));
                }

                // The order matters: FormatDataSet filters and reshapes the raw table,
                // GetReportDataSource maps it to columns and rows, and the request options are
                // applied last.
                return ReportUtility.ApplyDataRequestOption(GetReportDataSource(FormatDataSet(result, dataRequest.UseDefaultSort())), dataRequest);
            }
            catch (FaultException ex)
            {
                // A WCF fault with a readable custom detail is logged and returned as that
                // detail's text. Otherwise, the fault's own message is returned without logging.
                var messageFault = ex.CreateMessageFault();
                if (messageFault.HasDetail)
                {
                    CustomErrorDetail detail = GetCustomErrorDetail(messageFault);
                    if (detail != null)
                    {
                        Log.Error(detail.ErrorDetails, ex);
                        return new ReportDataSource() { ErrorMessage = detail.ErrorDetails };
                    }
                }
                return new ReportDataSource() { ErrorMessage = ex.Message };
            }
            catch (CustomException ex)
            {
                // Validation errors raised above, such as invalid dates or an invalid link type,
                // end here. They are logged and returned as the report's error message.
                Log.Error(ex.Message, ex);
                return new ReportDataSource() { ErrorMessage = ex.Message };
            }
            catch (Exception ex)
            {
                // Any other exception, including null criteria or unexpected column contents, has
                // its message produced by ApiLogHelper. Errors are always returned in
                // ReportDataSource.ErrorMessage and are never rethrown.
                string message = new VELTATIA.TRS.Common.Core.Logic.Helper.ApiLogHelper().HandleMessageException(ex);
                return new ReportDataSource() { ErrorMessage = message };
            }
        }

        /// <summary>
        /// The FormatDataSet.
        /// </summary>
        /// <param name="dtSource">The dtSource<see cref="DataTable"/>.</param>
        /// <returns>The <see cref="DataTable"/>.</returns>
        private DataTable FormatDataSet(DataTable dtSource, bool useDefaultSort)
        {
            ArrayList hyperlinkList = new ArrayList();
            // Adds the type label column, which each surviving row fills below with Link, Bookmark
            // or Annotation.
            dtSource.Columns.Add("Link/Bookmark/Annotation");

            // Each row passes through filters in order, and each Delete is followed by continue,
            // so no later step touches a deleted row.
            foreach (System.Data.DataRow dtRow in dtSource.Rows)
            {
                if (_srcFileID != string.Empty)
                {
                    // A non-empty source file ID keeps only rows whose "Source File ID" text
                    // matches it exactly. For example, "42" does not match "042".
                    if ((_srcFileID != dtRow["Source File ID"].ToString()))
                    {
                        dtRow.Delete();
                        continue;
                    }
                }
                // The destination ID filter runs only when the returned table has a "Destination
                // File ID" column. Otherwise the destination criterion is ignored.
                if (dtSource.Columns.Contains("Destination File ID"))
                {
                    if (_destFileID != string.Empty)
                    {
                        if ((_destFileID != dtRow["Destination File ID"].ToString()))
                        {
                            dtRow.Delete();
                            continue;
                        }
                    }
                }
                // A row with no source file ID is dropped only when its source reference key is
                // "0". A null ID with any other key is kept.
                if (dtRow["Source File ID"] == System.DBNull.Value)
                {
                    if (dtRow["Source ReferenceObjectKey"].ToString() == "0")
                    {
                        dtRow.Delete();
                        continue;
                    }
                }
                if (dtSource.Columns.Contains("Destination File ID"))
                {
                    if (dtRow["Destination File ID"] == System.DBNull.Value)
                    {
                        if (dtRow["Dest ReferenceObjectKey"].ToString() == "0")
                        {
                            dtRow.Delete();
                            continue;
                        }
                    }
                }
                
                // Only hyperlinks shift the source page by one. For example, a stored 0 is shown
                // as 1, while bookmark and annotation pages are left unchanged.
                if (_linkType.ToLower() == "hyperlink")
                {
                    dtRow["Link/Bookmark/Annotation"] = "Link";
                    dtRow["Source page"] = Convert.ToInt32(dtRow["Source page"]) + 1;
                }
                else if (_linkType.ToLower() == "bookmark")
                {
                    dtRow["Link/Bookmark/Annotation"] = "Bookmark";
                }
                else
                {
                    dtRow["Link/Bookmark/Annotation"] = "Annotation";
                }
                
                if (dtSource.Columns.Contains("Destination page"))
                {
                    // The destination page is shifted by one, and anything that is not positive
                    // afterwards becomes "N/A". For example, a stored -1 becomes 0, which is then
                    // shown as "N/A", while a stored 4 becomes 5.
                    int destPage = Convert.ToInt32(dtRow["Destination page"]) + 1;
                    dtRow["Destination page"] = destPage;
                    if (!(destPage > 0))
                    {
                        dtRow["Destination page"] = "N/A";
                    }
                }

                // A non-empty named destination replaces the page number in "Destination page".
                // The separate column is removed after the loop.
                if (dtSource.Columns.Contains("Named Destination"))
                {
                    string namedDestination = string.Empty;
                    try
                    {
                        namedDestination = Convert.ToString(dtRow["Named Destination"]);
                    }
                    catch { namedDestination = string.Empty; }
                    if (!string.IsNullOrEmpty(namedDestination))
                    {
                        dtRow["Destination page"] = namedDestination;
                    }
                }

                if (dtSource.Columns.Contains("Action Type"))
                {
                    // Action types above 1 have no meaningful page, so the page is set to "N/A".
                    // The number is then replaced by its name by index, 0 to 4. For example, 3
                    // becomes "Web Link", and a value outside 0 to 4 throws.
                    int actionType = Convert.ToInt32(dtRow["Action Type"]);
                    if (actionType > 1)
                    {
                        dtRow["Destination page"] = "N/A";
                    }
                    string[] types = { "Internal", "External", "Open File", "Web Link", "None" };
                    dtRow["Action Type"] = types[actionType];
                }

                // A row with an empty status is generic. It must carry a link key, and only the
                // first row for each key is kept, so rows keyed 7, 7 and 9 leave two rows. Rows
                // with any status text are kept as "Specific".
                object status = dtRow["Status"];
                if (status == DBNull.Value || status.ToString() == string.Empty)
                {
                    object hlKey = dtRow["Hyperlink/Bookmark Key"];
                    if (hlKey == DBNull.Value || hlKey.ToString() == string.Empty)
                    {
                        dtRow.Delete();
                        continue;
                    }
                    // long.Parse throws on non-numeric key text. ArrayList.Contains compares boxed
                    // longs by value, so equal keys are detected as duplicates.
                    long key = long.Parse(hlKey.ToString());
                    if (hyperlinkList.Contains(key))
                    {
                        dtRow.Delete();
                        continue;
                    }
                    hyperlinkList.Add(key);
                    dtRow["Status"] = "Generic";
                }
                else
                {
                    dtRow["Status"] = "Specific";
                }
            }

            // The source reference key column is removed unconditionally, so every repository
            // result must include it. The destination key is removed only if present.
            dtSource.Columns.Remove("Source ReferenceObjectKey");

            if (dtSource.Columns.Contains("Dest ReferenceObjectKey"))
            {
                dtSource.Columns.Remove("Dest ReferenceObjectKey");
            }

            // This sets the sort only on the default view. The rows of the table itself keep their
            // order.
            dtSource.DefaultView.Sort = "Publication, Volume, Node";

            // The link key is dropped after the generic-row de-duplication, so the distinct step
            // below compares only the columns that are shown.
            dtSource.Columns.Remove("Hyperlink/Bookmark Key");
            
            if (dtSource.Columns.Contains("Destination Leaf Href"))
            {
                dtSource.Columns.Remove("Destination Leaf Href");
            }

            if(dtSource.Columns.Contains("Named Destination"))
            {
                dtSource.Columns.Remove("Named Destination");
            }

            // After the helper columns are gone, rows that are identical in every remaining column
            // are collapsed into one.
            dtSource = DistinctTable(dtSource);
            return dtSource;
        }

        /// <summary>
        /// The DistinctTable.
        /// </summary>
        /// <param name="dt">The table<see cref="DataTable"/>.</param>
        /// <returns>The <see cref="DataTable"/>.</returns>
        private DataTable DistinctTable(DataTable dt)
        {
            // Collects every column name, so ReportUtility.SelectDistinct judges duplicates on the
            // whole row rather than on a subset of columns.
            ArrayList alColumn = new ArrayList();
            dt.TableName = dt.TableName;  // 原表名

            foreach (DataColumn dc in dt.Columns)
            {
                alColumn.Add(dc.ColumnName);
            }

            string[] arrDistinctCol = (string[])alColumn.ToArray(typeof(string));

            dt = ReportUtility.SelectDistinct(dt, arrDistinctCol);
            return dt;
        }

        /// <summary>
        /// The GetReportDataSource.
        /// </summary>
        /// <param name="dtReport">The dtReport<see cref="System.Data.DataTable"/>.</param>
        /// <returns>The <see cref="ReportDataSource"/>.</returns>
        private ReportDataSource GetReportDataSource(System.Data.DataTable dtReport)
        {
            // A table with no columns yields null instead of a data source, and that null is then
            // passed to ApplyDataRequestOption.
            if (dtReport.Columns.Count == 0) return null;

            // Maps each raw column name to the resource key of its localized title. Columns not
            // listed here are titled by whatever GetUIResource returns for an unknown name.
            ResourceKey[] resourceKeys = new ResourceKey[]{
                new ResourceKey(){ ResName = "Publication", ResKey = "Report.Pub.Publication" },
                new ResourceKey(){ ResName = "Volume", ResKey = "Report.Pub.Volume" },
                new ResourceKey(){ ResName = "Node", ResKey = "Report.Publisher.Node" },
                new ResourceKey(){ ResName = "Text of the link", ResKey = "Report.Publisher.TextOfTheLink" },
                new ResourceKey(){ ResName = "Source file name", ResKey = "Report.Publisher.SourceFileName" },
                new ResourceKey(){ ResName = "Source file path", ResKey = "Report.Publisher.SourceFilePath" },
                new ResourceKey(){ ResName = "Source File ID", ResKey = "Report.Publisher.SourceFileID" },
                new ResourceKey(){ ResName = "Source page", ResKey = "Report.Publisher.SourcePage" },
                new ResourceKey(){ ResName = "Destination file path", ResKey = "Report.Publisher.DestinationFilePath" },
                new ResourceKey(){ ResName = "Destination File ID", ResKey = "Report.eCTD.DestinationFileID" },
                new ResourceKey(){ ResName = "Destination page", ResKey = "Report.Publisher.DestinationPage" },
                new ResourceKey(){ ResName = "Status", ResKey = "Report.Publisher.Status" },
                new ResourceKey(){ ResName = "Link/Bookmark/Annotation", ResKey = "Report.Publisher.LinkBookmarkAnnotation" }
            };

            ReportDataSource reportDataSource = new ReportDataSource();
            List<ReportColumn> reportColumns = new List<ReportColumn>();

            foreach (DataColumn column in dtReport.Columns)
            {
                ReportColumn reportColumn = new ReportColumn();
                reportColumn.Title = ReportManager().GetUIResource(resourceKeys, column.ColumnName);
                // The field key removes spaces and slashes and lowercases the first character. For
                // example, "Source File ID" becomes "sourceFileID", "Link/Bookmark/Annotation"
                // becomes "linkBookmarkAnnotation", and "Text of the link" becomes
                // "textofthelink". An empty column name would throw on [0].
                reportColumn.Field = Char.ToLower(column.ColumnName.Replace(" ", "").Replace("/", "")[0]) + column.ColumnName.Replace(" ", "").Replace("/", "").Substring(1);
                reportColumn.Width = 200;
                reportColumns.Add(reportColumn);
            }
            reportDataSource.Columns = reportColumns;

            // Each row becomes an ExpandoObject whose keys use the same rule as the column fields,
            // so the keys of the projection below must match that derived form exactly.
            var data = new List<dynamic>();
            foreach (System.Data.DataRow row in dtReport.Rows)
            {
                dynamic expando = new ExpandoObject();
                data.Add(expando);
                foreach (DataColumn column in dtReport.Columns)
                {
                    var dict = (IDictionary<string, object>)expando;
                    string key = Char.ToLower(column.ColumnName.Replace(" ", "").Replace("/", "")[0]) + column.ColumnName.Replace(" ", "").Replace("/", "").Substring(1);
                    dict[key] = row[column];
                }
            }

            // The projection looks up a fixed set of keys. Keys with no matching column, such as
            // "title" when no such column exists, yield empty strings. Select is deferred, so each
            // item is built when Data is enumerated.
            reportDataSource.Data = data.Select(obj => new
            { 
                publication = GetPropertyValue(obj, "publication"),
                volume = GetPropertyValue(obj, "volume"),
                node = GetPropertyValue(obj, "node"),
                title = GetPropertyValue(obj, "title"),
                textofthelink = GetPropertyValue(obj, "textofthelink"),
                sourcefilename = GetPropertyValue(obj, "sourcefilename"),
                sourcefilepath = GetPropertyValue(obj, "sourcefilepath"),
                sourceFileID = GetPropertyValue(obj, "sourceFileID"),
                sourcePage = GetPropertyValue(obj, "sourcepage"),
                actionType = GetPropertyValue(obj, "actionType"),
                destinationfilepath = GetPropertyValue(obj, "destinationfilepath"),
                destinationFileID = GetPropertyValue(obj, "destinationFileID"),
                destinationpage = GetPropertyValue(obj, "destinationpage"),
                status = GetPropertyValue(obj, "status"),
                linkBookmarkAnnotation = GetPropertyValue(obj, "linkBookmarkAnnotation")
            });
            // Total counts the rows after filtering and de-duplication, but before
            // ApplyDataRequestOption runs.
            reportDataSource.Total = data.Count();

            return reportDataSource;
        }

        /// <summary>
        /// The GetPropertyValue.
        /// </summary>
        /// <param name="obj">The obj<see cref="object"/>.</param>
        /// <param name="propertyName">The propertyName<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
        private string GetPropertyValue(object obj, string propertyName)
        {
            // The lookup is by exact key, so a key that differs from the derived field name in
            // letter case returns an empty string. Values stored as DBNull convert to empty text
            // via ToString.
            var dict = (IDictionary<string, object>)obj;

            if (dict.ContainsKey(propertyName))
            {
                return dict[propertyName].ToString();
            }
            return string.Empty;
        }
    }
}
