// Stand-in for the storage of the "File System" DMS driver service (see FileSystemDmsService): the
// volumes are the sub-folders of one root folder of this machine, a DMS folder is a folder below a
// volume, a DMS file is a file. Object IDs are the paths inside the volume, with '\' between the
// names (the volume's root folder is "\"). There are no versions: every file is its own current
// and latest version "1.0", and its content type is its extension. A full path is the volume's
// full name and the path, "\\volume\path". A volume asks for no password of its own: a user logs
// on with a DMS mapping to this driver and volume. The search looks through the volume's files
// (document type "file") by name, path, content type, size and times. What was trashed from a
// volume's folder lies in the same folder below the volume's trash, "<root>.trash" + volume.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Implementation.MD5;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;

namespace VELTATIA.TRS.WCF.DMS.Implementation.FileSystem
{
    public class FileSystemDmsStore
    {
        public const string DriverName = "File System";
        private const char Separator = '\\';
        private const string VersionLabel = "1.0";
        private const string FileType = "file";

        // The attributes a search can ask for, with the value of a file each reads.
        private static readonly (string Name, TypeCode Type, Func<System.IO.FileInfo, string, object> Value)[] SearchAttributes =
        {
            ("Name", TypeCode.String, (info, id) => info.Name),
            ("Path", TypeCode.String, (info, id) => id),
            ("ContentType", TypeCode.String, (info, id) => info.Extension.TrimStart('.').ToLowerInvariant()),
            ("Size", TypeCode.Int64, (info, id) => info.Length),
            ("CreationTime", TypeCode.DateTime, (info, id) => info.CreationTime),
            ("LastWriteTime", TypeCode.DateTime, (info, id) => info.LastWriteTime)
        };

        public FileSystemDmsStore(string rootPath)
        {
            RootPath = Path.GetFullPath(rootPath);
            Directory.CreateDirectory(RootPath);
        }

        public string RootPath { get; }

        #region Volumes

        public ListDmsVolumeResponse GetVolumes(DmsCredential credential)
        {
            return new ListDmsVolumeResponse(Directory.GetDirectories(RootPath).OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => ToVolume(Path.GetFileName(d))).ToList());
        }

        public DmsVolumeResponse GetVolume(DmsCredential credential, string name)
        {
            return new DmsVolumeResponse(ToVolume(VolumeDirectory(name, true) == null ? null : VolumeName(name)));
        }

        public VoidResponse VolumeLogin(DmsCredential credential, DmsVolume volume, string username, string password, bool @bool)
        {
            VolumeDirectory(volume.Name, false);
            volume.IsLoggedOn = true;
            volume.LogOnName = username;
            return new VoidResponse();
        }

        public IntResponse VolumeTryLogin(DmsCredential credential, DmsVolume volume, string objectId)
        {
            VolumeDirectory(volume.Name, false);
            var name = VolumeName(volume.Name);
            var mapped = credential?.DmsMappings != null && credential.DmsMappings.Any(m =>
                (string.IsNullOrEmpty(m.Dms) || string.Equals(m.Dms, DriverName, StringComparison.OrdinalIgnoreCase))
                && (m.Volume == "*" || string.Equals(VolumeName(m.Volume), name, StringComparison.OrdinalIgnoreCase)));
            return new IntResponse(mapped ? 0 : -1);
        }

        public VoidResponse VolumeLogout(DmsCredential credential, DmsVolume volume)
        {
            volume.IsLoggedOn = false;
            return new VoidResponse();
        }

        public BoolResponse VolumeHasAccess(DmsCredential credential, DmsVolume volume, string path)
        {
            var fullPath = LocalPath(volume, path);
            return new BoolResponse { Result = Directory.Exists(fullPath) || File.Exists(fullPath) };
        }

        public DmsFolderResponse VolumeGetRootFolder(DmsCredential credential, DmsVolume volume)
        {
            return new DmsFolderResponse { Result = ToFolder(volume, string.Empty) };
        }

        public ListDmsFolderResponse VolumeGetDmsFolders(DmsCredential credential, DmsVolume volume, string path)
        {
            var id = ObjectId(path);
            IList<DmsFolder> folders = Directory.Exists(LocalPath(volume, id)) ? new List<DmsFolder> { ToFolder(volume, id) } : new List<DmsFolder>();
            return new ListDmsFolderResponse(folders);
        }

