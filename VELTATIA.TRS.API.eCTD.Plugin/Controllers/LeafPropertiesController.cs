/*
 * Serves the HTTP endpoints for the properties of leaves in an eCTD application. Each action gets
 * its Application and LeafPropertiesLogic objects through the stored factory delegates and loads
 * the application by id. It then finds the submission and leaf inside it and passes them to
 * LeafPropertiesLogic by setting its properties before calling the read, validate or save method.
 * The two PUT actions run their checks in a fixed order (leaf id, application, leaf, submission)
 * and answer 400 with a localized ModelState error at the first one that fails. MakeupMessage
 * rewrites the messages that come back from validation and saving into localized text with their
 * parameters filled in. An exception is logged as fatal and becomes a 500 with no body.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Resources;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Logic;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class LeafPropertiesController : EctdBaseController
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Returns the injected common-resource localizer. MakeupMessage falls back to it when the
        /// eCTD localizer has no entry for a key. Because it is a settable delegate, it can be
        /// replaced without changing the constructor.
        /// </summary>
        public Func<IStringLocalizer<CommonResource>> GetLocalizer { get; set; }
        public LeafPropertiesController(IStringLocalizer<CommonResource> stringLocalizer, IHttpContextAccessor httpContextAccessor)
            : base(httpContextAccessor)
        {
            // Each delegate resolves its object from the plugin container only when it is invoked,
            // so actions obtain their logic objects when they run rather than at construction.
            // Dispose sets these delegates to null.
            _leafPropertiesLogicFunc = () => PluginPackage.PluginContainer.Resolve<LeafPropertiesLogic>();
            _applicationFunc = () => PluginPackage.PluginContainer.Resolve<Application>();
            _applicationExplorerFunc = () => PluginPackage.PluginContainer.Resolve<ApplicationExplorer>();
            GetLocalizer = () => stringLocalizer;
        }

        /// <summary>
        /// Returns the properties of one leaf as seen from one submission. autoRefresh and showAll
        /// are passed unchanged to GetLeafProperties.
        /// </summary>
        [HttpGet("{leafId}/{applicationId}/{submissionId}/{autoRefresh}/{showAll}")]
        public async Task<IActionResult> Get(long leafId, long applicationId, long submissionId, bool autoRefresh, bool showAll)
        {
            try
            {
                var applicationLogic = _applicationFunc();
                var leafPropertiesLogic = _leafPropertiesLogicFunc();
                var application = await applicationLogic.GetApplication(applicationId, true).ConfigureAwait(true);
                // The submission id is set first and then used to look up the submission object.
                // If Submissions is not a SubmissionCollection, the conditional access makes
                // SelectedSubmission null instead of throwing here.
                leafPropertiesLogic.SelectedSubmissionId = submissionId;
                leafPropertiesLogic.SelectedSubmission = (application.Submissions as SubmissionCollection)?.GetSubmission(leafPropertiesLogic.SelectedSubmissionId);
                leafPropertiesLogic.RootLifeCycleFolder = application.GetRootLifeCycle();

                var leafObject = application.GetLeaf(leafId);
                // An unknown leaf id is not treated as an error: the caller gets 200 with an empty
                // LeafProperties.
                if (leafObject == null)
                {
                    return Ok(new LeafProperties());
                }

                // Together with the submission and root lifecycle folder set above, these are the
                // only values handed to the logic object apart from the two flags, so they must be
                // assigned before GetLeafProperties is called.
                leafPropertiesLogic.LeafObject = leafObject;
                leafPropertiesLogic.FileObject = leafObject.FileObject;

                var leafProperties = await leafPropertiesLogic.GetLeafProperties(autoRefresh, showAll).ConfigureAwait(true);
                applicationLogic.Dispose();
                leafPropertiesLogic.Dispose();

                return Ok(leafProperties);
            }
            catch (Exception ex1)
            {
                Log.Fatal("Get throws exception", ex1);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        /// <summary>
        /// Returns the file attributes of a leaf. Unlike the properties endpoint, it sets no
        /// submission. A missing leaf does not cause an early return: LeafObject is left null and
        /// FileObject unset, and the call goes ahead.
        /// </summary>
        [HttpGet("fileattributes/{id}/{applicationId}/{autoRefresh}")]
        public async Task<IActionResult> Get(long id, long applicationId, bool autoRefresh)
        {
            try
            {
                var applicationLogic = _applicationFunc();
                var leafPropertiesLogic = _leafPropertiesLogicFunc();
                var application = await applicationLogic.GetApplication(applicationId, true).ConfigureAwait(true);
                var leafObject = application.GetLeaf(id);
                leafPropertiesLogic.LeafObject = leafObject;
                if (leafObject != null)
                {
                    leafPropertiesLogic.FileObject = leafObject.FileObject;
                }

                var fileAttributes = await leafPropertiesLogic.GetFileAttributes(autoRefresh).ConfigureAwait(true);
                applicationLogic.Dispose();
                leafPropertiesLogic.Dispose();

                return Ok(fileAttributes);
            }
            catch (Exception ex1)
            {
                Log.Fatal("Get throws exception", ex1);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        /// <summary>
        /// Updates the custom properties of a leaf. The route id names the leaf, while the
        /// application and submission ids come from the body.
        /// </summary>
        [HttpPut("{id}")]
        public async Task<IActionResult> Put(long id, [FromBody] CustomLeafProperties customLeafProperties)
        {
            // These are created before the try block so the finally block can dispose both on
            // every exit path, including the early 400 returns.
            var applicationLogic = _applicationFunc();
            var leafPropertiesLogic = _leafPropertiesLogicFunc();
            try
            {
                if (id == 0)
                {
                    ModelState.AddModelError("NoId", EctdLocalizer["LeafPropertyPad.NoLeafId"]);
                    return BadRequest(ModelState);
                }

                var application = await applicationLogic.GetApplication(customLeafProperties.ApplicationId, true);
                if (application == null)
                {
                    string errMsg = EctdLocalizer["LeafPropertyPad.InvalidApplicationId.1"];
                    ModelState.AddModelError("InvalidApplicationId", string.Format(errMsg, customLeafProperties.ApplicationId));
                    return BadRequest(ModelState);
                }

                leafPropertiesLogic.LeafObject = application.GetLeaf(id);
                if (leafPropertiesLogic.LeafObject == null)
                {
                    ModelState.AddModelError("NoLeafId", EctdLocalizer["LeafPropertyPad.NoLeaf"]);
                    return BadRequest(ModelState);
                }

                var selectedSubmission = (application.Submissions as SubmissionCollection)?.GetSubmission(customLeafProperties.SelectedSubmissionId);
                // The tree node is looked up with the body's Id rather than the route id.
                var ectdNode = _applicationExplorerFunc().GetEctdNode(customLeafProperties.ApplicationId,
                    customLeafProperties.SelectedSubmissionId,
                    customLeafProperties.Id);
                if (selectedSubmission == null)
                {
                    ModelState.AddModelError("NoSelectedSubmission", EctdLocalizer["LeafPropertyPad.NoSelectedSubmission"]);
                    return BadRequest(ModelState);
                }
                leafPropertiesLogic.SelectedSubmission = selectedSubmission;
                leafPropertiesLogic.SelectedNode = ectdNode;


                // A request that changes nothing is rejected with 400 before any validation runs.
                if (!leafPropertiesLogic.IsChanged(customLeafProperties))
                {
                    ModelState.AddModelError("Nochange", EctdLocalizer["LeafPropertyPad.NoPropertyChanged"]);
                    return BadRequest(ModelState);
                }

                // Validation messages are localized in place on this response object. When
                // validation fails, the same response is returned with status 200, so callers must
                // read Success rather than rely on the HTTP status.
                var response = leafPropertiesLogic.CheckValid(customLeafProperties);
                if (response.Messages.Count > 0)
                {
                    foreach (var errorMsg in response.Messages)
                    {
                        this.MakeupMessage(errorMsg);
                    }
                }

                if (response.Success)
                {
                    // Save runs only after a successful check. Its messages are localized the same
                    // way, and its result is returned instead of the validation response.
                    var apiResult = await leafPropertiesLogic.Save(customLeafProperties).ConfigureAwait(true);

                    if (apiResult.Messages.Count > 0)
                    {
                        foreach (var errorMsg in apiResult.Messages)
                        {
                            this.MakeupMessage(errorMsg);
                        }
                    }

                    return Ok(apiResult);
                }
                else
                    return Ok(response);
            }
            catch (Exception ex1)
            {
                Log.Fatal("Get throws exception", ex1);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
            finally
            {
                applicationLogic.Dispose();
                leafPropertiesLogic.Dispose();
            }
        }

        /// <summary>
        /// Replaces an ErrorMessage's resource key with localized text and fills in its parameters.
        /// The character after the key's last dot gives the expected parameter count:
        /// "LeafPropertyPad.InvalidApplicationId.1" yields 1. When that character is not a digit,
        /// TryParse leaves the count at 0.
        /// </summary>
        private void MakeupMessage(ErrorMessage msg)
        {
            int.TryParse(msg.Message.Substring(msg.Message.LastIndexOf('.') + 1, 1), out int expectedNumOfParams);
            var exactMessage = EctdLocalizer[msg.Message];
            // IStringLocalizer returns the key itself as Value when it has no entry. Name equal to
            // Value therefore means the eCTD resources lack the key, and the common-resource
            // localizer is used instead.
            msg.Message = exactMessage.Name != exactMessage.Value ? exactMessage.Value : GetLocalizer()[msg.Message];
            // With exactly the expected count, each parameter fills its own placeholder and
            // literal backslash-n sequences become newlines. Otherwise, two or more parameters are
            // joined into one string, each preceded by CRLF, and placed into {0}: parameters a and
            // b with an expected count of 0 give "\r\na\r\nb". A single mismatched parameter
            // leaves the text unformatted.
            if (msg.Params?.Count > 0 && msg.Params.Count == expectedNumOfParams)
            {
                msg.Message = string.Format(msg.Message, msg.Params.ToArray()).Replace("\\n", "\n");
            }
            else if (msg.Params?.Count > 1)
            {
                string msgParams = "";
                foreach (var p in msg.Params)
                {
                    msgParams += "\r\n" + p;
                }
                msg.Message = string.Format(msg.Message, msgParams);
            }
        }

        /// <summary>
        /// Returns true unless LanguageCodes is null once the submission is set. Nothing else is
        /// assigned to the logic object, so the answer depends only on the submission that was
        /// selected.
        /// </summary>
        [HttpGet("getkey/{applicationId}/{submissionId}")]
        public async Task<IActionResult> SupportLanguageByRegion(long applicationId, long submissionId)
        {
            bool supportLanguage = true;
            try
            {
                var applicationLogic = this._applicationFunc();
                var leafPropertiesLogic = _leafPropertiesLogicFunc();
                var application = await applicationLogic.GetApplication(applicationId, true).ConfigureAwait(true);
                leafPropertiesLogic.SelectedSubmissionId = submissionId;
                var selectedSubmission = (application.Submissions as SubmissionCollection)?.GetSubmission(leafPropertiesLogic.SelectedSubmissionId);
                leafPropertiesLogic.SelectedSubmission = selectedSubmission;
                if (leafPropertiesLogic.LanguageCodes is null)
                {
                    supportLanguage = false;
                }
                applicationLogic.Dispose();
                leafPropertiesLogic.Dispose();

                return Ok(supportLanguage);
            }
            catch (Exception ex1)
            {
                Log.Fatal("SupportLanguageByRegion throws exception", ex1);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        /// <summary>
        /// Returns EAEUProperties as the logic object reports them after the submission is
        /// selected; no leaf is loaded.
        /// </summary>
        [HttpGet("eaeu/getkey/{applicationId}/{submissionId}")]
        public async Task<IActionResult> SupportEAEU(long applicationId, long submissionId)
        {
            try
            {
                var applicationLogic = this._applicationFunc();
                var leafPropertiesLogic = _leafPropertiesLogicFunc();
                var application = await applicationLogic.GetApplication(applicationId, true).ConfigureAwait(true);
                leafPropertiesLogic.SelectedSubmissionId = submissionId;
                var selectedSubmission = (application.Submissions as SubmissionCollection)?.GetSubmission(leafPropertiesLogic.SelectedSubmissionId);
                leafPropertiesLogic.SelectedSubmission = selectedSubmission;
                var supportEAEU = leafPropertiesLogic.EAEUProperties;
                applicationLogic.Dispose();
                leafPropertiesLogic.Dispose();

                return Ok(supportEAEU);
            }
            catch (Exception ex1)
            {
                Log.Fatal("SupportEAEU throws exception", ex1);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        /// <summary>
        /// Saves only the manually validated state of a leaf. The checks match Put, except that the
        /// leaf id comes from the body, there is no IsChanged or CheckValid step, and the messages
        /// in the result are returned without localization.
        /// </summary>
        [HttpPut("updateValidated")]
        public async Task<IActionResult> UpdateManuallyValidated([FromBody] CustomLeafProperties customLeafProperties)
        {
            var applicationLogic = this._applicationFunc();
            var leafPropertiesLogic = _leafPropertiesLogicFunc();
            try
            {
                if (customLeafProperties.Id == 0)
                {
                    ModelState.AddModelError("NoId", EctdLocalizer["LeafPropertyPad.NoLeafId"]);
                    return BadRequest(ModelState);
                }

                var application = await applicationLogic.GetApplication(customLeafProperties.ApplicationId, true);
                if (application == null)
                {
                    string errMsg = EctdLocalizer["LeafPropertyPad.InvalidApplicationId.1"];
                    ModelState.AddModelError("InvalidApplicationId", string.Format(errMsg, customLeafProperties.ApplicationId));
                    return BadRequest(ModelState);
                }

                leafPropertiesLogic.LeafObject = application.GetLeaf(customLeafProperties.Id);
                if (leafPropertiesLogic.LeafObject == null)
                {
                    ModelState.AddModelError("NoLeafId", EctdLocalizer["LeafPropertyPad.NoLeaf"]);
                    return BadRequest(ModelState);
                }

                var selectedSubmission = (application.Submissions as SubmissionCollection)?.GetSubmission(customLeafProperties.SelectedSubmissionId);
                var ectdNode = _applicationExplorerFunc().GetEctdNode(customLeafProperties.ApplicationId,
                    customLeafProperties.SelectedSubmissionId,
                    customLeafProperties.Id);
                if (selectedSubmission == null)
                {
                    ModelState.AddModelError("NoSelectedSubmission", EctdLocalizer["LeafPropertyPad.NoSelectedSubmission"]);
                    return BadRequest(ModelState);
                }
                leafPropertiesLogic.SelectedSubmission = selectedSubmission;
                leafPropertiesLogic.SelectedNode = ectdNode;

                var apiResult = await leafPropertiesLogic.SaveManuallyValidated(customLeafProperties).ConfigureAwait(true);

                return Ok(apiResult);
            }
            catch (Exception ex1)
            {
                Log.Fatal("UpdateManuallyValidated throws exception", ex1);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
            finally
            {
                applicationLogic.Dispose();
                leafPropertiesLogic.Dispose();
            }
        }

        /// <summary>
        /// Sets the factory delegates to null before base disposal, so nothing more is resolved
        /// through this controller.
        /// </summary>
        public override void Dispose()
        {
            _leafPropertiesLogicFunc = null;
            _applicationFunc = null;
            _applicationExplorerFunc = null;
            base.Dispose();
        }
        private Func<ApplicationExplorer> _applicationExplorerFunc;
        private Func<Application> _applicationFunc;
        private Func<LeafPropertiesLogic> _leafPropertiesLogicFunc;
    }
}
