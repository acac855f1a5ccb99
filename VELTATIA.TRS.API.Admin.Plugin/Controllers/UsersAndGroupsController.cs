/*
 * Serves read-only users-and-groups queries under api/admin/UsersAndGroups. For each request the
 * controller resolves a UsersAndGroups instance from the plugin container through a stored
 * delegate. A null instance becomes a localized 400, a result becomes 200, and any exception is
 * logged and returned as 500.
 */
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using System;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers;

[Route("api/admin/[controller]")]
public class UsersAndGroupsController : AdminBaseController
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private Func<UsersAndGroups> _usersAndGroupsFunc;

    public UsersAndGroupsController(IHttpContextAccessor httpContextAccessor) : base(
        httpContextAccessor)
    {
        // Resolution waits until each request calls the delegate, so every call gets whatever
        // instance the plugin container provides at that moment.
        _usersAndGroupsFunc = () =>
        {
            var result =
                PluginPackage.PluginContainer.Resolve<UsersAndGroups>();
            return result;
        };
    }

    /// <summary>
    ///     Gets the users and f groups.
    /// </summary>
    /// <returns>The users and f groups.</returns>
    /// <param name="adminType">Admin type.</param>
    /// <param name="productKey">Has to get this value from dynamic product, it's the key value.</param>
    /// <param name="combined">Get the not combined product list in authentication if it is false</param>
    [HttpGet]
    [Route("{adminType}/{productKey}/{combined}")]
    public async Task<IActionResult> GetUsersAndFGroups(long adminType, long productKey, bool combined)
    {
        // The privilege check runs before input validation, so a caller without the privilege gets
        // 401 even when the keys are negative.
        var command = PluginPackage.PluginContainer.Resolve<ICommand>("UsersGroupsCommandService");
        var hasPrivilege = await command.HasPrivilege();
        if (!hasPrivilege)
            return Unauthorized();

        // Only negative keys are rejected and zero passes; the ModelState is returned as the 400
        // body.
        if (adminType < 0 || productKey < 0)
        {
            await LogErrorModelState("GetUsersAndFGroups", Log, ModelState);
            return BadRequest(ModelState);
        }

        var usersAndGroups = _usersAndGroupsFunc();
        try
        {
            if (usersAndGroups == null)
            {
                var message = AdminLocalizer["AdminPlugin.UserGroupNotFound"].Value;
                return BadRequest(message);
            }
            var result = await usersAndGroups.GetUsersAndGroups(adminType, productKey, combined);
            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("GetUsersAndFGroups throws exception", ex);
            return StatusCode(500);
        }
    }

    /// <summary>
    /// No HasPrivilege check runs here, unlike GetUsersAndFGroups.
    /// </summary>
    [HttpGet]
    [Route("getPrivilege")]
    public async Task<IActionResult> GetPrivilege()
    {
        var usersAndGroups = _usersAndGroupsFunc();
        try
        {
            if (usersAndGroups == null)
            {
                var message = AdminLocalizer["AdminPlugin.UserGroupNotFound"].Value;

                return BadRequest(message);
            }

            var result = await usersAndGroups.GetPrivilege();
            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("GetPrivilege throws exception", ex);

            return StatusCode(500);
        }
    }

    public override void Dispose()
    {
        // Clears the delegate before the base cleanup, so the controller no longer reaches the
        // container.
        _usersAndGroupsFunc = null;
        base.Dispose();
    }
}
