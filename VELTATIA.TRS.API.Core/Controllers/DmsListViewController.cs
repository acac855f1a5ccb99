/*
 * Serves HTTP GET endpoints that return DMS list-view rows (folder contents, search hits, trash,
 * nested levels, volumes, compound contents), plus the display-mode and custom-column options a
 * client needs to show them. Each endpoint catches any exception and returns the base controller's
 * HandleError result, and most of them also run inside a DMS log timer. Folder-based endpoints
 * first resolve a DmsFolder, look up the driver name for its repository through
 * DmsListViewBusiness.DmsManager, and then ask DmsListViewBusiness for the item models. Business
 * objects are created lazily on first use. Results can be reordered by DMS Order for Tortenex
 * vault drivers when DocumentBrowserSortByDMS allows it, or with documents before folders and then
 * by name when autoSort is set.
 */
namespace VELTATIA.TRS.API.Core.Controllers
{
    using VELTATIA.TRS.Common.Logging.Timer;
    using VELTATIA.TRS.Common.Utility.Helper;
    using VELTATIA.TRS.API.Core.Business;
    using VELTATIA.TRS.API.Core.Models;
    using VELTATIA.TRS.Common.Core.Logic;
    using VELTATIA.TRS.WCF.DMS.Domain;
    using VELTATIA.TRS.WCF.DMS.Repository.Interface;
    using log4net;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Localization;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Token replacement turns [controller] into the class name without the "Controller" suffix, so
    /// the base route is api/dms/DmsListView; the trash listing, for example, is GET
    /// api/dms/DmsListView/trash.
    /// </summary>
    [Route("api/dms/[controller]")]
    public class DmsListViewController : DmsBaseController
    {
        /// <summary>
        /// Each Lazy calls its injected factory only on the first read of Value and then reuses
        /// that instance for the rest of this controller's life, so an endpoint that never touches
        /// a business object never creates it.
        /// </summary>
        private readonly Lazy<DmsListViewBusiness> _dmsListViewBusiness;
        private readonly Lazy<FolderBusiness> _folderBusiness;
        private readonly Lazy<VolumeBusiness> _volumeBusiness;
        /// <summary>
        /// Kept as a plain factory rather than a Lazy, so every read of DocumentBrowserSortByDMS
        /// calls it again.
        /// </summary>
        private Func<AppConfigBusiness> _appConfigBusinessFunc;
        private const string ReadingConfigErrorMessage = "Reading configuration ({0}) failed. Default ({1}) used.";
        /// <summary>
        /// Written from DocumentBrowserSortByDMS by GetFromFolder and GetFoldersInDmsCompound each
        /// time they run, and read straight afterwards in the same call.
        /// </summary>
        private bool sortByDMS;
        /// <summary>
        /// The logger is named after this controller type and is shared by all instances.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DmsListViewController(IHttpContextAccessor httpContextAccessor, Func<IDmsMetaRepository> dmsMetaRepositoryFunc, Func<DmsListViewBusiness> dmsListViewBusinessFunc, Func<FolderBusiness> folderBusinessFunc, Func<VolumeBusiness> volumeBusinessFunc, Func<AppConfigBusiness> appConfigBusinessFunc) : base(httpContextAccessor, dmsMetaRepositoryFunc)
        {
            _dmsListViewBusiness = new Lazy<DmsListViewBusiness>(dmsListViewBusinessFunc);
            _folderBusiness = new Lazy<FolderBusiness>(folderBusinessFunc);
            _volumeBusiness = new Lazy<VolumeBusiness>(volumeBusinessFunc);
            _appConfigBusinessFunc = appConfigBusinessFunc;
        }

