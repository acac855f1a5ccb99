/*
 * Resolves a publication leaf node to the DMS document version behind it, and copies that file
 * into the user's session folder so a preview can open it. Its services are created lazily from
 * Unity-injected factories and cached, and each one has a setter so it can be replaced or cleared.
 * GetDocumentLeafInfo finds the leaf, reads its DMS rendition and builds a DocumentInfo.
 * RetrieveFile then gets the file from the local file cache when that is enabled and has it,
 * otherwise from the DMS repository, and fills in the local path fields. Dispose releases the
 * services afterwards.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Exceptions;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.DMS.Cache.Logic;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using static VELTATIA.TRS.DMS.Cache.Logic.FileBaseCache;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Download a version of a document from dms
    /// being used for leaf preview
    /// </summary>
    public class DocView : IDisposable
    {
        private PublicationLogic _publicationLogic;
        private IPublicationBrowserLogic _publicationBrowserService;
        private IDmsHelperUtilities _dmsHelperUtilities;
        private IServiceHelper _serviceHelper;
        private IConfig _configService;
        private const string VersionLabelConfig = "VersionLabel";
        private const string DefaultVersionLabelConfig = "DefaultVersionLabel";
        private FileBaseCache _fileBaseCache;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<PublicationLogic> GetPublicationLogic { get; set; }

        /// <summary>
        /// Publication instance of Publication Browser.
        /// </summary>
        public PublicationLogic PublicationLogicInstance
        {
            // The instance is resolved once from the factory and then reused. Assigning through
            // the setter, including null, replaces the cached instance, and a null cache makes the
            // next read call the factory again.
            get
            {
                if (_publicationLogic == null && GetPublicationLogic != null)
                {
                    _publicationLogic = GetPublicationLogic();
                }

                return _publicationLogic;
            }
            set
            {
                _publicationLogic = value;
            }
        }

        [Dependency]
        public Func<IPublicationBrowserLogic> GetPublicationBrowserService { get; set; }

        /// <summary>
        /// Instance of Pub Browser Service
        /// </summary>
        public IPublicationBrowserLogic PublicationBrowserService
        {
            get
            {
                if (_publicationBrowserService == null && GetPublicationBrowserService != null)
                {
                    _publicationBrowserService = GetPublicationBrowserService();
                }

                return _publicationBrowserService;
            }
            set
            {
                _publicationBrowserService = value;
            }

        }
        [Dependency]
        public Func<IDmsHelperUtilities> GetDmsHelperUtilities { get; set; }
        /// <summary>
        /// DmsHelper instance of Publication Browser.
        /// </summary>
        public IDmsHelperUtilities DmsHelperUtilities
        {
            get
            {
                if (_dmsHelperUtilities == null && GetDmsHelperUtilities != null)
                {
                    _dmsHelperUtilities = GetDmsHelperUtilities();
                }

                return _dmsHelperUtilities;
            }
            set
            {
                _dmsHelperUtilities = value;
            }
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// service helper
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
            set
            {
                _serviceHelper = value;
            }
        }

        [Dependency]
        public Func<IConfig> GetConfigService { get; set; }

        /// <summary>
        /// Service used for Publication config management.
        /// </summary>
        protected IConfig ConfigService
        {
            get
            {
                if (_configService == null && GetConfigService != null)
                {
                    _configService = GetConfigService();
                }

                return _configService;
            }
            set
            {
                _configService = value;
            }
        }

        /// <summary>
        /// This factory is not cached: each call invokes it again, and only Dispose calls it in
        /// this class.
        /// </summary>
        [Dependency]
        public Func<FileBusiness> GetFileService { get; set; }

        [Dependency]
        public Func<FileBaseCache> GetFileBaseCache { get; set; }

        /// <summary>
        /// The DMS file cache.
        /// </summary>
        protected FileBaseCache FileBaseCache
        {
            get
            {
                if (_fileBaseCache == null && GetFileBaseCache != null)
                {
                    _fileBaseCache = GetFileBaseCache();
                }

                return _fileBaseCache;
            }
            set
            {
                _fileBaseCache = value;
            }
        }

        /// <summary>
        /// Returns null when the leaf is not found in the publication or has no DMS document.
        /// Otherwise the returned info has already had its file retrieved locally.
        /// </summary>
        public async Task<DocumentInfo> GetDocumentLeafInfo(OpenLinkBookmarkInfo info, CancellationToken cancellationToken)
        {
            var publication = await PublicationLogicInstance.GetPublication(info.PublicationId, true);
            // SingleOrDefault yields null for an unknown node ID, and throws if more than one node
            // matches.
            var publicationLeaf = PublicationBrowserService.FilterPubNodes(publication.RootNode.ChildNodes, new[] { info.TargetNodeId }, cancellationToken).SingleOrDefault();
            if (publicationLeaf == null)
            {
                return null;
            }

            var dmsRender = DmsHelperUtilities.GetDmsRendition(publicationLeaf);
            var dmsVersion = dmsRender?.Version;
            // Because of the null-conditional chain, a missing rendition, version or document all
            // end up as a null document.
            var dmsDocument = dmsVersion?.Document;
            if (dmsDocument == null)
            {
                return null;
            }
            // Override the ContentType by Rendition ContentType
            var contentType = dmsDocument.ContentType;
            // Content type order: the document's own type, replaced by the PDF rendition's type
            // when one exists, and, if the result is still null, the rendition's own type. Since
            // dmsDocument was reached through dmsRender, dmsRender cannot be null past the check
            // above.
            if (dmsRender != null && dmsRender.PdfDmsRendition != null)
            {
                contentType = dmsRender.PdfDmsRendition.ContentType;
            }
            if (contentType == null)
            {
                contentType = dmsRender.ContentType;
            }

            // Missing creation and update dates fall back to the current time as text.
            // IsPrimaryRendition defaults to 1 when unset, and PageCount defaults to 0.
            var dmsInfo = new DocumentInfo
            {
                Dms = dmsDocument.Dms,
                Volume = dmsDocument.Volume,
                Version = dmsVersion.VersionLabel,
                InitialId = dmsDocument.InitialID,
                FileId = dmsVersion.VersionId, // version id
                ContentType = contentType,
                ReferencePath = dmsDocument.ReferencePath,
                CreatedDate = dmsDocument.CreationDate != null ? dmsDocument.CreationDate.Value.ToString() : DateTime.Now.ToString(),
                ModifiedDate = dmsVersion.UpdatedDate != null ? dmsVersion.UpdatedDate.Value.ToString() : DateTime.Now.ToString(),
                PublicationName = publicationLeaf.Publication.Name,
                PublicationKey = publicationLeaf.Publication.ID.ToString(),
                SelectedNodeId = publicationLeaf.ID,
                IsPrimaryRendition = dmsRender.IsPrimaryRendition != null ? Convert.ToInt32(dmsRender.IsPrimaryRendition.Value) : 1,
                PageCount = (int)(dmsRender.PageCount != null ? dmsRender.PageCount : 0)
            };

            // RetrieveFile returns false only when the version cannot be found by its label; its
            // other failures surface as exceptions.
            return RetrieveFile(ref dmsInfo) ? dmsInfo : null;

        }

        #region retrive file information & path
        /// <summary>
        /// Retrieve file from dms to local agent hub temporary location.
        /// </summary>
        /// <param name="dmsInfo">source from dams.</param>
        /// <returns>true if successful retrieved.</returns>
        private bool RetrieveFile(ref DocumentInfo dmsInfo)
        {
            // The session folder is created on demand, outside the try, so a failure here is not
            // logged by the catch below.
            var localTempFilePath = ServiceHelper.LoginService.SessionFolder;
            if (!Directory.Exists(localTempFilePath))
            {
                Directory.CreateDirectory(localTempFilePath);
            }

            try
            {
                // The timer wraps the whole DMS exchange. The repository is disposed when the
                // block ends, including on the early false return.
                using (LogTimerFactory.DMSTimer(Log, $"{nameof(RetrieveFile)}"))
                {
                    using (var repository = ServiceHelper.GetDmsMetaRepository())
                    {
                        // The DMS name picks the driver service endpoint, and that endpoint
                        // together with the volume name locates the volume.
                        var driverServicesEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsInfo.Dms);
                        var volume = repository.GetVolume(driverServicesEndpoint, dmsInfo.Volume);
                        // Any failure looking the version up by label is passed on to the caller.
                        var dmsFile = repository.VolumeGetDmsObjectFromLabel(volume, dmsInfo.InitialId, dmsInfo.Version) as WCF.DMS.Domain.DmsFile;

                        // Because of the as cast, a result that is not a DmsFile also ends up null
                        // here.
                        if (dmsFile == null)
                        {
                            return false;
                        }

                        var destDir = Path.GetDirectoryName(volume + dmsInfo.InitialId);
                        if (!string.IsNullOrEmpty(destDir) && !destDir.EndsWith(@"\"))
                        {
                            destDir += @"\";
                        }

                        // An empty StreamId gets a fresh GUID as its base name, so each call
                        // creates a new file. A StreamId such as abc.pdf reuses abc, so a repeated
                        // call finds the existing file and skips retrieval.
                        var temporaryFilename = string.IsNullOrEmpty(dmsInfo.StreamId)
                          ? Guid.NewGuid().ToString()
                          : Path.GetFileNameWithoutExtension(dmsInfo.StreamId);
                        var fileExt = repository.VolumeContentType2DosExt(volume, dmsInfo.ContentType);
                        // When the repository knows no DOS extension for the content type, the
                        // content type itself becomes the extension. For example, base name abc
                        // with extension pdf gives abc.pdf in the session folder.
                        fileExt = !string.IsNullOrEmpty(fileExt) ? fileExt : dmsInfo.ContentType;
                        var fileName = temporaryFilename + "." + fileExt;
                        var temporaryFilePath = Path.Combine(ServiceHelper.LoginService.SessionFolder, fileName);

                        // we don't want to perform overwrites as one of the preview threads might be using it
                        if (!File.Exists(temporaryFilePath))
                        {
                            // check the local cache before going to DMS.
                            string cacheFilePath = string.Empty;
                            cacheFilePath = FileBaseCache.GetCachePath(dmsFile, dmsInfo.ContentType);
                            // The cache is used only when it is enabled and returns a non-null
                            // path; otherwise the DMS is asked for the file.
                            if (FileBaseCache.Enabled && cacheFilePath != null)
                            {
                                File.Copy(cacheFilePath, temporaryFilePath, true);
                            }
                            else
                            {
                                // retrieve file from dms either document cache or no cache
                                var checksum = repository.FileGetChecksum(dmsFile, dmsInfo.ContentType);
                                // The checksum fetched first is passed both to the download and to
                                // the cache registration, which ties the cached entry to this
                                // content.
                                repository.FileGetFileWithContentType(dmsFile, dmsInfo.ContentType, temporaryFilePath, checksum);

                                // set dms cache information
                                repository.SetCacheFileGetStreamWithContentType(dmsFile, dmsInfo.ContentType, checksum, temporaryFilePath);
                            }

                            // If the file is still missing after either route, this is reported as
                            // access denied for this DMS, volume and document.
                            if (!File.Exists(temporaryFilePath))
                            {
                                throw new DmsAccessDeniedException(dmsInfo.Dms, dmsInfo.Volume, dmsInfo.InitialId);
                            }
                        }

                        // update dmsinfo with document content file details
                        var temporaryFileName = Path.GetFileName(temporaryFilePath);
                        // CacheId holds the full local path and StreamId just its file name, while
                        // FullPath and FileName describe the file's location in the DMS. These are
                        // set even when an existing local file was reused.
                        dmsInfo.CacheId = temporaryFilePath;
                        dmsInfo.StreamId = temporaryFileName;
                        dmsInfo.FullPath = dmsFile.FullPath;
                        dmsInfo.FileName = Path.GetFileName(dmsFile.FullPath);


                        dmsInfo.IsSuccessed = true;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Every failure inside the try is logged and rethrown unchanged, so the caller of
                // GetDocumentLeafInfo sees it.
                Log.Error("RetrieveFile threw exception: ", e);
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Disposes the publication logic, the service helper, the config service, a FileBusiness
        /// obtained by calling its factory, and the file cache, clearing each reference; the
        /// browser service and DMS helper are only cleared. Because these are read through the lazy
        /// properties, a service that was never used is created here before being disposed.
        /// </summary>
        public void Dispose()
        {
            this.PublicationLogicInstance.Dispose();
            this.PublicationLogicInstance = null;
            this.PublicationBrowserService = null;
            this.DmsHelperUtilities = null;
            this.ServiceHelper.Dispose();
            this.ServiceHelper = null;
            this.ConfigService.Dispose();
            this.ConfigService = null;
            this.GetFileService().Dispose();
            this.GetFileService = null;

            this.FileBaseCache.Dispose();
            this.FileBaseCache = null;
        }
    }
}
