/*
 * Wraps one DMS file object (a DmsFile handle) and gives it file-like behavior: opening it from
 * paths, directories, leaves or driver/object ids, and reading its content type, labels, size and
 * checksum. It also moves content between the DMS and a local temporary copy. Collaborators are
 * created through Unity-injected factory delegates, and Initialize derives the IFilePath from the
 * handle after construction. When no handle is supplied it is resolved lazily from the parent
 * folder, and each repository call opens its own meta repository and disposes it. Local edits
 * follow a fixed order: LocalCopy downloads into a temp file, Save or CopyFrom uploads a new
 * rendition and records its checksum, and Purge(false) later removes the temp file only if its
 * checksum still matches that recorded value.
 */
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Logic;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity;
using Path = System.IO.Path;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using IVolume = VELTATIA.TRS.eCTD.Core.Interface.Dms.IVolume;

namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
    /// <summary>
    /// This is the main object for file. 
    /// It will contain all of the FileSystem and Dfs (where the file contents is.)
    /// </summary>
    public class File : FileSystem, IFile
    {
        /// <summary>
        /// Cached rendition service, filled on the first read of DmsRenditionService from the
        /// GetDmsRenditionService delegate.
        /// </summary>
        private IDmsRendition _dmsRenditionService = null;
        public Func<IDmsRendition> GetDmsRenditionService { get; set; }

        /// <summary>
        /// Do not directly use, use ServiceHelper.DmsRenditionService().
        /// </summary>
        public IDmsRendition DmsRenditionService
        {
            get
            {
                // The delegate is called only while the cache is empty, so a delegate that
                // returned null is asked again on the next read, and a missing delegate leaves the
                // property null.
                if (_dmsRenditionService == null && GetDmsRenditionService != null)
                {
                    _dmsRenditionService = GetDmsRenditionService();
                }

                return _dmsRenditionService;
            }
        }

        /// <summary>
        /// Cached version service, filled lazily by DmsVersionService in the same way as the
        /// rendition service.
        /// </summary>
        private IDmsVersion _dmsVersionService = null;

        public Func<IDmsVersion> GetDmsVersionService { get; set; }

        /// <summary>
        /// Do not directly use, use ServiceHelper.DmsVersionService().
        /// </summary>
        public IDmsVersion DmsVersionService
        {
            get
            {
                if (_dmsVersionService == null && GetDmsVersionService != null)
                {
                    _dmsVersionService = GetDmsVersionService();
                }

                return _dmsVersionService;
            }
        }

        /// <summary>
        /// Cached document service, filled lazily by DmsDocumentService in the same way as the
        /// rendition service.
        /// </summary>
        private IDmsDocument _dmsDocumentService = null;
        public Func<IDmsDocument> GetDmsDocumentService { get; set; }

        /// <summary>
        /// Do not directly use, use ServiceHelper.DmsDocumentService().
        /// </summary>
        public IDmsDocument DmsDocumentService
        {
            get
            {
                if (_dmsDocumentService == null && GetDmsDocumentService != null)
                {
                    _dmsDocumentService = GetDmsDocumentService();
                }

                return _dmsDocumentService;
            }
        }

        /// <summary>
        /// Factory delegates set by Unity property injection. The file builds documents, versions,
        /// renditions, paths, drivers and new File objects through them, so they must be injected
        /// before Open, Initialize, Name, CopyTo or CreateLink use them.
        /// </summary>
        [Dependency]
        public Func<IDmsDocument> CreateDmsDocument { get; set; }
        [Dependency]
        public Func<IDmsDocument, IDmsVersion> CreateDmsVersionInstance { get; set; }
        [Dependency]
        public Func<IDmsVersion, IDmsRendition> CreateDmsRenditionInstance { get; set; }
        [Dependency]
        public Func<FileSystemInfoUtils> CreateFileSystemInfoUtils { get; set; }
        [Dependency]
        public Func<IFilePath> CreateFilePath { get; set; }
        [Dependency]
        public Func<string, DocumentType, Label[], IFilePath> CreateFilePathWith3Params { get; set; }
        [Dependency]
        public Func<IConfigurationSettings, DmsFile, ContentType, IFile> CreateFileWith3Params { get; set; }
        [Dependency]
        public Func<IDirectory, DmsFile, ContentType, IFile> CreateFileByDirectoryContentType { get; set; }
        [Dependency]
        public Func<IDirectory, DmsFile, IFile> CreateFileByDirectory { get; set; }
        [Dependency]
        public Func<IConfigurationSettings, DmsFile, IFile> CreateFileBySettings { get; set; }
        [Dependency]
        public Func<IDriver> CreateDriver { get; set; }
        /// <summary>
        /// Content type used when reading or uploading content. While it is null, ContentType
        /// derives it on first read from the handle or from the path extension.
        /// </summary>
        protected ContentType _contentType = null;

        /// <summary>
        /// The file path.
        /// </summary>
        private IPath _filePath = null;

        /// <summary>
        /// Set by Dispose(bool) so that cleanup runs a single time.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// The DMS handle. It is null until a constructor supplies it or Handle resolves it, and
        /// Delete and Dispose clear it again.
        /// </summary>
        private DmsFile _file = null;
        /// <summary>
        /// Labels used to look the handle up in the parent folder. They stay null until a
        /// constructor or the Labels property sets them.
        /// </summary>
        private Label[] _labels = null;

        /// <summary>
        /// Temp file holding the downloaded content. Deleting it removes the local copy from disk.
        /// </summary>
        private TempFile _tempFile = null;
        /// <summary>
        /// Guards InitializeLocalCopy so that concurrent callers download only one local copy.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// A  copy of the file on the hard disk located on the server.
        ///  This will get deleted after the object goes out of scope. An example of this is if you go:
        /// SPSiteItem siteItem = new SPSiteItem();
        /// To fix this you can copy the file locally and then continue with using FileInfo operations:
        /// SPSiteItem siteItem = new SPSiteItem();
        /// File file = siteItem.LocalCopy();
        /// </summary>
        protected Common.Win.IO.FileInfo _localCopy = null;

        /// <summary>
        /// Checksum of the rendition last uploaded by CopyFrom. Purge(false) keeps the local copy
        /// whenever the local checksum differs from it, including while it is still null.
        /// </summary>
        protected string _initialChecksum = null;

        /// <summary>
        /// DMS path of this file, exposed by Path. Initialize or the protected constructor sets it;
        /// otherwise it stays null.
        /// </summary>
        private IFilePath _path = null;

        #region Constructors

        /// <summary>
        /// Unity calls this parameterless constructor. It leaves handle, labels, content type and
        /// path unset. The Open overloads still work on such an instance because they use the
        /// injected factories and base services, not this instance's handle.
        /// </summary>
        [InjectionConstructor]
        public File() { }

        /// <summary>
        /// Copies the file's labels into an array at construction, so later additions or removals
        /// on the DmsFile are not seen by Labels. Throws when file is null.
        /// </summary>
        public File(IConfigurationSettings settings, DmsFile file, ContentType contentType) : base(settings)
        {
            if (file == null) throw new ArgumentNullException("file");
            _file = file;
            _labels = file.Labels.ToArray();
            _contentType = contentType;
        }

        public File(IConfigurationSettings settings, ContentType contentType) : base(settings)
        {
            _contentType = contentType;
        }

        /// <summary>
        /// Leaves _labels and _contentType null; the Labels and ContentType properties derive them
        /// on first read.
        /// </summary>
        public File(IConfigurationSettings settings, DmsFile file) : base(settings)
        {
            if (file == null) 
                throw new ArgumentNullException("file");
            _file = file;
        }

        /// <summary>
        /// Same as the settings-based constructor, except that the base class receives the parent
        /// directory instead of settings.
        /// </summary>
        public File(IDirectory parent, DmsFile file, ContentType contentType) : base(parent)
        {
            if (file == null) throw new ArgumentNullException("file");
            _file = file;
            _labels = file.Labels.ToArray();
            _contentType = contentType;
        }

        public File(IDirectory parent, DmsFile file) : base(parent)
        {
            if (file == null) throw new ArgumentNullException("file");
            _file = file;
        }

        /// <summary>
        /// Unity runs this after construction. It builds the IFilePath from the first of the
        /// handle's full names, with the native type as document type and the handle's labels (an
        /// empty array when it has none). Without a handle the path is left as it was.
        /// </summary>
        [InjectionMethod]
        public void Initialize()
        {
            DocumentType documentType = null;
            Label[] labels = null;
            if (_file != null)
            {
                using (var repository = GetServiceHelper.Value.GetDmsMetaRepository())
                {
                    // Only logs when the repository supports document types but the handle has
                    // none. The DocumentType is still built from the empty or null native type.
                    if (repository.CanSupportDocumentType(_file.DmsRepositoryName) && string.IsNullOrEmpty(_file.NativeType))
                        Log.Info("There is no document type for file [" + _file.FullPath + "]");

                    documentType = new DocumentType(_file.NativeType);
                }
                labels = _file.Labels?.ToArray() ?? (new Label[0]);

                _path = CreateFilePathWith3Params(_file.FullNames[0], documentType, labels);
            }
        }

        /// <summary>
        /// For subclasses that start from a path. Labels come from the path rather than from a
        /// handle, and Handle resolves the handle later.
        /// </summary>
        protected File(IConfigurationSettings settings, IFilePath path, ContentType contentType) : base(settings)
        {
            if (path == null) throw new ArgumentNullException("path");
            _path = path;
            _labels = path.Labels;
            _contentType = contentType;
        }

        #endregion

        #region IFile Members

        /// <summary>
        /// With no labels, the given DmsFile is wrapped as it is. Otherwise the version for the
        /// first label is looked up, and a missing version throws FileNotFoundException.
        /// </summary>
        public IFile Open(IConfigurationSettings settings, DmsFile dmsFile, ContentType contentType,
            Label[] labels)
        {
            LabelHelper labelHelper = new LabelHelper();
            if (labelHelper.IsNullOrEmpty(labels))
                return CreateFileWith3Params(settings, dmsFile, contentType);

            DmsFile file = GetFile(dmsFile, labels);
            if (file == null) throw new FileNotFoundException(dmsFile, labels);

            return CreateFileWith3Params(settings, file, contentType);
        }

        public IFile Open(IDirectory parent, DmsFile dmsFile, ContentType contentType,
            Label[] labels)
        {
            // Unlike the settings overload, a null dmsFile with empty labels also reaches the
            // not-found check and throws.
            DmsFile file = dmsFile;
            LabelHelper labelHelper = new LabelHelper();
            if (!labelHelper.IsNullOrEmpty(labels))
                file = GetFile(dmsFile, labels);
            if (file == null) throw new FileNotFoundException(dmsFile, labels);

            return CreateFileByDirectoryContentType(parent, file, contentType);
        }

        /// <summary>
        /// Returns null for a null path. File-system paths are resolved through the volume by
        /// object id, which is the full name minus the volume, and are typed by extension. Other
        /// paths go through the parent directory and the repository, and take the content type
        /// stored on the DmsFile.
        /// </summary>
        public IFile Open(IConfigurationSettings settings, IFilePath path)
        {
            if (path == null) return null;

            if (path.IsFileSystem)
            {
                IVolume volume = CreateVolume.Value.Open(settings, path);
                string objId = path.FullNameWithoutVolume;

                DmsFile file = volume.GetFileFromObjectId(objId, path.Labels);

                ContentType contentType = volume.GetContentType(path.Extension);

                return CreateFileWith3Params(settings, file, contentType);
            }
            else
            {
                IDirectory directory = CreateDirectory.Invoke().Open(settings, path.Parent);

                // A null version means no file with that name, document type and labels exists, so
                // null is returned rather than an exception.
                DmsVersion file = directory.OpenFile(path.Name, path.DocumentType, path.Labels);

                if (file == null) return null;
                else
                {
                    using (var repositoryCore = GetServiceHelper.Value.GetDmsMetaRepository())
                    {
                        // The directory yields a DmsVersion. The repository turns its volume and
                        // native object id into the DmsFile that the new File wraps, and any other
                        // object type is treated as failure.
                        DmsFile dmsFile =
                            repositoryCore.VolumeGetDmsObject(file.Volume, file.NativeObjectID) as DmsFile;
                        if (dmsFile == null)
                        {
                            string msg = $"Cannot get file: {file.NativeObjectID}";
                            throw new Exception(msg);
                        }

                        return CreateFileWith3Params(settings, dmsFile, new ContentType(dmsFile.ContentType));
                    }
                }
            }           
        }

        public IFile Open(IConfigurationSettings settings, IFilePath path, ContentType contentType)
        {
            // Paths whose full name starts with "AmazonS3" are resolved through the volume like
            // file-system paths. The caller's content type is used instead of one derived from the
            // extension.
            if (path.IsFileSystem || path.FullName.StartsWith("AmazonS3"))
            {
                IVolume volume = CreateVolume.Value.Open(settings, path);
                string objId = path.FullNameWithoutVolume;

                DmsFile file = volume.GetFileFromObjectId(objId, path.Labels);

                return CreateFileWith3Params(settings, file, contentType);
            }
            else
            {
                IDirectory directory = CreateDirectory.Invoke().Open(settings, path.Parent);
                DmsVersion file = directory.OpenFile(path.Name, path.DocumentType, path.Labels);
                if (file == null) return null;

                using (var repositoryCore = GetServiceHelper.Value.GetDmsMetaRepository())
                {
                    DmsFile dmsFile =
                            repositoryCore.VolumeGetDmsObject(file.Volume, file.NativeObjectID) as DmsFile;
                    if (dmsFile == null)
                    {
                        string msg = $"Cannot get file: {file.NativeObjectID}";
                        throw new Exception(msg);
                    }
                    // On the directory route the caller's contentType is passed on as well.
                    return CreateFileWith3Params(settings, dmsFile, contentType);
                }
            }
        }

        /// <summary>
        /// Catches every exception and returns it through the out parameter, so callers must check
        /// it. A null result with a null exception means a null path or a file that was not found;
        /// a null result with an exception means the lookup failed.
        /// </summary>
        public IFile Open(IConfigurationSettings settings, IFilePath path, out System.Exception exception)
        {
            try
            {
                exception = null;
                return this.Open(settings, path);
            }
            catch (System.Exception e)
            {
                exception = e;
            }
            return null;
        }

        /// <summary>
        /// Same exception capture as the overload above, for the overload that takes an explicit
        /// content type.
        /// </summary>
        public IFile Open(IConfigurationSettings settings, IFilePath path, ContentType contentType, out System.Exception exception)
        {
            try
            {
                exception = null;
                return this.Open(settings, path, contentType);
            }
            catch (System.Exception e)
            {
                exception = e;
            }
            return null;
        }

        /// <summary>
        /// Builds a Volume directly rather than through the CreateVolume factory. It looks the file
        /// up without labels and types it by the given extension. Any failure yields null with
        /// nothing logged.
        /// </summary>
        public IFile Open(IConfigurationSettings settings, string driver, string objectId, string extension)
        {
            try
            {
                IVolume volume = new Volume().Open(settings, driver, objectId);

                DmsFile file = volume.GetFileFromObjectId(objectId, null);

                ContentType contentType = volume.GetContentType(extension);

                return CreateFileWith3Params(settings, file, contentType);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Open file from IFile object.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public IFile Open(IConfigurationSettings settings, VELTATIA.TRS.eCTD.Core.Interface.IFile file)
        {
            // Resolves driver and volume from the interface file's handle, then fetches the file
            // by chronicle id with the leaf's labels and the current job id, if any. The result is
            // reopened with its own labels, which selects the version for the first of them.
            IDriver driver = CreateDriver().Open(settings.Context, file.Driver);
            IVolume tempVolume = driver.OpenVolume(settings, file.Handle.Version.Document.Volume);
            IVolume volume = tempVolume;
            DmsFile dmsFile =
                volume.GetFileFromChronicleId(file.ChronicleId, file.Leaf.Labels, settings.Job?.ID.ToString());

            if (dmsFile == null) return null;
            return this.Open(settings, dmsFile, file.ContentType, dmsFile.Labels.ToArray());
        }

        /// <summary>
        /// Each step is null-checked, so a missing file, driver, volume or DMS object becomes a
        /// null result. Unlike the interface-file overload, no job id is passed to the chronicle
        /// lookup.
        /// </summary>
        public IFile Open(IConfigurationSettings settings, ILeaf leaf)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            if (leaf == null) throw new ArgumentNullException("leaf");

            VELTATIA.TRS.eCTD.Core.Interface.IFile file = leaf.File;
            if (file == null) return null;

            IDriver driver = CreateDriver().Open(settings.Context, file.Driver);
            if (driver == null) return null;

            IVolume volume = driver.OpenVolume(settings, file.Handle.Version.Document.Volume);
            if (volume == null) return null;

            DmsFile dmsFile = volume.GetFileFromChronicleId(file.ChronicleId, leaf.Labels, null);
            if (dmsFile == null) return null;
            return this.Open(settings, dmsFile, file.ContentType, dmsFile.Labels.ToArray());
        }

        public virtual string Extension
        {
            get
            {
                // The volume's mapping from content type to extension comes first. The path's own
                // extension is used only when the volume returns no mapping.
                string extension = this.Volume.GetExtension(ContentType);
                if (extension == null) extension = this.Path.Extension;
                return extension;            
            }
        }

        public virtual ContentType ContentType
        {
            get
            {
                // Resolved once and then cached. It comes first from the handle's stored content
                // type when the file exists, otherwise from the volume's mapping of the path
                // extension. Reading Exists may query the repository when no handle is held yet.
                if (_contentType == null)
                {
                    if (Exists && Handle != null)
                        _contentType = new ContentType(Handle.ContentType);

                    if (_contentType == null)
                        _contentType = this.Volume.GetContentType(this.Path.Extension);
                }
                
                return _contentType;            
            }

        }

        /// <summary>
        /// With no handle held and an existing file, the parent folder is asked for the version
        /// with this name, document type and the _labels field. The repository then converts that
        /// version into a DmsFile. A failed lookup is not cached, so each later read tries again.
        /// </summary>
        public virtual DmsFile Handle
        {
            get
            {
                if (_file == null)
                {
                    if (Exists)
                    {
                        DmsVersion file = Parent.OpenFile(Path.Name, Path.DocumentType, _labels);

                        if (file == null)
                        {
                            _file = null;
                            return _file;
                        }

                        using (var repositoryCore = GetServiceHelper.Value.GetDmsMetaRepository())
                        {
                            _file = repositoryCore.VolumeGetDmsObject(file.Volume, file.NativeObjectID) as DmsFile;
                        }
                    }
                }
                return _file;
            }
        }

        /// <summary>
        /// Returns the field directly, without the lazy lookup that Handle performs.
        /// </summary>
        protected override DmsObject InternalHandle
        {
            get { return _file; }
        }

        /// <summary>
        /// Gets the size, in bytes, of the current file.
        /// </summary>
        public virtual long Length
        {
            // Any failure, including a null Handle, is logged at debug level and reported as
            // length 0, so 0 does not prove the file is empty.
            get
            {
                try
                {
                    return Handle.Size;
                }
                catch (Exception e)
                {
                    string msg = "Can't get the length of the file '" + FullName + "'.";
                    Log.Debug(msg, e);
                }
                return 0;
            }
        }

        /// <summary>
        /// Copy the file from internal IDS to a file system path.
        /// The internal file name will be used with the label appended if needed.
        /// </summary>
        /// <returns>Return full path of the new copy.</returns>
        public virtual TempFile CopyTo()
        {
            return CopyTo(Exists);
        }

        /// <summary>
        /// Copy the file from internal IDS to a file system path.
        /// The internal file name will be used with the label appended if needed.
        /// </summary>
        /// <returns>Return full path of the new copy.</returns>
        public virtual TempFile CopyTo(bool exists)
        {
            // The name is passed through FormatTitle and a temp path is reserved before any
            // download. Content is fetched in this file's content type only when exists is true
            // and a handle is available; otherwise the returned TempFile holds no DMS content. The
            // caller owns the returned TempFile.
            string file = Name;
            file = new DmsDocumentHelper().FormatTitle(file, 24, Common.Win.IO.Path.HasExtension(file));
            TempFile tempFile = new TempFile();
            string path = tempFile.GetTempFileName(file);

            if (exists && Handle != null)
            {
                try
                {
                    using (LogTimerFactory.DMSTimer(Log, "TempFile CopyTo " + path))
                    {
                        using (var repository = GetServiceHelper.Value.GetDmsMetaRepository())
                        {
                            repository.FileGetFileWithContentType(Handle, ContentType.ToString(), path, null);
                        }
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("CopyTo threw exception: ", e);
                    throw;
                }
            }
            return tempFile;
        }

        /// <summary>
        /// Name without its extension. Name may build the DMS path on first use.
        /// </summary>
        public virtual string ObjectName
        {
            get { return Common.Win.IO.Path.GetFileNameWithoutExtension(Name); }
        }

        /// <summary>
        /// A copy of the file to the target location.
        /// </summary>
        /// <returns></returns>
        public virtual DmsRendition CopyTo(IDirectory directory, DocumentType targetDocumentType,
            NextVersion targetVersion)
        {
            // Logs in to this file's volume, then uploads LocalCopy, downloading it first if
            // needed, as a new rendition in the target folder. The finally block runs
            // Purge(false), which removes the local copy only when its checksum still matches the
            // last recorded upload.
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "DmsRendition CopyTo"))
                {
                    using (var repository = GetServiceHelper.Value.GetDmsMetaRepository())
                    {
                        this.Volume.Login(Path);

                        string objName = Name;
                        DmsFolder dmsFolder = directory.Handle;
                        string fileExtensionExists = System.IO.Path.GetExtension(objName);

                        // In cause file not contain file extension applying extension from ContentType
                        if (string.IsNullOrEmpty(fileExtensionExists))
                        {
                            // Example: a name "Summary" and a content type that the volume maps to
                            // "pdf" give "Summary.pdf", so the new rendition carries an extension.
                            fileExtensionExists = repository.VolumeContentType2DosExt(Handle.Volume, ContentType.Value);
                            objName = objName + "." + fileExtensionExists;
                        }

                        Stream stream = null;
                        try
                        {
                            // Opened read-only with FileShare.Read, so other readers of the local
                            // copy are not blocked during the upload.
                            stream = new FileStream(LocalCopy.FullName, FileMode.Open, FileAccess.Read,
                                FileShare.Read);
                            DmsRendition newRendition = repository.FolderCreateRenditionWithStream(dmsFolder, stream, objName,
                                targetDocumentType, targetVersion);
                            return newRendition;
                        }
                        finally
                        {
                            if (stream != null) stream.Close();
                        }
                    }
                }
            }
            finally
            {
                Purge(false);
            }
        }

        /// <summary>
        /// A rendition of the file will be created.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public virtual DmsRendition CopyTo(IFilePath filePath, DocumentType targetDocumentType,
            NextVersion targetVersion)
        {
            // Opens the target volume, logs in and gets the target folder through
            // volume.CreateDirectory on the path's parent. The target content type is the target
            // volume's mapping of this file's extension. Copy then re-uploads the handle's content
            // under the target path's name.
            IVolume volume = CreateVolume.Value.Open(this.Settings, filePath);
            volume.Login();
            IDirectory fileLocation = volume.CreateDirectory(filePath.Parent);
            ContentType contentType = fileLocation.Volume.GetContentType(Extension);


            return Copy(Handle, fileLocation, filePath, targetDocumentType, targetVersion, ContentType, contentType);
        }

        /// <summary>
        /// A rendition of the file will be created.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public virtual DmsRendition CopyTo(IFile target, DocumentType targetDocumentType, NextVersion targetVersion)
        {
            // Without a local copy, the DMS content is copied to the target's path. With one, the
            // local file is pushed through target.CopyFrom, so local changes not yet saved here
            // reach the target.
            if (_localCopy == null)
                return CopyTo(target.Path, targetDocumentType, targetVersion);
            else
            {
                DmsRendition dmsRendition = target.CopyFrom(_localCopy, targetDocumentType, targetVersion);
                return dmsRendition;
            }
        }

        /// <summary>
        /// do not use!!!!
        /// Replaces the contents of the current file with contents from a file on the file system. 
        /// </summary>
        /// <exception cref="FileNotFoundException">
        /// The file specified in targetPath is not found.
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">
        /// You do not have sufficient permission to save files to Content storage.</exception>
        public virtual StreamWriter CreateText()
        {
            // Writing through the returned writer changes only the local temp copy. The DMS keeps
            // the old content until Save uploads it.
            return LocalCopy.CreateText();
        }
 
        /// <summary>
        /// Store the contents of a file in Content.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="targetDocumentType"></param>
        /// <param name="targetVersion"></param>
        /// <returns>Return the new rendition.</returns>
        public virtual DmsRendition CopyFrom(Common.Win.IO.FileInfo file, DocumentType targetDocumentType, NextVersion targetVersion)
        {
            // Checksums are compared first so that no new rendition is made when the DMS already
            // holds identical content. A failed comparison is ignored and leaves equalsChecksum
            // false, so the upload still happens.
            bool exists = Exists;
            bool equalsChecksum = false;
            if (exists)
            {
                try
                {
                    using (var repository = GetServiceHelper.Value.GetDmsMetaRepository())
                    {
                        string localChecksum = file.Checksum;
                        string DMSChecksum = repository.FileGetChecksumNoContentype(Handle);
                        equalsChecksum = StringHelper.Equals(localChecksum, DMSChecksum, true, true, true);
                    }
                }
                catch (Exception)
                {
                    //nothing
                }
            }

            if (!equalsChecksum)
            {
                Stream stream = null;
                try
                {
                    stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    using (LogTimerFactory.DMSTimer(Log, "CopyFrom"))
                    {
                        using (var repository = GetServiceHelper.Value.GetDmsMetaRepository())
                        {
                            // With no existing file or no handle, a new rendition is created in
                            // the parent folder under the local file's name, and its DmsFile
                            // becomes this object's handle. In both branches the rendition's
                            // checksum becomes _initialChecksum, the baseline for Purge(false).
                            if (!exists || Handle == null)
                            {
                                //The file does not exist. Create a new file
                                IDirectory parent = Parent;
                                string name = file.Name;
                                DmsRendition dmsRendition = repository.FolderCreateRenditionWithStream(parent.Handle, stream, name, targetDocumentType, targetVersion);
                                _file = repository.RenditionGetFile(dmsRendition);

                                // Initial file checksum for futher verification
                                _initialChecksum = repository.RenditionGetChecksum(dmsRendition);
                                return dmsRendition;
                            }

                            // For an existing file, a new rendition of its handle is created with
                            // targetVersion and the current content type. targetDocumentType is
                            // not passed on this route.
                            DmsRendition renditionFile = repository.FileCreateRenditionWithStream(Handle, stream,
                                targetVersion, ContentType);

                            // Initial file checksum for futher verification
                            _initialChecksum = repository.RenditionGetChecksum(renditionFile);
                            return renditionFile;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("CopyFrom threw exception: ", e);
                    throw;
                }
                finally
                {
                    // The stream is closed even when the upload throws, because the exception is
                    // rethrown after logging.
                    if (stream != null) stream.Close();
                }
            }

            // If file is already exist in DMS and checksums are the same - return primary rendition
            using (var repository = GetServiceHelper.Value.GetDmsMetaRepository())
            {
                // Matching checksums skip the upload and leave _initialChecksum untouched. The
                // primary rendition of the current version is returned instead.
                return repository.VersionGetPrimaryRendition(Version);
            }
        }

        /// <summary>
        /// Saves the file.
        /// </summary>
        public virtual void Save(DocumentType targetDocumentType, NextVersion targetVersion)
        {
            // Only a local copy can be saved; without one nothing happens. After the upload the
            // copy is purged forcibly, so the next LocalCopy read downloads the newest content.
            if (_localCopy != null)
            {
                CopyFrom(_localCopy, targetDocumentType, targetVersion);
                Purge(true);
            }
        }

        /// <summary>
        /// Each read opens a repository and asks it for the version of Handle; nothing is cached.
        /// </summary>
        public virtual DmsVersion Version
        {
            get
            {
                using (var repository = GetServiceHelper.Value.GetDmsMetaRepository())
                {
                    return repository.FileGetVersion(Handle);
                }
            }
        }

        public virtual Label[] Labels
        {
            get
            {
                // Cached after the first read: the handle's labels when the file exists, otherwise
                // the path's labels.
                if (_labels == null)
                {
                    if (Exists && Handle != null)
                        _labels = Handle.Labels.ToArray();
                    else
                        _labels = Path.Labels;
                }
                return _labels;
            }
        }

        /// <summary>
        /// Builds a document, version and rendition through the injected factories, each created
        /// from the one before. It fills them with this file's driver, volume, full name, chronicle
        /// id, times and version label. Only the rendition, marked primary, is saved explicitly.
        /// Returns null when there is no handle.
        /// </summary>
        public virtual IDmsRendition CreateLink()
        {
            DmsFile file = this.Handle;
            if (file == null) return null;

            IDmsDocument document = CreateDmsDocument();
            IDmsVersion dmsVersion = CreateDmsVersionInstance(document);
            IDmsRendition dmsRendition = CreateDmsRenditionInstance(dmsVersion);

            document.Dms = this.Volume.Driver.Name;
            document.Volume = this.Volume.Name;
            document.ReferencePath = this.FullName;
            document.InitialID = this.ChronicleId;
            document.CreationDate = this.Handle.CreationTime;
            document.DataModel.Name = document.Name;

            dmsVersion.VersionLabel = this.Handle.VersionLabel;
            dmsVersion.VersionId = this.Handle.NativeObjectID;
            dmsVersion.UpdatedDate = this.Handle.LastWriteTime;

            dmsRendition.ContentType = ContentType == null ? null : ContentType.Value;
            dmsRendition.IsPrimaryRendition = true;
            dmsRendition.Save();

            return dmsRendition;
        }

        public virtual DateTime CreationTime
        {
            get
            {
                // Reading this when Handle resolves to null throws a NullReferenceException.
                return Handle.CreationTime;
            }
        }

        /// <summary>
        /// Initializes the object for compiling. This will delete the file from DFS(only if) it already exists.
        /// This will get called when a file gets added to a module. If the file already existed
        /// from a previous compile, we want to get rid of the older version.
        /// </summary>
        /// <param name="submission"></param>
        public override void Initialize(ISubmissionBase submission)
        {
            // Deleting before a compile removes content left by an earlier compile. A failed
            // delete is reported through the compile logger for the submission, with the file's
            // full name, and does not stop the caller.
            try
            {
                Delete();
            }
            catch (Exception e)
            {
                Settings.Logger.CompileError(submission, e, "Error.Compile.DeleteFile.Failed.1", FullName);
            }
        }

        /// <summary>
        /// One logger shared by all instances of this class, named after the declaring type.
        /// </summary>
        private static readonly log4net.ILog Log =
             log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Same deletion as for compiles, but failures only go to the class log.
        /// </summary>
        public virtual void InitializeImport(ISubmissionBase submission)
        {
            try
            {
                Delete();
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled) Log.Error("InitializeImport threw exception: ", e);
            }
        }

        /// <summary>
        /// This will look in DFS and check to see if the file exists. If it does
        /// exist then the file will get deleted.
        /// </summary>
        public override void Delete()
        {
            // Deletes the DMS object of Handle. For file-system paths, the volume's cache entry
            // for the path is removed as well, so the cache matches the delete. Clearing _file
            // makes the next Handle or Exists read query the repository again. Errors are logged
            // and rethrown, and the local copy is not touched.
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "Delete"))
                {
                    using (var repository = GetServiceHelper.Value.GetDmsMetaRepository())
                    {
                        repository.ObjectDelete(Handle);
                        if (this.Path.IsFileSystem)
                        {
                            IVolume volume = CreateVolume.Value.Open(Settings, this.Path);
                            volume.RemoveFromCache(this.Path.FullNameWithoutVolume);
                        }
                        _file = null;
                    }
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", e);
                throw;
            }
        }

        /// <summary>
        /// do not use!!!!
        /// Gets the file path.
        /// </summary>
        [Obsolete("use Path property")]
        public IFilePath FilePath
        {
            // Returns the same object as Path.
            get { return this.Path; }
        }

        public bool Exist(IConfigurationSettings settings, IFilePath path)
        {
            // Includes the path's version labels in the check.
            return Exist(settings, path, false);
        }


        /// <summary>
        /// File-system paths ask the volume directly. For other paths the parent folder must exist
        /// and open. ignoreVersionLabel then matches only name and document type, while the default
        /// matches the full path including labels. Any exception is logged and reported as false.
        /// </summary>
        public bool Exist(IConfigurationSettings settings, IFilePath path, bool ignoreVersionLabel)
        {
            try
            {
                if (path.IsFileSystem)
                {
                    IVolume volume = CreateVolume.Value.Open(settings, path);
                    return volume.HasFile(path.FullNameWithoutVolume);
                }
                else
                {
                    IDirectory directory = CreateDirectory();

                    if (!directory.Exist(settings, path.Parent))
                        return false;

                    System.Exception exception = null;
                    IDirectory parent = directory.Open(settings, path.Parent, out exception);
                    if (parent == null)
                    {
                        return false;
                    }

                    if (ignoreVersionLabel)
                        return parent.HasFile(path.Name, path.DocumentType);
                    else
                        return parent.HasFile(path);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exist: File path " + path.FullName + " is not exist " + ex.Message);
                return false;
            }
        }

        protected virtual bool Exist(DocumentType documentType)
        {
            try
            {
                // A held handle counts as existing without asking the repository. After Delete
                // clears it, the repository is queried again.
                if (_file != null)
                {
                    return true;
                }

                using (LogTimerFactory.DMSTimer(Log, "Exist"))
                {
                    using (var repository = GetServiceHelper.Value.GetDmsMetaRepository())
                    {
                        // Logs in to the volume for this path before asking whether the parent
                        // folder contains this name with the given document type. Labels play no
                        // part in this check.
                        this.Volume.Login(Path);
                        return repository.FolderContains(Parent.Handle, Name, documentType);
                    }
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled) Log.Error("Exist threw exception: ", e);
                throw;
            }
        }

        /// <summary>
        /// This will check to see if the file exists in the data file service.
        /// </summary>
        public virtual bool Exists
        {
            // Uses the document type from the path.
            get { return Exist(this.Path.DocumentType); }
        }

        /// <summary>
        /// Retrieves a local copy of the item.
        /// The copy gets accessed via this object. After the copy gets saved, another copy
        /// will be retrieved which contains the latest version.
        /// NOTE: This is not a public function since you must use the concrete types properly.
        /// </summary>
        /// <returns></returns>
        public virtual Common.Win.IO.FileInfo LocalCopy
        {
            get
            {
                // Reading this property may download the content; HasLocalCopy tests for a copy
                // without that cost.
                InitializeLocalCopy();
                return _localCopy;
            }
        }

        public void InitializeLocalCopy()
        {
            // Double-checked locking: the unlocked test skips the lock once a copy exists, and the
            // test inside the lock stops a second thread from downloading again after the first
            // has finished.
            if (_localCopy == null)
            {
                lock (_lockObject) // Only once to retrieve a local copy at a time.
                {
                    // We might have got a local copy before we locked the function.
                    if (_localCopy == null)
                    {
                        Log.Info(string.Format("{0} - {1} - {2}", "InitializeLocalCopy", _file?.Name, _file?.GetHashCode()));
                        // When the file does not exist yet, CopyTo returns a temp path with no DMS
                        // content. The local copy can then be written first and later saved as a
                        // new file.
                        _tempFile = CopyTo(Exists);
                        _localCopy = new Common.Win.IO.FileInfo(_tempFile.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Check if the file is PDF file
        /// </summary>
        public virtual bool IsPdf { get { return !(Extension.ToLower().IndexOf("pdf") == -1); } }

        /// <summary>
        /// Look at the bit-level of the file to determine the MD5 checksum.
        /// </summary>
        public virtual string Checksum
        {
            // An existing local copy comes first, so unsaved edits are reflected. Otherwise the
            // DMS checksum for the current content type is used when the file exists, and as a
            // last resort a local copy is created and hashed. The finally block calls
            // Purge(false), which keeps that copy unless it matches the last uploaded checksum.
            get
            {
                try
                {
                    using (LogTimerFactory.DMSTimer(Log, "Checksum"))
                    {
                        using (var repository = GetServiceHelper.Value.GetDmsMetaRepository())
                        {
                            if (_localCopy != null) return LocalCopy.Checksum;

                            if (Exists && Handle != null) return repository.FileGetChecksum(Handle, ContentType.ToString());

                            return LocalCopy.Checksum;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Checksum threw exception: ", e);
                    throw;
                }
                finally
                {
                    Purge(false);
                }
            }
        }

        /// <summary>
        /// Recalculate the checksum of DMS file. Has to be used only in case, when we will use CreateRenditionWithoutModifyingFile() and 
        /// update file after it.
        /// </summary>
        public virtual string RecalculateChecksum
        {
            // Unlike Checksum, an existing DMS file is hashed on the server even when a local copy
            // is held. Only when the file is missing or has no handle does it fall back to the
            // local copy.
            get
            {
                try
                {
                    using (LogTimerFactory.DMSTimer(Log, "RecalculateChecksum"))
                    {
                        using (var repository = GetServiceHelper.Value.GetDmsMetaRepository())
                        {
                            // CD 2.0 : ELNEREN Update flow Start
                            if (Exists && Handle != null) return repository.FileGetChecksum(Handle, ContentType.ToString());
                            // CD 2.0 : ELNEREN Update flow End

                            return LocalCopy.Checksum;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Recalculate checksum threw exception: ", e);
                    throw;
                }
                finally
                {
                    Purge(false);
                }
            }
        }

        public virtual string ApplicationVersion
        {
            get
            {
                // don't know know how to calculate version now. return PDF mvp version 'PDF 1.4'

                if (!(Extension.ToLower().IndexOf("pdf") == -1))
                {
                    // Returned for any extension containing "pdf" in any letter case; every other
                    // extension gives null.
                    return "PDF 1.4";
                }

                return null;
            }
        }
        /// <summary>
        /// Reports whether a local copy exists without downloading one.
        /// </summary>
        public virtual bool HasLocalCopy { get { return _localCopy != null; } }

        /// <summary>
        /// Removes any temporary data when this object goes out of scope.
        /// </summary>
        public virtual void Purge(bool forcibly)
        {
            // Without a local copy there is nothing to remove.
            if (_localCopy == null) return;

            // A non-forced purge keeps the copy when its checksum differs from the last uploaded
            // one, because the local file may hold unsaved changes. Example: after CreateText
            // writes new text, the checksums differ and the copy survives Purge(false);
            // Purge(true) removes it regardless.
            if (!forcibly)
            {
                //Purge is requested by calling outside the code - We must check if
                //file changed then it should not be purged. CD 2.0 : ELNEREN Update flow
                string checksum = _localCopy.Checksum;
                if (_initialChecksum != checksum) return;
            }

            // Deleting through _tempFile removes the file on disk. Clearing _localCopy makes the
            // next LocalCopy read download again.
            if (_tempFile != null) //the handle to delete the original file
            {
                _tempFile.Delete();
            }
            _localCopy = null;
        }

        /// <summary>
        /// Initial id of the handle. Throws when no handle can be resolved.
        /// </summary>
        public virtual string ChronicleId
        {
            get
            {
                return Handle.InitialID;
            }
        }

        /// <summary>
        /// Returns null for a null file. Empty labels fall back to the current label, and only the
        /// first label's Value is sent to the repository, so labels {A, B} select the version for
        /// A. Errors are logged and rethrown.
        /// </summary>
        public DmsFile GetFile(DmsFile file, Label[] labels)
        {
            try
            {
                if (file == null) return null;

                LabelHelper labelHelper = new LabelHelper();
                if (labelHelper.IsNullOrEmpty(labels))
                    labels = new Label[1] { labelHelper.Current };

                using (LogTimerFactory.DMSTimer(Log, "GetFile"))
                {
                    using (var repository = GetServiceHelper.Value.GetDmsMetaRepository())
                    {
                        return repository.FileGetFileVersionLabel(file, labels.FirstOrDefault()?.Value);
                    }
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled) Log.Error("GetFile threw exception: ", e);
                throw;
            }
        }

        /// <summary>
        /// The new File keeps this file's parent directory when it has one; otherwise it is built
        /// from settings. Returns null when no version has those labels.
        /// </summary>
        public virtual IFile GetFile(Label[] labels)
        {
            DmsFile file = GetFile(Handle, labels);
            if (file == null) return null;

            if (_parent == null)
                return CreateFileBySettings(Settings, file);

            return CreateFileByDirectory(_parent, file);
        }

        public override void Dispose()
        {
            // CD 2.0 : ELNEREN Update flow Start
            try { _tempFile?.Delete(); }
            catch (Exception) { }
            // CD 2.0 : ELNEREN Update flow End

            Dispose(true);
            // The temp file has already been deleted with errors ignored, and Dispose(true) has
            // purged forcibly and dropped the handle. SuppressFinalize follows because the cleanup
            // has already run.
            GC.SuppressFinalize(this);
        }

        //To dispose the object when no longer required
        private void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless, and errors raised during cleanup are
            // swallowed.
            if (!_disposed)
            {
                if (disposing)
                {
                    // CD 2.0 : ELNEREN Update flow Start
                    try
                    {
                        Purge(true);

                        _file = null;
                    }
                    catch (Exception) { }
                    // CD 2.0 : ELNEREN Update flow End
                }

                _disposed = true;
            }
        }

        public override string Name
        {
            get
            {
                // With a handle, the name comes from an IFilePath that is built once from the
                // DmsFile and then cached. The login service's user is set to this file's settings
                // user before it is built. Without a handle, the base name is used.
                if (_file != null)
                {
                    if (_filePath == null)
                    {
                        GetServiceHelper.Value.LoginService .User = _settings.User;
                        _filePath = CreateFilePath().Create(_file);
                    }
                    return _filePath.Name;
                }
                return base.Name;
            }
        }

        /// <summary>
        /// Downloads the source file in sourceContentType to a temp file, then uploads it from a
        /// read-only stream to the target folder under the target path's name. The TempFile is
        /// disposed when its using block ends, after the upload has returned the rendition.
        /// </summary>
        protected DmsRendition Copy(DmsFile sourceFile, IDirectory targetLocation, IFilePath filePath,
            DocumentType targetDocumentType, NextVersion targetVersion, ContentType sourceContentType,
            ContentType targetContentType)
        {
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "Copy"))
                {
                    using (var repository = GetServiceHelper.Value.GetDmsMetaRepository())
                    {
                        using (TempFile tempFile = new TempFile())
                        {
                            string path = tempFile.GetTempFileName(null);

                            //Save the content locally.
                            repository.FileGetFileWithContentType(sourceFile, sourceContentType.ToString(), path, null);

                            string objName = filePath.Name;

                            using (
                                FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read,
                                    FileShare.Read))
                            {
                                DmsRendition dmsRendition = repository.FolderCreateRenditionWithStream(
                                    targetLocation.Handle, fileStream, objName,
                                    targetDocumentType, targetVersion);

                                return dmsRendition;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled) Log.Error("Copy threw exception: ", e);
                throw;
            }
        }

        /// <summary>
        /// Fetched from the repository on each read, not cached.
        /// </summary>
        public virtual IList<DmsAttribute> Attributes
        {
            get
            {
                using (var repository = GetServiceHelper.Value.GetDmsMetaRepository())
                {
                    return repository.FileGetAttributes(Handle);
                }
            }
        }

        /// <summary>
        /// Calls are compiled only in DEBUG builds. The current local checksum becomes the
        /// baseline, so an unchanged copy is then removed by Purge(false).
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        internal void ConformChecksum()
        {
            _initialChecksum = _localCopy == null ? null : _localCopy.Checksum;
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private void VerifyChecksum()
        {
            if (_localCopy == null)
            {
            }
        }

        /// <summary>
        /// Path of the object in the DMS.
        /// </summary>
        protected override IPath InternalPath { get { return this.Path; } }

        /// <summary>
        /// Null until Initialize or the protected constructor sets it. Exists, Extension, Labels
        /// and other members read from it.
        /// </summary>
        public IFilePath Path { get { return _path; } }

        /// <summary>
        /// Keeps the current content type when the handle lists it. Otherwise, for PDF-like files,
        /// an exact "pdf" entry is preferred over the first entry that only contains "pdf".
        /// Example: with entries "pdf2" then "pdf" and a current type not listed, "pdf2" is taken
        /// first and then replaced by "pdf". The cached content type changes only when such a
        /// candidate is found.
        /// </summary>
        public ContentType RenewContentType()
        {
            bool isPdf = IsPdf;
            string pdfCT = null;
            // Workaround to processed file always have primary content
            // we checked all defined content type for all file and select first from list

            foreach (string ct in Handle.ContentTypes)
            {
                if (StringHelper.Equals(ct, ContentType.Value, true, true, true))
                {
                    return ContentType;
                }

                if (isPdf)
                {
                    if (StringHelper.Equals(ct, "pdf", true, true, true))
                    {
                        pdfCT = ct;
                    }
                    else if (pdfCT == null && ct.ToLower().IndexOf("pdf") > -1)
                    {
                        pdfCT = ct;
                    }
                }
            }
            if (pdfCT != null)
            {
                _contentType = new ContentType(pdfCT);
            }

            return ContentType;
        }

        /// <summary>
        /// Reads the whole file into memory and returns it as Base64. Any failure is logged at
        /// debug level and returns an empty string, the same result as an empty file.
        /// </summary>
        public virtual string ConvertFileToBinaryText(string filePath)
        {
            try
            {
                byte[] binaryData = System.IO.File.ReadAllBytes(filePath);
                return System.Convert.ToBase64String(binaryData);
            }
            catch (System.Exception ex)
            {
                Log.Debug(ex);                
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Creates or overwrites the file, then writes the decoded Base64 bytes. The file is opened
        /// before decoding, so invalid Base64 throws a FormatException after the file has already
        /// been created or truncated.
        /// </summary>
        public virtual void CreateFileFromBinaryText(string fileName, string data)
        {            
            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                var binaryData = System.Convert.FromBase64String(data);
                fs.Write(binaryData, 0, binaryData.Length);
            }
        }

        #endregion

    }
}