        [HttpGet]
        public async Task<IActionResult> GetFromFolder([FromQuery] string fullPath, [FromQuery] bool includeFolder, [FromQuery] DmsDisplayMode displayMode, [FromQuery] string nativeObjectID, [FromQuery] bool versionsOnSameRow, [FromQuery] bool autoSort, CancellationToken cancellationToken)
        {
            // The timer covers the folder lookup, the retrieval and the sorting below, and ends
            // when the using block exits.
            using (LogTimerFactory.DMSTimer(Log, $"{nameof(GetFromFolder)} [{fullPath}] [includeFolder: {includeFolder}] [display: {displayMode}] [nativeObjectID: {nativeObjectID}]"))
            {
                try
                {
                    var dmdListItems = Enumerable.Empty<DmsListViewItemModel>();
                    DmsFolder? dmsFolder;
                    // A Tortenex path that comes with a native object id is resolved by that id;
                    // any other request is resolved by path with the true flag. For example,
                    // "Tortenex/Projects" with an empty nativeObjectID takes the path lookup. A
                    // null fullPath throws here and reaches HandleError.
                    if (fullPath.StartsWith("Tortenex") && !string.IsNullOrEmpty(nativeObjectID))
                    {
                        dmsFolder = await _folderBusiness.Value.GetFolder(fullPath, nativeObjectID);
                    }
                    else
                    {
                        dmsFolder = await _folderBusiness.Value.GetFolder(fullPath, true);
                    }

                    // If no folder resolves, dmdListItems stays empty, so the client gets 200 OK
                    // with an empty list rather than an error.
                    if (dmsFolder != null)
                    {
                        var driver = _dmsListViewBusiness.Value.DmsManager.GetDriverName(dmsFolder.DmsRepositoryName);
                        dmdListItems = await _dmsListViewBusiness.Value.RetrieveDmsListViewModels(dmsFolder, displayMode, driver, includeFolder, versionsOnSameRow, cancellationToken);

                        // A missing or empty setting defaults to "true", so DMS ordering is on
                        // unless the configuration turns it off.
                        var sortByDmsVal = _appConfigBusinessFunc().GetConfig("DocumentBrowserSortByDMS")?.ToString();
                        if (string.IsNullOrEmpty(sortByDmsVal))
                        {
                            sortByDmsVal = "true";
                        };
                        sortByDMS = new ConvertHelper().ToBoolean(sortByDmsVal);
                        // DMS Order sorting applies only when both the setting and the Tortenex
                        // vault check pass; other drivers keep the order the business layer
                        // returned.
                        if (sortByDMS && DmsdriverNames.IsTortenexVault(driver))
                        {
                            dmdListItems = dmdListItems.OrderBy(x => x.Order);
                        }
                    }
                    // OrderBy on a bool puts false first, so documents come before folders, and
                    // ThenBy sorts each group by Name. Example: folder "B", document "C", document
                    // "A" gives A, C, B. This starts a new ordering, and because OrderBy is
                    // stable, the earlier Order sort only survives among items tied on both keys.
                    if (autoSort)
                    {
                        return Ok(dmdListItems.OrderBy(x => x.IsFolder).ThenBy(x => x.Name));
                    }
                    else
                    {
                        return Ok(dmdListItems);
                    }
                }
                catch (Exception ex)
                {
                    return HandleError(ex);
                }
            }
        }

