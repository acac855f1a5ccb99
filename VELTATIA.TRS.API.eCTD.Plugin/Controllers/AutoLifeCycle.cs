/*
 * Exposes the automatic lifecycle operations for eCTD submissions as HTTP endpoints under
 * api/ectd/AutoLifeCycle. Every action calls the stored factory delegate to get a
 * Business.AutoLifeCycle from the plugin's Unity container. It then passes the route, query or
 * body values straight through and returns 200 with the awaited result. Any exception is logged
 * and turned into a response by the base controller's InternalServer. The controller holds no
 * state of its own beyond the delegate, which Dispose clears.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.API.Core.Resources;
using System.Collections.Generic;
using VELTATIA.TRS.API.eCTD.Plugin.Models;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// AutoLifeCycle Controller
    /// </summary>
    /// <seealso cref="VELTATIA.TRS.API.eCTD.Plugin.Controllers.EctdBaseController" />
    [Route("api/ectd/[controller]")]
    public class AutoLifeCycle : EctdBaseController
    {
        /// <summary>
        /// The AutoLifeCycle logic check out function
        /// use to prevent object disposed on finishing request to API
        /// </summary>
        private Func<Business.AutoLifeCycle> _autoLifeCycleFunc;

        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoLifeCycle" /> class.
        /// </summary>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        /// <param name="localizer">The localizer.</param>
        public AutoLifeCycle(IHttpContextAccessor httpContextAccessor, IStringLocalizer<CommonResource> localizer) : base(httpContextAccessor)
        {
            // The lambda is stored rather than resolved here, so resolution happens each time an
            // action invokes it during the request. What lifetime the returned object has depends
            // on how the container registers it.
            _autoLifeCycleFunc = () => PluginPackage.PluginContainer.Resolve<Business.AutoLifeCycle>();
        }

        /// <summary>
        /// Get Auto LifeCycle Candidates
        /// </summary>
        /// <param name="applicationKey"></param>
        /// <param name="submissionKey"></param>
        /// <param name="selectedLeavesId"></param>
        /// <param name="isSubmissionWide"></param>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("getAutoLifeCycleCandidates/{applicationKey}/{submissionKey}/{selectedLeavesId}/{isSubmissionWide}")]
        public async Task<IActionResult> GetAutoLifeCycleCandidates(long applicationKey, long submissionKey, string selectedLeavesId, bool isSubmissionWide, CancellationToken cancelToken)
        {
            try
            {
                // Cancellation is checked only here, before the work starts, and an already
                // cancelled request gets 204 instead of an error. The token is not passed to the
                // business call, so cancelling after this check does not stop it.
                if (cancelToken.IsCancellationRequested)
                    return NoContent();
                // selectedLeavesId reaches the business layer as the raw route segment string,
                // without parsing here. isSubmissionWide is bound from the route text, such as
                // "true" or "false".
                var results = await _autoLifeCycleFunc().GetLifecycleCandidates(applicationKey, submissionKey, selectedLeavesId, isSubmissionWide);
                return Ok(results);
            }
            catch (Exception e)
            {
                // The exception object goes to log4net as a separate argument, so the stack trace
                // is logged along with the message.
                Log.Error("GetAutoLifeCycleCandidates throws exception", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// GET endpoint that returns the AutoLifeCycleModel for one leaf, identified by
        /// application, submission and leaf keys.
        /// </summary>
        [HttpGet]
        [Route("getLeafProperties/{applicationKey}/{submissionKey}/{leafId}")]
        public async Task<IActionResult> GetLeafProperties(long applicationKey, long submissionKey, long leafId)
        {
            try
            {
                // The result is returned as-is, so a null from the business layer still produces a
                // 200 response.
                AutoLifeCycleModel result = await _autoLifeCycleFunc().GetLeafProperties(applicationKey, submissionKey, leafId);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetLeafProperties throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// The route segment is getVirtualLinkBookmark, while the C# method and its log text use
        /// GetLinkBookmark. Callers must use the route name.
        /// </summary>
        [HttpGet]
        [Route("getVirtualLinkBookmark/{applicationKey}/{submissionKey}/{parentLeafId}/{leafId}")]
        public async Task<IActionResult> GetLinkBookmark(long applicationKey, long submissionKey, long parentLeafId, long leafId)
        {
            try
            {
                var result = await _autoLifeCycleFunc().GetVirtualLinkBookmark(applicationKey, submissionKey, parentLeafId, leafId);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetLinkBookmark throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// The keys come from the query string and the leaves from the JSON body, so a client
        /// sends, for example, POST performLifeCycle?applicationKey=1&amp;submissionKey=2 with an
        /// array of AutoLifeCycleModel.
        /// </summary>
        [HttpPost]
        [Route("performLifeCycle")]
        public async Task<IActionResult> PerformLifeCycle([FromQuery] long applicationKey
        , [FromQuery] long submissionKey
        , [FromBody] List<AutoLifeCycleModel> selectedLeaves)
        {
            try
            {
                var result = await _autoLifeCycleFunc().PerformLifeCycle(applicationKey, submissionKey, selectedLeaves);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"PerformLifeCycle throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Uses the same query-plus-body binding as performLifeCycle. Here the body lists candidate
        /// leaves whose files are checked against the output folder.
        /// </summary>
        [HttpPost]
        [Route("checkFileExistsInOutputFolder")]
        public async Task<IActionResult> CheckFileExistsInOutputFolder([FromQuery] long applicationKey
            , [FromQuery] long submissionKey
            , [FromBody] List<AutoLifeCycleModel> candidates)
        {
            try
            {
                var result = await _autoLifeCycleFunc().CheckFileExistsInOutputFolder(applicationKey, submissionKey, candidates);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"CheckFileExistsInOutputFolder throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Takes the same input shape as performLifeCycle and returns the business layer's
        /// validation result for the candidates.
        /// </summary>
        [HttpPost]
        [Route("validateLeaves")]
        public async Task<IActionResult> ValidateLeaves([FromQuery] long applicationKey
            , [FromQuery] long submissionKey
            , [FromBody] List<AutoLifeCycleModel> candidates)
        {
            try
            {
                var result = await _autoLifeCycleFunc().ValidateLeaves(applicationKey, submissionKey, candidates);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("ValidateLeaves throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Release objects
        /// </summary>
        public override void Dispose()
        {
            // The delegate is cleared before the base cleanup runs. Any action invoked on this
            // instance afterwards would fail inside its try block and go to InternalServer.
            _autoLifeCycleFunc = null;
            base.Dispose();
        }
    }
}
