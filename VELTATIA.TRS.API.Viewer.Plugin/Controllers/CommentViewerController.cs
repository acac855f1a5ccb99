/*
 * Exposes the viewer's HTTP endpoints for dossier comments: saving, deleting and restoring
 * comments, building the comment tree, listing deleted comments, reading and exporting audit
 * history, looking up users and groups, resending emails and producing notifications. Each action
 * takes its input from the route or the JSON body. Many actions first copy localized message texts
 * into a dictionary keyed by resource name. The action then hands everything to the injected
 * CommentViewerBusiness, which does the actual work, and wraps its answer in an HTTP result. Every
 * action catches its own exceptions, logs them through one of the two static log4net loggers and
 * answers 500.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Helper;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Comment;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token resolves to the class name without its "Controller" suffix, so every
    /// action here sits under api/viewer/CommentViewer. With [ApiController], an invalid model or a
    /// route value that cannot bind, such as a non-numeric id, yields an automatic 400 before the
    /// action runs.
    /// </summary>
    [Route("api/viewer/[controller]")]
    [ApiController]
    public class CommentViewerController : ViewerBaseController
    {
        /// <summary>
        /// All comment logic is delegated to this business object; the controller keeps no
        /// per-request state of its own, only these readonly injected services.
        /// </summary>
        private readonly CommentViewerBusiness _commentViewerBusiness;
        private readonly ApiUserService _apiUserService;
        private readonly ApiLoginService _apiLoginService;
        /// <summary>
        /// Static logger used by most actions; the Log field at the bottom of the class is a second
        /// logger for the same type and is used by the remaining actions.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(CommentViewerController));
        private readonly Func<IDmsMetaRepository> _dmsMetaRepositoryFunc;

        /// <summary>
        /// Dependencies come from the DI container; the accessor is passed to the base class, which
        /// supplies ViewerLocalizer and CommonLocalizer used below.
        /// </summary>
        public CommentViewerController(IHttpContextAccessor httpContextAccessor,
            Func<IDmsMetaRepository> dmsMetaRepositoryFunc, CommentViewerBusiness commentViewerBusiness, ApiUserService apiUserService, ApiLoginService apiLoginService) : base(
            httpContextAccessor)
        {
            _dmsMetaRepositoryFunc = dmsMetaRepositoryFunc;
            _commentViewerBusiness = commentViewerBusiness;
            _apiLoginService = apiLoginService;
            _apiUserService = apiUserService;
        }

        [HttpPost]
        public async Task<IActionResult> SaveComment([FromBody] NewCommentViewerInputModel model)
        {
            try
            {
                // Resource names are used both as the localizer key and as the dictionary key, so
                // the business layer looks texts up under the same names it would use with the
                // localizer.
                var resources = new Dictionary<string, string>
                {
                    {
                        "CommentBusiness.UpdateCommentSuccess", ViewerLocalizer["CommentBusiness.UpdateCommentSuccess"].Value
                    },
                    {
                        "CommentBusiness.AddCommentSuccess", ViewerLocalizer["CommentBusiness.AddCommentSuccess"].Value
                    },
                    {"CommentBusiness.MainBodyFomat", ViewerLocalizer["CommentBusiness.MainBodyFomat"].Value},
                    {
                        "CommentBusiness.SendEmailError.EmailNotAvailable",
                        ViewerLocalizer["CommentBusiness.SendEmailError.EmailNotAvailable"].Value
                    },
                    {
                        "CommentBusiness.SendEmailError.CurrentEmailInvalid",
                        ViewerLocalizer["CommentBusiness.SendEmailError.CurrentEmailInvalid"].Value
                    },
                    {
                        "CommentBusiness.SendEmailError.Config", ViewerLocalizer["CommentBusiness.SendEmailError.Config"].Value
                    },
                    {
                        "SendEmail.SystemName",
                        ViewerLocalizer["SendEmail.SystemName"].Value
                    }
                };
                
                // Awaited before building the response, so a failure inside the business call
                // lands in the catch below and becomes a 500 rather than a partial result.
                var save = await _commentViewerBusiness.SaveComment(model, resources);

                IActionResult result = null;
                // Ok() runs inside a thread-pool task that writes into the captured result
                // variable; awaiting the task guarantees the assignment has happened before result
                // is returned.
                await Task.Factory.StartNew( () =>
                {
                    result = Ok(save);

                });

                return result;
            }
            catch (Exception e)
            {
                // The exception goes only to the log; the client gets a bare 500 with no message
                // body.
                _log.Error("SaveComment throws exception",e);
                return StatusCode(500);
            }
        }

        [HttpPost("refresh-tree-by-appId")]
        public async Task<IActionResult> RefreshTreeByAppId([FromBody] RequestCommentModel request)
        {
            try
            {
                var toolTipFormat = ViewerLocalizer["CommentBusiness.CommentTooptip"].Value;
                // TimeZoneId, SequenceNumber and Task are left at their defaults here, unlike
                // GetCommentByTaskId, so the tree is built for the whole dossier.
                var refreshOption = new RefreshTreeOptions
                {
                    DossierKey = request.DossierKey,
                    IsCmttCurrentApp = request.isCmttCurrentApp,
                    IsShowClosedCmt = request.isShowClosedCmt,
                    ToolTipFormat = toolTipFormat,
                    DossierType = request.DossierType
                };
                var treeComments =
                    await _commentViewerBusiness.RefreshTree(refreshOption);

                // A null tree from the business layer is treated as "no comments found" and
                // answered with 400 carrying the localized not-found text, not with an empty 200.
                if (treeComments == null)
                {
                    string cmtNotFound = ViewerLocalizer["CommentController.CommentNotFound"].Value;
                    return BadRequest(cmtNotFound);
                }

                IActionResult result = null;
                await Task.Factory.StartNew( () =>
                {
                    result = Ok(treeComments);

                });

                return result;
            }
            catch (Exception e)
            {
                _log.Error("RefreshTreeByAppId throws exception",e);
                return StatusCode(500);
            }
        }
         [HttpPost("get-comment-by-task-id")]
        public async Task<IActionResult> GetCommentByTaskId([FromBody] RequestCommentByTaskModel request)
        {
            try
            {
                // The time zone of the logged-in user is resolved first so the business layer can
                // present dates in that user's zone.
                string timeZoneId = this._apiUserService.GetCurrentTimeZoneUser(this._apiLoginService.User);
                // Same options as RefreshTreeByAppId plus the user's time zone, the sequence
                // number and a TaskFilter built from the request's task id, status and dates,
                // which narrows the tree to that task.
                var refreshOption = new RefreshTreeOptions
                {
                    DossierKey = request.DossierKey,
                    IsCmttCurrentApp = request.isCmttCurrentApp,
                    IsShowClosedCmt = request.isShowClosedCmt,
                    ToolTipFormat = ViewerLocalizer["CommentBusiness.CommentTooptip"].Value,
                    DossierType = request.DossierType,
                    TimeZoneId = timeZoneId,
                    SequenceNumber = request.SequenceNumber,
                    Task = new TaskFilter
                    {
                        TaskId = request.TaskId,
                        Status = request.StatusTask,
                        CreateDate = request.CreateDate,
                        ModifiedDate = request.ModifiedDate
                        
                    }
                };
                var toolTipFormat = ViewerLocalizer["CommentBusiness.CommentTooptip"].Value;
                var treeComments =
                    await _commentViewerBusiness.RefreshTree(refreshOption);

                if (treeComments == null)
                {
                    string cmtNotFound = ViewerLocalizer["CommentController.CommentNotFound"].Value;
                    return BadRequest(cmtNotFound);
                }

                IActionResult result = null;
                await Task.Factory.StartNew( () =>
                {
                    result = Ok(treeComments);

                });

                return result;
            }
            catch (Exception e)
            {
                _log.Error("RefreshTreeByAppId throws exception",e);
                return StatusCode(500);
            }
        }
        
        /// <summary>
        /// Both segments must parse as long; for example DELETE .../42/7 deletes comment 7 in
        /// dossier 42.
        /// </summary>
        [HttpDelete("{dossierKey}/{commentId}")]
        public async Task<IActionResult> DeleteComment(long dossierKey, long commentId)
        {
            try
            {
                // Delete needs its own set of texts, covering the email subject, success, mail
                // failure, not-found and the reasons a notification email could not be sent.
                var resources = new Dictionary<string, string>
                {
                    {"CommentBusiness.SendEmailSubjectFormat", ViewerLocalizer["CommentBusiness.SendEmailSubjectFormat"].Value},
                    {"CommentBusiness.DeleteComment.Success", ViewerLocalizer["CommentBusiness.DeleteComment.Success"].Value},
                    {"CommentBusiness.DeleteComment.SendMailFail", ViewerLocalizer["CommentBusiness.DeleteComment.SendMailFail"].Value},
                    {"CommentController.CommentNotFound", ViewerLocalizer["CommentController.CommentNotFound"].Value},
                    {"CommentBusiness.SendEmailError.AssignedUserDeleted", ViewerLocalizer["CommentBusiness.SendEmailError.AssignedUserDeleted"].Value},
                    {"CommentBusiness.SendEmailError.AssignedGroupDeleted", ViewerLocalizer["CommentBusiness.SendEmailError.AssignedGroupDeleted"].Value},
                    {"CommentBusiness.SendEmailError.EmailUnavailable", ViewerLocalizer["CommentBusiness.SendEmailError.EmailUnavailable"].Value},
                    {"CommentBusiness.SendEmailError.CurrentEmailInvalid", ViewerLocalizer["CommentBusiness.SendEmailError.CurrentEmailInvalid"].Value},
                    {"CommentBusiness.SendEmailError.Config", ViewerLocalizer["CommentBusiness.SendEmailError.Config"].Value}
                };
                
                var delete = await _commentViewerBusiness.DeleteComment(dossierKey, commentId, resources);

                IActionResult result = null;
                await Task.Factory.StartNew( () =>
                {
                    result = Ok(delete);

                });

                return result;
            }
            catch (Exception e)
            {
                _log.Error("DeleteComment throws exception",e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// No [FromBody] is given, but [ApiController] infers the body as the source for this
        /// complex parameter.
        /// </summary>
        [HttpPost("get-history")]
        public async Task<IActionResult> GetHistoryList(GetHistoryCommentModel request)
        {
            try
            {
	            // HistoryType must match a CommentAuditTrailSubjectType name exactly, since the
	            // case-sensitive overload is used, or be a numeric string; a null or unknown name
	            // makes TryParse return false and the action answer 400.
	            if (Enum.TryParse(request.HistoryType, out CommentAuditTrailSubjectType type))
	            {
		            var result = await _commentViewerBusiness.GetHistoryList(request.DossierKey, request.HistoryObjectId, type, request.Version, request.Region);

		            return Ok(result);
	            }

	            return BadRequest();
            }
            catch (Exception e)
            {
                Log.Error("GetHistoryList throw error: ", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Only trailing optional segments can be left out: a URL ending at historyObjectId binds
        /// version and region as null, and region cannot be given without version.
        /// </summary>
        [HttpGet("export-history/{dossierKey}/{historyType}/{historyObjectName}/{historyObjectId}/{version?}/{region?}")]
        public async Task<IActionResult> ExportHistory(long dossierKey, string historyType, string historyObjectName, long historyObjectId, string version = null, string region = null)
        {
            try
            {
	            if (Enum.TryParse(historyType, out CommentAuditTrailSubjectType type))
	            {
		            var xmlDoc = await _commentViewerBusiness.ExportAsXml(dossierKey, type, historyObjectName, historyObjectId, version, region);
		            // The XML text is encoded as UTF-16 little-endian via Encoding.Unicode,
		            // without a byte-order mark, so clients must decode it with that encoding.
		            var stream = new MemoryStream(Encoding.Unicode.GetBytes(xmlDoc.OuterXml));

					// FileStreamResult disposes the MemoryStream after writing it; no download
					// file name is set, so only the content type goes with the bytes.
					return File(stream, "application/octet-stream");
				}

				return BadRequest();
            }
            catch (Exception e)
            {
                Log.Error("ExportHistory throw error: ", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Unlike the actions above, the failure path here returns the exception message in the 500
        /// body.
        /// </summary>
        [HttpPost("deleted-comments")]
        public async Task<IActionResult> GetDeletedComments([FromBody] RequestCommentModel request)
        {
            try
            {
                IActionResult result = null;
                var deletedComments =
                        await _commentViewerBusiness.GetDeletedComments(request.DossierKey, request.DossierType);
                await Task.Factory.StartNew( () =>
                {
                    result = Ok(deletedComments);

                });

                return result;
            }
            catch (Exception e)
            {
                _log.Error("GetDeletedComments throw exception", e);
                return StatusCode(500, e.Message);
            }
        }

        [HttpPost("restore-comment")]
        public async Task<IActionResult> RestoreComment([FromBody] RequestCommentModel request)
        {
            try
            {
                IActionResult result = null;
                // Only the not-found text is needed, for the case where the comment to restore
                // does not exist.
                var resources = new Dictionary<string, string>
                {
                    {"CommentController.CommentNotFound", ViewerLocalizer["CommentController.CommentNotFound"].Value}
                };
                
                // The result of the restore is returned as-is in a 200; any not-found case is
                // reported inside that payload using the text above.
                var deletedComments =
                        await _commentViewerBusiness.RestoreComment(request.DossierKey, request.CommentId, resources);


                await Task.Factory.StartNew( () =>
                {
                    result = Ok(deletedComments);

                });

                return result;
            }
            catch (Exception e)
            {
                _log.Error("RestoreComment throw exception", e);
                return StatusCode(500, e.Message);
            }
        }

        [HttpPost("get-leaf-info")]
        public async Task<IActionResult> GetLeafInfo([FromBody] RequestCommentModel request)
        {
            try
            {
                var result =
                    await _commentViewerBusiness.GetLeafInfo(request.LeafInfo, request.DossierKey,
                        request.SequenceNumber, request.Module, request.DossierType, request.SectionPath, request.ActionType);
                return Ok(result);
            }
            catch (Exception e)
            {
                _log.Error("GetLeafInfo throws exception", e);
                return StatusCode(500);
            }
        }

        [HttpPost("get-comment-info")]
        public async Task<IActionResult> GetCommentInfo([FromBody] CommentInfoRequestModel commentInfoRequestModel)
        {
            try
            {
                var resources = new Dictionary<string, string>();

                // ResourcesHelper builds the full resource set from ViewerLocalizer, replacing the
                // empty dictionary created just before.
                resources = ResourcesHelper.GetResource(ViewerLocalizer);

                // DossierType is passed separately even though it comes from the same request
                // model.
                var result =
                    await _commentViewerBusiness.GetCommentInfo(commentInfoRequestModel, resources,
                        commentInfoRequestModel.DossierType);
                return Ok(result);
            }
            catch (Exception e)
            {
                _log.Error("GetCommentInfo throws exception", e);
                return StatusCode(500);
            }
        }

        [HttpPost("get-users")]
        public async Task<IActionResult> GetUsers([FromBody] RequestCommentModel request)
        {
            try
            {
                IActionResult result = null;
                // Here the business call itself runs on the thread-pool task, so an exception from
                // GetUsers faults the task and is rethrown by the await into the catch below.
                await Task.Factory.StartNew( () =>
                {
                    result = Ok(_commentViewerBusiness.GetUsers(request.DossierKey));

                });

                return result;
            }
            catch (Exception e)
            {
                Log.Error("GetUsers throws exception", e);
                return StatusCode(500);
            }
        }

        [HttpPost("get-groups")]
        public async Task<IActionResult> GetGroups([FromBody] RequestCommentModel request)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew( () =>
                {
                    // Same pattern as GetUsers: the lookup runs inside the task, and its failures
                    // reach the catch through the await.
                    result = Ok(_commentViewerBusiness.GetGroups(request.DossierKey));

                });

                return result;
            }
            catch (Exception e)
            {
                Log.Error("GetGroups throws exception", e);
                return StatusCode(500);
            }
        }

        [HttpPost("reSendEmail")]
        public async Task<IActionResult> ResendEmail([FromBody] NewCommentViewerInputModel model)
        {
            try
            {
                // Resend uses the email body format and error texts from SaveComment plus its own
                // success text, but not the add/update success texts.
                var resources = new Dictionary<string, string>
                {
                    {"CommentBusiness.MainBodyFomat", ViewerLocalizer["CommentBusiness.MainBodyFomat"].Value},
                    {
                        "CommentBusiness.SendEmailError.EmailNotAvailable", 
                        ViewerLocalizer["CommentBusiness.SendEmailError.EmailNotAvailable"].Value
                    },
                    {
                        "CommentBusiness.SendEmailError.CurrentEmailInvalid",
                        ViewerLocalizer["CommentBusiness.SendEmailError.CurrentEmailInvalid"].Value
                    },
                    {
                        "CommentBusiness.SendEmailError.Config",
                        ViewerLocalizer["CommentBusiness.SendEmailError.Config"].Value
                    },
                    {
                        "CommentBusiness.ReSendEmailSuccess",
                        ViewerLocalizer["CommentBusiness.ReSendEmailSuccess"].Value
                    }
                };
                var res = await _commentViewerBusiness.ResendEmail(model, resources);
                return Ok(res);
            }
            catch (Exception e)
            {
                Log.Error("SaveComment throws exception",e);
                return StatusCode(500);
            }
        }
        [HttpPost,Route("getNotify")]
        public async Task<IActionResult> GetCommentNotify([FromBody] NewCommentViewerModel model)
        {
            try
            {
                // This text comes from CommonLocalizer rather than ViewerLocalizer, so it is
                // looked up in the shared resources.
                var resources = new Dictionary<string, string>
                {
                    {
                        "Notify.MainBodyFomat", CommonLocalizer["Notify.MainBodyFomat"].Value
                    }
                };

                // CommentNotify is called synchronously without await, so the method completes
                // synchronously and whatever it returns is serialized directly.
                var save = _commentViewerBusiness.CommentNotify(model, resources);

                return Ok(save);
            }
            catch (Exception e)
            {
                _log.Error("GetCommentNotify throws exception",e);
                return StatusCode(500);
            }
        }
        [HttpPost("get-list-comment-user")]
        public async Task<IActionResult> GetListCommentOfUserOnDocument([FromBody] RequestCommentModel request)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew( () =>
                {
                    // The list is filtered by dossier, leaf, sequence number and dossier type, and
                    // it runs inside the task so that its exceptions are caught below.
                    result = Ok(_commentViewerBusiness.GetListCommentOfUser(request.DossierKey, request.LeafInfo,
                        request.SequenceNumber, request.DossierType));

                });

                return result;
            }
            catch (Exception e)
            {
                Log.Error("GetListCommentOfUserOnDocument throws exception", e);
                return StatusCode(500);
            }
        }
        

        /// <summary>
        /// GetCurrentMethod inside this static initializer reports the type's static constructor,
        /// whose DeclaringType is this controller, so this logger has the same name as _log.
        /// </summary>
        private static readonly ILog Log = log4net.LogManager.GetLogger
            (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
