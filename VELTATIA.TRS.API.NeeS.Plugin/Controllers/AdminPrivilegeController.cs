/*
 * Answers licence and privilege queries for the web client. Every action reaches its services
 * through the plugin container at request time, either through the funcs set in the constructor or
 * by resolving directly. Named privilege commands are resolved by functionality name, and each one
 * is initialised with its parameters before HasPrivilege is awaited. The database route works
 * differently: it parses option names into AdminPrivileges and reads each one from the current
 * user's combined privileges for a named product.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using System.Reflection;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.API.NeeS.Plugin.Exceptions;
using Unity;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Business.Commands;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using Microsoft.AspNetCore.Http;
using VELTATIA.TRS.Common.Security.Interface;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Threading;
using System.Linq;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [Route("api/nees/[controller]")]
    public class AdminPrivilegeController : NeeSBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected Func<ICSCLicense> ProductLicenseFunc { get; }
        private Func<IProducts> ProductFunc;        
        private Func<IServiceHelper> _serviceHelperFunc;

        public AdminPrivilegeController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // Resolves the licence service by its named registration rather than the default one,
            // and does so again on each invocation of the func.
            ProductLicenseFunc = () => PluginPackage.PluginContainer.Resolve<ICSCLicense>("ISM");
            ProductFunc = () => PluginPackage.PluginContainer.Resolve<IProducts>();            
            _serviceHelperFunc = () => PluginPackage.PluginContainer.Resolve<IServiceHelper>();
        }
        
        [HttpGet]
        [Route("{feature}")]
        public IActionResult Get(string feature)
        {
            try
            {
                // The product is looked up by a fixed name. Any exception from this lookup or from
                // the licence check ends in the catch and answers 403.
                var product = ProductFunc().GetProductByName("VELVOVOPublisher");

                var hasVELVOVOPubLicense = ProductLicenseFunc().IsValidProductLicense(product);

                // Both outcomes answer 200 with the flag. A missing licence differs only by the
                // error log entry.
                if (!hasVELVOVOPubLicense)
                {
                    Log.Error($"Access forbidden! Please contact your system administrator for the license. Product name: {product.ProductName}");
                    return Ok(hasVELVOVOPubLicense);
                }

                return Ok(hasVELVOVOPubLicense);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check license of current feature " + feature, ex);
                return Forbid();
            }
        }

        [HttpGet]
        [Route("hasPrivilege/{functionality}")]
        public async Task<IActionResult> HasPrivilege(string functionality)
        {
            var result = false;
            try
            {
                // Resolution by name throws when no command is registered under functionality. The
                // catch then leaves result false, so an unknown command reads as no privilege
                // rather than as an error.
                var command = PluginPackage.PluginContainer.Resolve<ICommand>(functionality);
                // Initialize must run before HasPrivilege. This route passes no parameters, so the
                // command gets an empty array.
                command.Initialize(new string[0]);
                var has = await command.HasPrivilege();
                command.Dispose();
                result = has;
            }
            catch (Exception e)
            {
                Log.Error($"Command [{functionality}] is not found!", e);
            }

            return Ok(result);
        }

        [HttpPost]
        [Route("hasAuthorized")]
        public async Task<IActionResult> Post([FromBody]PrivilegeModel[] privileges, CancellationToken token)
        {
            // A request that is already cancelled gets 204, with no body.
            if (token.IsCancellationRequested)
            {
                return NoContent();
            }

            var result = new Dictionary<string, bool>();
            foreach (var privilege in privileges)
            {
                // Cancellation during the loop discards the results gathered so far and also
                // answers 204.
                if (token.IsCancellationRequested)
                {
                    return NoContent();
                }

                try
                {
                    var command = PluginPackage.PluginContainer.Resolve<ICommand>(privilege.Functionality);
                    command.Initialize(privilege.Parameters ?? new string[0]);
                    var has = await command.HasPrivilege();
                    // A functionality sent twice makes Add throw; the catch logs it as not found
                    // and keeps the first result. Items that fail are left out of the dictionary
                    // rather than set to false.
                    result.Add(privilege.Functionality, has);
                }
                catch (Exception e)
                {
                    Log.Error($"Command [{privilege.Functionality}] is not found!", e);
                }
            }

            return Ok(result);
        }


        /// <summary>
        /// Checks the privileges from the DB <paramref name="options"/> and sends the options as a SERIALIZED JSON object
        /// </summary>
        /// <param name="options">Options from Db</param>
        /// <returns></returns>
        [HttpPost]
        [Route("{product}/privilegesfromdb")]
        public async Task<IActionResult> CheckPrivileges(string product, [FromBody] string[] options)
        {
            try
            {
                // Each guard answers 400 with the current ModelState, which for the first two
                // guards may hold no errors.
                if (string.IsNullOrEmpty(product))
                {
                    return BadRequest(ModelState);
                }

                if (options == null || options.Length == 0)
                {
                    return BadRequest(ModelState);
                }

                if (ModelState.ErrorCount > 0)
                {
                    return BadRequest(ModelState);
                }

                IUser user = _serviceHelperFunc().LoginService.User;
                var productData = PluginPackage.PluginContainer.Resolve<IProducts>().GetProductByName(product);
                long productId = productData.ID;
                // If the combined privileges are not a Privileges instance, the cast gives null
                // and GetPrivilege throws into the catch, which answers 500.
                Privileges userPrivileges = user.GetCombinedPrivileges("DEFAULT", "", productId) as Privileges;
                // for each Privilage pass to Json
                var privileges = new Dictionary<string, bool>();

                foreach (var o in options)
                {
                    // Enum.Parse is case-sensitive and throws on a name that is not in
                    // AdminPrivileges, so one unknown option fails the whole request with 500.
                    object adminPrivilege = Enum.Parse(typeof(AdminPrivileges), o);
                    if (adminPrivilege != null)
                    {
                        var value = userPrivileges.GetPrivilege(adminPrivilege);
                        // A repeated option name makes Add throw, which also fails the whole
                        // request.
                        privileges.Add(o.ToString(), value);   
                    }
                }
                // The dictionary is serialised here, so Ok sends a JSON string whose content is
                // the object, and the client has to parse it a second time.
                var res = JsonConvert.SerializeObject(privileges);
                await Task.CompletedTask;

                return Ok(res);
            }
            catch (Exception downloadException)
            {
                Log.Error(nameof(CheckPrivileges), downloadException);
                return InternalServer(downloadException);
            }
        }

    }
}
