/*
 * Exposes three admin HTTP endpoints for DMS settings: updating or removing an entry, adding a
 * file-system server, and looking up a Documentum Webtop URL by name. Each action gets a
 * DmsManagement object through a factory that resolves it from the plugin container, awaits one
 * business call and returns the result with status 200. Any exception thrown inside the try block
 * is logged and becomes a bare 500 with no body.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class AdminDmsManagementController : AdminBaseController
    {
        /// <summary>
        /// The logger is keyed on the declaring type, which is this controller, so entries from all
        /// three actions share one logger name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private Func<DmsManagement> _dmsManagementsFunc;
        public AdminDmsManagementController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // The factory defers resolution until an action runs. What each call returns depends
            // on how DmsManagement is registered in the container.
            _dmsManagementsFunc = () => PluginPackage.PluginContainer.Resolve<DmsManagement>();
        }

        [HttpPut]
        [Route("DmsManagement")]
        public async Task<IActionResult> DmsManagement([FromBody] DmsManagementModel value)
        {
            // Resolution happens before the try block, so a container failure here is not caught
            // by the handler below and does not produce the logged 500.
            var dmsManagementsBusiness = _dmsManagementsFunc();
            try
            {
                //true: success
                bool updateResult = await dmsManagementsBusiness.UpdateOrRemoveDmsManagement(value);
                // A false result is still sent with status 200. Callers must read the boolean body
                // to learn whether the update or removal took effect.
                return Ok(updateResult);
            }
            catch (Exception ex)
            {
                Log.Error("DmsManagement throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetWebtopUrlDocumentum/{valueName}")]
        public async Task<IActionResult> GetWebtopUrlDocumentum(string valueName)
        {
            var dmsManagementsBusiness = _dmsManagementsFunc();
            try
            {
                string value_url = string.Empty;
                value_url = await dmsManagementsBusiness.GetWebTopDocumentum(valueName);

                // The URL is wrapped in an anonymous object, so the JSON body has the form
                // {"content": "..."} rather than a bare string.
                return Ok(new { content = value_url });
            }
            catch (Exception ex)
            {
                Log.Error("GetWebtopUrlDocumentum throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("addFsServer")]
        public async Task<IActionResult> AddFsServer([FromBody] DmsManagementModel value)
        {
            var dmsManagementsBusiness = _dmsManagementsFunc();
            try
            {
                // As with the update action, the boolean from the business layer is returned as-is
                // with status 200.
                bool result = await dmsManagementsBusiness.AddNewFsServer(value);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("AddFsServer throws exception", ex);
                return StatusCode(500);
            }
        }

        public override void Dispose()
        {
            // The factory reference is cleared before the base class disposes. Invoking it on a
            // disposed controller would throw a NullReferenceException.
            this._dmsManagementsFunc = null;
            base.Dispose();
        }
    }
}
