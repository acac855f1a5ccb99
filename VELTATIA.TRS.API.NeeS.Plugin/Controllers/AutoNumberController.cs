/*
 * Applies, loads and saves auto-numbering templates for a publication by delegating to an
 * AutoNumberLogic that a factory resolves from the plugin container for each call. Results are
 * returned with 200, and any exception is logged and turned into a bare 500 with no body or error
 * detail.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using log4net;
using System.Reflection;
using Unity;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Threading;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [Route("api/nees/[controller]")]
    public class AutoNumberController:NeeSBaseController
    {
        private Func<AutoNumberLogic> _autoNumberFunc;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public AutoNumberController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // Resolution is deferred to each action, so a container failure surfaces inside the
            // action's try block as a 500.
            _autoNumberFunc = () => PluginPackage.PluginContainer.Resolve<AutoNumberLogic>();
        }

        /// <summary>
        /// The save route flag is passed through to the logic together with the template and pubId,
        /// which lets the same endpoint run with or without persisting.
        /// </summary>
        [HttpPut]
        [Route("apply-numbering/{pubId}/{save}")]
        public async Task<IActionResult> ApplyNumbering(long pubId, bool save, [FromBody]NeeSAutonumberTemplateModel autonumberTemplateModel, CancellationToken cancellationToken)
        {
            try
            {
                var result = await _autoNumberFunc().ApplyNumbering(autonumberTemplateModel, pubId, save, cancellationToken);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("ApplyNumbering throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPatch]
        [Route("LoadAutonumberTemplate")]
        public async Task<IActionResult> LoadAutonumberTemplate([FromBody]AutoNumberLoadModel autoNumberLoadModel)
        {
            try
            {
                // Only IxntPath from the body is used; the other fields of AutoNumberLoadModel are
                // ignored here.
                var result = await _autoNumberFunc().LoadAutoNumberTemplate(autoNumberLoadModel.IxntPath);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("LoadAutonumberTemplate throws exception", ex);
                return StatusCode(500);
            }
        }
        [HttpPost]
        [Route("SaveAutoNumberTemplate")]
        public async Task<IActionResult> SaveAutoNumberTemplate([FromBody]AutoNumberLoadModel autoNumberLoadModel)
        {
            try
            {
                var path = autoNumberLoadModel.IxntPath;
                // ToArray throws if NeeSAutonumberLevelModels is null, and that exception becomes
                // a 500.
                var result = await _autoNumberFunc().SaveAutoNumberTemplate(autoNumberLoadModel.NeeSAutonumberLevelModels.ToArray(), autoNumberLoadModel.Application, autoNumberLoadModel.TypeApplications, path);
                return Ok(result);
            }
            catch (Exception ex)
            {
                // This logs the same text as LoadAutonumberTemplate, so a failed save appears in
                // the log under the load name.
                Log.Error("LoadAutonumberTemplate throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}