        [HttpGet("SearchFromFolder")]
        public async Task<IActionResult> SearchFromFolder([FromQuery] string fullPath, [FromQuery] string searchText, [FromQuery] bool includeFolder, [FromQuery] string nativeObjectID, [FromQuery] bool versionsOnSameRow, [FromQuery] bool autoSort, CancellationToken cancellationToken)
        {
            using (LogTimerFactory.DMSTimer(Log, $"{nameof(SearchFromFolder)} [{fullPath}] [includeFolder: {includeFolder}] [display: {0}] [nativeObjectID: {nativeObjectID}]"))
            {
                try
                {
                    var dmdListItems = Enumerable.Empty<DmsListViewItemModel>();
                    // A null or empty searchText returns an empty list at once, before any folder
                    // lookup or business call.
                    if (string.IsNullOrEmpty(searchText))
                    {
                        return Ok(dmdListItems);
                    }
                    DmsFolder? dmsFolder;
                    // Folder resolution follows the same Tortenex native-id or path rule as
                    // GetFromFolder.
                    if (fullPath.StartsWith("Tortenex") && !string.IsNullOrEmpty(nativeObjectID))
                    {
                        dmsFolder = await _folderBusiness.Value.GetFolder(fullPath, nativeObjectID);
                    }
                    else
                    {
                        dmsFolder = await _folderBusiness.Value.GetFolder(fullPath, true);
                    }

                    if (dmsFolder != null)
                    {
                        var driver = _dmsListViewBusiness.Value.DmsManager.GetDriverName(dmsFolder.DmsRepositoryName);
                        // Search always uses ShowAllDocumentTypes, whatever the client wants, and
                        // no DocumentBrowserSortByDMS ordering is applied to its hits.
                        dmdListItems = await _dmsListViewBusiness.Value.RetrieveSearchDmsListViewModels(dmsFolder, searchText, DmsDisplayMode.ShowAllDocumentTypes, driver, includeFolder, versionsOnSameRow, cancellationToken);
                    }

                    if (autoSort)
                    {
                        return Ok(dmdListItems.OrderBy(x => x.IsFolder).ThenBy(x => x.Name));
                    }
                    else
                    {
                        return Ok(dmdListItems);
                    }
                }
                catch (Exception ex)
                {
                    return HandleError(ex);
                }
            }
        }

        [HttpGet("trash")]
        public async Task<IActionResult> GetTrashFromFolder([FromQuery] string fullPath, [FromQuery] bool includeFolder, [FromQuery] DmsDisplayMode displayMode, [FromQuery] string nativeObjectID, [FromQuery] bool autoSort, CancellationToken cancellationToken)
        {
            using (LogTimerFactory.DMSTimer(Log, $"{nameof(GetTrashFromFolder)} [{fullPath}]"))
            {
                try
                {
                    var dmdListItems = Enumerable.Empty<DmsListViewItemModel>();
                    // Trash resolves the folder with GetRawFolder by path alone, with no Tortenex
                    // native-id branch, and does not await this lookup.
                    var dmsFolder = _dmsListViewBusiness.Value.GetRawFolder(fullPath);
                    if (dmsFolder != null)
                    {
                        var driver = _dmsListViewBusiness.Value.DmsManager.GetDriverName(dmsFolder.DmsRepositoryName);
                        // The trash retrieval receives only the folder, the driver, includeFolder
                        // and the token.
                        dmdListItems = await _dmsListViewBusiness.Value.RetrieveTrashDmsListViewModels(dmsFolder, driver, includeFolder, cancellationToken);
                    }

                    if (autoSort)
                    {
                        return Ok(dmdListItems.OrderBy(x => x.IsFolder).ThenBy(x => x.Name));
                    }
                    else
                    {
                        return Ok(dmdListItems);
                    }
                }
                catch (Exception ex)
                {
                    return HandleError(ex);
                }
            }
        }