        public DmsObjectResponse VolumeGetDmsObject(DmsCredential credential, DmsVolume volume, string objectID)
        {
            return new DmsObjectResponse { Result = ToObject(volume, ObjectId(objectID)) };
        }

        public DmsObjectResponse VolumeGetDmsObjectFromID(DmsCredential credential, DmsVolume volume, string objectID)
        {
            return VolumeGetDmsObject(credential, volume, objectID);
        }

        public DmsObjectResponse VolumeGetDmsObjectFromLabel(DmsCredential credential, DmsVolume volume, string initialID, string versionLabel)
        {
            // A file has only version "1.0"; asking for another label finds nothing.
            var dmsObject = ToObject(volume, ObjectId(initialID));
            return new DmsObjectResponse { Result = string.IsNullOrEmpty(versionLabel) || versionLabel == VersionLabel || dmsObject is DmsFolder ? dmsObject : null };
        }

        public ListStringResponse VolumeDosExt2ContentType(DmsCredential credential, DmsVolume volume, string dosExtension)
        {
            return new ListStringResponse { Result = new List<string> { (dosExtension ?? string.Empty).TrimStart('.').ToLowerInvariant() } };
        }

        public StringResponse VolumeContentType2DosExt(DmsCredential credential, DmsVolume volume, string contentType)
        {
            return new StringResponse { Result = (contentType ?? string.Empty).ToLowerInvariant() };
        }

        public DmsFileResponse VolumeGetDmsFileFromPath(DmsCredential credential, DmsVolume volume, string path, string contentType)
        {
            var id = ObjectId(path);
            return new DmsFileResponse { Result = File.Exists(LocalPath(volume, id)) ? ToFile(volume, id) : null };
        }

        public DmsFolderResponse VolumeCreateFolder(DmsCredential credential, DmsVolume volume, string fullName, string nativeType)
        {
            var id = ObjectId(fullName);
            var parent = Path.GetDirectoryName(LocalPath(volume, id));
            if (!Directory.Exists(parent))
                throw new DirectoryNotFoundException("The parent folder of " + fullName + " does not exist");
            Directory.CreateDirectory(LocalPath(volume, id));
            return new DmsFolderResponse { Result = ToFolder(volume, id) };
        }

        public DmsFolderResponse VolumeCreateFolderCascade(DmsCredential credential, DmsVolume volume, string fullPath, bool cascade, string nativeType)
        {
            if (!cascade) return VolumeCreateFolder(credential, volume, fullPath, nativeType);
            var id = ObjectId(fullPath);
            Directory.CreateDirectory(LocalPath(volume, id));
            return new DmsFolderResponse { Result = ToFolder(volume, id) };
        }

        public VoidResponse VolumeDelete(DmsCredential credential, DmsVolume volume, DmsFile dmsFile)
        {
            File.Delete(LocalPath(volume, dmsFile.ObjectID));
            return new VoidResponse();
        }

        public VoidResponse VolumeDeleteWithCascade(DmsCredential credential, DmsVolume volume, DmsFolder dmsFolder, bool cascade)
        {
            Directory.Delete(LocalPath(volume, dmsFolder.ObjectID), cascade);
            return new VoidResponse();
        }

        #endregion

        #region Search

        public NativeDocTypesResponse VolumeGetNativeDocTypes(DmsCredential credential, DmsVolume volume)
        {
            return new NativeDocTypesResponse(new List<string> { FileType });
        }

        public ListAttributeTypeResponse VolumeGetSearchCriteria(DmsCredential credential, DmsVolume volume)
        {
            return new ListAttributeTypeResponse(SearchAttributes.Select(a => new AttributeType { Name = a.Name, KnownName = a.Name, ValueType = a.Type }).ToList());
        }

        public ListStringResponse GetSearchCriteria(DmsCredential credential) => new ListStringResponse { Result = SearchAttributes.Select(a => a.Name).ToList() };

        // The attributes a file has in the volume's listings (those a search reads), for custom columns.
        public ListStringResponse VolumeGetAttributeList(DmsCredential credential, DmsVolume volume, string nativeDocType) => GetSearchCriteria(credential);

