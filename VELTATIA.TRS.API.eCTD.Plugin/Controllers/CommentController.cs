using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;
using Unity;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;
using NewCommentModel = VELTATIA.TRS.API.eCTD.Plugin.Models.NewCommentModel;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    ///  This provides the services for Comment.
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class CommentController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<Application> _applicationFunc;
        private Func<CommentBusiness> _commentFunc;

        public CommentController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _applicationFunc = () => PluginPackage.PluginContainer.Resolve<Application>();
            _commentFunc = () => PluginPackage.PluginContainer.Resolve<CommentBusiness>();
        }

        [HttpGet("refresh/{appId}/{isCmttCurrentApp}/{isShowClosedCmt}")]
        public async Task<IActionResult> Refresh(long appId, bool isCmttCurrentApp, bool isShowClosedCmt)
        {
            try
            {
                var appBusiness = _applicationFunc();
                IEctdApplication application = null;

                if (appId != 0)
                {
                    application = await appBusiness.GetApplication(appId);
                }

                var commentBusiness = _commentFunc();
                if (application == null && isCmttCurrentApp)
                {
                    var appNotFoundMsg = EctdLocalizer["CommentController.ApplicationNotFound"].Value;
                    return BadRequest(appNotFoundMsg);
                }
                var commentTooltipFormat = this.EctdLocalizer["CommentBusiness.CommentTooptip"];
                TrsCommentNode commentTree = await commentBusiness.RefreshTree(application, isCmttCurrentApp, isShowClosedCmt, commentTooltipFormat.Value);
                if(commentTree == null)
                {
                    var commentNotFoundMsg = EctdLocalizer["CommentController.CommentNotFound"].Value;
                    return BadRequest(commentNotFoundMsg);
                }
                return Ok(commentTree);
            }
            catch(Exception ex)
            {
                Log.Error("Refresh throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("refresh-tree-by-appId/{appId}/{leafId}/{subId}/{module}/{isCmttCurrentApp}/{isShowClosedCmt}")]
        public async Task<IActionResult> RefreshTreeByAppId(long appId, long leafId, long subId, string module, bool isCmttCurrentApp, bool isShowClosedCmt)
        {
            try
            {
                var appBusiness = _applicationFunc();
                IEctdApplication application = await appBusiness.GetApplication(appId);

                var commentBusiness = _commentFunc();
                if (application == null)
                {
                    var appNotFoundMsg = EctdLocalizer["CommentController.ApplicationNotFound"].Value;
                    return BadRequest(appNotFoundMsg);
                }
                var commentTooltipFormat = this.EctdLocalizer["CommentBusiness.CommentTooptip"];
                TrsCommentNode commentTree = await commentBusiness.RefreshTree(application, leafId, subId, module, isCmttCurrentApp, isShowClosedCmt, commentTooltipFormat.Value);
                if (commentTree == null)
                {
                    var commentNotFoundMsg = EctdLocalizer["CommentController.CommentNotFound"].Value;
                    return BadRequest(commentNotFoundMsg);
                }
                return Ok(commentTree);
            }
            catch (Exception ex)
            {
                Log.Error("RefreshTreeByAppId throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("has-comment-delete-priv/{leafId}")]
        public async Task<IActionResult> HasCommentDeletePriv(long leafId)
        {
            try
            {
                var commentBusiness = _commentFunc();
                bool hasPermission = await commentBusiness.CheckUserHasCommentDeletePriv(leafId);
                return Ok(hasPermission);
            }
            catch (Exception ex)
            {
                Log.Error("HasCommentDeletePriv throws exception", ex);
                return StatusCode(500);
            }
        }
        [HttpGet("has-comment-edit-priv/{authorId}")]
        public async Task<IActionResult> HasCommentEditPriv(long authorId)
        {
            bool hasPermission;
            hasPermission = await Task.FromResult(authorId == this.CurrentUser?.UserKey);
            return Ok(hasPermission);
        }

        [HttpDelete("{commentId}/{leafNodeId}")]
        public async Task<IActionResult> DeleteComment(long commentId, long leafNodeId)
        {
            try
            {
                var commentBusiness = _commentFunc();
                Dictionary<string, string> localizeDic = new Dictionary<string, string>();
                localizeDic.Add("CommentBusiness.SendEmailSubjectFormat", EctdLocalizer["CommentBusiness.SendEmailSubjectFormat"].Value);
                localizeDic.Add("CommentBusiness.DeleteComment.Success", EctdLocalizer["CommentBusiness.DeleteComment.Success"].Value);
                localizeDic.Add("CommentBusiness.DeleteComment.SendMailFail", EctdLocalizer["CommentBusiness.DeleteComment.SendMailFail"].Value);
                localizeDic.Add("CommentController.CommentNotFound", EctdLocalizer["CommentController.CommentNotFound"].Value);
                localizeDic.Add("CommentBusiness.SendEmailError.AssignedUserDeleted", EctdLocalizer["CommentBusiness.SendEmailError.AssignedUserDeleted"].Value);
                localizeDic.Add("CommentBusiness.SendEmailError.AssignedGroupDeleted", EctdLocalizer["CommentBusiness.SendEmailError.AssignedGroupDeleted"].Value);
                localizeDic.Add("CommentBusiness.SendEmailError.EmailUnavailable", EctdLocalizer["CommentBusiness.SendEmailError.EmailUnavailable"].Value);
                localizeDic.Add("CommentBusiness.SendEmailError.CurrentEmailInvalid", EctdLocalizer["CommentBusiness.SendEmailError.CurrentEmailInvalid"].Value);
                localizeDic.Add("CommentBusiness.SendEmailError.Config", EctdLocalizer["CommentBusiness.SendEmailError.Config"].Value);
                localizeDic.Add("CommentBusiness.SendEmailError.GroupHasNoEmail", EctdLocalizer["CommentBusiness.SendEmailError.GroupHasNoEmail"].Value);
                var result = await commentBusiness.DeleteComment(commentId, leafNodeId, localizeDic);
                return Ok(result);
            }
            catch(Exception ex)
            {
                Log.Error("DeleteComment throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("comment-types")]
        public async Task<IActionResult> GetCommentTypes()
        {
            try
            {
                var commentBusiness = _commentFunc();
                var result = await commentBusiness.GetCommentTypes();
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetCommentTypes throws exception", ex);
                return StatusCode(500);
            }
        }
        [HttpGet("comment-status/{processType}")]
        public async Task<IActionResult> GetCommentStatus(string processType)
        {
            try
            {
                var commentBusiness = _commentFunc();
                var result = await commentBusiness.GetCommentStatus(processType);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetCommentStatus throws exception", ex);
                return StatusCode(500);
            }
        }
        [HttpGet("send-mail-priv")]
        public async Task<IActionResult> GetSendMailPriv()
        {
            try
            {
                var commentBusiness = _commentFunc();
                var result = await commentBusiness.GetSendMailPriv();
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetSendMailPriv throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("get-users/{leafNodeKey}")]
        public async Task<IActionResult> GetUsers(long leafNodeKey)
        {
            try
            {
                var commentBusiness = _commentFunc();
                var result = await commentBusiness.GetUsers(leafNodeKey);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetUsers throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("get-groups/{leafNodeKey}")]
        public async Task<IActionResult> GetGroups(long leafNodeKey)
        {
            try
            {
                var commentBusiness = _commentFunc();
                var result = await commentBusiness.GetGroups(leafNodeKey);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetGroups throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        public async Task<IActionResult> SaveComment([FromBody]NewCommentModel model)
        {
            try
            {
                var commentBusiness = _commentFunc();
                Dictionary<string, string> localizeDic = new Dictionary<string, string>();
                localizeDic.Add("CommentBusiness.UpdateCommentSuccess", EctdLocalizer["CommentBusiness.UpdateCommentSuccess"].Value);
                localizeDic.Add("CommentBusiness.AddCommentSuccess", EctdLocalizer["CommentBusiness.AddCommentSuccess"].Value);
                localizeDic.Add("CommentBusiness.MainBodyFomat", EctdLocalizer["CommentBusiness.MainBodyFomat"].Value);
                localizeDic.Add("CommentBusiness.SendEmailError.EmailNotAvailable", EctdLocalizer["CommentBusiness.SendEmailError.EmailNotAvailable"].Value);
                localizeDic.Add("CommentBusiness.SendEmailError.CurrentEmailInvalid", EctdLocalizer["CommentBusiness.SendEmailError.CurrentEmailInvalid"].Value);
                localizeDic.Add("CommentBusiness.SendEmailError.Config", EctdLocalizer["CommentBusiness.SendEmailError.Config"].Value);
                var result = await commentBusiness.SaveComment(model, localizeDic);
                return Ok(result);
            }
            catch(Exception ex)
            {
                Log.Error("SaveComment throws exception", ex);
                return StatusCode(500);
            }
        }
        [HttpGet("deleted-comments/{appId}")]
        public async Task<IActionResult> GetDeletedComments(long appId)
        {
            try
            {
                var commentBusiness = this._commentFunc();
                var deletedComments = await commentBusiness.LoadDeletedComments(appId);
                return Ok(deletedComments);
            }
            catch (Exception ex)
            {
                Log.Error("GetDeletedComments throws exception", ex);
                return StatusCode(500);
            }
        }
        [HttpGet("restore-comment/{commentId}")]
        public async Task<IActionResult> RestoreComment(long commentId)
        {
            try
            {
                var commentBusiness = this._commentFunc();
                var isSuccess = await commentBusiness.RestoreComment(commentId);
                return Ok(isSuccess);
            }
            catch (Exception ex)
            {
                Log.Error("RestoreComment throws exception", ex);
                return StatusCode(500);
            }
        }
        [HttpGet("comment-info/{commentId}/{leafId}")]
        public async Task<IActionResult> CommentInfomation(long commentId, long leafId)
        {
            try
            {
                var commentBusiness = _commentFunc();
                var commentNodeInfo=await commentBusiness.GetCommentInfo(commentId,leafId);
                if(commentNodeInfo == null)
                {
                    var commentNotFoundMsg = EctdLocalizer["CommentController.CommentNotFound"].Value;
                    return BadRequest(commentNotFoundMsg);
                }
                return Ok(commentNodeInfo);
            }
            catch (Exception ex)
            {
                Log.Error("CommentInfomation throws exception", ex);
                return StatusCode(500);
            }
        }
        [HttpGet("has-comment-priv")]
        public async Task<IActionResult> CheckCommentPriv()
        {
            try
            {
                var commentBusiness = _commentFunc();
                var hasPriv = await commentBusiness.CheckCommentPriv();
                return Ok(hasPriv);
            }
            catch (Exception ex)
            {
                Log.Error("CheckCommentPriv throws exception", ex);
                return StatusCode(500);
            }
        }
        [HttpGet("leaf/{leafId}")]
        public async Task<IActionResult> GetLeafByLeafId(long leafId)
        {
            try
            {
                LeafNode leaf = null;
                using(var commentFunc = _commentFunc())
                {
                    leaf = await commentFunc.GetLeafByLeafId(leafId);
                }
                return Ok(leaf);
            }
            catch (Exception ex)
            {
                Log.Error("GetLeafByLeafId throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost("reSendEmail")]
        public async Task<IActionResult> ResendEmail([FromBody] NewCommentModel model)
        {
            try
            {
                var commentBusiness = _commentFunc();
                Dictionary<string, string> localizeDic = new Dictionary<string, string>();
                localizeDic.Add("CommentBusiness.MainBodyFomat", EctdLocalizer["CommentBusiness.MainBodyFomat"].Value);
                localizeDic.Add("CommentBusiness.SendEmailError.EmailNotAvailable", EctdLocalizer["CommentBusiness.SendEmailError.EmailNotAvailable"].Value);
                localizeDic.Add("CommentBusiness.SendEmailError.CurrentEmailInvalid", EctdLocalizer["CommentBusiness.SendEmailError.CurrentEmailInvalid"].Value);
                localizeDic.Add("CommentBusiness.SendEmailError.Config", EctdLocalizer["CommentBusiness.SendEmailError.Config"].Value);
                localizeDic.Add("CommentBusiness.ReSendEmailSuccess", EctdLocalizer["CommentBusiness.ReSendEmailSuccess"].Value);
                var result = await commentBusiness.ResendEmail(model, localizeDic);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("SaveComment throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("get-users-groups-application/{appId}/{isUser}")]
        public async Task<IActionResult> GetUsersOrGroupsApplcation(long appId,bool isUser)
        {
            try
            {
                IActionResult result = null;
                var commentFunc = _commentFunc();
                await Task.Factory.StartNew(()=>
                {
                    result = Ok(commentFunc.GetUsersOrGroupsApplcation(appId, isUser));
                });
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("GetUsersOrGroupsApplcation throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}