        [HttpGet("deep")]
        public async Task<IActionResult> GetFromFolderWithDeep([FromQuery] string fullPath, [FromQuery] bool includeFolder, [FromQuery] DmsDisplayMode displayMode, [FromQuery] string nativeObjectID, [FromQuery] bool versionsOnSameRow, [FromQuery] bool autoSort, [FromQuery] int deep, CancellationToken cancellationToken)
        {
            using (LogTimerFactory.DMSTimer(Log, $"{nameof(GetFromFolder)} [{fullPath}] [includeFolder: {includeFolder}] [display: {displayMode}] [nativeObjectID: {nativeObjectID}] [deep: {deep}]"))
            {
                try
                {
                    var dmdListItems = Enumerable.Empty<DmsListViewItemModel>();
                    DmsFolder? dmsFolder;
                    // Folder resolution matches GetFromFolder; only the retrieval call differs.
                    if (fullPath.StartsWith("Tortenex") && !string.IsNullOrEmpty(nativeObjectID))
                    {
                        dmsFolder = await _folderBusiness.Value.GetFolder(fullPath, nativeObjectID);
                    }
                    else
                    {
                        dmsFolder = await _folderBusiness.Value.GetFolder(fullPath, true);
                    }

                    if (dmsFolder != null)
                    {
                        var driver = _dmsListViewBusiness.Value.DmsManager.GetDriverName(dmsFolder.DmsRepositoryName);
                        // deep is passed straight through, with 1 as the argument after it; how
                        // levels are counted is decided inside RetrieveDmsListViewModelsWithDeep.
                        dmdListItems = await _dmsListViewBusiness.Value.RetrieveDmsListViewModelsWithDeep(dmsFolder, displayMode, driver, includeFolder, versionsOnSameRow, deep, 1, cancellationToken);
                    }

                    if (autoSort)
                    {
                        return Ok(dmdListItems.OrderBy(x => x.IsFolder).ThenBy(x => x.Name));
                    }
                    else
                    {
                        return Ok(dmdListItems);
                    }
                }
                catch (Exception ex)
                {
                    return HandleError(ex);
                }
            }
        }

        [HttpGet("volumes")]
        public async Task<IActionResult> GetVolumeListItems([FromQuery] string driver, CancellationToken cancellationToken)
        {
            using (LogTimerFactory.DMSTimer(Log, $"{nameof(GetVolumeListItems)} [{driver}]"))
            {
                try
                {
                    // Volume aliases are fetched only when at least one volume exists; otherwise
                    // an empty list is returned.
                    var volumes = await _volumeBusiness.Value.GetVolumes(driver);
                    var vols = Enumerable.Empty<DmsListViewItemModel>();
                    if (volumes.Any())
                    {
                        var aliases = await _volumeBusiness.Value.GetVolumeAlias();
                        // Task.WhenAll starts one conversion per volume and waits for all of them.
                        // The resulting array keeps the order of volumes, and if a conversion
                        // fails, its exception reaches HandleError.
                        vols = await Task.WhenAll(volumes.Select(async vol => await _dmsListViewBusiness.Value.ToListViewModel(vol, driver, aliases, cancellationToken)));
                    }

                    return Ok(vols);
                }
                catch (Exception ex)
                {
                    return HandleError(ex);
                }
            }
        }

        [HttpGet("displays")]
        public async Task<IActionResult> GetDisplayModes([FromQuery] string driver)
        {
            using (LogTimerFactory.DMSTimer(Log, $"{nameof(GetDisplayModes)} [{driver}]"))
            {
                try
                {
                    // The display modes offered depend on the driver endpoint's capabilities. If
                    // it supports neither renditions nor versions, keys 0 and 1 are returned; if
                    // it supports either one, keys 2 to 7 are returned instead.
                    IDmsMetaRepository dmsMetaRepo = _dmsListViewBusiness.Value.DmsRepo;
                    var endpoint = _dmsListViewBusiness.Value.DmsManager.GetDriverServiceEndpoint(driver);
                    var canSupportRendition = dmsMetaRepo.CanSupportRendition(endpoint);
                    var canSupportVersion = dmsMetaRepo.CanSupportVersion(endpoint);
                    Dictionary<int, string> methodDictionary = new Dictionary<int, string>();
                    if (!canSupportRendition && !canSupportVersion)
                    {
                        methodDictionary.Add(0, CommonLocalizer.GetString("Msg.Dms.ListView.ShowAll"));
                        methodDictionary.Add(1, CommonLocalizer.GetString("Msg.Dms.ListView.ShowPdf"));
                    }
                    else
                    {
                        methodDictionary.Add(2, CommonLocalizer.GetString("Msg.Dms.ListView.ShowCurrentVersion"));
                        methodDictionary.Add(3, CommonLocalizer.GetString("Msg.Dms.ListView.ShowCurrentVersionAndAllRenditions"));
                        methodDictionary.Add(5, CommonLocalizer.GetString("Msg.Dms.ListView.ShowAllVersions"));
                        methodDictionary.Add(4, CommonLocalizer.GetString("Msg.Dms.ListView.ShowAllVersionsAndRenditions"));
                        methodDictionary.Add(6, CommonLocalizer.GetString("Msg.Dms.ListView.ShowCurrentPdfRendition"));
                        methodDictionary.Add(7, CommonLocalizer.GetString("Msg.Dms.ListView.ShowAllPdfVersions"));
                    }
                    // Task.FromResult only wraps the synchronous dictionary so the method fits its
                    // async signature.
                    return await Task.FromResult(Ok(methodDictionary));
                }
                catch (Exception ex)
                {
                    return HandleError(ex);
                }
            }
        }

