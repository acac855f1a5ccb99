namespace VELTATIA.TRS.Validation.Core.Base.Agent
{
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Data.Interface;
    using VELTATIA.TRS.Common.Region.Core.Base.Interface;
    using VELTATIA.TRS.eCTD.Core.Interface;
    using VELTATIA.TRS.eCTD.Core.Interface.Dms;
    using VELTATIA.TRS.eCTD.Core.Interface.Xml;
    using VELTATIA.TRS.Job.Interface;
    using IJob = VELTATIA.TRS.Job.Interface.IJob;
    using System;
    using System.Collections.Specialized;
    using global::Unity;

    /// <summary>
    /// Validation ConfigurationSettings.
    /// </summary>
    /// <seealso cref="eCTD.Core.Base.ConfigurationSettings" />
    /// <seealso cref="IConfigurationSettings" />
    public class ConfigurationSettings : eCTD.Core.Base.ConfigurationSettings, Interface.Agent.IConfigurationSettings
    {
        private ISequenceNumber _sourceSequenceNumber;
        private IServerRegionDtd _region;
        /// <summary>
        /// Creates Sequence Number.
        /// </summary>
        /// <value>
        /// The factory that creates a sequence number from its name.
        /// </value>
        [Dependency]
        public Func<string, ISequenceNumber> CreateSequenceNumber { get; set; }

        /// <summary>
        /// The source application directory not including the root path.
        /// </summary>
        protected IDirectory _dmsWorkingSubmissionDirectory = null;

        private IDirectoryPath _dmsCopyPath = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationSettings" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="job">The job.</param>
        [InjectionConstructor]
        public ConfigurationSettings(IContext context, IJob job) : base(context, job)
        {
        }

        /// <summary>
        /// Gets a value indicating whether [set final status].
        /// </summary>
        /// <value>
        /// <c>true</c> if [set final status]; otherwise, <c>false</c>.
        /// </value>
        public override bool SetFinalStatus { get { return this.Job.Options.SetFinalStatus; } }

        /// <summary>
        /// Gets the directory for the root of the submission.
        /// </summary>
        /// <value>
        /// The DMS logical root path.
        /// </value>
        public override IDirectory DmsWorkingApplicationDirectory { get { return DmsWorkingSubmissionDirectory.Parent; } }
        /// <summary>
        /// Gets the name of the source application.
        /// </summary>
        /// <value>
        /// The name of the source application.
        /// </value>
        public override string SourceApplicationName { get { return DmsWorkingApplicationDirectory.Name; } }
        /// <summary>
        /// Gets the directory path for the workign object for the job based on indexXml.
        /// </summary>
        /// <value>
        /// The directory for the working submission.
        /// </value>
        /// <remarks>
        /// We set this here because for calculating validations, when there is no sequence parameter.
        /// </remarks>
        public override IDirectory DmsWorkingSubmissionDirectory
        {
            get
            {
                // The directory is resolved once from the job's index.xml option and cached until
                // ResetDmsWorkingSubmissionDirectory or Dispose clears it.
                if (_dmsWorkingSubmissionDirectory == null)
                {
                    var indexXml = this.Job.Options.IndexXml;
                    IFilePath indexXmlPath = this.CreateFilePathWith3Params(indexXml, this.SourceDocumentType, this.SourceLabels);
                    // The submission directory is the folder holding index.xml, so
                    // SourceApplicationName and DmsWorkingApplicationDirectory both come from that
                    // file's location.
                    _dmsWorkingSubmissionDirectory = this.DirectoryService.Open(this, indexXmlPath.Parent);
                }

                return _dmsWorkingSubmissionDirectory;
            }
        }
        /// <summary>
        /// Server Region (i.e. Europe).
        /// </summary>
        /// <value>
        /// The object representing the region.
        /// </value>
        public override IServerRegionDtd ServerRegion { get { return _region; } }
        /// <summary>
        /// The index.xml file as an object.
        /// </summary>
        /// <value>
        /// The index XML document object.
        /// </value>
        public virtual IIndexXmlDocument IndexXmlDocument { get; set; }
        /// <summary>
        /// The regional.xml file as an object.
        /// </summary>
        /// <value>
        /// The regional XML document object.
        /// </value>
        public virtual IRegionalXmlDocument RegionalXmlDocument { get; set; }
        /// <summary>
        /// Gets the source sequence.
        /// </summary>
        /// <value>
        /// The source sequence.
        /// </value>
        public override ISequenceNumber SourceSequence
        {
            get
            {
                // The sequence number is built once from the submission folder name and is
                // cleared when that directory is reset.
                if (_sourceSequenceNumber == null)
                {
                    // CreateSequenceNumber is set by injection and nulled in Dispose, so reading
                    // this after Dispose throws unless the value was already cached.
                    this._sourceSequenceNumber = this.CreateSequenceNumber(this.DmsWorkingSubmissionDirectory.Name);
                }

                return _sourceSequenceNumber;
            }
        }
        /// <summary>
        /// Resets the source of the DMS.
        /// </summary>
        public void ResetDmsWorkingSubmissionDirectory()
        {
            // The directory and sequence number caches are cleared here; the copy path stays as
            // it was.
            _dmsWorkingSubmissionDirectory = null;
            _sourceSequenceNumber = null;
        }

        /// <summary>
        /// THis method is used to figure out which folder get the correct (String) match score.
        /// </summary>
        /// <param name="folder">The IFolderObject.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        /// <remarks>Returns byte because there would be only certain options.</remarks>
        public override byte FolderGetMatchScore(IFolderObject folder, StringDictionary values)
        {
            byte matchScore = 1;
            var trimMetadataValues = TrimMetadataValues;
            // Both packages are looked up on every call, even though only one is used.
            var serverRegionMefPackage = this.CreateAgentApplication().FindRegionMefPackage(RegionalName, RegionalDtdVersion) as Common.Region.Core.Package.Interface.IServerMefPackage;
            var serverIchMefPackage = this.CreateAgentApplication().FindIchMefPackage(IchDtdVersion) as Common.ICH.Package.Interface.IServerMefPackage;
            // Region-module folders are scored by the regional DTD package and every other folder
            // by the ICH package, so a failed lookup or cast of either gives null and throws here.
            if (folder.Module == Common.Data.Interface.Enums.Modules.Region)
            {
                matchScore = serverRegionMefPackage.EctdRegionDtd.AgentsMatchScore().MatchScore(this.Job.JobType, folder, values, trimMetadataValues);
            }
            else
            {
                matchScore = serverIchMefPackage.EctdIchDtd.AgentsMatchScore().MatchScore(this.Job.JobType, folder, values, trimMetadataValues);
            }

            return matchScore;
        }

        /// <summary>
        /// Sets the region.
        /// </summary>
        /// <param name="region">The region.</param>
        public void SetRegion(IServerRegionDtd region)
        {
            // ServerRegion returns null until this has been called.
            _region = region;
        }
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            // The base is disposed first, then the injected factories and the cached region and
            // directory are cleared, so later lazy reads cannot rebuild them.
            base.Dispose();
            _region = null;
            this.CreateAgentApplication = null;
            _dmsWorkingSubmissionDirectory = null;
            this.CreateSequenceNumber = null;
        }

        /// <summary>
        /// Gets the DMS copy path.
        /// </summary>
        /// <value>
        /// The DMS copy path.
        /// </value>
        public override IDirectoryPath DmsCopyPath
        {
            get
            {
                if (_dmsCopyPath == null)
                {
                    string copyFolder = null;
                    Common.Configuration.Interface.IConfig config = this.CreateConfig();
                    // A named entry under "Copy Folder" takes priority, and the app setting "Copy
                    // Directory" is used only when no such entry exists.
                    if (config.ConfigExists("Copy Folder", this.CopyFolder))
                    {
                        Common.Configuration.Interface.IConfig folder = config.GetConfig("Copy Folder", this.CopyFolder);
                        copyFolder = folder.StringValue;
                    }
                    else
                    {
                        copyFolder = System.Configuration.ConfigurationManager.AppSettings["Copy Directory"];
                    }

                    // A missing or empty folder is an error only when the job asks for file
                    // copying; otherwise an empty path is cached.
                    if (copyFolder == null || copyFolder == string.Empty)
                    {
                        if (this.Job.Options.CopyFile)
                            throw new Exception("CopyFolder is invalid.");
                    }

                    // A null folder becomes an empty string, so the cached path object is never
                    // built from null and the lookup runs only once.
                    _dmsCopyPath = this.DirectoryPathObject(copyFolder == null ? string.Empty : copyFolder);
                }

                return _dmsCopyPath;
            }
        }
    }
}
