/*
 * Serves HTTP endpoints under api/ectd/AdminPrivilege that answer three kinds of question: whether
 * eCTDXPress features are licensed, which admin privilege flags the logged-in user holds for a
 * product, and whether named metadata may be edited according to a privileges XML file inside an
 * ICH or region package. Every collaborator is obtained through a delegate that resolves from
 * PluginPackage.PluginContainer when it is invoked, so resolution happens per request rather than
 * at construction. The license endpoints first check the eCTDXPress product against the ISM
 * license. The privilege endpoints combine the user's privileges for the "DEFAULT" scope and the
 * product's ID before testing flags. The metadata endpoint only locates the package file and
 * delegates the decision to AdminPrivilegesMetaData.
 */
using GARVANEX.License.Interface;
using VELTATIA.TRS.API.Core.Attributes;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Win.IO;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using IchClientMefPackage = VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
using RegionClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using System.IO;
using Path = VELTATIA.TRS.Common.Win.IO.Path;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// API controller for user privileges check in eCTD module
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class AdminPrivilegeController(IHttpContextAccessor httpContextAccessor) : EctdBaseController(httpContextAccessor)
    {
        /// <summary>
        /// The license delegates resolve named registrations: "eCTDXPress" for the feature license
        /// and its service, and "ISM" for the license object that validates a product.
        /// </summary>
        protected Func<ILicense> LicenseFunc { get; } = () => PluginPackage.PluginContainer.Resolve<ILicense>("eCTDXPress");
        public Func<ILicenseService> ProductLicenseService { get; set; } = () => PluginPackage.PluginContainer.Resolve<ILicenseService>("eCTDXPress");
        protected Func<ICSCLicense> ProductLicenseFunc { get; } = () => PluginPackage.PluginContainer.Resolve<ICSCLicense>("ISM");
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Func<AdminPrivilegesMetaData> _adminPrivilegesFunc = () => PluginPackage.PluginContainer.Resolve<AdminPrivilegesMetaData>();
        private Func<IServiceHelper> _serviceHelperFunc = () => PluginPackage.PluginContainer.Resolve<IServiceHelper>();
        /// <summary>
        /// Settable, so the resolver used to find ICH and region packages can be replaced on an
        /// instance.
        /// </summary>
        private Func<ITrsApplication> TrsApplication
        {
            set; get; 
        } = () => PluginPackage.PluginContainer.Resolve<ITrsApplication>();

        private const string ICH = "ICH";
        /// <summary>
        /// File name appended to a package directory to locate the metadata privileges XML.
        /// </summary>
        private const string METADATAPRIVILEGES_NAME = "MetadataPrivileges.xml";

        /// <summary>
        /// Localization key used as a format string; the offending field name is passed as its
        /// argument.
        /// </summary>
        private const string MSG_INVALID = "Message.Error.Invalid";

        private Func<IProducts> ProductFunc = () => PluginPackage.PluginContainer.Resolve<IProducts>();

        /// <summary>
        /// Check if specific feature license is valid or not
        /// </summary>
        /// <param name="feature">Name of feature</param>
        /// <returns>True if current license is valid otherwise return false</returns>
        [HttpGet, Route("{feature}")]
        public async Task<IActionResult> Get(string feature)
        {
            try
            {
                var result = false;
                // The product record for eCTDXPress is checked by the ISM license; an invalid
                // license yields a 200 response with false rather than an error status.
                var license = ProductFunc().GetProductByName("eCTDXPress");
                var valid = ProductLicenseFunc().IsValidProductLicense(license);
                if (!valid)
                {
                    Log.Error($"Access forbidden! Please contact your system administrator for the license. Product name: {license.ProductName}");
                    return Ok(result);
                }

                // An empty feature name or exactly "All" (case-sensitive) is answered with true
                // immediately.
                if (string.IsNullOrEmpty(feature) || feature.Equals("All"))
                {
                    result = await Task.FromResult<bool>(true);
                    return Ok(result);
                }
                // Past the license check, the background task returns true for whatever feature
                // was requested.
                result = await Task.Run(() =>
                {
                    return true;
                });
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to check license of current feature {feature}", ex);
                // Any exception during the check, including from container resolution, is turned
                // into a 403 response.
                return Forbid();
            }
        }

        /// <summary>
        /// Check if specific features license is valid or not
        /// </summary>
        /// <param name="features">Names of features</param>
        /// <returns>True if current license is valid otherwise return false</returns>
        [HttpPost, Route("hasLicense")]
        public async Task<IActionResult> Post([FromBody] string[] features)
        {
            // A null or empty body is rejected with 400 and the localized "RequiredField" message
            // for "Feature".
            if (features == null || features.Length < 1)
            {
                var message = CommonLocalizer["RequiredField", "Feature"]?.Value;
                return BadRequest(message);
            }
            var license = ProductFunc().GetProductByName("eCTDXPress");
            var valid = ProductLicenseFunc().IsValidProductLicense(license);
            var licenseInfos = new Dictionary<string, bool>();
            if (!valid)
            {
                Log.Error($"Access forbidden! Please contact your system administrator for the license. Product name: {license.ProductName}");
                // With an invalid product license the response is 200 with an empty dictionary, so
                // callers receive no feature entries at all.
                return Ok(licenseInfos);
            }
            // Failures inside the task are only logged; whatever entries were added before the
            // failure are still returned with 200.
            await Task.Run(() => {
                try
                {
                    // Resolution happens before the loop, so if it throws the dictionary stays
                    // empty.
                    var ttitLic = LicenseFunc();
                    foreach (var feature in features)
                    {
                        // Dictionary.Add throws on a repeated name; for ["A","B","A"] the third
                        // Add fails, the error is logged and the response is {A:true,B:true}.
                        licenseInfos.Add(feature, true);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to check licenses!", ex);
                }
            });
            return Ok(licenseInfos);
        }

        /// <summary>
        /// Check if current user has such kind of privilege or not
        /// </summary>
        /// <param name="product">Name of product</param>
        /// <param name="privs">Privilege flags to check</param>
        /// <returns>1 for each privilege the user has, otherwise 0</returns>
        [HttpGet, Route("{product}/{privileges}")]
        public async Task<IEnumerable<int>> Get(string product, [FromQuery] long[] privs)
        {
            try
            {
                // Validates the name against TrsProducts; a parse failure is only logged and
                // processing continues with the same name.
                _ = (TrsProducts)Enum.Parse(typeof(TrsProducts), product);
            }
            catch (ArgumentException ex)
            {
                string message = $"{product} is not a valid product.";
                Log.Error(message, ex);
            }
            var helper = PluginPackage.PluginContainer.Resolve<IServiceHelper>();
            // The user is read on the request path before Task.Run, so the background work uses
            // the user captured here.
            var user = helper.LoginService.User;
            return await Task.Run(() =>
            {
                try
                {
                    var productKey = PluginPackage.PluginContainer.Resolve<IProducts>().GetProductByName(product).ID;
                    // The combined privileges are reduced to the bitmask for AdminPrivileges; if
                    // the cast yields null, the call throws and the catch returns an empty list.
                    var privilegeFlag = (user.GetCombinedPrivileges("DEFAULT", "", productKey) as Privileges).GetPrivilegeFlag(typeof(AdminPrivileges));
                    var allowFuncFlags = new List<int>();
                    foreach (var f in privs)
                    {
                        // A flag counts only when all of its bits are set: with a mask of 6, f=2
                        // gives 6&2=2, so 1, while f=3 gives 6&3=2≠3, so 0. Output order matches
                        // the query order, and f=0 always yields 1.
                        allowFuncFlags.Add((privilegeFlag & f) == f ? 1 : 0);
                    }

                    return allowFuncFlags;
                }
                catch (Exception ex)
                {
                    Log.Error(nameof(Get), ex);
                    // Any failure yields an empty sequence rather than an error status, which
                    // looks the same to a caller as an empty query.
                    return [];
                }
            });
        }

        /// <summary>
        /// Reports, for each requested numeric flag, whether the user's combined privileges for the
        /// named product grant it. Validation gathers errors for both inputs before returning a
        /// single 400, and any later exception is logged and mapped to InternalServer.
        /// </summary>
        [HttpPost, Route("{product}/privilegemetadata")]
        public async Task<IActionResult> GetSpecificPrivilegeFromISM(string product, [FromBody] long[] privileges)
        {
            try
            {
                if (string.IsNullOrEmpty(product))
                {
                    ModelState.AddModelError("product", string.Format(EctdLocalizer[MSG_INVALID]?.Value, "product"));
                }
                if (privileges == null || privileges.Length == 0)
                {
                    ModelState.AddModelError("privileges", string.Format(EctdLocalizer[MSG_INVALID]?.Value, "privileges"));
                }

                if (ModelState.ErrorCount > 0)
                {
                    return BadRequest(ModelState);
                }

                IUser user = _serviceHelperFunc().LoginService.User;
                long productKey = ProductFunc().GetProductByName(product).ID;
                Privileges privilegeFlag = user.GetCombinedPrivileges("DEFAULT", "", productKey) as Privileges;
                IDictionary<string, bool> privilegeResult = new Dictionary<string, bool>();
                foreach (long priflag in privileges)
                {
                    // Result keys are the flags' decimal strings; a repeated flag makes Add throw,
                    // which becomes an InternalServer response.
                    var allow = privilegeFlag.GetPrivilege(priflag);
                    privilegeResult.Add(priflag.ToString(), allow);
                }
                // The dictionary is serialized here and handed to Ok as a string.
                var res = JsonConvert.SerializeObject(privilegeResult);
                // Nothing is awaited asynchronously; this only keeps the async signature, so the
                // method completes synchronously.
                await Task.CompletedTask;

                return Ok(res);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(GetSpecificPrivilegeFromISM), ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Same flow as the numeric variant, but the body carries AdminPrivileges member names, and
        /// the response keys are those names as sent.
        /// </summary>
        [HttpPost, Route("{product}/privilegesfromdb")]
        public async Task<IActionResult> CheckPrivileges(string product, [FromBody] string[] options)
        {
            try
            {
                if (string.IsNullOrEmpty(product))
                {
                    ModelState.AddModelError("product", string.Format(EctdLocalizer[MSG_INVALID]?.Value, "product"));
                }
                if (options == null || options.Length == 0)
                {
                    ModelState.AddModelError("options", string.Format(EctdLocalizer[MSG_INVALID]?.Value, "options"));
                }

                if (ModelState.ErrorCount > 0)
                {
                    return BadRequest(ModelState);
                }

                IUser user = _serviceHelperFunc().LoginService.User;
                long productKey = ProductFunc().GetProductByName(product).ID;
                Privileges privilegeFlag = user.GetCombinedPrivileges("DEFAULT", "", productKey) as Privileges;
                IDictionary<string, bool> privilegeResult = new Dictionary<string, bool>();
                foreach (string privOption in options)
                {
                    // Enum.Parse is case-sensitive and throws on an unknown name, so one bad
                    // option such as "X" fails the whole request with InternalServer.
                    var privKey = Enum.Parse(typeof(AdminPrivileges), privOption);
                    if (privKey != null)
                    {
                        var allow = privilegeFlag.GetPrivilege(privKey);
                        privilegeResult.Add(privOption.ToString(), allow);
                    }
                }
                var res = JsonConvert.SerializeObject(privilegeResult);
                await Task.CompletedTask;

                return Ok(res);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(CheckPrivileges), ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Decides whether metadata may be edited by reading MetadataPrivileges.xml from the
        /// package that matches region and version. The version itself is not validated here; a
        /// missing package is reported as a 400 keyed by the package kind.
        /// </summary>
        [HttpPost, Route("caneditmetadata/{region}/{version}")]
        public async Task<IActionResult> GetPrivilegesMetadataFromXML(string region, string version, [FromBody] string[] metadataNames)
        {
            try
            {
                if (string.IsNullOrEmpty(region))
                {
                    ModelState.AddModelError("region", string.Format(EctdLocalizer[MSG_INVALID]?.Value, "region"));
                }

                if (metadataNames == null || metadataNames.Length == 0)
                {
                    ModelState.AddModelError("metadataNames", string.Format(EctdLocalizer[MSG_INVALID]?.Value, "metadataNames"));
                }

                if (ModelState.ErrorCount > 0)
                {
                    return BadRequest(ModelState);
                }

                string privilegeDirPath = string.Empty;

                // Exact, case-sensitive match: "ICH" packages are found by version alone, while
                // every other region is looked up by region and version together.
                if (region == ICH)
                {
                    var ichPackage = TrsApplication().FindIchMefPackage(version) as IchClientMefPackage;
                    if (ichPackage is null)
                    {
                        ModelState.AddModelError("ichClientPackage", string.Format(EctdLocalizer[MSG_INVALID]?.Value, "ichClientPackage"));
                        return BadRequest(ModelState);
                    }

                    // The resulting path points at the XML file itself, inside the package's
                    // directory.
                    privilegeDirPath = Path.Combine(ichPackage.DirectoryPath, METADATAPRIVILEGES_NAME);                    
                }
                else
                {
                    var regionPackage = TrsApplication().FindRegionMefPackage(region, version) as RegionClientMefPackage;

                    if (regionPackage is null)
                    {
                        ModelState.AddModelError("regionClientPackage", string.Format(EctdLocalizer[MSG_INVALID]?.Value, "regionClientPackage"));
                        return BadRequest(ModelState);
                    }

                    privilegeDirPath = Path.Combine(regionPackage.DirectoryPath, METADATAPRIVILEGES_NAME);
                }

                // Placeholder replaced by whatever CanEditMetadata produces; that value is passed
                // to Ok as-is.
                object isPrivileged = string.Empty;

                // The service is disposed only after the awaited check finishes, giving each
                // request its own resolved instance for the duration of the read.
                using (AdminPrivilegesMetaData privService = _adminPrivilegesFunc())
                {
                    isPrivileged = await privService.CanEditMetadata(privilegeDirPath, metadataNames);
                }


                return Ok(isPrivileged);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(GetPrivilegesMetadataFromXML), ex);
                return InternalServer(ex);
            }
        }
    }
}
