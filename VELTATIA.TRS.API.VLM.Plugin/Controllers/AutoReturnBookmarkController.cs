/*
 * Exposes two endpoints for automatic return bookmarks: one creates a bookmark for a DMS document,
 * and the other shifts the sort order of root bookmarks. Each request resolves a fresh
 * AutoReturnBookmark from the plugin container, uses it inside a using block so it is disposed
 * when the action ends, and times the work with a web-service log timer. Model-state checks run
 * before the try, and any exception inside the try is logged and answered with a plain 500.
 */
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Enums;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Unity;
using VELTATIA.TRS.Common.PDF.Vlm.Business;
using VELTATIA.TRS.API.VLM.Plugin.Models;


namespace VELTATIA.TRS.API.VLM.Plugin.Controllers
{
    [Route("api/vlm/[controller]")]
    public class AutoReturnBookmarkController : VlmBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This is invoked once per request, and the action owns the instance it returns and
        /// disposes it.
        /// </summary>
        private Func<AutoReturnBookmark> _autoReturnBookmarkFunc;

        public AutoReturnBookmarkController(IHttpContextAccessor httpContextAccessor, IConfiguration configuration) : base(httpContextAccessor, configuration)
        {
            _autoReturnBookmarkFunc = () => PluginPackage.PluginContainer.Resolve<AutoReturnBookmark>();
        }

        [HttpPost]
        [Route("CreateBookmark")]
        public async Task<IActionResult> CreateBookmark(
            [FromBody] AutoReturnBookmarkModel requestModel
        )
        {
            #region model validation
            // Validation sits outside the try, so an exception thrown while logging it is not
            // caught here.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(CreateBookmark), Log, ModelState);
                return BadRequest(ModelState);
            }
            #endregion model validation

            try
            {
                ApplicationType appType;
                // The parse result is ignored: text that does not parse leaves appType at
                // default(ApplicationType) and creation still goes ahead, and numeric text parses
                // even to a value with no named member.
                Enum.TryParse(requestModel.AppType.ToString(), out appType);
                // The timer is disposed, and so stops, however the block is left, including by the
                // return or an exception.
                using (LogTimerFactory.WebServiceTimer(Log, nameof(CreateBookmark)))
                {
                    using (var autoReturnBookmark = _autoReturnBookmarkFunc())
                    {
                        // The bookmark is created on behalf of the authenticated user, with
                        // overwrite, indent and order settings taken from the request.
                        var createBookmarkResult = autoReturnBookmark.CreateBookmark(requestModel.OverWrite, requestModel.DoNotOverWriteIfChildBookmarks,
                            requestModel.Indent, requestModel.Order, requestModel.BookmarkInfo,
                            requestModel.DmsInfo, appType, CurrentUser.UserName);

                        // Returning inside the usings disposes the business object and the timer
                        // after the result is computed.
                        return Ok(createBookmarkResult);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(CreateBookmark)} throw exception", ex);
                // Returns a bare 500, unlike the annotation controller, which uses InternalServer.
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        /// <summary>
        /// The increase value comes from the URL segment; a segment that is not an integer causes a
        /// binding error, which the model-state check answers with 400.
        /// </summary>
        [HttpPost]
        [Route("UpdateRootBookmarkSortOrder/{increase}")]
        public async Task<IActionResult> UpdateRootBookmarkSortOrder(
            [FromBody] DmsInfo requestModel,
            int increase
        )
        {
            #region model validation
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(UpdateRootBookmarkSortOrder), Log, ModelState);
                return BadRequest(ModelState);
            }
            #endregion model validation

            try
            {
                using (LogTimerFactory.WebServiceTimer(Log, nameof(UpdateRootBookmarkSortOrder)))
                {
                    using (var autoReturnBookmark = _autoReturnBookmarkFunc())
                    {
                        // The requested change and the document identity are passed through
                        // unchanged; the result is returned as is.
                        var updateBookmarkResult = autoReturnBookmark.UpdateRootBookmarkSortOrder(requestModel, increase);

                        return Ok(updateBookmarkResult);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(UpdateRootBookmarkSortOrder)} throw exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }
    }
}
