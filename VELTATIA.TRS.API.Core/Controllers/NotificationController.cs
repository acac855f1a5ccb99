/*
 * Exposes notification endpoints for sending one or many notifications and for loading and
 * counting a user's messages. It also marks messages read, unread or deleted, and saves or loads
 * per-role alert and send-email settings. Each action reaches NotificationMessageBusiness through
 * a lambda that returns the single injected instance. The read and update actions dispose it in a
 * using block, while Notify and Notifies do not. The caller's role claim is read once, in the
 * constructor, and selects which settings are loaded. Exceptions are logged and answered through
 * the base controller's InternalServer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Common.Core.Interface.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;
using System.Reflection;
namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/[controller]")]
    public class NotificationController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<NotificationMessageBusiness> _notificationMessageService;
        private Func<NoticationService> _noticationService;
        private string _userRole = string.Empty;
        public NotificationController(IHttpContextAccessor httpContextAccessor, NotificationMessageBusiness notificationMessageService, Func<NoticationService> noticationService) : base(httpContextAccessor)
        {
            // Because the lambda returns the same object each time, a using block in an action
            // disposes the injected instance itself.
            _notificationMessageService = () => notificationMessageService;
            _noticationService = noticationService;
            // Read from the current HttpContext at construction. The null-conditional chain
            // overwrites the empty default with null when there is no context, no user or no role
            // claim.
            _userRole = httpContextAccessor.HttpContext?.User?.FindFirst(ClaimTypes.Role)?.Value;
        }

        [HttpPut]
        [Route("Notify")]
        public async Task<IActionResult> Notify([FromBody] NotificationModel notificationModel)
        {
            try
            {
                await _notificationMessageService().Notify(notificationModel);
                return Ok();
            }
            catch (Exception e)
            {
                // Logged at Fatal level with the full exception, unlike the read endpoints below,
                // which log Error with only the message.
                Log.Fatal("Notify throws exception", e);
                return InternalServer(e);
            }
        }

        [HttpGet("notificationmessage")]
        public async Task<IActionResult> GetNotificationMessages([FromQuery] int type, [FromQuery] int category, bool actionType, string userName)
        {
            try
            {
                using(var notificationMessage = _notificationMessageService())
                {
                    var result = await notificationMessage.LoadNotificationMessages(type, category, actionType, userName);
                    return Ok(result);
                }
            }
            catch (Exception e)
            {
                // Only e.Message is logged, so the stack trace is not recorded here, although the
                // full exception still goes to InternalServer.
                Log.Error("GetNotificationMessages " + e.Message);
                return InternalServer(e);
            }
        }

        [HttpPut]
        [Route("UpdateNotificationMessages/{actionType}")]
        public async Task<IActionResult> UpdateNotificationMessages([FromBody] List<int> notificatioKeys, string actionType)
        {
            try
            {
                using (var notificationMessage = _notificationMessageService())
                {
                    // actionType comes from the route and is matched case-sensitively against the
                    // three literal values. Any other value returns an empty 200 without touching
                    // the keys.
                    switch (actionType)
                    {
                        case "maskasread":
                            var resultRead = await notificationMessage.MaskAsReadMessages(notificatioKeys);
                            return Ok(resultRead);
                        case "maskasunread":
                            var resultUnRead = await notificationMessage.MaskAsUnReadMessages(notificatioKeys);
                            return Ok(resultUnRead);
                        case "deleted":
                            var resultAction = await notificationMessage.DeleteMessages(notificatioKeys);
                            return Ok(resultAction);
                        default:
                            return Ok();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("UpdateNotificationMessages throws exception", e);
                return InternalServer(e);
            }
        }

        [HttpGet("countUnReadMessage")]
        public async Task<IActionResult> CountUnReadMessage(string userName)
        {
            try
            {
                using (var notificationMessage = _notificationMessageService())
                {
                    // The reply is whatever IsExsitedUnReadMessage returns for userName, which
                    // comes from the query string.
                    var result = await notificationMessage.IsExsitedUnReadMessage(userName);
                    return Ok(result);
                }
            }
            catch (Exception e)
            {
                Log.Error("GetNotificationMessages " + e.Message);
                return InternalServer(e);
            }
        }


        [HttpPost]
        public async Task<IActionResult> Post([FromBody] NotificationTurnOffAlertModel[] TurnOffAlertSettings)
        {
            try
            {
                NotificationTurnOffAlertModel[] result;
                using (var notificationMessageService = _notificationMessageService())
                {
                    // The array returned by SaveSettings is kept and sent back after the business
                    // object has been disposed.
                    result = await notificationMessageService.SaveSettings(TurnOffAlertSettings);
                }

                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("Post " + e.Message);
                return InternalServer(e);
            }

        }

        [HttpGet("alertsettings")]
        public async Task<IActionResult> GetUserAlertSettings()
        {
            try
            {
                NotificationTurnOffAlertModel[] result = null;
                using (var notificationMessageService = _notificationMessageService())
                {
                    // Alert settings are looked up by the caller's role captured in the
                    // constructor, not by a user name.
                    result = await notificationMessageService.LoadAlertSettings(_userRole);
                }
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetUserAlertSettings " + e.Message);
                return InternalServer(e);
            }
        }

        [HttpGet("sendEmailSettings")]
        public async Task<IActionResult> GetUserSendEmailSettings()
        {
            try
            {
                NotificationTurnOffAlertModel[] result = null;
                using (var notificationMessageService = _notificationMessageService())
                {
                    // Same role-based lookup as the alert settings, returning the same model type
                    // for send-email settings.
                    result = await notificationMessageService.LoadSendEmailSettings(_userRole);
                }
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetUserSendEmailSettings " + e.Message);
                return InternalServer(e);
            }
        }

        [HttpPut]
        [Route("Notifies")]
        public async Task<IActionResult> Notifies([FromBody] List<NotificationModel> notificationModels)
        {
            try
            {
                // Notifications are sent one at a time in list order. If one throws, those before
                // it stay sent, the rest are skipped and the caller gets a 500.
                foreach (var notificationModel in notificationModels)
                {
                    await _notificationMessageService().Notify(notificationModel);
                }
                return Ok();
            }
            catch (Exception e)
            {
                Log.Fatal("Notifies throws exception", e);
                return InternalServer(e);
            }
        }
    }
}
