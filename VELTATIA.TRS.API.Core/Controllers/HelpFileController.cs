using VELTATIA.TRS.API.Core.Attributes;
using VELTATIA.TRS.API.Core.Business;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/[controller]")]
    public class HelpFileController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<HelpFile> _helpFileFunc;

        public HelpFileController(IHttpContextAccessor httpContextAccessor, Func<HelpFile> helpFileFunc) : base(httpContextAccessor)
        {          
            _helpFileFunc = helpFileFunc;
        }

        /// <summary>
        /// This API is to get the list of available help file URLs
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("getHelpFileURL")]
        [TrsResponseCache(int.MaxValue, expiresOnSpecifiedDateTime: false)]
        public async Task<IActionResult> GetHelpFileURL()
        {
            var helpfileBusiness = _helpFileFunc();
            try
            {
                var list = await helpfileBusiness.GetHelpFileUrl();
                return Ok(list);
            }
            catch (Exception e)
            {
                Log.Error("GetHelpFileURL throws exception", e);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
            finally
            {
                helpfileBusiness = null;
            }
        }
    }
}
