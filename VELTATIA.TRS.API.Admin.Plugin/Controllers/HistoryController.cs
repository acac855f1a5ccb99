/*
 * Serves admin history in three ways: entries for one object of a given user-group type, archived
 * entries for a batch of submission ids, and one object's history exported as a downloadable XML
 * file. Each action resolves a fresh History business object from the plugin container through a
 * stored factory. Failures are logged and answered with a bare 500.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using System;
using System.Threading.Tasks;
using System.IO;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class HistoryController : AdminBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Holds a factory rather than an instance, so every action resolves its own History
        /// object; Dispose clears it.
        /// </summary>
        private Func<VELTATIA.TRS.API.Admin.Plugin.Business.History> _historyFunc;

        public HistoryController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _historyFunc = () => PluginPackage.PluginContainer.Resolve<VELTATIA.TRS.API.Admin.Plugin.Business.History>();
        }

        [HttpGet("GetHistoryList/{historyId}/{historyType}")]
        public async Task<IActionResult> GetHistoryList(long historyId, string historyType)
        {
            try
            {
                // historyType must parse as a UserGroupType. Enum.TryParse is case-sensitive here
                // and also accepts numeric strings. Any other value gives 400 before the business
                // layer is touched.
                if (Enum.TryParse(historyType, out UserGroupType userGroupType))
                {
                    var result = await _historyFunc().GetHistoryList(historyId, userGroupType);
                    return Ok(result);
                }
                else
                {
                    return BadRequest();
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetHistoryList throw error: ", ex);
                return StatusCode(500);
            }
        }

        [HttpPost("GetArchiveHistoryList")]
        public async Task<IActionResult> GetArchiveHistoryList([FromBody] Int64[] submissionIds)
        {
            try
            {
                // The id array from the body is passed on as is, including when it is empty.
                var result = await _historyFunc().GetArchiveHistoryList(submissionIds);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetArchiveHistoryList throw error: ", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("ExportHistory/{historyType}/{historyObjectName}/{historyObjectId}")]
        public async Task<IActionResult> ExportHistory(string historyType, string historyObjectName, long historyObjectId)
        {
            try
            {
                if (Enum.TryParse(historyType, out UserGroupType userGroupType))
                {
                    var xmlDocument = await _historyFunc().ExportAsXml(userGroupType, historyObjectName, historyObjectId);
                    // Encoding.Unicode is UTF-16 little-endian, so the file holds two bytes per
                    // character. GetBytes writes no byte-order mark.
                    var byteArray = System.Text.Encoding.Unicode.GetBytes(xmlDocument.OuterXml);
                    var stream = new MemoryStream(byteArray);
                    // The FileResult takes ownership of the MemoryStream and disposes it after
                    // writing the response. No download name is given, so no attachment file name
                    // is sent.
                    return File(stream, "application/octet-stream"); //returns a FileResult
                }
                else
                {
                    return BadRequest();
                }
            }
            catch (Exception ex)
            {
                Log.Error("ExportHistory throw error: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Drops the factory reference before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            _historyFunc = null;
            base.Dispose();
        }

    }
}
