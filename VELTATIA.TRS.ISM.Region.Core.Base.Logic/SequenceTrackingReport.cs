/*
 * Builds a sequence tracking report as a DataTable. Raw repository rows, one per metadata value,
 * are grouped by submission key and then by node group. Each submission becomes one output row,
 * and its region column and "Submission Type" column are filled from its grouped metadata.
 * Collaborators are injected by Unity as factory delegates, resolved on first use and cached in
 * private fields. The other methods find a region's metadata service in a named child container
 * chosen by region name and DTD version, and read from that region's metadata file.
 */
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.ISM.Main.Interface;
using VELTATIA.TRS.ISM.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Unity;
using Unity;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.ISM.Main.Base;
using ITrsApplication = VELTATIA.TRS.Common.Package.Interface.ITrsApplication;
using IClientMefPackage = VELTATIA.TRS.Common.Package.Interface.IClientMefPackage;


namespace VELTATIA.TRS.ISM.Region.Core.Base.Logic
{
	public class SequenceTrackingReport : ISequenceTrackingReport
	{
		/// <summary>
		/// Cached results of the injected factories; each stays null until its property is first
		/// read with a factory set.
		/// </summary>
		private IRegionalObject _regionalObject = null;
		private IDBSubmissionRepository _dbSubmissionRepository = null;
		private IUserService _userService = null;
		private IServiceHelper _serviceHelper = null;
		private IMetaData _metadata = null;
		private ITrsApplication _trsApplication = null;

		[Dependency]
		public Func<IRegionalObject> GetRegionalObjectService { get; set; }
		/// <summary>
		/// Calls the factory once and caches the result; if no factory is set it returns null and
		/// tries again on the next read.
		/// </summary>
		protected IRegionalObject regionalObject
		{
			get
			{
				if (_regionalObject == null && GetRegionalObjectService != null)
				{
					_regionalObject = GetRegionalObjectService();
				}
				return _regionalObject;
			}
		}

		[Dependency]
		public Func<IDBSubmissionRepository> GetDBSubmissionRepository { get; set; }
		protected IDBSubmissionRepository SubmissionRepository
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
		public Func<IUserService> GetUserService { get; set; }
		public IUserService UserService
		{
			get
			{
				if (_userService == null && GetUserService != null)
					_userService = GetUserService();

				return _userService;
			}
		}

		[Dependency]
		public Func<IServiceHelper> GetServiceHelper { get; set; }
		protected IServiceHelper ServiceHelper
		{
			get
			{
				if (_serviceHelper == null && GetServiceHelper != null)
				{
					_serviceHelper = GetServiceHelper();
				}
				return _serviceHelper;
			}
		}

		[Dependency]
		public Func<IMetaData> GetMetaData { get; set; }
		protected IMetaData MetaDataLogic
		{
			get
			{
				if (_metadata == null && GetMetaData != null)
				{
					_metadata = GetMetaData();
				}

				return _metadata;
			}
		}

		[Dependency]
		protected IUnityContainer UnityContainer { get; set; }


		[Dependency]
		public Func<ITrsApplication> GetTrsApplication { get; set; }
		protected ITrsApplication TrsApplication
		{
			get
			{
				if (_trsApplication == null && GetTrsApplication != null)
				{
					_trsApplication = GetTrsApplication();
				}
				return _trsApplication;
			}
		}

