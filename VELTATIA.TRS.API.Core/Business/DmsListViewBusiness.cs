using VELTATIA.TRS.API.Core.Exceptions;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// The rows of the DMS browser's list view: the documents (and optionally the subfolders) of a
    /// folder in a display mode, a folder's trash, the members of a compound document, and the
    /// volumes of a driver. Custom columns of the driver and volume fill each row's Attributes.
    /// </summary>
    public class DmsListViewBusiness : BaseDmsBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string PdfContentType = "pdf";
        private const string JsonContentType = "json";
        private const string VirtualScrollingPrefix = "VirtualScrolling.";

        public DmsListViewBusiness(Func<IDmsMetaRepository> dmsMetaRepositoryFactory,
            Func<IDmsManager> dmsManagerFactory,
            Func<IDmsValidation> dmsValidationFactory,
            Func<DmsConfigurationService> dmsConfigFactory)
            : base(dmsMetaRepositoryFactory, dmsManagerFactory, dmsValidationFactory, dmsConfigFactory)
        {
        }

        #region Folders

        /// <summary>
        /// The folder at a full path, read without the log-on check.
        /// </summary>
        public DmsFolder GetRawFolder(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                return null;
            }

            // Every endpoint is asked, as a full name's form is its driver's own (the File System's "\\volume\path").
            if (!DmsRepo.SplitFullName(fullPath, out var driver, out var volumeName, out var path))
            {
                return null;
            }

            var volume = DmsRepo.GetVolume(DmsManager.GetDriverServiceEndpoint(driver), volumeName);
            return volume == null ? null : DmsRepo.VolumeGetDmsFolder(volume, path);
        }

        public async Task<IEnumerable<DmsListViewItemModel>> RetrieveDmsListViewModels(DmsFolder folder, DmsDisplayMode displayMode, string driver, bool includeFolder, bool versionsOnSameRow, CancellationToken cancellationToken)
        {
            var customColumns = GetCustomColumns(driver, folder.Volume?.Name);
            var children = await Task.Run(() => DmsRepo.FolderGetChildren(folder), cancellationToken);
            return ToListViewModels(children, displayMode, driver, includeFolder, versionsOnSameRow, customColumns, 0, cancellationToken);
        }

        /// <summary>
        /// The rows of the folder whose name holds searchText, in any case.
        /// </summary>
        public async Task<IEnumerable<DmsListViewItemModel>> RetrieveSearchDmsListViewModels(DmsFolder folder, string searchText, DmsDisplayMode displayMode, string driver, bool includeFolder, bool versionsOnSameRow, CancellationToken cancellationToken)
        {
            var items = await RetrieveDmsListViewModels(folder, displayMode, driver, includeFolder, versionsOnSameRow, cancellationToken);
            return items.Where(item => item.Name != null && item.Name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        /// <summary>
        /// The folder's rows and, while level is below deep, the rows of its subfolders, each with
        /// its nesting level.
        /// </summary>
        public async Task<IEnumerable<DmsListViewItemModel>> RetrieveDmsListViewModelsWithDeep(DmsFolder folder, DmsDisplayMode displayMode, string driver, bool includeFolder, bool versionsOnSameRow, int deep, int level, CancellationToken cancellationToken)
        {
            var customColumns = GetCustomColumns(driver, folder.Volume?.Name);
            var children = await Task.Run(() => DmsRepo.FolderGetChildren(folder), cancellationToken);
            var result = new List<DmsListViewItemModel>();

            foreach (var item in ToListViewModels(children, displayMode, driver, includeFolder, versionsOnSameRow, customColumns, level, cancellationToken))
            {
                result.Add(item);
            }

            if (level < deep)
            {
                foreach (var subFolder in children.OfType<DmsFolder>())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    result.AddRange(await RetrieveDmsListViewModelsWithDeep(subFolder, displayMode, driver, includeFolder, versionsOnSameRow, deep, level + 1, cancellationToken));
                }
            }
            return result;
        }

        public async Task<IEnumerable<DmsListViewItemModel>> RetrieveTrashDmsListViewModels(DmsFolder folder, string driver, bool includeFolder, CancellationToken cancellationToken)
        {
            var trashed = await Task.Run(() => DmsRepo.TrashRetrieve(folder, null), cancellationToken);
            return ToListViewModels(trashed, DmsDisplayMode.ShowAllDocumentTypes, driver, includeFolder, true, GetCustomColumns(driver, folder.Volume?.Name), 0, cancellationToken);
        }

        #endregion

        #region Compound documents

        public async Task<IEnumerable<DmsListViewItemModel>> GetFilesInDmsCompound(string dmsName, string volumeName, string objectId, int displayMode, CancellationToken cancellationToken)
        {
            var compound = await GetCompound(dmsName, volumeName, objectId);
            var children = await Task.Run(() => DmsRepo.FileGetCompoundChildren(compound).Cast<DmsObject>().ToList(), cancellationToken);
            return ToListViewModels(children, (DmsDisplayMode)displayMode, dmsName, false, true, GetCustomColumns(dmsName, volumeName), 0, cancellationToken);
        }

        /// <summary>
        /// The folders that hold the members of a compound document.
        /// </summary>
        public async Task<IEnumerable<DmsListViewItemModel>> GetFoldersInDmsCompound(string dmsName, string volumeName, string objectId, CancellationToken cancellationToken)
        {
            var compound = await GetCompound(dmsName, volumeName, objectId);
            var folders = await Task.Run(() => DmsRepo.FileGetCompoundChildren(compound)
                .Select(child => DmsRepo.ObjectGetParent(child))
                .OfType<DmsFolder>()
                .GroupBy(folder => folder.NativeObjectID)
                .Select(group => group.First())
                .ToList(), cancellationToken);
            return folders.Select(folder => ToListViewModel(folder, dmsName)).ToList();
        }

        private async Task<DmsFile> GetCompound(string dmsName, string volumeName, string objectId)
        {
            var volume = await GetVolume(dmsName, volumeName, true);
            if (volume == null)
            {
                throw new VolumeNotFoundException(dmsName, volumeName);
            }
            return DmsRepo.VolumeGetDmsObject(volume, objectId) as DmsFile
                ?? throw new ArgumentException($"No compound document with id {objectId} on {dmsName}:{volumeName}");
        }

        #endregion

        #region Rows

        /// <summary>
        /// A volume as a folder row, under its alias when the driver has one for it.
        /// </summary>
        public Task<DmsListViewItemModel> ToListViewModel(DmsVolume volume, string driver, IEnumerable<VolumeAliasModel> aliases, CancellationToken cancellationToken)
        {
            var alias = aliases?.FirstOrDefault(a => string.Equals(a.Driver, driver, StringComparison.OrdinalIgnoreCase) && string.Equals(a.Volume, volume.Name, StringComparison.OrdinalIgnoreCase));
            DmsRepo.CombineFullName(driver, volume.Name, string.Empty, out var fullPath);

            return Task.FromResult(new DmsListViewItemModel
            {
                Driver = driver,
                Volume = volume.Name,
                Name = string.IsNullOrEmpty(alias?.Alias) ? volume.Name : alias.Alias,
                FullPath = fullPath,
                IsFolder = true
            });
        }

        public DmsListViewItemModel ToListViewModel(DmsFolder folder, string driver)
        {
            return new DmsListViewItemModel
            {
                Driver = driver,
                Volume = folder.Volume?.Name,
                NativeObjectID = folder.NativeObjectID,
                GlobalID = folder.GlobalID,
                FullPath = folder.FullPath,
                Name = folder.Name,
                LastWriteTime = folder.LastWriteTime,
                IsFolder = true,
                Order = folder.Order
            };
        }

        public DmsListViewItemModel ToListViewModel(DmsFile file, string driver, IList<DmsCustomColumnModel> customColumns)
        {
            var item = new DmsListViewItemModel
            {
                Driver = driver,
                Volume = file.Volume?.Name,
                NativeObjectID = file.NativeObjectID,
                GlobalID = file.GlobalID,
                GlobalVersionID = file.GlobalVersionID,
                InitialID = file.InitialID,
                FullPath = file.FullPath,
                Version = file.VersionLabel,
                Name = file.Name,
                ContentType = file.ContentType,
                DosExtension = System.IO.Path.GetExtension(file.Name)?.TrimStart('.'),
                Extension = System.IO.Path.GetExtension(file.Name),
                LastWriteTime = file.LastWriteTime,
                Size = file.Size,
                DocumentType = file.NativeType,
                IsVirtualDocument = file is DmsCompound,
                Status = file.TrsStatusLabel,
                IsLatest = file.IsLatest,
                IsCurrent = file.IsCurrent,
                Versions = file.Versions,
                ContentTypes = file.ContentTypes,
                HasContent = file.HasContent,
                Order = file.Order
            };

            if (customColumns != null && customColumns.Count > 0 && file.Attributes != null)
            {
                item.Attributes = customColumns
                    .Where(column => !string.IsNullOrEmpty(column.Attribute))
                    .GroupBy(column => column.Attribute)
                    .ToDictionary(group => group.Key, group => string.Join(", ", file.Attributes.Where(a => a.Name == group.Key).SelectMany(a => a.Values ?? new List<object>())));
            }
            return item;
        }

        public Task<DmsListViewItemModel> ToListViewModel(DmsFolder folder, string driver, CancellationToken cancellationToken)
        {
            return Task.FromResult(ToListViewModel(folder, driver));
        }

        public Task<DmsListViewItemModel> ToListViewModel(DmsFile file, string driver, IList<DmsCustomColumnModel> customColumns, CancellationToken cancellationToken)
        {
            return Task.FromResult(ToListViewModel(file, driver, customColumns));
        }

        /// <summary>
        /// A document a DMS search found, as its row; the descriptor's attributes fill the custom
        /// columns.
        /// </summary>
        public Task<DmsListViewItemModel> ToListViewModel(DmsObjectDescriptor descriptor, IList<DmsCustomColumnModel> customColumns, string driver, DmsVolume volume, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var item = new DmsListViewItemModel
            {
                Driver = driver,
                Volume = volume?.Name ?? descriptor.Volume,
                NativeObjectID = descriptor.NativeObjectID,
                GlobalID = descriptor.GlobalID,
                GlobalVersionID = descriptor.GlobalVersionID,
                InitialID = descriptor.InitialID,
                FullPath = descriptor.FullPath,
                Version = descriptor.Version,
                Name = descriptor.Name,
                Title = descriptor.Title,
                ContentType = descriptor.ContentType,
                DosExtension = descriptor.DosContentType,
                Extension = string.IsNullOrEmpty(descriptor.DosContentType) ? System.IO.Path.GetExtension(descriptor.Name) : "." + descriptor.DosContentType,
                LastWriteTime = descriptor.LastWriteTime,
                Size = descriptor.Size,
                DocumentType = descriptor.DocumentType,
                IsFolder = descriptor.IsFolder,
                IsVirtualDocument = descriptor.IsVirtualDocument,
                Status = descriptor.Status
            };

            if (customColumns != null && customColumns.Count > 0 && descriptor.Attributes != null)
            {
                item.Attributes = customColumns
                    .Where(column => !string.IsNullOrEmpty(column.Attribute))
                    .GroupBy(column => column.Attribute)
                    .ToDictionary(group => group.Key, group => Convert.ToString(descriptor.Attributes[group.Key]));
            }
            return Task.FromResult(item);
        }

        /// <summary>
        /// The custom columns configured for the driver and volume.
        /// </summary>
        public IList<DmsCustomColumnModel> GetCustomColumns(string driver, string volume)
        {
            return DmsConfigService.GetCustomColumns().Where(column => DmsConfigService.IsVisibleCustomColumn(column, driver, volume)).ToList();
        }

        /// <summary>
        /// The list view's virtual scrolling settings: the "VirtualScrolling." application settings
        /// by their name without that prefix.
        /// </summary>
        public Task<IDictionary<string, string>> GetVirtualScrollingConfig()
        {
            var settings = ConfigurationManager.AppSettings;
            IDictionary<string, string> result = settings.AllKeys
                .Where(key => key != null && key.StartsWith(VirtualScrollingPrefix, StringComparison.OrdinalIgnoreCase))
                .ToDictionary(key => key.Substring(VirtualScrollingPrefix.Length), key => settings[key]);
            return Task.FromResult(result);
        }

        private IEnumerable<DmsListViewItemModel> ToListViewModels(IEnumerable<DmsObject> children, DmsDisplayMode displayMode, string driver, bool includeFolder, bool versionsOnSameRow, IList<DmsCustomColumnModel> customColumns, int level, CancellationToken cancellationToken)
        {
            var result = new List<DmsListViewItemModel>();
            foreach (var child in children)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (child is DmsFolder folder)
                {
                    if (includeFolder)
                    {
                        var folderItem = ToListViewModel(folder, driver);
                        folderItem.Level = level;
                        result.Add(folderItem);
                    }
                    continue;
                }

                if (!(child is DmsFile file) || !IsShown(file, displayMode))
                {
                    continue;
                }

                // Every version on its own row unless the versions share the current one's row.
                var files = ShowsAllVersions(displayMode) && !versionsOnSameRow ? DmsRepo.FileGetAllFilesVersion(file) : new List<DmsFile> { file };
                foreach (var version in files.Where(v => IsShown(v, displayMode)))
                {
                    var item = ToListViewModel(version, driver, customColumns);
                    item.Level = level;
                    result.Add(item);
                }
            }

            if (Log.IsDebugEnabled)
            {
                Log.Debug($"{result.Count} list view rows in display mode {displayMode}.");
            }
            return result;
        }

        private static bool ShowsAllVersions(DmsDisplayMode displayMode)
        {
            return displayMode == DmsDisplayMode.ShowAllVersions
                || displayMode == DmsDisplayMode.ShowAllVersionsAndRenditions
                || displayMode == DmsDisplayMode.ShowAllPdfVersions;
        }

        private static bool IsShown(DmsFile file, DmsDisplayMode displayMode)
        {
            switch (displayMode)
            {
                case DmsDisplayMode.ShowPDFOnly:
                case DmsDisplayMode.ShowAllPdfVersions:
                    return HasContentType(file, PdfContentType);
                case DmsDisplayMode.ShowCurrentPdfRendition:
                    return file.IsCurrent && HasContentType(file, PdfContentType);
                case DmsDisplayMode.ShowJSONOnly:
                    return HasContentType(file, JsonContentType);
                case DmsDisplayMode.ShowCurrentVersionJSONOnly:
                    return file.IsCurrent && HasContentType(file, JsonContentType);
                case DmsDisplayMode.ShowCurrentVersion:
                case DmsDisplayMode.ShowCurrentVersionAndRenditions:
                    return file.IsCurrent;
                default:
                    return true;
            }
        }

        private static bool HasContentType(DmsFile file, string contentType)
        {
            return string.Equals(file.ContentType, contentType, StringComparison.OrdinalIgnoreCase)
                || (file.ContentTypes?.Any(type => string.Equals(type, contentType, StringComparison.OrdinalIgnoreCase)) ?? false)
                || string.Equals(System.IO.Path.GetExtension(file.Name)?.TrimStart('.'), contentType, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
