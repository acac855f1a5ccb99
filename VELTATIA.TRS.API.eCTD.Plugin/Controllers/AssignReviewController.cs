namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading.Tasks;
    using VELTATIA.TRS.API.eCTD.Plugin.Business;
    using VELTATIA.TRS.API.eCTD.Plugin.Models;
    using VELTATIA.TRS.Common.Core.Interface;
    using log4net;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using global::Unity;
    using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;

    [Route("api/ectd/[controller]")]
    public class AssignReviewController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<Application> _applicationFunc;
        private Func<AssignReview> _assignReviewFunc;
        private readonly Func<LeafObject> _leafObjectLogic;

        public AssignReviewController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _applicationFunc = () => PluginPackage.PluginContainer.Resolve<Application>();
            _assignReviewFunc = () => PluginPackage.PluginContainer.Resolve<AssignReview>();
            _leafObjectLogic = () => PluginPackage.PluginContainer.Resolve<LeafObject>();
        }

        [HttpGet]
        [Route("{appId}/{nodekey}")]
        public async Task<IActionResult> LoadAssignReview(long appId, long nodekey)
        {
            try
            {
                IEctdApplication app;
                using (var appService = _applicationFunc())
                {
                    app = await appService.GetApplication(appId);
                }
                if (app == null)
                {
                    var message = EctdLocalizer["AssignReviewController.ApplicationNotFound"].Value;
                    return BadRequest(message);
                }

                object assignReview = null;
                using (var assignReviewFunc = _assignReviewFunc())
                {
                    assignReview = await assignReviewFunc.AssignReviewLoad(app, nodekey);
                }
                if (assignReview == null)
                {
                    var message = EctdLocalizer["AssignReviewController.AssignReviewhNotFound"].Value;
                    return BadRequest(message);
                }
                return Ok(assignReview);
            }
            catch (Exception ex)
            {
                Log.Error("LoadAssignReview throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Save assignment users
        /// </summary>
        [HttpPost]
        [Route("{appId}/{addToMyReview}/{nodekey}")]
        public async Task<IActionResult> SaveAssignReview(long appId, [FromBody] List<AssignReviewModel> assignedUsers, bool addToMyReview, long nodeKey)
        {
            try
            {
                IEctdApplication app;
                using (var appService = _applicationFunc())
                {
                    app = await appService.GetApplication(appId);
                }
                if (app == null)
                {
                    var message = EctdLocalizer["AssignReviewController.ApplicationNotFound"].Value;
                    return BadRequest(message);
                }
                object result = null;
                using (var assignReviewFunc = _assignReviewFunc())
                {
                    using (var leafObjectLogic = _leafObjectLogic())
                    {
                        ILeafObject leafObject = await leafObjectLogic.GetLeafObject(appId, nodeKey);
                        result = await assignReviewFunc.AssignReviewSave(app, assignedUsers, addToMyReview, leafObject);
                    }
                }

                if (result == null)
                {
                    var message = EctdLocalizer["AssignReviewController.AssignReviewhNotFound"].Value;
                    return BadRequest(message);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("SaveAssignReview throws exception", ex);
                return InternalServer(ex);
            }
        }
    }
}
