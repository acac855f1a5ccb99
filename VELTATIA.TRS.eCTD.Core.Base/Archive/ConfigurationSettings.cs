/*
 * Resolves where an archive job reads from and writes to, using Job.Options, app settings and
 * factories that Unity injects as [Dependency] properties. Most directories, the driver and the
 * volume are opened on first read and kept in private fields, so later changes to the options are
 * not seen by those getters. Source paths come from the folder holding the index XML. The target
 * directory is either created as application and sequence subfolders under the configured target
 * path, or, when a locator id is set, placed under the parent folder of the file that id names.
 * SourceApplication must be assigned before SourceSubmission is first read, because each of them
 * caches its first result, even null.
 */
using System;
using System.Configuration;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Archive;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Unity;
using IApplication = VELTATIA.TRS.eCTD.Core.Interface.Archive.IApplication;
using IVolume = VELTATIA.TRS.eCTD.Core.Interface.Dms.IVolume;

namespace VELTATIA.TRS.eCTD.Core.Base.Archive;

public class ConfigurationSettings : VELTATIA.TRS.eCTD.Core.Base.ConfigurationSettings, VELTATIA.TRS.eCTD.Core.Interface.Archive.IConfigurationSettings
{
    private readonly ILog _log = log4net.LogManager.GetLogger(typeof(ConfigurationSettings));

    private IDirectory _submissionDirectory = null;

    private IDirectory targetWorkingDocumentDirectory = null;

    /// <summary>
    /// Reading this opens and caches DmsWorkingSubmissionDirectory, because the application folder
    /// is taken as that directory's parent.
    /// </summary>
    public override IDirectory DmsWorkingApplicationDirectory => DmsWorkingSubmissionDirectory.Parent;

    private DmsAttributeInfo[] fdAttributes = null;

    private DmsAttributeInfo[] fpAttributes = null;

    private IDirectory targetDirectory = null;

    private IApplicationBase _application;
    [Dependency]
    public Func<IServiceHelper> GetServiceHelper { get; set; }
    [Dependency]
    public Func<IDirectory> CreateDirectory { get; set; }
    [Dependency]
    public Func<IDirectoryPath> CreateDirectoryPath { get; set; }
    [Dependency]
    public Func<IDriver> CreateDriver { get; set; }
    [Dependency]
    public Func<VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings, DmsFolder, IDirectory> CreateDirectoryWith2Params1 { get; set; }

    public override IDirectory DmsWorkingSubmissionDirectory
    {
        get
        {
            // Opened only on the first read, from the folder that holds the index XML.
            if (_submissionDirectory == null)
            {
                _submissionDirectory = CreateDirectory().Open(this, SourceDirectory);
            }

            return _submissionDirectory;
        }
    }

    public override VELTATIA.TRS.Common.Region.Core.Base.Interface.IServerRegionDtd ServerRegion => throw new NotSupportedException();

    public virtual IDirectoryPath SourceDirectory
    {
        get
        {
            // Built again on every read from the index XML path, document type and labels; only
            // the parent folder is returned.
            IFilePath file = CreateFilePathWith3Params(Job.Options.IndexXml, SourceDocumentType, SourceLabels);

            return file.Parent;
        }
    }

    public IDirectoryPath TargetDirectoryPath
    {
        get
        {
            string driver = TargetDriverName;
            string volume = Job.Options.TargetDmsVolume;
            string directory = Job.Options.TargetDirectory;
            // Not cached: each read builds a new path from the driver name, the DMS volume and the
            // target directory.
            return CreateDirectoryPath().Create(driver, volume, directory);
        }
    }

