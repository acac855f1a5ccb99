/*
 * Gathers the settings for one eCTD job behind a single object: options from the job, keys from
 * the application config file, and settings from the region's package configuration. Unity injects
 * factory delegates as properties. The lazy properties call these factories on first use and cache
 * the result in backing fields, so later reads reuse the same service or value. The protected
 * constructor binds the instance to a context and job and registers it as the context's current
 * settings. Initialize must run before Logger or ExceptionHandler is read, and Dispose drops every
 * injected factory and cached reference so that the job-backed getters can no longer be used.
 */
namespace VELTATIA.TRS.eCTD.Core.Base
{
	using VELTATIA.TRS.Common.Configuration.Base;
	using VELTATIA.TRS.Common.Configuration.Interface;
	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.Common.Data.Domain;
	using VELTATIA.TRS.Common.Data.Interface;
	using VELTATIA.TRS.Common.Data.Logic;
	using VELTATIA.TRS.Common.FirstDoc.Services;
	using VELTATIA.TRS.Common.ICH.Base.Interface;
	using VELTATIA.TRS.Common.Logging.Timer;
	using VELTATIA.TRS.Common.PDF.Interface;
	using VELTATIA.TRS.Common.Region.Core.Base.Interface;
	using VELTATIA.TRS.Common.Region.Core.Package.Interface;
	using VELTATIA.TRS.Common.Security.Base;
	using VELTATIA.TRS.Common.Security.Interface;
	using VELTATIA.TRS.eCTD.Agent.Interface;
	using VELTATIA.TRS.eCTD.Core.Interface.Dms;
	using VELTATIA.TRS.eCTD.Core.Base.Pdf;
	using VELTATIA.TRS.eCTD.Core.Interface;
	using VELTATIA.TRS.WCF.DMS.Domain;
	using VELTATIA.TRS.WCF.DMS.Repository.Interface;
	using Newtonsoft.Json;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Configuration;
	using System.IO;
	using System.Linq;
	using File = System.IO.File;
	using VELTATIA.TRS.Common.Utility.Helper;
	using global::Unity;
	using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

	public class ConfigurationSettings : IConfigurationSettings, IDisposable
	{
		/// <summary>
		/// Backing field for DirectoryService, filled from GetDirectoryService on first read.
		/// </summary>
		private IDirectory _directoryService;

		[Dependency]
		public System.Func<IFile> GetFileService { get; set; }

		[Dependency]
		public Func<string, IDirectoryPath> DirectoryPathObject { get; set; }

		[Dependency]
		public Func<IDirectory> GetDirectoryService { get; set; }

		protected IDirectory DirectoryService
		{
			get
			{
				// If GetDirectoryService was never injected, this returns null instead of
				// throwing, and it tries the factory again on the next read.
				if (_directoryService == null && GetDirectoryService != null)
				{
					_directoryService = GetDirectoryService();
				}
				return _directoryService;
			}
		}

		[Dependency]
		public System.Func<IAppendix32A> CreateAppendix32A { get; set; }

		/// <summary>
		/// Set only by the protected constructor. Most getters below dereference Job.Options, so
		/// they throw while this is null, for example on an instance built through the
		/// parameterless constructor or after Dispose.
		/// </summary>
		protected VELTATIA.TRS.Job.Interface.IJob _job = null;
		protected IEventLog _logger = null;
		protected IExceptionHandler _exceptionHandler = null;

		private readonly VELTATIA.TRS.eCTD.Core.Interface.IContext _context = null;

		/// <summary>
		/// Non-null only when the protected constructor ran. IsNew32ATemplate uses it to tell a
		/// bound instance from a bare one.
		/// </summary>
		private ConfigurationSettings _instance = null;
		private NullableBool _productSubstanceCompossible = new NullableBool();

		/// <summary>
		/// Cache for PDF documents, keyed by the caller. The instance creates it once and never
		/// replaces or clears it.
		/// </summary>
		public Hashtable CachedPdfDocuments { get; } = new Hashtable();

