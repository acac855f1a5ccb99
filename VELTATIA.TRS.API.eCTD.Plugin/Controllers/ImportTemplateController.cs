using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class ImportTemplateController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Func<ImportTemplate> _importTemplateLogic;
        protected AppSetting _appSetting;

        protected Func<IServiceHelper> GetServiceHelper { get; set; }

        protected Func<ICacheFactory> GetCacheFactory { get; }


        public ImportTemplateController(IHttpContextAccessor httpContextAccessor, AppSetting appSetting, ICacheFactory cacheFactory) : base(httpContextAccessor)
        {
            _importTemplateLogic = () => PluginPackage.PluginContainer.Resolve<ImportTemplate>();
            _appSetting = appSetting;
            GetServiceHelper = () => PluginPackage.PluginContainer.Resolve<IServiceHelper>();
            GetCacheFactory = () =>  cacheFactory ;
        }

        [HttpPost("templates")]
        public async Task<IActionResult> GetImportTemplateModels([FromBody] List<string> files)
        {
            try
            {
                ApiResult result = null;
                using (ImportTemplate importTemplateLogic = _importTemplateLogic())
                {
                    result = await importTemplateLogic.GetTemplatesListAsync(files);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetImportTemplateModels throw error: ", ex);
                return StatusCode(500);
            }
        }

        [HttpPut("ectd-template-schema-time-stamp")]
        public async Task<IActionResult> UpdateEctdTemplateSchemaTimeStamp()
        {
            try
            {
                GetServiceHelper().TemplateManager.UpdateEctdTemplateSchemaTimeStamp();
                await Task.CompletedTask;
                return Ok(true);
            }
            catch (Exception ex)
            {
                Log.Error("UpdateEctdTemplateSchemaTimeStamp throw error: ", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("update-check-box")]
        public IActionResult EnableTempalteUpdateCheckBox()
        {
            try
            {
                bool boolFlag = new ConvertHelper().ToBoolean(_appSetting["EnableTemplateDataUpdate"]);
                return Ok(boolFlag);
            }
            catch (Exception ex)
            {
                Log.Error("EnableTempalteUpdateCheckBox throw error: ", ex);
                return StatusCode(500);
            }
        }

        [HttpPost("{isUpdate}")]
        public async Task<IActionResult> ImportTemplate([FromBody] List<ImportTemplateModel> templates, bool isUpdate)
        {
            try
            {
                ApiResult result;
                Dictionary<string, string> messageModel = new Dictionary<string, string>();
                // Get the Error Message
                messageModel.Add("Error.Import.Template", EctdLocalizer["Error.Import.Template"].Value);
                using (ImportTemplate importTemplateLogic = _importTemplateLogic())
                {
                    result = await importTemplateLogic.ImportTemplatesAsync(templates, isUpdate, messageModel);
                    if (result.Success == true)
                    {
                        // Clear the cache after import success
                        GetCacheFactory().ClearAll();
                    }
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("ImportTemplate throw error: ", ex);
                return StatusCode(500);
            }
        }
    }
}
