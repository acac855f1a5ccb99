/*
 * Runs keyword searches that return a PadTreeNode tree, either inside one application or across
 * all of them. Each action resolves the Application and MySearchPad business objects from the
 * plugin container and passes the request's cancellation token down to the pad. A null search
 * result becomes a 400 with a localized message, and any other exception is logged and answered
 * with a bare 500.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Pads;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class MySearchController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Func<Business.Application> _applicationFunc;
        private Func<MySearchPad> _mySearchFunc;

        #region  Constructor
        public MySearchController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _applicationFunc = () => PluginPackage.PluginContainer.Resolve<Business.Application>();
            _mySearchFunc = () => PluginPackage.PluginContainer.Resolve<MySearchPad>();
        }
        #endregion

        [HttpPost]
        [Route("{appId}")]
        public async Task<IActionResult> GetKeywordNodes(long appId, [FromBody]MySearch mySearch, CancellationToken token)
        { 
            // The application lookup runs before the try block, so an exception here is not
            // handled by the catch below.
            var application = await _applicationFunc().GetApplication(appId);
            var mySearchPadBusiness = _mySearchFunc();
            try
            {
                PadTreeNode result;
                // An unknown appId yields 400 with a localized message, and the search is never
                // run.
                if (application == null)
                {
                    string applicationnotfound = EctdLocalizer["MySearchController.ApplicationNotFound"].Value;
                    return BadRequest(applicationnotfound);
                }

                // The request's abort token is passed on, so the pad can observe a client
                // disconnect.
                result = await mySearchPadBusiness.GetKeywordNode(application, mySearch, token);

                if (result == null)
                {
                    string MySearchNotFound = EctdLocalizer["MySearchController.MySearchNotFound"].Value;
                    return BadRequest(MySearchNotFound);
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetKeywordNodes throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("getKeyWorkAllApp")]
        public async Task<IActionResult> GetKeywordNodesAllApp([FromBody] MySearch mySearch, CancellationToken token)
        {
           var application =  _applicationFunc();
            var mySearchPadBusiness = _mySearchFunc();
            try
            {
                // Unlike the per-application route, no application is looked up here. The pad gets
                // only the search criteria and the token.
                PadTreeNode result = await mySearchPadBusiness.GetKeywordNodeAllApp(mySearch,token);

                if (result == null)
                {
                    string MySearchNotFound = EctdLocalizer["MySearchController.MySearchNotFound"].Value;
                    return BadRequest(MySearchNotFound);
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetKeywordNodesAllApp throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}
