using VELTATIA.TRS.API.Core.Attributes;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/dms/[controller]")]
    public class FolderController: DmsBaseController
    {
        private readonly Lazy<FolderBusiness> _folderBusiness;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static string sortByDMSconfig = GetStringConfig("DocumentBrowserSortByDMS", "true");
        private const string ReadingConfigErrorMessage = "Reading configuration ({0}) failed. Default ({1}) used.";

        private bool sortByDMS;
        private static string ContentPlanName = GetStringConfig("ContentPlanFolderName", "[ContentPlan]"); 
        private static string TortenexProductName = GetStringConfig("TortenexProductName", "[ProductFamily]"); 
        private static string TortenexArchiveName = GetStringConfig("TortenexArchiveName", "[Archive]"); 
        public FolderController(IHttpContextAccessor httpContextAccessor,
            Func<IDmsMetaRepository> dmsMetaRepositoryFunc, Func<FolderBusiness> folderServiceFactory) : base(httpContextAccessor, dmsMetaRepositoryFunc)
        {
            _folderBusiness = new Lazy<FolderBusiness>(folderServiceFactory);
        }

        [HttpGet("childfolders")]
        public async Task<IActionResult> GetChildFolders([FromQuery] string fullPath, [FromQuery] string? nativeObjectID)
        {
            var folderService = _folderBusiness.Value;
            List<DmsFolderModel> returnModel = new List<DmsFolderModel>();
            using (LogTimerFactory.DMSTimer(Log, "GetChildFolders - [" + fullPath +"]/folders"))
            {
                IEnumerable<DmsFolder> folders = null;
                try
                {

                    folders = await folderService.GetChildFolders(fullPath, nativeObjectID);
                    if (folders.Count() == 0)
                    {
                        return Ok(returnModel);
                    }
                    sortByDMS = (new ConvertHelper()).ToBoolean(sortByDMSconfig);
                    if (sortByDMS && folderService.IsTortenexVault(folders.FirstOrDefault().DmsRepositoryName))
                    {
                        returnModel = folders.Cast<DmsFolder>().OrderBy(x => x.Order).Select(folderService.ToDmsFolderModel).ToList();
                    }
                    else
                    {
                        returnModel = folders.Cast<DmsFolder>().Select(folderService.ToDmsFolderModel).OrderBy(t => t.Name ?? string.Empty).ToList();
                    }
                    return Ok(returnModel);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
                finally
                {
                    folderService = null;
                    returnModel = null;
                    folders = null;
                }
            }
           
        }
        
        [HttpGet]
        public async Task<IActionResult> GetFolder([FromQuery] string fullPath)
        {
            var folderService = _folderBusiness.Value;
            using (LogTimerFactory.DMSTimer(Log,"GetFolder - [" + fullPath +"]"))
            {
                try
                {
                    var folder = await folderService.GetFolder(fullPath, false);
                    var returnModel = folderService.ToDmsFolderModel(folder);
                    return Ok(returnModel);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
                finally
                {
                    folderService = null;
                }
            }
        }

        [HttpGet("fullPath")]
        public async Task<IActionResult> GetDmsFolderFromFullPath([FromQuery] string fullPath)
        {
            var folderService = _folderBusiness.Value;
            using (LogTimerFactory.DMSTimer(Log,"GetFolder - [" + fullPath + "]"))
            {
                try
                {
                    var folder = await folderService.GetFolder(fullPath, false);
                    if (folder == null)
                    {
                        return Ok(null);
                    }
                    var returnModel = folderService.ToDmsFolderModel(folder);
                    return Ok(returnModel);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
                finally
                {
                    folderService = null;
                }
            }
        }

        [HttpGet("root")]
        public async Task<IActionResult> GetRootFolder([FromQuery] string driver, [FromQuery] string volume)
        {
            var folderService = _folderBusiness.Value;
            using (LogTimerFactory.DMSTimer(Log, nameof(GetRootFolder) + " - [" + driver + "] [" + volume + "]"))
            {
                try
                {
                    var folder = await folderService.GetRootFolder(driver, volume);
                    var returnModel = folderService.ToDmsFolderModel(folder);
                    return Ok(returnModel);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
                finally
                {
                    folderService = null;
                }
            }
        }

        [HttpGet("volume")]
        public async Task<IActionResult> GetVolumeFolders([FromQuery] string driver, [FromQuery] string volume, [FromQuery] bool isShowPlaceHolder = true)
        {
            Dictionary<string, List<string>> placeholderDictionary =
                new Dictionary<string, List<string>>
                {
                    {
                        "TortenexVault", new List<string>
                        {
                            ContentPlanName, TortenexProductName, TortenexArchiveName
                        }
                    }

                };

            using (LogTimerFactory.DMSTimer(Log, nameof(GetRootFolder) + " - [" + driver + "] [" + volume + "]"))
            {
                var folderService = _folderBusiness.Value;
                List<DmsFolderModel> returnModel = new List<DmsFolderModel>();
                IEnumerable<DmsFolder> folders = null;
                try
                {
                    folders = await folderService.GetFolders(driver, volume);
                    if (folders.Count() == 0)
                    {
                        return Ok(returnModel);
                    }

                    if (!isShowPlaceHolder && placeholderDictionary.TryGetValue(driver, out var placeholders))
                    {
                        if (placeholders?.Count > 0)
                        {
                            folders = folders.Where(folder => !placeholders.Contains(folder.Name));
                        }
                    }

                    returnModel = folders.Cast<DmsFolder>().Select(folderService.ToDmsFolderModel).OrderBy(t => t.Name ?? string.Empty).ToList();
                    return Ok(returnModel);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
                finally
                {
                    folderService = null;
                    returnModel = null;
                    folders = null;
                }
            }
        }
        [HttpGet("volume/trashfolders")]
        public async Task<IActionResult> GetTrashFolders([FromQuery] string fullPath)
        {
            using (LogTimerFactory.DMSTimer(Log, "GetTrashFolders - [" + fullPath + "]"))
            {
                var folderService = _folderBusiness.Value;
                List<DmsFolderModel> returnModel = new List<DmsFolderModel>();
                IEnumerable<DmsObject> folders = null;

                try
                {
                    folders = await folderService.GetTrashFolders(fullPath);
                    if (folders.Count() == 0)
                    {
                        return Ok(returnModel);
                    }
                   
                    returnModel = folders.Cast<DmsFolder>().Select(folderService.ToDmsFolderModel).OrderBy(t => t.Name ?? string.Empty).ToList();
                    return Ok(returnModel);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
                finally
                {
                    folderService = null;
                    returnModel = null;
                    folders = null;
                }
            }
        }
        [HttpPost]
        public async Task<IActionResult> CreateFolder([FromBody] NewFolderRequestModel model)
        {
            var folderService = _folderBusiness.Value;
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            using (LogTimerFactory.DMSTimer(Log, "CreateFolder - [" + model.NewFolderPath +"]"))
            {
                try
                {
                    var folder = await folderService.CreateFolder(model.Driver, model.Volume, model.ParentObjectId, model.NewFolderPath);
                    var returnModel = folderService.ToDmsFolderModel(folder);
                    return Ok(returnModel);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
                finally
                {
                    folderService = null;
                }
            }
        }
        [HttpPost]
        [Route("createfolders")]
        public async Task<IActionResult> CreateFolders([FromBody] NewFoldersRequestModel model)
        {
            var folderService = _folderBusiness.Value;
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            using (LogTimerFactory.DMSTimer(Log, "CreateFolders" + " - [" + model.NewFolderPaths.Count + "]"))
            {
                try
                {
                    var folders = await folderService.CreateFolders(model.Driver, model.Volume, model.NewFolderPaths);
                    var returnModels = new List<DmsFolderModel>();
                    foreach (var folder in folders)
                    {
                        var returnModel = folderService.ToDmsFolderModel(folder);
                        returnModels.Add(returnModel);
                    }
                    return Ok(returnModels);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
                finally
                {
                    folderService = null;
                }
            }
        }
        [HttpPost("rename")]
        public async Task<IActionResult> RenameFolder([FromBody] NewFolderRequestModel model)
        {
            var folderService = _folderBusiness.Value;
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            using (LogTimerFactory.DMSTimer(Log, "RenameFolder - [" + model.NewFolderPath + "]"))
            {
                try
                {
                    var folder = await folderService.FolderRename(model.Driver, model.Volume, model.ParentObjectId, model.NewFolderPath);
                    var returnModel = folderService.ToDmsFolderModel(folder);
                    return Ok(returnModel);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
                finally
                {
                    folderService = null;
                }
            }
        }

        [HttpGet("checkfilesystemexist")]
        public async Task<IActionResult> CheckFileSystemExist([FromQuery]string fullPath)
        {
            using (LogTimerFactory.DMSTimer(Log, "CheckFileSystemExist - [" + fullPath + "]"))
            {
                var folderService = _folderBusiness.Value; 
                try
                {
                    var folder = await folderService.GetFolder(fullPath, false);
                    var result = folder != null;
                    return Ok(result);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    return Ok(false);
                }

                
            }
        }

        #region LoginProcedure      
        [HttpGet("checkLoginProcedure")]
        public async Task<IActionResult> CheckLoginProcedure([FromQuery]string driverName, [FromQuery]string volumeName)
        {
            using (LogTimerFactory.DMSTimer(Log, "CheckLoginProcedure" + " - [" + driverName + "] [" + volumeName + "]"))
            {
                var folderService = _folderBusiness.Value;
                try
                {
                    var result = await folderService.CheckLoginProcedure(driverName, volumeName);
                    return Ok(result);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
                finally
                {
                    folderService = null;
                }
            }
        }
      
        [HttpPost("logOnDMS")]
        public async Task<IActionResult> LogOnDMS([FromBody] LogOnProcedureModel model)
        {
            var folderService = _folderBusiness.Value;
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            using (LogTimerFactory.DMSTimer(Log, "LogOnDMS - [" + model.Driver + "]"))
            {
                try
                {
                    var result = await folderService.LogOnDMS(model.Driver, model.Volume, model.UserID, model.Password, model.ApplyMapping);
                    return Ok(result);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
                finally
                {
                    folderService = null;
                }
            }
        }       
        [HttpPost("logOffDMS")]
        public async Task<IActionResult> LogOffDMS([FromBody] LogOnProcedureModel model)
        {
            var folderService = _folderBusiness.Value;
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            using (LogTimerFactory.DMSTimer(Log, "LogOffDMS - [" + model.Driver + "]"))
            {
                try
                {
                    var result = await folderService.LogOffDMS(model.Driver, model.Volume);
                    return Ok(result);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
                finally
                {
                    folderService = null;
                }
            }
        }
        [HttpGet("isCachedCredential")]
        public async Task<IActionResult> IsCachedCredential([FromQuery] string driverName, [FromQuery] string volumeName)
        {
            var folderService = _folderBusiness.Value;
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            using (LogTimerFactory.DMSTimer(Log, "IsCachedCredential - [" + driverName + "]"))
            {
                try
                {
                    var result = await folderService.GetIsCachedCredential(driverName, volumeName);
                    return Ok(result);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
                finally
                {
                    folderService = null;
                }
            }
        }

        #endregion
        #region Utility

        public static string GetConfig(string key)
        {
            string result = ConfigurationManager.AppSettings[key];
            if (String.IsNullOrEmpty(result))
            {
                result = string.Empty;
            }
            return result;
        }

        public static string GetStringConfig(string key, string defaultValue)
        {
            var value = GetConfig(key);
            if (value == string.Empty)
            {
                value = defaultValue;
                Log.Debug(string.Format(ReadingConfigErrorMessage, key, defaultValue));
            }
            return value;
        }
        #endregion 
    }
}
