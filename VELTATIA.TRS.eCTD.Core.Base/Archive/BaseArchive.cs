/*
 * Archives the files of an eCTD source directory into a target document management system (DMS) by
 * one of three routes: a FirstDoc web service submission, per-file copies through a DMS driver, or
 * a single batch task that uploads a mirrored temporary folder. Unity injects factory delegates
 * for the directory, submission, attribute and service-helper objects, and each is called only
 * when first needed. The service helper, the FirstDoc submission and the attribute mapping
 * collection are cached per instance, so one instance serves one archive run. Attributes for each
 * file come from the job's custom attributes, the leaf attribute mappings and the FD attributes,
 * in that order of precedence. Dispose drops every cached object and factory, so no method can run
 * afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Base.Dms;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Archive;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using Directory = VELTATIA.TRS.eCTD.Core.Base.Dms.Directory;
using Path = System.IO.Path;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.Archive.IConfigurationSettings;
using IAttributeMapping = VELTATIA.TRS.Common.Core.Interface.IAttributeMapping;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using DmsRendition = VELTATIA.TRS.WCF.DMS.Domain.DmsRendition;
using DmsVersion = VELTATIA.TRS.WCF.DMS.Domain.DmsVersion;

namespace VELTATIA.TRS.eCTD.Core.Base.Archive
{
    /// <summary>
    /// Archive logic shared by the eCTD archive routes; it derives from SubmissionBase, so its own
    /// base Dispose is called when it is disposed.
    /// </summary>
    public class BaseArchive : SubmissionBase, IBaseArchive
    {
        /// <summary>
        /// Static log4net logger shared by every instance; per-file progress and errors that are
        /// not reported through the settings logger go here.
        /// </summary>
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(BaseArchive));

        protected readonly VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings _settings = null;

        /// <summary>
        /// Supplies the AttributeImportFailed message template that SaveOutput uses for each
        /// attribute the repository reports as failed.
        /// </summary>
        private VELTATIA.TRS.Common.Logging.LogEntry.LogMessages _logMessages { get; }

        #region Delegate

        /// <summary>
        /// Lets ArchiveByFirstDocWebService defer building the submission until the first file is
        /// saved, so an empty source never logs in to the target volume.
        /// </summary>
        private delegate FirstDocSubmission FuncFDSubmission();

        #endregion

        #region Dependent

        /// <summary>
        /// Creates the fd attributes.
        /// </summary>
        [Dependency]
        public Func<FDAttributes> CreateFDAttributes { get; set; }

        /// <summary>
        /// Creates the first doc submission.
        /// </summary>
        [Dependency]
        public Func<DmsVolume, string, NextVersion, FdkServiceCredentials, DmsAttributeInfo[], FirstDocSubmission> CreateFirstDocSubmission { get; set; }

        /// <summary>
        /// Gets the service helper.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        
        /// <summary>
        /// Cache behind ServiceHelper; it is cleared in Dispose.
        /// </summary>
        private IServiceHelper _serviceHelper;
        /// <summary>
        /// Calls the injected factory once and reuses the result; it stays null while
        /// GetServiceHelper is not injected, and the archive methods dereference it without a
        /// check.
        /// </summary>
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

        /// <summary>
        /// Creates the directory.
        /// </summary>
        [Dependency]
        public Func<IDirectory> CreateDirectory { get; set; }

        /// <summary>
        /// Creates the attribute mapping collection.
        /// </summary>
        [Dependency]
        public Func<AttributeMappingCollection> CreateAttributeMappingCollection { get; set; }

        /// <summary>
        /// Creates the attribute mapping.
        /// </summary>
        [Dependency]
        public Func<IAttributeMapping> CreateAttributeMapping { get; set; }

        #endregion

        /// <summary>
        /// Resolved through the settings context on each access rather than cached, and keyed by
        /// the runtime type, so a subclass gets its own logger.
        /// </summary>
        public ILogger Logger { get { return (ILogger)_settings.Context.LogManager.GetLogger(GetType()); } }

        /// <summary>
        /// The submission built by GetFDSubmission; once it is set, later calls ignore the settings
        /// and source they are given.
        /// </summary>
        private FirstDocSubmission fdSubmission = null;
        /// <summary>
        /// Needs a source submission handle and throws NotSupportedException without one. It logs
        /// in to the target volume, builds credentials from the volume name, user and password, and
        /// creates the submission with the FD attributes of the source submission. If the source
        /// holds an index.xml backbone, that file is uploaded as well.
        /// </summary>
        public virtual FirstDocSubmission GetFDSubmission(IConfigurationSettings settings, Directory source)
        {
            if (fdSubmission == null)
            {
                var submission = settings.SourceSubmission?.Handle;
                if (submission == null)
                    throw new NotSupportedException("Source Submission can't be found");
                settings.TargetVolume.LoginDms();

                var credentials = settings.TargetVolume.Name.ToCredential(settings.TargetVolume.UserName, settings.TargetVolume.Password);

                // The submission is cached before the backbone is saved, so if the backbone upload
                // throws, later calls return this instance without trying the backbone again.
                fdSubmission = CreateFirstDocSubmission(
                    settings.TargetVolume.Handle,
                    settings.FirstDocWebServiceURL,
                    settings.TargetVersion,
                    credentials,
                    CreateFDAttributes().GetFDAttributes(submission)
                );

                // The cast yields null when GetFiles returns another collection type, and the
                // backbone step is then skipped.
                var backbone = source.GetFiles("index.xml") as FileCollection;
                if (backbone != null)
                {
                    // Single throws if the collection is empty or holds more than one file. The
                    // using block disposes the file once its local copy has been uploaded.
                    using (var file = backbone.Single())
                    {
                        fdSubmission.SaveBackbone(file.LocalCopy.FullName);
                    }
                }
            }
            return fdSubmission;
        }

        /// <summary>
        /// Walks every file under the source directory and saves each one to the FirstDoc
        /// submission with its merged attributes. A failure on one file is logged as an archive
        /// error and the loop goes on to the next file.
        /// </summary>
        public virtual void ArchiveByFirstDocWebService(IConfigurationSettings settings)
        {
            Directory source = CreateDirectory().Open(
                settings,
                ((ConfigurationSettings)settings).SourceDirectory
            ) as Directory;

            // Each call goes through GetFDSubmission, which builds the submission on the first
            // file and returns the cached one for every file after that.
            FuncFDSubmission GetFDSubmissionFunc = () => GetFDSubmission(settings, source);
            // A null source is reported as an archive error and nothing is archived.
            if (source == null)
                ((VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings)settings).Logger.ArchiveError(null, "Error.Archive.Failed", "Source is null");
            else foreach (var fileCollection in source.GetRecursiveFiles())
                    foreach (Dms.File file in fileCollection)
            {
                _log.Debug(string.Format("Archiving {0}", file.Path.FullName));
                try
                {
                    // The leaf is null when there is no source submission. With no rendition
                    // passed, GetAttributes uses the overload that takes the target driver and
                    // volume names.
                    var leaf = settings.SourceSubmission == null ? null
                        : ((SubmissionBase)settings.SourceSubmission).SelectLeaf((FilePath)file.Path);
                    var dmsAttributes = GetAttributes(
                        settings as ConfigurationSettings,
                        leaf,
                        null,
                        null
                        );
                    // The folder is passed relative to the source root, so the submission keeps
                    // the source layout; for example, a file in <source>\m1\eu is saved under
                    // m1\eu.
                    GetFDSubmissionFunc().SaveOutput(
                        file.LocalCopy.FullName,
                        file.ObjectName,
                        file.Path.Parent.GetRelativeName(source.Path),
                        file.Extension,
                        dmsAttributes
                        );
                }
                catch(Exception ex)
                {
                    // Builds a cause text from the exception for the error message; the loop
                    // continues, so one bad file does not stop the rest.
                    var cause = ((VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings)settings).Logger.HandleMessageException("ArchiveByFirstDocWebService", ex);
                    settings.Logger.ArchiveError(settings.SourceSubmission, ex,
                        "Error.Archive.File.Failed.2", file.FullName, cause);
                }
            }

        }

        /// <summary>
        /// Asks the DMS metadata repository whether the target driver's endpoint supports a batch
        /// task for this job type and target path. If it does, the source and working documents go
        /// up in one bulk task. If not, each file is copied through the driver, followed by the
        /// working documents.
        /// </summary>
        public virtual void ArchiveByDriver(IConfigurationSettings settings)
        {
            Directory source = CreateDirectory().Open(
                settings,
                ((ConfigurationSettings)settings).SourceDirectory
            ) as Directory;

            if (source == null)
                ((VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings)settings).Logger.ArchiveError(null, "Error.Archive.Failed", "Source is null");
            else
            {
                // is batch task supported ?
                using (IDmsMetaRepository rep = ServiceHelper.GetDmsMetaRepository())
                {
                    // The endpoint is looked up by the target driver's name, so the batch check is
                    // made against the driver that will receive the files.
                    string endpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(settings.TargetDriver.Name);
                    bool supported = rep.CanSupportBatchTask(
                                            endpoint,
                                            settings.Job.JobType.ToString(),
                                            settings.TargetDirectoryPath.FullName);
                    if (supported)
                    {
                        Directory sourceWorkingDocuments = null;
                        if (((ConfigurationSettings)settings).SourceWorkingDocumentDirectoryPath != null)
                        {
                            // Working documents are optional; when no path is configured, null is
                            // passed and ArchiveByBulk skips them.
                            sourceWorkingDocuments = CreateDirectory().Open(
                            settings,
                            ((ConfigurationSettings)settings).SourceWorkingDocumentDirectoryPath
                            ) as Directory;
                        }
                        ArchiveByBulk(settings, source, sourceWorkingDocuments);
                    }
                    else
                    {
                        // Main files are archived first; working documents follow only after this
                        // returns.
                        ArchiveByDriver(settings, source);
                        try
                        {
                            if (((ConfigurationSettings)settings).SourceWorkingDocumentDirectoryPath != null)
                            {
                                Directory sourceWorkingDocuments = CreateDirectory().Open(
                                    settings,
                                    ((ConfigurationSettings)settings).SourceWorkingDocumentDirectoryPath
                                    ) as Directory;
                                // Failures while opening or walking the working documents only
                                // reach the class log and never fail the job; failures on single
                                // files are handled inside ArchiveWorkingDocumentByDriver.
                                ArchiveWorkingDocumentByDriver(settings, sourceWorkingDocuments);
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Error("ArchiveWorkingDocumentByDriver", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-file route: copies each file into the mirrored target folder, builds attributes from
        /// the new rendition and the matching leaf, then imports them. An error on one file is
        /// reported as an archive error for that file and does not stop the loop.
        /// </summary>
        private void ArchiveByDriver(IConfigurationSettings settings, Directory source)
        {
            foreach (var fileCollection in source.GetRecursiveFiles())
                foreach (Dms.File file in fileCollection)
                {
                    _log.Debug(string.Format("Archiving {0}", file.Path.FullName));

                    bool noSrcSubmission = true;
                    SubmissionBase srcSubmission = null;
                    try
                    {
                        // A null settings object ends the whole method on the first file, not just
                        // that file.
                        if (null == settings)
                            return;
                        // A failing cast or lookup is caught below, and the file is then archived
                        // as if there were no source submission.
                        srcSubmission = ((ConfigurationSettings)settings).SourceSubmission as SubmissionBase;
                        noSrcSubmission = null == srcSubmission;
                    }
                    catch (Exception e)
                    {
                        noSrcSubmission = true;
                        if (_log.IsErrorEnabled) _log.Error("ArchiveByDriver: no source submission. Detail: " + e.Message);
                    }

                    try
                    {
                        var leaf = noSrcSubmission ? null : srcSubmission.SelectLeaf((FilePath)file.Path);
                        // The copy must come first because GetAttributes and SaveOutput both read
                        // the version behind the new rendition.
                        var tgtRendition = Copy(settings, file);
                        var dmsAttributes = GetAttributes(
                                settings as ConfigurationSettings,
                                leaf,
                                file,
                                tgtRendition
                                );
                        SaveOutput(
                            settings as ConfigurationSettings,
                            file,
                            leaf,
                            tgtRendition,
                            dmsAttributes
                            );
                    }
                    catch (Exception ex)
                    {
                        var cause = ((VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings)settings).Logger.HandleMessageException("ArchiveByDriver", ex);
                        settings.Logger.ArchiveError(((ConfigurationSettings)settings).SourceSubmission, ex,
                            "Error.Archive.File.Failed.2", file.FullName, cause);
                    }
                }
        }

        /// <summary>
        /// Copies each working document into the target working-document folder with no attribute
        /// import. Failures are recorded as archive warnings, not errors, so they do not fail the
        /// archive.
        /// </summary>
        private void ArchiveWorkingDocumentByDriver(IConfigurationSettings settings, Directory source)
        {
            foreach (var fileCollection in source.GetRecursiveFiles())
                foreach (Dms.File file in fileCollection)
                {
                    _log.Debug(string.Format("Archiving Working Documents {0}", file.Path.FullName));

                    try
                    {
                        CopyWorkingDocuments(settings, file);
                    }
                    catch (Exception ex)
                    {
                        var cause = ((VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings)settings).Logger.HandleMessageException("ArchiveByDriver", ex);
                        _log.Error(string.Format("Archiving Working Documents {0} failed: {1}", file.Path.FullName, cause));
                        settings.Logger.ArchiveWarning(((ConfigurationSettings)settings).SourceSubmission, ex,
                            "Error.Archive.File.Failed.2", file.Path.FullName, cause);
                    }
                }
        }

        /// <summary>
        /// Builds a temporary folder that mirrors the source tree, plus an optional
        /// working-documents subfolder, then hands it to one batch task on the driver endpoint.
        /// Single-file copy failures are logged and skipped, and the temporary folder is removed in
        /// every case.
        /// </summary>
        private void ArchiveByBulk(IConfigurationSettings settings, Directory source, Directory workingDocuments)
        {
            // The temporary source path must be the short local path
            string tmpPath = Path.Combine(Path.GetTempPath(), "archive_" + Guid.NewGuid().ToString());

            try
            {
                // Copy files to temporary path
                foreach (var fileCollection in source.GetRecursiveFiles())
                {
                    // Takes the last path segment of the configured index path as the expected
                    // package file name. It is recomputed for each file collection, but it gives
                    // the same value each time.
                    var srcIndexSplit = settings.IndexXmlPath.Split(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);
                    var sourceFileName = srcIndexSplit[srcIndexSplit.Length - 1];
                    // Semicolon-separated list of file endings for the zip mode; empty entries are
                    // dropped.
                    var tortenexZipTypes = ConfigurationManager.AppSettings["TortenexVaultZipFileType"];
                    var tortenexZipTypeList = tortenexZipTypes.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    // For example, an IndexXmlPath ending in pkg.zip with the setting ".zip" gives
                    // sourceFileName "pkg.zip" and turns zip mode on.
                    bool tortenexZipTypeEnable = tortenexZipTypeList
                        .Any(ext => sourceFileName.EndsWith(ext, StringComparison.OrdinalIgnoreCase));
                    
                    // A missing or unparsable value leaves tortenexIsUseAPI false.
                    bool.TryParse(ConfigurationManager.AppSettings["Tortenex.Archive.UseAPI"], out bool tortenexIsUseAPI);
                    // Zip mode without the API setting logs an archive error and leaves the
                    // method; the finally block still deletes the temporary folder and no batch
                    // task runs. This path is taken only when error logging is enabled on the
                    // class log.
                    if (tortenexZipTypeEnable && !tortenexIsUseAPI && _log.IsErrorEnabled)
                    {
                        ((VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings)settings).Logger.ArchiveError(null, "Error.Archive.Tortenex.Zip.Fail.0");
                        return;
                    }
                    
                    foreach (Dms.File file in fileCollection)
                    {
                        string outputFileName = file.Path.FileNameWithoutExtension;
                        string outputExtension = file.Extension;
                        // The dot and last segment of the package name, for example ".zip" for
                        // "pkg.zip".
                        string index2Extension = "." + sourceFileName.Split('.').LastOrDefault();
                        // In zip mode only the file whose extension and base name match the
                        // package name is copied, for example pkg.zip; every other file in the
                        // tree is skipped.
                        if (tortenexZipTypeEnable && (!StringHelper.Equals(outputExtension, index2Extension, true, true, true) || !StringHelper.Equals(sourceFileName.Split('.')[0], outputFileName, true, true, true)))
                        {
                            continue;
                        }
                        _log.Debug(string.Format("Archiving {0}", file.Path.FullName));

                        bool noSrcSubmission = true;
                        SubmissionBase srcSubmission = null;
                        try
                        {
                            if (null == settings)
                                return;
                            srcSubmission = ((ConfigurationSettings)settings).SourceSubmission as SubmissionBase;
                            noSrcSubmission = null == srcSubmission;
                        }
                        catch (Exception e)
                        {
                            noSrcSubmission = true;
                            if (_log.IsErrorEnabled) _log.Error("ArchiveByDriver: no source submission. Detail: " + e.Message);
                        }

                        // Copy the file to mirrored folder
                        try
                        {
                            // Files directly in the source root go to the temporary root; a file
                            // in <source>\m1\eu goes to <tmp>\m1\eu, which keeps the structure the
                            // batch task uploads.
                            string targetFilePath = tmpPath;
                            if (!file.Parent.Path.Equals(((ConfigurationSettings)settings).SourceDirectory))
                            {
                                string relativeName = file.Parent.Path.GetRelativeName(((ConfigurationSettings)settings).SourceDirectory);
                                targetFilePath = Path.Combine(tmpPath, relativeName);
                            }
                            System.IO.Directory.CreateDirectory(targetFilePath);
                            targetFilePath = Path.Combine(targetFilePath, Path.GetFileName(file.FullName));
                            if (tortenexZipTypeEnable)
                            {
                                // Adds the package extension only when the target name lacks it,
                                // so the zip file always carries that extension.
                                targetFilePath = targetFilePath.EndsWith(index2Extension, StringComparison.OrdinalIgnoreCase) ? targetFilePath : targetFilePath + index2Extension;
                            }
                            // File.Copy does not overwrite, so a duplicate target name throws here
                            // and is reported as an error for that file.
                            System.IO.File.Copy(file.LocalCopy.FullName, targetFilePath);
                        }
                        catch (Exception ex)
                        {
                            var cause = ((VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings)settings).Logger.HandleMessageException("ArchiveByBulk", ex);
                            settings.Logger.ArchiveError(((ConfigurationSettings)settings).SourceSubmission, ex,
                                "Error.Archive.File.Failed.2", file.FullName, cause);
                        }
                    }
                }

                // Copy the working document files to mirrored folder
                if (workingDocuments != null)
                {
                    try
                    {
                        foreach (var fileCollection in workingDocuments.GetRecursiveFiles())
                        {
                            foreach (Dms.File file in fileCollection)
                            {
                                try
                                {
                                    // default folder name
                                    string wdFolderName = ConfigurationManager.AppSettings["Archive.DefaultWorkingDocumentsFolder"];
                                    wdFolderName = string.IsNullOrEmpty(wdFolderName) ? " - Working Documents" : wdFolderName;
                                    string workingDocumentFolder = tmpPath + "\\"
                                    + ((ConfigurationSettings)settings).Job.Options.SourceSequenceNumber.ToString("0000") + wdFolderName + "\\";
                                    // If the parent directory is same, skip calculating relative path
                                    string targetFilePath = workingDocumentFolder;
                                    // Working documents mirror their own source tree below that
                                    // folder in the same way as the main files.
                                    if (!file.Parent.Path.Equals(((ConfigurationSettings)settings).SourceWorkingDocumentDirectoryPath))
                                    {
                                        string relativeName = file.Parent.Path.GetRelativeName(((ConfigurationSettings)settings).SourceWorkingDocumentDirectoryPath);
                                        targetFilePath = Path.Combine(workingDocumentFolder, relativeName);
                                    }
                                    System.IO.Directory.CreateDirectory(targetFilePath);
                                    targetFilePath = Path.Combine(targetFilePath, Path.GetFileName(file.FullName));
                                    System.IO.File.Copy(file.LocalCopy.FullName, targetFilePath);
                                }
                                catch (Exception ex)
                                {
                                    var cause = ((VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings)settings).Logger.HandleMessageException("ArchiveByBulk", ex);
                                    _log.Error(string.Format("Archiving Working Documents failed: {0}", cause));
                                    settings.Logger.ArchiveWarning(((ConfigurationSettings)settings).SourceSubmission, ex,
                                        "Error.Archive.File.Failed.2", file.Path.FullName, cause);
                                }
                            }
                        }
                    }
                    catch (Exception ex2)
                    {
                        // Catches failures while enumerating the working documents; they become a
                        // warning, so the batch task still runs for the main files.
                        var cause = ((VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings)settings).Logger.HandleMessageException("ArchiveByDriver", ex2);
                        _log.Error(string.Format("Archiving Working Documents failed: {0}", cause));
                        settings.Logger.ArchiveWarning(((ConfigurationSettings)settings).SourceSubmission, ex2,
                            "Error.Archive.Failed.1", cause);
                    }
                }
                // Bulk Copy
                using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
                {
                    string endpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(settings.TargetDriver.Name);
                    IDictionary<string, string> param = new Dictionary<string, string>();
                    param["SourcePath"] = tmpPath;
                    param["OutputPath"] = settings.TargetDirectoryPath.FullName;
                    repository.PerformBatchTask(endpoint, settings.Job.JobType.ToString(), param);
                }
            }
            finally
            {
                // Clean up the temporary path
                if (System.IO.Directory.Exists(tmpPath))
                {
                    System.IO.Directory.Delete(tmpPath, true);
                }
            }

        }

        /// <summary>
        /// Copies a file into the target directory at the same relative position it had under the
        /// source root; missing subfolders are created first. The new rendition is returned for
        /// attribute lookup and import.
        /// </summary>
        protected virtual DmsRendition Copy(IConfigurationSettings settings, Dms.File file)
        {
            var target = ((ConfigurationSettings)settings).TargetDirectory as Directory;
            if (!file.Parent.Path.Equals(((ConfigurationSettings)settings).SourceDirectory))
            {
                var parentPath = file.Parent.Path.GetRelativeName(((ConfigurationSettings)settings).SourceDirectory);
                target = ((ConfigurationSettings)settings).TargetDirectory.CreateSubDirectory(parentPath) as Directory;
            }

            return file.CopyTo(target, settings.TargetDocumentType, settings.TargetVersion);
        }

        /// <summary>
        /// Same mirroring as Copy, but between the working-document source and target directories.
        /// </summary>
        protected virtual DmsRendition CopyWorkingDocuments(IConfigurationSettings settings, Dms.File file)
        {
            var target = ((ConfigurationSettings)settings).TargetWorkingDocumentDirectory as Directory;
            if (!file.Parent.Path.Equals(((ConfigurationSettings)settings).SourceWorkingDocumentDirectoryPath))
            {
                var parentPath = file.Parent.Path.GetRelativeName(((ConfigurationSettings)settings).SourceWorkingDocumentDirectoryPath);
                target = ((ConfigurationSettings)settings).TargetWorkingDocumentDirectory.CreateSubDirectory(parentPath) as Directory;
            }

            return file.CopyTo(target, settings.TargetDocumentType, settings.TargetVersion);
        }

        /// <summary>
        /// Uses the given source file, or else the DMS file behind the leaf. Mapped attributes come
        /// from the rendition's version when there is one, and otherwise from the target driver and
        /// volume names. Precedence is then job custom attributes, then mapped attributes, then FD
        /// attributes; for example, a custom "title" of X overrides a mapped "title" of Y.
        /// </summary>
        protected virtual DmsAttributeInfo[] GetAttributes(ConfigurationSettings settings, Leaf leaf,
            IFile sourceFile, DmsRendition rendition)
        {
            AttributeMappingCollection attrs = GetAttributeMappingCollection();
            var fromLeaf = null == leaf ? null : leaf.Handle as LeafObject;
            var leafFile = null == leaf ? null : leaf.File as File;
            var file = (sourceFile as Dms.File) ?? (leafFile == null ? null : leafFile.DmsFile as Dms.File);
            DmsVersion dmsVersion = null;

            using (IDmsMetaRepository rep = ServiceHelper.GetDmsMetaRepository())
            {
                // The repository is asked for a version only when a rendition exists; the FirstDoc
                // route passes none.
                dmsVersion = rendition == null ? null : rep.RenditionGetVersion(rendition);
            }
            var dmsAttributes = rendition == null ? attrs.GetDmsAttributes(leaf, file, settings.TargetDriver.Name, settings.TargetVolume.Name)
                : attrs.GetDmsAttributes(leaf, file, dmsVersion);
            // Custom attributes are passed first, so when names collide they win over the mapped
            // ones.
            dmsAttributes = AddRange(settings.Job.Options.CustomAttributes, dmsAttributes);
            // FD attributes come last and fill in only names that are not already present.
            return AddRange(dmsAttributes, settings.FDAttributes);
        }

        /// <summary>
        /// Built once per instance from the eCTD attribute mapping list, with each entry wrapped in
        /// the local AttributeMapping type; later calls return the same collection.
        /// </summary>
        protected virtual AttributeMappingCollection GetAttributeMappingCollection()
        {
            if (_attributeMappingCollection == null)
            {
                _attributeMappingCollection = CreateAttributeMappingCollection();
                var mappings = CreateAttributeMapping().GetAttributeMappingList(TrsProducts.eCTD);
                foreach (var attributeMapping in mappings)
                {
                    // The as cast passes null to the wrapper when an entry is of another type.
                    var item = new AttributeMapping(attributeMapping as VELTATIA.TRS.Common.Core.Logic.AttributeMapping);
                    _attributeMappingCollection.Add(item);
                }
            }
            return _attributeMappingCollection;
        }

        private AttributeMappingCollection _attributeMappingCollection = null;
        private DateTime _timeStamp = DateTime.Now;

        /// <summary>
        /// Turns each dictionary entry into an attribute whose name is the key's string form. A
        /// null value gives an empty value array, an array value is used as the value list (a
        /// string[] works through array covariance), and any other value becomes a single value.
        /// The result is then merged with attributes2, and its entries win on matching names.
        /// </summary>
        public virtual DmsAttributeInfo[] AddRange(IDictionary attributes1, DmsAttributeInfo[] attributes2)
        {
            ArrayList list = new ArrayList();
            if (attributes1 != null && attributes1.Count > 0)
            {
                using (LogTimerFactory.DMSTimer(_log, "AddRange(IDictionary attributes1, DmsAttributeInfo[] attributes2)"))
                {
                    foreach (DictionaryEntry entry in attributes1)
                    {
                        string key = Convert.ToString(entry.Key);
                        object value = entry.Value;
                        DmsAttributeInfo attribute = new DmsAttributeInfo();
                        attribute.Name = key;
                        if (value == null) attribute.Values = new object[0];
                        else if (value.GetType().IsArray) attribute.Values = (object[])value;
                        else attribute.Values = new object[] { value };
                        list.Add(attribute);
                    }
                }
            }
            return AddRange((DmsAttributeInfo[])(list.ToArray(typeof(DmsAttributeInfo))), attributes2);
        }

        /// <summary>
        /// If both inputs are null, an empty array is returned. If one side is null or empty, the
        /// other array instance is returned as it is, not copied. Otherwise the first attribute
        /// seen for each name is kept, attributes1 before attributes2, and this also drops
        /// duplicates within attributes1. The output order follows the Hashtable, not the input
        /// order.
        /// </summary>
        public virtual DmsAttributeInfo[] AddRange(DmsAttributeInfo[] attributes1, DmsAttributeInfo[] attributes2)
        {
            if (attributes1 == null && attributes2 == null) return new DmsAttributeInfo[0];
            else if (attributes1 == null || attributes1.Length == 0) return attributes2;
            else if (attributes2 == null || attributes2.Length == 0) return attributes1;

            using (LogTimerFactory.DMSTimer(_log, "AddRange(DmsAttributeInfo[] attributes1, DmsAttributeInfo[] attributes2)"))
            {
                Hashtable hashtable = new Hashtable();
                foreach (DmsAttributeInfo attribute in attributes1)
                {
                    if (hashtable.Contains(attribute.Name)) continue;
                    hashtable.Add(attribute.Name, attribute);
                }
                foreach (DmsAttributeInfo attribute in attributes2)
                {
                    if (hashtable.Contains(attribute.Name)) continue;
                    hashtable.Add(attribute.Name, attribute);
                }
                return (DmsAttributeInfo[])(new ArrayList(hashtable.Values).ToArray(typeof(DmsAttributeInfo)));
            }
        }

        /// <summary>
        /// Reads the version behind the new rendition and imports the attributes onto it. Each
        /// entry the repository reports as a failed import becomes a warning, and an exception
        /// during import becomes an archive warning, so neither fails the file. After that, when a
        /// locator ID and a FirstDoc URL are set, the version is published through FdkWsClass.
        /// </summary>
        protected virtual void SaveOutput(ConfigurationSettings settings, Dms.File file, Leaf leaf,
            DmsRendition rendition, DmsAttributeInfo[] dmsAttributes)
        {
            DmsVersion dmsVersion = null;

            using (IDmsMetaRepository rep = ServiceHelper.GetDmsMetaRepository())
            {
                dmsVersion = rep.RenditionGetVersion(rendition);
            }
            // This runs outside the try, so a failure in the version lookup propagates to the
            // caller and is reported there as an error for the file.
            dmsVersion.DmsRepositoryName = rendition.DmsRepositoryName;
            try
            {
                using (LogTimerFactory.DMSTimer(_log, "SaveOutput"))
                {
                    using (IDmsMetaRepository repository = ServiceHelper.GetDmsMetaRepository())
                    {
                        // With no attributes, no import call is made.
                        if (dmsAttributes != null && dmsAttributes.Length > 0)
                        {
                            var logEntries = repository.ObjectImport(dmsVersion, dmsAttributes);
                            if (logEntries != null && logEntries.Any())
                            {
                                foreach (var entry in logEntries)
                                {
                                    var logEntry = new VELTATIA.TRS.Common.Logging.LogEntry.LogEntry(_logMessages.AttributeImportFailed);
                                    logEntry.AddArguments(entry.Arguments.ToArray());
                                    Logger.Warn(logEntry);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (_log.IsErrorEnabled) _log.Error("SaveOutput throws exception", ex);
                var from = null == leaf ? null : (LeafObject)leaf.Handle;
                var cause = settings.Logger.HandleMessageException("SaveOutput", ex);
                settings.Logger.ArchiveWarning(from, ex,
                    "Warning.Archive.Attribute.Failed.2", rendition.FullNames[0], cause);
            }



            // Publishing happens only when a locator ID is set and the FirstDoc web service URL is
            // non-empty.
            if (!StringHelper.IsNullOrEmpty(settings.LocatorID, true))
            {
                string sfd_server = settings.FirstDocWebServiceURL;
                if (sfd_server != null && sfd_server.Length > 0)
                {
                    try
                    {
                        var username = settings.TargetVolume.UserName;
                        var password = settings.TargetVolume.Password;
                        using (var repo = ServiceHelper.GetDmsMetaRepository())
                        {
                            // The endpoint comes from the source file's volume driver, not the
                            // target driver, and decides whether a new archive document is created
                            // on publish.
                            var endPoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(file.Volume.Driver.Name);
                            var isCreateNew = repo.IsCreateNewArchiveDocument(endPoint);
                            var publisher = new FdkWsClass();
                            publisher.DirectVelvovoPostPublish(sfd_server, dmsVersion.NativeObjectID, isCreateNew, username, password, "", settings.TargetVolume.Name);
                        }
                    }
                    catch (Exception errorPub)
                    {
                        // Publish failures are written only to the class log; the file still
                        // counts as archived.
                        _log.Error(string.Format("File '{0}' failed to publish.", rendition.FullNames[0]), errorPub);
                    }
                }
            }
        }

        #region IDisposable Support

        private bool disposedValue = false; // 要检测冗余调用

        /// <summary>
        /// Clears the cached objects and injected factories and disposes the base class. The flag
        /// makes later calls do nothing; when disposing is false, only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _serviceHelper = null;
                    fdSubmission = null;
                    CreateFDAttributes = null;
                    CreateFirstDocSubmission = null;
                    GetServiceHelper = null;
                    CreateDirectory = null;
                    CreateAttributeMappingCollection = null;
                    CreateAttributeMapping = null;
                    base.Dispose();
                }


                disposedValue = true;
            }
        }
        

        /// <summary>
        /// Public entry point; it always takes the disposing path.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }

}
