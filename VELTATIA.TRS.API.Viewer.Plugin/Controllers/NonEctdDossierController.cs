/*
 * Exposes HTTP endpoints for browsing a dossier outside the eCTD structure: loading its initial
 * data, checking privileges, building and expanding its tree, resolving a repository URL and
 * checking the open privilege for a leaf. Every action hands its input to the injected
 * NoneOutlineTreeBussiness and wraps the result in a 200 response, so business failures travel
 * inside the payload rather than as status codes. Where a failure carries message subjects, the
 * controller turns them into readable text with ViewerLocalizer before returning. Only thrown
 * exceptions are logged, through the shared static logger, and mapped to 500 or 502.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    [Route("api/viewer/[controller]")]
    public class NonEctdDossierController : ViewerBaseController
    {
        /// <summary>
        /// Supplies the session user whose ID is passed into the open-privilege check.
        /// </summary>
        private readonly ApiLoginService _apiLoginService;
        private readonly NoneOutlineTreeBussiness NoneOutlineTreeBusiness;

        public NonEctdDossierController(IHttpContextAccessor httpContextAccessor, 
                                        NoneOutlineTreeBussiness noneOutlineTreeBussiness,
                                        ApiLoginService apiLoginService)
        : base(httpContextAccessor)
        {
            NoneOutlineTreeBusiness = noneOutlineTreeBussiness;
            _apiLoginService = apiLoginService;
        }

        [HttpPost("getInitialDossier")]
        public async Task<IActionResult> GetInitialDossier([FromBody] DossierRequestModel dossierModel)
        {
            try
            {
                // The lambda below assigns this variable, so it is read only after the awaited
                // task has finished. Any exception thrown inside the task resurfaces at the await
                // and reaches the catch block.
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // The key is passed as text here, whereas the tree-loading actions pass it as
                    // a number.
                    var initialData = NoneOutlineTreeBusiness.GetInitialDossier(dossierModel.DossierKey.ToString(), dossierModel.DossierName);
                    if (initialData.Success is false)
                    {                        
                        // Each message subject is treated as a localization key, and the
                        // translated text of the first one serves as a format template.
                        var translatedErrorMessage =(string) ViewerLocalizer.GetString(initialData.Messages[0].MessageSubject);
                        // With two or more messages, the second subject is localized and placed
                        // into the template's {0}, and the whole list is replaced by a single Info
                        // message. For example, a template containing {0} plus a localized dossier
                        // name yields one sentence with the name in place of {0}. With fewer
                        // messages the list stays as returned.
                        if (initialData.Messages != null && initialData.Messages.Count > 1)
                        {
                            var nameDossierLocalized = (string)ViewerLocalizer.GetString(initialData.Messages[1].MessageSubject);
                            initialData.Messages = new System.Collections.Generic.List<ErrorMessage>()
                            { new ErrorMessage() { Success = false, Message = string.Format(translatedErrorMessage, nameDossierLocalized), Type = MessageType.Info } };
                        }
                    }
                    // The response is 200 even when Success is false, so the caller reads the
                    // outcome from the payload.
                    return result = Ok(initialData);
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(GetInitialDossier)} throw an error: ", ex);
                return this.StatusCode(500);
            }
        }

        [HttpPost("checkprivileges")]
        public async Task<IActionResult> CheckIfUserHasPrivileges([FromBody] DossierRequestModel model)
        {
            try
            {
                var value = await NoneOutlineTreeBusiness.CheckIfUserHasPrivileges(model.DossierKey.ToString());
                return Ok(value);
            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(CheckIfUserHasPrivileges)} throw an error: ", ex);
                // Failures from the privilege check, tree loading and node expansion are reported
                // as 502, while the other actions use 500.
                return StatusCode(502);
            }
        }

        [HttpPost("load-tree-non-ectd")]
        public async Task<IActionResult> LoadTreeNonEctdApplication([FromBody] DossierRequestModel dossierModel)
        {
            try
            {
                // The key stays numeric, and both flags from the request body are forwarded
                // unchanged.
                var result = await NoneOutlineTreeBusiness.LoadTreeNonEctdApplication(dossierModel.DossierKey,dossierModel.isChangeAppearance, dossierModel.isTitle);
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(LoadTreeNonEctdApplication)} throw an error: ", ex);
                return StatusCode(502);
            }
        }

        [HttpPost]
        [Route("tree-view-node-expand/{dossierKey}/{isChangeAppearance}/{isTitle}")]
        public async Task<IActionResult> TreeViewNodeExpand([FromBody]NonEctdLeaf currentNode, long dossierKey, string isChangeAppearance, bool isTitle)
        {
            try
            {
                var result = await NoneOutlineTreeBusiness.TreeViewNodeExpand(dossierKey, currentNode, isChangeAppearance, isTitle);
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(TreeViewNodeExpand)} throw an error: ", ex);
                return StatusCode(502);
            }
        }

        [HttpGet]
        [Route("repository-url-non-ectd")]
        public async Task<IActionResult> OpenRepository([FromQuery]NonEctdLeaf nonectdLeaf)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // The leaf is bound from query-string fields rather than from a body because
                    // this action is a GET.
                    var response = NoneOutlineTreeBusiness.GetUrlRepository(nonectdLeaf);
                    if (response.Success is false)
                    {
                        // On failure, both of the first two message subjects are localized, the
                        // first becoming a format template that receives the second as {0}. The
                        // list is then collapsed into one Info message.
                        var translatedResponse0 = (string)ViewerLocalizer.GetString(response.Messages[0].MessageSubject);
                        var translatedResponse1 = (string)ViewerLocalizer.GetString(response.Messages[1].MessageSubject);
                        response.Messages = new System.Collections.Generic.List<ErrorMessage>()
                        { new ErrorMessage() { Success = false, Message = string.Format(translatedResponse0, translatedResponse1), Type = MessageType.Info } };
                    }
                    return result = Ok(response);
                });
                
                return result;
            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(OpenRepository)} throw an error: ", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetPrivOpenRFMNonEctd")]
        public async Task<IActionResult> GetPrivOpenRFMNonEctd([FromQuery]NonEctdLeaf nonectdLeaf)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                     // The user ID comes from the login service's current session, not from the
                     // request.
                     var sessionUserId = _apiLoginService.User.ID;
                     var response = NoneOutlineTreeBusiness.GetPrivOpenRFMNonEctd(nonectdLeaf, sessionUserId);
                    // Only the first message is translated: its subject is kept while its Message
                    // text is overwritten, and any further messages are returned untouched.
                    if (response.Messages.Count > 0)
                    {
                        var translatedResponse0 = (string)ViewerLocalizer.GetString(response.Messages[0].MessageSubject);
                        response.Messages[0].Message = translatedResponse0;
                    }
                    return result = Ok(response);
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error($"{nameof(OpenRepository)} throw an error: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Static, so one logger instance serves every request handled by this controller.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(NonEctdDossierController));
    }
}
