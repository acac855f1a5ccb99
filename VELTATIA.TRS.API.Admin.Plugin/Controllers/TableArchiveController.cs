/*
 * Serves an admin POST endpoint, api/admin/TableArchive/archive, that passes the request model to
 * TableArchiveLogic. It echoes that same model back with ResultMessage set to the logic's
 * response. The logic object comes from the plugin container through a factory delegate that
 * Dispose clears. Failures inside the archive call are logged and mapped to a bare 500.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class TableArchiveController : AdminBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        private Func<TableArchiveLogic> _tableArchiveLogicFunc;

        public TableArchiveController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _tableArchiveLogicFunc = () => PluginPackage.PluginContainer.Resolve<TableArchiveLogic>();
        }


        [HttpPost("archive")]
        public async Task<IActionResult> TableArchive([FromBody] TableArchiveModel data)
        {
            // This is resolved before the try, so a container resolution failure is not caught
            // here and is not turned into 500 by this method.
            var tableArchiveLogic = _tableArchiveLogicFunc.Invoke();
            try
            {
                var response = await tableArchiveLogic.TableArchive(data);

                // The incoming model is changed in place and returned, so the response holds the
                // caller's fields plus the result message.
                data.ResultMessage = response;

                return Ok(data);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(TableArchive)} throws exception", ex);
                return StatusCode(500);
            }
        }



        public override void Dispose()
        {
            _tableArchiveLogicFunc = null;
            base.Dispose();
        }
    }
}
