/*
 * Serves stored message display settings under api/viewer/admin/MessageDisplayControl. A POST
 * saves an array of them, a GET returns the full list, and a GET with a key returns one entry.
 * Each action awaits its MessageDisplayControlBusiness call on a thread-pool task. Any exception
 * from that work is logged through the shared static logger and answered with a bare 500, so
 * callers see no exception detail.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Admin;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using log4net;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers.Admin
{
    [Route("api/viewer/admin/[controller]")]
    [ApiController]
    public class MessageDisplayControlController : ViewerBaseController
    {
        /// <summary>
        /// Static, so one logger serves every controller instance.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(MessageDisplayControlController));
        private MessageDisplayControlBusiness _messageDisplayControlBusiness;
        public MessageDisplayControlController(IHttpContextAccessor httpContextAccessor, MessageDisplayControlBusiness messageDisplayControlBusiness) : base(httpContextAccessor)
        {
            // The business object is injected and is the only collaborator; every action goes
            // through it.
            _messageDisplayControlBusiness = messageDisplayControlBusiness;
        }

        /// <summary>
        /// Save the MessageDisplayControl list to database by messageDisplayControl list
        /// </summary>
        /// <param name="messageDisplayControls"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<IActionResult> SaveMessageDisplayControl([FromBody] MessageDisplayControl[] messageDisplayControls)
        {
            try
            {
                var result = await Task.Run(() =>
                {
                    // The posted array goes to the business layer unchanged, and whatever it
                    // returns becomes the body of the 200 response.
                    return _messageDisplayControlBusiness.SaveMessageDisplayControl(messageDisplayControls);
                });

                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error("Error in GetMessageDisplayControl", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get the MessageDisplayControl list from database
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<IActionResult> GetMessageDisplayControl()
        {
            try
            {
                // The two VLM prompt texts are looked up in the inherited ViewerLocalizer before
                // the background task starts. They are handed over keyed by their resource names,
                // so the business layer gets localized strings without using the localizer itself.
                // Adding a prompt means adding its key here.
                var localizationDict = new Dictionary<string, string>
                {
                    // VLM prompt messages
                    { "vlm_prompt_load_virtual_bookmark", ViewerLocalizer["vlm_prompt_load_virtual_bookmark"].Value },
                    { "vlm_prompt_load_virtual_bookmark.note", ViewerLocalizer["vlm_prompt_load_virtual_bookmark.note"].Value }
                };
                List<MessageDisplayControl> messageDisplayControl = await Task.Run(() =>
                {
                    return _messageDisplayControlBusiness.GetMessageDisplayControls(localizationDict);
                });
                return Ok(messageDisplayControl);
            }
            catch (Exception ex)
            {
                _log.Error("Error in GetMessageDisplayControl", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get the MessageDisplayControl list from database by message key
        /// </summary>
        /// <param name="messageKey"></param>
        /// <returns></returns>
        [HttpGet("{messageKey}")]
        public async Task<IActionResult> GetMessageDisplayControlByKey(string messageKey)
        {
            // The route requires a segment, but one made only of whitespace, such as an encoded
            // space, still reaches this check and gets a 400 before any lookup.
            if (string.IsNullOrWhiteSpace(messageKey))
            {
                return BadRequest("MessageKey is required.");
            }
            try
            {
                MessageDisplayControl? messageDisplayControl = await Task.Run(() =>
                {
                    return _messageDisplayControlBusiness.GetMessageDisplayControlByKey(messageKey);
                });
                // A null from the business layer means no setting has that key. It is answered
                // with 404 rather than an empty 200.
                if (messageDisplayControl == null)
                {
                    return NotFound();
                }
                return Ok(messageDisplayControl);
            }
            catch (Exception ex)
            {
                _log.Error("Error in GetMessageDisplayControlByKey", ex);
                return StatusCode(500);
            }
        }
    }
}
