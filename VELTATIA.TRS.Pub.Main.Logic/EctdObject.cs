/*
 * Holds an eCTD file's path and the region taken from a regional XML file path, and turns that
 * region into a module 1 subfolder. The region must be set, through SetRegion or the setter,
 * before RegSubDir is first read, because RegSubDir keeps the first folder it builds.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using Unity;
using System.Linq;
using System;
using ITrsApplication = VELTATIA.TRS.Common.Package.Interface.ITrsApplication;


namespace VELTATIA.TRS.Pub.Main.Logic
{
	public class EctdObject : IEctdObject
	{
		#region Private Members
		private readonly string _ectdFilePath;
		private string _regSubDir;
		private string _regionNameFromXMLFile;
		#endregion

		#region Service Dependencies
		[Dependency]
		public Lazy<EctdApplicationDependency> ApplicationLogic { get; set; }
		#endregion

		#region ITrsApplication Methods
		public ITrsApplication GetTrsApplication()
		{
			return ApplicationLogic.Value.TrsApplication.Value;
		}
		#endregion

		#region Public Properties
		public string FilePath
		{
			get
			{
				return _ectdFilePath;
			}
		}

		public string RegionNameFromXMLFile
		{
			get { return _regionNameFromXMLFile; }

			set { _regionNameFromXMLFile = value; }
		}

		public string RegSubDir
		{
			get
			{
				// A folder once built is kept even if the region changes later; while the region
				// is null or NA nothing is cached and null is returned.
				if (_regSubDir != null)
				{
					return _regSubDir;
				}

				if (_regionNameFromXMLFile != null && _regionNameFromXMLFile != EctdRegion.NA.ToString())
				{
					_regSubDir = string.Format("m1/{0}", _regionNameFromXMLFile.ToLower());

					// Any "ba" in the path becomes "eu": region "ba" gives "m1/ba", then "m1/eu".
					if (_regSubDir.Contains("ba"))
					{
						_regSubDir = _regSubDir.Replace("ba", "eu");
					}
				}

				return _regSubDir;
			}
		}
		#endregion


		#region Constructor
		public EctdObject(String ectdFilePath)
		{
			_ectdFilePath = ectdFilePath;
		}
		#endregion

		#region Virtual Methods
		public virtual void SetRegion(string regSubDirFile)
		{
			string regionFolder = Path.GetDirectoryName(regSubDirFile).Split(Path.AltDirectorySeparatorChar).LastOrDefault();

			// A path containing "ba-regional.xml" is tagged "ba" directly. Otherwise the last
			// segment of the path's directory is matched case-insensitively against each
			// configured region; the loop does not stop, so the last match wins and is stored
			// lowercased. NA stays if nothing matches.
			_regionNameFromXMLFile = EctdRegion.NA.ToString();

			if (!string.IsNullOrEmpty(regSubDirFile) && regSubDirFile.Contains("ba-regional.xml"))
			{
				_regionNameFromXMLFile = "ba";
			}
			else
			{
				foreach (IRegionDTDInfo regionDTDInfo in GetTrsApplication().RegionDtdInfos)
				{
					if (regionFolder.ToLower() == regionDTDInfo.RegionName.ToLower())
					{
						_regionNameFromXMLFile = regionDTDInfo.RegionName.ToLower();
					}
				}
			}
		}
		#endregion
	}
}
