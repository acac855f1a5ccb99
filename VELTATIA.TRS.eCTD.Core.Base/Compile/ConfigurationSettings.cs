/*
 * Provides compile-job settings, mostly read from the job's options and from the regional or ICH
 * packages that match the job's region and DTD versions. It also builds a chain of lazily cached
 * locations: the destination root plus the source application name gives ApplicationPath, adding
 * the four-digit sequence gives SubmissionPath, and that path becomes a DMS directory whose parent
 * is the working application directory. The source application is opened on first use and wrapped
 * through an injected factory. ResetDmsWorkingSubmissionDirectory clears the path caches so they
 * are rebuilt, and Dispose releases the cached objects and the factories.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using System;
using System.Configuration;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using Unity;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.Compile.IConfigurationSettings;
using IServerMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IServerMefPackage;

namespace VELTATIA.TRS.eCTD.Core.Base.Compile
{
    public class ConfigurationSettings : VELTATIA.TRS.eCTD.Core.Base.ConfigurationSettings, IConfigurationSettings
    {

        #region Methods / Constructors and Initializers

        public ConfigurationSettings()
        { }

        public ConfigurationSettings(IContext context, VELTATIA.TRS.Job.Interface.IJob job) : base(context, job)
        { }

        #endregion

        #region Methods / Properties

        public virtual bool UpdateChecksum
        {
            get
            {
                return Job.Options.UpdateChecksum;
            }
        }

        /// <summary>
        /// Gets the application path of the working directory.
        /// </summary>
        public override IDirectoryPath ApplicationPath
        {
            get
            {
                try
                {
                    // The key is the runtime type name plus ".Destination", so a subclass would
                    // read a different key; if the setting is null or empty, the job's Destination
                    // option is used instead.
                    string submissionDestination = ConfigurationManager.AppSettings.Get(string.Format("{0}.Destination", this.GetType()));

                    if (submissionDestination.IsNullOrEmpty(true))
                    {
                        submissionDestination = Job.Options.Destination;
                    }

                    IDirectoryPath xmlSourcePath = CreateDmsDirectoryPath(submissionDestination);

                    IDirectoryPath applicationPath = xmlSourcePath.Combine(SourceApplicationName);

                    return applicationPath;
                }
                catch (Exception ex)
                {
                    // Any failure is logged and the property returns null rather than throwing.
                    log.Error("ApplicationPath property threw exception: ", ex);
                }

                return null;
            }
        }

        public virtual string SourceSubmissionName
        {
            get
            {
                // Pads the source sequence number to four digits, for example 7 becomes "0007" and
                // 123 becomes "0123".
                return this.Job.Options.SourceSequenceNumber.ToString("0000");
            }
        }

        public override IDirectory DmsWorkingApplicationDirectory
        {
            get
            {
                // The working application directory is the parent of the target submission
                // directory.
                return DmsWorkingSubmissionDirectory.Parent;
            }
        }

        public override IDirectory DmsWorkingSubmissionDirectory
        {
            get
            {
                return TargetSubmissionDirectory;
            }
        }

        public virtual IApplicationBase Application
        {
            get
            {
                // Opens the application by the source name for the configured user on first
                // access; a null result throws ApplicationNotFoundException instead of caching
                // null.
                if (_application == null)
                {
                    string name = SourceApplicationName;

                    IEctdApplication application = AgentService.OpenEctdApplication(name, User);

                    if (application == null)
                    {
                        throw new ApplicationNotFoundException(name);
                    }

                    _application = CreateCompileApplication(this, application);
                }

                return _application;
            }
            // Assigning replaces the cached application without disposing the previous one.
            set
            {
                _application = value;
            }
        }

        public override VELTATIA.TRS.Common.Region.Core.Base.Interface.IServerRegionDtd ServerRegion
        {
            get
            {
                //Region
                VELTATIA.TRS.Common.Core.Interface.ISubmission scrSubmission = (this.Application.Handle as VELTATIA.TRS.Common.Core.Logic.EctdApplication).GetGrantedSubmission(this.SourceSequence.ToInt32(), true);

                if (scrSubmission == null)
                {
                    throw new SubmissionNotFoundException(SourceApplicationName, SourceSequence);
                }

                // The submission's region type is only checked for being empty here; the package
                // lookup below uses the job's Region option instead.
                string strRegion = scrSubmission.RegionalNodeGroup.Template.Type.ToLower();

                if (string.IsNullOrEmpty(strRegion))
                {
                    throw new InvalidRegionException(strRegion);
                }
                IServerMefPackage mp = CreateAgentApplication().FindRegionMefPackage(this.Job.Options.Region, this.Job.Options.RegionalDtdVersion) as IServerMefPackage;
                // Returns null when no regional package matches the job's region and DTD version.
                return (mp != null ? mp.EctdRegionDtd : null);
            }
        }

        /// <summary>
        /// Gets the target submission directory.
        /// </summary>
        public virtual IDirectory TargetSubmissionDirectory
        {
            get
            {
                // Created once from SubmissionPath and reused until
                // ResetDmsWorkingSubmissionDirectory or Dispose.
                if (_targetSubmissionDirectory == null) _targetSubmissionDirectory = CreateDirectory().Create(this, SubmissionPath);

                return _targetSubmissionDirectory;
            }
        }

        public virtual IDirectoryPath SubmissionPath
        {
            get
            {
                // Combines ApplicationPath with the padded sequence name, for example
                // destination/AppName/0007.
                if (_submissionPath == null) _submissionPath = ApplicationPath.Combine(this.SourceSubmissionName);

                return _submissionPath;
            }
        }

        public virtual bool SkipCompileRegional
        {
            get
            {
                // Re-reads the job's SkipRegional option whenever _skipCompileRegionalCached is
                // false.
                if (!_skipCompileRegionalCached)
                {
                    _skipCompileRegional = Job.Options.SkipRegional;
                }

                return _skipCompileRegional;
            }
        }

        public bool ClearStfs
        {
            get
            {
                // Follows the job's ValidateElneren option.
                return Job.Options.ValidateElneren;
            }
        }

        private NullableBool _isSequenceNumberFirstElement = new NullableBool();

        public bool JPSequenceNumberIsFirstElement
        {
            get
            {
                // Computed once and kept in a NullableBool. A missing key makes the indexer return
                // null, so reading .Value throws and the catch stores true; any other failure also
                // gives true.
                if (!_isSequenceNumberFirstElement.HasValue)
                {
                    try
                    {
                        IServerMefPackage mp = CreateAgentApplication().FindRegionMefPackage(this.Job.Options.Region, this.Job.Options.RegionalDtdVersion) as IServerMefPackage;
                        if (mp != null)
                        {
                            string value = mp.Configuration.AppSettings.Settings["JP.SequenceNumber.IsFirstElement"].Value;
                            if (value != null) _isSequenceNumberFirstElement.Value = Convert.ToBoolean(value);
                            else _isSequenceNumberFirstElement.Value = true;
                        }
                    }
                    catch
                    {
                        _isSequenceNumberFirstElement.Value = true;
                    }
                }
                return _isSequenceNumberFirstElement.Value;
            }
        }

        private PDFVersion _compiledPDFVersion = null;

        public PDFVersion CompiledPDFVersion
        {
            get
            {
                if (_compiledPDFVersion == null)
                {
                    // Built from the concrete JobOptions type, so an options object of another
                    // type makes this cast throw.
                    _compiledPDFVersion = new PDFVersion((VELTATIA.TRS.Job.Logic.JobOptions)Job.Options);
                }
                return _compiledPDFVersion;
            }
        }

        public string JobOptionCompiledPDFVersion
        {
            get
            {
                return ((VELTATIA.TRS.Job.Logic.JobOptions)Job.Options).CompiledPDFVersion;
            }
        }

        private bool isCumulativeSubmission = false;

        public override bool IsCumulativeSubmission
        {
            get
            {
                // The getter looks up the regional package on every read. When the package exists,
                // the stored value is overwritten from its IsCumulativeSubmission setting, so a
                // value given to the setter is only returned when no package matches. A missing
                // key gives false, and text that is not a boolean makes Boolean.Parse throw.
                IServerMefPackage mp = CreateAgentApplication().FindRegionMefPackage(this.Job.Options.Region, this.Job.Options.RegionalDtdVersion) as IServerMefPackage;
                if (mp != null)
                {
                    string value = mp.Configuration.AppSettings.Settings["IsCumulativeSubmission"]?.Value;
                    this.isCumulativeSubmission = value != null ? Boolean.Parse(value) : false;
                }

                return this.isCumulativeSubmission;
            }
            set
            {
                this.isCumulativeSubmission = value;
            }
        }

        public override byte FolderGetMatchScore(IFolderObject folder, StringDictionary values)
        {            
            byte matchScore = 1;

            bool trimMetaDataValues = this.TrimMetadataValues;

            // Regional folders are scored by the regional package and all other folders by the ICH
            // package. Either package must resolve, since the result is dereferenced without a
            // null check.
            if (folder.Module == VELTATIA.TRS.Common.Data.Interface.Enums.Modules.Region)
            {
                IServerMefPackage rmp = CreateAgentApplication().FindRegionMefPackage(this.Job.Options.Region, this.Job.Options.RegionalDtdVersion) as IServerMefPackage;
                matchScore = rmp.EctdRegionDtd.AgentsMatchScore().MatchScore(Job.JobType, folder, values, trimMetaDataValues);
            }
            else
            {
                VELTATIA.TRS.Common.ICH.Package.Interface.IServerMefPackage imp = CreateAgentApplication().FindIchMefPackage(this.Job.Options.IchDtdVersion) as VELTATIA.TRS.Common.ICH.Package.Interface.IServerMefPackage;
                matchScore = imp.EctdIchDtd.AgentsMatchScore().MatchScore(Job.JobType, folder, values, trimMetaDataValues);
            }

            return matchScore;
        }

        public virtual bool SupportLanguage
        {
            get
            {
                return Job.Options.SupportLanguage;
            }
        }

        public virtual bool SendEmailNotification
        {
            get
            {
                return Job.Options.SendEmailNotification;
            }
        }
        #endregion

        #region Methods / Functions

        public override void Dispose()
        {
            // Clears the factories, disposes the cached application and directory objects, and
            // then lets the base class release its own state.
            CreateDmsDirectoryPath = null;
            CreateDirectory = null;
            CreateCompileApplication = null;
            _compiledPDFVersion = null;
            _application?.Dispose();
            _submissionPath?.Dispose();
            _targetSubmissionDirectory?.Dispose();

            base.Dispose();
        }

        public void ResetDmsWorkingSubmissionDirectory()
        {
            // Clears only the cached path and directory without disposing them, so the next access
            // rebuilds both from the current ApplicationPath and SourceSubmissionName.
            _targetSubmissionDirectory = null;
            _submissionPath = null;
        }

        #endregion

        #region Members / Properties / ICS

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Delegate method for creating an DMS directory path.
        /// </summary>
        [Dependency]
        public Func<string, IDirectoryPath> CreateDmsDirectoryPath { get; set; }

        /// <summary>
        /// Delegate method for creating an directory.
        /// </summary>
        [Dependency]
        public Func<IDirectory> CreateDirectory { get; set; }

        [Dependency]
        public Func<IConfigurationSettings, IEctdApplication, Application> CreateCompileApplication { get; set; }

        #endregion

        #region Members / Member Variables

        protected IApplicationBase _application = null;

        protected IDirectory _targetSubmissionDirectory = null;

        protected IDirectoryPath _submissionPath = null;

        protected bool _skipCompileRegionalCached = false;

        protected bool _skipCompileRegional = false;

        #endregion
    }
}
