using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using Unity;
using System;
using System.Configuration;
using System.Collections.Specialized;

namespace VELTATIA.TRS.eCTD.Core.Base.Import
{
	/// <summary>
	/// Configuration settings for import
	/// </summary>
	public class ConfigurationSettings :
	VELTATIA.TRS.eCTD.Core.Base.ConfigurationSettings,
	VELTATIA.TRS.eCTD.Core.Interface.Import.IConfigurationSettings
	{
        /// <summary>
        /// Create a sequence number instance
        /// </summary>
        [Dependency]
        public Func<string, ISequenceNumber> CreateSequenceNumber { get; set; }

        #region Field(s).
        private ISequenceNumber _sourceSequenceNumber;
        private IServerRegionDtd _region;

        /// <summary>
        /// Source folder containing the submission builder to be imported.
        /// </summary>
        protected VELTATIA.TRS.eCTD.Core.Interface.Dms.IDirectory _dmsWorkingSubmissionDirectory = null;

        /// <summary>
        /// Destination folder when the source folder will be copied.
        /// </summary>
        private IDirectoryPath _dmsCopyPath = null;
        #endregion

        #region Constructor(s).
        [InjectionConstructor]
        public ConfigurationSettings(Interface.IContext context, VELTATIA.TRS.Job.Interface.IJob job)
            : base(context, job)
        {
        }
        #endregion

        #region Override(s).

        /// <summary>
        /// Indicates whether the last leaf in the sequence should have a final status.
        /// </summary>
        public override bool SetFinalStatus
        {
            get { return Job.Options.SetFinalStatus; }
        }

        /// <summary>
        /// Working folder for the application being imported.
        /// </summary>
        public override VELTATIA.TRS.eCTD.Core.Interface.Dms.IDirectory DmsWorkingApplicationDirectory
        {
            get
            {
                // The application folder is always the parent of the submission folder, so reading
                // this opens the submission folder first.
                return DmsWorkingSubmissionDirectory.Parent;
            }
        }

        /// <summary>
        /// Name of the application being created.
        /// </summary>
        public override string SourceApplicationName
        {
            get
            {
                return DmsWorkingApplicationDirectory.Name;
            }
        }

        /// <summary>
        /// Working folder for the submission being imported.
        /// </summary>
        public override VELTATIA.TRS.eCTD.Core.Interface.Dms.IDirectory DmsWorkingSubmissionDirectory
        {
            get
            {
                // Opened once from the parent folder of the index XML path and then cached.
                // ResetDmsWorkingSubmissionDirectory clears the cache so the next read opens it
                // again.
                if (_dmsWorkingSubmissionDirectory == null)
                {
                    var indexXml = Job.Options.IndexXml;
                    IFilePath p = CreateFilePathWith3Params(indexXml, SourceDocumentType, SourceLabels);
                    _dmsWorkingSubmissionDirectory = DirectoryService.Open(this, p.Parent);
                }
                return _dmsWorkingSubmissionDirectory;
            }
        }

        /// <summary>
        /// Server region for the submission being imported.
        /// </summary>
        public override IServerRegionDtd ServerRegion
        {
            get
            {
                return _region;
            }
        }

        public virtual VELTATIA.TRS.eCTD.Core.Interface.Xml.IIndexXmlDocument IndexXmlDocument { get; set; }

        public virtual VELTATIA.TRS.eCTD.Core.Interface.Xml.IRegionalXmlDocument RegionalXmlDocument { get; set; }

        public override ISequenceNumber SourceSequence
        {
            get
            {
                // Built once from the submission folder name. ResetDmsWorkingSubmissionDirectory
                // clears it so the next read builds it again.
                if (_sourceSequenceNumber == null)
                {
                    _sourceSequenceNumber = CreateSequenceNumber(DmsWorkingSubmissionDirectory.Name);
                }
                return _sourceSequenceNumber;
            }
        }

        public void ResetDmsWorkingSubmissionDirectory()
        {
            _dmsWorkingSubmissionDirectory = null;
            _sourceSequenceNumber = null;
        }

        /// <summary>
        /// Indicates whether a folder matches the specified name/value pairs.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public override Byte FolderGetMatchScore(IFolderObject folder, StringDictionary values)
        {
            Byte matchScore = Byte.MinValue;
            Boolean trimValues = this.TrimMetadataValues;
            var regionPackage = CreateAgentApplication().FindRegionMefPackage(this.RegionalName, this.RegionalDtdVersion) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IServerMefPackage;
            var ichRegionPackage = CreateAgentApplication().FindIchMefPackage(this.IchDtdVersion) as VELTATIA.TRS.Common.ICH.Package.Interface.IServerMefPackage;
            // Regional leaf folders are scored by the regional package. Every other module is
            // scored by the ICH package for the configured ICH DTD version. Both packages are cast
            // with "as", so a package of another type gives null.
            if (folder.Module == Common.Data.Interface.Enums.Modules.LeafRegion)
            {
                matchScore = regionPackage.EctdRegionDtd.AgentsMatchScore().MatchScore(Job.JobType, folder, values, trimValues);
            }
            else
            {
                matchScore = ichRegionPackage.EctdIchDtd.AgentsMatchScore().MatchScore(Job.JobType, folder, values, trimValues);
            }
            return matchScore;
        }

        #endregion

        #region Method(s).
        /// <summary>
        /// ServerRegion returns null until this has been called.
        /// </summary>
        public void SetRegion(IServerRegionDtd region)
        {
            _region = region;
        }

        public override void Dispose()
        {
            base.Dispose();

            _region = null;
            CreateAgentApplication = null;
            _dmsWorkingSubmissionDirectory = null;
            CreateSequenceNumber = null;
        }
        #endregion

		#region Override(s).
		/// <summary>
		/// Destination folder when the source folder will be copied.
		/// </summary>
		public override VELTATIA.TRS.eCTD.Core.Interface.Dms.IDirectoryPath DmsCopyPath
		{
			get
			{
				// Resolved once and cached. A "Copy Folder" config entry takes precedence over the
				// "Copy Directory" application setting.
				if (_dmsCopyPath == null)
				{
					String copyFolderPath = null;
					
					var config = CreateConfig();
					if (config.ConfigExists("Copy Folder", CopyFolder))
					{
						var copyConfig = config.GetConfig("Copy Folder", CopyFolder);
						copyFolderPath = copyConfig.StringValue;
					}
					else
						copyFolderPath = ConfigurationManager.AppSettings["Copy Directory"];

					// A missing or empty path is an error only when the job asks for a copy.
					// Otherwise an empty path is cached and used.
					if (copyFolderPath == null || copyFolderPath == string.Empty)
					{
						if (Job.Options.CopyFile)
							throw new Exception("CopyFolder is invalid.");
					}

					// Null is passed as an empty string.
					_dmsCopyPath = DirectoryPathObject(copyFolderPath == null ? string.Empty : copyFolderPath);

				}
				return _dmsCopyPath;
			}
		}
		#endregion

	}
}
