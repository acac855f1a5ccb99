using VELTATIA.TRS.API.Core.Models.Validation;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Reflection;
using Unity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers;

/// <summary>
///     The validation profile option controller.
/// </summary>
[Route("api/ectd/[controller]")]
public class ValidationProfileOptionController : EctdBaseController
{
    /// <summary>
    /// The logger is named after the declaring type, so log output can be filtered by this
    /// controller.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #region Constructor
    private Func<VELTATIA.TRS.API.Core.Business.Validation.ValidationProfileOption> _validatonProfileOptionFunc;
    public ValidationProfileOptionController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
    {
        // The business object is resolved from the plugin container on every call, not once at
        // construction. Because the resolve runs inside each action's Task.Run lambda, a
        // resolution failure is caught by that action's catch block and returned as a 500.
        this._validatonProfileOptionFunc = () =>
        {
            return PluginPackage.PluginContainer.Resolve<VELTATIA.TRS.API.Core.Business.Validation.ValidationProfileOption>();
        };
    }
    #endregion

    /// <summary>
    ///     Get all criteria versions by a region name.
    /// </summary>
    /// <param name="region">
    ///     The target region.
    /// </param>
    /// <returns>
    ///     The list of criteria versions.
    /// </returns>
    [HttpGet]
    [Route("GetAllCriteriaVersionsByRegionName")]
    public async Task<IActionResult> GetAllCriteriaVersionsByRegionName([FromQuery] string region)
    {
        // Only null or empty is rejected, so a whitespace-only region is passed through. The 400
        // body is the current ModelState, which holds binding errors only, never this check.
        if (string.IsNullOrEmpty(region))
        {
            await LogErrorModelState("GetAllCriteriaVersionsByRegionName", Log, ModelState);
            return BadRequest(ModelState);
        }
        try
        {
            // Task.Run moves the synchronous business call onto a thread-pool thread. Any
            // exception it throws is rethrown at the await, so the catch below still handles it.
            IList<string> resultList = await Task.Run(() => this._validatonProfileOptionFunc().GetAllCriteriaVersionsByRegionName(region));
            return Ok(resultList);
        }
        catch (Exception e)
        {
            Log.Error("GetAllCriteriaVersionsByRegionName throws exception", e);
            // Only the 500 status is returned after the exception is logged.
            return StatusCode(500);
        }
    }