        /// <summary>
        /// The files of the volume (all its folders) that meet the conditions, read left to right
        /// (each condition joins the ones before it with its And / Or). The PDF display modes keep
        /// only PDF files; a file has one version, so the other modes show each file once.
        /// </summary>
        public ListDmsDocumentInfoResponse VolumeSearch(DmsCredential credential, DmsVolume volume, string nativeDocType, IList<SearchCondition> searchConditions, DisplayMode displayMode)
        {
            var directory = VolumeDirectory(volume.Name, false);
            var pdfOnly = displayMode == DisplayMode.ShowCurrentPdfRendition || displayMode == DisplayMode.ShowAllPdfVersions;
            var found = new List<DmsDocumentInfo>();
            if (!string.IsNullOrEmpty(nativeDocType) && !string.Equals(nativeDocType, FileType, StringComparison.OrdinalIgnoreCase))
                return new ListDmsDocumentInfoResponse(found);

            foreach (var path in Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal))
            {
                var info = new System.IO.FileInfo(path);
                var id = ObjectId(Path.GetRelativePath(directory, path).Replace(Path.DirectorySeparatorChar, Separator));
                if (pdfOnly && !info.Extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                    continue;

                bool? match = null;
                foreach (var condition in searchConditions ?? new List<SearchCondition>())
                {
                    var attribute = SearchAttributes.FirstOrDefault(a => string.Equals(a.Name, condition.AttributeType?.Name, StringComparison.OrdinalIgnoreCase));
                    if (attribute.Name == null)
                        throw new ArgumentException("The File System DMS has no attribute " + condition.AttributeType?.Name);
                    var meets = Meets(attribute.Value(info, id), condition.ComparisonOperator, condition.AttributeValue);
                    match = match == null ? meets : condition.Logic == LogicOperator.Or ? match.Value || meets : match.Value && meets;
                }

                if (match != false)
                    found.Add(ToDocumentInfo(volume, id, info));
            }

            return new ListDmsDocumentInfoResponse(found);
        }

        private static bool Meets(object value, ComparisonOperator comparison, string searchValue)
        {
            if (comparison == ComparisonOperator.Cnt || comparison == ComparisonOperator.Ncnt)
            {
                // "LIKE": '%' and '*' stand for any text; without them the value is looked for anywhere.
                var escaped = Regex.Escape(searchValue ?? string.Empty);
                var wildcards = escaped.Replace("%", ".*").Replace(@"\*", ".*");
                var like = Regex.IsMatch(Convert.ToString(value, CultureInfo.InvariantCulture), wildcards == escaped ? escaped : "^" + wildcards + "$", RegexOptions.IgnoreCase);
                return comparison == ComparisonOperator.Cnt ? like : !like;
            }

            int order = value is string text
                ? string.Compare(text, searchValue, StringComparison.OrdinalIgnoreCase)
                : Comparer<object>.Default.Compare(value, Convert.ChangeType(searchValue, value.GetType(), CultureInfo.InvariantCulture));
            switch (comparison)
            {
                case ComparisonOperator.Eq: return order == 0;
                case ComparisonOperator.Ne: return order != 0;
                case ComparisonOperator.Gt: return order > 0;
                case ComparisonOperator.Ge: return order >= 0;
                case ComparisonOperator.Lt: return order < 0;
                default: return order <= 0;
            }
        }

        #endregion

        #region Folders

        public DmsFolderResponse SelectSingleFolder(DmsCredential credential, string fullName)
        {
            var split = SplitFullName(credential, fullName);
            var volume = ToVolume(split.Volume);
            return new DmsFolderResponse { Result = Directory.Exists(LocalPath(volume, split.Path)) ? ToFolder(volume, ObjectId(split.Path)) : null };
        }

        public ListDmsObjectResponse FolderGetChildren(DmsCredential credential, DmsFolder folder)
        {
            return new ListDmsObjectResponse(Children(folder, true, true).ToList());
        }

        public ListDmsFolderResponse FolderGetFolders(DmsCredential credential, DmsFolder folder)
        {
            return new ListDmsFolderResponse(Children(folder, true, false).Cast<DmsFolder>().ToList());
        }

