/*
 * Serves a single POST endpoint that returns basic object properties for a document audit trail
 * entry. The injected DocumentAuditBusiness does the work on a task-pool thread, and this
 * controller maps the outcome to HTTP results: 400 for an invalid model, 200 with the properties
 * on success, 200 with a failed ApiResult for mapping errors, and 500 for anything else.
 */
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Models.DossierView;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using log4net;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers.DossierView
{
    [Route("api/viewer/[controller]")]
    public class DocumentAuditTrailController : ViewerBaseController
    {
        private DocumentAuditBusiness _documentAuditBusiness;
        private readonly ILog _log = LogManager.GetLogger(typeof(DocumentAuditTrailController));

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentAuditTrailController"/> class.
        /// </summary>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        /// <param name="memoryCache">The memory cache.</param>
        public DocumentAuditTrailController(IHttpContextAccessor httpContextAccessor, IMemoryCache memoryCache,
            DocumentAuditBusiness documentAuditBusiness)
            : base(httpContextAccessor)
        {
            _documentAuditBusiness = documentAuditBusiness;
        }

        /// <summary>
        /// Gets the basic object properties.
        /// </summary>
        /// <param name="documentAuditTrail">The document audit trail.</param>
        /// <returns>IActionResult.</returns>
        [HttpPost]
        public async Task<IActionResult> GetBasicObjectProperties([FromBody]DocumentAuditTrail documentAuditTrail)
        {
            // Model binding failures skip the business call entirely and end in 400.
            if (ModelState.IsValid)
            {
                IActionResult result = null;
                try
                {
                    // The lambda assigns result through the closure; awaiting the task rethrows
                    // any exception from GetBasicObjectProperties so the catch below sees it.
                    await Task.Factory.StartNew(() =>
                    {
                        result = Ok(_documentAuditBusiness.GetBasicObjectProperties(documentAuditTrail));
                    });

                    return result;
                }
                catch (Exception e)
                {
                    _log.Error("failed to get GetBasicObjectProperties", e);
                    // Errors whose message contains "NotMapping" go back as a normal 200 response
                    // with Success false and the message in Result, so the client can show it
                    // instead of treating it as a server fault.
                    if (e.Message.ToString().Contains("NotMapping"))
                    {
                        return Ok(new ApiResult { Success = false, Result = new System.Collections.Generic.List<object>() { e.Message.ToString() } });
                    }

                    return StatusCode(500);
                }
            }

            return BadRequest();
        }
    }
}
