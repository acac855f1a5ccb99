/*
 * Serves template management for master pages, table templates and tab templates; each action
 * resolves a template logic object from the plugin container and returns its result with 200.
 * Table and tab template actions resolve a named command service from the container and ask it for
 * privilege before doing any work. The master page add, edit, delete and lookup actions instead
 * ask the logic object itself for the template-management admin privilege. A failed check returns
 * 401, while exceptions from the logic are logged with the action name and become a bare 500. The
 * two master page list actions run without a privilege check.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Business.Commands;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{

    [Route("api/nees/[controller]")]
    public class TemplateController : NeeSBaseController
    {
        #region Fields
        /// <summary>
        /// Logger named after this controller type; every catch block writes to it with the action
        /// name in the message.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion Fields

        #region Properties
        /// <summary>
        /// Factory stored by the constructor; invoking it asks the plugin container for the logic
        /// at request time instead of at controller construction.
        /// </summary>
        private Func<TemplateLogic> _templateFunc;
        #endregion Properties

        #region Ctor
        public TemplateController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _templateFunc = () => { return PluginPackage.PluginContainer.Resolve<TemplateLogic>(); };
        }
        #endregion Ctor

        #region Method

        /// <summary>
        /// Get Master Page
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("getMasterPage")]
        public async Task<IActionResult> GetMasterPage()
        {
            var templateLogic = _templateFunc.Invoke();
            try
            {
                // The master page list from the logic is returned unchanged, and an empty list is
                // still a 200.
                List<MasterPageModel> result = await templateLogic.GetMasterPage();
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetMasterPage throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get Master Page without rendition
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("getMasterPageWithoutRendition")]
        public async Task<IActionResult> GetMasterPageWthoutRendition()
        {
            var templateLogic = _templateFunc.Invoke();
            try
            {
                // Same as GetMasterPage, but it asks the logic for the list without rendition;
                // neither list action has a privilege guard.
                List<MasterPageModel> result = await templateLogic.GetMasterPageWthoutRendition();
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetMasterPageWthoutRendition throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get table template
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("GetTableTemplate")]
        public async Task<IActionResult> GetTableTemplate()
        {
            // The check resolves the ICommand registered under the name
            // TableTemplateCommandService and casts it to that type, so a registration of another
            // type would throw here. Because this runs before the try, such an exception is not
            // logged or mapped to 500 by this action.
            if (!await ((TableTemplateCommandService)PluginPackage.PluginContainer.Resolve<ICommand>(nameof(TableTemplateCommandService))).HasPrivilege())
            {
                // Both Unauthorized(null) here and Unauthorized() in the tab actions produce
                // status 401.
                return Unauthorized(null);
            }

            var templateLogic = _templateFunc.Invoke();
            try
            {
                // Reached only when the privilege check passed; the template list is returned
                // exactly as the logic built it.
                List<NeeSTableTemplateModel> result = await templateLogic.GetTableTemplate();
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetTableTemplate throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The route segment is named templateKey and the parameter templatekey; route values bind
        /// case-insensitively, so the key still arrives, and existTable comes from the last segment
        /// as a bool.
        /// </summary>
        [HttpDelete]
        [Route("DeleteTableTemplate/{templateKey}/{existTable}")]
        public async Task<IActionResult> DeleteTableTemplate(long templatekey, bool existTable)
        {
            if (!await ((TableTemplateCommandService)PluginPackage.PluginContainer.Resolve<ICommand>(nameof(TableTemplateCommandService))).HasPrivilege())
            {
                return Unauthorized(null);
            }

            var templateLogic = _templateFunc.Invoke();
            try
            {
                // Both route values are passed unchanged to the logic, and its result is returned
                // as is.
                var result = await templateLogic.DeleteTableTemplate(templatekey, existTable);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteTableTemplate throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("AddTableTemplates")]
        public async Task<IActionResult> AddTableTemplates([FromBody] AddTemplateModel[] templates)
        {
            // Table template writes share the read check: the same named command service decides
            // access.
            if (!await ((TableTemplateCommandService)PluginPackage.PluginContainer.Resolve<ICommand>(nameof(TableTemplateCommandService))).HasPrivilege())
            {
                return Unauthorized(null);
            }

            try
            {
                // The logic is resolved inside the try here, so a container failure is logged and
                // returned as 500, unlike the actions that resolve before the try.
                var result = await _templateFunc.Invoke().AddTableTemplates(templates);
                return Ok(result);
            }
            catch (Exception ex)
            {
                // Logged with the action name so the failing endpoint can be told apart in the
                // log; the client still only sees a 500.
                Log.Error("AddTableTemplates throw error: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get tab templates
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetTabTemplates")]
        public async Task<IActionResult> GetTabTemplates(CancellationToken cancellationToken)
        {
            // Tab template actions use a separate named command service,
            // TabTemplateManagerCommandService, resolved and cast the same way as the table one.
            if (!await ((TabTemplateManagerCommandService)PluginPackage.PluginContainer.Resolve<ICommand>(nameof(TabTemplateManagerCommandService))).HasPrivilege())
            {
                return Unauthorized();
            }

            var templateLogic = _templateFunc.Invoke();
            try
            {
                // The request's cancellation token is handed to the logic; the controller itself
                // never checks it.
                List<NeeSTabTemplateModel> result = await templateLogic.GetTabTemplates(cancellationToken);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetTabTemplates throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("AddTabTemplates")]
        public async Task<IActionResult> AddTabTemplates([FromBody] AddTemplateModel[] templates, CancellationToken cancellationToken)
        {
            if (!await ((TabTemplateManagerCommandService)PluginPackage.PluginContainer.Resolve<ICommand>(nameof(TabTemplateManagerCommandService))).HasPrivilege())
            {
                return Unauthorized();
            }

            try
            {
                // The posted template array goes to the logic as bound; an empty or missing body
                // is not rejected here.
                var result = await _templateFunc.Invoke().AddTabTemplates(templates, cancellationToken);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("AddTabTemplates throw error: ", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetAllPublicationsUsingTab/{tabId}")]
        public async Task<IActionResult> GetAllPublicationsUsingTab(long tabId, CancellationToken cancellationToken)
        {
            if (!await ((TabTemplateManagerCommandService)PluginPackage.PluginContainer.Resolve<ICommand>(nameof(TabTemplateManagerCommandService))).HasPrivilege())
            {
                return Unauthorized();
            }

            try
            {
                // The tab id from the route and the token are all the logic receives, and its
                // result is returned without reshaping.
                var result = await _templateFunc.Invoke().GetAllPublicationsUsingTab(tabId, cancellationToken);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetAllPublicationsUsingTab throw error: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Delete tab template
        /// </summary>
        /// <param name="tabId"></param>
        /// <returns></returns>
        [HttpDelete]
        [Route("DeleteTabTemplate/{tabId}")]
        public async Task<IActionResult> DeleteTabTemplate(long tabId, CancellationToken cancellationToken)
        {
            // Deletion checks the same tab privilege as reading. The logic is resolved before the
            // try, so only exceptions from the delete itself are caught.
            if (!await ((TabTemplateManagerCommandService)PluginPackage.PluginContainer.Resolve<ICommand>(nameof(TabTemplateManagerCommandService))).HasPrivilege())
            {
                return Unauthorized();
            }

            var templateLogic = _templateFunc.Invoke();
            try
            {
                // The delete's result is returned with 200 whatever it contains; the controller
                // does not turn a false outcome into an error.
                var result = await templateLogic.DeleteTabTemplate(tabId, cancellationToken);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteTabTemplate throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// add master page tempalte
        /// </summary>
        /// <param name="templates"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPost("master-page-template")]
        public async Task<IActionResult> AddMasterPageTemplates([FromBody] AddTemplateModel[] templates, CancellationToken cancellationToken)
        {
            // Here the logic is resolved first and the admin privilege check runs inside the try,
            // so a failure while checking is logged and becomes 500 instead of 401.
            var templateLogic = _templateFunc.Invoke();
            try
            {
                // Master page actions ask the logic for the TemplateManagement admin privilege
                // rather than asking a command service.
                if (!await templateLogic.HasAdminPrivileges(AdminPrivileges.TemplateManagement))
                {
                    return Unauthorized(null);
                }

                // Templates are added only after the privilege check returns true.
                var result = await templateLogic.AddMasterPageTemplates(templates, cancellationToken);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("AddMasterPageTemplates throw error: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// delete master page tempalte
        /// </summary>
        /// <param name="requestData"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPatch("master-page-template/delete")]
        public async Task<IActionResult> DeleteMasterPageTemplates([FromBody] RequestDeleteMasterPageTemplateModel requestData, CancellationToken cancellationToken)
        {
            var templateLogic = _templateFunc.Invoke();
            try
            {
                if (!await templateLogic.HasAdminPrivileges(AdminPrivileges.TemplateManagement))
                {
                    return Unauthorized(null);
                }

                // The body model carries both the publication id and the keys of the templates to
                // delete, and both are passed along.
                var result = await templateLogic.DeleteMasterPageTemplates(requestData.PublicationId, requestData.TemplateKeys, cancellationToken);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteMasterPageTemplates throw error: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// get using publications for master page templates
        /// </summary>
        /// <param name="requestData"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPatch("master-page-template/pubs")]
        public async Task<IActionResult> GetPubsFromMasterPageTemplates([FromBody] RequestDeleteMasterPageTemplateModel requestData, CancellationToken cancellationToken)
        {
            var templateLogic = _templateFunc.Invoke();
            try
            {
                if (!await templateLogic.HasAdminPrivileges(AdminPrivileges.TemplateManagement))
                {
                    return Unauthorized(null);
                }

                // Shares the delete request model, but only its TemplateKeys are used;
                // PublicationId plays no part in this lookup.
                var result = await templateLogic.GetUsingPublicationsFromMasterPageTemplates(requestData.TemplateKeys, cancellationToken);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetPubsFromMasterPageTemplates throw error: ", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetAllPublicationsUsingTOCTableTmp/{tableId}")]
        public async Task<IActionResult> GetAllPublicationsUsingTOCTableTmp(long tableId, CancellationToken cancellationToken)
        {
            // The lookup of publications using a table template is guarded by the table template
            // privilege, not by an admin privilege.
            if (!await ((TableTemplateCommandService)PluginPackage.PluginContainer.Resolve<ICommand>(nameof(TableTemplateCommandService))).HasPrivilege())
            {
                return Unauthorized();
            }

            try
            {
                // The table id and token are the only inputs; the logic is resolved inside the
                // try, so resolution failures also become 500.
                var result = await _templateFunc.Invoke().GetAllPublicationsUsingTOCTableTmp(tableId, cancellationToken);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetAllPublicationsUsingTOCTableTmp throw error: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// editMasterPaegTemplate
        /// </summary>
        /// <param name="key"></param>
        /// <param name="templatePaths"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPut("EditMasterPageTemplate/{key}")]
        public async Task<IActionResult> EditMasterPageTempplate([FromRoute] long key, [FromBody] EditTemplateModel[] templatePaths, CancellationToken cancellationToken)
        {
            var templateLogic = _templateFunc.Invoke();
            try
            {
                if (!await templateLogic.HasAdminPrivileges(AdminPrivileges.TemplateManagement))
                {
                    return Unauthorized(null);
                }

                // Argument order differs from EditTabTemplate: this logic method takes the paths,
                // then the token, then the key from the route.
                var result = await templateLogic.EditMasterPageTemplate(templatePaths, cancellationToken, key);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("EditMasterPageTempplate throw error: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// EditTableTemplate
        /// </summary>
        /// <param name="key"></param>
        /// <param name="templatePaths"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPut("EditTableTemplate/{key}")]
        public async Task<IActionResult> EditTableTemplate([FromRoute] long key, [FromBody] EditTemplateModel[] templatePaths, CancellationToken cancellationToken)
        {
            // Table template edits pass the table command service check before the logic is called
            // with paths, token and key in that order.
            if (!await ((TableTemplateCommandService)PluginPackage.PluginContainer.Resolve<ICommand>(nameof(TableTemplateCommandService))).HasPrivilege())
            {
                return Unauthorized(null);
            }

            try
            {
                var result = await _templateFunc.Invoke().EditTableTemplate(templatePaths, cancellationToken, key);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("EditTableTemplate throw error: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// EditTabTemplate
        /// </summary>
        /// <param name="key"></param>
        /// <param name="templatePaths"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPut("EditTabTemplate/{key}")]
        public async Task<IActionResult> EditTabTemplate([FromRoute] long key, [FromBody] EditTemplateModel[] templatePaths, CancellationToken cancellationToken)
        {
            // Edits to tab templates share the TabTemplateManagerCommandService check with
            // reading, adding and deleting tabs.
            if (!await ((TabTemplateManagerCommandService)PluginPackage.PluginContainer.Resolve<ICommand>(nameof(TabTemplateManagerCommandService))).HasPrivilege())
            {
                return Unauthorized();
            }

            try
            {
                // The tab edit passes the key first, then the paths and token, matching the tab
                // logic method's parameter order.
                var result = await _templateFunc.Invoke().EditTabTemplate(key, templatePaths, cancellationToken);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("EditTabTemplate throw error: ", ex);
                return StatusCode(500);
            }
        }
        #endregion Method
    }
}