		public virtual DataTable FormatRegionReport(SortedList<string, DateTime> successCompiledSubs, string regionalName, Dictionary<string, IRegionalObject> regionalList, string application, string sequence)
		{
			// Each raw row carries one metadata name/value pair for one node group of one
			// submission.
			DataTable rawTable = SubmissionRepository.GetSequenceTrackingReport(regionalName, application, sequence);


			DataTable finalTable = SetCustomTable(regionalName);
			IDictionary<string, string> listCountryName = GetListCountryName();

			Hashtable data = new Hashtable();
			DataRow finalRow = null;
			string submId;
			Hashtable metaNodeGroup, metaTable, metTable;
			// Sorting by application name and then sequence number sets the order in which
			// submission rows are appended, and so the order of the report.
			foreach (DataRow row in rawTable.Select(null, "ApplicationName,SequenceNumber"))
			{
				// add meta value
				submId = row["SubmissionKey"].ToString();
				// The first raw row for a submission creates its output row and an empty
				// node-group map. Later rows with the same key only add metadata.
				if (!data.ContainsKey(submId))
				{
					finalRow = finalTable.NewRow();
					finalRow["ApplicationKey"] = row["ApplicationKey"];
					finalRow["SubmissionKey"] = row["SubmissionKey"];
					finalRow["Application ID"] = row["ApplicationName"].ToString();
					// Pads the sequence to four digits, so "7" becomes "0007". A non-numeric value
					// throws FormatException.
					finalRow["Sequence"] = int.Parse(row["SequenceNumber"].ToString()).ToString("0000");
					// The upper-cased type is the key later used to look up regionalList.
					finalRow["Type"] = row["Type"].ToString().ToUpper();
					finalRow["Version"] = row["Version"].ToString();
					finalTable.Rows.Add(finalRow);
					data.Add(submId, new Hashtable());
				}

				// data maps submission key to node group key, and each node group maps metadata
				// name to value.
				metaNodeGroup = data[submId] as Hashtable;
				if (!metaNodeGroup.ContainsKey(row["NodeGroupKey"]))
				{
					metTable = new Hashtable();
					metaNodeGroup[row["NodeGroupKey"]] = metTable;

				}
				metaTable = metaNodeGroup[row["NodeGroupKey"]] as Hashtable;

				// A repeated metadata name within one node group overwrites the earlier value.
				metaTable[row["MetadataName"].ToString()] = row["MetadataValue"];
			}

			foreach (DataRow submissionRow in finalTable.Rows)
			{
				string type = submissionRow["Type"] as string;
				string regionColumnName = string.Empty;
				// A submission whose type has no regionalList entry, or whose region description
				// is not a column because SetCustomTable kept only one region, keeps empty region
				// and Submission Type cells.
				if (regionalList.ContainsKey(type))
				{
					regionColumnName = regionalList[type].Description;
				}


				if (string.IsNullOrEmpty(regionColumnName) || !submissionRow.Table.Columns.Contains(regionColumnName))
				{
					continue;
				}


				IRegionalObject regionalInfo = regionalList[type];
				string submissionKey = submissionRow["SubmissionKey"].ToString();
				Hashtable submissionMetaData = data[submissionKey] as Hashtable;
				List<string> submDateList = new List<string>();
				List<string> submTypeList = new List<string>();

				// Each node group is handled as one country entry of the submission.
				foreach (Hashtable metatable in submissionMetaData.Values)
				{
					// With no Country metadata, the submission type itself is passed to
					// GetCountryName.
					string country = type;
					if (metatable.ContainsKey("Country"))
					{
						country = metatable["Country"].ToString();
					}
					country = regionalInfo.GetCountryName(country);
					if (string.IsNullOrEmpty(country))
					{
						// With no fallback map, which is the case for the base GetListCountryName,
						// a node group whose country cannot be named is skipped.
						if (listCountryName == null || listCountryName.Count() <= 0)
						{
							continue;
						}

						// The fallback matches the raw Country value against the map keys,
						// ignoring case.
						country = listCountryName.Where(t => string.Equals(t.Key, metatable["Country"].ToString(), StringComparison.InvariantCultureIgnoreCase)).Select(t => t.Value).FirstOrDefault();
						if (string.IsNullOrEmpty(country))
						{
							continue;
						}
					}

					string submissionType = string.Empty;
					// "Submission Type" takes precedence over "Sequence Type".
					if (metatable.ContainsKey("Submission Type"))
					{
						submissionType = metatable["Submission Type"].ToString();
					}
					else if (metatable.ContainsKey("Sequence Type"))
					{
						submissionType = metatable["Sequence Type"].ToString();
					}
					if (country != regionColumnName)
					{
						// An entry for a country other than the region column is prefixed, e.g.
						// "CountryA : Initial". The result is then never empty, even when no type
						// was found.
						submissionType = string.Format("{0} : {1}", country, submissionType);
					}

					if (!string.IsNullOrEmpty(submissionType)) submTypeList.Add(submissionType);
					DateTime submissionDate = DateTime.MinValue;
					if (metatable.ContainsKey("Submission Date"))
					{
						if (metatable["Submission Date"] != DBNull.Value)
						{
							if (DateTime.TryParse(metatable["Submission Date"].ToString(), out submissionDate))
							{
								// Dates use a 12-hour format with AM/PM. DBNull or unparsable
								// dates are left out of the list.
								submDateList.Add((country != regionColumnName) ? $"{country} : {submissionDate.ToString("MM/dd/yyyy hh:mm:ss tt")}" : submissionDate.ToString("MM/dd/yyyy hh:mm:ss tt"));
							}
						}
					}

					submissionRow[regionColumnName] = $"{submissionType} {(submissionDate == DateTime.MinValue ? "" : "(" + submissionDate.ToString("MM/dd/yyyy hh:mm:ss tt") + ")")}";
				}

				// Dates are sorted as formatted text and joined with newlines.
				string submDate = string.Join("\n", submDateList.OrderBy(x => x).ToArray());
				if (string.IsNullOrEmpty(submDate))
				{
					// Used when no date was found. The key joins the application ID and the
					// unpadded sequence, so "APP1" and "0007" give "APP1-7".
					var key = submissionRow["Application ID"].ToString() + "-" + Convert.ToInt32(submissionRow["Sequence"]).ToString() ;
					if (successCompiledSubs != null && successCompiledSubs.ContainsKey(key))
					{
						submDate = successCompiledSubs[key].ToString("MM/dd/yyyy hh:mm:ss tt");
					}
				}
				submissionRow[regionColumnName] = submDate;
				// The collected types are sorted as text and joined with newlines.
				submissionRow["Submission Type"] = string.Join("\n", submTypeList.OrderBy(x => x).ToArray());
			}

			return finalTable;
		}