		private IDirectoryPath _dmsCopyPath = null;

		protected IUser _user = null;
		[Dependency]
		public System.Func<IAgentServices> GetAgentService { get; set; }

		protected IAgentServices AgentService
		{
			get
			{
				if (_agentService == null && GetAgentService != null)
				{
					_agentService = GetAgentService();
				}
				return _agentService;
			}
		}

		[Dependency]
		public System.Func<IUser> GetTrsUserService { get; set; }

		protected IUser TrsUserService
		{
			get
			{
				if (_trsUserService == null && GetTrsUserService != null)
				{
					_trsUserService = GetTrsUserService();
				}
				return _trsUserService;
			}
		}

		/// <summary>
		/// Value and "already read" flag pair. The value is copied from the job once, and later
		/// changes to the job options are not seen.
		/// </summary>
		protected bool _forceCopyLinks = false;
		protected bool _forceCopyLinksCached = false;
		[Dependency]
		public System.Func<IAgentApplication> CreateAgentApplication { get; set; }

		private IAgentServices _agentService;

		protected ISubmissionStatus _submissionStatus = null;
		[Dependency]
		public System.Func<IConfig> CreateConfig { get; set; }

		protected bool _skipValidationForFinalizedCached = false;
		
		/// <summary>
		/// The starting true is only a placeholder. SkipValidationForFinalized overwrites it from
		/// the job before its first read.
		/// </summary>
		protected bool _skipValidationForFinalized = true;
		protected bool _skipValidationForPDFACached = false;
		protected bool _skipValidationForPDFA = false;
		protected bool _incrementalCompilationCached = false;
		protected bool _incrementalCompilation = false;
		private IUser _trsUserService;

		private static readonly log4net.ILog Log =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		protected WCF.DMS.Domain.DocumentType _targetDocumentType = null;

		protected WCF.DMS.Domain.DocumentType _sourceDocumentType = null;

		[Dependency]
		public System.Func<ISchemas> CreateSchemasFunc { get; set; }

		[Dependency]
		public System.Func<ISubmissionStatus> CreateSubmissionStatus { get; set; }

		[Dependency]
		public Func<IConfigurationSettings, IEventLog> CreateEventLog { get; set; }

		[Dependency]
		public Func<IEventLog, IExceptionHandler> CreateExceptionHandler { get; set; }
		
		private WCF.DMS.Domain.Label[] labels = null;

		protected NullableBool _allowAmpersandInDosageAttributes = new NullableBool();
		protected NullableBool _trimMetadataValues = new NullableBool();

		private Version _defaultPDFVersion = null;

		public virtual bool IsCumulativeSubmission { get; set; } = false;
		public IEnumerable<ISpecialFolderDefinition> SpecialFolderDefinitions { get; set; } = new List<ISpecialFolderDefinition>();

		protected bool _isNotOpen = false;
		
	    protected bool _isCompileHtmlFile = false;
	    private string _xmlSchemaNamespace = "";
	    private string _xmlSchemaLocation = "";
	    protected Dictionary<string, string> _languageCodes = new Dictionary<string, string>();
	    protected bool _isIgnoreOpenApp = false;
	    protected string _r022IndexName = "";
	    protected bool _isCompileWarningsXmlFile = false;
	    /// <summary>
	    /// Fallback hash list that ChecksumHashTypes returns when no region package setting
	    /// supplies one.
	    /// </summary>
	    protected string[] _checksumHashTypes = new[] { "MD5", "SHA-1" };
	    private bool _isSkipUpdateStatus = false;

	    [InjectionConstructor]
		public ConfigurationSettings()
		{
			_productSubstanceCompossible = new NullableBool();
		}

		[Dependency]
		public System.Func<string, DocumentType, WCF.DMS.Domain.Label[], IFilePath> CreateFilePathWith3Params { get; set; }

		/// <summary>
		/// Registers this instance as the context's current settings while the object is still
		/// being built. A null context throws here.
		/// </summary>
		protected ConfigurationSettings(IContext context, VELTATIA.TRS.Job.Interface.IJob job)
		{
			_context = context;
			context.CurrentSettings = this;
			_job = job;
			_instance = this;
		}

