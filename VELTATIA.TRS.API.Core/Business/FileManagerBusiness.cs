/*
 * Runs a remote file manager over the DMS: it renames, deletes, copies and moves files and
 * folders, checks names for duplicates, and decides whether the user may download, delete, rename,
 * upload into or paste into a path. Access works in two layers. The first is folder rules (denied,
 * copy, output, source and log folders) read from the RemoteFileManager section of the
 * executable's configuration file. The second applies below copy and output folders: the user's
 * privileges on eCTD submissions, found by application folder name and four-digit sequence folder.
 * Collaborators come lazily from injected factories, finished changes go to the audit trail, and
 * most public methods catch and log exceptions, then return a fallback value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using VELTATIA.TRS.API.Core.Exceptions;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Win.IO;

namespace VELTATIA.TRS.API.Core.Business

{
    /// <summary>
    /// DmsManager and DmsRepo belong to BaseDmsBusiness, which also receives the constructor's
    /// repository, manager, validation and configuration factories. This class adds the file
    /// manager's rules and auditing on top of them.
    /// </summary>
    public class FileManagerBusiness : BaseDmsBusiness
    {
        /// <summary>
        /// These are the element names of folder entries in the RemoteFileManager configuration
        /// section. GetRFMConfigFolders stores each element name as FolderType, and the checks
        /// compare against these strings. The same strings also go back to callers in
        /// ErrorMessage.Message to say which kind of folder blocked the request.
        /// </summary>
        public const string DeniedFolderConfig = "DeniedFolder";
        public const string OutputFolderConfig = "OutputFolder";
        public const string CopyFolderConfig = "CopyFolder";
        public const string SourceFolderConfig = "SourceFolder";
        public const string LogFolderConfig = "LogFolder";

        /// <summary>
        /// These message keys are returned by the submission checks. CantDownload is for the copy
        /// or output folder itself and CantDownloadMultiple for a multi-item download from it.
        /// NotAccess is for a submission without the privilege, and also for exceptions in those
        /// checks. NotAccessApp is for an application where no submission grants it.
        /// </summary>
        public const string CantDownloadConfig = "CantDownload";
        public const string CantDownloadMultipleConfig = "CantDownloadMultiple";
        public const string NotAccessConfig = "NotAccess";
        public const string NotAccessAppConfig = "NotAccessApp";
        private DmsListViewBusiness _dmsListViewBusiness;

        protected IPluginPackage PluginPackage { get; }

        [Dependency]
        protected Func<DmsListViewBusiness> DmsListViewBusinessFunc { get; set; }
        /// <summary>
        /// The view business is created from DmsListViewBusinessFunc on first read and kept for the
        /// life of this instance. It stays null while the factory has not been injected, so
        /// injection must happen before first use. folderBusiness, ServiceHelper, LoginService and
        /// GetProducts follow the same pattern.
        /// </summary>
        public DmsListViewBusiness DmsListViewBusiness
        {
            get
            {
                if (_dmsListViewBusiness == null && DmsListViewBusinessFunc != null)
                {
                    _dmsListViewBusiness = DmsListViewBusinessFunc();
                }
                return _dmsListViewBusiness;
            }
        }

        private FolderBusiness _folderBusiness;

        [Dependency]
        protected Func<FolderBusiness> FolderBusinessFunc { get; set; }
        public FolderBusiness folderBusiness
        {
            get
            {
                if (_folderBusiness == null && FolderBusinessFunc != null)
                {
                    _folderBusiness = FolderBusinessFunc();
                }
                return _folderBusiness;
            }
        }
        private IServiceHelper _serviceHelper;
        [Dependency]
        protected Func<IServiceHelper> ServiceHelperFunc { get; set; }

        /// <summary>
        /// Audit calls in this class call ServiceHelperFunc() directly instead of reading this
        /// cached property, so each audit asks the factory for a helper. IsExistedName and
        /// CheckDuplicatedFile use the cached one.
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && ServiceHelperFunc != null)
                {
                    _serviceHelper = ServiceHelperFunc();
                }
                return _serviceHelper;
            }
        }

        private ILoginService _loginService;

        [Dependency]
        protected Func<ILoginService> LoginServiceFunc { get; set; }

        public ILoginService LoginService
        {
            get
            {
                if (_loginService == null && LoginServiceFunc != null)
                {
                    _loginService = LoginServiceFunc();
                }
                return _loginService;
            }
        }

        private IProducts _getproducts;

        [Dependency]
        protected Func<IProducts> GetProductsFunc { get; set; }

        public IProducts GetProducts
        {
            get
            {
                if (_getproducts == null && GetProductsFunc != null)
                {
                    _getproducts = GetProductsFunc();
                }
                return _getproducts;
            }
        }
        /// <summary>
        /// Each submission check calls this factory to look up an application by its folder name
        /// and then to open it by ID. The result is not cached.
        /// </summary>
        [Dependency]
        public Func<IEctdApplication> GetEctdApplicationService { get; set; }

        private IUserService userService { get; set; }

        /// <summary>
        /// The four factories are passed to BaseDmsBusiness. The user service is kept so FileRename
        /// can find the current user's time zone.
        /// </summary>
        public FileManagerBusiness(Func<IDmsMetaRepository> dmsMetaRepositoryFactory, Func<IDmsManager> dmsManagerFactory, Func<IDmsValidation> dmsValidationFactory, Func<DmsConfigurationService> dmsConfigFactory, IUserService userService)
            : base(dmsMetaRepositoryFactory, dmsManagerFactory, dmsValidationFactory, dmsConfigFactory)
        {
            this.userService = userService;
        }

        /// <summary>
        /// Renames a file by moving it into its own parent folder under the new name, then returns
        /// the list-view model of the result. Any failure ends in this method's catch, including
        /// the not-found exceptions thrown below, so callers get null instead of an exception.
        /// </summary>
        public async Task<DmsListViewItemModel> FileRename(DmsRenameRequestModel requestModel, CancellationToken cancellationToken)
        {
            try
            {
                var serviceEndpoint = DmsManager.GetDriverServiceEndpoint(requestModel.Driver);
                var volume = DmsRepo.GetVolume(serviceEndpoint, requestModel.Volume);
                // Both lookups run before this check, so GetVolume may receive a null endpoint.
                // Each missing piece is logged on its own line, and the exception thrown here is
                // caught at the end of the method.
                if (serviceEndpoint == null || volume == null)
                {
                    if (Log.IsErrorEnabled)
                    {
                        if (serviceEndpoint == null)
                        {
                            Log.Error($"FileRename: Failed to rename {requestModel.InitialID}, the endpont is not found.");
                        }
                        if (volume == null)
                        {
                            Log.Error($"FileRename: Failed to rename {requestModel.InitialID}, the volume is not found.");
                        }
                    }
                    throw new VolumeNotFoundException(requestModel.Driver, requestModel.Volume);
                }

                DmsFolder parentFolder = null;
                // For this driver the parent is found by its native object ID. For other drivers,
                // ParentFullPath is split into volume, version and path, and an empty path means
                // the volume root. A path that can't be split leaves parentFolder null, which is
                // reported after the file lookup.
                if (requestModel.Driver == "TortenexVault")
                {
                    parentFolder = DmsRepo.VolumeGetDmsObjectFromID(volume, requestModel.ParentNativeObjectID) as DmsFolder;
                }
                else
                {

                    if (DmsRepo.SplitFullName(requestModel.ParentFullPath, out var volName, out var version, out var path))
                    {
                        if (string.IsNullOrEmpty(path))
                        {
                            parentFolder = DmsRepo.VolumeGetRootFolder(volume);
                        }
                        else
                        {
                            parentFolder = DmsRepo.VolumeGetDmsFolder(volume, path);
                        }
                    }
                }
                DmsFile file = null;
                // A missing or "UnKnown" content type (in any letter case) means the file can't be
                // found by label. It is then looked up by name inside the folder given by
                // FullPath's parent path and narrowed to the requested version. Otherwise
                // InitialID and Version identify it directly.
                if ((string.IsNullOrEmpty(requestModel.ContentType) || string.Equals(requestModel.ContentType, "UnKnown", StringComparison.OrdinalIgnoreCase)))
                {
                    var parentFolder1 = DmsRepo.VolumeGetDmsFolder(volume, GetParentPathofFullFilePath(requestModel.FullPath));
                    if (parentFolder1 != null)
                    {
                        file = DmsRepo.FolderGetDmsFileFromPath(parentFolder1, System.IO.Path.GetFileName(requestModel.FullPath), string.Empty) as DmsFile;
                        if (file != null)
                        {
                            file = DmsRepo.FileGetFileVersionLabel(file, requestModel.Version) as DmsFile;
                        }
                    }

                }
                else
                {
                    file = DmsRepo.VolumeGetDmsObjectFromLabel(volume, requestModel.InitialID, requestModel.Version) as DmsFile;
                }

                if (parentFolder != null && file != null)
                {
                    // The move targets the parent folder found above under NewName, which renames
                    // the file in place. Custom columns are fetched only when the repository
                    // supports them; otherwise an empty list is passed on.
                    var newfile = DmsRepo.FileMoveTo(file, parentFolder, requestModel.NewName, requestModel.Version);

                    var customCols = DmsRepo.CanSupportCustomColumn(parentFolder.DmsRepositoryName)
                        ? DmsListViewBusiness.GetCustomColumns(requestModel.Driver, parentFolder.Volume.Name)
                        : new List<DmsCustomColumnModel>();

                    var fileModel = await DmsListViewBusiness.ToListViewModel(newfile, requestModel.Driver, customCols, cancellationToken);
                    // convert the modified time to the user's time zone
                    fileModel.LastWriteTime = fileModel.LastWriteTime.HasValue ? DateTimeHelper.ConvertDateTimeToUserTimeZone(fileModel.LastWriteTime.HasValue ? (DateTime)fileModel.LastWriteTime : DateTime.Now, userService.GetCurrentTimeZoneUser(LoginService.User)) : fileModel.LastWriteTime;

                    // The audit records three values. The old name is built as file name plus "."
                    // plus content type. The new name comes from the returned model, and the last
                    // value is the parent path of the original file.
                    ServiceHelperFunc().AuditTrailService.AuditAsync(new TrsHistory((int?)App.RemoteFileManager, "AuditTrail.File.Renamed", new string[]
                    {
                        file.Name + "." + file.ContentType,
                        fileModel.Name,
                        GetParentPathofFullFilePath(file.FullPath)
                    }));

                    return fileModel;
                }

                // This code runs only when a lookup failed. When both are missing, the parent
                // folder is reported ahead of the file.
                if (parentFolder == null)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error($"FileRename: Failed to rename {requestModel.InitialID}, the parent folder is not found.");
                    }
                    throw new FolderNotFoundException(requestModel.InitialID);
                }
                if (file == null)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error($"FileRename: Failed to rename {requestModel.InitialID}, the item is not found.");
                    }
                    throw new FileNotFoundException(requestModel.InitialID);
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("FileRename threw an exception: ", ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Hands the rename to FolderBusiness and turns the renamed folder into a list-view model.
        /// A null result or any exception is logged, and the method returns null.
        /// </summary>
        public async Task<DmsListViewItemModel> FolderRename(DmsRenameRequestModel requestModel, CancellationToken cancellationToken)
        {
            try
            {
                var renamedFolder = await folderBusiness.FolderRename(requestModel.Driver, requestModel.Volume, requestModel.InitialID, requestModel.NewName);
                if (renamedFolder != null)
                {
                    var customCols = DmsRepo.CanSupportCustomColumn(renamedFolder.DmsRepositoryName)
                        ? DmsListViewBusiness.GetCustomColumns(requestModel.Driver, renamedFolder.Volume.Name)
                        : new List<DmsCustomColumnModel>();

                    var listViewItem = await DmsListViewBusiness.ToListViewModel(renamedFolder, requestModel.Driver, cancellationToken);
                    // The old name for the audit is the last segment of the request path after
                    // trailing backslashes are trimmed, so "Drv\Vol\A\Old\" gives "Old". The
                    // parent path is cut from the new item's FullPath by dropping everything from
                    // its last backslash, then again from the last backslash left:
                    // "Drv\Vol\A\New\" gives "Drv\Vol\A".
                    var requestFullPathArray = requestModel.FullPath.TrimEnd('\\').Substring(requestModel.FullPath.TrimEnd('\\').LastIndexOf(@"\")).Trim('\\');
                    var responseFullPathArray = listViewItem.FullPath.Remove(listViewItem.FullPath.LastIndexOf('\\')).Remove(listViewItem.FullPath.Remove(listViewItem.FullPath.LastIndexOf('\\')).LastIndexOf('\\'));

                    ServiceHelperFunc().AuditTrailService.AuditAsync(new TrsHistory((int?)App.RemoteFileManager, "AuditTrail.Folder.Renamed", new string[]
                    {
                        requestFullPathArray,
                        renamedFolder.Name,
                        responseFullPathArray
                    }));

                    if (listViewItem != null && requestModel.Driver == "AmazonS3")
                    {
                        // if driver name is AmazonS3 then need to modify driver name and volume name in InitialId, NativeObjectID and FullPath properties
                        if (!listViewItem.FullPath.StartsWith(requestModel.Driver)) listViewItem.FullPath = listViewItem.Driver + "\\" + listViewItem.FullPath;
                        // function for reformat Path with Driver and Volume in it
                        Func<string, string> reFormatFPath = delegate (string path)
                        {
                            // Each prefix is removed only when the path starts with it: first the
                            // driver, then the volume, each with the backslash after it. For
                            // example, "AmazonS3\bucket\dir\x" becomes "bucket\dir\x" and then
                            // "dir\x".
                            if (path.StartsWith(requestModel.Driver))
                                path = path.Remove(path.IndexOf(listViewItem.Driver), listViewItem.Driver.Length).TrimStart('\\');
                            if (path.StartsWith(requestModel.Volume))
                                path = path.Remove(path.IndexOf(listViewItem.Volume), listViewItem.Volume.Length).TrimStart('\\');
                            return path;
                        };
                        listViewItem.InitialID = reFormatFPath(listViewItem.InitialID);
                        listViewItem.NativeObjectID = reFormatFPath(listViewItem.NativeObjectID);
                        listViewItem.LastWriteTime = null;
                    }
                    return listViewItem;
                }
                else
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("Failed to rename folder " + requestModel.InitialID + ", the renamed folder is null");
                    }
                    throw new FolderNotFoundException(requestModel.InitialID);
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("FolderRename threw an exception: ", ex);
                }
            }
            return null;
        }
        /// <summary>
        /// Reports whether an item named NewName already exists under ParentFullPath. For files,
        /// CombineFullPath appends ContentType as an extension: parent "X\Docs", name "report" and
        /// type "pdf" give "X\Docs\report.pdf". Folders get no extension. A missing volume throws
        /// and, like any other exception, is logged and answered with true, so an error counts as a
        /// name clash.
        /// </summary>
        public bool IsExistedName(DmsRenameRequestModel requestModel)
        {
            try
            {
                var version = requestModel.IsFolder ? string.Empty : requestModel.ContentType;
                var fullPath = CombineFullPath(requestModel.ParentFullPath, requestModel.NewName, version);
                var serviceEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(requestModel.Driver);
                var volume = DmsRepo.GetVolume(serviceEndpoint, requestModel.Volume);

                DmsObject item = null;
                if (volume != null)
                {
                    if (requestModel.IsFolder)
                    {
                        // Folder lookup by path is skipped for this driver, so a folder name there
                        // is always reported as free.
                        if (requestModel.Driver != "TortenexVault")
                        {
                            item = DmsRepo.VolumeGetDmsFolder(volume, fullPath) as DmsObject;
                        }
                    }
                    else
                    {
                        item = (DmsRepo.VolumeGetDmsFileFromPath(volume, fullPath, requestModel.ContentType) as DmsFile);
                    }
                    if (item == null) return false;
                    else return true;
                }
                throw new VolumeNotFoundException(requestModel.Driver, requestModel.Volume);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("IsExistedName threw an exception: ", ex);
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the same lookup as IsExistedName, but on the request's FullPath as given, with no
        /// path combining. It also answers true when the volume is missing or any exception occurs.
        /// </summary>
        public bool CheckDuplicatedFile(FileValidationRequestModel requestModel)
        {
            try
            {
                var version = requestModel.IsFolder ? string.Empty : requestModel.ContentType;
                var serviceEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(requestModel.Driver);
                var volume = DmsRepo.GetVolume(serviceEndpoint, requestModel.Volume);
                DmsObject item = null;
                if (volume != null)
                {
                    if (requestModel.IsFolder)
                    {
                        if (requestModel.Driver != "TortenexVault")
                        {
                            item = DmsRepo.VolumeGetDmsFolder(volume, requestModel.FullPath) as DmsObject;
                        }
                    }
                    else
                    {
                        item = (DmsRepo.VolumeGetDmsFileFromPath(volume, requestModel.FullPath, requestModel.ContentType) as DmsFile);
                    }
                    if (item == null) return false;
                    else return true;
                }
                throw new VolumeNotFoundException(requestModel.Driver, requestModel.Volume);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("IsExistedName threw an exception: ", ex);
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the listed items concurrently and returns one code per item found or tried: 1
        /// deleted, 0 the delete threw, -1 not found. Codes are added as the parallel work
        /// finishes, so their order need not match itemList; callers can count them but not pair
        /// them with items. Each add takes a lock because List&lt;int&gt; is not synchronized.
        /// </summary>
        public object DeleteDmsObject(string driver, string volumeName, List<DmsListViewItemModel> itemList)
        {

            var result = new List<int>();
            try
            {
                var serviceEndpoint = DmsManager.GetDriverServiceEndpoint(driver);
                var volume = DmsRepo.GetVolume(serviceEndpoint, volumeName);
                Parallel.ForEach(itemList, item =>
                {
                    DmsObject itemToDelete = null;
                    // Files without a usable content type are found by name in their parent folder
                    // and then narrowed to the item's version, as in FileRename. Other files and
                    // all folders are looked up by InitialID and Version.
                    if (!item.IsFolder)
                    {
                        if (string.IsNullOrEmpty(item.ContentType) || string.Equals(item.ContentType, "UnKnown", StringComparison.OrdinalIgnoreCase))
                        {
                            var parentFolder = DmsRepo.VolumeGetDmsFolder(volume, GetParentPathofFullFilePath(item.FullPath));
                            if (parentFolder != null)
                            {
                                itemToDelete = DmsRepo.FolderGetDmsFileFromPath(parentFolder, System.IO.Path.GetFileName(item.FullPath), string.Empty) as DmsFile;
                                if (itemToDelete != null)
                                {
                                    itemToDelete = DmsRepo.FileGetFileVersionLabel(itemToDelete as DmsFile, item.Version);
                                }
                            }

                        }
                        else
                        {
                            itemToDelete = DmsRepo.VolumeGetDmsObjectFromLabel(volume, item.InitialID, item.Version);
                        }

                    }
                    else
                    {
                        itemToDelete = DmsRepo.VolumeGetDmsObjectFromLabel(volume, item.InitialID, item.Version);
                    }

                    if (itemToDelete != null)
                    {
                        try
                        {
                            DmsRepo.ObjectDelete(itemToDelete);
                            lock (result)
                            {
                                result.Add(1);
                            }
                            // An empty DosExtension is taken to mean a folder and is audited as a
                            // folder deletion; otherwise the audit records a file deletion. Both
                            // record the last path segment of the deleted object and its parent
                            // path.
                            if (string.IsNullOrEmpty(item.DosExtension))
                            {
                                var itemFullPathArray = itemToDelete.FullPath.TrimEnd('\\').Substring(itemToDelete.FullPath.TrimEnd('\\').LastIndexOf(@"\")).Trim('\\');

                                ServiceHelperFunc().AuditTrailService.AuditAsync(new TrsHistory((int?)App.RemoteFileManager, "AuditTrail.Folder.Deleted", new string[]
                                {
                                    itemFullPathArray,
                                    GetParentPathofFullFilePath(itemToDelete.FullPath),
                                }));
                            }
                            else
                            {
                                var itemFullPathArray = itemToDelete.FullPath.TrimEnd('\\').Substring(itemToDelete.FullPath.TrimEnd('\\').LastIndexOf(@"\")).Trim('\\');

                                ServiceHelperFunc().AuditTrailService.AuditAsync(new TrsHistory((int?)App.RemoteFileManager, "AuditTrail.File.Deleted", new string[]
                                {
                                    itemFullPathArray,
                                    GetParentPathofFullFilePath(itemToDelete.FullPath),
                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            lock (result)
                            {
                                result.Add(0);
                            }
                            if (Log.IsErrorEnabled)
                            {
                                Log.Error("DeleteDmsObject threw an exception when deleting " + item.InitialID + ": ", ex);
                            }
                        }
                    }
                    else
                    {
                        lock (result)
                        {
                            result.Add(-1); // Can't find the object to delete
                        }
                    }
                });
                return result;

            }
            catch (Exception ex)
            {
                // An exception from outside the per-item handler, such as one from a lookup,
                // surfaces from Parallel.ForEach as an AggregateException. It is logged here, and
                // the codes collected so far are still returned.
                if (Log.IsErrorEnabled)
                {
                    Log.Error("DeleteDmsObject threw an exception: ", ex);
                }
            }
            return result;
        }
        /// <summary>
        /// Returns true only when the user's combined privileges, for the "DEFAULT" scope and the
        /// product found by name, are a Privileges object that grants ManageDmsObjects. Any other
        /// object type, a missing product or any exception gives false.
        /// </summary>
        public bool HasAuthorized(CancellationToken token)
        {
            try
            {
                var user = LoginService.User;
                var product = GetProducts.GetProductByName("ISM");
                if (!(user.GetCombinedPrivileges("DEFAULT", string.Empty, product.ID) as Privileges is Privileges privilege)) return false;
                return privilege.GetPrivilege(AdminPrivileges.ManageDmsObjects);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("HasAuthorized in Remote File Manager threw an exception: ", ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Checks a multi-item download. When no selected name contains a backslash, every item
        /// sits directly in FolderInfo.FilePath and only that folder is checked. Denied takes
        /// precedence over copy, copy over output, and all other folders pass. Otherwise each file
        /// and folder path goes through HasXPAccessRight as a download.
        /// </summary>
        public ErrorMessage HasXPAccessRightOnMultipleItems(DownloadDmsInfo downloadDmsInfo, CancellationToken cancellationToken)
        {
            var configFolders = GetRFMConfigFolders();
            var filesInFolder = downloadDmsInfo.FileList.Where(f => f.Split("\\").Length > 1);
            var folderInFolder = downloadDmsInfo.FolderList.Where(f => f.Split("\\").Length > 1);
            if (filesInFolder.Count() == 0 && folderInFolder.Count() == 0)
            {
                var fullPath = downloadDmsInfo.FolderInfo.FilePath;
                var isDeniedFolder = IsBelongedToFolderConfig(fullPath, DeniedFolderConfig, configFolders);
                var isCopyFolder = IsBelongedToFolderConfig(fullPath, CopyFolderConfig, configFolders);
                var isOutputFolder = IsBelongedToFolderConfig(fullPath, OutputFolderConfig, configFolders);
                if (isDeniedFolder)
                {
                    return new ErrorMessage { Success = false, Message = DeniedFolderConfig };
                }
                else
                {
                    // The copy and output checks call the DownloadDmsInfo overload, which can
                    // narrow downloadDmsInfo.FolderList to the permitted submissions.
                    if (isCopyFolder)
                    {
                        return CheckSubmissionAccessRight(downloadDmsInfo, CopyFolderConfig, configFolders, AccessPrivileges.Write);
                    }
                    else
                    {
                        if (isOutputFolder)
                        {
                            return CheckSubmissionAccessRight(downloadDmsInfo, OutputFolderConfig, configFolders, AccessPrivileges.Write);
                        }
                        else
                        {
                            return new ErrorMessage { Success = true, Message = "No need checking priv" };
                        }
                    }
                }
            }
            else
            {
                List<string> allowFiles = new List<string>();
                List<string> allowFolders = new List<string>();
                var validateMessgage = new ErrorMessage();
                validateMessgage.Params = new List<string>();

                // Check selected file children
                foreach (var fileChild in downloadDmsInfo.FileList)
                {
                    var message = HasXPAccessRight(fileChild, "download", cancellationToken);
                    if (message.Success)
                    {
                        allowFiles.Add(fileChild);
                    }
                }

                // Check selected folder children
                foreach (var folderChild in downloadDmsInfo.FolderList)
                {
                    var message = HasXPAccessRight(folderChild, "download", cancellationToken);
                    if (message.Success)
                    {
                        allowFolders.Add(folderChild);
                    }
                }


                if (allowFiles.Count() == 0 && allowFolders.Count() == 0)
                {
                    validateMessgage.Success = false;
                }

                // One of children is denied
                if (downloadDmsInfo.FileList.Count() > allowFiles.Count() || downloadDmsInfo.FolderList.Count() > allowFolders.Count())
                {
                    validateMessgage.Success = false;
                    validateMessgage.Message = "common_partly_allow_download";
                    validateMessgage.MessageSubject = "common_partly_allow_download";

                    validateMessgage.Params.AddRange(allowFiles);
                    validateMessgage.Params.AddRange(allowFolders);
                    return validateMessgage;
                }

                return new ErrorMessage { Success = true, Message = "No need checking priv" };
            }
        }

        /// <summary>
        /// Decides one path for one function: "download", "delete" or "rename". Denied folders
        /// refuse everything, and log folders allow only downloads. Downloads under copy or output
        /// folders go to the submission privilege check. Deletes and renames are refused under
        /// copy, output and source folders. A path that matches no rule, an unknown function name
        /// or an exception all return success.
        /// </summary>
        public ErrorMessage HasXPAccessRight(string fullPath, string function, CancellationToken token)
        {
            try
            {
                var configFolders = GetRFMConfigFolders();
                if (IsBelongedToFolderConfig(fullPath, DeniedFolderConfig, configFolders))
                {
                    return new ErrorMessage { Success = false, Message = DeniedFolderConfig };
                }
                else if (IsBelongedToFolderConfig(fullPath, LogFolderConfig, configFolders))
                {
                    if (function == "download")
                    {
                        return new ErrorMessage { Success = true, Message = LogFolderConfig };
                    }
                    else
                    {
                        return new ErrorMessage { Success = false, Message = LogFolderConfig };
                    }
                }
                else
                {
                    // Both memberships are computed once for the switch. A path can belong to both
                    // kinds, and the copy folder is tested first in each case.
                    var isCopyFolder = IsBelongedToFolderConfig(fullPath, CopyFolderConfig, configFolders);
                    var isOutputFolder = IsBelongedToFolderConfig(fullPath, OutputFolderConfig, configFolders);
                    switch (function)
                    {
                        case "download":
                            if (isCopyFolder)
                            {
                                return CheckSubmissionAccessRight(fullPath, CopyFolderConfig, configFolders, AccessPrivileges.Write);
                            }
                            else if (isOutputFolder)
                            {
                                return CheckSubmissionAccessRight(fullPath, OutputFolderConfig, configFolders, AccessPrivileges.Write);
                            }
                            break;
                        case "delete":
                            if (isCopyFolder)
                            {
                                return new ErrorMessage { Success = false, Message = CopyFolderConfig };
                            }
                            if (isOutputFolder)
                            {
                                return new ErrorMessage { Success = false, Message = OutputFolderConfig };
                            }
                            if (IsBelongedToFolderConfig(fullPath, SourceFolderConfig, configFolders))
                            {
                                return new ErrorMessage { Success = false, Message = SourceFolderConfig };
                            }
                            break;
                        case "rename":
                            if (isCopyFolder)
                            {
                                return new ErrorMessage { Success = false, Message = CopyFolderConfig };
                            }
                            if (isOutputFolder)
                            {
                                return new ErrorMessage { Success = false, Message = OutputFolderConfig };
                            }
                            if (IsBelongedToFolderConfig(fullPath, SourceFolderConfig, configFolders))
                            {
                                return new ErrorMessage { Success = false, Message = SourceFolderConfig };
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("HasAuthorized in Remote File Manager threw an exception: ", ex);
                }
            }
            return new ErrorMessage { Success = true, Message = "The folder is not in restricted area." };
        }

        /// <summary>
        /// Returns true when the path, after PathHelper normalizes both sides, starts with some
        /// configured folder of the given type, ignoring letter case. Files and sub-folders below a
        /// configured folder therefore match it too.
        /// </summary>
        private bool IsBelongedToFolderConfig(string fullPath, string folderType, List<ConfigFolderModel> configFolders)
        {
            var pathHelper = new PathHelper();
            var targetPath = pathHelper.NormalizeFolderPath(fullPath);
            var count = configFolders.Where(f => f.FolderType == folderType && targetPath.StartsWith(pathHelper.NormalizeFolderPath(f.FolderPath), StringComparison.OrdinalIgnoreCase)).ToList().Count();

            return count > 0;
        }

        /// <summary>
        /// Maps a path below a copy or output folder to an application and a submission. It takes
        /// the first configured folder of that type whose raw path is a case-sensitive prefix,
        /// unlike IsBelongedToFolderConfig, and splits the rest on backslashes: "APP1\0003\m1"
        /// gives application "APP1" and sequence "0003". A one-segment remainder is padded with an
        /// empty sequence. When no configured folder matches, the null dereference lands in the
        /// catch and yields NotAccess.
        /// </summary>
        private ErrorMessage CheckSubmissionAccessRight(string fullPath, string folderType, List<ConfigFolderModel> configFolders, object accessRight)
        {
            try
            {
                var theConfigFolder = configFolders.Where(f => f.FolderType == folderType && fullPath.StartsWith(f.FolderPath)).ToList().FirstOrDefault();
                var remainingPath = fullPath.Substring(theConfigFolder.FolderPath.Length);
                var pathArray = remainingPath.Split('\\');
                if (pathArray.Length < 2) pathArray = new[] { pathArray[0], string.Empty };
                // If child of config folder
                if (theConfigFolder.FolderPath != fullPath)
                {
                    var appName = pathArray[0];
                    var submissionSeq = pathArray[1];
                    // A first segment that is not a known application, or one that can't be
                    // opened, passes as "Not an application", so ordinary folders below a copy or
                    // output folder are not restricted.
                    var application = GetEctdApplicationService().GetApplication(appName);
                    if (application == null)
                    {
                        return new ErrorMessage { Success = true, Message = "Not an application" };
                    }
                    var ectdApp = GetEctdApplicationService().Open(application.ID);
                    if (ectdApp == null)
                    {
                        return new ErrorMessage { Success = true, Message = "Not an application" };
                    }
                    var submissions = ectdApp.Submissions.Cast<ISubmission>();
                    var returnVal = new List<string>();
                    bool isExistedSubmission = false;
                    // Collects the four-digit sequence (3 becomes "0003") of each submission on
                    // which the user holds the privilege. It also notes whether the path's own
                    // sequence folder is among them. The folder name must match this format
                    // exactly, so "3" would not match.
                    foreach (var submission in submissions)
                    {
                        if (submission.Privileges.GetPrivilege(accessRight))
                        {
                            returnVal.Add(submission.SequenceNumber.ToString("0000"));
                            if (submission.SequenceNumber.ToString("0000") == pathArray[1]) isExistedSubmission = true;
                        }
                    }

                    // A match means pathArray[1] equals a four-digit string and so is non-empty,
                    // which sets Params to null here. At application level (empty sequence), the
                    // permitted list is returned when it has entries, and NotAccessApp otherwise.
                    // A sequence folder without the privilege gives NotAccess with the permitted
                    // list.
                    if (isExistedSubmission)
                    {
                        if (!string.IsNullOrEmpty(pathArray[1])) returnVal = null;
                        return new ErrorMessage { Success = true, Message = "User has Write/Delete access right on the submissions", Params = returnVal };
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(pathArray[1]))
                        {
                            if (returnVal != null && returnVal.Count() > 0)
                            {
                                return new ErrorMessage { Success = true, Message = "User has Write/Delete access right on some of submissions in the application", Params = returnVal };
                            }
                            else
                            {
                                return new ErrorMessage { Success = false, Message = NotAccessAppConfig, Params = returnVal};
                            }
                        }
                        else
                        {
                            return new ErrorMessage { Success = false, Message = NotAccessConfig, Params = returnVal };
                        }
                    }
                }
                else
                {
                    // The copy or output folder itself can't be downloaded. Params names which
                    // kind of folder it is.
                    return new ErrorMessage { Success = false, Message = CantDownloadConfig, Params = new List<string> { folderType } };
                }
            }
            catch (Exception)
            {
            }
            return new ErrorMessage { Success = false, Message = NotAccessConfig };
        }
        /// <summary>
        /// Decides whether content may be added under fullPath. Denied, output and log folders are
        /// all refused with the DeniedFolder message. Copy folders go to the submission check along
        /// with uploadPath, and any other folder passes. The function argument plays no part.
        /// </summary>
        public ErrorMessage HasXPAccessRightOnUpload(string fullPath, string function, string uploadPath)
        {
            var configFolders = GetRFMConfigFolders();
            var isDeniedFolder = IsBelongedToFolderConfig(fullPath, DeniedFolderConfig, configFolders);
            var isCopyFolder = IsBelongedToFolderConfig(fullPath, CopyFolderConfig, configFolders);
            var isOutputFolder = IsBelongedToFolderConfig(fullPath, OutputFolderConfig, configFolders);
            var isLogFolder = IsBelongedToFolderConfig(fullPath, LogFolderConfig, configFolders);
            if (isDeniedFolder || isOutputFolder || isLogFolder)
            {
                return new ErrorMessage { Success = false, Message = DeniedFolderConfig };
            }
            if (isCopyFolder)
            {
                return CheckSubmissionAccessForUpload(fullPath, CopyFolderConfig, configFolders, AccessPrivileges.Write, uploadPath);
            }
            return new ErrorMessage { Success = true, Message = "No need checking priv" };
        }

        /// <summary>
        /// Applies the upload rule under a copy folder, using the same case-sensitive prefix match
        /// and path split as CheckSubmissionAccessRight. uploadedFolders holds the uploaded item's
        /// path relative to the configured folder, split on backslashes. It is null when
        /// fullUploadPath is null.
        /// </summary>
        private ErrorMessage CheckSubmissionAccessForUpload(string fullPath, string folderType, List<ConfigFolderModel> configFolders, object accessRight, string fullUploadPath = "")
        {
            try
            {
                var theConfigFolder = configFolders.Where(f => f.FolderType == folderType && fullPath.StartsWith(f.FolderPath)).ToList().FirstOrDefault();
                var remainingPath = fullPath.Substring(theConfigFolder.FolderPath.Length);
                var pathArray = remainingPath.Split('\\');
                if (pathArray.Length < 2) pathArray = new[] { pathArray[0], string.Empty };
                var uploadedFolders = fullUploadPath?.Substring(theConfigFolder.FolderPath.Length)?.Split("\\");
                // At the copy folder itself, an add with no upload path passes. An item whose
                // first segment names an existing application is refused, and any other name
                // passes.
                if (theConfigFolder.FolderPath == fullPath)
                {
                    if (string.IsNullOrEmpty(fullUploadPath)) return new ErrorMessage { Success = true, Message = string.Empty };
                    else
                    {
                        var application = GetEctdApplicationService().GetApplication(uploadedFolders[0]);
                        if (application == null)
                        {
                            return new ErrorMessage { Success = true, Message = string.Empty };
                        }
                        else return new ErrorMessage { Success = false, Message = string.Empty };
                    }
                }
                var appName = pathArray[0];
                var application1 = GetEctdApplicationService().GetApplication(appName);
                if (application1 == null)
                {
                    return new ErrorMessage { Success = true, Message = "Not an application" };
                }
                var ectdApp = GetEctdApplicationService().Open(application1.ID);
                if (ectdApp == null)
                {
                    return new ErrorMessage { Success = true, Message = "Not an application" };
                }

                // At application level, an add with no upload path passes. Adding a folder is
                // refused when its name is numeric and equals the four-digit sequence of an
                // existing submission in AllSubmissions. For example, uploading "APP1\0002" is
                // refused when submission 2 exists. Non-numeric names and unused numbers pass.
                if (string.IsNullOrEmpty(pathArray[1]))
                {
                    if (string.IsNullOrEmpty(fullUploadPath)) return new ErrorMessage { Success = true, Message = string.Empty };

                    if (Int32.TryParse(uploadedFolders[1], out var seq))
                    {
                        if (ectdApp.AllSubmissions.Cast<ISubmission>().FirstOrDefault(sub => sub.SequenceNumber.ToString("0000") == uploadedFolders[1]) != null)
                        {
                            return new ErrorMessage { Success = false, Message = string.Empty };
                        }
                        return new ErrorMessage { Success = true, Message = string.Empty };
                    }
                    return new ErrorMessage { Success = true, Message = string.Empty };
                }


                // Inside a submission folder, the user needs the privilege on that submission.
                // Otherwise the result is NotAccess with the list of permitted sequences.
                var submissions = ectdApp.Submissions.Cast<ISubmission>();
                var returnVal = new List<string>();
                bool isExistedSubmission = false;
                foreach (var submission in submissions)
                {
                    if (submission.Privileges.GetPrivilege(accessRight))
                    {
                        returnVal.Add(submission.SequenceNumber.ToString("0000"));
                        if (submission.SequenceNumber.ToString("0000") == pathArray[1]) isExistedSubmission = true;
                    }
                }

                if (isExistedSubmission)
                {
                    return new ErrorMessage { Success = true, Message = "User has Write/Delete access right on the submissions", Params = returnVal };
                }
                else
                {
                    if (string.IsNullOrEmpty(pathArray[1]))
                    {
                        return new ErrorMessage { Success = true, Message = "User has Write/Delete access right on the submission", Params = returnVal };
                    }
                    else
                    {
                        return new ErrorMessage { Success = false, Message = NotAccessConfig, Params = returnVal };
                    }
                }
            }
            catch (Exception)
            {
            }
            return new ErrorMessage { Success = false, Message = NotAccessConfig };
        }

        /// <summary>
        /// Checks a download of several items selected inside a copy or output folder, taking
        /// FolderInfo.FilePath as the current folder. The configured folder itself gives
        /// CantDownloadMultiple. Inside an application folder the candidates are the selected
        /// folder names; inside a submission folder, only that submission. FileList plays no part.
        /// </summary>
        private ErrorMessage CheckSubmissionAccessRight(DownloadDmsInfo downloadDmsInfo, string folderType, List<ConfigFolderModel> configFolders, object accessRight)
        {
            var fullPath = ""; ;
            try
            {
                fullPath = downloadDmsInfo.FolderInfo.FilePath;
                var theConfigFolder = configFolders.Where(f => f.FolderType == folderType && fullPath.StartsWith(f.FolderPath)).ToList().FirstOrDefault();
                // If is the config folder
                if (theConfigFolder.FolderPath == fullPath)
                {
                    return new ErrorMessage { Success = false, Message = CantDownloadMultipleConfig };
                }
                var remainingPath = fullPath.Substring(theConfigFolder.FolderPath.Length);
                var pathArray = remainingPath.Split('\\');
                if (pathArray.Length < 2) pathArray = new[] { pathArray[0], string.Empty };
                var appName = pathArray[0];
                var application = GetEctdApplicationService().GetApplication(appName);
                if (application == null)
                {
                    return new ErrorMessage { Success = true, Message = "Not an application" };
                }
                var ectdApp = GetEctdApplicationService().Open(application.ID);
                if (ectdApp == null)
                {
                    return new ErrorMessage { Success = true, Message = "Not an application" };
                }
                var submissions = ectdApp.Submissions.Cast<ISubmission>();
                var returnVal = new List<string>();
                bool isContainedSubmissionSeq = false;
                string[] allow;
                if (string.IsNullOrEmpty(pathArray[1]))
                {
                    allow = downloadDmsInfo.FolderList;
                }
                else
                {
                    allow = new string[] { pathArray[1] };
                }
                // Only permitted submissions whose four-digit sequence is among the candidates
                // count. If none count, the result is NotAccess with an empty Params.
                foreach (var submission in submissions)
                {
                    if (submission.Privileges.GetPrivilege(accessRight))
                    {
                        if (allow.Contains(submission.SequenceNumber.ToString("0000")))
                        {
                            returnVal.Add(submission.SequenceNumber.ToString("0000"));
                            isContainedSubmissionSeq = true;
                        }
                    }
                }

                if (isContainedSubmissionSeq)
                {
                    // At application level, FolderList is overwritten with the permitted sequences
                    // only, so the caller's request shrinks. For example, ["0001","0002","0003"]
                    // with the privilege on 1 and 3 becomes ["0001","0003"]. Inside a submission
                    // folder, FolderList is left as it is.
                    if (string.IsNullOrEmpty(pathArray[1])) downloadDmsInfo.FolderList = returnVal.ToArray();
                    return new ErrorMessage { Success = true, Message = "User has Write/Delete access right on the submissions" };
                }
                else
                {
                    return new ErrorMessage { Success = false, Message = NotAccessConfig, Params = returnVal };
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return new ErrorMessage { Success = false, Message = NotAccessConfig };
        }

        /// <summary>
        /// Uses the same privilege lookup as HasAuthorized but requires ManageDB. It returns false
        /// on any failure.
        /// </summary>
        public bool HasAccessRecycleBinPrivileges()
        {
            try
            {
                var user = LoginService.User;
                var product = GetProducts.GetProductByName("ISM");
                if (!(user.GetCombinedPrivileges("DEFAULT", string.Empty, product.ID) as Privileges is Privileges privilege)) return false;
                return privilege.GetPrivilege(AdminPrivileges.ManageDB);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("HasAccessRecycleBinPrivileges in Remote File Manager threw an exception: ", ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the Uid of each uploaded file whose name exactly matches, with case counted, an
        /// item already listed in its destination folder. Models are handled shortest path first,
        /// so a parent folder is seen before its children. An empty model list returns an empty
        /// list at once.
        /// </summary>
        public async Task<List<string>> GetDuplicatedFiles(List<ValidateUploadModel> model, CancellationToken cancellationToken)
        {
            var existingFiles = new List<DmsListViewItemModel>();
            DmsFolder destFolder = null;
            var uids = new List<string>();
            var listPathToIgnore = new List<string>();
            if (model.Count <= 0) return uids;
            foreach (var uploadModel in model.OrderBy(x => x.FullPath.Length))
            {
                // A destination that does not exist is remembered, and every later path starting
                // with it is skipped, since files under a folder that is not there yet can't
                // clash. For example, if "X\New" is missing, "X\New\Sub" is never listed.
                if (listPathToIgnore.Any(path => uploadModel.FullPath.StartsWith(path))) continue;
                destFolder = await folderBusiness.GetFolder(uploadModel.FullPath, true);
                if (destFolder == null)
                {
                    listPathToIgnore.Add(uploadModel.FullPath);
                    continue;
                }
                var driver = DmsListViewBusiness.DmsManager.GetDriverName(destFolder.DmsRepositoryName);
                existingFiles = (await DmsListViewBusiness.RetrieveDmsListViewModels(destFolder, DmsDisplayMode.ShowAllDocumentTypes, driver, true, true, cancellationToken)).ToList();
                foreach (var file in uploadModel.Files)
                {
                    if (existingFiles.Any(x => x.Name.Equals(file.Name))) uids.Add(file.Uid);
                }
            }
            return uids;
        }

        /// <summary>
        /// Copies the source objects into the destination folder, found by its ObjectID, or moves
        /// them when DeleteSourceObject is set, then audits each result. The repository returns one
        /// entry per source, read by index against SourcePathList. An empty entry is a source that
        /// was not found, a trailing '/' marks a folder, and anything else is a file. Not-found
        /// sources are gathered into MessageSubject while Success stays true; an exception replaces
        /// the result with a failure.
        /// </summary>
        public async Task<ErrorMessage> CopyToFolder(CopyMultipleRequestModel requestModel)
        {
            var result = new ErrorMessage { Success = true, Params = new List<string>() };
            var serviceEndpoint = DmsManager.GetDriverServiceEndpoint(requestModel.DestinationFolder.Driver);
            var driver = requestModel.DestinationFolder.Driver;
            var srcVolume = requestModel.SourceVolume;
            var volume = DmsRepo.GetVolume(serviceEndpoint, requestModel.DestinationFolder.Volume);
            var destFolder = DmsRepo.VolumeGetDmsObject(volume, requestModel.DestinationFolder.ObjectID) as DmsFolder;
            if (destFolder == null)
            {
                result.Success = false;
                result.Message = "Destination folder not found!";
                return result;
            }
            try
            {
                result.Params = DmsRepo.CopyToFolder(requestModel.SourceVolume, requestModel.ObjectIdList, destFolder, requestModel.DeleteSourceObject);
                // Audit objects moved/copied
                if (result.Params.Count > 0)
                {
                    var failedCopies = "";
                    // Audit source paths are built from the destination driver, then the source
                    // volume, then the object's parent path, with '/' turned into '\' when
                    // recorded. For example, the folder entry "docs/sub/" gives name "sub" and
                    // source "Drv\Vol\docs\".
                    var srcpath = driver + "/" + srcVolume + "/";
                    for (int i = 0; i < result.Params.Count; i++)
                    {
                        var nativeObject = result.Params[i];
                        // Each not-found source adds a carriage return and its request path, with
                        // backslashes turned into '/'.
                        if (nativeObject == "") failedCopies += "\rNot found: " + requestModel.SourcePathList[i].Replace('\\', '/');
                        //   Folders:
                        else if (nativeObject.EndsWith('/'))
                        {
                            var fName = nativeObject.TrimEnd('/');
                            if (fName.Contains('/')) fName = nativeObject.TrimEnd('/').Substring(nativeObject.TrimEnd('/').LastIndexOf(@"/")).Trim('/');
                            var srcPath = srcpath;
                            if (nativeObject.TrimEnd('/').Contains('/')) srcPath += nativeObject.Substring(0, nativeObject.TrimEnd('/').LastIndexOf('/')) + "/";
                            if (requestModel.DeleteSourceObject)
                            {
                                ServiceHelperFunc().AuditTrailService.AuditAsync(new TrsHistory((int?)App.RemoteFileManager, "AuditTrail.Folder.Cut", new string[]
                                {
                                        fName ?? string.Empty,
                                        srcPath.Replace('/', '\\') ?? string.Empty,
                                        requestModel.DestinationFolder.FullPath ?? string.Empty,
                                }));
                            }
                            else
                            {
                                ServiceHelperFunc().AuditTrailService.AuditAsync(new TrsHistory((int?)App.RemoteFileManager, "AuditTrail.Folder.Copied", new string[]
                                {
                                    fName ?? string.Empty,
                                    srcPath.Replace('/', '\\') ?? string.Empty,
                                    requestModel.DestinationFolder.FullPath ?? string.Empty,
                                }));
                            }
                        }
                        else
                        {
                            // Files are split by Path.GetFileName and Path.GetDirectoryName into a
                            // name and a directory part. The directory part is appended to the
                            // driver and volume prefix.
                            var fName = Path.GetFileName(nativeObject);
                            var srcPath = Path.GetDirectoryName(nativeObject) + "/";
                            srcPath = srcpath + srcPath;
                            if (requestModel.DeleteSourceObject)
                            {
                                ServiceHelperFunc().AuditTrailService.AuditAsync(new TrsHistory((int?)App.RemoteFileManager, "AuditTrail.File.Cut", new string[]
                                {
                                        fName ?? string.Empty,
                                        srcPath.Replace('/', '\\') ?? string.Empty,
                                        requestModel.DestinationFolder.FullPath ?? string.Empty,
                                }));
                            }
                            else
                            {
                                ServiceHelperFunc().AuditTrailService.AuditAsync(new TrsHistory((int?)App.RemoteFileManager, "AuditTrail.File.Copied", new string[]
                                {
                                    fName ?? string.Empty,
                                    srcPath.Replace('/', '\\') ?? string.Empty,
                                    requestModel.DestinationFolder.FullPath ?? string.Empty,
                                }));
                            }
                        }
                    }
                    result.MessageSubject = failedCopies;
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("CopyToFolder in Remote File Manager threw an exception: ", ex);
                }
                return new ErrorMessage { Success = false, Message = "An exception occured.Please check log file for detail! " };
            }
            return result;
        }

        /// <summary>
        /// Stricter than CheckSubmissionAccessRight: every submission in AllSubmissions must grant
        /// the privilege. An unknown application, one that can't be opened, or one with no
        /// submissions passes. There is no catch here, so a path under no configured folder of the
        /// type throws to the caller.
        /// </summary>
        private ErrorMessage CheckSubmissionAccessOnAllSubmissionOfApplication(string fullPath, string folderType, object accessRight)
        {
            var configFolders = GetRFMConfigFolders();
            var theConfigFolder = configFolders.Where(f => f.FolderType == folderType && fullPath.StartsWith(f.FolderPath)).ToList().FirstOrDefault();
            var remainingPath = fullPath.Substring(theConfigFolder.FolderPath.Length);
            var pathArray = remainingPath.Split('\\');

            var appName = pathArray[0];
            var application = GetEctdApplicationService().GetApplication(appName);
            if (application == null)
            {
                return new ErrorMessage { Success = true, Message = "Not an application" };
            }
            var ectdApp = GetEctdApplicationService().Open(application.ID);
            if (ectdApp == null)
            {
                return new ErrorMessage { Success = true, Message = "Not an application" };
            }

            var submissions = ectdApp.AllSubmissions.Cast<ISubmission>();
            if (submissions.Count() == 0)
            {
                return new ErrorMessage { Success = true, Message = "Not an application" };
            }
            var returnVal = new List<string>();
            foreach (var submission in submissions)
            {
                if (submission.Privileges.GetPrivilege(accessRight))
                {
                    returnVal.Add(submission.SequenceNumber.ToString("0000"));
                }
            }

            if (returnVal.Count() == submissions.Count())
            {
                return new ErrorMessage { Success = true, Message = "User has access right on all submissions" };
            }
            return new ErrorMessage { Success = false, Message = "User does not has access right on all submissions" };
        }

        /// <summary>
        /// Checks a paste in four steps. The destination must accept new content, and each source's
        /// name must be addable there. A destination inside a source folder is flagged. Each source
        /// must be downloadable, or deletable for a cut. The first refusal is returned, and any
        /// exception gives NotAccess.
        /// </summary>
        public ErrorMessage ValidatePasteAccess(CopyMultipleRequestModel model, CancellationToken token)
        {
            var result = new ErrorMessage { Success = true, Message = "No need to check access" };
            try
            {
                var fullPath = model.DestinationFolder.FullPath;
                var sources = model.SourcePathList;
                var checkAddNew = HasXPAccessRightOnUpload(fullPath, "upload", null);
                if (!checkAddNew.Success) return checkAddNew;

                foreach (var path in sources)
                {
                    // Folder sources end with '\', and their target is the destination plus the
                    // source's last segment. For example, destination "X\Copy\APP1\" and source
                    // "Y\0002\" give "X\Copy\APP1\0002". When the target equals the source itself,
                    // the item is being pasted into the folder it already sits in, and the target
                    // is cleared.
                    if (path.EndsWith('\\'))
                    {
                        var checkSrc = fullPath + path.TrimEnd('\\').Substring(path.TrimEnd('\\').LastIndexOf('\\') + 1);
                        var pathTrimmed = path.TrimEnd('\\');
                        if (checkSrc == pathTrimmed) checkSrc = "";
                        var checkAddSrc = HasXPAccessRightOnUpload(fullPath, "upload", checkSrc);
                        if (!checkAddSrc.Success) return checkAddSrc;
                    }
                    else
                    {
                        var checkSrc = fullPath + Path.GetFileName(path);
                        if (checkSrc == path) checkSrc = "";
                        var checkAddSrc = HasXPAccessRightOnUpload(fullPath, "upload", checkSrc);
                        if (!checkAddSrc.Success) return checkAddSrc;
                    }
                }

                // Pasting into a source folder is allowed; it is reported through the message
                // while Success stays true.
                if (IsBelongedToFolderConfig(fullPath, SourceFolderConfig, GetRFMConfigFolders()))
                {
                    result.Message = SourceFolderConfig;
                }
                foreach (var path in sources)
                {
                    ErrorMessage checkDelete = new ErrorMessage();
                    // A cut needs delete rights on the source. A copy needs download rights, and
                    // copying out of an output folder is refused outright; that test is a
                    // case-sensitive prefix match on the raw path.
                    if (model.DeleteSourceObject)
                    {
                        checkDelete = HasXPAccessRight(path, "delete", token);
                    }
                    else if (GetRFMConfigFolders().Where(f => f.FolderType == OutputFolderConfig && path.StartsWith(f.FolderPath)).ToList().Any())
                    {
                        return new ErrorMessage { Success = false, Message = "Cannot copy from output folder." };
                    }
                    else
                    {
                        checkDelete = HasXPAccessRight(path, "download", token);
                    }
                    // A source-folder refusal is turned into success and becomes the returned
                    // result. The caller thus learns that a source folder is involved without
                    // being blocked.
                    if (checkDelete.Message == SourceFolderConfig)
                    {
                        checkDelete.Success = true;
                        result = checkDelete;
                    }
                    if (!checkDelete.Success) return checkDelete;
                    else
                    {
                        // When the source is an application folder where only some submissions are
                        // permitted, pasting it requires the privilege on every submission of that
                        // application.
                        if (checkDelete.Message == "User has Write/Delete access right on some of submissions in the application")
                        {
                            var accessRight = CheckSubmissionAccessOnAllSubmissionOfApplication(path, CopyFolderConfig, AccessPrivileges.Write);
                            if (!accessRight.Success) return accessRight;
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                Log.Error("ValidatePasteAccess throw exception: ", ex);
                result = new ErrorMessage { Success = false, Message = NotAccessConfig };
            }
            return result;
        }
        /// <summary>
        /// Joins a parent path and a relative path with exactly one backslash, turning '/' into '\'
        /// and dropping leading backslashes from the relative part. The content type is appended in
        /// lower case unless it is empty or the path already ends with it, ignoring case.
        /// ("D\Vol\", "/a/b", "PDF") gives "D\Vol\a\b.pdf", and ("D\Vol", "b.PDF", "pdf") gives
        /// "D\Vol\b.PDF".
        /// </summary>
        public string CombineFullPath(string fullpath, string path, string contentType = "")
        {
            var newPath = "";
            if (StringHelper.IsNullOrEmpty(contentType, true) || path.ToLower().EndsWith($".{contentType.ToLower()}"))
                newPath = fullpath.TrimEnd('\\') + @"\" + path.Replace("/", "\\").TrimStart('\\');
            else
                newPath = fullpath.TrimEnd('\\') + @"\" + path.Replace("/", "\\").TrimStart('\\') + "." + contentType.ToLower();

            return newPath;
        }

        /// <summary>
        /// Reads the running executable's configuration file as plain XML on each call and returns
        /// its RemoteFileManager element. The result is null when that element is absent.
        /// </summary>
        public XmlElement GetRFMSection()
        {
            var filepath = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).FilePath;
            var doc = new XmlDocument();
            doc.Load(filepath);
            return doc.DocumentElement["RemoteFileManager"];
        }
        /// <summary>
        /// Flattens the section two levels down: each child element of each group element becomes
        /// one entry. The element name becomes the folder type, its "name" attribute the path, and
        /// its "format" attribute the format. Entries without a path are skipped. A failure, such
        /// as a missing section, is logged and an empty list returned, and then the checks above
        /// find no restricted folder.
        /// </summary>
        public List<ConfigFolderModel> GetRFMConfigFolders()
        {
            var result = new List<ConfigFolderModel>();
            try
            {
                var childNodes = GetRFMSection().ChildNodes;
                foreach (var childNode in childNodes.OfType<XmlElement>())
                {
                    var nodes = childNode.ChildNodes;
                    foreach (XmlElement child in nodes.OfType<XmlElement>())
                    {
                        var folderPath = child.GetAttribute("name");
                        var format = child.GetAttribute("format");
                        if (StringHelper.IsNullOrEmpty(folderPath, true)) continue;
                        result.Add(new ConfigFolderModel(child.Name, folderPath, format));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetRFMConfigFolders throw exception: ", ex);
            }
            return result;
        }

        /// <summary>
        /// Answers only the denied-folder rule. An exception gives false.
        /// </summary>
        public bool IsDeniedFolder(string fullPath, CancellationToken token)
        {
            try
            {
                var configFolders = GetRFMConfigFolders();
                return IsBelongedToFolderConfig(fullPath, DeniedFolderConfig, configFolders);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("IsDeniedFolder threw an exception: ", ex);
                }
            }
            return false;
        }

        /// <summary>
        /// A single logger, named after this class, shared by all instances.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
