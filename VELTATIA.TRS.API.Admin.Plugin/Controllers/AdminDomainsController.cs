/*
 * Serves admin endpoints to list domains, list configured domains, fetch one domain by alias, and
 * add, edit or delete a domain. Every action resolves an AdminDomains object from the plugin
 * container through a factory. If that object is null, the action answers 400 with a localized
 * "domain not found" text; otherwise it returns the business result with status 200. The three
 * write actions first ask the named "SecuritySettingsCommandService" command whether the caller
 * has the privilege, then validate the input, and only then touch the business layer. An
 * unprivileged caller therefore gets 401 before any validation errors are revealed.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
using VELTATIA.TRS.Common.Core.Interface.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
	public class AdminDomainsController : AdminBaseController
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		private Func<AdminDomains> _adminDomainsFunc;
		public AdminDomainsController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
		{
			// Resolution is deferred to each action call rather than done once at construction.
			_adminDomainsFunc = () => PluginPackage.PluginContainer.Resolve<AdminDomains>();
		}

		[HttpGet]
		[Route("domains")]
		public async Task<IActionResult> GetDomains()
		{
			// In the read actions the object is resolved outside the try block, so a resolution
			// exception escapes the 500 handler. The write actions resolve inside the try block
			// instead.
			var adminDomainsBusiness = _adminDomainsFunc();

			try
			{
				// A null business object is reported as 400 with a localized message, not 404. All
				// six actions use the same message key.
				if (adminDomainsBusiness == null)
				{
					var notFoundMessage = AdminLocalizer["AdminPlugin.DomainNotFound"].Value;
					return BadRequest(notFoundMessage);
				}

				var userDomains = await adminDomainsBusiness.GetDomains();
				return Ok(userDomains);
			}
			catch (Exception ex)
			{
				Log.Error("GetDomains throws exception", ex);
				return StatusCode(500);
			}
		}

		[HttpGet]
		[Route("configdomains")]
		public async Task<IActionResult> GetConfigDomains()
		{
			var adminDomainsBusiness = _adminDomainsFunc();

			try
			{
				if (adminDomainsBusiness == null)
				{
					var notFoundMessage = AdminLocalizer["AdminPlugin.DomainNotFound"].Value;
					return BadRequest(notFoundMessage);
				}

				var configDomains = await adminDomainsBusiness.GetConfigDomains();
				return Ok(configDomains);
			}
			catch (Exception ex)
			{
				Log.Error("GetConfigDomains throws exception", ex);
				return StatusCode(500);
			}
		}

		[HttpGet]
		[Route("domain/{alias}")]
		public async Task<IActionResult> GetSpecificDomain(string alias)
		{
			var adminDomainsBusiness = _adminDomainsFunc();

			try
			{
				if (adminDomainsBusiness == null)
				{
					var notFoundMessage = AdminLocalizer["AdminPlugin.DomainNotFound"].Value;
					return BadRequest(notFoundMessage);
				}

				// The alias comes from a required route segment, so routing only matches when the
				// segment is non-empty. It is passed to the business layer without further checks.
				var userDomain = await adminDomainsBusiness.GetSpecificDomain(alias);
				return Ok(userDomain);
			}
			catch (Exception ex)
			{
				Log.Error("GetSpecificDomain throws exception", ex);
				return StatusCode(500);
			}
		}

		[HttpPost]
		[Route("AddNewDomain")]
		public async Task<IActionResult> AddNewDomain(UserDomainModel domainInfor)
		{
			// The privilege command is looked up by registration name on every call. A false
			// answer ends the request with 401 before ModelState is examined.
			if (!await PluginPackage.PluginContainer.Resolve<ICommand>("SecuritySettingsCommandService").HasPrivilege())
			{
				return Unauthorized();
			}

			// ModelState reflects binding and validation of UserDomainModel. On failure the errors
			// are logged through the base helper and echoed back in the 400 body.
			if (!ModelState.IsValid)
			{
				await LogErrorModelState("AddNewDomain", Log, ModelState);
				return BadRequest(ModelState);
			}

			try
			{
				var adminDomainsBusiness = _adminDomainsFunc();

				if (adminDomainsBusiness == null)
				{
					var notFoundMessage = AdminLocalizer["AdminPlugin.DomainNotFound"].Value;
					return BadRequest(notFoundMessage);
				}

				var isSuccessfully = await adminDomainsBusiness.AddNewDomain(domainInfor);
				// The boolean is returned with status 200 whether it is true or false.
				return Ok(isSuccessfully);
			}
			catch (Exception ex)
			{
				Log.Error("AddNewDomain throws exception", ex);
				return StatusCode(500);
			}
		}

		[HttpPut]
		[Route("EditDomain")]
		public async Task<IActionResult> EditDomain(UserDomainModel domainInfor)
		{
			// This uses the same privilege gate and the same validate-then-resolve order as
			// AddNewDomain.
			if (!await PluginPackage.PluginContainer.Resolve<ICommand>("SecuritySettingsCommandService").HasPrivilege())
			{
				return Unauthorized();
			}

			if (!ModelState.IsValid)
			{
				await LogErrorModelState("EditDomain", Log, ModelState);
				return BadRequest(ModelState);
			}

			try
			{
				var adminDomainsBusiness = _adminDomainsFunc();

				if (adminDomainsBusiness == null)
				{
					var notFoundMessage = AdminLocalizer["AdminPlugin.DomainNotFound"].Value;
					return BadRequest(notFoundMessage);
				}

				var isSuccessfully = await adminDomainsBusiness.EditDomain(domainInfor);
				return Ok(isSuccessfully);
			}
			catch (Exception ex)
			{
				Log.Error("EditDomain throws exception", ex);
				return StatusCode(500);
			}
		}

		/// <summary>
		/// Deletion is exposed as POST with the alias in the path, not as DELETE.
		/// </summary>
		[HttpPost]
		[Route("deleteDomain/{alias}")]
		public async Task<IActionResult> DeleteDomain(string alias)
		{
			if (!await PluginPackage.PluginContainer.Resolve<ICommand>("SecuritySettingsCommandService").HasPrivilege())
			{
				return Unauthorized();
			}

			// This checks the alias itself, yet the 400 body is the current ModelState rather than
			// a message about the alias.
			if (string.IsNullOrEmpty(alias))
			{
				await LogErrorModelState("DeleteDomain", Log, ModelState);
				return BadRequest(ModelState);
			}

			try
			{
				var adminDomainsBusiness = _adminDomainsFunc();

				if (adminDomainsBusiness == null)
				{
					var notFoundMessage = AdminLocalizer["AdminPlugin.DomainNotFound"].Value;
					return BadRequest(notFoundMessage);
				}

				var isSuccessfully = await adminDomainsBusiness.DeleteDomain(alias);
				return Ok(isSuccessfully);
			}
			catch (Exception ex)
			{
				Log.Error("DeleteDomain throws exception", ex);
				return StatusCode(500);
			}
		}
	}
}
