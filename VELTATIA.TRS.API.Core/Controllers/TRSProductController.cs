/*
 * Returns the product information from TRSProductBusiness at api/TRSProduct without requiring
 * authentication.
 */
using VELTATIA.TRS.API.Core.Business;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/[controller]")]
    public class TRSProductController : BaseController
    {
        private readonly TRSProductBusiness _trsProductBusiness;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public TRSProductController(IHttpContextAccessor httpContextAccessor, TRSProductBusiness trsProductBusiness)
            : base(httpContextAccessor)
        {
            _trsProductBusiness = trsProductBusiness;
        }

        [HttpGet]
        [AllowAnonymous]
        public async Task<IActionResult> GetTRSProduct()
        {
            try
            {
                // Set inside the task and read only after the await, so it holds the Ok result
                // once the task has finished without error.
                IActionResult result = null;
                // StartNew runs the synchronous call on the thread pool. An exception there is
                // rethrown by the await and reaches the catch, which logs it and returns 500.
                await Task.Factory.StartNew(() =>
                 {
                     result = Ok(_trsProductBusiness.GetTRSProduct());
                 });

                return result;
            }
            catch (Exception e)
            {
                Log.Error("GetTRSProduct throws exception", e);
                return StatusCode(500);
            }
        }
    }
}
