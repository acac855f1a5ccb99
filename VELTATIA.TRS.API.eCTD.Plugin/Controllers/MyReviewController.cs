/*
 * Exposes HTTP endpoints over the review pad: each action resolves a Business.Pads.MyReviewPad
 * from the plugin container, checks its input where there is any, calls one synchronous pad method
 * and returns the result as 200. Any exception is logged and turned into an error response through
 * the base InternalServer helper.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Pads;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class MyReviewController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// This is a factory, not a stored instance. Every call resolves the pad from the plugin
        /// container again, so its lifetime is whatever the container registration gives. The type
        /// is written in full because Models also declares a MyReviewPad.
        /// </summary>
        private Func<Business.Pads.MyReviewPad> _myReviewFunc;

        #region  Constructor
        public MyReviewController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _myReviewFunc = () => PluginPackage.PluginContainer.Resolve<Business.Pads.MyReviewPad>();
        }
        #endregion

        [HttpGet("tree")]
        public async Task<IActionResult> Get()
        {
            try
            {
                // Task.FromResult only wraps the value, so GetMyReview runs synchronously before
                // the await, and the await completes at once.
                var result = await Task.FromResult(_myReviewFunc().GetMyReview());
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Get throw error: ", ex);
                return InternalServer(ex);
            }
        }

        [HttpGet("my-review-list")]
        public async Task<IActionResult> GetMyReviewList()
        {
            try
            {
                var result = await Task.FromResult(_myReviewFunc().GetMyReviewList());
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Get throw error: ", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Bulk removal takes the entries from the POST body, while the HttpDelete action below
        /// removes a single entry by id.
        /// </summary>
        [HttpPost("delete")]
        public async Task<IActionResult> DeleteMyReview([FromBody] List<Models.MyReviewPad> myReviewList)
        {
            try
            {
                // A missing or empty body is rejected with 400 before the pad is resolved.
                if (myReviewList == null || myReviewList.Count == 0)
                {
                    return BadRequest();
                }

                var result = await Task.FromResult(_myReviewFunc().DeleteMultipleMyReview(myReviewList));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteMyReview throw error: ", ex);
                return InternalServer(ex);
            }
        }

        [HttpPost("add")]
        public async Task<IActionResult> AddMyReview([FromBody] Models.MyReviewPad myReview)
        {
            try
            {
                // An entry must carry its Leaf; without it the request is rejected with 400.
                if (myReview == null || myReview.Leaf == null)
                {
                    return BadRequest();
                }

                var result = await Task.FromResult(_myReviewFunc().AddNewMyReview(myReview));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("AddMyReview throw error: ", ex);
                return InternalServer(ex);
            }
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete(long id)
        {
            try
            {
                // Only negative ids are rejected, so zero still reaches the pad.
                if (id < 0)
                {
                    return BadRequest();
                }
                var result = await Task.FromResult(_myReviewFunc().DeleteMyReview(id));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Get throw error: ", ex);
                return InternalServer(ex);
            }
        }
    }
}
