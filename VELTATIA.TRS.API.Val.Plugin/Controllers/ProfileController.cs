using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Business.Validation;
using VELTATIA.TRS.API.Core.Models.Validation;
using VELTATIA.TRS.API.Val.Plugin.Business;
using VELTATIA.TRS.API.Val.Plugin.Business.Commands;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Val.Plugin.Controllers
{
    /// <summary>
    /// Controller for validation profiles under api/val/profile. Each action resolves a named
    /// "CheckProductPermissionCommandService" command from the plugin container and returns 401
    /// when the caller lacks the product privilege.
    /// </summary>
    [Route("api/val/[controller]")]
    public class ProfileController : ValBaseController
    {
        /// <summary>
        /// Factories resolve a fresh instance from the plugin container on every call, so each
        /// request gets whatever lifetime the container registration gives.
        /// </summary>
        private Func<ProfileLogic> _profileLogicFunc;
        private Func<ValidationProfileOption> _validatonProfileOptionFunc;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ProfileController(IHttpContextAccessor httpContextAccessor)
            : base(httpContextAccessor)
        {
            // PluginPackage is set by the base constructor, which runs first, so it is available
            // here.
            _profileLogicFunc = () => PluginPackage.PluginContainer.Resolve<ProfileLogic>();
            _validatonProfileOptionFunc = () => PluginPackage.PluginContainer.Resolve<ValidationProfileOption>();
        }

        /// <summary>
        /// The permission check runs before anything else, so an unauthorized caller gets 401 even
        /// when the request would also fail.
        /// </summary>
        [HttpGet("allProfiles")]
        public async Task<IActionResult> GetAllProfiles()
        {
            var hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService")
                .HasPrivilege();
            if (!hasPrivilege) return Unauthorized();

            // Task.Run moves the synchronous logic call off the request thread. Exceptions are
            // caught inside the lambda, so the task always completes with a result.
            var actions = await Task.Run<IActionResult>(() =>
            {
                try
                {
                    return Ok(_profileLogicFunc().GetAllProfiles());
                }
                catch (Exception ex)
                {
                    Log.Error("GetAllProfiles throws exception", ex);
                    return StatusCode(500);
                }
            });

            // The result is returned as it is: a caught failure answers a bare 500.
            return actions;
        }

        /// <summary>
        /// Get profiles by Criteria Version
        /// </summary>
        /// <param name="region">Region Name</param>
        /// <param name="version">Criteria Version</param>
        /// <returns>Returns list of profiles by criteria version</returns>
        [HttpGet]
        [Route("GetAllProfilesByCriteriaVersion")]
        public async Task<IActionResult> GetAllProfilesByCriteriaVersion([FromQuery] string region, [FromQuery] string version)
        {
            var hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService")
                .HasPrivilege();
            if (!hasPrivilege) return Unauthorized();

            // Null and empty strings are both rejected. ModelState may hold no errors here, so the
            // 400 body can be empty.
            if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(version))
            {
                await LogErrorModelState("GetAllProfilesByCriteriaVersion", Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                // Unlike the wrapped actions, the try/catch sits around the await, so an exception
                // from the logic surfaces here and gives a real 500 response.
                var result = await Task.Run(() => _validatonProfileOptionFunc().GetAllProfilesByCriteriaVersion(region, version));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetAllProfilesByCriteriaVersion throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get System Profiles by Region
        /// </summary>
        /// <param name="region">Region Name</param>
        /// <returns>Returns list of system profiles by region</returns>
        [HttpGet]
        [Route("GetXmlProfilesByRegion")]
        public async Task<IActionResult> GetXmlProfilesByRegion([FromQuery] string region)
        {
            var hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService")
                .HasPrivilege();
            if (!hasPrivilege) return Unauthorized();

            if (string.IsNullOrEmpty(region))
            {
                await LogErrorModelState("GetXmlProfilesByRegion", Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                var result = await Task.Run(() => _validatonProfileOptionFunc().GetXmlProfilesByRegion(region));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetXmlProfilesByRegion throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Route segments are always present when this action matches, so the empty check mainly
        /// guards against an empty value after binding.
        /// </summary>
        [HttpGet]
        [Route("GetXmlProfiles/{region}/{dtdVersion}")]
        public async Task<IActionResult> GetXmlProfiles(string region, string dtdVersion)
        {
            var hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService")
                .HasPrivilege();
            if (!hasPrivilege) return Unauthorized();

            if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(dtdVersion))
            {
                await LogErrorModelState("GetXmlProfiles", Log, ModelState);
                return BadRequest(ModelState);
            }

            // Same pattern as GetAllProfiles: a failure answers a bare 500.
            var actions = await Task.Run<IActionResult>(() =>
            {
                try
                {
                    return Ok(_profileLogicFunc().GetXmlProfiles(region, dtdVersion));
                }
                catch (Exception ex)
                {
                    Log.Error("GetXmlProfiles throws exception", ex);
                    return StatusCode(500);
                }
            });

            return actions;
        }

        [HttpGet("getXmlProfile/{region}/{name}")]
        public async Task<IActionResult> GetXmlProfile(string region, string name)
        {
            var hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService")
                .HasPrivilege();
            if (!hasPrivilege) return Unauthorized();

            if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(name))
            {
                await LogErrorModelState("GetXmlProfile", Log, ModelState);
                return BadRequest(ModelState);
            }

            // Same pattern: a logic failure answers a bare 500.
            var actions = await Task.Run<IActionResult>(() =>
            {
                try
                {
                    return Ok(_profileLogicFunc().GetXmlProfile(region, name));
                }
                catch (Exception ex)
                {
                    Log.Error("GetXmlProfile throws exception", ex);
                    return StatusCode(500);
                }
            });

            return actions;
        }

        /// <summary>
        /// Get System profile categories by profile name
        /// </summary>
        /// <param name="region">Region Name</param>
        /// <param name="profileName">Profile Name</param>
        /// <returns>Returns list of system profile categories by profile name</returns>
        [HttpGet]
        [Route("GetXmlProfileCategoriesByProfileName")]
        public async Task<IActionResult> GetXmlProfileCategoriesByProfileName([FromQuery] string region, [FromQuery] string profileName)
        {
            var hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService")
                .HasPrivilege();
            if (!hasPrivilege) return Unauthorized();

            if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(profileName))
            {
                await LogErrorModelState("GetXmlProfileCategoriesByProfileName", Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                var result = await Task.Run(() => _validatonProfileOptionFunc().LoadXmlProfileCategories(region, profileName));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetXmlProfileCategoriesByProfileName throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get profile categories by profile id
        /// </summary>
        /// <param name="profileId">Profile Id</param>
        /// <returns>Returns list of profile categories by profile id</returns>
        [HttpGet]
        [Route("GetProfileCategoriesByProfileId")]
        public async Task<IActionResult> GetProfileCategoriesByProfileId([FromQuery] long profileId)
        {
            var hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService")
                .HasPrivilege();
            if (!hasPrivilege) return Unauthorized();

            // Zero counts as invalid here, and a non-numeric query value binds to 0, so it gets
            // 400 as well.
            if (profileId <= 0)
            {
                await LogErrorModelState("GetProfileCategoriesByProfileId", Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                var result = await Task.Run(() => _validatonProfileOptionFunc().LoadProfileCategories(profileId));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetProfileCategoriesByProfileId throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get all criteria versions by region name
        /// </summary>
        /// <param name="region">Region Name</param>
        /// <returns>Returns list of criteria versions by region name</returns>
        [HttpGet]
        [Route("GetAllCriteriaVersionsByRegionName")]
        public async Task<IActionResult> GetAllCriteriaVersionsByRegionName([FromQuery] string region)
        {
            var hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService")
                .HasPrivilege();
            if (!hasPrivilege) return Unauthorized();

            if (string.IsNullOrEmpty(region))
            {
                await LogErrorModelState("GetAllCriteriaVersionsByRegionName", Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                var result = await Task.Run(() => _validatonProfileOptionFunc().GetAllCriteriaVersionsByRegionName(region));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetAllCriteriaVersionsByRegionName throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get all criteria versions by region name
        /// </summary>
        /// <param name="region">Region Name</param>
        ///  <param name="regionVersion">RegionVersion</param>
        /// <returns>Returns list of criteria versions by region name</returns>
        [HttpGet]
        [Route("GetAllCriteriaVersionsByRegionNameAndVersion")]
        public async Task<IActionResult> GetAllCriteriaVersionsByRegionNameAndVersion([FromQuery] string region, [FromQuery] string regionVersion)
        {
            var hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService")
                .HasPrivilege();
            if (!hasPrivilege) return Unauthorized();

            if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(regionVersion))
            {
                await LogErrorModelState("GetAllCriteriaVersionsByRegionNameAndVersion", Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                var result = await Task.Run(() => _validatonProfileOptionFunc().GetAllCriteriaVersionsByRegionNameAndVersion(region, regionVersion));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetAllCriteriaVersionsByRegionNameAndVersion throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The order differs from the GET actions. Model validation comes first, so an invalid body
        /// gets 400 before the permission check runs.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Post([FromBody]ProfileModel profileModel)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }
            var hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService")
                .HasPrivilege();
            if (!hasPrivilege) return Unauthorized();
            try
            {
                // CreateProfile is awaited directly without Task.Run, so its exceptions are caught
                // by the surrounding catch.
                var result = await _profileLogicFunc().CreateProfile(profileModel);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// An update uses the same validation and permission order as Post. The log labels reuse
        /// "Post", so entries for this action read as Post.
        /// </summary>
        [HttpPut]
        public async Task<IActionResult> Put([FromBody]ProfileModel profileModel)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }
            var hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService")
                .HasPrivilege();
            if (!hasPrivilege) return Unauthorized();
            try
            {
                var result = await _profileLogicFunc().UpdateProfile(profileModel);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Delete profile by key
        /// </summary>
        /// <param name="profileKey">Profile Key</param>
        /// <returns>Returns true/false</returns>
        [HttpDelete]
        [Route("DeleteProfileByKey/{profileKey}")]
        public async Task<IActionResult> DeleteProfileByKey(long profileKey)
        {
            // Only negative keys are rejected, so key 0 passes through to DeleteByKey. The
            // explicit model error gives the 400 body content.
            if (profileKey < 0)
            {
                ModelState.AddModelError(nameof(profileKey), $"{nameof(profileKey)} is invalid.");
                await LogErrorModelState(nameof(DeleteProfileByKey), Log, ModelState);
                return BadRequest(ModelState);
            }

            var hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService")
                .HasPrivilege();
            if (!hasPrivilege) return Unauthorized();
            try
            {
                // DeleteByKey is called synchronously on the request thread, and its result is
                // returned as is.
                var result =_profileLogicFunc().DeleteByKey(profileKey);
                return Ok(result);
            }
            catch (Exception ex)
            {
                // A delete failure logs at Fatal level, and the base InternalServer helper builds
                // the response, unlike the other actions.
                Log.Fatal(nameof(DeleteProfileByKey) + " throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Get Profile By Id
        /// </summary>
        /// <param name="id">Profile Key</param>
        /// <returns>Returns Profile</returns>
        [HttpGet]
        [Route("GetProfileById/{id}")]
        public async Task<IActionResult> GetProfileById(long id)
        {
            // Zero passes this check. The error is recorded under the key "profileKey", not "id".
            if (id < 0)
            {
                ModelState.AddModelError("profileKey", "profileKey is invalid.");
                await LogErrorModelState(nameof(GetProfileById), Log, ModelState);
                return BadRequest(ModelState);
            }
            var hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService")
                .HasPrivilege();
            if (!hasPrivilege) return Unauthorized();
            try
            {
                var result =await Task.Run(() => _profileLogicFunc().GetProfile(id));
                return Ok(result);
            }
            catch (Exception ex)
            {
                // The log message names GetProfileCategoriesByProfileId, so failures of this
                // action appear under that name in the log.
                Log.Error("GetProfileCategoriesByProfileId throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("getProfileByName")]
        public async Task<IActionResult> GetProfileByName([FromQuery] string name)
        {
            // The name is checked before the permission, so an empty name gives 400 even for a
            // caller without the privilege.
            if (string.IsNullOrEmpty(name))
            {
                await LogErrorModelState("GetProfileByName", Log, ModelState);
                return BadRequest(ModelState);
            }
            var hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService")
                .HasPrivilege();
            if (!hasPrivilege) return Unauthorized();

            // Same pattern: exceptions answer a bare 500.
            var actions = await Task.Run<IActionResult>(() =>
            {
                try
                {
                    return Ok(_profileLogicFunc().GetProfileByName(name));
                }
                catch (Exception ex)
                {
                    Log.Error("GetProfileByName throws exception", ex);
                    return StatusCode(500);
                }
            });

            return actions;
        }
    }
}