		/// <summary>
		/// Adds the fixed columns, then one column per region description. "[ALL]" keeps every
		/// region; any other value keeps only the region whose Name matches. A duplicate
		/// description would make DataColumnCollection.Add throw DuplicateNameException.
		/// </summary>
		protected DataTable SetCustomTable(string regional)
		{
			// add column first
			DataTable ret = new DataTable();
			ret.Columns.Add(new DataColumn("ApplicationKey"));
			ret.Columns.Add(new DataColumn("SubmissionKey"));
			ret.Columns.Add(new DataColumn("Application ID"));
			ret.Columns.Add(new DataColumn("Sequence"));
			ret.Columns.Add(new DataColumn("Submission Type"));
			ret.Columns.Add(new DataColumn("Type"));
			ret.Columns.Add(new DataColumn("Version"));
			foreach (IRegionalObject regionalInfo in regionalObject.GetRegionalDescriptionList(false))
			{
				if (regional != "[ALL]" && regionalInfo.Name != regional)
					continue;

				ret.Columns.Add(new DataColumn(regionalInfo.Description));
			}

			return ret;
		}


		/// <summary>
		/// Returns null here, which turns off the fallback country lookup in FormatRegionReport.
		/// </summary>
		public virtual IDictionary<string, string> GetListCountryName()
		{
			return null;
		}

		/// <summary>
		/// Picks the RegionDtdInfos entry whose DTD version matches exactly and whose region name
		/// matches ignoring case. It then resolves the child container registered under that
		/// entry's FullName and takes IMetaData from it. With no matching entry, regionAssembly is
		/// null and the FullName access throws NullReferenceException.
		/// </summary>
		public object[] ListDTDlistSubTypeDescription(string region, string dtdVersion, string type)
		{
			Dictionary<string, object[]> dic = new Dictionary<string, object[]>();

			IClientMefPackage mefPackage = TrsApplication.FindRegionMefPackage(region, dtdVersion);
			var regionAssembly = TrsApplication.RegionDtdInfos.FirstOrDefault(r => r.RegionDTDVersion == dtdVersion && string.Compare(r.RegionName, region, StringComparison.InvariantCultureIgnoreCase) == 0);
			IMetaData regionMetadata = UnityContainer.Resolve<IUnityContainer>(regionAssembly.FullName).Resolve<IMetaData>();

			var xmlFileObj = regionMetadata.GetMetaDataFile(region, dtdVersion);
			return regionMetadata.GetDescriptiveMetaData(type, xmlFileObj, true).ToArray();
		}

		/// <summary>
		/// Uses the same region and DTD lookup as ListDTDlistSubTypeDescription, but returns only
		/// the metadata file name.
		/// </summary>
		public string GetMetaDataDesFileName(string region, string dtdVersion)
		{
			IClientMefPackage mefPackage = TrsApplication.FindRegionMefPackage(region, dtdVersion);
			var regionAssembly = TrsApplication.RegionDtdInfos.FirstOrDefault(r => r.RegionDTDVersion == dtdVersion && string.Compare(r.RegionName, region, StringComparison.InvariantCultureIgnoreCase) == 0);
			IMetaData regionMetadata = UnityContainer.Resolve<IUnityContainer>(regionAssembly.FullName).Resolve<IMetaData>();

			return regionMetadata.GetMetaDataFile(region, dtdVersion);
		}

		/// <summary>
		/// Concatenates the descriptive metadata for tiers 1 to 5 in order, all read against the
		/// same file. Tier 1 comes from the region's resolved service, and tiers 2 to 5 come from
		/// the injected MetaDataLogic.
		/// </summary>
		public object[] ListDTDlistSubTypeDescriptionForTW(string region, string dtdVersion)
		{
			Dictionary<string, object[]> dic = new Dictionary<string, object[]>();

			IClientMefPackage mefPackage = TrsApplication.FindRegionMefPackage(region, dtdVersion);
			var regionAssembly = TrsApplication.RegionDtdInfos.FirstOrDefault(r => r.RegionDTDVersion == dtdVersion && string.Compare(r.RegionName, region, StringComparison.InvariantCultureIgnoreCase) == 0);
			IMetaData regionMetadata = UnityContainer.Resolve<IUnityContainer>(regionAssembly.FullName).Resolve<IMetaData>();
			var xmlFileObj = regionMetadata.GetMetaDataFile(region, dtdVersion);
			return regionMetadata.GetDescriptiveMetaData("Submission Type Tier1", xmlFileObj, true).ToArray()
				.Concat(MetaDataLogic.GetDescriptiveMetaData("Submission Type Tier2", xmlFileObj, true).ToArray())
				.Concat(MetaDataLogic.GetDescriptiveMetaData("Submission Type Tier3", xmlFileObj, true).ToArray())
				.Concat(MetaDataLogic.GetDescriptiveMetaData("Submission Type Tier4", xmlFileObj, true).ToArray())
				.Concat(MetaDataLogic.GetDescriptiveMetaData("Submission Type Tier5", xmlFileObj, true).ToArray()).ToArray();
		}
	}
}
