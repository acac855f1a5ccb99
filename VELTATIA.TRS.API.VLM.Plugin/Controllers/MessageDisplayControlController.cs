/*
 * Exposes HTTP endpoints that pass message display control records to and from
 * MessageDisplayControlBusiness: a POST that saves an array, a GET that lists all records, and a
 * GET that fetches one record by key. Each action runs its business call on a thread-pool task
 * through Task.Run and returns 200 with the result. Any exception is logged and becomes a 500 with
 * no body. Before the list call, the GET builds a dictionary of localized prompt texts and hands
 * it to the business layer along with the request.
 */
using log4net;
using VELTATIA.TRS.API.VLM.Plugin.Business;
using VELTATIA.TRS.API.VLM.Plugin.Models.MessageDisplayControl;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace VELTATIA.TRS.API.VLM.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token resolves to "MessageDisplayControl", so the routes are
    /// api/vlm/MessageDisplayControl and api/vlm/MessageDisplayControl/{messageKey}.
    /// </summary>
    [Route("api/vlm/[controller]")]
    [ApiController]
    public class MessageDisplayControlController : VlmBaseController
    {
        /// <summary>
        /// Business service supplied through the constructor by dependency injection and never
        /// reassigned by this class.
        /// </summary>
        private MessageDisplayControlBusiness _messageDisplayControlBusiness;

        public MessageDisplayControlController(
            IHttpContextAccessor httpContextAccessor,
            IConfiguration configuration,
            MessageDisplayControlBusiness messageDisplayControlBusiness)
            : base(httpContextAccessor, configuration)
        {
            _messageDisplayControlBusiness = messageDisplayControlBusiness;
        }
        /// <summary>
        /// Static, so one logger is shared by every instance of the controller.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(MessageDisplayControlController));
        [HttpPost]
        public async Task<IActionResult> SaveMessageDisplayControl([FromBody] MessageDisplayControl[] messageDisplayControls)
        {
            try
            {
                // The business layer's bool becomes the 200 body, so a false result still answers
                // 200; only a thrown exception gives 500.
                bool result = await Task.Run(() => _messageDisplayControlBusiness.SaveMessageDisplayControl(messageDisplayControls));
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error("Error in SaveMessageDisplayControl", ex);
                // Exception details go only to the log; the client receives a bare 500.
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }
        [HttpGet]
        public async Task<IActionResult> GetMessageDisplayControl()
        {
            try
            {
                // Holds eight entries, four prompt keys plus a ".note" companion for each, and
                // every entry maps a key to the localizer's text for that same key.
                Dictionary<string, string> localizationDict = new Dictionary<string, string>
                {
                    { "vlm_prompt_convert_virtual_bookmark", VmlLocalizer["vlm_prompt_convert_virtual_bookmark"].Value },
                    { "vlm_prompt_convert_virtual_bookmark.note", VmlLocalizer["vlm_prompt_convert_virtual_bookmark.note"].Value },
                    { "vlm_prompt_load_virtual_bookmark", VmlLocalizer["vlm_prompt_load_virtual_bookmark"].Value },
                    { "vlm_prompt_load_virtual_bookmark.note", VmlLocalizer["vlm_prompt_load_virtual_bookmark.note"].Value },
                    { "vlm_notify_after_convert_ask_loadvb", VmlLocalizer["vlm_notify_after_convert_ask_loadvb"].Value },
                    { "vlm_notify_after_convert_ask_loadvb.note", VmlLocalizer["vlm_notify_after_convert_ask_loadvb.note"].Value },
                    { "vlm_prompt_reconvert_virtual_bookmark", VmlLocalizer["vlm_prompt_reconvert_virtual_bookmark"].Value },
                    { "vlm_prompt_reconvert_virtual_bookmark.note", VmlLocalizer["vlm_prompt_reconvert_virtual_bookmark.note"].Value }
                };

                List<MessageDisplayControl> result = await Task.Run(() => 
                    _messageDisplayControlBusiness.GetMessageDisplayControls(localizationDict));
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error("Error in GetMessageDisplayControl", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }
        [HttpGet("{messageKey}")]
        public async Task<IActionResult> GetMessageDisplayControlByKey(string messageKey)
        {
            // A blank or whitespace-only key such as "  " is rejected with 400 before the business
            // layer is called.
            if (string.IsNullOrWhiteSpace(messageKey))
            {
                return BadRequest("MessageKey is required.");
            }

            try
            {
                MessageDisplayControl item = await Task.Run(() => _messageDisplayControlBusiness.GetMessageDisplayControlByKey(messageKey));
                // A null from the business layer means no record matches the key, and it is
                // answered with 404 rather than an empty 200.
                if (item == null)
                {
                    return NotFound();
                }

                return Ok(item);
            }
            catch (Exception ex)
            {
                _log.Error("Error in GetMessageDisplayControlByKey", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }
    }
}