		/// <summary>
		/// Unity calls this after it injects the properties, so CreateEventLog and
		/// CreateExceptionHandler must already be set. The logger gets this settings object, and
		/// the exception handler is built on top of that logger.
		/// </summary>
		[InjectionMethod]
		public void Initialize()
		{
			_logger = CreateEventLog(this);
			this.ExceptionHandler = CreateExceptionHandler(_logger);
		}

		/// <summary>
		/// Clears references only. The cached flags, NullableBool values and strings stay as they
		/// were, so a value that was read before Dispose is still returned when it needs no job or
		/// factory.
		/// </summary>
		public virtual void Dispose()
		{
			GetFileService = null;
			DirectoryPathObject = null;
			GetDirectoryService = null;
			CreateAppendix32A = null;
			CreateFilePathWith3Params = null;
			GetAgentService = null;
			GetTrsUserService = null;
			CreateAgentApplication = null;
			CreateConfig = null;
			CreateSchemasFunc = null;
			CreateSubmissionStatus = null;
			CreateEventLog = null;
			CreateExceptionHandler = null;
			IchDtdVersion = null;
			RegionalDtdVersion = null;
			ElnerenDtdVersion = null;
			_agentService = null;
			_dmsCopyPath = null;
			_directoryService = null;
			_job = null;
			_submissionStatus = null;
			_trsUserService = null;
			_user = null;
			_instance = null;
		}

		#region IConfigurationSettings Members

		public IExceptionHandler ExceptionHandler
		{
			get { return _exceptionHandler; }
			set { _exceptionHandler = value; }
		}

		public bool IsNew32ATemplate
		{
			get
			{
				// The template check runs through a new Appendix 3.2.A object at most once per
				// instance. An unbound instance answers false without caching, so it will ask
				// again once a value can be computed.
				if (!_productSubstanceCompossible.HasValue)
				{
					if (_instance == null)
						return false;

					_productSubstanceCompossible.Value = CreateAppendix32A().IsNew32ATemplate();
				}

				return _productSubstanceCompossible.Value;
			}
		}

		public virtual string CopyFolder
		{
			get
			{
				string value = this.Job.Options.CopyFolder;
				return value;
			}
		}

		public virtual IDirectoryPath DmsCopyPath
		{
			get
			{

				// Resolved once. First the named "Copy Folder" config entry for CopyFolder is
				// tried, then the "Copy Directory" app setting. A null or empty result throws, and
				// the path stays uncached, so the next read tries again.
				if (_dmsCopyPath == null)
				{
					string path = null;
					IConfig config = CreateConfig();
					if (config.ConfigExists("Copy Folder", CopyFolder))
					{
						IConfig copyFolderConfig = config.GetConfig("Copy Folder", CopyFolder);
						path = copyFolderConfig.StringValue;
					}
					else
						path = ConfigurationManager.AppSettings["Copy Directory"];
					if (path == null || path == string.Empty)
						throw new Exception("CopyFolder is invalid.");
					_dmsCopyPath = DirectoryPathObject(path);
				}

				return _dmsCopyPath;
			}
		}

		public virtual ISequenceNumber SourceSequence
		{
			get
			{
				// int.MaxValue marks an unset sequence and yields null. Any other value is
				// zero-padded to four digits, for example 7 becomes "0007" and 12 becomes "0012".
				int data = this.Job.Options.SourceSequenceNumber;
				if (data == int.MaxValue)
					return null;
				else
					return new SequenceNumber(data.ToString("0000"));
			}
		}

		public virtual ISequenceNumber TargetSequence
		{
			get
			{
				int data = this.Job.Options.DestinationSequenceNumber;
				if (data == int.MaxValue)
					return null;
				else
					return new SequenceNumber(data.ToString("0000"));
			}
		}

