/*
 * Backs the automated submission-building feature: it checks DMS paths and tracking folders, finds
 * default template files from configuration, and turns a client AutoJobQueue request into an
 * IAutoXPJobOptions that it stores as a job queue record. GetJobOptions fills the options in a
 * fixed order: region and DTD values first, then compilation, validation, publication, publishing
 * and cluster settings. Each optional JSON file is read from DMS through ReadJsonContent and
 * deserialized by LoadJsonDocument. CreateAutoBuildJob then writes the job and an audit entry, and
 * ToggleAutomation365Status flips Automation365 jobs between two statuses. Services come from
 * Unity-injected factory delegates, a few cached on first use; the remaining methods answer
 * licence, privilege, profile and configuration queries for the same feature.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Models.Validation;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Constants;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Main.Base;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.Job.Logic.Clustering;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using Path = VELTATIA.TRS.Common.Win.IO.Path;
using ValidationEngine = VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using LogManager = log4net.LogManager;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Automation
{
  /// <summary>
  /// GetJobOptions is the member that chains the protected and private helpers. Methods that read
  /// ServiceHelper.LoginService.User without a null check, such as CreateAutoBuildJob, need a
  /// logged-in user.
  /// </summary>
  public class AutoBuildingSubmissionLogic : BaseLogic
  {
    /// <summary>
    /// Logger keyed to the declaring class, so errors from ValidatePath, ValidateFolderLocation and
    /// IsFeatureSupported share one category.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Property key under which the per-notification-type email alert switches are stored;
    /// SetValidationOptions reads it to decide SendEmailNotification.
    /// </summary>
    private const string SendEmailSettingsKey = "SendEmailNotification.Settings";
    /// <summary>
    /// Caches filled by the lazy properties below on first access; each stays null while its
    /// factory delegate is null.
    /// </summary>
    private IObjectGenerator _objectGenerator;
    private IPublication _publicationTemplate;
    private ILoginService _loginService;

    [Dependency]
    public Func<DmsBusiness> DmsBusiness { get; set; }

    [Dependency]
    public Func<VELTATIA.TRS.Job.Logic.JobQueue> CreateJobQueue { get; set; }

    [Dependency]
    public Func<IJob> CreateJobFunc { get; set; }

    [Dependency]
    public Func<IAutoXPJobOptions> CreateJobOptions { get; set; }

    [Dependency]
    public Func<ClusterSelectionPresenter> CreateClusterSelectionPresenter { get; set; }

    [Dependency]
    public Lazy<ITrsApplication> GetTrsApplication { get; set; }

    [Dependency]
    public Func<ValidationEngine.IProfile> ProfileService { get; set; }

    [Dependency]
    public Func<IPropertyService> GetPropertyService { get; set; }

    [Dependency]
    public Func<IObjectGenerator> CreateObjectGenerator { get; set; }

    [Dependency]
    public Func<ICategory> CreateCategory { get; set; }

    [Dependency]
    public Func<IProduct> CreateProduct { get; set; }

    [Dependency]
    public Func<IPublicationType> CreatePublicationType { get; set; }

    [Dependency]
    public Func<IPublication> GetPublicationService { get; set; }

    /// <summary>
    /// Creates the publication service once and reuses it, so ConvertPublicationOptionsFromNameToID
    /// does not create a new instance per call; returns null if no factory was injected.
    /// </summary>
    protected IPublication PublicationService
    {
      get
      {
        if (this._publicationTemplate == null && this.GetPublicationService != null)
          this._publicationTemplate = this.GetPublicationService();
        return this._publicationTemplate;
      }
    }

    /// <summary>
    /// Same create-once pattern; GetMaxFileSize reads region configuration through it.
    /// </summary>
    public IObjectGenerator ObjectGeneratorInstance
    {
      get
      {
        if (this._objectGenerator == null && this.CreateObjectGenerator != null)
          this._objectGenerator = this.CreateObjectGenerator();
        return this._objectGenerator;
      }
    }

    [Dependency]
    public Func<FrameworkCommon> GetFrameworkCommonLogic { get; set; }

    [Dependency]
    public Func<TortenexQuery> GetTortenexQuery { get; set; }

    [Dependency]
    public Func<CompileJobViewModel> CreateCompileJobViewModel { get; set; }

    [Dependency("eCTDXPress")]
    public Func<ILicenseService> LicenseService { get; set; }

    /// <summary>
    /// Directory of the assembly that holds the runtime type (a subclass's assembly if subclassed);
    /// GetDefaultFilePath uses it as the base for relative template folders.
    /// </summary>
    private string RootTemplatePath
    {
      get
      {
        return Path.GetDirectoryName(this.GetType().Assembly.Location);
      }
    }

    [Dependency]
    protected Func<ILoginService> LoginServiceFunc { get; set; }

    /// <summary>
    /// Create-once wrapper over LoginServiceFunc; IsFeatureSupported reads the user through it,
    /// while the other methods use ServiceHelper.LoginService.
    /// </summary>
    public ILoginService LoginService
    {
      get
      {
        if (this._loginService == null && this.LoginServiceFunc != null)
          this._loginService = this.LoginServiceFunc();
        return this._loginService;
      }
    }

    /// <summary>
    /// Factories for custom statuses and configuration, used only by ValidateSubmissionStatus.
    /// </summary>
    [Dependency] public Func<ICustomStatus> _customStatusFunc { get; set; }
    [Dependency] public Func<Microsoft.Extensions.Configuration.IConfiguration> _getConfiguration { get; set; }

    /// <summary>
    /// Returns a message key in Key, empty when the path is valid, and a null Value array. The Task
    /// is already completed when returned. For a folder that is missing and whose rooted path
    /// cannot be converted, the later CannotFindSpecificedFolder key replaces InvalidFolderPath.
    /// </summary>
    public async Task<KeyValuePair<string, string[]>> ValidatePath(bool isFolder, string fullPath)
    {
      string str = string.Empty;
      try
      {
        if (isFolder)
        {
          DmsFolder folder = this.DmsBusiness().GetFolder(fullPath);
          if (folder == null)
            str = "NewAutoBuildJob.InvalidFolderPath";
          try
          {
            // The converted network path is not kept; the call only tests whether a rooted path
            // can be mapped. It runs even when the DMS folder was not found.
            if (System.IO.Path.IsPathRooted(fullPath))
              new VELTATIA.TRS.Common.Win.Base.FileSystemUtil().ConvertToNetworkPath(fullPath);
          }
          catch
          {
            str = "NewAutoBuildJob.CannotFindSpecificedFolder";
          }
        }

        else
        {
          DmsFile file = this.DmsBusiness().GetFile(fullPath);
          if (file == null)
            str = "NewAutoBuildJob.InvalidFilePath";
        }

      }
      catch (Exception ex)
      {
        // Any failure from the DMS lookup becomes the generic invalid-path key for the chosen
        // kind, so callers never see the exception.
        if (AutoBuildingSubmissionLogic.Log.IsErrorEnabled)
          AutoBuildingSubmissionLogic.Log.Error("ValidatePath throws exception", ex);
        str = isFolder ? "NewAutoBuildJob.InvalidFolderPath" : "NewAutoBuildJob.InvalidFilePath";
      }
      return await Task.FromResult<KeyValuePair<string, string[]>>(new KeyValuePair<string, string[]>(str, null));
    }

    // Verifies that the folder path exists and (optionally) that a file whose
    // name ends with <trackingFileName> and has an .xls* extension can be found in it or below it.
    public Task<Plugin.Models.FolderValidationResult> ValidateFolderLocation(string fullPath, string trackingFileName)
    {
      Plugin.Models.FolderValidationResult result = new Plugin.Models.FolderValidationResult();

      DmsFolder folder;
      // A lookup failure and a missing folder give the same error key, and both return before any
      // tracking-file search.
      try
      {
        folder = this.DmsBusiness().GetFolder(fullPath);
      }
      catch (Exception ex)
      {
        if (Log.IsErrorEnabled)
          Log.Error("ValidateFolderLocation threw an exception for path '" + fullPath + "'.", ex);
        result.AddError("NewAutoBuildJob.InvalidFolderPath");
        return Task.FromResult(result);
      }

      if (folder == null)
      {
        result.AddError("NewAutoBuildJob.InvalidFolderPath");
        return Task.FromResult(result);
      }

      // Without a tracking file name no search is done and JsonFilePaths is not assigned.
      if (!string.IsNullOrEmpty(trackingFileName))
      {
        // One repository serves both the recursive search and the JSON listing, and it is disposed
        // when both are done.
        using (IDmsMetaRepository repo = ServiceHelper.GetDmsMetaRepository())
        {
          DmsFolder resolved = FindTrackingFileFolder(folder, trackingFileName, repo);
          // A null result means no matching .xls* file anywhere under the folder. Otherwise JSON
          // files are taken only from the folder that directly holds the tracking file, not from
          // its subfolders. The .json test ignores case, so .JSON files count too.
          if (resolved == null)
            result.AddError("NewAutoBuildJob.InvalidTrackingFile");
          else
            result.JsonFilePaths = repo.FolderGetChildren(resolved)
              .OfType<DmsFile>()
              .Where(f => System.IO.Path.GetExtension(f.FullPath)?.Equals(".json", StringComparison.OrdinalIgnoreCase) ?? false)
              .Select(f => f.FullPath)
              .ToArray();
        }
      }

      return Task.FromResult(result);
    }

    // Returns the folder that directly contains a tracking file ending with <trackingFileName>,
    // searching startFolder first and then its child folders recursively. Returns null if
    // no tracking file is found.
    private DmsFolder FindTrackingFileFolder(DmsFolder startFolder, string trackingFileName, IDmsMetaRepository repo)
    {
      // Searches depth-first. Files of the current folder are checked before any subfolder, and
      // subfolders are visited in the order the repository returns them. The first match wins even
      // if deeper folders hold other tracking files.
      IList<DmsObject> children = repo.FolderGetChildren(startFolder);
      foreach (DmsFile file in children.OfType<DmsFile>())
      {
        string fileName = System.IO.Path.GetFileNameWithoutExtension(file.FullPath);
        string extension = System.IO.Path.GetExtension(file.FullPath);
        // EndsWith and StartsWith here are culture-sensitive and case-sensitive. For the name
        // "Tracker", "EU_Tracker.xlsx" and "Tracker.xlsm" match, while "Tracker.XLSX" and
        // "Tracker.csv" do not.
        if (!string.IsNullOrEmpty(fileName) && fileName.EndsWith(trackingFileName) &&
            !string.IsNullOrEmpty(extension) && extension.StartsWith(".xls"))
          return startFolder;
      }

      foreach (DmsFolder child in children.OfType<DmsFolder>())
      {
        DmsFolder child2 = FindTrackingFileFolder(child, trackingFileName, repo);
        if (child2 != null)
          return child2;
      }

      return null;
    }

    // Checks if a tracking file with the specified name exists in the given path
    private bool CheckValidTrackingFile(DmsFolder dmsFolder, string trackingFileName, IDmsMetaRepository repo)
    {
      //check tracking file direct folder
      bool isValidTrackingFile = false;
      // Same depth-first order and name test as FindTrackingFileFolder, but it answers only
      // whether a match exists, not where it is.
      var items = repo.FolderGetChildren(dmsFolder);

      foreach (var file in items.Where(x => x is DmsFile).Cast<DmsFile>())
      {
        var fileName = System.IO.Path.GetFileNameWithoutExtension(file.FullPath);
        var extension = System.IO.Path.GetExtension(file.FullPath);
        if (!string.IsNullOrEmpty(fileName) && fileName.EndsWith(trackingFileName) && !string.IsNullOrEmpty(extension) && extension.StartsWith(".xls"))
        {
          isValidTrackingFile = true;
          break;
        }
      }

      if (isValidTrackingFile)
        return true;

      // Stops at the first subfolder whose subtree holds a match; with no subfolders, the false
      // from the direct check is returned.
      foreach (var f1 in items.Where(x => x is DmsFolder).Cast<DmsFolder>())
      {
        //check tracking file subfolder (more than one level on Multiple model)
        isValidTrackingFile = this.CheckValidTrackingFile(f1, trackingFileName, repo);
        if (isValidTrackingFile)
          break;
      }

      return isValidTrackingFile;
    }

    /// <summary>
    /// Builds assembly folder, CommonFilesPath, AutomationCommonFilesPath and file name into one
    /// path. For example, C:\App with "Templates", "Auto" and "Map.xlsx" gives
    /// C:\App\Templates\Auto\Map.xlsx. Returns an empty string when CommonFilesPath or the file
    /// name is missing.
    /// </summary>
    public async Task<string> GetDefaultFilePath(DefaultFileType fileType)
    {
      string filePath = string.Empty;
      string defaultFileFolderPath = PluginConfig.GetConfigValue("CommonFilesPath");
      if (VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty(defaultFileFolderPath, true))
        return filePath;

      // Path.Combine drops the assembly folder when the configured value is itself rooted, so an
      // absolute CommonFilesPath is used as it is.
      defaultFileFolderPath = System.IO.Path.Combine(this.RootTemplatePath, defaultFileFolderPath);

      string commonFilesPath = PluginConfig.GetConfigValue("AutomationCommonFilesPath");
      // A missing AutomationCommonFilesPath becomes empty, and combining with an empty part leaves
      // the common folder unchanged.
      commonFilesPath = (commonFilesPath == null ? string.Empty : commonFilesPath);
      string commonFolderPath = System.IO.Path.Combine(defaultFileFolderPath, commonFilesPath);

      var defaultFileName = await GetDefaultFileName(fileType);

      if (VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty(commonFolderPath, true) || VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty(defaultFileName, true))
        return await Task.FromResult(filePath);

      filePath = System.IO.Path.Combine(commonFolderPath, defaultFileName);
      return await Task.FromResult(filePath);
    }

    /// <summary>
    /// Maps each template kind to its config key. Any other enum value yields an empty string,
    /// which GetDefaultFilePath treats as no file.
    /// </summary>
    public async Task<string> GetDefaultFileName(DefaultFileType fileType)
    {
      string fileName = string.Empty;
      switch (fileType)
      {
        case DefaultFileType.MappingFile:
          fileName = PluginConfig.GetConfigValue("AutomationMappingTemplate");
          break;
        case DefaultFileType.CompilationOptsFile:
          fileName = PluginConfig.GetConfigValue("AutomationCompilationOptsTemplate");
          break;
        case DefaultFileType.PublicationOptsFile:
          fileName = PluginConfig.GetConfigValue("AutomationPublicationOptsTemplate");
          break;
        case DefaultFileType.PublishingOptsFile:
          fileName = PluginConfig.GetConfigValue("AutomationPublishingOptsTemplate");
          break;
      }
      return await Task.FromResult(fileName);
    }

    /// <summary>
    /// The TortenexQuery instance lives only for this one call and is disposed when it returns.
    /// </summary>
    internal object GetAllContentPlans(string volumeName)
    {
      using (TortenexQuery tortenexQuery = this.GetTortenexQuery())
        return tortenexQuery.GetAllContentPlansWithReadyForSubmission(volumeName);
    }

    /// <summary>
    /// Options are built first, so a bad compilation JSON or output location throws
    /// AutoBuildException before anything is written.
    /// </summary>
    public void CreateAutoBuildJob(Plugin.Models.AutoJobQueue jobQueueOptions)
    {
      IAutoXPJobOptions jobOptions = this.GetJobOptions(jobQueueOptions);
      VELTATIA.TRS.Job.Logic.JobQueue job = CreateJobQueue();
      // Start values for every job type; the Automation365 branch below replaces the status and
      // dates.
      job.DataModel.JobStatus = new long?(0L);
      job.DataModel.CreationDate = new DateTime?(DateTime.MaxValue);
      job.DataModel.StartDate = new DateTime?(DateTime.MaxValue);
      job.DataModel.EndDate = new DateTime?(DateTime.MaxValue);
      job.DataModel.ItemKey = new long?(jobQueueOptions.ApplicationId);
      job.DataModel.SubItemKey = new long?(jobQueueOptions.SubmissionId);
      job.DataModel.Priority = new long?(2L);
      job.DataModel.ServerName = "";
      job.DataModel.Parameter = "";
      job.Options = jobOptions;
      // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not a
      // JobQueueType, also before any write.
      job.JobType = Enum.Parse<JobQueueType>(jobQueueOptions.JobType);
      job.DataModel.UserName = ServiceHelper.LoginService.User.Name;
      job.DataModel.ItemName = jobOptions.DestinationApplicationName;
      // Sequence number is padded to four digits, so 7 becomes "0007". This string together with
      // ItemName identifies an existing Automation365 job below.
      job.DataModel.SubItemName = jobOptions.DestinationSequenceNumber.ToString("0000");
      if (job.JobType == JobQueueType.Automation365)
      {
        // Automation365 jobs get status 2, which ToggleAutomation365Status reports as Active, a
        // start time from the database clock and no end date.
        job.DataModel.StartDate = new DateTime?(ServiceHelper.LoginService.User.GetCurrentDBTime());
        job.DataModel.EndDate = new DateTime?();
        job.DataModel.JobStatus = new long?(2L);
        // Looks for an Automation365 job with the same application name and padded sequence; the
        // first match is reused.
        IJob jobWithModelType = this.CreateJobFunc().GetJobs(JobQueueType.Automation365, job.DataModel.ItemName).FirstOrDefault<IJob>((x => ((IWCFObject<VelvovoJobqueue>)x).DataModel.ItemName == ((IWCFObject<VelvovoJobqueue>)job).DataModel.ItemName && ((IWCFObject<VelvovoJobqueue>)x).DataModel.SubItemName == ((IWCFObject<VelvovoJobqueue>)job).DataModel.SubItemName));
        if (jobWithModelType != null)
        {
          // Taking the existing ID makes UpdateDb write over that record instead of adding a
          // second job for the same application and sequence.
          job.ID = jobWithModelType.ID;
          job.UpdateDb();
          ServiceHelper.AuditTrailService.Audit((IHistory)new TrsHistory(((IdObject)job).ID, 12, "AuditTrail.Job.Queued.3", new string[3]
          {
            jobQueueOptions.JobType,
            job.DataModel.ItemName,
            job.DataModel.SubItemName
          }));
        }
        else
        {
          // A new Automation365 record is inserted with JobQueueStatus.Ready and then updated from
          // the DataModel values set above.
          job.InsertDb(JobQueueStatus.Ready);
          job.UpdateDb();
          ServiceHelper.AuditTrailService.Audit((IHistory)new TrsHistory(((IdObject)job).ID, 12, "AuditTrail.Job.Queued.3", new string[3]
          {
            jobQueueOptions.JobType,
            job.DataModel.ItemName,
            job.DataModel.SubItemName
          }));
        }
      }
      else
      {
        // Other job types are inserted once with the MaxValue dates and status 0. As in both
        // Automation365 branches, the write is followed by the same Queued audit entry with job
        // type, application name and padded sequence.
        job.InsertDb();
        ServiceHelper.AuditTrailService.Audit((IHistory)new TrsHistory(((IdObject)job).ID, 12, "AuditTrail.Job.Queued.3", new string[3]
        {
          jobQueueOptions.JobType,
          job.DataModel.ItemName,
          job.DataModel.SubItemName
        }));
      }
    }

    /// <summary>
    /// Only Automation365 jobs are changed; any other type returns without writing or auditing.
    /// </summary>
    public void ToggleAutomation365Status(long jobId)
    {
      IJob job = this.CreateJobFunc().GetJobWithID(jobId);
      if (job.JobType != JobQueueType.Automation365)
        return;
      string oldStatus;
      string newStatus;
      // JobStatus.Value throws InvalidOperationException if the status is null. Status 2 is
      // treated as Active and moves to 3 with an end time. Every other value, including 0, is
      // treated as Inactive and moves back to 2 with the end time cleared.
      if (job.DataModel.JobStatus.Value == 2L)
      {
        oldStatus = "Active";
        newStatus = "Inactive";
        job.DataModel.JobStatus = new long?(3L);
        job.DataModel.EndDate = new DateTime?(ServiceHelper.LoginService.User.GetCurrentDBTime());
      }
      else
      {
        oldStatus = "Inactive";
        newStatus = "Active";
        job.DataModel.JobStatus = new long?(2L);
        job.DataModel.EndDate = new DateTime?();
      }
      job.UpdateDb();
      // The audit records the job's own user name plus the old and new status labels, for example
      // Active to Inactive.
      ServiceHelper.AuditTrailService.Audit((IHistory)new TrsHistory(job.UserName, ((IIdObject)job).ID, 12, "AuditTrail.Job.Modified.5", new string[5]
      {
        Enum.GetName(typeof (JobQueueType), job.JobType),
        job.DataModel.ItemName,
        job.DataModel.SubItemName,
        oldStatus,
        newStatus
      }));
    }

    /// <summary>
    /// Order matters. Region and RegionalDtdVersion must be set before SetValidationOptions, which
    /// reads them for the file size limit. The compilation step may throw AutoBuildException, which
    /// ends the build of the options.
    /// </summary>
    protected IAutoXPJobOptions GetJobOptions(Plugin.Models.AutoJobQueue jobQueueOptions)
    {
      IAutoXPJobOptions options = CreateJobOptions();
      options.Property.SetValue("Job Type", (object) jobQueueOptions.JobType);
      options.Property.SetValue("ClientRegion Name", (object) jobQueueOptions.Region);
      options.IchDtdVersion = jobQueueOptions.IchDtd;
      options.ElnerenDtdVersion = jobQueueOptions.ElnerenDtd;
      options.Region = jobQueueOptions.Region;
      options.RegionalDtdVersion = jobQueueOptions.RegionalDtd;
      options.DestinationApplicationName = jobQueueOptions.ApplicationName;
      options.DestinationSequenceNumber = jobQueueOptions.SequenceNumber;
      options.SupportLanguage = false;
      // SupportLanguage becomes true only when the region package for this region and DTD has a
      // non-empty SupportLanguageCode setting; with no package it stays false.
      if (!string.IsNullOrEmpty(options.Region) && !string.IsNullOrEmpty(options.RegionalDtdVersion))
      {
        IClientMefPackage regionMefPackage = this.GetRegionMefPackage(options.Region, options.RegionalDtdVersion);
        if (regionMefPackage != null)
        {
          string data = regionMefPackage.Configuration.AppSettings.Settings["SupportLanguageCode"]?.Value;
          options.SupportLanguage = !string.IsNullOrEmpty(data);
        }
      }
      options.TrackingType = jobQueueOptions.TrackingType;
      options.TrackingFileLocation = jobQueueOptions.TrackingFileLocation;

      options.TrackingFileName = jobQueueOptions.TrackingFileName;
      options.MappingFilePath = jobQueueOptions.MappingFilePath;
      options.ContentPlanName = jobQueueOptions.ContentPlanName;
      options.IsConvertLink = jobQueueOptions.IsConvertLink;
      options.IsConvertBookmark = jobQueueOptions.IsConvertBookmark;
      options.IsSkipIfExist = jobQueueOptions.IsSkipIfExist;
      options.IsBypassICHNamingCheck = jobQueueOptions.IsBypassICHNamingCheck;
      options.CopyFile = false;
      // Each stage's on/off switch goes into the property bag under its enum name. Its JSON path
      // is stored alongside and is also read right away to fill the detailed options.
      options.Property.SetValue(AutomationJobProperty.DoCompile.ToString(), jobQueueOptions.DoCompile);
      options.CompilationOptsJsonPath = jobQueueOptions.CompilationOptJsonPath;
      this.SetCompilingJobOptions(options, jobQueueOptions.CompilationOptJsonPath);
      this.SetValidationOptions(options, jobQueueOptions);
      options.Property.SetValue(AutomationJobProperty.DoCreatePublication.ToString(), jobQueueOptions.DoCreatePublication);
      options.PublicationOptsJsonPath = jobQueueOptions.PublicationOptJsonPath;
      this.SetPublicationOptions(options, jobQueueOptions.PublicationOptJsonPath);
      options.Property.SetValue(AutomationJobProperty.DoPublish.ToString(), jobQueueOptions.DoPublish);
      options.PublishingOptsJsonPath = jobQueueOptions.PublishingOptJsonPath;
      this.SetPublishingJobOptions(options, jobQueueOptions.PublishingOptJsonPath);
      // Cluster selection runs last, after the compilation and publishing cluster IDs have been
      // resolved.
      this.SetCluster(options, jobQueueOptions);
      return options;
    }
    /// <summary>
    /// Returns the raw text of a DMS-held file, or null when no DMS volume matches the path; read
    /// errors propagate.
    /// </summary>
    public async Task<string> GetJsonContent(string path)
    {
      string json = this.ReadJsonContent(path);
      return await Task.FromResult<string>(json);
    }

    /// <summary>
    /// The first argument only lets T be inferred. Any failure, in reading or in parsing, is
    /// swallowed and gives default(T), which is null for the option classes. Callers treat null as
    /// a missing or broken file.
    /// </summary>
    public T LoadJsonDocument<T>(T type, string jsonPath)
    {
      try
      {
        return JsonConvert.DeserializeObject<T>(this.ReadJsonContent(jsonPath));
      }
      catch (Exception)
      {
      }
      return default (T);
    }

    public string ReadJsonContent(string jsonPath)
    {
      // Separators are normalised first, so a path written with forward slashes resolves to the
      // same volume and relative path.
      jsonPath = jsonPath.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
      DmsVolume volumeFromFullPath = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(jsonPath);
      if (volumeFromFullPath == null)
        return null;
      string extension = System.IO.Path.GetExtension(jsonPath).Replace(".", "");
      string tempFilePath;
      string content = null;
      string volumeName = volumeFromFullPath.Name.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
      // The part after the volume name is the path inside the volume. For example, with volume
      // "Vol1", "Vol1\Opts\compile.json" gives "\Opts\compile.json" and extension "json".
      int index = jsonPath.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar).IndexOf(volumeName);
      string path = jsonPath.Substring(index + volumeFromFullPath.Name.Length);
      using (IDmsMetaRepository metaRepository = ServiceHelper.GetDmsMetaRepository())
      {
        DmsFile file = metaRepository.VolumeGetDmsFileFromPath(volumeFromFullPath, path, extension);
        // The file is downloaded into a temporary file that is disposed when the using block ends,
        // after its text has been read. The extension is appended so the temporary name matches
        // the requested content type.
        using (TempFile tempFile = new TempFile())
        {
          tempFilePath = tempFile.FullName;
          if (!tempFilePath.EndsWith("." + extension))
            tempFilePath = tempFilePath + "." + extension;
          try
          {
            metaRepository.FileGetFileWithContentType(file, extension, tempFilePath, string.Empty);
            content = System.IO.File.ReadAllText(tempFilePath);
          }
          catch (Exception)
          {
            throw;
          }
          return content;
        }
      }
    }

    /// <summary>
    /// An empty path means no compilation settings, and the method returns quietly. A given path
    /// must deserialize; otherwise the finally block throws InvalidCompilationJson.
    /// </summary>
    protected void SetCompilingJobOptions(IAutoXPJobOptions jobQueueOptions, string optionFilePath)
    {
      if (VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty(optionFilePath, true))
        return;
      CompilationJobOptions type = null;
      try
      {
        type = this.LoadJsonDocument<CompilationJobOptions>(new CompilationJobOptions(), optionFilePath);
        if (type != null)
        {
          type.toAutoXPJobOptions(jobQueueOptions, this.CreateCompileJobViewModel());
          // The cluster name from the JSON is replaced by its ID; an empty name gives a null ID.
          jobQueueOptions.CompilationClusterID = this.GetClusterID(type.CompilationCluster, jobQueueOptions);
          // After the options are applied, Destination must name an existing DMS folder, or the
          // compile output location is rejected.
          if (VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty(jobQueueOptions.Destination, true) || this.DmsBusiness().GetFolder(jobQueueOptions.Destination) == null)
            throw new AutoBuildException("Error.AutoBuildingSubmission.InvalidCompileOutputLocation");
        }
      }
      catch (Exception ex)
      {
        // Only AutoBuildException is passed on. Other errors after deserialization are dropped,
        // and because type is then not null, the finally block does not throw either. The options
        // keep whatever was set before the failure.
        if (ex.GetType() == typeof (AutoBuildException))
          throw;
      }
      finally
      {
        if (type == null)
          throw new AutoBuildException("Error.AutoBuildingSubmission.InvalidCompilationJson");
      }
    }

    /// <summary>
    /// Opens a cluster presenter for the current service and options, resolves the name only when
    /// one is given, and closes the presenter before returning.
    /// </summary>
    private string GetClusterID(string clusterName, IJobOptions options)
    {
      ClusterSelectionPresenter selectionPresenter = this.CreateClusterSelectionPresenter();
      selectionPresenter.Name = ServiceHelper.LoginService.Service;
      selectionPresenter.JobOptions = options;
      string clusterId = null;
      if (!string.IsNullOrEmpty(clusterName))
        clusterId = selectionPresenter.GetClusterID(clusterName);
      selectionPresenter.Close();
      return clusterId;
    }

    /// <summary>
    /// Unlike the compilation file, a missing, unreadable or failing publication file is ignored
    /// without any error.
    /// </summary>
    protected void SetPublicationOptions(IAutoXPJobOptions jobQueueOptions, string optionFilePath)
    {
      if (!VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty(optionFilePath, true))
      {
        try
        {
          PublicationOptions type = this.LoadJsonDocument<PublicationOptions>(new PublicationOptions(), optionFilePath);
          if (type == null)
            return;
          // Names must be turned into IDs before the options are copied into the job.
          this.ConvertPublicationOptionsFromNameToID(type);
          type.toAutoXPJobOptions(jobQueueOptions);
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Resolution is chained. The category ID is found first, the product is looked up with that
    /// category ID, and the publication type with both IDs, so an unknown category makes the later
    /// lookups run with an empty string. Unmatched names become empty strings.
    /// </summary>
    private void ConvertPublicationOptionsFromNameToID(PublicationOptions pubOptions)
    {
      ICategory categoryByName = this.CreateCategory().GetCategoryByName(pubOptions.PublicationCategory);
      pubOptions.PublicationCategory = categoryByName == null ? "" : Convert.ToString(((IIdObject) categoryByName).ID);
      IProduct product = this.CreateProduct().GetProduct(pubOptions.PublicationProduct, pubOptions.PublicationCategory);
      pubOptions.PublicationProduct = product == null ? "" : Convert.ToString(((IIdObject) product).ID);
      IPublicationType publicationType = this.CreatePublicationType().GetPublicationType(pubOptions.PublicationType, pubOptions.PublicationProduct, pubOptions.PublicationCategory);
      pubOptions.PublicationType = publicationType == null ? "" : Convert.ToString(((IIdObject) publicationType).ID);
      // The template is matched by exact, case-sensitive name; if none matches,
      // PublicationTemplate keeps the name rather than an ID.
      foreach (IPublication template in this.PublicationService.GetTemplates(false, false) as PublicationCollection)
      {
        if (string.Equals(template.Name, pubOptions.PublicationTemplate, StringComparison.InvariantCulture))
        {
          pubOptions.PublicationTemplate = Convert.ToString(template.ID);
          break;
        }
      }
    }

    /// <summary>
    /// Same tolerant handling as publication options; the publishing cluster name is replaced by
    /// its ID, or null when empty, before the copy.
    /// </summary>
    protected void SetPublishingJobOptions(IAutoXPJobOptions jobQueueOptions, string optionFilePath)
    {
      if (!VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty(optionFilePath, true))
      {
        try
        {
          PublishingJobOptions type = this.LoadJsonDocument<PublishingJobOptions>(new PublishingJobOptions(), optionFilePath);
          if (type == null)
            return;
          type.PublishingCluster = this.GetClusterID(type.PublishingCluster, jobQueueOptions);
          type.toAutoXPJobOptions(jobQueueOptions);
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Adds the user-selected cluster, if any, to the options through a presenter bound to the
    /// current service; an empty name adds nothing.
    /// </summary>
    public void SetCluster(IJobOptions options, Plugin.Models.AutoJobQueue jobQueueOptions)
    {
      ClusterSelectionPresenter selectionPresenter = this.CreateClusterSelectionPresenter();
      selectionPresenter.Name = ServiceHelper.LoginService.Service;
      selectionPresenter.JobOptions = options;
      if (!string.IsNullOrEmpty(jobQueueOptions.SelectedClusterName))
        selectionPresenter.AddCluster(jobQueueOptions.SelectedClusterName);
      selectionPresenter.Close();
    }

    /// <summary>
    /// Looks up the region package through the lazily created application object; GetJobOptions
    /// treats a null result as no language support.
    /// </summary>
    public IClientMefPackage GetRegionMefPackage(string regionType, string regionDTDVersion)
    {
      return (IClientMefPackage) this.GetTrsApplication.Value.FindRegionMefPackage(regionType, regionDTDVersion);
    }

    /// <summary>
    /// Returns the region's XML profiles for this DTD, then every profile of the region, for any
    /// DTD, whose BaseProfileName occurs inside the name of one of those XML profiles. For example,
    /// base name "Standard" matches XML profile "EU 3.0 Standard".
    /// </summary>
    public IList<ProfileModel> GetAllProfilesByRegionAndDtd(string region, string dtdVersion)
    {
      List<ProfileModel> profileModelList = new List<ProfileModel>();
      IList<ValidationEngine.IProfile> xmlProfilesByDtd = this.ProfileService().GetXmlProfilesByDtd(region, dtdVersion);
      foreach (ValidationEngine.IProfile profile in (IEnumerable<ValidationEngine.IProfile>) xmlProfilesByDtd)
        profileModelList.Add(new ProfileModel().ToModel(profile));
      foreach (ValidationEngine.IProfile profile in (IEnumerable<ValidationEngine.IProfile>) this.ProfileService().GetProfilesByDtd(region, null))
      {
        if (xmlProfilesByDtd.FirstOrDefault<ValidationEngine.IProfile>((p => p.Name.Contains(profile.BaseProfileName))) != null)
          profileModelList.Add(new ProfileModel().ToModel(profile));
      }
      return profileModelList;
    }

    /// <summary>
    /// Profile values come straight from the request. The file path limit uses the profile region
    /// and version, while the file size limit uses the job's region and regional DTD.
    /// </summary>
    public void SetValidationOptions(IJobOptions options, Plugin.Models.AutoJobQueue jobQueueOptions)
    {
      options.ProfileRegion = jobQueueOptions.ProfileRegion;
      options.ProfileVersion = jobQueueOptions.ProfileVersion;
      options.ProfileId = jobQueueOptions.ProfileId.ToString();
      options.ProfileXmlId = jobQueueOptions.ProfileName;
      if (!string.IsNullOrEmpty(options.Region) && !string.IsNullOrEmpty(options.RegionalDtdVersion))
      {
        string maxFileSize = this.GetMaxFileSize(options.Region, options.RegionalDtdVersion);
        // Convert.ToUInt32 throws on a non-numeric or negative setting; an empty setting leaves
        // FileSizeLimit unset here.
        if (maxFileSize != null && maxFileSize.Length > 0)
          options.FileSizeLimit = Convert.ToUInt32(maxFileSize);
      }
      options.FilePathLengthLimit = this.GetFilePathLengthLimit(options.ProfileRegion, options.ProfileVersion);
      options.ValidateDataset = this.LoadProfileCategories(jobQueueOptions.ProfileId, jobQueueOptions.ProfileRegion, jobQueueOptions.ProfileName);
      // Report and email are off by default; email is switched on only from the stored alert
      // settings below.
      options.ValidationReport = false;
      options.SendEmailNotification = false;
      TurnOffAlertSetting turnOffAlertSetting = new TurnOffAlertSetting();
      TurnOffAlertSetting alertSetting = this.GetPropertyService().GetProperty(AutoBuildingSubmissionLogic.SendEmailSettingsKey, turnOffAlertSetting) as TurnOffAlertSetting;
      if (alertSetting.Settings == null)
        return;
      // Finds the entry for the Job Status notification type, compared case-insensitively. With no
      // settings or no such entry, notification stays off.
      int index = Array.FindIndex<NotificationTurnOffAlertModel>(alertSetting.Settings, (Predicate<NotificationTurnOffAlertModel>) (t => t.Type.Equals(TrsNotificationTypeConstants.MESSAGETYPES["Job Status"].ToString(), StringComparison.OrdinalIgnoreCase)));
      if (index == -1)
        return;
      options.SendEmailNotification = alertSetting.Settings[index].Value;
    }

    /// <summary>
    /// Maps each category name of the resolved profile to its rule names joined by ';', so rules R1
    /// and R2 give "R1;R2". A positive profileId wins over region and name. Dictionary.Add throws
    /// ArgumentException if two categories share a name, and no profile gives an empty map.
    /// </summary>
    public IDictionary LoadProfileCategories(long profileId, string profileRegion, string profileName)
    {
      IDictionary profileCategories = new Dictionary<string, string>();
      ValidationEngine.IProfile profile;
      if (profileId > 0L)
      {
        profile = this.ProfileService().GetProfile(profileId);
        // The stored profile is used only to find region and base name; the XML profile loaded
        // from them supplies the categories.
        if (profile != null)
          profile = this.ProfileService().GetXmlProfile(profile.Region, profile.BaseProfileName, true);
      }
      else
        profile = this.ProfileService().GetXmlProfile(profileRegion, profileName, true);
      if (profile != null)
      {
        foreach (ValidationEngine.ICategory category in (IEnumerable<ValidationEngine.ICategory>) profile.Categories)
          profileCategories.Add((object) category.Name, (object) string.Join(";", ((IEnumerable<string>) ((IEnumerable<ValidationEngine.IRule>) category.Rules).Select<ValidationEngine.IRule, string>((Func<ValidationEngine.IRule, string>) (r => r.Name))).ToArray<string>()));
      }
      return profileCategories;
    }

    /// <summary>
    /// Returns an empty string when the region configuration has no MaxFileSize; virtual, so
    /// subclasses can supply another value.
    /// </summary>
    public virtual string GetMaxFileSize(string regionName, string dtdVersion)
    {
      string data = this.ObjectGeneratorInstance.GetConfiguration(regionName, dtdVersion).AppSettings.Settings["MaxFileSize"]?.Value;
      if (!string.IsNullOrEmpty(data))
        return data;
      return string.Empty;
    }

    /// <summary>
    /// Defaults to 230 when region or version is null. Otherwise it is the framework's maximum href
    /// length for "region version" plus 5; for example, "EU 3.1" with a maximum of 180 gives 185.
    /// </summary>
    public uint GetFilePathLengthLimit(string region, string dtdVersion)
    {
      int num = 230;
      if (region != null && dtdVersion != null)
        num = this.GetFrameworkCommonLogic().GetMaxHrefLength(region + " " + dtdVersion) + 5;
      return (uint) num;
    }

    /// <summary>
    /// Needs both the AutomationService licence feature and the Submission admin privilege for the
    /// eCTD product; any exception is logged and reported as false.
    /// </summary>
    public async Task<bool> IsFeatureSupported()
    {
      bool result = false;
      try
      {
        if (!this.LicenseService().CheckEnabledLicenseForFeature("eCTDXPress", "AutomationService", false))
          return await Task.FromResult<bool>(false);
        Privileges combinedPrivileges = this.LoginService.User.GetCombinedPrivileges("DEFAULT", "", this.EctdProduct.ID) as Privileges;
        if (combinedPrivileges == null)
          return false;
        return combinedPrivileges.GetPrivilege(AdminPrivileges.Submission);
      }
      catch (Exception ex)
      {
        AutoBuildingSubmissionLogic.Log.Error(ex);
        return await Task.FromResult<bool>(result);
      }
    }

    public async Task<object> GetVLMPrivileges()
    {
      // Privileges are refreshed first, so changes made since login are reflected. With no user
      // the refresh is skipped and the result is false.
      ServiceHelper.LoginService.User?.RefreshPrivileges(ServiceHelper.LoginService.User.ProductId);
      IProducts vlmProduct = this.GetProducts().GetProductByName("VLM");
      IPrivileges combinedPrivileges = ServiceHelper.LoginService.User?.GetCombinedPrivileges("DEFAULT", "", vlmProduct.ID);
      // Returns either a dictionary with Open and VLMWrite flags or a boxed false, so callers must
      // check the runtime type.
      if (combinedPrivileges != null)
      {
        Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
        int num1 = combinedPrivileges.GetPrivilege(AdminPrivileges.Open) ? 1 : 0;
        bool privilege = combinedPrivileges.GetPrivilege(AdminPrivileges.VLMWrite);
        dictionary.Add(AdminPrivileges.Open.ToString(), num1 != 0);
        dictionary.Add(AdminPrivileges.VLMWrite.ToString(), privilege);
        return await Task.FromResult<Dictionary<string, bool>>(dictionary);
      }

      return await Task.FromResult<bool>(false);
    }

    /// <summary>
    /// Reads a ';'-separated list of DMS names from appSettings. A missing or empty setting gives
    /// an empty array, and doubled separators give empty entries.
    /// </summary>
    public async Task<object> GetDmsForExcelTracking()
    {
      string dmsSettingName = System.Configuration.ConfigurationManager.AppSettings["DmsForExcelTrackingAllowed"];
      string[] result = new string[0];
      if (!string.IsNullOrEmpty(dmsSettingName))
        result = dmsSettingName.Split(';');
      return await Task.FromResult<string[]>(result);
    }

    /// <summary>
    /// True when the StatusAllowSubmitAuto365Job setting is empty or missing, or when the status
    /// key is not a known Submission Status. Otherwise it is true only if a matching status is a
    /// system status whose name is listed in the setting, compared case-sensitively. For example,
    /// with setting "Draft;Final", a non-system status named Final gives false.
    /// </summary>
    public bool ValidateSubmissionStatus(int status)
    {
      _getConfiguration();
      List<string> statuses = new List<string>();
      IEnumerable<ICustomStatus> enumerable = _customStatusFunc().GetCustomStatusCollection("Submission Status").Cast<ICustomStatus>().OrderByDescending((x => x.DataModel.IsSystem)).AsEnumerable();
      string statusesIsDisAllowed = System.Configuration.ConfigurationManager.AppSettings["StatusAllowSubmitAuto365Job"] is { } ? System.Configuration.ConfigurationManager.AppSettings["StatusAllowSubmitAuto365Job"] : string.Empty;
      if (string.IsNullOrEmpty(statusesIsDisAllowed))
        return true;
      statuses.AddRange(statusesIsDisAllowed.Split(";"));
      if (!enumerable.Any(x => x.DataModel.CustomStatusKey == status))
        return true;
      return enumerable.Any(x => x.DataModel.CustomStatusKey == status && statuses.Contains(x.DataModel.StatusName) && x.IsSystem);
    }
  }
}
