/*
 * Exposes HTTP endpoints under api/nees/PublicationTemplate for listing, opening, name-checking,
 * creating, renaming and deleting publication templates. Each action gets its logic objects from
 * PluginPackage.PluginContainer through the stored factory delegates. It then asks the command
 * registered as PubTemplateManagerCommandService whether the caller holds the privilege, and only
 * after that calls TemplateLogic, PublicationLogic or PublicationBrowserLogic. Exceptions from the
 * logic calls are logged and become a bare status 500, so clients never see exception details.
 * Creation is the only action that chains two logic calls: it creates the publication and then may
 * add a first outline node.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.NeeS.Plugin.Business.Commands;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Pub.Framework.Logic;
using PublicationBrowserLogic = VELTATIA.TRS.API.NeeS.Plugin.Business.PublicationBrowserLogic;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using ViewMode = VELTATIA.TRS.Pub.Framework.Interface.Enums.ViewMode;
using Unity;
using log4net;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [Route("api/nees/[controller]")]
    public class PublicationTemplateController : NeeSBaseController
    {
        /// <summary>
        /// These are factories rather than instances, so each call resolves from the plugin
        /// container at that moment; the constructor only stores the lambdas and takes nothing from
        /// the container.
        /// </summary>
        private Func<TemplateLogic> _templateFunc;
        private Func<PublicationLogic> _publicationFunc;
        private Func<PublicationBrowserLogic> _publicationBrowserLogicFunc;

        /// <summary>
        /// The httpContextAccessor is handed straight to the base controller; this constructor only
        /// sets up the three resolver delegates.
        /// </summary>
        public PublicationTemplateController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _templateFunc = () => { return PluginPackage.PluginContainer.Resolve<TemplateLogic>(); };
            _publicationFunc = () => { return PluginPackage.PluginContainer.Resolve<PublicationLogic>(); };
            _publicationBrowserLogicFunc = () => { return PluginPackage.PluginContainer.Resolve<PublicationBrowserLogic>(); };
        }

        [HttpGet]
        [Route("GetPubTemplates")]
        public async Task<IActionResult> GetPubTemplates(CancellationToken cancellationToken)
        {
            var _templateLogic = _templateFunc();

            // The command is resolved by name and cast to PubTemplateManagerCommandService to
            // reach HasPrivilege; a false result ends the request with 401 before any logic method
            // runs.
            if (!await ((PubTemplateManagerCommandService)PluginPackage.PluginContainer.Resolve<ICommand>("PubTemplateManagerCommandService")).HasPrivilege())
            {
                return Unauthorized(null);
            }

            try
            {
                // The request's cancellation token is passed on, so an aborted request can stop
                // the template query.
                var itemModels = await _templateLogic.GetPubTemplates(cancellationToken);
                return Ok(itemModels);
            }
            catch (Exception ex)
            {
                // The exception goes to the log with its stack trace, while the client gets only
                // status 500 with no body.
                Log.Error("GetPubTemplates throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("OpenPubTemplate/{pubId}")]
        public async Task<IActionResult> OpenPubTemplate(long pubId, CancellationToken cancellationToken)
        {
            var _templateLogic = _templateFunc();
            var publicationBrowserLogicFunc = _publicationBrowserLogicFunc();

            if (!await ((PubTemplateManagerCommandService)PluginPackage.PluginContainer.Resolve<ICommand>("PubTemplateManagerCommandService")).HasPrivilege())
            {
                return Unauthorized();
            }

            try
            {
                var ret = await publicationBrowserLogicFunc.OpenPubTemplate(pubId, ViewMode.Admin, cancellationToken);
                // A non-null ErrorMsg means the logic reported a failure without throwing; the
                // message is sent back as 400, otherwise the whole result object is returned with
                // 200.
                if (ret.ErrorMsg != null)
                {
                    return BadRequest(ret.ErrorMsg);
                }
                return Ok(ret);
            }
            catch (Exception ex)
            {
                Log.Error("OpenPubTemplate throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("CheckTemplateNameDuplication/{templateName}")]
        public async Task<IActionResult> CheckTemplateNameDuplication(string templateName, CancellationToken cancellationToken)
        {
            var _templateLogic = _templateFunc();

            if (!await ((PubTemplateManagerCommandService)PluginPackage.PluginContainer.Resolve<ICommand>("PubTemplateManagerCommandService")).HasPrivilege())
            {
                return Unauthorized();
            }

            try
            {
                // Whatever the duplication check returns is passed back as is with 200; this
                // action does not itself decide what counts as a duplicate.
                var itemModels = await _templateLogic.CheckTemplateNameDuplication(templateName, cancellationToken);
                return Ok(itemModels);
            }
            catch (Exception ex)
            {
                Log.Error("CheckTemplateNameDuplication throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("CreatePubTemplate")]
        public async Task<IActionResult> CreatePubTemplate([FromBody] PublicationModel newPubTemplate,
            CancellationToken cancellationToken)
        {
            // A template is created through PublicationLogic.CreatePublication from the posted
            // PublicationModel, not through TemplateLogic.
            var publicationLogic = _publicationFunc();

            if (!await ((PubTemplateManagerCommandService)PluginPackage.PluginContainer.Resolve<ICommand>("PubTemplateManagerCommandService")).HasPrivilege())
            {
                return Unauthorized();
            }

            try
            {
                var result = await publicationLogic.CreatePublication(newPubTemplate, cancellationToken);
                // An outline node titled New Node is added under the new publication id only when
                // PublicationTemplateID is 0 and SelectFromeCTD is false; otherwise the outline is
                // left as CreatePublication made it. If AddOutlineNode throws, the publication
                // already exists but the client receives 500.
                if (newPubTemplate.PublicationTemplateID == 0 && !newPubTemplate.SelectFromeCTD)
                {
                    var nodeLogic = _publicationBrowserLogicFunc();
                    await nodeLogic.AddOutlineNode(result.PublicationId, ViewMode.Admin, null, cancellationToken, true, "New Node");
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("CreatePubTemplate throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpDelete]
        [Route("DeletePubTemplate")]
        public async Task<IActionResult> DeletePubTemplate(long key, CancellationToken cancellationToken)
        {
            // Here the privilege check runs before the logic is resolved, so a refused caller
            // never touches the container for TemplateLogic.
            if (!await ((PubTemplateManagerCommandService)PluginPackage.PluginContainer.Resolve<ICommand>("PubTemplateManagerCommandService")).HasPrivilege())
            {
                return Unauthorized();
            }

            var _templateLogic = _templateFunc();
            try
            {
                var result = await _templateLogic.DeletePubTemplate(key, cancellationToken);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("DeletePubTemplate throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPut]
        [Route("UpdatePubTemplateName")]
        public async Task<IActionResult> UpdatePubTemplateName([FromBody] PublicationModel publication,
            CancellationToken cancellationToken)
        {
            if (!await ((PubTemplateManagerCommandService)PluginPackage.PluginContainer.Resolve<ICommand>("PubTemplateManagerCommandService")).HasPrivilege())
            {
                return Unauthorized();
            }

            var _templateLogic = _templateFunc();
            try
            {
                // The posted PublicationModel goes to UpdatePubTemplateName whole, and its result
                // is returned unchanged.
                var result = await _templateLogic.UpdatePubTemplateName(publication, cancellationToken);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("UpdatePubTemplateName throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The logger is named after this controller's type, which reflection reads from the static
        /// initializer's declaring type.
        /// </summary>
        static private readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
