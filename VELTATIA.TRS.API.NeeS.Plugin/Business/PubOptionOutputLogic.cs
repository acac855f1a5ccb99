/*
 * Builds the model for a publication's output options page and writes the edited values back onto
 * the publication. InitializeOutputData reads the publication and its PubOptions, folds the stored
 * paper size into Metric, US or Custom, shifts the stored bookmark option down by one and falls
 * back to plugin config values where the publication has none. SaveOutput reverses these mappings,
 * using GetPaperSize to turn the chosen type back into a size string, and may first delete
 * regional or ICH metadata entries when the page changed the versions they depend on. The list
 * methods fill the page's dropdowns from the TRS application and the custom status service. The
 * publish helper, master page and custom status services are resolved lazily from injected
 * factories and cached on the instance.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using Unity;
using VELTATIA.TRS.Common.Core.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using System.Reflection;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PubOptionOutputLogic : Business.BaseNeeSLogic
    {
        #region Static Fields
        /// <summary>
        /// Logger named after this class; in this file it is used only in SaveOutput, to record a
        /// failure before the exception is rethrown.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        #region Dependency
        /// <summary>
        /// Factory injected by Unity; PublishHelperService calls it on first access and keeps the
        /// result for later calls.
        /// </summary>
        [Dependency]
        public Func<IPublishHelper> GetPublishHelperService { get; set; }

        private IPublishHelper _publishHelper;

        private IPublishHelper PublishHelperService
        {
            get
            {
                // When the factory has not been injected, the property returns null and tries
                // again on the next access, because nothing is cached.
                if (_publishHelper == null)
                {
                    if (GetPublishHelperService != null)
                    {
                        _publishHelper = GetPublishHelperService();
                    }
                }

                return _publishHelper;
            }
        }

        [Dependency]
        public Func<IMasterPage> GetMasterPageService { get; set; }

        private IMasterPage _masterPage;

        private IMasterPage MasterPageService
        {
            get
            {
                if (_masterPage == null)
                {
                    if (GetMasterPageService != null)
                    {
                        _masterPage = GetMasterPageService();
                    }
                }
                return _masterPage;
            }
        }

        /// <summary>
        /// GetTrsApplication reads both the outer Lazy and the inner TrsApplication value, so the
        /// first call creates both and later calls reuse them.
        /// </summary>
        [Dependency]
        public Lazy<EctdApplicationDependency> ApplicationLogic { get; set; }

        public VELTATIA.TRS.Common.Package.Interface.ITrsApplication GetTrsApplication()
        {
            return ApplicationLogic.Value.TrsApplication.Value;
        }

        [Dependency]
        public Func<ICustomStatus> GetCustomStatusService { get; set; }

        private ICustomStatus _customStatus;

        /// <summary>
        /// Used only by GetPublicationStatusList; it follows the same resolve-once pattern as the
        /// other service properties.
        /// </summary>
        private ICustomStatus CustomStatusService
        {
            get
            {
                if(_customStatus == null)
                {
                    if(GetCustomStatusService != null)
                    {
                        _customStatus = GetCustomStatusService();
                    }
                }
                return _customStatus;
            }
        }


        #endregion

        #region Properties

        /// <summary>
        /// Stands in for "no status": the model shows it when the publication status is empty,
        /// SaveOutput writes it when the page returns an empty status, and GetPublicationStatusList
        /// puts it first.
        /// </summary>
        public string StatusNone { get; } = "[None]";

        /// <summary>
        /// Bookmark dropdown labels keyed by zero-based page index. That index is one less than the
        /// stored BookmarkOptions value: for example, a stored 3 loads as index 2 ("Add root node
        /// but do not add bookmarks"), and saving index 2 stores 3 again. A stored 0 would give -1,
        /// which Math.Max clamps to 0.
        /// </summary>
        public readonly Dictionary<int, string> BookmarkOptionData = new Dictionary<int, string>()
        {
            {0, "Add root node and all bookmarks"},
            {1, "Do not add root node but add all bookmarks"},
            {2, "Add root node but do not add bookmarks"},
            {3, "Do not add root node and do not add bookmarks"},
            {4, "Add a root node if no bookmarks are present"}
        };
        #endregion

        #region Methods

        public PubOptionOutputLogic()
        {
        }

        /// <summary>
        /// 取得Output 頁面的資訊
        /// </summary>
        /// <param name="publication">目前選擇Publication</param>
        /// <returns>回傳值 PubOptionOutputModel</returns>
        public async Task<PubOptionOutputModel> GetOutputData(IPublication publication)
        {
            // Delegates to InitializeOutputData; the awaited model is wrapped again in a completed
            // task.
            return await Task.FromResult(await InitializeOutputData(publication));
        }

        /// <summary>
        /// 初始化Output 頁面的資訊
        /// </summary>
        /// <param name="publication">目前選擇Publication</param>
        /// <returns>回傳值 PubOptionOutputModel</returns>
        public async Task<PubOptionOutputModel> InitializeOutputData(IPublication publication)
        {
            // Defaults used when PubOptions is null: empty strings and false for every flag.
            var outputLocationVariable = string.Empty;
            var noValueStamp = string.Empty;
            var autoReturnModuleTOC = false;
            var autoReturnOverallTOC = false;
            var sectionNodesAdoptNextDocPagination = false;
            var nodeCoversAdoptNextDocPagination = false;
            var scaleDown = false;
            var portraitOnLandscape = false;

            if (publication.PubOptions != null)
            {
                outputLocationVariable = publication.PubOptions.OutputLocationVariable;
                noValueStamp = publication.PubOptions.NoValueStamp;
                autoReturnModuleTOC = publication.PubOptions.AutoReturnModuleTOC;
                autoReturnOverallTOC = publication.PubOptions.AutoReturnOverallTOC;
                sectionNodesAdoptNextDocPagination = publication.PubOptions.SectionNodesAdoptNextDocPagination;
                nodeCoversAdoptNextDocPagination = publication.PubOptions.NodeCoversAdoptNextDocPagination;
                scaleDown = publication.PubOptions.ScaleDown;
                portraitOnLandscape = publication.PubOptions.PortraitOnLandscape;
            }

            #region PublishStatus
            var publicationStatus = string.Empty;

            // An empty status is shown as the [None] sentinel so that it matches the first entry
            // of the status dropdown.
            if (publication.PublicationStatus != string.Empty)
            {
                publicationStatus = publication.PublicationStatus;
            }
            else
            {
                publicationStatus = StatusNone;
            }
            #endregion

            string location = publication.OutPutLocation != null ? publication.OutPutLocation : string.Empty;
            bool isTemplate = !publication.IsTemplate;
            string dtdVersion = publication.DtdVersion != null ? publication.DtdVersion : string.Empty;
            bool isHybrid = !publication.IsHybrid;
            var paperSize = string.Empty;
            var paperSizeCustom = string.Empty;

            #region PaperSize
            // Each family is matched against four helper forms (named size, in CM, CM as int,
            // int), so sizes stored in any of these forms land on the same option. For example, a
            // stored A4SizeInCM shows as Metric, and a later save writes A4Size through
            // GetPaperSize.
            if (publication.PaperSize == PublishHelperService.A4Size ||
                publication.PaperSize == PublishHelperService.A4SizeInCM ||
                publication.PaperSize == PublishHelperService.A4SizeInCMInt ||
                publication.PaperSize == PublishHelperService.A4SizeInt)
            {
                paperSize = PaperSizeType.Metric.ToString();
            }
            else if (publication.PaperSize == PublishHelperService.LetterSize ||
                     publication.PaperSize == PublishHelperService.LetterSizeInCM ||
                     publication.PaperSize == PublishHelperService.LetterSizeInCMInt ||
                     publication.PaperSize == PublishHelperService.LetterSizeInt)
            {
                paperSize = PaperSizeType.US.ToString();
            }
            else
            {
                // Any other value, including null, is kept as-is as the custom size so the page
                // can show it.
                paperSize = PaperSizeType.Custom.ToString();
                paperSizeCustom = publication.PaperSize;
            }
            #endregion

            // 因爲內部都是+1傳出去，故爲了正確對應資料上必須要減1
            long bookmarkOption = publication.PubOptions != null ? Math.Max((int)publication.PubOptions.BookmarkOptions - 1, 0) : 0;

            // A publication without a master page maps to ID 0. If no master page has ID 0, a
            // later SaveOutput matches nothing and sets MasterPage to null.
            long masterPage = publication.MasterPage != null ? publication.MasterPage.ID : 0;

            string region = publication.Region != null ? publication.Region : string.Empty;

            #region IchVersion & DefaultIch
            // The publication's own ICH version is used first. Otherwise the DefaultIch config
            // value is used, and if that is also empty the field stays empty.
            var icsVersion = string.Empty;
            if (!string.IsNullOrEmpty(publication.IchVersion))
            {
                icsVersion = publication.IchVersion;
            }
            else
            {
                var defalultICS = PluginConfig.GetConfigValue("DefaultIch");
                if(!string.IsNullOrEmpty(defalultICS))
                {
                    icsVersion = defalultICS;
                }
            }
            #endregion

            // The helper's default output variable is always used; nothing from the publication
            // feeds this value.
            var outputVariable = PublishHelperService.DefaultOutputVariable;
            
            // These flags say only whether entries exist, with a null list counted as none.
            // SaveOutput deletes entries only when the page sends back the matching IsDelete flag.
            var isMetadataentries = publication.RegionalMetaDataEntries != null && publication.RegionalMetaDataEntries.Count > 0;
            var isICHMetadataentries = publication.IchMetaDataEntries != null && publication.IchMetaDataEntries.Count > 0;
            var outputModel = new PubOptionOutputModel(
                    location,
                    outputLocationVariable, 
                    outputVariable, 
                    paperSize, 
                    paperSizeCustom, 
                    noValueStamp, 
                    autoReturnModuleTOC, 
                    autoReturnOverallTOC, 
                    sectionNodesAdoptNextDocPagination, 
                    nodeCoversAdoptNextDocPagination, 
                    publicationStatus,
                    isTemplate,
                    bookmarkOption,
                    scaleDown,
                    portraitOnLandscape,
                    region,
                    masterPage,
                    dtdVersion,
                    icsVersion,
                    isHybrid,
                    isMetadataentries,
                    isICHMetadataentries
                    );

            #region Folder
            // OptionalOutputFolder is set only when the config value is non-empty.
            // Convert.ToBoolean accepts "true" or "false" in any letter case and throws
            // FormatException for any other text.
            var optionalOutputFolderStr = PluginConfig.GetConfigValue("OptionalOutputFolder");
            if(VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty(optionalOutputFolderStr, true) == false)
            {
                outputModel.OptionalOutputFolder = Convert.ToBoolean(optionalOutputFolderStr);
            }
            #endregion
            return await Task.FromResult(outputModel);
        }

        /// <summary>
        /// 儲存Output頁面的資料
        /// </summary>
        /// <param name="publication">目前選擇Publication</param>
        /// <param name="outputModel">Output頁面的資訊</param>
        public void SaveOutput(ref IPublication publication, PubOptionOutputModel outputModel)
        {
            // Any failure is logged and rethrown unchanged. Work already done before the failure
            // is not undone, including metadata entries already deleted from the database.
            try
            {
                // Finds the chosen master page by ID in the service's list. FirstOrDefault yields
                // null when nothing matches, and that null is later assigned to the publication.
                var masterPageModel = (MasterPageService.GetMasterPageList() as MasterPageCollection)
                                                       .OfType<IMasterPage>()
                                                       .Where(x => x.ID.Equals(outputModel.MasterPage))
                                                       .FirstOrDefault();

                // Regional metadata is removed only when all of these hold: the publication
                // already has a region or DTD version, the page changed either value, entries
                // exist, and IsDeleteRegionalMetaDataEntries is set. Each entry is deleted from
                // the database first, then the in-memory list is cleared.
                if ((publication.Region != string.Empty || publication.DtdVersion != string.Empty))
                {
                    if (outputModel.Region != publication.Region ||
                        outputModel.DTDVersion != publication.DtdVersion)
                    {
                        if (publication.RegionalMetaDataEntries != null &&
                            publication.RegionalMetaDataEntries.Count > 0 &&
                            outputModel.IsDeleteRegionalMetaDataEntries)
                        {
                            foreach (var metaDataEntry in publication.RegionalMetaDataEntries)
                            {
                                metaDataEntry.DeleteDb();
                            }
                            publication.RegionalMetaDataEntries.Clear();
                        }
                    }
                }

                // ICH metadata follows the same rule but depends only on a changed ICH version.
                // With the delete flag unset, a changed version keeps the existing entries.
                if (publication.IchVersion != string.Empty)
                {
                    if (outputModel.IchVersion != publication.IchVersion && 
                        publication.IchMetaDataEntries != null && 
                        publication.IchMetaDataEntries.Count > 0 && 
                        outputModel.IsDeleteIchMetaDataEntries)
                    {
                        foreach (var metaDataEntry in publication.IchMetaDataEntries)
                        {
                            metaDataEntry.DeleteDb();
                        }
                        publication.IchMetaDataEntries.Clear();
                    }
                }

                #region Option
                publication.PubOptions.OutputLocationVariable = outputModel.OutputLocationVariable;
                publication.PubOptions.NoValueStamp = outputModel.NoValueStamp;
                publication.PubOptions.AutoReturnModuleTOC = outputModel.AutoReturnModuleTOC;
                publication.PubOptions.AutoReturnOverallTOC = outputModel.AutoReturnOverallTOC;
                publication.PubOptions.SectionNodesAdoptNextDocPagination = outputModel.SectionNodesAdoptNextDocPagination;
                publication.PubOptions.NodeCoversAdoptNextDocPagination = outputModel.NodeCoversAdoptNextDocPagination;
                // An empty location is stored as null; on the next load InitializeOutputData turns
                // null back into an empty string.
                publication.OutPutLocation = (outputModel.OutPutLocation.IsNullOrEmpty(true) ? null : outputModel.OutPutLocation);
                // Converts the Metric, US or Custom choice back into a concrete size string.
                publication.PaperSize = GetPaperSize(outputModel);
                // Applies the load rule in reverse: an empty status is saved as the [None]
                // sentinel.
                if (outputModel.PublicationStatus != string.Empty)
                {
                    publication.PublicationStatus = outputModel.PublicationStatus;
                }
                else
                {
                    publication.PublicationStatus = StatusNone;
                }

                // UI上做遮罩，所以必須+1 讓值正確
                publication.PubOptions.BookmarkOptions = (BookmarkOptions)(int)(outputModel.BookmarkOption + 1);
                publication.MasterPage = masterPageModel;
                publication.PubOptions.ScaleDown = outputModel.ScaleDown;
                publication.PubOptions.PortraitOnLandscape = outputModel.PortraitOnLandscape;
                // Region, DTD and ICH versions are written to PubOptions, while the metadata
                // checks above compared against the publication's own Region, DtdVersion and
                // IchVersion properties.
                publication.PubOptions.Region = outputModel.Region;
                publication.PubOptions.DTDVersion = outputModel.DTDVersion;
                publication.PubOptions.IchVersion = outputModel.IchVersion;

                #endregion
            }
            catch (Exception ex)
            {
                Log.Error("SaveOutput throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// 取得PaperSize 的設置
        /// </summary>
        /// <param name="outputModel">Output 頁面的資訊</param>
        /// <returns>PaperSize的設置</returns>
        public string GetPaperSize(PubOptionOutputModel outputModel)
        {
            // Enum.Parse is case-sensitive, so PaperSize must be exactly a PaperSizeType name,
            // such as the Metric, US or Custom strings produced by InitializeOutputData. Any other
            // text throws.
            var paperSizeType = (PaperSizeType)Enum.Parse(typeof(PaperSizeType), outputModel.PaperSize);
            string paperSize = "";
            switch (paperSizeType)
            {
                case PaperSizeType.Metric:
                    paperSize = PublishHelperService.A4Size;
                    break;
                case PaperSizeType.US:
                    paperSize = PublishHelperService.LetterSize;
                    break;
                case PaperSizeType.Custom:
                    // A Custom choice with an empty custom size falls back to Letter. For example,
                    // Custom with "" saves LetterSize, while Custom with "210x297" saves that
                    // string unchanged.
                    if (outputModel.PageSizeCustom.Length > 0)
                        paperSize = outputModel.PageSizeCustom;
                    else
                        paperSize = PublishHelperService.LetterSize;
                    break;
            }
            return paperSize;
        }

        /// <summary>
        /// 取得Region名稱列表
        /// </summary>
        /// <returns>Region名稱列表</returns>
        public async Task<List<NameItemModel>> GetRegionList()
        {
            // Region names are upper-cased for display. A null Regions collection gives an empty
            // list.
            List<NameItemModel> regionNames = new List<NameItemModel>();
            if (GetTrsApplication().Regions != null)
            {
                foreach (string name in GetTrsApplication().Regions)
                {
                    var newTaskModel = new NameItemModel(name.ToUpper());
                    regionNames.Add(newTaskModel);
                }
            }

            return await Task.FromResult(regionNames);
        }

        /// <summary>
        /// 取得DTD版本名稱列表
        /// </summary>
        /// <param name="regionName">region名稱</param>
        /// <returns>DTD版本名稱列表</returns>
        public async Task<List<NameItemModel>> GetDTDVersionList(string regionName)
        {
            var result = new List<NameItemModel>();
            var dtdInfo = new NameItemModel(StatusNone);
            // Matches the region name without regard to case and skips outdated DTDs. An unknown
            // region therefore yields an empty list.
            foreach (var regionDTDInfo in GetTrsApplication().RegionDtdInfos.Where(r => r.RegionName.Equals(regionName.ToLower(), StringComparison.OrdinalIgnoreCase))
                                                                            .Where(t => !t.IsOutdatedDTD))
            {
                dtdInfo = new NameItemModel(regionDTDInfo.RegionDTDVersion);
                result.Add(dtdInfo);
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// 取得ICH版本列表
        /// </summary>
        /// <returns>ICH版本列表</returns>
        public async Task<List<NameItemModel>> GetICHVersionList()
        {
            var result = new List<NameItemModel>();
            var ichInfo = new NameItemModel(StatusNone);

            // Lists every ICH DTD version not marked as outdated, in the order the application
            // holds them.
            foreach (var ichDTDInfo in GetTrsApplication().IchDtdInfos.Where(t => !t.IsOutDateDtd))
            {
                ichInfo = new NameItemModel(ichDTDInfo.IchDTDVersion);
                result.Add(ichInfo);
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Builds the publication status dropdown: the [None] sentinel first, then the non-system
        /// statuses of the "Submission Status" collection in sorted order.
        /// </summary>
        public async Task<List<NameItemModel>> GetPublicationStatusList()
        {

            var result = new List<NameItemModel>();

            NameItemModel newTaskModel = new NameItemModel(StatusNone);

            result.Add(newTaskModel);

            CustomStatusCollection statusesList = CustomStatusService.GetCustomStatusCollection("Submission Status") as CustomStatusCollection;

            // The dropdown order follows whatever CustomStatusCollection.Sort produces; the [None]
            // entry added earlier stays first.
            statusesList.Sort();
            //Add user CustomStatus’s names
            foreach (ICustomStatus status in statusesList)
            {
                // Names are compared case-sensitively with entries already added, so duplicates
                // are dropped and a custom status named exactly "[None]" is skipped. System
                // statuses are never listed.
                if (!result.Any(a => a.Name.Equals(status.Name)))
                    if (!status.IsSystem)
                    {
                        newTaskModel = new NameItemModel(status.Name);
                        result.Add(newTaskModel);
                    }
            }
            return await Task.FromResult(result);
        }

        #endregion
    }
}
