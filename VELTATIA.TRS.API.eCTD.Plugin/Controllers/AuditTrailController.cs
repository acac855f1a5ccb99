namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    using System.Reflection;
    using System.Threading.Tasks;
    using VELTATIA.TRS.API.eCTD.Plugin.Business;
    using VELTATIA.TRS.API.eCTD.Plugin.Models;
    using log4net;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using System;
    using System.IO;
    using System.Text;
    using global::Unity;

    [Route("api/ectd/[controller]")]
    public class AuditTrailController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<AuditTrail> _auditTrailFunc;

        public AuditTrailController(IHttpContextAccessor httpContextAccessor) :
            base(httpContextAccessor)
        {
            this._auditTrailFunc = () => PluginPackage.PluginContainer.Resolve<AuditTrail>();
        }

        [HttpGet("{historyObjectId}/{historyType}/{version?}/{region?}")]
        public async Task<IActionResult> GetHistoryList(long historyObjectId, string historyType, string version = null, string region = null)
        {
            try
            {
                 if (Enum.TryParse(historyType, out AuditTrailSubjectType auditTrailSubjectType))
                {
                    var result = await this._auditTrailFunc().GetHistoryList(historyObjectId, auditTrailSubjectType, version, region);
                    return Ok(result);
                }

                return BadRequest();
            }
            catch (Exception err)
            {
                Log.Error("GetHistoryList throw error: ", err);
                return StatusCode(500);
            }
        }

        [HttpGet("export-history/{historyType}/{historyObjectName}/{historyObjectId}/{version?}/{region?}")]
        public async Task<IActionResult> ExportHistory(string historyType,string historyObjectName, long historyObjectId,string version = null, string region = null)
        {
            try
            {

                if (Enum.TryParse(historyType, out AuditTrailSubjectType auditTrailSubjectType))
                {
                    var documentContent = await this._auditTrailFunc().ExportAsXml(auditTrailSubjectType, historyObjectName, historyObjectId, version, region);
                    var stream = new MemoryStream(Encoding.Unicode.GetBytes(documentContent.OuterXml));
                    return File(stream, "application/octet-stream");
                }
                return BadRequest();
            }
            catch (Exception err)
            {
                Log.Error("ExportHistory throw error: ", err);
                return StatusCode(500);

            }
        }
    }
}