    public IDirectoryPath TargetWorkingDocumentDirectoryPath
    {
        get
        {
            // The working-document folder option only switches this path on; its value is not used
            // here, and the path is built under the target directory.
            if (string.IsNullOrEmpty(Job.Options.WorkingDocumentFolderPath))
            {
                return null;
            }
            try
            {
                string driver = TargetDriverName;
                string volume = Job.Options.TargetDmsVolume;
                string folderTitle = ConfigurationManager.AppSettings["Archive.DefaultWorkingDocumentsFolder"];
                folderTitle = string.IsNullOrEmpty(folderTitle) ? " - Working Documents" : folderTitle;
                // For example, target directory "Target", application "APP", sequence 7 and no
                // setting give "Target\APP\0007 - Working Documents\".
                string directory = Job.Options.TargetDirectory + "\\" + Job.Options.SourceApplicationName + "\\" + Job.Options.SourceSequenceNumber.ToString("0000") + folderTitle + "\\";
                return CreateDirectoryPath().Create(driver, volume, directory);
            }
            catch (Exception exception)
            {
                // Failures are logged and the getter returns null rather than throwing.
                _log.Error(nameof(TargetWorkingDocumentDirectoryPath), exception);
            }

            return null;

        }
    }

    public IDirectory TargetWorkingDocumentDirectory
    {
        get
        {
            // Created on the first read and kept for all later reads.
            if (targetWorkingDocumentDirectory == null)
            {
                targetWorkingDocumentDirectory = CreateDirectory().Create(this, TargetWorkingDocumentDirectoryPath);
            }

            return targetWorkingDocumentDirectory;
        }
    }

    public IDirectoryPath SourceWorkingDocumentDirectoryPath
    {
        get
        {
            if (string.IsNullOrEmpty(Job.Options.WorkingDocumentFolderPath))
            {
                return null;
            }
            try
            {
                string driverName = string.Empty;
                string volumeName = string.Empty;
                string path = string.Empty;
                var arg = GetServiceHelper().GetDmsMetaRepository();
                // The repository is disposed as soon as the full name has been split into driver,
                // volume and path.
                using (arg)
                {
                    arg.SplitFullName(Job.Options.WorkingDocumentFolderPath,
                                          out driverName, out volumeName, out path);
                }

                return CreateDirectoryPath().Create(driverName, volumeName, path);
            }
            catch (Exception exception)
            {
                _log.Error(nameof(TargetWorkingDocumentDirectoryPath), exception);
            }

            return null;

        }
    }

    /// <summary>
    /// Gets the name of the target driver used by the underlying repository.
    /// </summary>
    /// <value>The name of the driver, Documentum when none is configured.</value>
    public string TargetDriverName
    {
        get
        {
            string driverName = Job.Options.TargetDmsDriver;
            return StringHelper.IsNullOrEmpty(driverName, false) ? "Documentum" : driverName;
        }
    }

    public virtual string LocatorID => Job.Options.LocatorID;

    public virtual string FirstDocWebServiceURL
    {
        get
        {

            // Read from app settings on every access; it is null when the key is absent.
            return ConfigurationManager.AppSettings["FirstDocWebServiceURL"];

        }
    }

    public DmsAttributeInfo[] FDAttributes
    {
        get
        {
            if (fdAttributes == null)
            {
                // Only a Content archive caches an empty array here; for other types the field
                // stays null and is checked again on each read.
                if (Job.Options.ArchiveType == ArchiveType.Content)
                    return fdAttributes = new DmsAttributeInfo[0];
            }

            return fdAttributes;
        }
    }

    public DmsAttributeInfo[] FPAttributes
    {
        get
        {
            if (fpAttributes == null)
            {
                // Only a Full archive caches an empty array; for other types this getter returns
                // null.
                if (Job.Options.ArchiveType == ArchiveType.Full)
                    return fpAttributes = new DmsAttributeInfo[0];
            }

            return fpAttributes;
        }
    }

