/*
 * Exposes one GET endpoint that returns eCTD license information from the LicenseBusiness instance
 * injected through the constructor.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class LicenseController : EctdBaseController
    {
        protected Func<LicenseBusiness> GetLicenseBusiness;

        public LicenseController(IHttpContextAccessor httpContextAccessor, LicenseBusiness licenseBusiness)
            : base(httpContextAccessor)
        {
            GetLicenseBusiness = () => licenseBusiness;
        }

        [HttpGet]
        [Route("GetLicenseInformationList")]
        public async Task<IActionResult> GetLicenseInformationList()
        {
            var results = new ProductLicenseInformationModel();
            // The lookup runs on a thread-pool task. A failure is logged and not rethrown, so the
            // caller still gets 200 with the empty ProductLicenseInformationModel created above.
            await Task.Run(() =>
            {
                try
                {
                    LicenseBusiness licenseBusiness = GetLicenseBusiness();
                    results = licenseBusiness.GetEctdXPressLicenseInformation();
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to load licenses!", ex);
                }

                return;
            });

            return Ok(results);
        }
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
