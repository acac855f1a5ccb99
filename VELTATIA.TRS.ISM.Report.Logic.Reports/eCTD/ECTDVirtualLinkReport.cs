/*
 * Builds a tracking report of the hyperlinks, bookmarks or annotations that join a source file to
 * a destination file across eCTD applications and sequences. GetVariables declares fourteen filter
 * criteria in a fixed order, and GetDataListForVariable supplies pick lists for the first six of
 * them. GetData reads the criteria back by position, checks the two created-date ranges and asks
 * the repository for the chosen link type for a DataTable. FormatDataSet then filters and rewrites
 * that table row by row, removes helper columns and duplicate rows, and can sort it.
 * GetReportDataSource maps the columns to localized titles and camel-cased fields and projects
 * each row into one fixed object shape, while any exception becomes a ReportDataSource that
 * carries only an error message.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.ISM.Report.Interface.Models;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using DataRequest = VELTATIA.TRS.ISM.Report.Interface.Models.DataRequest;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using Unity;
using System.IO;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.eCTD
{
	/// <summary>
	/// eCTD Virtual Link Report
	/// </summary>
	public class ECTDVirtualLinkReport : AbstractEctdReport
	{
		#region Private Member variable
		/// <summary>
		/// Logger for this type, used by the custom-exception and fault-exception handlers in
		/// GetData.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// These three fields cache the repositories that the matching properties below resolve on
		/// first use, so each factory runs at most once per report instance while it returns
		/// non-null.
		/// </summary>
		private IDBHyperlinkRepository _dbHyperlinkRepository;
		private IDBBookmarkRepository _dbBookmarkRepository;
		private IDBAnnotationRepository _dbAnnotationRepository;
		#endregion

		#region Properties

		/// <summary>
		/// Injected by the Unity container through [Dependency]. FormatDataSet invokes the factory
		/// for each submission whose read privilege it must check and cannot take from its cache.
		/// </summary>
		[Dependency]
		public Func<IEctdApplication> CreateEctdApplication { get; set; }

		/// <summary>
		/// Factory invoked once per report column in GetReportDataSource to turn a column name into
		/// its localized title.
		/// </summary>
		[Dependency]
		public Func<ReportManager> ReportManager { get; set; }

		[Dependency]
		public Func<IDBHyperlinkRepository> GetDBHyperlinkRepository { get; set; }
		/// <summary>
		/// Gets the hyperlink repository.
		/// </summary>
		/// <value>
		/// The hyperlink repository.
		/// </value>
		protected IDBHyperlinkRepository DBHyperlinkRepository
		{
			get
			{
				// The factory is resolved only on first access. If none was injected, the getter
				// keeps returning null, and GetData's call through it then ends in the general
				// exception handler.
				if (_dbHyperlinkRepository == null && GetDBHyperlinkRepository != null)
				{
					_dbHyperlinkRepository = GetDBHyperlinkRepository();
				}

				return _dbHyperlinkRepository;
			}
		}

		[Dependency]
		public Func<IDBBookmarkRepository> GetDBBookmarkRepository { get; set; }
		/// <summary>
		/// Gets the bookmark repository.
		/// </summary>
		/// <value>
		/// The bookmark repository.
		/// </value>
		protected IDBBookmarkRepository DBBookmarkRepository
		{
			get
			{
				if (_dbBookmarkRepository == null && GetDBBookmarkRepository != null)
				{
					_dbBookmarkRepository = GetDBBookmarkRepository();
				}

				return _dbBookmarkRepository;
			}
		}

		[Dependency]
		public Func<IDBAnnotationRepository> GetDBAnnotationRepository { get; set; }
		/// <summary>
		/// Gets the annotation repository.
		/// </summary>
		/// <value>
		/// The annotation repository.
		/// </value>
		protected IDBAnnotationRepository DBAnnotationRepository
		{
			get
			{
				if (_dbAnnotationRepository == null && GetDBAnnotationRepository != null)
				{
					_dbAnnotationRepository = GetDBAnnotationRepository();
				}

				return _dbAnnotationRepository;
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Initializes a new instance of the <see cref="ECTDVirtualLinkReport"/> class.
		/// </summary>
		public ECTDVirtualLinkReport()
			: base()
		{
		}

		/// <summary>
		/// Category and Product are fixed strings that the hosting report framework reads to group
		/// this report.
		/// </summary>
		public override string Category => "Tracking";

		public override string Product => "eCTDXPress";

		/// <summary>
		/// Gets the name of the report.
		/// </summary>
		public override string Name
		{
			get
			{
				return ResourceManager.GetString("Report.eCTD.VirtualLinkReport");
			}
		}

		/// <summary>
		/// Gets the description of the report.
		/// </summary>
		public override string Description
		{
			get
			{
				return ResourceManager.GetString("Report.eCTD.ReportProvidesReportList");
			}
		}

		/// <summary>
		/// Gets the report identifier.
		/// </summary>
		public override long ID
		{
			get
			{
				return -1020L;
			}
		}
		/// <summary>
		/// Gets variables of this report.
		/// </summary>
		public override IList<ReportVariable> GetVariables()
		{
			// GetData reads criteria by position 0 to 13, which line up with the IDs 1 to 14
			// declared here in order. Inserting or reordering a variable therefore shifts every
			// later index there.
			List<ReportVariable> vars = new List<ReportVariable>();

			//Application
			ReportVariable var = new ReportVariable(this);
			var.ID = 1;
			var.Name = "Report.eCTD.SourceApplication";
			var.Type = DataType.MultipleItems;
			var.Description = "Report.eCTD.SourceApplication";
			// The literal "[ALL]" is compared in GetData to set IsAllApplications, and also used
			// as the no-filter value for the pick lists below.
			var.DefaultValue = "[ALL]";
			vars.Add(var);



			//Submission
			var = new ReportVariable(this);
			var.ID = 2;
			var.Name = "Report.eCTD.SourceSequence";
			var.Type = DataType.MultipleItems;
			var.Description = "Report.eCTD.SourceSequence";
			var.DefaultValue = "[ALL]";
			// This variable is tied to the Source Application column, and GetDataListForVariable
			// builds its pick list from the value chosen for criterion 1.
			var.DependableColumns = new string[] { "Source Application" };
			vars.Add(var);



			//Module
			var = new ReportVariable(this);
			var.ID = 3;
			var.Name = "Report.eCTD.SourceModule";
			// A single-choice list: FormatDataSet compares this one value as a whole string
			// against the derived module text of each row, such as "M3".
			var.Type = DataType.List;
			var.Description = "Report.eCTD.SourceModule";
			var.DefaultValue = "[ALL]";
			vars.Add(var);



			//Application
			var = new ReportVariable(this);
			var.ID = 4;
			var.Name = "Report.eCTD.DestinationApplication";
			var.Type = DataType.MultipleItems;
			var.Description = "Report.eCTD.DestinationApplication";
			var.DefaultValue = "[ALL]";
			vars.Add(var);



			//Submission
			var = new ReportVariable(this);
			var.ID = 5;
			var.Name = "Report.eCTD.DestinationSequence";
			var.Type = DataType.MultipleItems;
			var.Description = "Report.eCTD.DestinationSequence";
			var.DefaultValue = "[ALL]";
			var.DependableColumns = new string[] { "Destination Application" };
			vars.Add(var);

			//Link, Bookmark, Annotation
			var = new ReportVariable(this);
			var.ID = 6;
			var.Name = "Report.eCTD.SelectLinkType";
			var.Type = DataType.List;
			var.Description = "Report.eCTD.HyperlinkBookmarkAnnotation";
			// GetData lowercases this value and accepts only "hyperlink", "bookmark" or
			// "annotation". The three choices offered in GetDataListForVariable match those cases.
			var.DefaultValue = "Hyperlink";
			vars.Add(var);

			//Link/Bookmark/Annotation title
			var = new ReportVariable(this);
			var.ID = 7;
			var.Name = "Report.eCTD.LinkTextTitle";
			var.Type = DataType.String;
			var.Description = "Report.eCTD.LinkTextTitle";
			var.DefaultValue = string.Empty;
			vars.Add(var);

			//Source File Name
			var = new ReportVariable(this);
			var.ID = 8;
			var.Name = "Report.eCTD.SourceLeafFileName";
			var.Type = DataType.String;
			var.Description = "Report.eCTD.SourceLeafFileName";
			var.DefaultValue = string.Empty;
			vars.Add(var);


			var = new ReportVariable(this);
			var.ID = 9;
			var.Name = "Report.Publisher.SourceFileID";
			var.Type = DataType.String;
			var.Description = "Report.Publisher.SourceFileID";
			// An empty file ID turns the matching filter off, because FormatDataSet deletes a row
			// for a mismatch only when the given ID is non-empty.
			var.DefaultValue = string.Empty;
			vars.Add(var);

			var = new ReportVariable(this);
			var.ID = 10;
			var.Name = "Report.eCTD.DestinationFileID";
			var.Type = DataType.String;
			var.Description = "Report.eCTD.DestinationFileID";
			var.DefaultValue = string.Empty;
			vars.Add(var);

			// Computed once and shared as the default of both "created after" variables. The two
			// "created before" variables get no default, and GetData rejects a request in which
			// any of the four dates is null.
			var minValueOfModifiedDate = ReportUtility.GetMinDateOfFiles();

			//Source File Created Before and After
			var = new ReportVariable(this);
			var.ID = 11;
			var.Name = "Report.eCTD.SourceFilesCreatedAfter";
			var.Type = DataType.DateTime;
			var.Description = "Report.eCTD.SourceFilesCreatedAfterTheFollowingDate";
			var.DefaultValue = minValueOfModifiedDate;
			vars.Add(var);

			var = new ReportVariable(this);
			var.ID = 12;
			var.Name = "Report.eCTD.SourceFilesCreatedBefore";
			var.Type = DataType.DateTime;
			var.Description = "Report.eCTD.SourceFilesCreatedBeforeTheFollowingDate";
			vars.Add(var);

			//Destination File Created Before and After
			var = new ReportVariable(this);
			var.ID = 13;
			var.Name = "Report.eCTD.DestinationFilesCreatedAfter";
			var.Type = DataType.DateTime;
			var.Description = "Report.eCTD.DestinationFilesCreatedAfterTheFollowingDate";
			var.DefaultValue = minValueOfModifiedDate;
			vars.Add(var);

			var = new ReportVariable(this);
			var.ID = 14;
			var.Name = "Report.eCTD.DestinationFilesCreatedBefore";
			var.Type = DataType.DateTime;
			var.Description = "Report.eCTD.DestinationFilesCreatedBeforeTheFollowingDate";
			vars.Add(var);

			// Resource needs translate
			foreach (var item in vars)
			{
				// Until this loop runs, Name and Description hold resource keys. After it, the
				// returned variables carry localized display text instead.
				item.Name = ResourceManager.GetString(item.Name);
				item.Description = ResourceManager.GetString(item.Description);
			}

			return vars;
		}

		/// <summary>
		/// Gets data list of a variable.
		/// It is usually a list of items that user can select from.
		/// </summary>
		/// <param name="dataRequest">Data request of variables.</param>
		/// <param name="var">Variable that needs to get data list.</param>
		public override IEnumerable GetDataListForVariable(DataRequest dataRequest, ReportVariable var)
		{
			switch (var.ID)
			{
				#region "Source Application" (ID = 1)
				case 1:
					return GetApplicationList("[ALL]");
				#endregion
				#region "Source Sequence" (ID = 2)
				case 2:
					// The source sequence list depends on the source application currently chosen
					// (criterion ID 1) and comes from GetSubmissionNotDeleteList. The destination
					// list at ID 5 uses GetSubmissionList instead.
					return GetSubmissionNotDeleteList(Convert.ToString(dataRequest.GetCriteriaValueById(1)), "[ALL]");
				#endregion
				#region "Module" (ID = 3)
				case 3:
					return ReportUtility.GetModuleList();
				#endregion
				#region "Destination Application" (ID = 4)
				case 4:
					return GetApplicationList("[ALL]");
				#endregion
				#region "Destination Sequence" (ID = 5)
				case 5:
					return GetSubmissionList(Convert.ToString(dataRequest.GetCriteriaValueById(4)), "[ALL]");
				#endregion

				#region "LinkType" (ID = 6)
				case 6:
					// These three strings are exactly the cases GetData accepts after lowercasing.
					return new string[] { "Hyperlink", "Bookmark", "Annotation" };
					#endregion
			}

			// Call base method if do not have condition for that variable
			return base.GetDataListForVariable(dataRequest, var);
		}

		/// <summary>
		/// Gets data source of this report.
		/// </summary>
		/// <param name="dataRequest">Data request that contains variable information.</param>
		public override ReportDataSource GetData(DataRequest dataRequest)
		{
			try
			{
				// Criterion index n holds the variable with ID n+1. A null Value here throws on
				// ToString and reaches the final catch, which returns its message as the report
				// error.
				var SourceApplication = dataRequest.CriteriaValues[0].Value.ToString();
				var SourceSubmissionkey = dataRequest.CriteriaValues[1].Value.ToString();
				var SourceModule = dataRequest.CriteriaValues[2].Value.ToString();
				var DestinationApplication = dataRequest.CriteriaValues[3].Value.ToString();
				var DestinationSubmissionkey = dataRequest.CriteriaValues[4].Value.ToString();

				var LinkType = dataRequest.CriteriaValues[5].Value.ToString();
				var TitleOfTheLink = dataRequest.CriteriaValues[6].Value.ToString();
				var SourceFile = dataRequest.CriteriaValues[7].Value.ToString();
				var sourceFileID = dataRequest.CriteriaValues[8].Value.ToString() ?? string.Empty;
				var destinationFileID = dataRequest.CriteriaValues[9].Value.ToString() ?? string.Empty;

				// The null checks come first, and || stops at the first true test, so ToString is
				// never called on a null date. Any missing or unparseable date (DateTime.TryParse,
				// current culture) gives the same generic invalid-value message.
				if (dataRequest.CriteriaValues[10].Value == null || dataRequest.CriteriaValues[11].Value == null
					|| dataRequest.CriteriaValues[12].Value == null || dataRequest.CriteriaValues[13].Value == null
					// Check Created Date of Source File isn't valid
					|| !DateTime.TryParse(dataRequest.CriteriaValues[10].Value.ToString(), out DateTime SourceCreatedAfter)
					|| !DateTime.TryParse(dataRequest.CriteriaValues[11].Value.ToString(), out DateTime SourceCreatedBefore)
					// Check Created Date of Destination File isn't valid
					|| !DateTime.TryParse(dataRequest.CriteriaValues[12].Value.ToString(), out DateTime DestCreatedAfter)
					|| !DateTime.TryParse(dataRequest.CriteriaValues[13].Value.ToString(), out DateTime DestCreatedBefore))
				{
					throw new CustomException(ResourceManager.GetString("Report.ISM.PropertyValueIsNotValid"));
				}

				// Each range is checked by ReportUtility.IsValidDate on the raw user values,
				// before normalization, and each range has its own error message.
				if (!ReportUtility.IsValidDate(SourceCreatedAfter, SourceCreatedBefore))
					throw new CustomException(ResourceManager.GetString("Report.MSG.CreatedBeforeAfterInvalidDateOfSourceFiles"));

				if (!ReportUtility.IsValidDate(DestCreatedAfter, DestCreatedBefore))
					throw new CustomException(ResourceManager.GetString("Report.eCTD.CreatedBeforeAfterDestinationFilesEndDateShouldBeLaterThanStartDate"));

				DataTable dtReport = null;

				// Source file modified and created in range
				SourceCreatedAfter = ReportUtility.GetStartOfDay(SourceCreatedAfter);
				// Normalization runs after validation, so the repositories receive the
				// start-of-day and end-of-day forms of the bounds, not the raw values.
				SourceCreatedBefore = ReportUtility.GetEndOfDay(SourceCreatedBefore);
				DestCreatedAfter = ReportUtility.GetStartOfDay(DestCreatedAfter);
				DestCreatedBefore = ReportUtility.GetEndOfDay(DestCreatedBefore);

				// The comparison ignores case. All three repositories receive the same ten
				// arguments. Module and file-ID filtering are not sent to them and are applied
				// afterwards in FormatDataSet.
				switch (LinkType.ToLower())
				{
					case "hyperlink":
						dtReport = DBHyperlinkRepository.GetEctdVirtualHyperLinkForReport(
							SourceApplication,
							SourceSubmissionkey,
							DestinationApplication,
							DestinationSubmissionkey,
							TitleOfTheLink,
							SourceFile,
							SourceCreatedAfter,
							SourceCreatedBefore,
							DestCreatedAfter,
							DestCreatedBefore
							);
						break;
					case "bookmark":
						dtReport = DBBookmarkRepository.GetEctdVirtualBookmarkForReport(
							SourceApplication,
							SourceSubmissionkey,
							DestinationApplication,
							DestinationSubmissionkey,
							TitleOfTheLink,
							SourceFile,
							SourceCreatedAfter,
							SourceCreatedBefore,
							DestCreatedAfter,
							DestCreatedBefore
							);
						break;
					case "annotation":
						dtReport = DBAnnotationRepository.GetEctdVirtualAnnotationForReport(
							SourceApplication,
							SourceSubmissionkey,
							DestinationApplication,
							DestinationSubmissionkey,
							TitleOfTheLink,
							SourceFile,
							SourceCreatedAfter,
							SourceCreatedBefore,
							DestCreatedAfter,
							DestCreatedBefore
							);
						break;
					default:
						throw new CustomException(ResourceManager.GetString("Report.eCTD.InvalidLinkType"));
				}

				// This must be set before FormatDataSet runs, because FormatDataSet reads it to
				// choose between the GrantedAppplications lookup and a per-submission HasPrivilege
				// call. It is true when either side is "[ALL]".
				IsAllApplications = SourceApplication == "[ALL]" || DestinationApplication == "[ALL]";
				// The table flows through FormatDataSet, then GetReportDataSource, then
				// ApplyDataRequestOption. GetReportDataSource returns null when the table has no
				// columns.
				return ReportUtility.ApplyDataRequestOption(GetReportDataSource(FormatDataSet(dtReport,
						SourceModule,
						LinkType,
						sourceFileID,
						destinationFileID,
						dataRequest.UseDefaultSort())), dataRequest);
			}
			catch (CustomException ex)
			{
				// CustomException messages are already localized, user-facing text, so they are
				// logged and returned as they are.
				Log.Error(ex.Message, ex);
				return new ReportDataSource { ErrorMessage = ex.Message };
			}
			catch (FaultException wex)
			{
				// When the fault has a detail that GetCustomErrorDetail can read, its ErrorDetails
				// is logged and shown. Otherwise the plain fault message is returned without
				// logging here.
				var MessageFault = wex.CreateMessageFault();
				if (MessageFault.HasDetail)
				{
					var detail = GetCustomErrorDetail(MessageFault);
					if (detail != null)
					{
						Log.Error(detail.ErrorDetails, wex);
						return new ReportDataSource { ErrorMessage = detail.ErrorDetails };
					}
				}
				return new ReportDataSource { ErrorMessage = wex.Message };
			}
			catch (Exception ex)
			{
				// Any other exception is turned into a message by ApiLogHelper. It is not written
				// to this class's logger.
				string mess = new ApiLogHelper().HandleMessageException(ex);
				return new ReportDataSource { ErrorMessage = mess };
			}
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Retrieves information and conduct the report data sorce.
		/// Process dataset for the report.
		/// </summary>
		/// <param name="dtSource">Source data table as list of sequences in submission.</param>
		/// <param name="module"></param>
		/// <param name="useDefaultSort">Apply sort by default or not</param>
		/// <returns>Result of process.</returns>
		private DataTable FormatDataSet(DataTable dtSource, string module, string linkType, string srcFileID, string destFileID, bool useDefaultSort)
		{
			var sourceModuleResult = string.Empty;
			var destModuleResult = string.Empty;
			// Read-privilege results keyed by submission key, not application key. Source and
			// destination lookups share this map, so a submission checked once is reused. Entries
			// are added only in the per-submission branch, not in the all-applications branch.
			var isApplicationGranted = new Dictionary<long, bool>();
			// Hyperlink keys that already produced a "Generic" row. A later generic row with a key
			// in this list is deleted.
			ArrayList arrayLinkKeyProcessed = new ArrayList();

			// Each data row of this data set
			dtSource.Columns.Add("Link/Bookmark/Annotation");
			// The label column is added before the loop so every kept row can be filled. Each
			// continue after dr.Delete() matters, because reading a deleted row's fields throws
			// DeletedRowInaccessibleException.
			foreach (DataRow dr in dtSource.Rows)
			{
				// When the Source File isn't selected
				if (srcFileID != string.Empty && srcFileID != dr["Source File ID"].ToString())
				{
					// Remove row data
					dr.Delete();
					continue;
				}
				// Destination columns may be absent from the repository result, so each
				// destination step checks Columns.Contains first and the same loop serves every
				// table shape.
				if (dtSource.Columns.Contains("Destination File ID"))
				{
					// When the Destination File isn't selected
					if (destFileID != string.Empty && destFileID != dr["Destination File ID"].ToString())
					{
						// Remove row data
						dr.Delete();
						continue;
					}
				}
				#region Source template node id
				// When the module column is empty, the module comes from the source file path: the
				// first segment before '/' loses its first character and gets "M" in front. For
				// example, "m1/us/x.pdf" gives "m1", then "1", then "M1".
				sourceModuleResult = dr["Source Module"] == DBNull.Value ? string.Empty : dr["Source Module"].ToString();
				if (StringHelper.IsNullOrEmpty(sourceModuleResult, true))
				{
					sourceModuleResult = dr["Source file path"] == DBNull.Value ? string.Empty : dr["Source file path"].ToString();
					if (StringHelper.IsNullOrEmpty(sourceModuleResult, true))
					{
						dr["Source Module"] = "Cann't retrieve!";
					}
					else
					{
						try
						{
							// A path beginning with '/' gives an empty first segment, so
							// Substring(1) throws and the catch writes the failure marker.
							sourceModuleResult = sourceModuleResult.Split('/')[0];
							sourceModuleResult = sourceModuleResult.Substring(1);
							dr["Source Module"] = "M" + sourceModuleResult;
						}
						catch
						{
							dr["Source Module"] = "Cann't retrieve!";
						}
					}
				}
				else
				{
					try
					{
						// A configured special prefix takes precedence. Otherwise, the character
						// two places after the first '-' is used. For example, "ctd-m2-x" has '-'
						// at index 3, so index 5 gives "2" and the result is "M2".
						var moduleFromTemplateNodeId = GetModuleFromTemplateNodeId(sourceModuleResult);
						if (!string.IsNullOrEmpty(moduleFromTemplateNodeId))
						{
							sourceModuleResult = moduleFromTemplateNodeId;
						}
						else
						{
							// Without a '-', IndexOf returns -1, so the second character is taken.
							// A string too short for that index throws, and the catch writes the
							// marker.
							sourceModuleResult = sourceModuleResult.Substring(sourceModuleResult.IndexOf("-") + 2, 1).ToUpper();
						}
						dr["Source Module"] = "M" + sourceModuleResult;
					}
					catch
					{
						dr["Source Module"] = "Cann't retrieve!";
					}
				}
				#endregion

				// Module filtering runs only after derivation, so the filter must equal the
				// derived text exactly. A row whose derivation failed never matches a specific
				// module.
				if (module != "[ALL]")
				{
					if (module != dr["Source Module"].ToString())
					{
						dr.Delete();
						continue;
					}
				}

				if (dtSource.Columns.Contains("Destination Module"))
				{
					#region Dest template node id
					// Same derivation as for the source, with Destination Leaf Href as the
					// fallback path.
					destModuleResult = dr["Destination Module"] == DBNull.Value ? string.Empty : dr["Destination Module"].ToString();
					if (StringHelper.IsNullOrEmpty(destModuleResult, true))
					{
						destModuleResult = dr["Destination Leaf Href"] == DBNull.Value ? string.Empty : dr["Destination Leaf Href"].ToString();
						if (StringHelper.IsNullOrEmpty(destModuleResult, true))
						{
							dr["Destination Module"] = "Cann't retrieve!";
						}
						else
						{
							try
							{
								destModuleResult = destModuleResult.Split('/')[0];
								destModuleResult = destModuleResult.Substring(1);
								dr["Destination Module"] = "M" + destModuleResult;
							}
							catch
							{
								dr["Destination Module"] = "Cann't retrieve!";
							}
						}
					}
					else
					{
						try
						{
							var moduleFromTemplateNodeId = GetModuleFromTemplateNodeId(destModuleResult);
							if (!string.IsNullOrEmpty(moduleFromTemplateNodeId))
							{
								destModuleResult = moduleFromTemplateNodeId;
							}
							else
							{
								destModuleResult = destModuleResult.Substring(destModuleResult.IndexOf("-") + 2, 1).ToUpper();
							}
							dr["Destination Module"] = "M" + destModuleResult;
						}
						catch
						{
							dr["Destination Module"] = "Cann't retrieve!";
						}
					}
					#endregion
				}

				if (dtSource.Columns.Contains("Destination file path"))
				{
					#region Update column Destination file path
					// DBNull becomes an empty string so later formatting and distinct comparison
					// see text.
					dr["Destination file path"] = dr["Destination file path"] == DBNull.Value ? string.Empty : dr["Destination file path"].ToString();
					#endregion
				}

				#region Format source/ destinate sequence to "0000"
				// Sequences are zero-padded to four digits, so 7 becomes "0007". A failing source
				// conversion is not caught here and ends in GetData's general handler, while a
				// failing destination conversion leaves the cell blank.
				dr["Source Sequence"] = Convert.ToInt32(dr["Source Sequence"]).ToString("0000");

				if (dtSource.Columns.Contains("Destination Sequence"))
				{
					try
					{
						dr["Destination Sequence"] = Convert.ToInt32(dr["Destination Sequence"]).ToString("0000");
					}
					catch
					{
						dr["Destination Sequence"] = "";
					}
				}
				#endregion
				#region Remove invalid file reference

				// A row with no source file ID is dropped only when its reference leaf node key is
				// "0". A missing ID with any other key is kept. The destination check below
				// follows the same rule.
				if (dr["Source File ID"] == DBNull.Value)
				{
					if (dr["Source ReferenceLeafNodeKey"].ToString() == "0")
					{
						dr.Delete();
						continue;
					}
				}

				if (dtSource.Columns.Contains("Destination File ID"))
				{
					if (dr["Destination File ID"] == DBNull.Value)
					{
						if (dr["Dest ReferenceLeafNodeKey"].ToString() == "0")
						{
							dr.Delete();
							continue;
						}
					}
				}
				#endregion

				#region Security relate

				long SourceApplicationKey = Convert.ToInt64(dr["Source Application Key"]);
				long SourceSubmissionKey = Convert.ToInt64(dr["Source Submission Key"]);

				bool IsApplicationgranted = false;
				string SourceApp = Convert.ToString(dr["Source Application"]);

				// A submission already checked, as source or destination, reuses its stored
				// result.
				if (isApplicationGranted.ContainsKey(SourceSubmissionKey))
				{
					IsApplicationgranted = isApplicationGranted[SourceSubmissionKey];
				}
				else
				{
					// Source application in All or Each Application
					if (IsAllApplications)
					{
						// In all-applications mode, access depends only on whether the application
						// key is in the base class's GrantedAppplications map.
						IsApplicationgranted = GrantedAppplications.ContainsKey(SourceApplicationKey);
					}
					else
					{
						// Otherwise, read privilege is asked for this application and submission
						// through a fresh factory call, and the answer is cached by submission
						// key.
						IsApplicationgranted = CreateEctdApplication().HasPrivilege(SourceApplicationKey, SourceSubmissionKey,
						AccessPrivileges.Read);
						// Save Security Status suited to the key of Source Submission
						isApplicationGranted.Add(SourceSubmissionKey, IsApplicationgranted);
					}
				}

				// Record submission which has privilege = 1
				if (!IsApplicationgranted)
				{
					// Remove submission row in result
					dr.Delete();
					continue;
				}
				else
				{
					// Destination application has value. 
					if (dtSource.Columns.Contains("Dest Application Key") && dr["Dest Application Key"].ToString() != "")
					{
						long DestApplicationKey = long.Parse(dr["Dest Application Key"].ToString());
						long DestSubmissionKey = long.Parse(dr["Dest Submission Key"].ToString());

						IsApplicationgranted = false;

						if (isApplicationGranted.ContainsKey(DestSubmissionKey))
						{
							IsApplicationgranted = Convert.ToBoolean(isApplicationGranted[DestSubmissionKey]);
						}
						else
						{
							// Destination application in All or Each Application
							if (IsAllApplications)
							{
								IsApplicationgranted = GrantedAppplications.ContainsKey(DestApplicationKey);
							}
							else
							{
								IsApplicationgranted = CreateEctdApplication().HasPrivilege(DestApplicationKey, DestSubmissionKey,
									AccessPrivileges.Read);

								// Save Security Status suited to the key of Destination Submission
								isApplicationGranted.Add(DestSubmissionKey, IsApplicationgranted);
							}
						}

						// Record submission which has privilege = 1
						if (!IsApplicationgranted)
						{
							dr.Delete();
							continue;
						}
					}
				}
				#endregion

				#region Adjust destination page
				if (dtSource.Columns.Contains("Destination page"))
				{
					// The stored page is shifted by one. For example, 4 becomes 5. A value that
					// cannot be converted becomes 0.
					var destationPage = 0;
					try
					{
						destationPage = Convert.ToInt32(dr["Destination page"]) + 1;
					}
					catch
					{
						destationPage = 0;
					}
					// A raw -1 becomes 0 and is written as 0, while a raw -5 becomes -4, is first
					// written as 0, and then replaced by "N/A".
					dr["Destination page"] = destationPage > 0 ? destationPage : 0;
					if (destationPage < 0)
					{
						dr["Destination page"] = "N/A";
					}
				}
				#endregion

				#region Adjust destination page named destination
				// This runs after the numeric adjustment, so a non-empty named destination
				// replaces the page number.
				if (dtSource.Columns.Contains("Named Destination"))
				{
					var namedDestination = string.Empty;
					try
					{
						namedDestination = Convert.ToString(dr["Named Destination"]);
					}
					catch
					{
						namedDestination = string.Empty;
					}
					if (!string.IsNullOrEmpty(namedDestination))
					{
						dr["Destination page"] = namedDestination;
					}
				}
				#endregion

				#region Link/Bookmark/Annotation
				// Only hyperlink rows shift Source page by one, so hyperlink results must carry
				// that column.
				if (linkType.ToLower() == "hyperlink")
				{
					dr["Link/Bookmark/Annotation"] = "Link";
					dr["Source page"] = Convert.ToInt32(dr["Source page"]) + 1;
				}
				else if (linkType.ToLower() == "bookmark")
				{
					dr["Link/Bookmark/Annotation"] = "Bookmark";
				}
				else
				{
					dr["Link/Bookmark/Annotation"] = "Annotation";
				}
				#endregion
				#region Adjust ActionType
				if (dtSource.Columns.Contains("Action Type"))
				{
					// The integer indexes the five labels: 0 is "Internal" and 1 is "External".
					// Values above 1 also force Destination page to "N/A", overriding a named
					// destination. For example, 3 gives "Web Link" and "N/A". A value outside 0 to
					// 4 throws.
					var actionType = Convert.ToInt32(dr["Action Type"]);
					if (actionType > 1)
					{
						dr["Destination page"] = "N/A";
					}

					string[] actionTypes = new string[] { "Internal", "External", "Open File", "Web Link", "None" };
					dr["Action Type"] = actionTypes[actionType];

				}
				#endregion
				#region Adjust Status
				// A row with a stored status is "Submission Specific". A row without one is
				// "Generic", but only when it has a link key, and only the first row for that key
				// is kept. For example, a second generic row with key 42 is deleted.
				object statusObj = dr["Status"];
				if (statusObj == DBNull.Value || statusObj.ToString() == string.Empty)
				{
					object linkObj = dr["Hyperlink/Bookmark Key"];
					if (linkObj == DBNull.Value || linkObj.ToString() == string.Empty)
					{
						dr.Delete();
						continue;
					}

					long hyperlinkKey = Convert.ToInt64(linkObj);
					// ArrayList.Contains compares boxed longs with Equals, so keys match by value.
					if (arrayLinkKeyProcessed.Contains(hyperlinkKey))
					{
						dr.Delete();
						continue;
					}
					arrayLinkKeyProcessed.Add(hyperlinkKey);
					dr["Status"] = "Generic";
				}
				else
				{
					dr["Status"] = "Submission Specific";
				}
				#endregion

			}
			#region Remove unused columns
			// These Remove calls throw if a column is missing, so every link-type result must
			// supply these source columns.
			dtSource.Columns.Remove("Source ReferenceLeafNodeKey");
			dtSource.Columns.Remove("Source Application Key");
			dtSource.Columns.Remove("Source Submission Key");

			// The destination key columns are removed only when the table has a Destination
			// Application column.
			if (dtSource.Columns.Contains("Destination Application"))
			{
				dtSource.Columns.Remove("Dest ReferenceLeafNodeKey");
				dtSource.Columns.Remove("Dest Application Key");
				dtSource.Columns.Remove("Dest Submission Key");
			}

			dtSource.Columns.Remove("Source file name");
			if (dtSource.Columns.Contains("Destination Leaf Href"))
			{
				dtSource.Columns.Remove("Destination Leaf Href");
			}
			if (dtSource.Columns.Contains("Named Destination"))
			{
				dtSource.Columns.Remove("Named Destination");
			}
			#endregion

			// Remove same data rows
			dtSource = DistinctTable(dtSource);

			// Remove Hyperlink/Bookmark Key column
			dtSource.Columns.Remove("Hyperlink/Bookmark Key");

			// Apply default sort
			if (useDefaultSort)
			{
				// The sort is applied on DefaultView, and the table is then rebuilt in that order.
				dtSource.DefaultView.Sort = "Source Application, Source Sequence, Source Module";
				// ToTable copies the rows in DefaultView order, so the returned table is
				// physically sorted.
				dtSource = dtSource.DefaultView.ToTable();
			}

			// The returned instance can differ from the one passed in, because DistinctTable and
			// ToTable create new tables. The caller uses only the return value.
			return dtSource;
		}



		/// <summary>
		/// Passes every current column name to SelectDistinct, so rows collapse only when they are
		/// equal in all columns. It is called while Hyperlink/Bookmark Key still exists, so rows
		/// that differ only in that key stay separate.
		/// </summary>
		private DataTable DistinctTable(DataTable dt)
		{
			ArrayList arrColumns = new ArrayList();
			dt.TableName = dt.TableName;
			foreach (DataColumn column in dt.Columns)
			{
				arrColumns.Add(column.ColumnName);
			}
			string[] paramColumns = (string[])arrColumns.ToArray(typeof(string));

			dt = ReportUtility.SelectDistinct(dt, paramColumns);
			return dt;
		}

		/// <summary>
		/// Returns null for a table with no columns. Otherwise it builds localized columns,
		/// converts each row to a dynamic object, and projects it into a fixed anonymous shape.
		/// </summary>
		private ReportDataSource GetReportDataSource(DataTable dtReport)
		{
			if (dtReport.Columns.Count == 0)
				return null;
			ResourceKey[] resourceMaps = new ResourceKey[] {
				new ResourceKey{ResName = "Source Application", ResKey = "Report.eCTD.SourceApplication" },
				new ResourceKey{ResName = "Source Sequence", ResKey = "Report.eCTD.SourceSequence" },
				new ResourceKey{ResName = "Source Module", ResKey = "Report.eCTD.SourceModule"},
				new ResourceKey{ResName = "Destination Application", ResKey = "Report.eCTD.DestinationApplication"},
				new ResourceKey{ResName = "Destination Sequence", ResKey = "Report.eCTD.DestinationSequence"},
				new ResourceKey{ResName = "Destination Module", ResKey = "Report.ISM.DestinationModule"},

				// Additional mappings for report column
				new ResourceKey{ResName = "Text of the link", ResKey = "Report.Publisher.TextOfTheLink"},
				new ResourceKey{ResName = "Source file path", ResKey = "Report.Publisher.SourceFilePath"},
				new ResourceKey{ResName = "Source File ID", ResKey = "Report.Publisher.SourceFileID"},
				new ResourceKey{ResName = "Source page", ResKey = "Report.Publisher.SourcePage"},
				new ResourceKey{ResName = "Destination file path", ResKey = "Report.Publisher.DestinationFilePath"},
				new ResourceKey{ResName = "Destination File ID", ResKey = "Report.eCTD.DestinationFileID"},
				new ResourceKey{ResName = "Destination page", ResKey = "Report.Publisher.DestinationPage"},
				new ResourceKey{ResName = "Status", ResKey = "Report.eCTD.Status"},
				new ResourceKey{ResName = "Link/Bookmark/Annotation", ResKey = "Report.Publisher.LinkBookmarkAnnotation"},
			};

			ReportDataSource ds = new ReportDataSource();

			// Init columns
			List<ReportColumn> columns = new List<ReportColumn>();
			foreach (DataColumn col in dtReport.Columns)
			{
				ReportColumn column = new ReportColumn();
				column.Title = ReportManager().GetUIResource(resourceMaps, col.ColumnName);
				// The field name is the column name with spaces and '/' removed and its first
				// character lowercased. For example, "Link/Bookmark/Annotation" becomes
				// "linkBookmarkAnnotation", and "Source file path" becomes "sourcefilepath". Every
				// width is fixed at 200.
				column.Field = char.ToLower(col.ColumnName.Replace(" ", "").Replace("/", "")[0]).ToString() + col.ColumnName.Replace(" ", "").Replace("/", "").Substring(1);
				column.Width = 200;
				columns.Add(column);
			}
			ds.Columns = columns;

			// Init data
			List<dynamic> datas = new List<dynamic>();
			foreach (DataRow row in dtReport.Rows)
			{
				// Each row becomes an ExpandoObject whose keys use the same field-name rule as the
				// columns, so GetPropertyValue can find them.
				dynamic item = new ExpandoObject();
				datas.Add(item);

				foreach (DataColumn col in dtReport.Columns)
				{
					IDictionary<string, object> propertyValues = item;
					string propertyName = char.ToLower(col.ColumnName.Replace(" ", "").Replace("/", "")[0]).ToString() + col.ColumnName.Replace(" ", "").Replace("/", "").Substring(1); // First character to lower
					propertyValues[propertyName] = row[col];
				}
			}

			// The names in this projection must equal the computed field names exactly, so "Text
			// of the link" must appear as "textofthelink". A name with no matching column yields
			// an empty string.
			ds.Data = datas.Select(obj => new
			{
				sourceApplication = GetPropertyValue(obj, "sourceApplication"),
				sourceSequence = GetPropertyValue(obj, "sourceSequence"),
				sourceModule = GetPropertyValue(obj, "sourceModule"),
				destinationApplication = GetPropertyValue(obj, "destinationApplication"),
				destinationSequence = GetPropertyValue(obj, "destinationSequence"),
				destinationModule = GetPropertyValue(obj, "destinationModule"),
				textofthelink = GetPropertyValue(obj, "textofthelink"),
				title = GetPropertyValue(obj, "title"),
				sourcefilepath = GetPropertyValue(obj, "sourcefilepath"),
				sourceFileID = GetPropertyValue(obj, "sourceFileID"),
				sourcepage = GetPropertyValue(obj, "sourcepage"),
				actionType = GetPropertyValue(obj, "actionType"),
				destinationfilepath = GetPropertyValue(obj, "destinationfilepath"),
				destinationFileID = GetPropertyValue(obj, "destinationFileID"),
				destinationpage = GetPropertyValue(obj, "destinationpage"),
				status = GetPropertyValue(obj, "status"),
				linkBookmarkAnnotation = GetPropertyValue(obj, "linkBookmarkAnnotation")
			});
			// Data is a deferred Select, so Count() enumerates it once here and each later
			// enumeration runs the projection again.
			ds.Total = ds.Data.Count();
			return ds;
		}
		/// <summary>
		/// Reads a key from the expando's dictionary view. A missing key gives an empty string, and
		/// a DBNull cell gives the empty text of DBNull.ToString().
		/// </summary>
		private string GetPropertyValue(dynamic obj, string propertyName)
		{
			IDictionary<string, object> propertyValues = obj;
			if (propertyValues.ContainsKey(propertyName))
			{
				return propertyValues[propertyName].ToString();
			}
			return string.Empty;
		}
		/// <summary>
		/// The SpecialTemplateNodeId app setting is a ';'-separated list of "prefix:offset" pairs.
		/// Returns an empty string when the setting is absent or no prefix matches, and the caller
		/// then falls back to the '-' rule.
		/// </summary>
		private string GetModuleFromTemplateNodeId(string templateNodeId)
		{
			string moduleResult = string.Empty;
			var specialTemplateNodeId = ConfigurationManager.AppSettings["SpecialTemplateNodeId"];
			if (!string.IsNullOrEmpty(specialTemplateNodeId))
			{
				foreach (var item in specialTemplateNodeId.Split(';'))
				{
					var valueSpecial = item.Split(':');
					var valueOfTemplateNodeId = templateNodeId.Split('-');

					if (valueOfTemplateNodeId.Length > 0 && valueSpecial.Length > 0)
					{
						// The node ID's text before its first '-' is compared with each prefix,
						// ignoring case. When several entries match, the last one wins.
						if (valueOfTemplateNodeId[0].Equals(valueSpecial[0], StringComparison.OrdinalIgnoreCase))
						{
							// Takes one character at the configured offset and uppercases it. For
							// example, with "abc:5", the ID "abc-x1y" gives "1", which the caller
							// turns into "M1". A matching entry without ':' or with too large an
							// offset throws, and the caller writes the failure marker.
							moduleResult = templateNodeId.Substring(int.Parse(valueSpecial[1]), 1).ToUpper();
						}
					}
				}
			}
			return moduleResult;
		}
		#endregion
	}
}
