/*
 * Exposes an HTTP POST endpoint that prepares a document for opening by handing the request to a
 * business object from the plugin container. A new business object is resolved and disposed for
 * each request, and the call is timed and logged.
 */
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.API.VLM.Plugin.Business;
using VELTATIA.TRS.API.VLM.Plugin.Models;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Unity;

namespace VELTATIA.TRS.API.VLM.Plugin.Controllers
{
    [Route("api/vlm/[controller]")]
    public class VlmInitializationController : VlmBaseController
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set in the constructor to resolve a new instance from the plugin container on every
        /// call; as a public settable property it can be replaced, for example with a stub.
        /// </summary>
        public Func<VlmInitializationBusiness> _vlmInitializationFunc { get; set; }

        public VlmInitializationController(IHttpContextAccessor httpContextAccessor, IConfiguration configuration) : base(httpContextAccessor, configuration)
        {
            _vlmInitializationFunc = () => PluginPackage.PluginContainer.Resolve<VlmInitializationBusiness>();
        }

        [HttpPost]
        public void Post([FromBody] string value)
        {

        }

        [HttpPost]
        [Route("preOpenDocument")]
        public async Task<IActionResult> PreOpenDocument([FromBody] DmsInfo requestModel)
        {
            // Invalid bodies are logged and answered with 400 and the model-state errors before
            // any business object is created.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("PreOpenDocument", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                using (LogTimerFactory.WebServiceTimer(Log, "PreOpenDocument"))
                {
                    // Disposal runs once the awaited call completes, also when it throws.
                    using (var vlmInitBusiness = _vlmInitializationFunc())
                    {
                        var result = await vlmInitBusiness.PreOpenDocument(requestModel);

                        return Ok(result);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("PreOpenDocument throw exception", ex);
                // Any failure, including one from the business layer, becomes a bare 500.
                return StatusCode(500);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
