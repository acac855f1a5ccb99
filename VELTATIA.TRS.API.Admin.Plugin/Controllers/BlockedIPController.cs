/*
 * Serves admin endpoints under api/admin/BlockedIP to list blocked IP addresses and to unblock
 * one. Each call goes to a BlockedIPBusiness injected by the constructor, and the result is
 * returned as 200. There is no try/catch here, so exceptions reach the ASP.NET Core pipeline.
 */
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Core.Models;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class BlockedIPController : AdminBaseController
    {
        private BlockedIPBusiness _configBusiness;

        public BlockedIPController(IHttpContextAccessor httpContextAccessor, BlockedIPBusiness configBusiness) : base(httpContextAccessor)
        {
            _configBusiness = configBusiness;
        }

        /// <summary>
        /// Method to get the list of blocked IP addresses
        /// </summary>
        /// <returns></returns>
        [HttpGet("get-blocked-ip-address")]
        public async Task<IActionResult> GetBlockedIpList()
        {
            var result = await _configBusiness.GetBlockedIpList();

            return Ok(result);
        }

        [HttpPatch("unblock-ip")]
        public async Task<IActionResult> UnblockIpAddressAsync(string ip)
        {
            // ip is not in the route template, so model binding fills it from the request,
            // typically the query string. A missing value arrives as null and is passed on
            // unchecked.
            var result = await _configBusiness.UnblockIpAddress(ip);

            return Ok(result);
        }
    }
}
