/*
 * Exposes a POST endpoint that creates a placeholder leaf: it checks the posted parameters, hands
 * six of their fields to a logic object resolved from the plugin container, and returns that
 * object's result as 200 OK. Invalid input yields 400 with the model state, and any exception
 * during resolution or creation yields a bare 500.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class PlaceholderLeafController : EctdBaseController
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Invoking this factory resolves the logic object from the plugin container at that
        /// moment, so resolution happens per request rather than in the constructor.
        /// </summary>
        Func<PlaceholderLeafLogic> _placholderLeafFunc;
        public PlaceholderLeafController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _placholderLeafFunc = () =>
            {
                return PluginPackage.PluginContainer.Resolve<PlaceholderLeafLogic>();
            };
        }

        [HttpPost]
        public async Task<IActionResult> CreatePlaceholderLeaf([FromBody] PlaceholderLeafModel placholderLeafParams)
        {
            // A zero or negative application id is rejected before the general model-state check,
            // with a localized message stored under the key applicationKey.
            if (placholderLeafParams.applicationId <= 0)
            {
                Log.Debug("Application Key is invalid!");
                ModelState.AddModelError("applicationKey", EctdLocalizer["ModelState.ApplicationKey.Invalid"].Value);
                return BadRequest(ModelState);
            }
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("CreatePlaceholderLeaf", Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                string title = placholderLeafParams.title;
                string folderPath = placholderLeafParams.folderPath;
                string fileName = placholderLeafParams.fileName;
                long applicationId = placholderLeafParams.applicationId;
                long submissionId = placholderLeafParams.submissionId;
                long leafId = placholderLeafParams.leafId;

                PlaceholderLeafResult placholderLeafResult = await _placholderLeafFunc().CreatePlaceholderLeaf(title, folderPath, fileName, applicationId, submissionId, leafId);

                return Ok(placholderLeafResult);
            }
            catch (Exception ex)
            {
                // Exceptions are only logged here; the client receives a 500 with no body.
                Log.Fatal("CreatePlaceholderLeaf throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}
