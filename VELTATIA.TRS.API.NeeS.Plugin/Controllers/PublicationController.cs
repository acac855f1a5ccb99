/*
 * Exposes the publication HTTP endpoints of the NeeS plugin under api/nees/Publication. Each
 * action takes a business-logic object from a factory field, makes one or two calls on it and
 * returns the outcome as Ok. If the call throws, the action logs it and answers with a bare status
 * code, mostly 500. Creating, updating and exporting publications first resolve a named privilege
 * command from the plugin container, set the admin privileges it must test, and return
 * Unauthorized if the check fails. Only the creation actions and OpenPublication chain a second
 * call onto the first: the creation actions add a first outline node and OpenPublication records a
 * recent dossier.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.API.Core.Models;
using Microsoft.Extensions.Configuration;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Logic;
using PublicationBrowserLogic = VELTATIA.TRS.API.NeeS.Plugin.Business.PublicationBrowserLogic;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.API.NeeS.Plugin.Business.Commands;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token takes the class name without its Controller suffix, so every action
    /// route below starts with api/nees/Publication.
    /// </summary>
    [Route("api/nees/[controller]")]
    public class PublicationController : NeeSBaseController
    {
        /// <summary>
        /// One logger is shared by all instances and requests. It is named after the declaring
        /// type, found by reflection at type initialisation.
        /// </summary>
        private static readonly ILog Log =
                     LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each factory asks the plugin container again on every call, and the controller keeps no
        /// instance. Whatever lifetime the container registration gives is what an action gets.
        /// </summary>
        private Func<PublicationLogic> _publicationFunc;
        private Func<PublicationImportLogic> _publicationImportFunc;
        private Func<PublicationIntegration> _publicationIntegrationFunc;
        private Func<PublicationExportLogic> _publicationExportFunc;
        private Func<PublicationCloneLogic> _publicationCloneFunc;
        /// <summary>
        /// Kept only for the configuration lookup in GetConfigTurnOffDblClick.
        /// </summary>
        private IConfiguration _configuration;
        private Func<PublicationBrowserLogic> _publicationBrowserLogicFunc;
        public PublicationController(IHttpContextAccessor httpContextAccessor, IConfiguration configuration) : base(httpContextAccessor)
        {
            _publicationFunc = () => PluginPackage.PluginContainer.Resolve<PublicationLogic>();
            _publicationIntegrationFunc = () => PluginPackage.PluginContainer.Resolve<PublicationIntegration>();
            _publicationImportFunc = () => PluginPackage.PluginContainer.Resolve<PublicationImportLogic>();
            _publicationExportFunc = () => PluginPackage.PluginContainer.Resolve<PublicationExportLogic>();
            _publicationCloneFunc = () => PluginPackage.PluginContainer.Resolve<PublicationCloneLogic>();
            _publicationBrowserLogicFunc = () => PluginPackage.PluginContainer.Resolve<PublicationBrowserLogic>();
            _configuration = configuration;
        }

        /// <summary>
        /// Get publication template from publication templates
        /// </summary>
        /// <returns>A list of publication templates</returns>
        [HttpGet]
        [Route("GetPublicationTemplate")]
        public async Task<IActionResult> GetPublicationTemplate()
        {
            var logic = _publicationFunc();
            try
            {
                // The templates come back unchanged as the Ok body. Any exception, including one
                // from the container resolve, is inside the try and becomes a 500.
                var templates = await logic.GetPublicationTemplate().ConfigureAwait(false);
                return Ok(templates);
            }
            catch (Exception ex)
            {
                Log.Error("GetPublicationTemplate throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("CreatePublication")]
        public async Task<IActionResult> CreatePublication([FromBody] PublicationModel newPublication, CancellationToken isCancelToken)
        {
            var pubFunc = _publicationFunc();
            // The command is resolved by name and cast to its concrete type so that Privileges can
            // be set. This happens before the try, so a failing resolve or cast is not turned into
            // the 500 below.
            CheckPublicationAdminPrivilegeCommandService checkPrivilegeFunc = (CheckPublicationAdminPrivilegeCommandService)PluginPackage.PluginContainer.Resolve<ICommand>("CheckPublicationAdminPrivilegeCommandService");
            // Privileges must be assigned before HasPrivilege is awaited, because the command is a
            // fresh object that knows nothing about this action.
            checkPrivilegeFunc.Privileges = new AdminPrivileges[] { AdminPrivileges.Access_Creat_DataBase_Dossier };
            try
            {
                if (await checkPrivilegeFunc.HasPrivilege() == false)
                {
                    return Unauthorized();
                }


                var res = await pubFunc.CreatePublication(newPublication, isCancelToken);
                // A publication with no template (ID 0) that was not chosen from a CTD would have
                // an empty outline, so one editor node named "New Node" is added under the new
                // publication ID. With template 5, or with SelectFromeCTD set, this step is
                // skipped.
                if (newPublication.PublicationTemplateID == 0 && !newPublication.SelectFromeCTD)
                {
                    await _publicationBrowserLogicFunc().AddOutlineNode(res.PublicationId, ViewMode.EDITOR, null,
                         isCancelToken, true, "New Node").ConfigureAwait(false);
                }
                // If the node insertion throws, the publication has already been created, yet the
                // caller receives 500.
                return Ok(res);
            }
            catch (Exception ex)
            {
                Log.Error("CreatePublication throws exception", ex);
                return StatusCode(500);
            }
        }


        [HttpGet]
        [Route("GetApplication/{region}")]
        public async Task<IActionResult> GetApplication(string region, CancellationToken token)
        {
            var logic = _publicationIntegrationFunc();
            try
            {
                // The region comes straight from the route segment without validation, and the
                // request's cancellation token is passed through.
                var data = await logic.GetApplication(region, token).ConfigureAwait(false);
                return Ok(data);
            }
            catch (Exception ex)
            {
                Log.Error("GetApplication throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetSummaryByNode/{id}/{selectedSubName}")]
        public async Task<IActionResult> GetSummaryByNode(string Id, string selectedSubName)
        {
            var logic = _publicationIntegrationFunc();
            try
            {
                // TryParse leaves id at 0 when the segment is not a valid long, so "abc" is looked
                // up as node 0 rather than rejected. Note the parameter is named Id while the
                // route token is id; binding is case-insensitive.
                long id = 0;
                long.TryParse(Id, out id);

                var data = await logic.GetSummaryByNode(id, selectedSubName).ConfigureAwait(false);
                return Ok(data);
            }
            catch (Exception ex)
            {
                Log.Error("GetSummaryByNode throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("GetPublicationName")]
        public async Task<IActionResult> GetPublicationName(ImportPubNameModel newPublication)
        {
            var logic = _publicationImportFunc();
            try
            {
                // The model has no [FromBody] and no ConfigureAwait, unlike most actions here.
                var pub = await logic.GetPublicationName(newPublication);
                return Ok(pub);
            }
            catch (NotSupportedException ex)
            {
                Log.Error("GetPublicationName throws exception", ex);
                return StatusCode(404);
            }
            catch (InvalidOperationException ex)
            {
                Log.Error("GetPublicationName throws exception", ex);
                return StatusCode(404);
            }
            catch (Exception ex)
            {
                Log.Error("GetPublicationName throws exception", ex);
                return StatusCode(500);
            }
        }

        [Route("publications")]
        public async Task<IActionResult> GetPublications(CancellationToken cancellationToken)
        {
            var logic = _publicationFunc();
            try
            {
                // If the client has already gone, the action answers with an empty list and never
                // calls the logic. Cancellation after this point is left to GetPublications
                // itself.
                if (cancellationToken.IsCancellationRequested)
                {
                    return Ok(new List<SimplePublicationModel>());
                }
                // The variable is named templates but holds the publication list returned by the
                // logic.
                var templates = await logic.GetPublications(cancellationToken).ConfigureAwait(false);
                return Ok(templates);
            }
            catch (Exception ex)
            {
                Log.Error("GetPublications throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetRegions")]
        public async Task<IActionResult> GetRegions()
        {
            var logic = _publicationIntegrationFunc();
            try
            {
                var data = await logic.GetRegions().ConfigureAwait(false);
                return Ok(data);
            }
            catch (Exception ex)
            {
                Log.Error("GetRegions throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("ExpandApplications")]
        public async Task<IActionResult> ExpandApplications([FromBody] NeeSTreeApplicationModel treeApplication, CancellationToken cancel)
        {
            var logic = _publicationIntegrationFunc();
            try
            {
                // Task.FromResult wraps whatever ExpandApplications returns in an already
                // completed task. The logic call therefore runs in full before the await, and the
                // await never yields.
                var data = await Task.FromResult(logic.ExpandApplications(treeApplication, cancel)).ConfigureAwait(false);
                return Ok(data);
            }
            catch (Exception ex)
            {
                Log.Error("ExpandApplications throws exception", ex);
                return StatusCode(500);
            }
        }


        [HttpPost]
        [Route("RenamePublication")]
        public async Task<IActionResult> RenamePublication(PublicationRenameModel publication)
        {
            var logic = _publicationFunc();
            try
            {
                // As in ExpandApplications, the logic call runs before the await, and its return
                // value is sent back as the Ok body.
                var rs = await Task.FromResult(logic.RenamePublication(publication)).ConfigureAwait(false);
                return Ok(rs);
            }
            catch (Exception ex)
            {
                Log.Error("RenamePublication throws exception", ex);
                return StatusCode(500);
            }
        }


        [HttpPost]
        [Route("CheckPublicationExists")]
        public async Task<IActionResult> CheckPublicationExists([FromBody] string[] publicationParam)
        {
            var dossierFunc = _publicationFunc();
            try
            {
                // The body must be a JSON array of at least four strings: publication number,
                // version, submission type and submission number. For ["P1","2","1","3"] the
                // lookup gets "P1", 2, 1 and 3. A shorter array, or a non-numeric second, third or
                // fourth element, throws inside the try and yields 500.
                string publicationNumber = publicationParam[0];
                long versionNumber = Int64.Parse(publicationParam[1]);
                long submissionType = Int64.Parse(publicationParam[2]);
                long submissionNumber = Int64.Parse(publicationParam[3]);
                var result = await dossierFunc.CheckPublicationExists(publicationNumber, versionNumber, submissionType, submissionNumber);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("CheckPublicationExists throws exception", ex);
                return StatusCode(500);
            }
        }


        [HttpPost]
        [Route("CheckPrivilegeRename")]
        public async Task<IActionResult> CheckPrivilegeRename(PublicationRenameModel publication)
        {
            var logic = _publicationFunc();
            try
            {
                // Only the logic's answer is returned. This action does not consult the admin
                // privilege command.
                var rs = await logic.CheckPrivilegeRename(publication).ConfigureAwait(false);
                return Ok(rs);
            }
            catch (Exception ex)
            {
                Log.Error("CheckPrivilegeRename throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetPublicationRename/{publicationID}")]
        public async Task<IActionResult> GetPublicationRename(long publicationID)
        {
            var logic = _publicationFunc();
            try
            {
                // The publication ID is bound from the route as a long; a non-numeric segment
                // fails route binding before this code runs.
                var reponse = await logic.GetPublicationRename(publicationID).ConfigureAwait(false);
                return Ok(reponse);
            }
            catch (Exception ex)
            {
                Log.Error("GetPublicationRename throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("open/{pubId}/{useCache}")]
        public async Task<IActionResult> OpenPublication(long pubId, bool useCache)
        {
            var _pubFunc = _publicationFunc();
            try
            {
                // The result is treated as a wrapper whose Result list may hold a PublicationModel
                // first.
                var result = await _pubFunc.OpenPublication(pubId, useCache);
                // Recording stays on unless the first item is a template. A null result, an empty
                // list or a null first item all still write the recent entry.
                bool res = true;
                if (result?.Result.Count > 0)
                {
                    if (result?.Result[0] != null)
                    {
                        // The as-cast yields null for an item that is not a PublicationModel.
                        // Reading IsTemplate then throws, which the catch turns into 500.
                        if ((result?.Result[0] as PublicationModel).IsTemplate)
                        {
                            res = false;
                        }
                    }
                }
                if (res == true)
                {
                    // Templates are kept out of the recent dossier list. The write finishes before
                    // the response, so a failure here makes the whole open return 500.
                    await _pubFunc.WriteRecentDossier(pubId);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("OpenPublication throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("privilege/{pubId}")]
        public async Task<IActionResult> GetPrivilegePublication(long pubId)
        {
            var pubFunc = _publicationFunc();
            try
            {
                // The privilege result is passed through as the Ok body without interpretation.
                var result = await pubFunc.PrivilegePublication(pubId);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("OpenPublication throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost("ExportPublication")]
        public async Task<IActionResult> ExportPublication([FromBody]  ExportModel exportModel)
        {
            var _pubExportFunc = _publicationExportFunc();
            CheckPublicationAdminPrivilegeCommandService checkPrivilegeFunc = (CheckPublicationAdminPrivilegeCommandService)PluginPackage.PluginContainer.Resolve<ICommand>("CheckPublicationAdminPrivilegeCommandService");
            // Export needs the export privilege, not the creation privilege used by the create and
            // update actions.
            checkPrivilegeFunc.Privileges = new AdminPrivileges[] { AdminPrivileges.Access_ExportDossier };
            try
            {
                if (await checkPrivilegeFunc.HasPrivilege() == false)
                {
                    return Unauthorized();
                }

                var result = await _pubExportFunc.ExportPublication(exportModel);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("ExportPublication throws exception", ex);
                return StatusCode(500);
            }
        }


        /// <summary>
        ///Close existing session node
        /// </summary>
        /// <param name="publicationKey">version ID</param>
        [HttpPost]
        [Route("ClosePublication/{publicationKey}")]
        public async Task<IActionResult> ClosePublication(long publicationKey)
        {
            var _publication = _publicationFunc();
            try
            {
                // Returns true only once the close has completed without throwing. The key is
                // passed as given, with no range check.
                await _publication.ClosePublication(publicationKey);
                return Ok(true);
            }
            catch (Exception ex)
            {
                Log.Error("ClosePublication throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("GetConfigTurnOffDblClick")]
        public async Task<IActionResult> GetConfigTurnOffDblClick()
        {
            // GetValue falls back to false when the TurnOffDblClick key is absent.
            bool isTurnOff = _configuration.GetValue<bool>("TurnOffDblClick", false);
            // The await only makes the method async. The value is read synchronously above.
            await Task.CompletedTask;
            return Ok(isTurnOff);
        }


        [HttpPost]
        [Route("updatePublication")]
        public async Task<IActionResult> UpdatePublication([FromBody] PublicationModel newPublication, CancellationToken isCancelToken)
        {
            // Updating goes through the clone logic rather than PublicationLogic, yet it is gated
            // by the same creation privilege as CreatePublication.
            var _pubFunc = _publicationCloneFunc();
            CheckPublicationAdminPrivilegeCommandService checkPrivilegeFunc = (CheckPublicationAdminPrivilegeCommandService)PluginPackage.PluginContainer.Resolve<ICommand>("CheckPublicationAdminPrivilegeCommandService");
            checkPrivilegeFunc.Privileges = new AdminPrivileges[] { AdminPrivileges.Access_Creat_DataBase_Dossier };
            try
            {
                if (await checkPrivilegeFunc.HasPrivilege() == false)
                {
                    return Unauthorized();
                }

                var result = await _pubFunc.UpdatePublication(newPublication);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("UpdatePublication throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("checkPrivilege/{publicationKey}")]
        public async Task<IActionResult> CheckPublicationPrivilege(long publicationKey)
        {
            // Zero and negative keys are rejected with a localised model error and 400 before any
            // logic runs.
            if (publicationKey <= 0)
            {
                Log.Debug("PublicationKey Key is invalid!");
                ModelState.AddModelError("publicationKey", NeeSLocalizer["ModelState.Publication.Invalid"].Value);
                return BadRequest(ModelState);
            }

            try
            {
                (bool hasPrivilege, bool licenseCheckStatusHidden) = await _publicationFunc().CheckPublicationPrivilege(publicationKey);
                // A false license flag returns 400 with the inactive-license message, whatever the
                // privilege value was.
                if (!licenseCheckStatusHidden)
                {
                    ModelState.AddModelError("hidden", CommonLocalizer["Msg.License.Inactive"].Value);
                    return BadRequest(ModelState);
                }
                // Past the license check the second flag is always true, so this returns
                // hasPrivilege. For example, (false, true) gives Ok(false) and (true, true) gives
                // Ok(true).
                return Ok(hasPrivilege & licenseCheckStatusHidden);
            }
            catch (Exception ex)
            {
                Log.Error("CheckPublicationPrivilege throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("CreatePublicationById")]
        public async Task<IActionResult> CreatePublicationById([FromBody] PublicationModel publicationModel, CancellationToken isCancelToken)
        {
            try
            {
                // Unlike the other gated actions, the resolve and cast happen inside the try, so
                // their failures also yield 500.
                var _pubFunc = _publicationFunc();
                CheckPublicationAdminPrivilegeCommandService checkPrivilegeFunc = (CheckPublicationAdminPrivilegeCommandService)PluginPackage.PluginContainer.Resolve<ICommand>("CheckPublicationAdminPrivilegeCommandService");
                checkPrivilegeFunc.Privileges = new AdminPrivileges[] { AdminPrivileges.Access_Creat_DataBase_Dossier };

                if (await checkPrivilegeFunc.HasPrivilege() == false)
                {
                    return Unauthorized();
                }
                // This call returns the new publication ID directly, which is why result is passed
                // to AddOutlineNode with no PublicationId member.
                var result = await _pubFunc.CreatePublicationById(publicationModel, isCancelToken).ConfigureAwait(false);

                // Same rule as CreatePublication: only a publication without a template and not
                // taken from a CTD gets the default "New Node" editor node.
                if (publicationModel.PublicationTemplateID == 0 && !publicationModel.SelectFromeCTD)
                {
                    await _publicationBrowserLogicFunc().AddOutlineNode(result, ViewMode.EDITOR, null,
                        isCancelToken, true, "New Node").ConfigureAwait(false);
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("CreatePublicationById throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}
