/*
 * Exposes admin HTTP endpoints that read and change user and group profiles, check names, emails
 * and activation, restore deleted entries, and return validation rules and user settings. Each
 * action resolves its business object from the plugin container at call time. When that object is
 * null, the action returns 400 with a localized message. Otherwise it passes route and body values
 * straight through and wraps the result in a 200. Mutating actions and profile reads first ask a
 * named command service whether the caller has the privilege, and return 401 when it is denied,
 * before any input validation. Any exception thrown inside an action's try block is logged and
 * turned into a bare 500.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using static VELTATIA.TRS.API.Admin.Plugin.Models.UserValidationRuleModel;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers;

[Route("api/admin/[controller]")]
public class AdminProfileController : AdminBaseController
{
    /// <summary>
    /// Invoked afresh in every action, so each request gets whatever instance the plugin container
    /// hands out at that moment rather than one fixed at construction.
    /// </summary>
    private Func<AdminProfile> _adminProfileFunc = () => PluginPackage.PluginContainer.Resolve<AdminProfile>();
    protected Func<UserAuthentication> _userAuth = () => PluginPackage.PluginContainer.Resolve<UserAuthentication>();
    /// <summary>
    /// Supplied by dependency injection through the constructor, unlike the container-resolved
    /// delegates; only the two validation-rule actions use it.
    /// </summary>
    private readonly UserValidationRule UserValidationRule;
    private Func<AdminDomains> _adminDomainsFunc = () => PluginPackage.PluginContainer.Resolve<AdminDomains>();
    /// <summary>
    /// Injected factory, invoked only when an edited profile carries an email, to read the
    /// blocked-domain list.
    /// </summary>
    private Func<AppConfigBusiness> _appConfigBusinessFunc;

    public AdminProfileController(IHttpContextAccessor httpContextAccessor, UserValidationRule _userValidationRule, Func<AppConfigBusiness> appConfigBusinessFunc) : base(
        httpContextAccessor)
    {
        UserValidationRule = _userValidationRule;
        _appConfigBusinessFunc = appConfigBusinessFunc;
    }

    [HttpGet]
    [Route("timezone")]
    public async Task<IActionResult> GetTimeZone()
    {
        // Resolved before the try, so an exception thrown by the container itself escapes the
        // action instead of becoming a 500; every action below follows the same order.
        var adminProfile = _adminProfileFunc();
        try
        {
            // A null profile service is reported as a client error (400) with the localized
            // ProfileNotFound text, not as a server failure; the same check repeats in every
            // action below.
            if (adminProfile == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ProfileNotFound"].Value;
                return BadRequest(msg);
            }

            var timeZone = await adminProfile.GetTimeZone();

            return Ok(timeZone);
        }
        catch (Exception ex)
        {
            Log.Error("GetTimeZone throws exception", ex);
            return StatusCode(500);
        }
    }

    [HttpGet]
    [Route("domain")]
    public async Task<IActionResult> GetDomain()
    {
        var adminProfile = _adminProfileFunc();
        try
        {
            if (adminProfile == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ProfileNotFound"].Value;
                return BadRequest(msg);
            }

            var domains = await adminProfile.GetDomain();

            return Ok(domains);
        }
        catch (Exception ex)
        {
            Log.Error("GetDomain throws exception", ex);
            return StatusCode(500);
        }
    }

    [HttpGet]
    [Route("{adminType}/{userKey}/{isDeleted}")]
    public async Task<IActionResult> GetUserGroupProfile(long adminType, long userKey, bool isDeleted)
    {
        // The privilege check comes first, so a caller without the right gets 401 even for
        // malformed input; the string name selects which registered ICommand decides the
        // privilege.
        var accessProfile = await PluginPackage.PluginContainer.Resolve<ICommand>("UsersGroupsCommandService").HasPrivilege();
        if (!accessProfile)
        {
            return Unauthorized();
        }

        // Only negative values are rejected, so zero passes on to the business call; the reports
        // endpoints reject zero as well.
        if (adminType < 0 || userKey < 0)
        {
            await LogErrorModelState("GetUserGroupProfile", Log, ModelState);

            return BadRequest(ModelState);
        }

        var adminProfile = _adminProfileFunc();
        try
        {
            if (adminProfile == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ProfileNotFound"].Value;
                return BadRequest(msg);
            }

            var userProfile = await adminProfile.GetUserGroupProfile(adminType, userKey, isDeleted);

            return Ok(userProfile);
        }
        catch (Exception ex)
        {
            Log.Error("GetUserGroupProfile throws exception", ex);
            return StatusCode(500);
        }
    }

    [HttpPost]
    [Route("addNewUser")]
    public async Task<IActionResult> AddUserGroup(UserAndGroupModel userProfile)
    {
        ResultApi result;

        // Adding and editing share the AddModifyUserGroupCommandService privilege, and RestoreUser
        // and RestoreUserById check the same one.
        var accessProfile = await PluginPackage.PluginContainer.Resolve<ICommand>("AddModifyUserGroupCommandService").HasPrivilege();
        if (!accessProfile)
        {
            return Unauthorized();
        }

        if (!ModelState.IsValid)
        {
            await LogErrorModelState("AddUserGroup", Log, ModelState);

            return BadRequest(ModelState);
        }

        var adminProfile = _adminProfileFunc();
        var userAuth = _userAuth();
        var userDomains = _adminDomainsFunc();

        try
        {
            // Both the profile and authentication services must resolve; either being null gives
            // the same ProfileNotFound message.
            if (adminProfile == null || userAuth == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ProfileNotFound"].Value;
                return BadRequest(msg);
            }

            // The checks run in a fixed order: non-empty name, then IsValidUser, then the tenancy
            // rule. The first failure is logged and returned as 400, so AddUserGroup is reached
            // only when all of them pass.
            if (string.IsNullOrEmpty(userProfile.UserName))
            {
                var msg = CommonLocalizer["Msg.Login.UserRequired"].Value;
                Log.Error(msg);
                return BadRequest(msg);
            }

            var userValid = await userAuth.IsValidUser(userProfile.UserName);
            if (!userValid)
            {
                var msg = CommonLocalizer["Msg.Login.UserInValid"].Value;
                Log.Error(msg);
                return BadRequest(msg);
            }

            // In multi-tenancy mode an entry whose Type is 1 must name the configured tenant
            // domain. For example, with MultiTenancyDomain rendering as "corp", a request with
            // Domain "other" is rejected, while entries of any other Type skip the comparison. The
            // comparison is plain string equality on the ToString result.
            if (AppSetting.MultiTenancyMode == true)
            {
                if (userProfile.Type.Value == 1 && AppSetting.MultiTenancyDomain.ToString() != userProfile.Domain)
                {
                    var msg = CommonLocalizer["Msg.Login.UserInValid"].Value;
                    Log.Error(msg);
                    return BadRequest(msg);
                }
            }

            // Whatever ResultApi AddUserGroup returns becomes the 200 body; this controller does
            // not inspect it.
            result = await adminProfile.AddUserGroup(userProfile);

            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("AddUserGroup throws exception", ex);
            return StatusCode(500);
        }
    }

    [HttpPut]
    [Route("editUser")]
    public async Task<IActionResult> EditUserGroup(UserAndGroupModel userProfile)
    {
        ResultApi result;

        var accessProfile = await PluginPackage.PluginContainer.Resolve<ICommand>("AddModifyUserGroupCommandService").HasPrivilege();
        if (!accessProfile)
        {
            return Unauthorized();
        }

        if (!ModelState.IsValid)
        {
            await LogErrorModelState("EditUserGroup", Log, ModelState);

            return BadRequest(ModelState);
        }

        var adminProfile = _adminProfileFunc();
        try
        {
            if (adminProfile == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ProfileNotFound"].Value;
                return BadRequest(msg);
            }

            // The blocked-domain check runs only when an email is supplied; a null or empty email
            // skips it and goes straight to EditUserGroup.
            if (!string.IsNullOrEmpty(userProfile.Email))
            {
                var appConfigBusiness = _appConfigBusinessFunc();
                // The config value is split on semicolons, so "x.test;y.test" becomes two entries;
                // if the key yields null, the null-conditional chain passes null to
                // CheckEmailDomain.
                var blockDomains = appConfigBusiness.GetConfig("BlockDomains")?.ToString()?.Split(';');
                if (!adminProfile.CheckEmailDomain(userProfile.Email, blockDomains))
                {
                    // Unlike the other failures, this message is built inline rather than
                    // localized, and it echoes the submitted email back.
                    return BadRequest($"The Email {userProfile.Email} is invalid.");
                }
            }

            result = await adminProfile.EditUserGroup(userProfile);

            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("EditUserGroup throws exception", ex);
            return StatusCode(500);
        }
    }

    [HttpPost]
    [Route("{adminType}/deleteUser")]
    public async Task<IActionResult> DeleteUserGroup(long adminType, ArrayList listKeys)
    {
        // Deletion is guarded by its own DeleteUserGroupCommandService privilege, separate from
        // add and modify.
        var accessProfile = await PluginPackage.PluginContainer.Resolve<ICommand>("DeleteUserGroupCommandService").HasPrivilege();
        if (!accessProfile)
        {
            return Unauthorized();
        }

        if (adminType < 0 || listKeys.Count < 0)
        {
            await LogErrorModelState("DeleteUserGroup", Log, ModelState);

            return BadRequest(ModelState);
        }

        var adminProfile = _adminProfileFunc();
        try
        {
            if (adminProfile == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ProfileNotFound"].Value;
                return BadRequest(msg);
            }

            // The keys are passed through as the untyped ArrayList bound from the request, with no
            // per-element conversion here.
            var result = await adminProfile.DeleteUserGroup(adminType, listKeys);

            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("DeleteUserGroup throws exception", ex);
            return StatusCode(500);
        }
    }

    [HttpPost]
    [Route("{adminType}/checkkExist")]
    public async Task<IActionResult> CheckUserGroupExist(long adminType, [FromBody] string[] userName)
    {
        var adminProfile = _adminProfileFunc();
        try
        {
            if (adminProfile == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ProfileNotFound"].Value;
                return BadRequest(msg);
            }

            // Only the first element of the body array is used and any further elements are
            // ignored; an empty array makes the index throw, and the catch turns that into a 500.
            var result = await adminProfile.CheckUserGroupExist(adminType, userName[0]);

            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("CheckUserGroupExist throws exception", ex);
            return StatusCode(500);
        }
    }

    [HttpPost]
    [Route("{adminType}/isDeleted")]
    public async Task<IActionResult> IsDeleted(long adminType, [FromBody] string[] userName)
    {
        var adminProfile = _adminProfileFunc();
        try
        {
            if (adminProfile == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ProfileNotFound"].Value;
                return BadRequest(msg);
            }

            // Same single-element rule as CheckUserGroupExist: only userName[0] is consulted.
            var result = await adminProfile.IsUserDeleted(adminType, userName[0]);

            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("IsDeleted throws exception", ex);
            return StatusCode(500);
        }
    }

    [HttpPut]
    [Route("{adminType}/restoreUser")]
    public async Task<IActionResult> RestoreUser(long adminType, [FromBody] string[] userName)
    {
        // Restoring an entry requires the add and modify privilege rather than the delete one.
        var accessProfile = await PluginPackage.PluginContainer.Resolve<ICommand>("AddModifyUserGroupCommandService").HasPrivilege();
        if (!accessProfile)
        {
            return Unauthorized();
        }

        if (!ModelState.IsValid)
        {
            await LogErrorModelState("RestoreUser", Log, ModelState);

            return BadRequest(ModelState);
        }

        var adminProfile = _adminProfileFunc();
        try
        {
            if (adminProfile == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ProfileNotFound"].Value;
                return BadRequest(msg);
            }

            // Again only the first posted name is restored; an empty array ends in a 500.
            var result = await adminProfile.RestoreUser(adminType, userName[0]);

            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("RestoreUser throws exception", ex);
            return StatusCode(500);
        }
    }

    [HttpPost]
    [Route("{adminType}/checkEmailExist")]
    public async Task<IActionResult> CheckEmailExist(long adminType, [FromBody] string[] email)
    {
        var adminProfile = _adminProfileFunc();
        try
        {
            if (adminProfile == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ProfileNotFound"].Value;
                return BadRequest(msg);
            }

            // Unlike the name checks, the whole email array is handed to CheckEmailExist.
            var result = await adminProfile.CheckEmailExist(adminType, email);

            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("CheckUserGroupExist throws exception", ex);
            return StatusCode(500);
        }
    }

    /// <summary>
    /// No privilege check guards this read, unlike GetUserGroupProfile.
    /// </summary>
    [HttpGet("{adminType}/{userKey}/loadListUserGroup")]
    public async Task<IActionResult> LoadListUserGroup(long adminType, long userKey)
    {
        var adminProfile = _adminProfileFunc();
        try
        {
            if (adminProfile == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ProfileNotFound"].Value;
                return BadRequest(msg);
            }

            var result = await adminProfile.LoadListUserGroup(adminType, userKey);

            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("LoadListUserGroup throws exception", ex);
            return StatusCode(500);
        }
    }

    [HttpPost]
    [Route("validPassword")]
    public async Task<IActionResult> ValidateConfigPassword(UserAndGroupModel model)
    {
        var adminProfile = _adminProfileFunc();
        try
        {
            if (adminProfile == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ProfileNotFound"].Value;
                return BadRequest(msg);
            }

            var result = await adminProfile.ValidateConfigPassword(model);

            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("ValidateConfigPassword throws exception", ex);
            return StatusCode(500);
        }
    }

    /// <summary>
    /// Static, so all controller instances share one logger named after this controller type.
    /// </summary>
    private static readonly log4net.ILog Log =
        log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    [HttpGet("getAllValidationRule")]
    public async Task<IActionResult> GetAllValidationRule()
    {
        try
        {
            // Uses the injected UserValidationRule, not the plugin container, so there is no null
            // check before the call.
            var result = await UserValidationRule.GetAllValidationRule();

            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("GetAllValidationRule throws exception", ex);
            return StatusCode(500);
        }
    }

    /// <summary>
    /// AllowAnonymous lets this action answer without an authenticated user, even where
    /// authorization is otherwise required.
    /// </summary>
    [HttpGet("getUserValidationRule")]
    [AllowAnonymous]
    public async Task<IActionResult> GetUserValidationRule()
    {
        try
        {
            var result = await UserValidationRule.GetUserValidationRule();
            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("GetAllValidationRule throws exception", ex);
            return StatusCode(500);
        }
    }

    [HttpGet("getConfigMaxLength")]
    public async Task<IActionResult> GetConfigMaxLength()
    {
        // Resolved outside the try; if the container returns null, the GetUserSettings call throws
        // inside the try and yields a 500.
        var userAuth = _userAuth();
        try
        {
            var paramters = await userAuth.GetUserSettings();

            // Only the first settings entry is returned; an empty result makes the index throw and
            // produces a 500.
            return Ok(paramters[0]);
        }
        catch (Exception ex)
        {
            Log.Error("GetConfigMaxLength throws exception", ex);
            return StatusCode(500);
        }
    }

    [HttpPost]
    [Route("{adminType}/checkUserActivateInGroup")]
    public async Task<IActionResult> CheckUserActivateInGroup(long adminType, ArrayList listKeys)
    {
        var adminProfile = _adminProfileFunc();
        try
        {
            if (adminProfile == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ProfileNotFound"].Value;
                return BadRequest(msg);
            }

            // The key-based CheckUserActivate business call lives behind this InGroup route.
            var result = await adminProfile.CheckUserActivate(adminType, listKeys);

            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("CheckUserActivateInGroup throws exception", ex);
            return StatusCode(500);
        }
    }

    [HttpPost]
    [Route("{adminType}/checkUserActivate")]
    public async Task<IActionResult> CheckUserActivate(long adminType, ArrayList listNames)
    {
        var adminProfile = _adminProfileFunc();
        try
        {
            if (adminProfile == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ProfileNotFound"].Value;
                return BadRequest(msg);
            }

            // This action forwards names to CheckUserExist, not to the key-based CheckUserActivate
            // call.
            var result = await adminProfile.CheckUserExist(adminType, listNames);

            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("CheckUserActivate throws exception", ex);
            return StatusCode(500);
        }
    }

    [HttpPut]
    [Route("{adminType}/{userName}/restoreUserById")]
    public async Task<IActionResult> RestoreUserById(long adminType, string userName, ArrayList listKeys)
    {
        // userName comes from the route and listKeys from the body; both are passed on unchanged
        // after the privilege and model checks.
        var accessProfile = await PluginPackage.PluginContainer.Resolve<ICommand>("AddModifyUserGroupCommandService").HasPrivilege();
        if (!accessProfile)
        {
            return Unauthorized();
        }

        if (!ModelState.IsValid)
        {
            await LogErrorModelState("RestoreUser", Log, ModelState);

            return BadRequest(ModelState);
        }

        var adminProfile = _adminProfileFunc();
        try
        {
            if (adminProfile == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ProfileNotFound"].Value;
                return BadRequest(msg);
            }

            var result = await adminProfile.RestoreUserById(adminType, userName, listKeys);

            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("RestoreUserById throws exception", ex);
            return StatusCode(500);
        }
    }


    /// <summary>
    /// Clears the profile and authentication resolver delegates before base disposal; the injected
    /// rule and config factory are left as they are.
    /// </summary>
    public override void Dispose()
    {
        _adminProfileFunc = null;
        _userAuth = null;
        base.Dispose();
    }
}