    public IDirectory TargetDirectory
    {
        get
        {
            if (targetDirectory == null)
            {
                string locatorId = LocatorID;
                // With no locator id the result is
                // TargetDirectoryPath\SourceApplicationName\SourceSequence; the sequence is not
                // given a format string, unlike the working-documents path.
                if (StringHelper.IsNullOrEmpty(locatorId))
                {
                    IDirectory directory = CreateDirectory().Create(this, TargetDirectoryPath);

                    directory = directory.CreateSubDirectory(SourceApplicationName);

                    targetDirectory = directory.CreateSubDirectory(SourceSequence.ToString());
                }
                else
                // File::215 If locator id, no need to create application and sequence directories.
                {
                    // The locator must name a file object; any other kind throws before the lookup
                    // is tried.
                    if (!TargetVolume.IsFile(locatorId))
                        throw new Exception(string.Format("LocatorId '{0}' must reference the file object", locatorId));

                    DmsFile file = null;
                    try
                    {
                        // Lookup failures are rethrown with the locator id and the volume name,
                        // and the original exception is kept as the inner exception.
                        file = TargetVolume.GetFileFromObjectId(locatorId);
                    }
                    catch (Exception exception)
                    {
                        throw new Exception(string.Format("LocatorId '{0}' not found in '{1}'.", locatorId
                                                              , TargetVolume.Name),
                                            exception);
                    }

                    using (var repository = GetServiceHelper().GetDmsMetaRepository())
                    {
                        // The "as" cast yields null if the file's parent is not a DmsFolder.
                        DmsFolder parent = repository.ObjectGetParent(file) as DmsFolder;

                        IDirectory directory = CreateDirectoryWith2Params1(this, parent);

                        // Only the sequence folder is created, because the folder that holds the
                        // located file takes the place of the application folder.
                        targetDirectory = directory.CreateSubDirectory(SourceSequence.ToString());
                    }
                }
            }

            return targetDirectory;
        }
    }

    public IDriver TargetDriver
    {
        get
        {
            // A driver object is requested on every read, but only the first one is opened and
            // kept.
            var driver = CreateDriver();
            if (targetDriver == null) targetDriver = driver.Open(Context,
                                                                 TargetDriverName);

            return targetDriver;
        }
    }

    public IVolume TargetVolume
    {
        get
        {
            if (targetVolume == null)
            {
                targetVolume = TargetDriver.OpenVolume(this, Job.Options.TargetDmsVolume);
                // A null volume is not cached, so the next read tries to open it again before
                // throwing once more.
                if (targetVolume == null)
                    throw new Exception(string.Format("Target volume '{0}' invalid"
                                                          , Job.Options.TargetDmsVolume));
            }

            return targetVolume;
        }
    }

    public IApplication SourceApplication
    {
        get
        {
            if (!isInitializedSourceApplication)
            {
                // The flag is set before the cast. If _application is not an Archive IApplication,
                // null is cached, and later assignments through the setter do not change what this
                // getter returns.
                isInitializedSourceApplication = true;

                sourceApplication = _application as Core.Interface.Archive.IApplication;
            }

            return sourceApplication;
        }
        // Stores the raw value; the cast happens on the first get.
        set => _application = value;
    }

    public ISubmissionBase SourceSubmission
    {
        get
        {
            if (!isInitializedSourceSubmission)
            {
                isInitializedSourceSubmission = true;

                Application application = SourceApplication as Application;
                // A submission is opened only when the application is an Application instance. It
                // is then written to both the cache and Context.CurrentSubmission.
                if (application != null)
                    Context.CurrentSubmission = sourceSubmission = application.Open(SourceSequence);
            }
            return sourceSubmission;
        }
    }

    private IDriver targetDriver;

    private IVolume targetVolume;

    private IApplication sourceApplication;

    private ISubmissionBase sourceSubmission;

    private bool isInitializedSourceApplication = false;

    private bool isInitializedSourceSubmission = false;

    /// <summary>
    /// Only context and job are passed to the base class; everything else is built lazily by the
    /// getters.
    /// </summary>
    public ConfigurationSettings(IContext context,
                                 VELTATIA.TRS.Job.Interface.IJob job)
      : base(context, job)
    {
    }
}