        [HttpGet("GetDisplayModesWithExtension")]
        public async Task<IActionResult> GetDisplayModesWithExtension([FromQuery] string driver, [FromQuery] string extension)
        {
            using (LogTimerFactory.DMSTimer(Log, $"{nameof(GetDisplayModesWithExtension)} [{driver}]"))
            {
                try
                {
                    // Uses the same capability checks and base keys as GetDisplayModes, and adds
                    // one JSON-only entry when the extension matches.
                    IDmsMetaRepository dmsMetaRepo = _dmsListViewBusiness.Value.DmsRepo;
                    var endpoint = _dmsListViewBusiness.Value.DmsManager.GetDriverServiceEndpoint(driver);
                    var canSupportRendition = dmsMetaRepo.CanSupportRendition(endpoint);
                    var canSupportVersion = dmsMetaRepo.CanSupportVersion(endpoint);
                    Dictionary<int, string> methodDictionary = new Dictionary<int, string>();
                    if (!canSupportRendition && !canSupportVersion)
                    {
                        methodDictionary.Add(0, CommonLocalizer.GetString("Msg.Dms.ListView.ShowAll"));
                        methodDictionary.Add(1, CommonLocalizer.GetString("Msg.Dms.ListView.ShowPdf"));
                        // Matching is case-insensitive, so "JSON" and "json" both add key 8. A
                        // null extension makes ToLower throw, which ends in HandleError.
                        extension = extension.ToLower();
                        if (extension == "json")
                        {
                            methodDictionary.Add(8, CommonLocalizer.GetString("Msg.Dms.ListView.ShowJSONOnly"));
                        }
                    }
                    else
                    {
                        methodDictionary.Add(2, CommonLocalizer.GetString("Msg.Dms.ListView.ShowCurrentVersion"));
                        methodDictionary.Add(3, CommonLocalizer.GetString("Msg.Dms.ListView.ShowCurrentVersionAndAllRenditions"));
                        methodDictionary.Add(5, CommonLocalizer.GetString("Msg.Dms.ListView.ShowAllVersions"));
                        methodDictionary.Add(4, CommonLocalizer.GetString("Msg.Dms.ListView.ShowAllVersionsAndRenditions"));
                        methodDictionary.Add(6, CommonLocalizer.GetString("Msg.Dms.ListView.ShowCurrentPdfRendition"));
                        methodDictionary.Add(7, CommonLocalizer.GetString("Msg.Dms.ListView.ShowAllPdfVersions"));
                        // In the versioned branch a JSON extension adds key 9 rather than key 8.
                        extension = extension.ToLower();
                        if (extension == "json")
                        {
                            methodDictionary.Add(9, CommonLocalizer.GetString("Msg.Dms.ListView.ShowCurrentVersionJSONOnly"));
                        }
                    }
                    return await Task.FromResult(Ok(methodDictionary));
                }
                catch (Exception ex)
                {
                    return HandleError(ex);
                }
            }
        }

        [HttpGet("customcolumn")]
        public async Task<IActionResult> GetCustomColumns()
        {
            using (LogTimerFactory.DMSTimer(Log, $"{nameof(GetCustomColumns)}]"))
            {
                try
                {
                    // Task.Run moves the synchronous GetCustomColumns call onto a thread-pool
                    // thread.
                    var customColumns = await Task.Run(() => { return _dmsListViewBusiness.Value.DmsConfigService.GetCustomColumns(); });
                    return Ok(customColumns);
                }
                catch (Exception ex)
                {
                    return HandleError(ex);
                }
            }
        }

