/*
 * Answers license and product queries over HTTP by delegating to one LicenseBusiness captured at
 * construction. Most actions run the business call on the thread pool through Task.Run. When that
 * call throws, they log it and still reply 200 with a fallback: an empty dictionary, a default
 * model, an empty array, false or "Unknown". CheckValidDrivers and GetPrivilegesByProducts instead
 * build the action result inside the task. The expiry check and the build-version lookup allow
 * anonymous callers.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/[controller]")]
    public class LicenseController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        protected Func<LicenseBusiness> GetLicenseBusiness;
        public LicenseController(IHttpContextAccessor httpContextAccessor, LicenseBusiness licenseBusiness) : base(httpContextAccessor)
        {
            // The lambda returns the same injected instance on every call for the controller's
            // lifetime. The field is protected, so a subclass can replace the source.
            GetLicenseBusiness = () => licenseBusiness;
        }

        [HttpGet]
        public async Task<IActionResult> Get()
        {
            // Pre-initialised so that a failing business call still yields an empty JSON object
            // instead of null.
            IDictionary<string, int> results = new Dictionary<string, int>();
            await Task.Run(() => {
                try
                {
                    // The assignment made inside the lambda is seen after the await, because Ok
                    // runs only once the Task.Run work has finished.
                    results = GetLicenseBusiness().GetLicenseInformtion();
                }
                catch (Exception e)
                {
                    Log.Error("Failed to load licenses!", e);
                }
            });
            return Ok(results);
        }

        [HttpGet]
        [Route("GetLicenseInformationList")]
        public async Task<IActionResult> GetLicenseInformationList()
        {
            // A default-constructed model is what the caller receives when the business call
            // throws.
            LicenseInformationModel results = new LicenseInformationModel();
            await Task.Run(() => {
                try
                {
                    results = GetLicenseBusiness().GetLicenseInformtionCurrent();
                }
                catch (Exception e)
                {
                    Log.Error("Failed to load licenses!", e);
                }
            });
            return Ok(results);
        }

        [HttpGet]
        [Route("GetAboutUsLicenseInformation")]
        public async Task<IActionResult> GetAboutUsLicenseInformation()
        {
            var results = new AboutUsInformationModel();
            await Task.Run(() =>
            {
                try
                {
                    // This route is served by GetProductLicenseInformtion, not by the business
                    // method whose name matches the route.
                    results = GetLicenseBusiness().GetProductLicenseInformtion();
                }
                catch (Exception e)
                {
                    Log.Error("Failed to load product licenses!", e);
                }
            });
            return Ok(results);
        }

        [HttpGet]
        [Route("GetLicenseInformation")]
        public async Task<IActionResult> GetLicenseInformation()
        {
            var results = new AboutUsInformationModel();
            await Task.Run(() =>
            {
                try
                {
                    // This route is served by GetAboutUsLicenseInformtion, the counterpart of the
                    // mapping above.
                    results = GetLicenseBusiness().GetAboutUsLicenseInformtion();
                }
                catch (Exception e)
                {
                    Log.Error("Failed to load product licenses!", e);
                }
            });
            return Ok(results);
        }

        [HttpGet]
        [Route("validproducts")]
        public async Task<IActionResult> GetValidProducts()
        {
            List<string> validProducts = new List<string>();
            await Task.Run(() => {
                try
                {
                    validProducts = GetLicenseBusiness().GetValidProducts();
                }
                catch (Exception e)
                {
                    Log.Error("Failed to load licenses!", e);
                }
            });
            // ToArray makes the reply a JSON array, which is empty when loading failed.
            return Ok(validProducts.ToArray());
        }

        [HttpGet]
        [Route("check-valid-driver/{nameDriver}")]        
        public async Task<IActionResult> CheckValidDrivers(string nameDriver)
        {
            // Stays null when the business call throws, because the catch only logs. That null is
            // what the action then returns.
            IActionResult result = null;
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    result = Ok(GetLicenseBusiness().CheckValidDriver(nameDriver));

                }
                catch (Exception)
                {
                    Log.Error("Failed to get driver licenses!");
                }
            });
            return result;
        }

        [HttpGet]
        [Route("GetPrivileges/{username}")]
        public async Task<IActionResult> GetPrivilegesByProducts(string username)
        {
            IActionResult result = null;
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    // The inner Ok wraps the driver-check result, and that action result is stored
                    // for after the await.
                    result = Ok(GetLicenseBusiness().CheckPrivilegesForAllProduct(username));

                }
                catch (Exception)
                {
                    Log.Error("Failed to get privileges!");
                }
            });
            // Ok wraps the stored action result again, so the reply value is the inner result
            // object, or null when the call threw.
            return Ok(result);
        }

        [HttpGet]
        [AllowAnonymous]
        [Route("check-license-expire")]
        public async Task<IActionResult> CheckLicenseExpire()
        {
            // false is the reply both when the license is reported invalid and when the check
            // throws.
            var result = false;
            await Task.Run(() => {
                try
                {
                    result = GetLicenseBusiness().CheckLicenseExpire();
                }
                catch (Exception e)
                {
                    Log.Error("licenses Invalid!", e);
                }
            });
            return Ok(result);
        }

        [HttpGet]
        [Route("CheckLicense")]
        public IActionResult CheckLicenseOfProduct([FromQuery] string productName)
        {
            try
            {
                var result = GetLicenseBusiness().CheckLicenseOfProduct(productName);
                return Ok(result);
                
            }
            catch (Exception e)
            {
                Log.Error("CheckLicenseOfProduct", e);
                return Ok(false);
            }
        }
        [HttpGet]
        [Route("GetAdministrationBuildVersion")]
        [AllowAnonymous]
        public IActionResult GetAdministrationBuildVersion()
        {
            try
            {
                var result = GetLicenseBusiness().GetAdministrationBuildVersion();
                // The version is wrapped in ValueResponse<string>. On failure the same wrapper
                // carries "Unknown", so the reply shape never changes.
                return Ok(new ValueResponse<string>(result));
            }
            catch (Exception e)
            {
                Log.Error("CheckLicenseOfProduct", e);
                return Ok(new ValueResponse<string>("Unknown"));
            }
        }
    }
}
