/*
 * Reads an eCTD sequence's index XML and its regional XML from DMS storage to find the regional
 * file path, region code, regional DTD version, the index's DTD version and the highest Elneren
 * version for which a package is found. Every lookup goes through LoadXmlDocument, which maps the
 * path to a DMS volume, logs in, downloads the file into a temporary file and parses it, returning
 * null when a step fails. GetRegionalInformation chains GetRegionalPathFromIndex (index to
 * regional href) with a recursive attribute search for the DTD version. The DMS service helper is
 * created on first use and reused by every later load.
 */
namespace VELTATIA.TRS.eCTD.Main.Logic
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml;

	using VELTATIA.TRS.Common.Data.Interface;

	using VELTATIA.TRS.Common.Core.Interface;

	using VELTATIA.TRS.Common.Package.Interface;

	using VELTATIA.TRS.Common.Region.Core.Package.Interface;
	using VELTATIA.TRS.Common.Utility.Helper.Comparers;

	using VELTATIA.TRS.Common.Win.Interface;
	using VELTATIA.TRS.Common.Win.IO;

	using VELTATIA.TRS.eCTD.Core.Interface;

	using VELTATIA.TRS.Job.Logic;

	using global::Unity;
	using ITrsApplication = VELTATIA.TRS.Common.Package.Interface.ITrsApplication;

	public class ArchiveLogic
	{
		private const string M1NodeName = @"m1-administrative-information-and-prescribing-information";

		private const string XlinkAttributeName = "xlink:href";

		public const string RegionalFilePathKeyName = "RegionalFilePath";

		public const string RegionalDtdVersionKeyName = "DtdVersion";

		public const string RegionKeyName = "Region";

		private const string SetLeafFinalVisbleConfigName = "Import.SetLeafFinal.Visible";

		private IServiceHelper _serviceHelper;

		#region Dependency	

		[Dependency]
		public Lazy<ITrsApplication> TrsApplication
		{
			get;
			set;
		}

		[Dependency]
		public Lazy<IDataProcessor> DataProcessor
		{
			get;
			set;
		}

		[Dependency]
		public Func<IEctdApplication> CreateEctdApplication
		{
			get;
			set;
		}

		[Dependency]
		public Func<ImportLogic> ImportLogic
		{
			get;
			set;
		}

		[Dependency]
		public Func<JobQueue> CreateJobQueue
		{
			get;
			set;
		}

		[Dependency]
		public Func<IServiceHelper> GetServiceHelper
		{
			get;
			set;
		}

		#endregion

		protected IServiceHelper ServiceHelper
		{
			get
			{
				// Created on first access from the injected factory and cached; while no factory
				// is injected it stays null and creation is retried on each access.
				if (this._serviceHelper == null && GetServiceHelper != null)
				{
					this._serviceHelper = GetServiceHelper.Invoke();
				}
				return this._serviceHelper;
			}
		}
		#region Functions	
		/// <summary>
		/// Returns an empty dictionary when the index yields no regional path; otherwise the result
		/// holds the keys RegionalFilePath, DtdVersion and Region, with empty strings for parts
		/// that could not be read.
		/// </summary>
		public Dictionary<string, string> GetRegionalInformation(string fileName)
		{
			var result = new Dictionary<string, string>();
			var regionalFilePath = this.GetRegionalPathFromIndex(fileName);
			var region = string.Empty;
			if (!string.IsNullOrEmpty(regionalFilePath))
			{
				var regionalFolder = Path.GetDirectoryName(regionalFilePath);
				var lastDirectortIndex = regionalFolder.LastIndexOf(Path.AltDirectorySeparatorChar);
				var xmlDocument = this.LoadXmlDocument(regionalFilePath);
				var regionalDtdVersion = new System.Collections.Generic.List<string>();
				var dtdVersionKeys = this._dtdVersionKeys;
				var dtdVersion = string.Empty;
				// The region is the last folder name of the regional file, upper-cased: a folder
				// ending in an alternate separator followed by eu yields EU; with no alternate
				// separator the region stays empty.
				if (lastDirectortIndex >= 0 && lastDirectortIndex < regionalFolder.Length)
				{
					region = regionalFolder.Substring(lastDirectortIndex + 1).ToUpper();
				}
				if (xmlDocument != null && xmlDocument.DocumentElement != null)
				{
					// Searches the whole regional tree for the first dtd-version or schema-version
					// attribute.
					dtdVersion = this.GetDtdVersionFromXml(xmlDocument.DocumentElement, dtdVersionKeys);
				}
				result.Add(RegionalFilePathKeyName, regionalFilePath);
				result.Add(RegionalDtdVersionKeyName, dtdVersion);
				result.Add(RegionKeyName, region);
				try
				{
					
					var fileName2 = Path.GetFileNameWithoutExtension(regionalFilePath) ?? "";
					// For a file named ba-regional in any case, when the folder-derived region is
					// not a prefix of the file name, the region becomes the upper-cased text
					// before the first hyphen: folder xx gives XX, which then becomes BA. The
					// dictionary is rebuilt so the corrected region replaces the one added above.
					bool isBaFile = string.Compare(fileName2, "ba-regional", true) == 0;
					if (isBaFile)
					{
						if (!string.IsNullOrEmpty(fileName2) && !string.IsNullOrEmpty(region) && !fileName2.StartsWith(region.ToLower()))
						{
							int index = fileName2.IndexOf("-");
							if (index > 0)
							{
								region = fileName2.Substring(0, index).ToUpper();
							}
						}
						return result = new Dictionary<string, string>
						{
							{ RegionalFilePathKeyName, regionalFilePath },
							{ RegionalDtdVersionKeyName, dtdVersion },
							{ RegionKeyName, region }
						};
					}
					
				}
				catch (Exception ex)
				{
					Log.Error("GetRegionalInformation threw ex", ex);
				}
				
			}
			return result;
		}

		public XmlDocument LoadXmlDocument(string indexXmlPath)
		{
			// Normalises to the primary separator so the volume lookup and the path arithmetic
			// below see one form.
			indexXmlPath = indexXmlPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
			var volume = this.ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(indexXmlPath);
			if (volume == null)
			{
				return null;
			}
			if (this.ServiceHelper.DmsManager.LoginProcedure(volume, null))
			{
				var extension = Path.GetExtension(indexXmlPath).Replace(".", "");
				string text;
				var volumeName = volume.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
				var dmsPath = indexXmlPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
				// The DMS lookup path is everything after the first occurrence of the volume name,
				// looked up together with the extension stripped of its dot.
				var oIndex = dmsPath.IndexOf(volumeName);
				var text2 = indexXmlPath.Substring(oIndex + volume.Name.Length);
				using (var metaRepository = this.ServiceHelper.GetDmsMetaRepository())
				{
					var dmsFile = metaRepository.VolumeGetDmsFileFromPath(volume, text2, extension);
					using (var tempFile = new VELTATIA.TRS.WCF.DMS.Utilities.TempFile())
					{
						text = tempFile.FullName;
						// The download target is the temporary file's name, with the source
						// extension added when missing; the document is parsed into memory before
						// the using block disposes the temporary file.
						if (!text.EndsWith("." + extension))
						{
							text = text + "." + extension;
						}
						try
						{
							// A failed download yields null rather than an exception.
							metaRepository.FileGetFileWithContentType(dmsFile, extension, text, metaRepository.FileGetChecksumNoContentype(dmsFile));
						}
						catch
						{
							return null;
						}
						var xmlDocument = new XmlDocument();
						try
						{
							// With no resolver, external DTDs and entities referenced by the file
							// are not fetched during loading; parse errors yield null.
							xmlDocument.XmlResolver = null;
							xmlDocument.Load(text);
						}
						catch (Exception)
						{
							return null;
						}
						return xmlDocument;
					}
				}
			}
			// Also null when DMS login for the volume fails.
			return null;
		}

		/// <summary>
		/// Takes the first leaf under the M1 element of the index root and resolves its xlink:href
		/// against the index file's folder, e.g. index in folder S with href m1/eu/eu-regional.xml
		/// gives S joined with m1/eu/eu-regional.xml. Returns an empty string when the index cannot
		/// be loaded or the leaf or attribute is missing.
		/// </summary>
		public string GetRegionalPathFromIndex(string indexFilePath)
		{
			var regionalFilePath = string.Empty;
			var indexXmlDocument = this.LoadXmlDocument(indexFilePath);
			if (indexXmlDocument != null && indexXmlDocument.DocumentElement != null)
			{
				var innerLeaf = indexXmlDocument.DocumentElement.SelectSingleNode(string.Format("{0}/leaf", M1NodeName));
				if (innerLeaf?.Attributes != null && innerLeaf.Attributes[XlinkAttributeName] != null)
				{
					var innerLeafPath = innerLeaf.Attributes[XlinkAttributeName].Value;
					regionalFilePath = Path.Combine(Path.GetDirectoryName(indexFilePath), innerLeafPath);
				}
			}
			return regionalFilePath;
		}

		public string GetLastestValidElnerenVersion(string indexXmlPath)
		{
			var xmlDocument = this.LoadXmlDocument(indexXmlPath);
			if (xmlDocument == null) return string.Empty;
			// Lets the data processor load any further files it reads through the same DMS
			// download path.
			Func<string, XmlDocument> func = delegate (string elnerenPath)
			{
				return this.LoadXmlDocument(elnerenPath);
			};

			var elnerenVersionList = this.DataProcessor.Value.GetElnerenVersions(xmlDocument, indexXmlPath, func);
			// Duplicates are dropped and the list is sorted in descending order under
			// StringVersionNumberComparer; the first version for which a package is found is
			// returned, or an empty string if none has one.
			elnerenVersionList = elnerenVersionList.Distinct().OrderByDescending(x => x, new StringVersionNumberComparer<byte>()).ToList();
			var lastestElnerenVersion = string.Empty;
			foreach (var elnerenVersion in elnerenVersionList)
			{
				var TrsApplication = this.TrsApplication.Value;
				var elnerenMefPackage = TrsApplication.FindElnerenMefPackage(elnerenVersion);
				if (elnerenMefPackage != null)
				{
					lastestElnerenVersion = elnerenVersion;
					break;
				}
			}
			return lastestElnerenVersion;
		}

		public string GetIchVersion(string indexXmlPath)
		{
			var xmlDocument = this.LoadXmlDocument(indexXmlPath);
			if (xmlDocument == null) return string.Empty;
			return this.DataProcessor.Value.GetDtdVersion(xmlDocument);
		}

		/// <summary>
		/// Depth-first, document-order search returning the value of the first attribute whose name
		/// exactly matches a keyword; text nodes and nodes without an attribute collection end
		/// their branch. A match with an empty value is returned by that node but treated as not
		/// found by its parent, which then keeps searching later children.
		/// </summary>
		private string GetDtdVersionFromXml(XmlNode xmlNode, List<string> dtdVersionKeywords)
		{
			if (xmlNode.NodeType == XmlNodeType.Text || xmlNode.Attributes == null)
			{
				return string.Empty;
			}
			foreach (XmlAttribute item in xmlNode.Attributes)
			{
				if (dtdVersionKeywords.Contains(item.Name))
				{
					return item.Value;
				}
			}
			if (!xmlNode.HasChildNodes)
			{
				return string.Empty;
			}
			foreach (XmlNode xmlNode2 in xmlNode.ChildNodes)
			{
				var dtdVersionFromXml = this.GetDtdVersionFromXml(xmlNode2, dtdVersionKeywords);
				if (dtdVersionFromXml.Length > 0)
				{
					return dtdVersionFromXml;
				}
			}
			return string.Empty;
		}
		#endregion

		#region Privates

		/// <summary>
		/// Attribute names matched case-sensitively by GetDtdVersionFromXml.
		/// </summary>
		private readonly List<string> _dtdVersionKeys = new List<string>
		{
				"dtd-version",
				"schema-version"
		};

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

	}
}
