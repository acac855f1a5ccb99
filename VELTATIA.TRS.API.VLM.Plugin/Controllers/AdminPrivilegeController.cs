/*
 * Answers VLM access questions over HTTP under api/vlm/AdminPrivilege. One action decides from
 * license counts, and the other two ask a UserPrivilege object. The license action reads two named
 * license services injected by Unity. The privilege actions resolve a UserPrivilege through
 * GetUserPrivilege and dispose it once the awaited call finishes. License errors are logged and
 * answered as false with a success status, while privilege errors are logged and turned into the
 * base controller's InternalServer response.
 */
using VELTATIA.TRS.API.Core.Attributes;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.PDF.Vlm.Business;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Reflection;
using Unity;
using VELTATIA.TRS.API.VLM.Plugin.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace VELTATIA.TRS.API.VLM.Plugin.Controllers
{
    [Route("api/vlm/[controller]")]
    public class AdminPrivilegeController : VlmBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Key looked up in the ISM license's LicenseInfo; a count above zero grants VLM access on
        /// its own.
        /// </summary>
        private const string VlmModuleName = "VLM";
        /// <summary>
        /// A factory rather than a stored instance, so each action gets its own UserPrivilege and
        /// can dispose it in a using block.
        /// </summary>
        protected Func<UserPrivilege> GetUserPrivilege { get; }

        /// <summary>
        /// Unity property injection picks the registration named ISM here and the one named Viewer
        /// for ViewerGARVANEXLicenseFunc; Get(feature) reads the VLM and Viewer counts from the
        /// first and ViewerVLM from the second.
        /// </summary>
        [Dependency("ISM")]
        public Func<ICSCLicense> GetLicenseService { get; set; }
        /// <summary>
        /// GARVANEXLicense
        /// </summary>
        [Dependency("Viewer")]
        public Func<ICSCLicense> ViewerGARVANEXLicenseFunc { get; set; }
        public AdminPrivilegeController(UserPrivilege userPrivilege, IHttpContextAccessor httpContextAccessor, Microsoft.Extensions.Configuration.IConfiguration configuration) :
            base(httpContextAccessor,configuration)
        {
            // Resolves from PluginPackage.PluginContainer every time the factory is called, not
            // once at construction.
            GetUserPrivilege = () => PluginPackage.PluginContainer.Resolve<UserPrivilege>();
        }

        /// <summary>
        /// Gets privileges of current user user whether can manage vlm module.
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        [HttpGet("{feature}")]
        [TrsResponseCache(int.MaxValue)]
        public IActionResult Get(string feature)
        {
            // Starts false so a thrown lookup leaves the answer as no access.
            bool result = false;
            try
            {
                //if do not have VLM Module license, check viewer license
                if (GetLicenseService.Invoke().LicenseInfo.ContainsKey(VlmModuleName) && GetLicenseService.Invoke().LicenseInfo[VlmModuleName] > 0)
                {
                    result = true;
                }
                else
                {
                    // The viewer route needs a positive Viewer count in the ISM license and a
                    // positive ViewerVLM count in the Viewer license; for example Viewer 3 with
                    // ViewerVLM 0 gives false. Each ContainsKey and indexer call invokes the
                    // service factory again.
                    if (GetLicenseService.Invoke().LicenseInfo.ContainsKey("Viewer") && GetLicenseService.Invoke().LicenseInfo["Viewer"] > 0
                        && ViewerGARVANEXLicenseFunc.Invoke().LicenseInfo.ContainsKey("ViewerVLM") && ViewerGARVANEXLicenseFunc.Invoke().LicenseInfo["ViewerVLM"] > 0)
                    {
                        result = true;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // feature appears only in this message and does not change which licenses are
                // checked.
                Log.Error($"Failed to check license of current feature {feature}", ex);
            }
            // Replies 200 with the boolean even after an exception.
            return Ok(result);
        }
        /// <summary>
        /// Gets whether current user has specific privilege to manage vlm module.
        /// e.g. module => /api/vlm/AdminPrivilege/PolicyManage;
        ///     VLM settings => /api/vlm/AdminPrivilege/SettingsManage;
        ///     customer overview =>/api/vlm/AdminPrivilege/CustomerOverview;
        /// The return value is true if has privilege, false is no privilege.
        /// </summary>
        /// <returns>True if has privilege, other false</returns>
        [HttpGet, Route("hasPrivilege/{functionality}")]
        public async Task<IActionResult> HasPrivilege(string functionality)
        {
            try
            {
                var result = false;
                // The using block disposes the privilege object after the awaited check completes.
                using (var privilege = GetUserPrivilege())
                {
                    result = await privilege.CheckPrivilege(functionality);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to validate privilege of current functionality {functionality}", ex);
                // The exception is handed to the base controller's InternalServer helper.
                return InternalServer(ex);
            }
        }
        /// <summary>
        /// Gets all functionalities of current user user whether can manage vlm module.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<IActionResult> Get()
        {
            try
            {
                IDictionary<string, bool> permissions = null;
                using (var privilege = GetUserPrivilege())
                {
                    permissions = await privilege.GetVlmUserPrivileges();
                }
                // A null dictionary is sent as a null body, not an empty array.
                if (permissions == null)
                {
                    return Ok(null);
                }
                // ToArray turns the dictionary into an array of key/value pairs, one per
                // functionality.
                return Ok(permissions.ToArray());
            }
            catch (Exception ex)
            {
                Log.Error("Get all permissions of vlm user throws exception", ex);
                return InternalServer(ex);
            }
        }
    }
}