        [HttpGet("customcolumn/volume")]
        public async Task<IActionResult> GetCustomColumnsByVolume([FromQuery] string driver, [FromQuery] string volume)
        {
            using (LogTimerFactory.DMSTimer(Log, $"{nameof(GetCustomColumns)}]"))
            {
                try
                {
                    // Where is deferred, so the lambda returns a query that has not run yet.
                    // IsVisibleCustomColumn is checked for each column when the response
                    // enumerates the result, after Task.Run has completed.
                    var customColumns = await Task.Run(() => { return _dmsListViewBusiness.Value.DmsConfigService.GetCustomColumns().Where(x => _dmsListViewBusiness.Value.DmsConfigService.IsVisibleCustomColumn(x, driver, volume)); });
                    return Ok(customColumns);
                }
                catch (Exception ex)
                {
                    return HandleError(ex);
                }
            }
        }

        [HttpGet("dmscompound")]
        public async Task<IActionResult> GetFilesInDmsCompound([FromQuery] string dmsName, [FromQuery] string volumeName, [FromQuery] string objectId, [FromQuery] int displayMode, CancellationToken cancellationToken)
        {
            try
            {
                // The using block disposes the business instance held by the Lazy once the models
                // are returned.
                using (DmsListViewBusiness dmsListView = _dmsListViewBusiness.Value)
                {
                    var dmsListViewItemModels = await dmsListView.GetFilesInDmsCompound(dmsName, volumeName, objectId, displayMode, cancellationToken);
                    return Ok(dmsListViewItemModels);
                }
            }
            catch (Exception ex)
            {
                return HandleError(ex);
            }
        }

        [HttpGet("dmscompound/folders")]
        public async Task<IActionResult> GetFoldersInDmsCompound([FromQuery] string dmsName, [FromQuery] string volumeName, [FromQuery] string objectId, [FromQuery] int displayMode, CancellationToken cancellationToken)
        {
            try
            {
                using (DmsListViewBusiness dmsListView = _dmsListViewBusiness.Value)
                {
                    // The displayMode query value is not passed to the folder retrieval.
                    var dmsListViewItemModels = await dmsListView.GetFoldersInDmsCompound(dmsName, volumeName, objectId, cancellationToken);
                    var sortByDmsVal = _appConfigBusinessFunc().GetConfig("DocumentBrowserSortByDMS")?.ToString();
                    if (string.IsNullOrEmpty(sortByDmsVal))
                    {
                        sortByDmsVal = "true";
                    };
                    sortByDMS = new ConvertHelper().ToBoolean(sortByDmsVal);
                    // This Tortenex check uses dmsName directly instead of looking up a driver
                    // name. If the check or the setting fails, folders are sorted by Name, with
                    // null names treated as empty strings so they come first.
                    if (sortByDMS && DmsdriverNames.IsTortenexVault(dmsName))
                    {
                        dmsListViewItemModels = dmsListViewItemModels.OrderBy(x => x.Order);
                    } else
                    {
                        dmsListViewItemModels = dmsListViewItemModels.OrderBy(t => t.Name ?? string.Empty);
                    }
                    return Ok(dmsListViewItemModels);
                }
            }
            catch (Exception ex)
            {
                return HandleError(ex);
            }
        }

        [HttpGet("virtualscrolling/configurations")]
        public async Task<IActionResult> GetVirtualScrollingConfig()
        {
            try
            {
                // Returns whatever virtual scrolling settings the business layer reports,
                // unchanged.
                var dmsConfigs = await _dmsListViewBusiness.Value.GetVirtualScrollingConfig();
                return Ok(dmsConfigs);
            }
            catch (Exception ex)
            {
                return HandleError(ex);
            }
        }
    }
}