		public virtual VELTATIA.TRS.Common.Configuration.Interface.ICredential DmsCredential
		{
			get
			{
				string userName = this.Job.Options.DmsUserName;
				string password = this.Job.Options.DmsPassword;
				// If the job gives no user name, both user name and password come from the app
				// settings, even when the job did give a password.
				if (userName == null || userName.Length == 0)
				{
					userName = System.Configuration.ConfigurationManager.AppSettings[VELTATIA.TRS.Job.Interface.Enums.Names.DMSUserName.ToString()];
					password = System.Configuration.ConfigurationManager.AppSettings[VELTATIA.TRS.Job.Interface.Enums.Names.DMSPassword.ToString()];
				}
				// Null is returned only when no user name is found anywhere. An empty app setting
				// still yields a credential with an empty name.
				if (userName == null)
					return null;
				ICredential userCredential = new global::VELTATIA.TRS.Common.Configuration.Base.Credential();
				userCredential.UserName = userName;
				// The password is passed on unchanged, as the encrypted form.
				userCredential.EncryptedPassword = password;
				return userCredential;
			}
		}

		public virtual string SourceApplicationName
		{
			get { return this.Job.Options.SourceApplicationName; }
		}

		public virtual string TargetApplicationName
		{
			get { return this.Job.Options.DestinationApplicationName; }
		}

		public virtual string Description
		{
			get { return this.Job.Options.Description; }
		}

		public virtual IUser User
		{
			get
			{
				// The lookup runs only on the first read. TrsUserService must really be a TrsUser,
				// or the cast throws. The user found is also handed to a new login service, so
				// later login calls run as this job's user.
				if (_user == null)
				{
					_user = ((TrsUser)TrsUserService).GetUser(this.Job.UserName, false);
					var loginService = GetLoginService();
					loginService.User = _user;
				}
				return _user;
			}
		}

		public virtual VELTATIA.TRS.Job.Interface.IJob Job
		{
			get { return _job; }
		}

		public virtual string TemplateDir
		{
			get { return System.Configuration.ConfigurationManager.AppSettings.Get("TemplateDir"); }
		}

		public virtual bool LinkAuditor
		{
			// Convert.ToBoolean gives false when the key is missing, and throws FormatException
			// for text other than true or false.
			get { return Convert.ToBoolean(ConfigurationManager.AppSettings["LinkValidator"]); }
		}

		public virtual bool CloneLinks
		{
			get
			{
				return this.Job.Options.CreateLinks;
			}
		}

		public virtual bool ForceCopyLinks
		{
			get
			{
				if (!_forceCopyLinksCached)
				{
					_forceCopyLinks = Job.Options.ForceCopyLinks;
					_forceCopyLinksCached = true;
				}
				return _forceCopyLinks;
			}
		}

		public virtual IEventLog Logger
		{
			get { return _logger; }
		}

		public virtual ISubmissionStatus SubmissionStatus
		{
			get
			{
				if (_submissionStatus == null)
				{
					_submissionStatus = CreateSubmissionStatus();
				}
				return _submissionStatus;
			}
		}

		/// <summary>
		/// Always false here. A subclass must override it to make the final status get set.
		/// </summary>
		public virtual bool SetFinalStatus {
			get { return false; }
		}

		/// <summary>
		/// Get-only with no assignment here, so it stays null unless a subclass overrides it.
		/// ApplicationPath depends on that.
		/// </summary>
		public virtual IDirectory DmsWorkingSubmissionDirectory
		{
			get;
		}

		public virtual IDirectory DmsWorkingApplicationDirectory
		{
			get;
		}

		public virtual IServerRegionDtd ServerRegion
		{
			get;
		}

		public virtual bool CopyFile
		{
			get
			{
				// The job option wins whenever it is present, even if it is false. Only when it is
				// absent does the app setting apply.
				if (this.Job.Options.Exists(VELTATIA.TRS.Job.Interface.Enums.Names.CopyFile))
					return this.Job.Options.CopyFile;
				else
				{
					string data = System.Configuration.ConfigurationManager.AppSettings[VELTATIA.TRS.Job.Interface.Enums.Names.CopyFile.ToString()];
					// A missing or empty setting means copy. Any other text goes to bool.Parse,
					// which throws on values other than true or false.
					if (data == null || data.Length == 0)
						return true;
					else
						return bool.Parse(data);
				}
			}
		}

