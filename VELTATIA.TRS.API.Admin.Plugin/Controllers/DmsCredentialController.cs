/*
 * Serves DMS credential administration under api/admin/DmsCredential, fetching a DmsCredential
 * business object from the plugin container for each action and forwarding the request to one of
 * its methods. User keys arrive either as a JSON array of longs in the body or as route segments,
 * and each result is returned with 200. The object is resolved before the try block in every
 * action, so only failures from the business call itself are logged and turned into 500.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Core.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class DmsCredentialController : AdminBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Factory invoked once per action; nothing is resolved when the controller is built.
        /// </summary>
        private Func<DmsCredential> _dmsCredentialsFunc;

        public DmsCredentialController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _dmsCredentialsFunc = () =>
            {
                var dmsCredential = PluginPackage.PluginContainer.Resolve<DmsCredential>();

                return dmsCredential;
            };
        }

        [HttpPost, Route("GetDmsCredential")]
        public async Task<IActionResult> GetDmsCredential([FromBody] long[] userkeys)
        {
            // Resolved outside the try, so a container failure here propagates instead of being
            // logged as a 500 by this action.
            var dmsCredential = _dmsCredentialsFunc();

            try
            {
                // The whole key array is passed on, unlike the cluster controller which reads only
                // the first element.
                var result = await dmsCredential.GetDmsCredential(userkeys);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetDmsCredential throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost, Route("GetDmsCredentialOfGroupsByUserKey")]
        public async Task<IActionResult> GetDmsCredentialOfGroupsByUserKey([FromBody] long[] userkeys)
        {
            var dmsCredential = _dmsCredentialsFunc();

            try
            {
                var result = await dmsCredential.GetDmsCredentialOfGroupsByUserKey(userkeys);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetDmsCredential throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The userkeys route segment stays a string and is passed unparsed, so its format is
        /// decided entirely by AddDmsCredential.
        /// </summary>
        [HttpPost, Route("AddDmsCredential/{userkeys}")]
        public async Task<IActionResult> AddDmsCredential([FromBody] DmsCredentialModel value, string userkeys)
        {
            var dmsCredential = _dmsCredentialsFunc();

            try
            {
                var result = await dmsCredential.AddDmsCredential(value, userkeys);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("AddDmsCredential throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Route values bind by name, not position: DELETE …/DeleteDmsCredential/7/42 gives userkey
        /// 7 and id 42, and the call below becomes DeleteDmsCredential(42, 7).
        /// </summary>
        [HttpDelete, Route("DeleteDmsCredential/{userkey}/{id}")]
        public async Task<IActionResult> DeleteDmsCredential(long id, long userkey)
        {
            var dmsCredential = _dmsCredentialsFunc();

            try
            {
                var result = await dmsCredential.DeleteDmsCredential(id, userkey);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteDmsCredential throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Same name binding as delete: PUT …/ModifyDmsCredential/7/42 with a body calls
        /// ModifyDmsCredential(body, 7, 42).
        /// </summary>
        [HttpPut, Route("ModifyDmsCredential/{userkey}/{id}")]
        public async Task<IActionResult> ModifyDmsCredential([FromBody] DmsCredentialModel value, long userkey,
            long id)
        {
            var dmsCredential = _dmsCredentialsFunc();

            try
            {
                var result = await dmsCredential.ModifyDmsCredential(value, userkey, id);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("ModifyDmsCredential throws exception", ex);
                return StatusCode(500);
            }
        }
        
        [HttpPost, Route("VerifyAllDmsCredential")]
        public async Task<IActionResult> VerifyAllDmsCredential([FromBody] VerifyDMSViewModel vm)
        {
            var dmsCredential = _dmsCredentialsFunc();

            try
            {
                // The view model is handed over as bound; what "all" covers is decided by
                // VerifyAllDmsCredential.
                var result = await dmsCredential.VerifyAllDmsCredential(vm);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("VerifyAllDmsCredential throws exception", ex);
                return StatusCode(500);
            }
        }
        
        [HttpPost, Route("VerifyDmsCredential")]
        public async Task<IActionResult> VerifyDmsCredential([FromBody] DmsCredentialModel model)
        {
            var dmsCredential = _dmsCredentialsFunc();

            try
            {
                // Checks a single credential taken from the body, with no user key or id from the
                // route.
                var result = await dmsCredential.VerifyDmsCredential(model);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("VerifyDmsCredential throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Clears the factory before base disposal, matching the cluster controller.
        /// </summary>
        public override void Dispose()
        {
            _dmsCredentialsFunc = null;
            base.Dispose();
        }
    }
}
