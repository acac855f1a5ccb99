using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using VELTATIA.TRS.API.Core.Controllers;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [Route("api/nees/[controller]")]
    public class LeafObjectController : NeeSBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Func<DocView> _docViewFunc;
        private Func<LeafObject> _leafObjectFunc;

        public LeafObjectController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _docViewFunc = () => PluginPackage.PluginContainer.Resolve<DocView>();
            _leafObjectFunc = () => PluginPackage.PluginContainer.Resolve<LeafObject>();
        }

        [HttpPost("getDocumentLeafInfo")]
        public async Task<IActionResult> GetDocumentLeafInfo([FromBody] OpenLinkBookmarkInfo info, CancellationToken cancellationToken)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(GetDocumentLeafInfo), Log, ModelState);
                return BadRequest(ModelState);
            }
            if (cancellationToken.IsCancellationRequested)
            {
                return Ok(false);
            }
            
            try
            {
                using (var docViewLogic = _docViewFunc())
                {
                    var docInfo = await docViewLogic.GetDocumentLeafInfo(info, cancellationToken);
                    return Ok(docInfo);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetDocumentLeafInfo)} throws exception", ex);
                return StatusCode(500, ex.Message ?? "");
            }
        }

        /// <summary>
        /// Find if the document belongs to the Publication based on its PubNodeId.
        /// </summary>
        /// <param name="publicationKey">Publication Key</param>
        /// <param name="pubNodeId">PubNodeId of the document to be checked</param>
        /// <param name="cancellationToken">Propagates notification that operations should be cancelled.</param>
        /// <returns>Returns the pubNodeId if the document belongs to Publication else return "-1".</returns>
        [HttpPost]
        [Route("isDocumentBelongToPublication/{publicationKey}/{pubNodeId}")]
        public async Task<IActionResult> IsDocumentBelongToPublication(long publicationKey, long pubNodeId, [FromBody] DmsVlmDoc dmsInfo, CancellationToken cancellationToken)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    await LogErrorModelState(nameof(IsDocumentBelongToPublication), Log, ModelState);
                    return BadRequest(ModelState);
                }
                if (cancellationToken.IsCancellationRequested)
                {
                    return Ok(false);
                }

                long documentPubNodeId = -1;
                using (var leafObjectLogic = _leafObjectFunc())
                {
                    documentPubNodeId = await leafObjectLogic.IsDocumentBelongToPublication(publicationKey, pubNodeId, dmsInfo, cancellationToken);
                }
                return Ok(documentPubNodeId);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(IsDocumentBelongToPublication)} throws exception", ex);
                return StatusCode(500, ex.Message ?? "");
            }
        }
    }
}