		public virtual bool NodeExtension
		{
			get { return this.Job.Options.NodeExtension; }
		}

		public virtual bool NodeExtensionRequired
		{
			get { return this.Job.Options.NodeExtensionRequired; }
		}

		public virtual bool IncludeComment
		{
			get { return this.Job.Options.RetainComments; }
		}

		/// <summary>
		/// How well a folder matches metadata values. Every folder matches with score 1 here; the
		/// clone, compile and import settings score through the DTD packages.
		/// </summary>
		public virtual byte FolderGetMatchScore(VELTATIA.TRS.Common.Core.Interface.IFolderObject folder, System.Collections.Specialized.StringDictionary values)
		{
			return 1;
		}

		public virtual bool SkipValidationForFinalized
		{
			get
			{
				if (!_skipValidationForFinalizedCached)
				{
					_skipValidationForFinalized = Job.Options.SkipValidationForFinalized;
					_skipValidationForFinalizedCached = true;
				}
				return _skipValidationForFinalized;
			}
		}

		public virtual bool SkipValidationForPDFA
		{
			get
			{
				if (!_skipValidationForPDFACached)
				{
					_skipValidationForPDFA = Job.Options.SkipValidationForPDFA;
					_skipValidationForPDFACached = true;
				}
				return _skipValidationForPDFA;
			}
		}

		public virtual bool IncrementalCompilation
		{
			get
			{
				if (!_incrementalCompilationCached)
				{
					_incrementalCompilation = Job.Options.IncrementalCompilation;
					_incrementalCompilationCached = true;
				}

				return _incrementalCompilation;
			}
		}

		/// <summary>
		/// New getter: try load application from dms
		/// </summary>
		public virtual IDirectoryPath ApplicationPath
		{
			get
			{
				// Any exception from the working application directory is logged and turned into a
				// null path, so callers only need to handle null.
				try
				{
					var dms = DmsWorkingApplicationDirectory;

					if (dms == null)
						return null;

					return dms.Path;
				}
				catch (Exception ex)
				{
					Log.Error("ApplicationPath property threw exception: ", ex);
				}

				return null;
			}
		}

		public virtual VELTATIA.TRS.WCF.DMS.Domain.DocumentType TargetDocumentType
		{
			get
			{
				// Built once from the job's type name. The setter can replace the cached object at
				// any time, while SourceDocumentType has no setter.
				if (_targetDocumentType == null)
				{
					_targetDocumentType = new VELTATIA.TRS.WCF.DMS.Domain.DocumentType(this.Job.Options.TargetDocumentType);
				}
				return _targetDocumentType;
			}
			set { _targetDocumentType = value; }
		}

		public virtual NextVersion TargetVersion
		{
			get
			{
				return this.Job.Options.TargetVersion;
			}
		}

		public virtual VELTATIA.TRS.WCF.DMS.Domain.DocumentType SourceDocumentType
		{
			get
			{
				if (_sourceDocumentType == null)
				{
					_sourceDocumentType = new VELTATIA.TRS.WCF.DMS.Domain.DocumentType(this.Job.Options.SourceDocumentType);
				}
				return _sourceDocumentType;
			}
		}

		public virtual WCF.DMS.Domain.Label[] SourceLabels
		{
			get
			{
				// The job's source version text is parsed into labels on the first read, and that
				// array is reused afterwards.
				if (labels == null)
				{
					VELTATIA.TRS.Common.Core.Logic.Helper.LabelHelper helper = new VELTATIA.TRS.Common.Core.Logic.Helper.LabelHelper();
					labels = helper.Parse(this.Job.Options.SourceVersion);
				}
				return labels;
			}
		}

		public virtual bool ImportAttributes
		{
			get { return this.Job.Options.ImportAttributes; }
		}

