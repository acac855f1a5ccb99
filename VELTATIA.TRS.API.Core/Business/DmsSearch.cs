using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Timers;
using System.Threading;
using System.Security.Claims;
using System.Threading.Tasks;
using Unity;
using Unity;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Utility.Helper.Enums;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using IDmsManager = VELTATIA.TRS.WCF.DMS.Repository.Interface.IDmsManager;
using VELTATIA.TRS.WCF.DMS.Utilities;

namespace VELTATIA.TRS.API.Core.Business
{
    public class DmsSearch : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<VolumeBusiness> GetVolumeBusiness { get; set; }

        [Dependency]
        public Func<DocumentumQuery> GetDocumentQuery { get; set; }

        [Dependency]
        public Func<DocumentumSearchProperty> CreateDocumentumSearchProperty { get; set; }

        [Dependency]
        public Func<DmsSearchInfo> CreateDmsSearchInfo { get; set; }

        [Dependency]
        public Func<DocumentumQuery> CreateDocumentumQuery { get; set; }

        [Dependency]
        public Func<DmsObjectDescriptor> CreateDmsObjectDescriptor { get; set; }

        [Dependency]
        public Func<BrowseDialogCache> GetBrowseDialogCache { get; set; }

        [Dependency]
        public Func<DmsConfigurationService> DmsConfigService { get; set; }

        [Dependency]
        public Func<DmsListViewBusiness> GetDmsListViewBusiness { get; set; }

        [Dependency]
        public Func<BrowseDialogUtilities> GetBrowseDialogUtilities { get; set; }

        protected BrowseDialogUtilities BrowseDialogUtilities
        {
            get { return GetBrowseDialogUtilities(); }
        }

        protected BrowseDialogCache BrowseDialogCache
        {
            get { return GetBrowseDialogCache(); }
        }


        protected IDmsManager GetDmsManager { get; }

        protected Func<VELTATIA.TRS.WCF.DMS.Repository.Interface.IDmsMetaRepository> GetDmsMetaRepository { get; }

        #region Search Condition Parser
        private const string DqlQuery2 = "select r_object_id, object_name, r_version_label, a_content_type, r_content_size, r_is_virtual_doc, r_modify_date, i_chronicle_id, r_link_cnt, i_folder_id, title, a_status ,r_object_type from dm_document(all) where {0} ";

        private IDictionary<string, ComparisonOperator> _candidates = new Dictionary<string, ComparisonOperator> {
            { "Eq", ComparisonOperator.Eq }, { "=", ComparisonOperator.Eq }, { "==", ComparisonOperator.Eq },
            { "Gt", ComparisonOperator.Gt }, { ">", ComparisonOperator.Gt },
            { "Ge", ComparisonOperator.Ge }, { "Gte", ComparisonOperator.Ge }, { ">=", ComparisonOperator.Ge }, { "=>", ComparisonOperator.Ge },
            { "Lt", ComparisonOperator.Lt }, { "<", ComparisonOperator.Lt },
            { "Le", ComparisonOperator.Le }, { "Lte", ComparisonOperator.Le }, { "<=", ComparisonOperator.Le }, { "=<", ComparisonOperator.Le },
            { "Ne", ComparisonOperator.Ne }, { "Neq", ComparisonOperator.Ne }, { "!=", ComparisonOperator.Ne }, { "<>", ComparisonOperator.Ne }, { "><", ComparisonOperator.Ne },
            { "Cnt", ComparisonOperator.Cnt }, { "Like", ComparisonOperator.Cnt }, { ":", ComparisonOperator.Cnt },
            { "Ncnt", ComparisonOperator.Ncnt }, { "Unlike", ComparisonOperator.Ncnt }, { "!:", ComparisonOperator.Ncnt } };

        private IList<string> _operators = new List<string>(Enum.GetNames(typeof(ComparisonOperator)));

        public DmsSearch(IDmsManager dmsManager, Func<VELTATIA.TRS.WCF.DMS.Repository.Interface.IDmsMetaRepository> dmsMetaRepository)
        {
            GetDmsManager = dmsManager;
            GetDmsMetaRepository = dmsMetaRepository;
        }

