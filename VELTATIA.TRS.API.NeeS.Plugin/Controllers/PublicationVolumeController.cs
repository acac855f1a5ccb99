/*
 * Exposes one endpoint that starts a new volume for a publication, resolving
 * PublicationVolumeLogic from the plugin container on each call. A request passes three gates in
 * order: cancellation, model validation, then the logic call. Each failure has its own response:
 * 200 with false, 400 with the model state, or 500.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using log4net;
using ViewMode = VELTATIA.TRS.Pub.Framework.Interface.Enums.ViewMode;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [Route("api/nees/[controller]")]
    public class PublicationVolumeController : NeeSBaseController
    {
        private Func<PublicationVolumeLogic> _publicationVolumeFunc;

        public PublicationVolumeController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _publicationVolumeFunc = () => { return PluginPackage.PluginContainer.Resolve<PublicationVolumeLogic>(); };
        }

        [HttpPost]
        [Route("{pubId}/{isUserCreated}/start-new-volume")]
        public async Task<IActionResult> StartNewVolume(long pubId,
            bool isUserCreated,
            [FromBody] RequestPublicationVolumeModel<PublicationNodeModel> requestModel,
            CancellationToken cancellationToken)
        {
            var startedVolume = false;

            // A request that is already cancelled answers 200 with false, the same body as a
            // volume that was not started, instead of an error status.
            if (cancellationToken.IsCancellationRequested)
            {
                return Ok(false);
            }

            if (!ModelState.IsValid)
            {
                // Errors from model binding are logged through the base controller's helper before
                // the model state is returned as 400.
                await LogErrorModelState("StartNewVolume", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                // pubId and isUserCreated come from the path, while Data and CurrentView come from
                // the JSON body.
                startedVolume = await _publicationVolumeFunc().StartNewVolume(pubId, requestModel.Data, isUserCreated, requestModel.CurrentView, cancellationToken);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, not the stack trace.
                Log.Error($"StartNewVolume error: {ex.Message}");
                return StatusCode(500);
            }

            return Ok(startedVolume);
        }

        static private readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override void Dispose()
        {
            // Clears the factory delegate before the base controller disposes its own state.
            _publicationVolumeFunc = null;

            base.Dispose();
        }
    }
}
