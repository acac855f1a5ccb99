using System;
using System.IO;
using System.Reflection;
using System.Threading;
using log4net;
using VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling.ProcessList;
using VELTATIA.TRS.API.Viewer.Plugin.Models.FileHandling;
using VELTATIA.TRS.Viewer.AuthToken;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.WCF.DMS.Domain;
using DmsFile = VELTATIA.TRS.WCF.DMS.Domain.DmsFile;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling
{
    /// <summary>
    /// Copies a document of a dossier from its DMS into the viewer cache, so the client can open
    /// it from the cache URL. One handler a file type (RegistrationName is its registration key);
    /// two requests for the same file share one copy (ProcessList).
    /// </summary>
    public abstract class AbstractCopyFile : IFileHandling
    {
        protected static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public abstract string RegistrationName { get; }

        /// <summary>
        /// The request being served.
        /// </summary>
        protected FileCopyInfo FileInfo { get; private set; }

        protected ProcessFile ProcessFile { get; private set; }

        /// <summary>
        /// Credential of the signed-in viewer user on the dossier's DMS.
        /// </summary>
        protected DmsCredential DmsCredential { get; private set; }

        /// <summary>
        /// Folder the cached copies go to (the cache location).
        /// </summary>
        protected string SessionFolder { get; private set; }

        protected bool IsSuccess { get; private set; }

        /// <summary>
        /// Copies the file unless a cached copy is there, then points the request at the cached copy.
        /// </summary>
        public virtual bool Copy(FileCopyInfo fileInfo)
        {
            FileInfo = fileInfo;
            SessionFolder = CacheConfiguration.Instance.GetCacheLocation();
            var user = DIContainerAccess.Instance.Resolve<IAuthenticationService>().User as TrsVwrUser;
            DmsCredential = DmsAccessUtil.CreateDmsCredential(user);

            ProcessFile = new ProcessFile(fileInfo.SourceFilePath, GetTargetFilePath(), fileInfo.DossierKey,
                                          fileInfo.Version, fileInfo.ContentType, GetObjectId(fileInfo.ObjectId));
            IsSuccess = true;
            if (IsNeededCopyFile(ProcessFile))
            {
                // A copy of the same file that is already running is waited for, not repeated.
                using (var finished = new ManualResetEventSlim(false))
                {
                    var succeeded = false;
                    ProcessFile.FinishDelegate onFinished = ok => { succeeded = ok; finished.Set(); };
                    if (ProcessList.ProcessList.CopyFile(ProcessFile, onFinished))
                    {
                        ProceedCopyFile(DmsCredential, ProcessFile);
                    }
                    finished.Wait();
                    IsSuccess = succeeded;
                }
            }

            UpdateFileInformation(fileInfo, ProcessFile);
            return ResponseContext();
        }

        /// <summary>
        /// A file is copied when its cached copy is missing or empty.
        /// </summary>
        public virtual bool IsNeededCopyFile(ProcessFile processFile)
        {
            var target = Path.Combine(SessionFolder, processFile.DestinationFile);
            return !File.Exists(target) || new System.IO.FileInfo(target).Length == 0;
        }

        public void ProceedCopyFile(DmsCredential dmsCredential, ProcessFile processFile)
        {
            DmsCredential = dmsCredential;
            var succeeded = false;
            try
            {
                ProceedCopyFile(processFile);
                succeeded = File.Exists(Path.Combine(SessionFolder, processFile.DestinationFile));
            }
            catch (Exception ex)
            {
                _log.Error($"Cannot copy '{processFile.SourceFile}' to the cache", ex);
            }
            finally
            {
                ProcessList.ProcessList.CopyFinished(processFile, succeeded);
            }
        }

        /// <summary>
        /// Downloads the DMS file into the cache, then lets the handler work on the copy.
        /// </summary>
        protected virtual void ProceedCopyFile(ProcessFile processFile)
        {
            var target = Path.Combine(SessionFolder, processFile.DestinationFile);
            var folder = Path.GetDirectoryName(target);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            var dmsFile = DmsAccessUtil.DownloadDmsFileToCacheLocation(processFile.SourceFile, target, processFile.VersionLabel,
                                                                      processFile.ObjectId, DmsCredential);
            PostProcessCopyFile(processFile, dmsFile);
        }

        protected virtual void PostProcessCopyFile(ProcessFile processFile, DmsFile dmsFile)
        {
        }

        /// <summary>
        /// The cached copy's path under the cache location, from the request URL (the part after the
        /// cache URL, else the URL's virtual path).
        /// </summary>
        protected virtual string GetTargetFilePath()
        {
            var url = (FileInfo.Url ?? string.Empty).Split('?')[0].Replace('\\', '/');
            var cacheUrl = CacheConfiguration.Instance.GetCacheUrlTrimStart().Trim('/');
            var index = string.IsNullOrEmpty(cacheUrl) ? -1 : url.IndexOf(cacheUrl, StringComparison.OrdinalIgnoreCase);
            var relative = index >= 0 ? url.Substring(index + cacheUrl.Length) : url.Replace(":", string.Empty);
            relative = relative.TrimStart('/');

            var basePath = Path.GetFullPath(SessionFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(SessionFolder, relative));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("The requested file path is outside the cache location.");
            }
            return relative;
        }

        protected virtual string GetObjectId(string rawObjectId)
        {
            return rawObjectId;
        }

        /// <summary>
        /// Points the request at the cached copy (its URL under the cache URL).
        /// </summary>
        protected virtual void UpdateFileInformation(FileCopyInfo infor, ProcessFile processFile)
        {
            infor.DestinationCachedPath = processFile.DestinationFile.Replace('\\', '/');
            infor.Destination = CacheConfiguration.Instance.GetCacheUrl().TrimEnd('/') + "/" + infor.DestinationCachedPath.TrimStart('/');
            infor.IsDMSCachePath = CacheConfiguration.Instance.IsDMSCachePath();
        }

        protected virtual bool ResponseContext()
        {
            return IsSuccess;
        }

        void IFileHandling.Copy(FileCopyInfo fileInfo)
        {
            Copy(fileInfo);
        }
    }
}