        public BoolResponse FolderHasChildren(DmsCredential credential, DmsFolder folder, bool includeFiles, bool includeFolders)
        {
            return new BoolResponse { Result = Children(folder, includeFolders, includeFiles).Any() };
        }

        public DmsFolderResponse FolderSelectSingleFolder(DmsCredential credential, DmsFolder folder, string path)
        {
            var id = Combine(folder.ObjectID, path);
            return new DmsFolderResponse { Result = Directory.Exists(LocalPath(folder.Volume, id)) ? ToFolder(folder.Volume, id) : null };
        }

        public DmsFileResponse FolderGetDmsFileFromPath(DmsCredential credential, DmsFolder folder, string path, string contentType)
        {
            var id = Combine(folder.ObjectID, path);
            return new DmsFileResponse { Result = File.Exists(LocalPath(folder.Volume, id)) ? ToFile(folder.Volume, id) : null };
        }

        public DmsFolderResponse FolderCreateFolder(DmsCredential credential, DmsFolder folder, string path)
        {
            var id = Combine(folder.ObjectID, path);
            Directory.CreateDirectory(LocalPath(folder.Volume, id));
            return new DmsFolderResponse { Result = ToFolder(folder.Volume, id) };
        }

        public DmsFileResponse FolderCreateFile(DmsCredential credential, DmsFolder folder, string name, string contentType, string nativeType, string initialVersion)
        {
            var id = Combine(folder.ObjectID, WithExtension(name, contentType));
            var localPath = LocalPath(folder.Volume, id);
            if (File.Exists(localPath))
                throw new IOException("The file " + name + " already exists");
            File.WriteAllBytes(localPath, Array.Empty<byte>());
            return new DmsFileResponse { Result = ToFile(folder.Volume, id) };
        }

        public DmsFolderResponse FolderCreateFolderWithNativeType(DmsCredential credential, DmsFolder folder, string name, string nativeType)
        {
            return FolderCreateFolder(credential, folder, name);
        }