        public Task<List<string>> GetDriverNameList()
        {
            List<string> driverNameList = new List<string>();
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "InitializeSearchPanel"))
                {
                    using (IDmsMetaRepository dmsMetaRepo = GetDmsMetaRepository())
                    {
                        var drivers = GetDmsManager.GetDriverNameList();
                        foreach (var driverName in drivers)
                        { 
                            var driverEndPoint = GetDmsManager.GetDriverServiceEndpoint(driverName);
                            if (dmsMetaRepo.CanSupportSearch(driverEndPoint))
                            {
                                driverNameList.Add(driverName);
                            }
                        }
                    }
                }                
                return Task.FromResult(driverNameList);
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("InitializeSearchPanel threw exception: ", e);
                }

                throw;
            }
        }

        public async Task<object> GetVolumeNameList(string driverName)
        {
            object obj = null;
            try
            {
                if (GetDmsManager.GetDriverNameList().Contains(driverName) == false)
                {
                    return await Task.FromResult(obj);
                }

                var searchType = GetDmsManager.GetSearchType(GetDmsManager.GetDriverServiceEndpoint(driverName)).ToString();
                obj = new
                {
                    VolumeNames = (await GetVolumeAsync(driverName)).Select(v => v.Name),
                    SearchType = searchType
                };
                return await Task.FromResult(obj);
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetVolumeNameList threw exception: ", e);
                }
                throw;
            }
        }

        public Task<List<string>> GetDocumentTypes(string driverName, string volumeName)
        {
            List<string> result = null;
            try
            {
                if (!GetDmsManager.GetDriverNameList().Any(i => i.Equals(driverName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return Task.FromResult(result);
                }
                var volumes = GetDmsManager.GetVolume(GetDmsManager.GetDriverServiceEndpoint(driverName), volumeName);
                if (volumes == null) return Task.FromResult(result);

                if (GetDmsManager.LoginProcedure(volumes) == false)
                {
                    return Task.FromResult(result);
                }

                result = new List<string>();
                using (LogTimerFactory.DMSTimer(Log, "cmbIn_SelectedIndexChanged"))
                {
                    using (IDmsMetaRepository dmsMetaRepo = GetDmsMetaRepository())
                    {
                        List<string> sortedByteTypes = new List<string>(dmsMetaRepo.VolumeGetNativeDocTypes(volumes));
                        sortedByteTypes.Sort();
                        foreach (string docType in sortedByteTypes)
                        {
                            result.Add(docType);
                        }
                    }
                }

                return Task.FromResult(result);
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("cmbIn_SelectedIndexChanged threw exception: ", e);
                }
                throw;
            }
        }

        public Task<ApiResult> GetAttributeDataType(string driverName, string volumeName, string documentType)
        {
            ApiResult result = null;
            List<AttributeDataTypeModel> lAttributeDataTypeModels = new List<AttributeDataTypeModel>();

            try
            {
                var documentumQuery = GetDocumentQuery();

                using (LogTimerFactory.DMSTimer(Log, "methodname"))
                {
                    using (var dmsMetaRepo = GetDmsMetaRepository())
                    {
                        var driverEndPoint = GetDmsManager.GetDriverServiceEndpoint(driverName);
                        var volume = GetDmsManager.GetVolume(driverEndPoint, volumeName);
                        if (volume == null)
                        {
                            return Task.FromResult(result);
                        }
                        result = new ApiResult();
                        
                        if (GetDmsManager.GetAttributeByQuery(driverEndPoint))
                        {
                            documentumQuery.RunQueryToRetrieveAttributesForDocType(volume, documentType);

                            foreach (DataRow dr in documentumQuery.AttributeQueryResults.Rows)
                            {
                                if (dr["attr_name"] != null && dr["attr_name"].ToString() != string.Empty)
                                {
                                    string name;
                                    if (dr["label_text"] != null && dr["label_text"].ToString().Length > 0)
                                        name = string.Format("{0} ({1})", dr["label_text"], dr["attr_name"]);
                                    else
                                        name = dr["attr_name"].ToString();

                                    if (!lAttributeDataTypeModels.Any(a => a.Name == name))
                                    {
                                        lAttributeDataTypeModels.Add(new AttributeDataTypeModel()
                                        {
                                            Name = name,
                                            Type = dr["domain_type"].ToString()
                                        });
                                    }
                                }
                            }
                        }
                        else
                        {
                            var driverEndpoint = GetDmsManager.GetDriverServiceEndpoint(driverName);

                            IList<VELTATIA.TRS.WCF.DMS.Domain.AttributeType> searchCriteria = null;
                            if (driverName != null && dmsMetaRepo.IsVolumeSearchCriteria(driverEndpoint))
                            {
                                searchCriteria = dmsMetaRepo.VolumeGetSearchCriteria(volume);
                            }
                            else
                            {
                                searchCriteria = dmsMetaRepo.SearchCriteria(driverEndpoint)
                                    .Select(attr => new VELTATIA.TRS.WCF.DMS.Domain.AttributeType()
                                    {
                                        Name = attr,
                                        KnownName = attr,
                                        ValueType = TypeCode.String
                                    })
                                    .ToList();
                            }

                            foreach (var searchCriterium in searchCriteria)
                            {
                                var attrName = searchCriterium.Name;

                                if (!string.IsNullOrWhiteSpace(searchCriterium.KnownName)
                                    && !attrName.Equals(searchCriterium.KnownName))
                                {
                                    attrName = $"{attrName} ({searchCriterium.KnownName})";
                                }

                                if (!lAttributeDataTypeModels.Any(a => a.Name == attrName))
                                {
                                    lAttributeDataTypeModels.Add(new AttributeDataTypeModel()
                                    {
                                        Name = attrName,
                                        Type = ((int)searchCriterium.ValueType).ToString()
                                    });
                                }
                            }
                        }


                        result.Success = true;
                        result.Result.AddRange(lAttributeDataTypeModels);

                        return Task.FromResult(result);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("cmbLookFor_SelectedIndexChanged threw exception: ", ex);
                }
                result = result ?? new ApiResult();
                result.Success = false;

                ErrorMessage errorMess1 = new ErrorMessage()
                {
                    Message = "Msg.Dms.Search.GetAttrError",
                    Type = MessageType.Error
                };

                ErrorMessage errorMess2 = new ErrorMessage()
                {
                    Message = ex.Message,
                    Type = MessageType.Error
                };


                result.Messages.Add(errorMess1);
                result.Messages.Add(errorMess2);


                return Task.FromResult(result);
            }
        }

        public async Task<ApiResult> SetupSearch(DmsSearchModel model, CancellationToken cancellationToken)
        {
            var result = new ApiResult();
            ArrayList files = new ArrayList();
            result.Result.Add(files);
            var dmsName = GetDmsManager.GetDriverServiceEndpoint(model.DmsName);

            if (String.IsNullOrEmpty(dmsName))
            {
                result.Success = false;
                result.Messages.Add(new ErrorMessage()
                {
                    Message = "Msg.Dms.Search.DmsNotCorrect",
                    Type = MessageType.Error
                });

                return await Task.FromResult(result);
            }

            var volume = GetDmsManager.GetVolume(dmsName, model.VolumeName);

            if (volume == null || GetDmsManager.LoginProcedure(volume) == false)
            {
                result.Success = false;
                result.Messages.Add(new ErrorMessage()
                {
                    Message = "Msg.Dms.Search.VolumeNotCorrect",
                    Type = MessageType.Error
                });

                return await Task.FromResult(result);
            }

            var displayMode = new Dictionary<DmsDisplayMode, DisplayMode>() {
                { DmsDisplayMode.ShowCurrentVersion, DisplayMode.ShowCurrentVersion },
                { DmsDisplayMode.ShowCurrentVersionAndRenditions, DisplayMode.ShowCurrentVersionAndRenditions },
                { DmsDisplayMode.ShowAllVersionsAndRenditions, DisplayMode.ShowAllVersionsAndRenditions },
                { DmsDisplayMode.ShowAllVersions, DisplayMode.ShowAllVersions },
                { DmsDisplayMode.ShowCurrentPdfRendition, DisplayMode.ShowCurrentPdfRendition },
                { DmsDisplayMode.ShowAllPdfVersions, DisplayMode.ShowAllPdfVersions },
                { DmsDisplayMode.ShowAllDocumentTypes, DisplayMode.ShowCurrentVersionAndRenditions }, //Custom Control
                { DmsDisplayMode.ShowPDFOnly, DisplayMode.ShowCurrentPdfRendition } //Custom Control
            }[model.DisplayMode];

            if (displayMode > Enum.GetValues(typeof(DisplayMode)).Cast<DisplayMode>().Max())
                displayMode = DisplayMode.ShowAllVersionsAndRenditions;

            var showAttributes = false;
            if (displayMode == DisplayMode.ShowAllVersions || displayMode == DisplayMode.ShowAllPdfVersions
                || displayMode == DisplayMode.ShowAllVersionsAndRenditions)
            {
                showAttributes = true;
            }

            var searchInfo = CreateDmsSearchInfo();
            if (GetDmsManager.GetSearchSetup(volume.DmsRepositoryName))
            {
                searchInfo.InitializeDmsSearchInfo(volume, GetQueryString(volume, model.DocumentTypeName, showAttributes, model.Properties, model.ReturnPref), displayMode);
            }
            else
            {
                IList<SearchCondition> searchConditions = GetSearchConditions(model.Properties);
                if(searchConditions != null)
                {
                    searchInfo.InitializeDmsSearchInfo(volume, searchConditions, model.DocumentTypeName, displayMode);
                }
                else
                {
                    result.Success = false;
                    result.Messages.Add(new ErrorMessage()
                    {
                        Message = "Msg.Dms.Search.PropertiesEmpty",
                        Type = MessageType.Error
                    });
                    return await Task.FromResult(result);
                }
            }

            if (string.IsNullOrWhiteSpace(searchInfo.Query) && ((searchInfo.SearchConditions?.Count ?? 0) == 0))
            {
                result.Success = false;
                result.Messages.Add(new ErrorMessage()
                {
                    Message = "Msg.Dms.Search.PropertiesEmpty",
                    Type = MessageType.Error
                });
                return await Task.FromResult(result);
            }

            var columns = GetDmsListViewBusiness().GetCustomColumns(model.DmsName, model.VolumeName);

            await SearchListView(searchInfo, result, columns, model.DmsName, cancellationToken);

            return result;
        }

        private async Task SearchListView(DmsSearchInfo searchInfo, ApiResult result, IList<DmsCustomColumnModel> customColumns, string dmsName, CancellationToken cancellationToken)
        {
            try
            {
                await Search(searchInfo, result, customColumns, dmsName, cancellationToken);
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Messages.Add(new ErrorMessage()
                {
                    Message = "Msg.Dms.Search.Error",
                    Type = MessageType.Error
                });

                result.Messages.Add(new ErrorMessage()
                {
                    Message = ex.Message,
                    Type = MessageType.Error
                });
            }
        }

        public async Task Search(DmsSearchInfo searchInfo, ApiResult result, IList<DmsCustomColumnModel> customColumns, string dmsName, CancellationToken cancellationToken)
        {
            var documentumQuery = CreateDocumentumQuery();
            try
            {
                if (searchInfo.Volume.IsLoggedOn == false
                    && GetDmsManager.LoginProcedure(searchInfo.Volume) == false) 
                {
                    throw new Exception($"Correct user mappings for volume {searchInfo.Volume} not specified. Could not log in.");
                }

                if (searchInfo.SearchConditions == null)
                {
                    DataTable dtSearchResults;
                    using (LogTimerFactory.DMSTimer(Log, "Search"))
                    {
                        using (var dmsMetaRepo = GetDmsMetaRepository())
                        {
                            dtSearchResults = dmsMetaRepo.ExecuteQuery(searchInfo.Volume.DmsRepositoryName, searchInfo.Volume, searchInfo.Query);
                        }
                    }

                    documentumQuery.RunQueryForCustomColumns(dtSearchResults, searchInfo.Volume, searchInfo.Query, BrowseDialogCache.DmsCustomColumns);

                    if (dtSearchResults.Rows.Count > 0)
                    {
                        documentumQuery.Formats = documentumQuery.GetFormats(searchInfo.Volume);
                    }

                    foreach (DataRow row in dtSearchResults.Rows)
                    {
                        var itemsToAdd = await RetrieveFilteredDocumentumFiles(searchInfo.Volume, row, searchInfo.DisplayMode, "Documentum", customColumns, cancellationToken);
                        (result.Result[0] as ArrayList).AddRange(itemsToAdd);
                    }
                }
                else
                {
                    if(searchInfo.Volume == null)
                    {
                        throw new Exception("Attribute based search is only supported for DMS2 drivers.");
                    }

                    var volume = searchInfo.Volume;
                    IList<DmsDocumentInfo> searchResult;
                    using (LogTimerFactory.DMSTimer(Log, "Search"))
                    {
                        using (var dmsMetaRepo = GetDmsMetaRepository())
                        {
                            searchResult = dmsMetaRepo.VolumeSearch(volume, searchInfo.DocumentType, searchInfo.SearchConditions, searchInfo.DisplayMode);
                        }
                    }
                    var files = new ArrayList();
                    foreach (var documentInfo in searchResult)
                    {
                        var dmsItem = await RetrieveDms2File(documentInfo, volume, searchInfo.DocumentType, customColumns, dmsName, cancellationToken);

                        if(dmsItem != null)
                        {
                            files.Add(dmsItem);
                        }
                    }

                    (result.Result[0] as ArrayList).AddRange(files);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.IndexOf("DM_QUERY_E_REPEATING_USED") != -1)
                {
                    result.Success = false;
                    result.Messages.Add(new ErrorMessage()
                    {
                        Message = "Msg.Dms.Search.Error1",
                        Type = MessageType.Error
                    });
                }

                else
                {
                    result.Success = false;
                    result.Messages.Add(new ErrorMessage()
                    {
                        Message = "Msg.Dms.Search.Error",
                        Type = MessageType.Error
                    });

                    var apiLogHelper = new ApiLogHelper();
                    result.Messages.Add(new ErrorMessage()
                    {
                        Message = apiLogHelper.HandleMessageException(ex),
                        Type = MessageType.Error
                    });
                }
            }
        }

        private async Task<ArrayList> RetrieveFilteredDocumentumFiles(DmsVolume vol, DataRow row, DisplayMode displayMode, string DMS, IList<DmsCustomColumnModel> customColumns, CancellationToken cancellationToken)
        {
            string type = string.Empty;
            DmsListViewItemModel lvi = null;
            var itemsToAdd = new ArrayList();
            DmsObjectDescriptor dod = null;
            string objID = row["r_object_id"].ToString();

            switch (displayMode)
            {
                case DisplayMode.ShowCurrentVersion:        //(0) It should show one item for each document.
                case DisplayMode.ShowAllVersions:           //(2) It should show all versions of each document.
                    type = row["a_content_type"].ToString();
                    dod = BrowseDialogCache.CacheFileDocumentumSearch(row, vol, DMS, type, BrowseDialogCache.DmsCustomColumns);
                    if (dod != null)
                    {
                        lvi = await GetDmsListViewBusiness().ToListViewModel(dod, customColumns, DMS, vol, cancellationToken);
                        itemsToAdd.Add(lvi);
                    }
                    break;

                case DisplayMode.ShowCurrentVersionAndRenditions:   //(1) It should show all renditions for the current version of each document.
                case DisplayMode.ShowAllVersionsAndRenditions:      //(3) It should show all renditions for ALL versions of each document.
                case DisplayMode.ShowCurrentPdfRendition:           //(4) It should show the PDF rendition for the current version of each document.
                case DisplayMode.ShowAllPdfVersions:                //(5) It should show the PDF rendition for ALL versions of each document.

                    DataTable dtRend = new DataTable();
                    using (LogTimerFactory.DMSTimer(Log, "RetrieveFilteredDocumentumFiles"))
                    {
                        using (var dmsMetaRepo = GetDmsMetaRepository())
                        {
                            String query = "select distinct r_object_id,full_format,page_modifier,content_size  from dmr_content where any parent_id = '" + objID + "'";
                            dtRend = dmsMetaRepo.ExecuteQuery(vol.DmsRepositoryName, vol, query);                        
                        }
                    }

                    SortedList typeList = new SortedList(); //To avoid showing duplicate renditions.
                    ContentTypeUtils ctu = new ContentTypeUtils(string.Empty, string.Empty);
                    using (var dmsMetaRepo = GetDmsMetaRepository())
                    {
                        ctu.ContentTypesConfigs = dmsMetaRepo.GetContentTypesConfigs(vol.DmsRepositoryName)?.ToArray();
                    }
                    foreach (DataRow drRend in dtRend.Rows)
                    {
                        ctu.ContentType = drRend["full_format"].ToString();
                        ctu.PageModifier = drRend["page_modifier"].ToString();
                        double size = Convert.ToDouble(drRend["content_size"]);

                        string objId = ctu.ContentType;
                        bool canUsingPageModifier = ctu.CanUsingPageModifier();
                        if (canUsingPageModifier == true)
                        {
                            objId = ctu.ToString();
                        }
                        else
                        {
                            if (typeList.ContainsKey(objId) == true)    //To avoid showing duplicate renditions.
                            {
                                continue;
                            }
                            typeList.Add(objId, null);
                        }

                        if ((displayMode != DisplayMode.ShowCurrentPdfRendition && displayMode != DisplayMode.ShowAllPdfVersions) || objId.IndexOf("pdf") != -1)
                        {
                            dod = BrowseDialogCache.CacheFileDocumentumSearch(row, vol, DMS, objId, BrowseDialogCache.DmsCustomColumns);
                            if (dod != null)
                            {
                                if (canUsingPageModifier == true)
                                {
                                    try
                                    {
                                        dod.Size = Math.Round(size / 1024);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error("RetrieveFilteredDocumentumFiles::Math.Round", ex);
                                    
                                    }
                                }
                                lvi = await GetDmsListViewBusiness().ToListViewModel(dod, customColumns, DMS, vol, cancellationToken);
                                itemsToAdd.Add(lvi);
                            }
                        }
                    }

                    if (dtRend.Rows.Count <= 0 && (displayMode != DisplayMode.ShowCurrentPdfRendition && displayMode != DisplayMode.ShowAllPdfVersions))
                    {
                        type = row["a_content_type"].ToString();
                        dod = BrowseDialogCache.CacheFileDocumentumSearch(row, vol, DMS, type, BrowseDialogCache.DmsCustomColumns);
                        if (dod != null)
                        {
                            lvi = await GetDmsListViewBusiness().ToListViewModel(dod, customColumns, DMS, vol, cancellationToken);
                            itemsToAdd.Add(lvi);
                        }
                    }
                    break;
            }

            return itemsToAdd;
        }

        private async Task<DmsListViewItemModel> RetrieveDms2File(DmsDocumentInfo documentInfo, DmsVolume volume,string documentType, IList<DmsCustomColumnModel> customColumns, string dmsName, CancellationToken cancellationToken)
        {
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "RetrieveDms2File"))
                {                   
                    DmsObjectDescriptor dod = null;
                    var folder = volume.Name;                  
                    dod = CreateDmsObjectDescriptor();
                    var description = string.Empty;
                    var titleAttr = documentInfo.Attributes?.FirstOrDefault(x => string.Equals(x.Name, "title", StringComparison.OrdinalIgnoreCase));
                    if (titleAttr != null && titleAttr.Values[0] != null)
                    {
                        description = titleAttr.Values[0].ToString();
                    }
                    var status = string.Empty;
                    var statusAttrKey = string.Empty;
                    if (dmsName == "Documentum")
                    {
                        statusAttrKey = "a_status";
                    }
                    else
                    {
                        statusAttrKey = "status";
                    }

                    var statusAttr = documentInfo.Attributes?.FirstOrDefault(x => string.Equals(x.Name, statusAttrKey, StringComparison.OrdinalIgnoreCase));
                   
                    if (statusAttr != null && statusAttr.Values[0] != null)
                    {
                        status = statusAttr.Values[0].ToString();
                    }

                    dod.InitilizeData(dmsName,
                                      folder,
                                      documentInfo.Name,
                                      documentInfo.Labels[0].Value,
                                      documentInfo.ObjectID,
                                      documentInfo.InitialID,
                                      documentInfo.FullNames[0],
                                      documentInfo.ContentType.Value,
                                      documentInfo.LastWriteTime,
                                      documentInfo.Length,
                                      documentInfo.IsCompound,
                                      documentInfo.DosExtension,
                                      description,
                                      status,
                                      documentInfo.GlobalID,
                                      documentInfo.GlobalVersionID
                                     );
                    dod.DocumentType = documentInfo.NativeType;
                    BrowseDialogCache.FillCustomColumnsAttribute(documentInfo.Attributes, BrowseDialogCache.DmsCustomColumns, dod);
                    dod.Size = Math.Round((double)dod.Size / 1024);

                    return await GetDmsListViewBusiness().ToListViewModel(dod, customColumns, dmsName, volume, cancellationToken);
                }

            }
            catch (Exception Ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("RetrieveDms2File threw exception: ", Ex);
                }
            }

            return null;
        }

        public IList<SearchCondition> GetSearchConditions(List<DmsPropertyModel> searchProperties)
        {
            IList<SearchCondition> searchConditions = new List<SearchCondition>();
            try
            {
                foreach (DmsPropertyModel property in searchProperties)
                {
                    SearchPropertyControlContent searchPropertyModel = this.GetSearchPropertyContent(property);
                    if(searchPropertyModel.Attribute == string.Empty || searchPropertyModel.SearchTerm == string.Empty)
                    {
                        return null;
                    }

                    TypeCode valueType;
                    if(!Enum.TryParse(property.AttributeType, out valueType))
                    {
                        valueType = TypeCode.String;
                    }

                    searchConditions.Add(new SearchCondition
                    {
                        Logic = LogicOperatorParse(searchPropertyModel.Logic),
                        AttributeType = new VELTATIA.TRS.WCF.DMS.Domain.AttributeType
                        {
                            Name = searchPropertyModel.Attribute,
                            KnownName = searchPropertyModel.Attribute,
                            ValueType = valueType
                        },
                        ComparisonOperator = Parse(searchPropertyModel.Oper),
                        AttributeValue = searchPropertyModel.SearchTerm
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex);
            }

            return searchConditions;
        }

        public ComparisonOperator Parse(string comparisonOperator)
        {
            if (_operators.Contains(comparisonOperator, StringComparer.InvariantCultureIgnoreCase) == true)
            {
                return (ComparisonOperator)Enum.Parse(typeof(ComparisonOperator), comparisonOperator,true);
            }
            else if (_candidates.Keys.Contains(comparisonOperator, StringComparer.InvariantCultureIgnoreCase) == true)
            {
                return _candidates.First(x => string.Equals(x.Key, comparisonOperator, StringComparison.InvariantCultureIgnoreCase)).Value;
            }

            string errorMessage = $"Requested value '{comparisonOperator}' was not found.";
            if (Log.IsErrorEnabled)
            {
                Log.Error(errorMessage);
            }
            throw new ArgumentException(errorMessage);
        }
       
        public LogicOperator LogicOperatorParse(string logic)
        {
            LogicOperator logicOperator = LogicOperator.None;

            if (string.IsNullOrEmpty(logic))
            {
                return logicOperator;
            }
            try
            {
                logicOperator = (LogicOperator)Enum.Parse(typeof(LogicOperator), logic, true);

            }
            catch (Exception ex)
            {
                string errorMessage = $"Requested value '{logic}' was not found.";
                if (Log.IsErrorEnabled)
                {
                    Log.Error(errorMessage, ex);
                }

                logicOperator = LogicOperator.None;
            }
            return logicOperator;
        }

        public string GetQueryString(DmsVolume vol, string docType, bool allVersions, List<DmsPropertyModel> searchProperties, string returnPref)
        {
            try
            {
                string cur_file_att = string.Empty;

                if (allVersions == true)
                {
                    cur_file_att = "(all)";
                }

                using (IDmsMetaRepository dmsMetaRepo = GetDmsMetaRepository())
                {
                    var nativeDocTypes = dmsMetaRepo.VolumeGetNativeDocTypes(vol);
                    if (nativeDocTypes == null || !nativeDocTypes.Any(t => string.Equals(t, docType, StringComparison.OrdinalIgnoreCase)))
                    {
                        return string.Empty;
                    }
                }

                StringBuilder sbQueryBuilder = new StringBuilder();
                var QueryStringDocumentum = "select r_object_id, object_name, r_version_label, a_content_type, r_content_size, r_is_virtual_doc, r_modify_date, i_chronicle_id, r_link_cnt, i_folder_id, title, a_status, r_object_type from {0}{1} where ";
                sbQueryBuilder.AppendFormat(QueryStringDocumentum, docType, cur_file_att);
                if (searchProperties.Count > 1)
                {
                    sbQueryBuilder.Append('(', searchProperties.Count);
                }

                foreach (DmsPropertyModel property in searchProperties)
                {
                    SearchPropertyControlContent searchPropertyModel = this.GetSearchPropertyContent(property);
                    //Check if user made any mistake  
                    if (searchPropertyModel.Attribute == string.Empty || searchPropertyModel.SearchTerm == string.Empty)
                    {
                        throw new Exception();
                    }

                    var documentumSearchProperty = CreateDocumentumSearchProperty();
                    DocumentumAttributeDataType docType1;
                    if(!Enum.TryParse(property.AttributeType, out docType1))
                    {
                        return "";
                    }

                    documentumSearchProperty.CreateDocumentumSearchProperty(vol, searchPropertyModel.Logic,  searchPropertyModel.Attribute, searchPropertyModel.Oper, searchPropertyModel.SearchTerm, docType, docType1);

                    if (searchProperties.Count > 1)
                    {
                        sbQueryBuilder.AppendFormat("{0}) ", documentumSearchProperty.Query);
                    }
                    else
                    {
                        sbQueryBuilder.Append(documentumSearchProperty.Query);
                    }
                }

                if (returnPref == null || String.Equals(returnPref, "false", StringComparison.OrdinalIgnoreCase))
                {
                    sbQueryBuilder.Append(" order by r_version_label");
                }

                return sbQueryBuilder.ToString();
            }
            catch (Exception ex)
            {
                Log.Debug(ex);
                return string.Empty;
            }
        }

        public SearchPropertyControlContent GetSearchPropertyContent(DmsPropertyModel property)
        {
            try
            {
                SearchPropertyControlContent SearchProperty = new SearchPropertyControlContent();
                SearchProperty.CreateSearchPropertyContent(string.IsNullOrEmpty(property.IsAndOr)?string.Empty:property.IsAndOr, GetAttributeName(property.AttributeName), property.Operator, property.Value);

                return SearchProperty;
            }
            catch
            {
                SearchPropertyControlContent SearchProperty = new SearchPropertyControlContent();
                SearchProperty.CreateSearchPropertyContent(string.Empty, string.Empty, string.Empty, string.Empty);
                return SearchProperty;
            }
        }

        private string GetAttributeName(string propertyAttributeName)
        {
            string attributeName = propertyAttributeName;
            if (propertyAttributeName.IndexOf("(") > 0)
            {
                int iStartAtname = propertyAttributeName.IndexOf("(");
                int iEndAtname = propertyAttributeName.IndexOf(")");
                attributeName = propertyAttributeName.Substring(iStartAtname + 1, iEndAtname - iStartAtname - 1);
            }
            return attributeName;
        }

        public Task<List<string>> GetOperators(GetOperatorModel model)
        {
            List<string> lOperators;
            if (model.SearchType == SearchTypeEnum.Dql)
            {
                lOperators = LoadDocumentumOperators(model.AttributeType);
            }
            else if (model.SearchType == SearchTypeEnum.All_DMS)
            {
                lOperators = LoadListViewOperators(model.AttributeName);
            }
            else if (model.SearchType == SearchTypeEnum.Driver || model.SearchType == SearchTypeEnum.Both)
            {
                lOperators = LoadDmsSearchOperators(model.SearchType, model.AttributeType);
            }
            else
            {
                lOperators = LoadDefaultOperators();
            }

            return Task.FromResult(lOperators);
        }

        public List<string> LoadDefaultOperators()
        {
            return new List<string>(Enum.GetNames(typeof(TableMatchRuleType)));
        }

        public List<string> LoadDmsSearchOperators(SearchTypeEnum searchType, string attributeType)
        {
            string typeLikeOperator = "LIKE";
            var ops = new List<string>();
            try
            {
                if (attributeType != null)
                {
                    switch (Convert.ToInt32(attributeType))
                    {
                        case (int)TypeCode.Int16:
                        case (int)TypeCode.UInt16:
                        case (int)TypeCode.Int32:
                        case (int)TypeCode.UInt32:
                        case (int)TypeCode.UInt64:
                        case (int)TypeCode.Int64:
                        case (int)TypeCode.Single:
                        case (int)TypeCode.Double:
                        case (int)TypeCode.Decimal:
                        case (int)TypeCode.DateTime:
                            if(searchType == SearchTypeEnum.Both)
                            {
                                ops.Add(":");
                            }
                            ops.Add("=");
                            ops.Add("!=");
                            ops.Add(">");
                            ops.Add(">=");
                            ops.Add("<");
                            ops.Add("<=");
                            break;
                        case (int)TypeCode.String:
                            ops.Add(typeLikeOperator);
                            ops.Add("=");
                            break;
                        default:
                            ops.Add(typeLikeOperator);
                            break;
                    }
                }
                else
                {
                    ops.Add(typeLikeOperator);
                    ops.Add("=");
                }
            }
            catch (Exception)
            {
                ops.Add("=");
                ops.Add(typeLikeOperator);
            }

            return ops;
        }

        public List<string> LoadListViewOperators(string attribute)
        {
            List<string> ops = new List<string>();
            if (attribute.ToLower() == "size" || attribute.ToLower() == "date modified" || attribute.ToLower() == "state")
            {
                ops.AddRange(new[] { "<", ">", "<=", ">=", "<>", "=" });
            }
            else
            {
                ops.AddRange(new[] { "<", ">", "<=", ">=", "<>", "=", "LIKE" });
            }

            return ops;
        }

        public List<string> LoadDocumentumOperators(string attributeType)
        {
            List<string> ops = new List<string>();
            try
            {
                if (attributeType != null)
                {
                    switch ((DocumentumAttributeDataType)Convert.ToInt32(attributeType))
                    {
                        case DocumentumAttributeDataType.BOOLEAN:
                        case DocumentumAttributeDataType.ID:
                            ops.Add("=");
                            ops.Add("!=");
                            break;
                        case DocumentumAttributeDataType.INTEGER:
                        case DocumentumAttributeDataType.DOUBLE:
                            ops.Add("=");
                            ops.Add("!=");
                            ops.Add(">");
                            ops.Add(">=");
                            ops.Add("<");
                            ops.Add("<=");
                            break;
                        case DocumentumAttributeDataType.DATETIME:
                            ops.Add("=");
                            ops.Add("!=");
                            ops.Add(">");
                            ops.Add(">=");
                            ops.Add("<");
                            ops.Add("<=");
                            break;
                        default:
                            ops.Add("LIKE");
                            ops.Add("=");
                            break;
                    }
                }

                else
                {
                    ops.Add("LIKE");
                    ops.Add("EQUALS");
                }
            }
            catch (Exception ex)
            {

                Log.Error(ex);
                ops.Add("LIKE");
                ops.Add("EQUALS");
            }
            return ops;
        }

        private string InitializeQueryForSearch(List<ObjectIdModel> objectIdModels)
        {
            try
            {
                StringBuilder sbListOfObjId = new StringBuilder();

                int count = 0;

                foreach (ObjectIdModel objectIdModel in objectIdModels)
                {
                    count++;
                    var objectId = objectIdModel.ObjectId?.Replace("'", "''");
                    if (count == 1)
                    {
                        sbListOfObjId.Append(string.Format("r_object_id = '{0}' ", objectId));
                    }
                    else
                    {
                        sbListOfObjId.Append(string.Format("or r_object_id = '{0}' ", objectId));
                    }

                }

                return string.Format(DqlQuery2, sbListOfObjId.ToString());
            }
            catch (Exception ex)
            {
                Log.Error("InitializeQueryForSearch throw error: ", ex);
                return string.Empty;
            }
        }

        private DataTable RunQueryInAvailableVolumes(string query, DmsVolume testVol)
        {
            try
            {
                DocumentumQuery documentumQuery = CreateDocumentumQuery();
                using (LogTimerFactory.DMSTimer(Log, "RunQueryInAvailableVolumes"))
                {
                    using (var dmsMetaRepo = GetDmsMetaRepository())
                    {
                        DataTable dt = dmsMetaRepo.ExecuteQuery(testVol.DmsRepositoryName, testVol, query);
                        documentumQuery.RunQueryForCustomColumns(dt, testVol, query,BrowseDialogCache.DmsCustomColumns);
                        if (dt.Rows.Count > 0)
                        {
                            documentumQuery.Formats = documentumQuery.GetFormats(testVol);
                        }
                        return dt;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("RunQueryInAvailableVolumes threw exception: ", ex);
                }
            }

            return null;
        }

        private async Task<IEnumerable<DmsVolume>> GetVolumeAsync(string driverName)
        {
            using (var volumeBusiness = GetVolumeBusiness())
            {
                var volList = await volumeBusiness.GetVolumes(driverName);
                var disabledVolumes = (await volumeBusiness.GetDisabledVolumes()).ToList();
                return volList.Where(v => !disabledVolumes.Any(dv => dv.Volume == v.Name)).ToList();
            }
        }

        public async Task<DmsSearchObjectIdModel> SearchByObjectIdsAsync(DmsSearchObjectIdModel model, CancellationToken cancellationToken)
        {
            if (model.ObjectIds.Count <= 0)
            {
                Log.Info("SearchByObjectIdsAsync: No ObjectIds provided");
                return model;
            }

            if (string.IsNullOrEmpty(model.Dms))
            {
                Log.Error($"SearchByObjectIdsAsync: DMS name is required");
                SetStatusForLeftOverObjects(model.ObjectIds);
                return model;
            }

            var dmsName = model.Dms;

            // Initialize all objects to pending status
            foreach (var objectIdModel in model.ObjectIds)
            {
                objectIdModel.Status = 0; // 0 = pending
            }

            try
            {
                // Get volumes for the specified driver
                var volumes = await GetVolumeAsync(dmsName);
                volumes = volumes.Where(v => model.VolumeList.Any(item => item == v.Name));
                
                if (!volumes.Any())
                {
                    Log.Warn($"SearchByObjectIdsAsync: No valid volumes found for driver '{dmsName}'");
                    SetStatusForLeftOverObjects(model.ObjectIds);
                    return model;
                }

                var dmsListViewBusiness = GetDmsListViewBusiness();

                // Process each volume
                foreach (var volume in volumes)
                {
                    if (!volume.IsLoggedOn &&
                        !GetDmsManager.LoginProcedure(volume))
                    {
                        Log.Warn($"Failed to login to volume '{volume.Name}' for driver '{dmsName}'");
                        continue;
                    }

                    var customColumns = dmsListViewBusiness.GetCustomColumns(dmsName, volume.Name);
                    var files = new ArrayList();

                    // Handle different DMS types
                    switch (dmsName)
                    {
                        case "TortenexVault":
                            var smq = model.SearchProperties;

                            var displayMode = new Dictionary<DmsDisplayMode, DisplayMode>() {
                            { DmsDisplayMode.ShowCurrentVersion, DisplayMode.ShowCurrentVersion },
                            { DmsDisplayMode.ShowCurrentVersionAndRenditions, DisplayMode.ShowCurrentVersionAndRenditions },
                            { DmsDisplayMode.ShowAllVersionsAndRenditions, DisplayMode.ShowAllVersionsAndRenditions },
                            { DmsDisplayMode.ShowAllVersions, DisplayMode.ShowAllVersions },
                            { DmsDisplayMode.ShowCurrentPdfRendition, DisplayMode.ShowCurrentPdfRendition },
                            { DmsDisplayMode.ShowAllPdfVersions, DisplayMode.ShowAllPdfVersions },
                            { DmsDisplayMode.ShowAllDocumentTypes, DisplayMode.ShowCurrentVersionAndRenditions },
                            { DmsDisplayMode.ShowPDFOnly, DisplayMode.ShowCurrentPdfRendition }
                            }[smq.DisplayMode];

                            if (displayMode > Enum.GetValues(typeof(DisplayMode)).Cast<DisplayMode>().Max())
                                displayMode = DisplayMode.ShowAllVersionsAndRenditions;

                            var searchInfo = CreateDmsSearchInfo();

                            IList<SearchCondition> searchConditions = GetSearchConditions(smq.Properties);
                            if (searchConditions == null || searchConditions.Count == 0)
                            {
                                Log.Error($"Failed to build search conditions for {dmsName}");
                                return model;
                            }

                            searchInfo.InitializeDmsSearchInfo(volume, searchConditions, smq.DocumentTypeName, displayMode);

                            IList<DmsDocumentInfo> searchResult;
                            using (LogTimerFactory.DMSTimer(Log, "Search"))
                            {
                                using (var dmsMetaRepo = GetDmsMetaRepository())
                                {
                                    searchResult = dmsMetaRepo.VolumeSearch(volume, searchInfo.DocumentType, searchInfo.SearchConditions, searchInfo.DisplayMode);
                                }
                            }

                            var filesList = new ArrayList();
                            foreach (var documentInfo in searchResult)
                            {
                                var dmsItem = await RetrieveDms2File(documentInfo, volume, searchInfo.DocumentType, customColumns, dmsName, cancellationToken);
                                if (dmsItem != null)
                                {
                                    UpdateStatusOfObjects(Convert.ToString(documentInfo.ObjectID), model.ObjectIds);
                                    filesList.Add(dmsItem);
                                }
                            }
                            model.Items.AddRange(filesList);

                            break;     
                            
                        case "Documentum":
                            var query = InitializeQueryForSearch(model.ObjectIds);
                            var dt = RunQueryInAvailableVolumes(query, volume);
                            if (dt != null)
                                {
                                    foreach (DataRow row in dt.Rows)
                                    {
                                        if (dmsName != string.Empty)
                                        {
                                            var objId = row["r_object_id"].ToString();
                                            UpdateStatusOfObjects(objId, model.ObjectIds);
                                            files = await RetrieveFilteredDocumentumFiles(volume, row, DisplayMode.ShowCurrentVersion, dmsName, customColumns, cancellationToken);
                                            model.Items.AddRange(files);
                                        }
                                    }
                                }
                            break;
                    }
                }

                // After processing all volumes and drivers, set pending objects to not found
                SetStatusForLeftOverObjects(model.ObjectIds);
            }
            catch (Exception ex)
            {
                Log.Error("SearchByObjectIdsAsync throw error: ", ex);
                SetStatusForLeftOverObjects(model.ObjectIds);
            }

            return await Task.FromResult(model);
        }

        private void UpdateStatusOfObjects(string objectId, List<ObjectIdModel> objectIdModels)
        {
            try
            {
                foreach (var objectIdModel in objectIdModels)
                {
                    if (objectIdModel.ObjectId == objectId)
                    {
                        // 0 = pending, 1 = found, 2 = not found
                        objectIdModel.Status = 1;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"UpdateStatusOfObjects throw error: ", ex);
            }
        }

        private void SetStatusForLeftOverObjects(List<ObjectIdModel> objectIds)
        {
            try
            {
                foreach (var objectIdModel in objectIds)
                {
                    if (objectIdModel.Status == 0) // Still pending
                    {
                        objectIdModel.Status = 2; // not found
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"SetStatusForLeftOverObjects throw error: ", ex);
            }
        }

        public void Dispose()
        {
            GetVolumeBusiness = null;
            GetDocumentQuery = null;
            CreateDocumentumSearchProperty = null;
            CreateDmsSearchInfo = null;
            CreateDocumentumQuery = null;
            CreateDmsObjectDescriptor = null;
            GetBrowseDialogCache = null;
            DmsConfigService = null;
            GetDmsListViewBusiness = null;
            GetBrowseDialogUtilities = null;
        }
    }
}
#endregion