		public virtual string ApplicationPrefix
		{
			get { return this.Job.Options.ApplicationPrefix; }
		}

		public virtual VELTATIA.TRS.eCTD.Core.Interface.IContext Context
		{
			get { return _context; }
		}

		public virtual bool AllowAmpersandInDosageAttributes
		{
			get
			{
				// Read from the app settings once. A missing key caches false, and text other than
				// true or false throws and leaves the value uncached.
				if (!_allowAmpersandInDosageAttributes.HasValue)
				{
					_allowAmpersandInDosageAttributes.Value = Convert.ToBoolean(ConfigurationManager.AppSettings["AllowAmpersandInDosageAttributes"]);
				}

				return _allowAmpersandInDosageAttributes.Value;
			}
		}

		public virtual bool TrimMetadataValues
		{
			get
			{
				if (!_trimMetadataValues.HasValue)
				{
					_trimMetadataValues.Value = Convert.ToBoolean(ConfigurationManager.AppSettings["TrimMetadataValues"]);
				}

				return _trimMetadataValues.Value;
			}
		}

		public virtual bool SPLProcessLogToDB
		{
			get
			{
				// If the setting is missing this returns false, because Convert.ToBoolean treats
				// null as false. Only text that fails to parse is logged and falls back to true,
				// and it is parsed again on every read.
				var result = true;
				try
				{
					result = Convert.ToBoolean(ConfigurationManager.AppSettings["SPLProcessLogToDB"]);
				}
				catch (Exception ex)
				{
					Log.Error("SPLProcessLogToDB eating exception: ", ex);
				}

				return result;
			}
		}

		public Version DefaultPDFVersion
		{
			get
			{
				if (_defaultPDFVersion == null)
					_defaultPDFVersion = GetDefaultPDFVersion();

				return _defaultPDFVersion;
			}
		}

		private Version GetDefaultPDFVersion()
		{
			// The default is version 1.4. Each part can be overridden by a key made of the full
			// type name of Pdf.Document plus ".Major" or ".Minor", for example a Minor of "7"
			// gives 1.7. Text that is not an integer is ignored.
			var major = 1;
			var majorOverrider = ConfigurationManager.AppSettings[$"{typeof(Pdf.Document)}.Major"];
			if (!string.IsNullOrEmpty(majorOverrider))
			{
				var intMajor = 0;
				if (int.TryParse(majorOverrider, out intMajor))
					major = intMajor;
			}

			var minor = 4; // !IMPORTANT
			var minorOverrider = ConfigurationManager.AppSettings[$"{typeof(Pdf.Document)}.Minor"];
			if (!string.IsNullOrEmpty(minorOverrider))
			{
				var intMinor = 0;
				if (int.TryParse(minorOverrider, out intMinor))
					minor = intMinor;
			}

			return new Version(major, minor);
		}

		public virtual System.Collections.IEnumerable Except(System.Collections.ICollection first, System.Collections.IEnumerable second)
		{
			// ArrayList.Remove removes only the first equal item and skips items it cannot find.
			// So first [a, a, b] minus second [a, c] gives [a, b].
			ArrayList ret = new ArrayList(first);
			foreach (var item in second)
				ret.Remove(item);
			return ret;
		}

		public virtual string IchDtdVersion
		{
			get;
			set;
		}

		public virtual string RegionalName { get; set; }

		public virtual string RegionalDtdVersion
		{
			get;
			set;
		}

		public virtual string ElnerenDtdVersion
		{
			get;
			set;
		}

		public string ElnerenVersionSupported { get; set; }
		public string ElnerenSchemaSupported { get; set; }
		public virtual System.Configuration.Configuration ElnerenConfiguration
		{
			get;
			set;
		}

		public string IndexXmlPath
		{
			get
			{
				return this.Job.Options.IndexXml;
			}
		}

		public string RegionalXmlPath { get; set; }

		public bool IsNotOpen
		{
			get { return _isNotOpen; }
			set { _isNotOpen = value; }
		}