    /// <summary>
    ///     Get all criteria versions by a region name and version.
    ///     example: regionName is EU, and regionVersion is 12.5; versions returned should at or before 12.5.
    /// </summary>
    /// <param name="region">
    ///     The target region.
    /// </param>
    /// <param name="regionVersion">
    ///     The target region version.
    /// </param>
    /// <returns>
    ///     All the criterias versions.
    /// </returns>
    [HttpGet]
    [Route("GetAllCriteriaVersionsByRegionNameAndVersion")]
    public async Task<IActionResult> GetAllCriteriaVersionsByRegionNameAndVersion([FromQuery] string region, [FromQuery] string regionVersion)
    {
        // Both values are required. The version filtering ("at or before regionVersion") is done
        // by the business layer, not here.
        if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(regionVersion))
        {
            await LogErrorModelState("GetAllCriteriaVersionsByRegionNameAndVersion", Log, ModelState);
            return BadRequest(ModelState);
        }
        try
        {
            IList<string> resultList = await Task.Run(() => this._validatonProfileOptionFunc().GetAllCriteriaVersionsByRegionNameAndVersion(region, regionVersion));
            return Ok(resultList);
        }
        catch (Exception e)
        {
            Log.Error("GetAllCriteriaVersionsByRegionNameAndVersion throws exception", e);
            return StatusCode(500);
        }
    }

    /// <summary>
    ///     Get all the profiles by a criteria version.
    /// </summary>
    /// <param name="region">
    ///     The target region.
    /// </param>
    /// <param name="version">
    ///     The criteria version.
    /// </param>
    /// <returns>
    ///     All the profiles including mandatory and optional.
    /// </returns>
    [HttpGet]
    [Route("GetAllProfilesByCriteriaVersion")]
    public async Task<IActionResult> GetAllProfilesByCriteriaVersion([FromQuery] string region, [FromQuery] string version)
    {
        // Both region and version must be non-empty. Whitespace-only values pass this check.
        if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(version))
        {
            await LogErrorModelState("GetAllProfilesByCriteriaVersion", Log, ModelState);
            return BadRequest(ModelState);
        }
        try
        {
            IList<ProfileModel> resultList = await Task.Run(() => this._validatonProfileOptionFunc().GetAllProfilesByCriteriaVersion(region, version));
            return Ok(resultList);
        }
        catch (Exception e)
        {
            Log.Error("GetAllProfilesByCriteriaVersion throws exception", e);
            return StatusCode(500);
        }
    }

    /// <summary>
    ///     Get all the profile categories by a profile.
    /// </summary>
    /// <param name="profileId">
    ///     The target profile id.
    /// </param>
    /// <returns>
    ///     All the profile categories.
    /// </returns>
    [HttpGet]
    [Route("GetProfileCategoriesByProfileId")]
    public async Task<IActionResult> GetProfileCategoriesByProfileId([FromQuery] long profileId)
    {
        // A missing or non-numeric profileId binds to 0, so it is rejected here along with
        // negative ids.
        if (profileId <= 0)
        {
            await LogErrorModelState("GetProfileCategoriesByProfileId", Log, ModelState);
            return BadRequest(ModelState);
        }
        try
        {
            IList<ProfileCategoryModel> resultList = await Task.Run(() => this._validatonProfileOptionFunc().LoadProfileCategories(profileId));
            return Ok(resultList);
        }
        catch (Exception e)
        {
            Log.Error("GetProfileCategoriesByProfileId throws exception", e);
            return StatusCode(500);
        }
    }

    /// <summary>
    ///     Returns all the profile categories for a xml profile.
    /// </summary>
    /// <param name="region">
    ///     The target region.
    /// </param>
    /// <param name="profileName">
    ///     The target profile name.
    /// </param>
    /// <returns>
    ///     All the profile categories.
    /// </returns>
    [HttpGet]
    [Route("GetXmlProfileCategoriesByProfileName")]
    public async Task<IActionResult> GetXmlProfileCategoriesByProfileName([FromQuery] string region, [FromQuery] string profileName)
    {
        // Both region and profileName must be non-empty. Whitespace-only values pass this check.
        if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(profileName))
        {
            await LogErrorModelState("GetXmlProfileCategoriesByProfileName", Log, ModelState);
            return BadRequest(ModelState);
        }
        try
        {
            IList<ProfileCategoryModel> resultList = await Task.Run(() => this._validatonProfileOptionFunc().LoadXmlProfileCategories(region, profileName));
            return Ok(resultList);
        }
        catch (Exception e)
        {
            Log.Error("GetXmlProfileCategoriesByProfileName throws exception", e);
            return StatusCode(500);
        }
    }

    /// <summary>
    ///     Returns xml profile category for section.
    ///     It is a specific profile categories defined in ectd schema.
    /// </summary>
    /// <returns>
    ///     All the profile categories.
    /// </returns>
    [HttpGet]
    [Route("loadXmlSectionProfileCategories")]
    public async Task<IActionResult> LoadXmlSectionProfileCategories()
    {
        // This action takes no input, so there is no validation step and only a thrown exception
        // yields a non-200 reply.
        try
        {
            IList<ProfileCategoryModel> resultList = await Task.Run(() => this._validatonProfileOptionFunc().LoadXmlSectionProfileCategories());
            return Ok(resultList);
        }
        catch (Exception e)
        {
            Log.Error("LoadXmlSectionProfileCategories throws exception", e);
            return StatusCode(500);
        }
    }


    /// <summary>
    ///     Returns the profile xml for section.
    /// </summary>
    /// <returns>
    ///     All the profile  defined in ectd schema.
    /// </returns>
    [HttpGet]
    [Route("loadSectionProfile")]
    public async Task<IActionResult> LoadSectionProfile()
    {
        // This action takes no input, so there is no validation step and only a thrown exception
        // yields a non-200 reply.
        try
        {
            IList<ProfileModel> resultList = await Task.Run(() => this._validatonProfileOptionFunc().LoadSectionProfile());
            return Ok(resultList);
        }
        catch (Exception e)
        {
            Log.Error("LoadSectionProfile throws exception", e);
            return StatusCode(500);
        }
    }
}