        public CreateRenditionWithResponse FolderCreateRenditionWithStream(FolderCreateRenditionWithStreamRequest request)
        {
            var id = Combine(request.Folder.ObjectID, WithExtension(request.Path, request.DmsContentType));
            var localPath = LocalPath(request.Folder.Volume, id);
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));
            using (var file = File.Create(localPath))
                request.Stream.CopyTo(file);
            return new CreateRenditionWithResponse { Result = ToRendition(ToFile(request.Folder.Volume, id)) };
        }

        public DmsObjectResponse ObjectGetParent(DmsCredential credential, DmsObject obj)
        {
            var id = ObjectId(obj.ObjectID);
            return new DmsObjectResponse { Result = id.Length == 0 ? null : ToFolder(obj.Volume, Parent(id)) };
        }

        public DmsFolderResponse FolderRename(DmsCredential credential, DmsFolder folder, string newName)
        {
            var id = Combine(Parent(folder.ObjectID), newName);
            Directory.Move(LocalPath(folder.Volume, folder.ObjectID), LocalPath(folder.Volume, id));
            return new DmsFolderResponse { Result = ToFolder(folder.Volume, id) };
        }

        public VoidResponse FolderDelete(DmsCredential credential, DmsFolder folder, bool recursive)
        {
            Directory.Delete(LocalPath(folder.Volume, folder.ObjectID), recursive);
            return new VoidResponse();
        }

        #endregion

        #region Files

        public StreamMessageResponse FileGetFile(FileGetFileRequest request)
        {
            return new StreamMessageResponse { Stream = File.OpenRead(LocalPath(request.DmsFile.Volume, request.DmsFile.ObjectID)) };
        }

        public StreamMessageResponse FileGetFileWithContentType(FileGetFileWithContentTypeRequest request)
        {
            return new StreamMessageResponse { Stream = File.OpenRead(LocalPath(request.DmsFile.Volume, request.DmsFile.ObjectID)) };
        }

        public StreamMessageResponse FileGetFileWithContentTypeEx(FileGetFileWithContentTypeRequest request)
        {
            return FileGetFileWithContentType(request);
        }

        public VoidMessageResponse FileCheckInWithPath(FileCheckInWithPathRequest request)
        {
            var target = LocalPath(request.File.Volume, request.File.ObjectID);
            if (request.Stream != null)
            {
                using (var file = File.Create(target))
                    request.Stream.CopyTo(file);
            }
            else
            {
                File.Copy(request.LocalPath, target, true);
            }

            return new VoidMessageResponse();
        }

        public DmsFileResponse RenditionGetFile(DmsCredential credential, DmsRendition rendition)
        {
            return new DmsFileResponse { Result = ToFile(rendition.Volume, rendition.FileObjectID) };
        }

        public DmsFileResponse FileGetFileVersionLabel(DmsCredential credential, DmsFile file, string versionLabel)
        {
            return new DmsFileResponse { Result = versionLabel == VersionLabel ? ToFile(file.Volume, file.ObjectID) : null };
        }

        /// <summary>
        /// A file's attributes, named as the viewer reads a stored document's: its name, creation
        /// and modification times (sortable text), version label, and its size in bytes.
        /// </summary>
        public ListDmsAttributeResponse FileGetAttributes(DmsCredential credential, DmsFile file)
        {
            var info = new System.IO.FileInfo(LocalPath(file.Volume, file.ObjectID));
            if (!info.Exists)
                throw new FileNotFoundException("No file " + file.FullPath);
            return new ListDmsAttributeResponse(new List<DmsAttribute>
            {
                new DmsAttribute { Name = "object_name", Values = new List<object> { info.Name } },
                new DmsAttribute { Name = "r_creation_date", Values = new List<object> { info.CreationTime.ToString("s", CultureInfo.InvariantCulture) } },
                new DmsAttribute { Name = "r_modify_date", Values = new List<object> { info.LastWriteTime.ToString("s", CultureInfo.InvariantCulture) } },
                new DmsAttribute { Name = "r_version_label", Values = new List<object> { VersionLabel } },
                new DmsAttribute { Name = "Size", Values = new List<object> { info.Length.ToString(CultureInfo.InvariantCulture) } }
            });
        }

        public StringResponse FileGetChecksumNoContentype(DmsCredential credential, DmsFile file)
        {
            return FileGetChecksum(credential, file, file.ContentType);
        }

        // Files are not locked: checking out and undoing it only confirm that the file is there.
        public VoidResponse FileCheckOut(DmsCredential credential, DmsFile file)
        {
            return File.Exists(LocalPath(file.Volume, file.ObjectID)) ? new VoidResponse() : throw new FileNotFoundException("No file " + file.FullPath);
        }

        public VoidResponse FileUndoCheckOut(DmsCredential credential, DmsFile file)
        {
            return FileCheckOut(credential, file);
        }

        public StringResponse FileGetChecksum(DmsCredential credential, DmsFile file, string contentType)
        {
            return new StringResponse { Result = new DmsMD5().GetMD5(LocalPath(file.Volume, file.ObjectID)) };
        }

        public DateTimeResponse FileGetModifiedTime(DmsCredential credential, DmsFile file, string contentType)
        {
            return new DateTimeResponse { Result = File.GetLastWriteTime(LocalPath(file.Volume, file.ObjectID)) };
        }

        // A file's attributes are the ones a search reads, with the file's values.
        public DmsFileResponse FileCopyTo(DmsCredential credential, DmsFile sourceFile, DmsFolder targetLocation, string objectName, string docType, string initialVersion)
        {
            var id = Combine(targetLocation.ObjectID, string.IsNullOrEmpty(objectName) ? sourceFile.Name : objectName);
            File.Copy(LocalPath(sourceFile.Volume, sourceFile.ObjectID), LocalPath(targetLocation.Volume, id));
            return new DmsFileResponse { Result = ToFile(targetLocation.Volume, id) };
        }

        public DmsFileResponse FileMoveTo(DmsCredential credential, DmsFile sourceFile, DmsFolder targetLocation, string objectName, string initialVersion)
        {
            var id = Combine(targetLocation.ObjectID, string.IsNullOrEmpty(objectName) ? sourceFile.Name : objectName);
            File.Move(LocalPath(sourceFile.Volume, sourceFile.ObjectID), LocalPath(targetLocation.Volume, id));
            return new DmsFileResponse { Result = ToFile(targetLocation.Volume, id) };
        }

        public VoidResponse FileRename(DmsCredential credential, DmsFile file, string desPath)
        {
            File.Move(LocalPath(file.Volume, file.ObjectID), LocalPath(file.Volume, Combine(Parent(file.ObjectID), desPath)));
            return new VoidResponse();
        }

        public VoidResponse FileSetReadOnly(DmsCredential credential, DmsFile file, bool isReadOnly)
        {
            var info = new System.IO.FileInfo(LocalPath(file.Volume, file.ObjectID));
            info.IsReadOnly = isReadOnly;
            return new VoidResponse();
        }

        #endregion

        #region Trash

        /// <summary>
        /// The folders and files trashed from the folder, each under the path it had in the volume;
        /// a type, when given, keeps only the objects of that native type ("folder" or "file").
        /// </summary>
        public ListDmsObjectResponse TrashRetrieve(DmsCredential credential, DmsFolder folder, string type)
        {
            var id = ObjectId(folder.ObjectID);
            var volumeDirectory = VolumeDirectory(folder.Volume.Name, false);
            var directory = Path.Combine(RootPath + ".trash", Path.GetFileName(volumeDirectory)) + LocalPath(folder.Volume, id).Substring(volumeDirectory.Length);
            IList<DmsObject> trashed = new List<DmsObject>();
            foreach (var entry in Directory.Exists(directory) ? Directory.GetFileSystemEntries(directory).OrderBy(e => e, StringComparer.Ordinal) : Enumerable.Empty<string>())
            {
                var info = Directory.Exists(entry) ? (System.IO.FileSystemInfo)new System.IO.DirectoryInfo(entry) : new System.IO.FileInfo(entry);
                var contentType = info.Extension.TrimStart('.').ToLowerInvariant();
                DmsObject dmsObject = info is System.IO.FileInfo file
                    ? new DmsFile { ContentType = contentType, ContentTypes = new List<string> { contentType }, Size = file.Length, IsReadOnly = file.IsReadOnly, IsCurrent = true, IsLatest = true, VersionLabel = VersionLabel, Versions = new List<string> { VersionLabel }, HasContent = true }
                    : new DmsFolder { HasVersions = false, ParentObjectId = Separator + id };
                Fill(dmsObject, folder.Volume, Combine(id, info.Name), info.Name, info, dmsObject is DmsFile ? FileType : "folder");
                if (string.IsNullOrEmpty(type) || string.Equals(type, dmsObject.NativeType, StringComparison.OrdinalIgnoreCase))
                    trashed.Add(dmsObject);
            }

            return new ListDmsObjectResponse(trashed);
        }

        #endregion

        #region Names and settings

        public SplitFullNameResponse SplitFullName(DmsCredential credential, string name)
        {
            // A full name is "\\volume\path"; the leading backslashes are optional.
            var parts = (name ?? string.Empty).TrimStart(Separator).Split(new[] { Separator }, 2);
            var response = new SplitFullNameResponse { Driver = DriverName, Volume = parts[0], Path = parts.Length > 1 ? parts[1] : string.Empty };
            response.Result = !string.IsNullOrEmpty(response.Volume) && VolumeDirectory(response.Volume, true) != null;
            return response;
        }

        public CombineFullNameResponse CombineFullName(DmsCredential credential, string driver, string volume, string path)
        {
            var fullName = new string(Separator, 2) + VolumeName(volume);
            if (!string.IsNullOrEmpty(path)) fullName += Separator + path.Trim(Separator);
            return new CombineFullNameResponse { FullName = fullName, Result = true };
        }

        public StringResponse GetName(DmsCredential credential) => new StringResponse { Result = DriverName };
        public StringResponse GetInstanceName(DmsCredential credential) => new StringResponse { Result = DriverName };
        public StringResponse GetConfigValue(string key) => new StringResponse { Result = System.Configuration.ConfigurationManager.AppSettings[key] };
        public ListStringResponse GetContentTypesConfigs(DmsCredential credential) => new ListStringResponse { Result = new List<string>() };
        public ListCharResponse GetInvalidNameChars(DmsCredential credential) => new ListCharResponse { Result = Path.GetInvalidFileNameChars().ToList() };
        public ListCharResponse GetInvalidFileNameChars(DmsCredential credential) => new ListCharResponse { Result = Path.GetInvalidFileNameChars().ToList() };
        public ListCharResponse GetInvalidFolderNameChars(DmsCredential credential) => new ListCharResponse { Result = Path.GetInvalidFileNameChars().ToList() };
        public BoolResponse GetIsCaseSensitive(DmsCredential credential) => new BoolResponse { Result = !OperatingSystem.IsWindows() };
        public BoolResponse GetCanSupportVersion(DmsCredential credential) => new BoolResponse { Result = false };
        public BoolResponse GetCanSupportDocumentType(DmsCredential credential) => new BoolResponse { Result = false };
        public BoolResponse GetCanSupportAttribute(DmsCredential credential) => new BoolResponse { Result = false };
        public BoolResponse GetCanSupportRendition(DmsCredential credential) => new BoolResponse { Result = false };
        public BoolResponse GetCanSupportDirectCopy(DmsCredential credential) => new BoolResponse { Result = true };
        public BoolResponse GetCanSupportSearchFreeText(DmsCredential credential) => new BoolResponse { Result = false };
        public BoolResponse GetCanSupportCustomColumn(DmsCredential credential) => new BoolResponse { Result = true };
        public BoolResponse GetIsVolumeSearchCriteria(DmsCredential credential) => new BoolResponse { Result = true };
        public BoolResponse GetVersioningControllable(DmsCredential credential) => new BoolResponse { Result = false };
        public BoolResponse GetWindowsAuthEnabled(DmsCredential credential) => new BoolResponse { Result = false };
        public BoolResponse GetIsRequiredLoginLocation(DmsCredential credential) => new BoolResponse { Result = false };
        public IntResponse GetMaxPathLength(DmsCredential credential) => new IntResponse { Result = 4096 };
        public IntResponse GetMaxFileNameLength(DmsCredential credential) => new IntResponse { Result = 255 };

        #endregion

        #region Paths and domain objects

        private static string VolumeName(string name) => (name ?? string.Empty).TrimStart(Separator);

        private string VolumeDirectory(string name, bool orNull)
        {
            var volumeName = VolumeName(name);
            var directory = Path.Combine(RootPath, volumeName);
            if (volumeName.Length > 0 && volumeName.IndexOfAny(new[] { Separator, '/' }) < 0 && Directory.Exists(directory))
                return directory;
            if (orNull) return null;
            throw new DirectoryNotFoundException("No volume " + name);
        }

        private static string ObjectId(string path) => (path ?? string.Empty).Replace('/', Separator).Trim(Separator);

        private static string Combine(string folderId, string name) => ObjectId(ObjectId(folderId) + Separator + ObjectId(name));

        private static string Parent(string objectId)
        {
            var id = ObjectId(objectId);
            var index = id.LastIndexOf(Separator);
            return index < 0 ? string.Empty : id.Substring(0, index);
        }

        private static string WithExtension(string name, string contentType) =>
            string.IsNullOrEmpty(contentType) || name.EndsWith("." + contentType, StringComparison.OrdinalIgnoreCase) ? name : name + "." + contentType;

        private string LocalPath(DmsVolume volume, string objectId)
        {
            var id = ObjectId(objectId);
            if (id.Split(Separator).Any(part => part == ".."))
                throw new UnauthorizedAccessException("The path " + objectId + " leaves its volume");
            var directory = VolumeDirectory(volume.Name, false);
            return id.Length == 0 ? directory : Path.Combine(directory, id.Replace(Separator, Path.DirectorySeparatorChar));
        }

        private IEnumerable<DmsObject> Children(DmsFolder folder, bool folders, bool files)
        {
            var directory = LocalPath(folder.Volume, folder.ObjectID);
            var id = ObjectId(folder.ObjectID);
            IEnumerable<DmsObject> children = Enumerable.Empty<DmsObject>();
            if (folders)
                children = children.Concat(Directory.GetDirectories(directory).OrderBy(d => d, StringComparer.Ordinal)
                    .Select(d => ToFolder(folder.Volume, Combine(id, Path.GetFileName(d)))));
            if (files)
                children = children.Concat(Directory.GetFiles(directory).OrderBy(f => f, StringComparer.Ordinal)
                    .Select(f => ToFile(folder.Volume, Combine(id, Path.GetFileName(f)))));
            return children;
        }

        private DmsVolume ToVolume(string name)
        {
            if (name == null) return null;
            var volume = new DmsVolume { Name = name };
            volume.RootFolder = ToFolder(volume, string.Empty);
            return volume;
        }

        private DmsObject ToObject(DmsVolume volume, string id)
        {
            var localPath = LocalPath(volume, id);
            if (Directory.Exists(localPath)) return ToFolder(volume, id);
            return File.Exists(localPath) ? ToFile(volume, id) : null;
        }

        private DmsFolder ToFolder(DmsVolume volume, string id)
        {
            var info = new System.IO.DirectoryInfo(LocalPath(volume, id));
            var folder = new DmsFolder { HasVersions = false, ParentObjectId = id.Length == 0 ? null : Separator + Parent(id) };
            Fill(folder, volume, id, id.Length == 0 ? volume.Name : info.Name, info, "folder");
            return folder;
        }

        private DmsFile ToFile(DmsVolume volume, string id)
        {
            var info = new System.IO.FileInfo(LocalPath(volume, id));
            var contentType = info.Extension.TrimStart('.').ToLowerInvariant();
            var file = new DmsFile
            {
                ContentType = contentType,
                ContentTypes = new List<string> { contentType },
                Size = info.Length,
                IsReadOnly = info.IsReadOnly,
                IsCurrent = true,
                IsLatest = true,
                VersionLabel = VersionLabel,
                Versions = new List<string> { VersionLabel },
                HasContent = true
            };
            Fill(file, volume, id, info.Name, info, "file");
            return file;
        }

        private DmsDocumentInfo ToDocumentInfo(DmsVolume volume, string id, System.IO.FileInfo info)
        {
            var contentType = info.Extension.TrimStart('.').ToLowerInvariant();
            return new DmsDocumentInfo
            {
                ObjectID = Separator + id,
                InitialID = Separator + id,
                Name = info.Name,
                NativeType = FileType,
                CreationTime = info.CreationTime,
                LastWriteTime = info.LastWriteTime,
                FullNames = new List<string> { new string(Separator, 2) + volume.Name + Separator + id },
                ContentType = new ContentType(contentType),
                DosExtension = contentType,
                Length = info.Length,
                Labels = new List<Label> { new Label { Value = VersionLabel } },
                Attributes = SearchAttributes.Select(a => new DmsAttributeInfo(a.Name, new List<object> { a.Value(info, id) })
                    { AttributeType = new AttributeType { Name = a.Name, KnownName = a.Name, ValueType = a.Type } }).ToList<DmsAttributeInfo>(),
                Volume = volume
            };
        }

        private DmsRendition ToRendition(DmsFile file)
        {
            return new DmsRendition
            {
                ContentType = new ContentType(file.ContentType),
                Length = file.Size,
                CreationTime = file.CreationTime,
                LastWriteTime = file.LastWriteTime,
                DosName = file.Name,
                DosExtension = file.ContentType,
                VersionLabel = VersionLabel,
                FullNames = file.FullNames,
                IsPrimary = true,
                FilePath = file.FullPath,
                FileObjectID = file.ObjectID,
                IsReadOnly = file.IsReadOnly,
                Volume = file.Volume
            };
        }

        private static void Fill(DmsObject dmsObject, DmsVolume volume, string id, string name, System.IO.FileSystemInfo info, string nativeType)
        {
            dmsObject.ObjectID = Separator + id;
            dmsObject.NativeObjectID = dmsObject.ObjectID;
            dmsObject.InitialID = dmsObject.ObjectID;
            dmsObject.FullPath = new string(Separator, 2) + volume.Name + (id.Length == 0 ? string.Empty : Separator + id);
            dmsObject.FullNames = new List<string> { dmsObject.FullPath };
            dmsObject.Name = name;
            dmsObject.NativeType = nativeType;
            dmsObject.CreationTime = info.CreationTime;
            dmsObject.LastWriteTime = info.LastWriteTime;
            dmsObject.Volume = volume;
        }

        #endregion
    }
}
