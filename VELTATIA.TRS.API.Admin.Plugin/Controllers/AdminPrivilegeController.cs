/*
 * Exposes two admin endpoints that answer authorization questions. The GET endpoint reports
 * whether the "ISM" product license is valid, fetching the product list and the license checker
 * from the plugin container on each call. The POST endpoint looks up a named command for each
 * requested privilege, initializes it with the given parameters and awaits its privilege check,
 * gathering the results keyed by functionality name.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class AdminPrivilegeController : AdminBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        protected Func<ICSCLicense> ProductLicenseFunc { get; }
        private Func<IProducts> ProductFunc;
        public AdminPrivilegeController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // Kept as delegates, so the container lookup runs inside each action call rather than
            // in the constructor.
            ProductLicenseFunc = () => PluginPackage.PluginContainer.Resolve<ICSCLicense>("ISM");
            ProductFunc = () => PluginPackage.PluginContainer.Resolve<IProducts>();
        }

        [HttpGet]
        [Route("{feature}")]
        public IActionResult Get(string feature)
        {
            try
            {
                var product = ProductFunc().GetProductByName("ISM");
                var licenseCheckResult = ProductLicenseFunc().IsValidProductLicense(product);
                if (!licenseCheckResult)
                {
                    Log.Error(string.Format("Access forbidden! Please contact your system administrator for the license. Product name: {0}", product.ProductName));
                    // Both branches return 200 with the boolean; an invalid license is only
                    // logged, not refused.
                    return Ok(licenseCheckResult);
                }

                return Ok(licenseCheckResult);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check license of current feature " + feature, ex);
                // Any failure in the product lookup or license check yields 403 instead of false.
                return Forbid();
            }
        }

        [HttpPost]
        [Route("hasAuthorized")]
        public async Task<IActionResult> Post([FromBody] PrivilegeModel[] privileges, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return NoContent();
            }

            var result = new Dictionary<string, bool>();
            foreach (var privilege in privileges)
            {
                if (token.IsCancellationRequested)
                {
                    // Cancellation before or between privileges discards any partial results and
                    // returns 204.
                    return NoContent();
                }

                try
                {
                    var command = PluginPackage.PluginContainer.Resolve<ICommand>(privilege.Functionality);
                    command.Initialize(privilege.Parameters ?? new string[] { });
                    var hasPrivilege = await command.HasPrivilege();

                    // A duplicate functionality name makes Add throw, so the catch logs it as not
                    // found and the first result is kept.
                    result.Add(privilege.Functionality, hasPrivilege);
                }
                catch (Exception ex)
                {
                    // Commands that fail or can't be looked up are left out of the result rather
                    // than mapped to false.
                    Log.Error("Command [" + privilege.Functionality + "] is not found!", ex);
                }
            }

            return Ok(result);
        }
    }
}
