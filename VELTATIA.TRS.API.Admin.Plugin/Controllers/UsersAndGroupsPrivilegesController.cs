/*
 * Reads and saves the privileges a security object holds for a TRS product, and checks a set of
 * posted privileges against a product's license information. The product arrives as a name and is
 * checked against the TrsProducts enum. IProducts then turns it into its ID, and for saving also
 * its Name, before UsersAndGroupsPrivileges does the work. Validation failures return localized
 * 400s, and anything thrown after that point is logged and returned as 500.
 */
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers;

[Route("api/admin/[controller]")]
public class UsersAndGroupsPrivilegesController : AdminBaseController
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private Func<UsersAndGroupsPrivileges> _privilegesFunc;

    private Func<IProducts> _productFunc;

    public UsersAndGroupsPrivilegesController(IHttpContextAccessor httpContextAccessor) :
        base(httpContextAccessor)
    {
        // Both delegates resolve from the plugin container each time they are called.
        // GetPrivileges and SavePrivileges resolve IProducts directly instead of going through
        // _productFunc.
        _privilegesFunc = () =>
        {
            var result =
                PluginPackage.PluginContainer.Resolve<UsersAndGroupsPrivileges>();
            return result;
        };

        _productFunc = () =>
        {
            var result =
                PluginPackage.PluginContainer.Resolve<IProducts>();
            return result;
        };
    }

    /// <summary>
    ///     Gets the privileges.
    /// </summary>
    /// <returns>The privileges.</returns>
    /// <param name="product">Trs product.</param>
    /// <param name="secuObjType">Secu object type.</param>
    /// <param name="secuObjKey">Secu object key.</param>
    /// <param name="isCombined">if set to <c>true</c> is combined.</param>
    [HttpGet]
    public async Task<IActionResult> GetPrivileges(string product, int secuObjType, long secuObjKey, bool isCombined)
    {
        try
        {
            try
            {
                // Enum.Parse throws for a name that is not a TrsProducts member (it is
                // case-sensitive by default). The catch turns that into a 400 whose localized
                // message is formatted with the supplied product.
                Enum.Parse(typeof(TrsProducts), product);
            }
            catch
            {
                var err = AdminLocalizer["AdminPlugin.PrivilegeProductInvalid"].Value;
                err = string.Format(err, product);

                return BadRequest(err);
            }

            try
            {
                // A negative key is raised as an exception so the same catch-and-400 pattern
                // handles it, and zero is accepted.
                if (secuObjKey < 0) throw new Exception();
            }
            catch
            {
                var err = AdminLocalizer["AdminPlugin.PrivilegeProductNull"].Value;

                return BadRequest(err);
            }

            var productArr = PluginPackage.PluginContainer.Resolve<IProducts>();
            // GetProductByName maps the name that passed the enum check to the product ID the
            // privilege service takes.
            var productKey = productArr.GetProductByName(product).ID;
            var combinedProductPrivilege = await _privilegesFunc()
                .GetPrivilegesByProduct(productKey, secuObjKey, secuObjType, isCombined);
            return Ok(combinedProductPrivilege);
        }
        catch (Exception ex)
        {
            Log.Error("UsersAndGroupsPrivileges throws exception", ex);

            return StatusCode(500);
        }
    }

    // POST api/admin/UsersAndGroupsPrivileges/{product}/{secuObjType}/{secuObjKey}
    /// <summary>
    ///     Saves the privileges.
    /// </summary>
    /// <returns>The privileges.</returns>
    /// <param name="secuObjType">Secu object type.</param>
    /// <param name="secuObjKey">Secu object key.</param>
    /// <param name="privileges">Privileges.</param>
    [HttpPost]
    [Route("{product}/{secuObjType}/{secuObjKey}")]
    public async Task<IActionResult> SavePrivileges(string product, int secuObjType, long secuObjKey,
        [FromBody] IDictionary<string, bool> privileges)
    {
        // Authorization is checked first and the inputs second. An empty product, a negative
        // number or a missing body gives a 400 that carries the ModelState.
        var command = PluginPackage.PluginContainer.Resolve<ICommand>("UsersGroupsCommandService");
        var hasPrivilege = await command.HasPrivilege();
        if (!hasPrivilege)
            return Unauthorized();
            
        if (string.IsNullOrEmpty(product) || secuObjType < 0 || secuObjKey < 0 || privileges == null)
        {
            await LogErrorModelState("SavePrivileges", Log, ModelState);

            return BadRequest(ModelState);
        }

        try
        {
            try
            {
                Enum.Parse(typeof(TrsProducts), product);
            }
            catch
            {
                var err = AdminLocalizer["AdminPlugin.PrivilegeProductInvalid"].Value;
                err = string.Format(err, product);

                return BadRequest(err);
            }

            try
            {
                if (secuObjKey < 0) throw new Exception();
            }
            catch
            {
                var err = AdminLocalizer["AdminPlugin.PrivilegeProductNull"].Value;
                return BadRequest(err);
            }

            var productArr = PluginPackage.PluginContainer.Resolve<IProducts>();
            // The product is looked up twice, once for its ID and once for its Name, and both are
            // passed to the save.
            var productKey = productArr.GetProductByName(product).ID;
            var productName = productArr.GetProductByName(product).Name;

            var apiResult = await _privilegesFunc().SavePrivilegesByProduct(productKey, productName, secuObjKey,
                secuObjType, privileges);
            return Ok(apiResult);
        }
        catch (Exception ex)
        {
            Log.Error("UsersAndGroupsPrivileges throws exception", ex);

            return StatusCode(500);
        }
    }

    /// <summary>
    ///     Gets the license info.
    /// </summary>
    /// <returns>The license info.</returns>
    /// <param name="productName">Product name.</param>
    /// <param name="privileges">Privileges.</param>
    [HttpPost]
    [Route("{productName}")]
    public async Task<IActionResult> GetLicenseInfo(string productName, [FromBody] IDictionary<string, bool> privileges)
    {
        try
        {
            // This action runs neither the HasPrivilege check nor the TrsProducts check, and the
            // route name goes straight to GetProductByName.
            var userGroupPrivilege = _privilegesFunc();
            if (userGroupPrivilege == null)
            {
                var message = AdminLocalizer["AdminPlugin.PrivilegeNotFound"].Value;
                return BadRequest(message);
            }

            var product = _productFunc;
            if (product == null)
            {
                var message = AdminLocalizer["AdminPlugin.ProductNotFound"].Value;
                return BadRequest(message);
            }

            var productPrivilege = product().GetProductByName(productName);
            
            // CheckLicenseInfo receives the product object and the posted map from privilege names
            // to flags, and its result becomes the 200 body.
            var result = await userGroupPrivilege.CheckLicenseInfo(productPrivilege, privileges);
            return Ok(result);                                        
        }
        catch (Exception e)
        {
            Log.Error("GetLicenseInfo throws exception", e);

            return StatusCode(500);
        }
    }

    /// <summary>
    /// Only calls the base cleanup and leaves both resolver delegates in place, unlike
    /// UsersAndGroupsController.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
    }
}
