/*
 * Serves read-only lookups over HTTP GET under the api/Comment route: comment types, comment
 * statuses filtered by a process type taken from the URL, users and groups. Each action runs one
 * synchronous business call on a task started through Task.Factory.StartNew and stores the 200
 * response in a local that the lambda captures. It returns that response after the await, and an
 * exception from the business call comes back out at the await and lands in the action's catch.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Business;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/[controller]")]
    public class CommentController : BaseController
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Both fields wrap the constructor-injected instances, so every call through them returns
        /// that same object rather than building a new one.
        /// </summary>
        private Func<CommentBusiness> _commentService;
        private Func<UserBusiness> _userService;
        /// <summary>
        /// The constructor initialize service for comment and user.
        /// </summary>
        /// <param name="httpContextAccessor"></param>
        /// <param name="commentService"></param>
        /// <param name="userService"></param>
        public CommentController(IHttpContextAccessor httpContextAccessor, CommentBusiness commentService, UserBusiness userService) : base(httpContextAccessor)
        {
            _commentService = () => commentService;
            _userService = () => userService;
        }

        /// <summary>
        /// Get list of comment types
        /// </summary>
        /// <returns></returns>
        [HttpGet("comment-types")]
        public async Task<IActionResult> GetCommentTypes()
        {
            // Stays null until the lambda runs; it is only read after the await, so the assignment
            // made on the worker task is in place by then.
            IActionResult result = null;
            try
            {
                await Task.Factory.StartNew(() => { result = Ok(_commentService().GetCommentTypes()); });
                return result;
            }
            catch (Exception e)
            {
                Log.Error("GetCommentTypes throws exception", e);
                // Any failure is logged and answered with a bare status 500.
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get list of comment status
        /// </summary>
        /// <returns></returns>
        [HttpGet("comment-status/{processType}")]
        public async Task<IActionResult> GetCommentStatus(string processType)
        {
            IActionResult result = null;
            try
            {
                // processType is bound from the last route segment, e.g. GET
                // api/Comment/comment-status/X passes "X", and it reaches GetCommentStatus with no
                // check here.
                await Task.Factory.StartNew(() => { result = Ok(_commentService().GetCommentStatus(processType)); });
                return result;
            }
            catch (Exception e)
            {
                Log.Error("GetCommentStatus throws exception", e);
                return StatusCode(500);
            }
        }
        [HttpGet("get-users")]
        public async Task<IActionResult> GetUsers()
        {
            IActionResult result = null;
            try
            {
                // Users and groups come from the user service, not the comment service, though
                // they are served under this controller's route.
                await Task.Factory.StartNew(() => { result = Ok(_userService().GetUsers()); });
                return result;
            }
            catch (Exception e)
            {
                Log.Error("GetUsers throws exception", e);
                return StatusCode(500);
            }
        }

        [HttpGet("get-groups")]
        public async Task<IActionResult> GetGroups()
        {
            IActionResult result = null;
            try
            {
                await Task.Factory.StartNew(() => { result = Ok(_userService().GetGroups()); });
                return result;
            }
            catch (Exception e)
            {
                Log.Error("GetGroups throws exception", e);
                return StatusCode(500);
            }
        }
    }
}