		public virtual bool IsCompileHtmlFile
		{
			get { return _isCompileHtmlFile; }
			set { _isCompileHtmlFile = value; }
		}

		public virtual string XmlSchemaNamespace
		{
			get
			{
				// The region package is looked up again on every read. When it is found, its
				// setting replaces whatever the setter stored, and a missing key becomes "". The
				// stored value is returned only when no package matches the job's region and DTD
				// version.
				var regionMefPackage = CreateAgentApplication().FindRegionMefPackage(Job.Options.Region, Job.Options.RegionalDtdVersion) as IServerMefPackage;
				if (regionMefPackage != null)
				{
					string value = regionMefPackage.Configuration.AppSettings.Settings["XmlSchemaNamespace"]?.Value;
					_xmlSchemaNamespace = string.IsNullOrEmpty(value) ? "" : value;
				}
				return _xmlSchemaNamespace;
			}
			set { _xmlSchemaNamespace = value; }
		}

		public virtual string XmlSchemaLocation
		{
			get
			{
				// Works like XmlSchemaNamespace. A found package always overwrites the stored
				// location, using "" when the key is absent.
				var regionMefPackage = CreateAgentApplication().FindRegionMefPackage(Job.Options.Region, Job.Options.RegionalDtdVersion) as IServerMefPackage;
				if (regionMefPackage != null)
				{
					string value = regionMefPackage.Configuration.AppSettings.Settings["XmlSchemaLocation"]?.Value;
					_xmlSchemaLocation = string.IsNullOrEmpty(value) ? "" : value;
				}
				return _xmlSchemaLocation;
			}
			set { _xmlSchemaLocation = value; }
		}

		public virtual Dictionary<string, string> LanguageCodes
		{
			get { return _languageCodes; }
			set { _languageCodes = value; }
		}

		public bool IsIgnoreOpenApp
		{
			get { return _isIgnoreOpenApp; }
			set { _isIgnoreOpenApp = value; }
		}

		public virtual string R022IndexName
		{
			get
			{
				var regionMefPackage = CreateAgentApplication().FindRegionMefPackage(Job.Options.Region, Job.Options.RegionalDtdVersion) as IServerMefPackage;

				if (regionMefPackage != null)
				{
					// Unlike the two getters above, this one tolerates a package with no
					// configuration or app settings section, and stores "" in that case.
					string value = regionMefPackage.Configuration?.AppSettings?.Settings["R022IndexName"]?.Value;

					_r022IndexName = string.IsNullOrEmpty(value) ? "" : value;
				}

				return _r022IndexName;
			}
			set { _r022IndexName = value; }
		}

		public virtual bool IsCompileWarningsXmlFile
		{
			get { return _isCompileWarningsXmlFile; }
			set { _isCompileWarningsXmlFile = value; }
		}

		public virtual string[] ChecksumHashTypes
		{
			get
			{
				// A non-empty package setting is split on semicolons, so "MD5;SHA-256" becomes two
				// entries. An empty or missing one keeps the current list, which is the default or
				// the last value set.
				var regionMefPackage = CreateAgentApplication().FindRegionMefPackage(Job.Options.Region, Job.Options.RegionalDtdVersion) as IServerMefPackage;

				if (regionMefPackage != null)
				{
					string value = regionMefPackage.Configuration?.AppSettings?.Settings["ChecksumHashTypes"]?.Value;

					_checksumHashTypes = string.IsNullOrEmpty(value) ? _checksumHashTypes : value.Split(';');
				}

				return _checksumHashTypes;
			}
			set { _checksumHashTypes = value; }
		}

		public bool IsSkipUpdateStatus
		{
			get { return _isSkipUpdateStatus; }
			set { _isSkipUpdateStatus = value; }
		}

		/// <summary>
		/// The User getter calls this once, on its first read, to push the looked-up user into a
		/// login service.
		/// </summary>
		[Dependency]
		public System.Func<ILoginService> GetLoginService { get; set; }

		[Dependency]
		public System.Func<IServiceHelper> GetServiceHelper { get; set; }

		#endregion
	}
}
