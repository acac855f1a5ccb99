/*
 * Manages the privileges a user or group holds over a product's publication tree. Listing the
 * available privileges and reading the tree need no extra check. Updating needs the
 * UsersAndGroupsAccessCommandService privilege, a body, a non-negative product id and a non-empty
 * security key. Each action resolves a PublisherAccessLogic object through a stored factory, and
 * exceptions from the business call are logged and answered with a bare 500.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using static VELTATIA.TRS.API.Admin.Plugin.Attributes.AdminCommandConstants;
using VELTATIA.TRS.ISM.Admin.Interface.Enums;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class PublisherAccessController : AdminBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
        /// <summary>
        /// Factory used by every action; Dispose clears it.
        /// </summary>
        private Func<PublisherAccessLogic> _publisherAccessLogicFunc;

        public PublisherAccessController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _publisherAccessLogicFunc = () => PluginPackage.PluginContainer.Resolve<PublisherAccessLogic>();
        }

        [HttpGet("privilege/list")]
        public async Task<IActionResult> GetPrivileges()
        {
            // Resolution sits outside the try block, so a failure to resolve is not caught or
            // logged here.
            var publisherAccessLogic = _publisherAccessLogicFunc.Invoke();
            try
            {
                IList<KeyValuePair<long, string>> response = await publisherAccessLogic.GetPrivileges();
                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetPrivileges)} throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The last segment defaults to false, so the route matches with or without it.
        /// securityType binds from either the enum member name or its number.
        /// </summary>
        [HttpGet("nodes/publication/{productId}/{securityType}/{securityKey}/{isCombinedPrivileges=false}")]
        public async Task<IActionResult> GetPublicationTreeNodes(long productId,
            VELTATIA.TRS.Common.Security.Interface.UserGroupType securityType, string securityKey, bool isCombinedPrivileges)
        {
            var publisherAccessLogic = _publisherAccessLogicFunc.Invoke();
            try
            {
                // The logic takes the security type and key first and the product id third, which
                // differs from the route order.
                NodeModel rootNode = await publisherAccessLogic.GetPublicationTreeNodes(securityType, 
                    securityKey, productId, isCombinedPrivileges);
                return Ok(rootNode);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetPublicationTreeNodes)} throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPut("privilege/{submissionPermission}/{productId}/{securityType}/{securityKey}/{isCombinedPrivileges=false}")]
        public async Task<IActionResult> UpdatePrivileges([FromBody] UpdateEctdAccessPrivilegesModel data,
            ItemPrivilege submissionPermission, long productId, 
            VELTATIA.TRS.Common.Security.Interface.UserGroupType securityType, string securityKey,
            bool isCombinedPrivileges)
        {
            // The privilege check comes before input validation, so callers without the privilege
            // always get 401.
            if (!await PluginPackage.PluginContainer
                .Resolve<ICommand>(nameof(UsersAndGroupsAccessCommandService)).HasPrivilege())
            {
                return Unauthorized();
            }
            // A product id of 0 passes this check and -1 fails it. A null body, a negative id or
            // an empty or null key gives 400 without calling the logic.
            if (data == null || productId < 0 || string.IsNullOrEmpty(securityKey))
            {
                await LogErrorModelState(nameof(UpdatePrivileges), Log, ModelState);
                return BadRequest(ModelState);
            }

            var publisherAccessLogic = _publisherAccessLogicFunc.Invoke();
            try
            {
                // The permission level from the route and both lists from the body are forwarded
                // together. The response is the list of nodes returned by the logic.
                IList<NodeModel> response = await publisherAccessLogic.UpdateAccessPrivileges(securityType, 
                    securityKey, productId, submissionPermission, data.GrantedObjects, data.AccessPrivileges, 
                    isCombinedPrivileges);
                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(UpdatePrivileges)} throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Drops the factory reference before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            _publisherAccessLogicFunc = null;
            base.Dispose();
        }
    }
}
