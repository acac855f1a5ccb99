/*
 * Serves the list of supported languages over HTTP GET. Each request gets a fresh LanguageBusiness
 * from the injected factory, and the languages are returned sorted by Value in descending order.
 * Failures are logged and answered through the base controller's InternalServer.
 */
using VELTATIA.TRS.API.Core.Business;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/[controller]")]
    public class LanguageController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Func<LanguageBusiness> _languageBusinessFunc;

        public LanguageController(IHttpContextAccessor httpContextAccessor, Func<LanguageBusiness> languageBusiness) : base(httpContextAccessor)
        {
            _languageBusinessFunc = languageBusiness;
        }


        [HttpGet("getSupportedLanguages")]

        public async Task<IActionResult> GetSupportedLanguages()
        {
            try
            {
                // Task.FromResult wraps a value that is already computed, so the lookup runs
                // synchronously on the request thread. Select(j => j) passes the items through
                // unchanged.
                var jobs = await Task.FromResult(_languageBusinessFunc.Invoke().GetSupportedLanguages().Select(j => j).OrderByDescending(o => o.Value));

                return Ok(jobs);
            }
            catch (Exception e)
            {
                Log.Error("GetSupportedLanguages throws exception", e);
                return InternalServer(e);
            }
        }
    }
}
