/*
 * Accepts a POST with a list of leaf ids and passes it to UpdateDocument.UpdateLeafFiles. The list
 * goes along with an application key, a submission key and three flags for version, rendition and
 * status updates. The result is returned as 200; any exception is logged at Error level and
 * answered with a bare 500.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.Common.Configuration;
using log4net;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class UpdateDocumentController : EctdBaseController
    {
        private Func<UpdateDocument> _updateDocumentFunc;

        private static readonly ILog Log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);

        public UpdateDocumentController(IHttpContextAccessor httpContextAccessor ) : base(httpContextAccessor)
        {
            _updateDocumentFunc = () => PluginPackage.PluginContainer.Resolve<UpdateDocument>();
        }

        /// <summary>
        /// The route has no parameters, so the keys and flags bind from other sources such as the
        /// query string; absent values arrive as 0 or false and are not checked here.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Post(long applicationKey, 
                                              long submissionKey, 
                                              bool isUpdateVersion,
                                              bool isUpdateRendition,
                                              bool isUpdateStatus,
                                              [FromBody]long[] leaves)
        {
            var updateDocument = _updateDocumentFunc();
            try
            {
                var res = await updateDocument.UpdateLeafFiles(applicationKey, submissionKey, isUpdateVersion, isUpdateRendition, isUpdateStatus, leaves);
                return Ok(res);
            }
            catch (Exception e)
            {
                Log.Error($"Post throw exception", e);
                return StatusCode(500);
            }
            finally
            {
                // This only clears the local reference; the resolved instance is not disposed.
                updateDocument = null;
            }
        }
    }
}
