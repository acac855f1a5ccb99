/*
 * ASP.NET Core admin controller under api/admin/EctdAccess for eCTD access. It reads statuses,
 * regions and privileges, and it builds a combined filter list from those three. It returns
 * regional, application and submission tree nodes for a product and a security principal, and it
 * updates access privileges. Each action gets a new EctdAccessLogic from the plugin container
 * through a stored factory, awaits the logic, and returns 200 with the result. Any exception from
 * the logic is logged and turned into a 500. Only the update action checks a command-service
 * privilege and validates its input before calling the logic.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.ISM.Admin.Interface.Enums;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    /// <summary>
    /// Features: eCTD Access
    /// </summary>
    [Route("api/admin/[controller]")]
    public class EctdAccessController : AdminBaseController
    {
        /// <summary>
        /// A single static logger shared by all instances, named after the declaring type found
        /// through reflection.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The field holds a factory, not an instance, so each action resolves its own logic object
        /// when it runs; Dispose sets it to null.
        /// </summary>
        private Func<EctdAccessLogic> _ectdAccessLogicFunc;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="httpContextAccessor"></param>
        public EctdAccessController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // The container is only used when an action calls this lambda, so building the
            // controller never touches the container.
            _ectdAccessLogicFunc = () => PluginPackage.PluginContainer.Resolve<EctdAccessLogic>();
        }

        #region Filter bar

        /// <summary>
        /// Get statuses
        /// </summary>
        /// <returns></returns>
        [HttpGet("status/list/{statusType=Submission Status}")]
        public async Task<IActionResult> GetCustomStatuses(string statusType)
        {
            // The logic is resolved before the try, so an exception from resolution skips the
            // logging and 500 handling below.
            var logic = _ectdAccessLogicFunc();
            try
            {
                // If the route segment is left out, statusType takes the route default "Submission
                // Status".
                var result = await logic.GetCustomStatuses(statusType);
                return Ok(result);
            }
            catch (Exception ex)
            {
                // nameof keeps the logged action name correct if the method is renamed.
                Log.Error($"{nameof(GetCustomStatuses)} throws exception", ex);
                // Any failure from the logic becomes a bare 500.
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        #endregion

        /// <summary>
        /// Get privileges
        /// </summary>
        /// <returns></returns>
        [HttpGet("privilege/list")]
        public async Task<IActionResult> GetPrivileges()
        {
            var logic = _ectdAccessLogicFunc();
            try
            {
                var result = await logic.GetPrivileges();
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetPrivileges)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        /// <summary>
        /// Get regions
        /// </summary>
        /// <returns></returns>
        [HttpGet("region/list")]
        public async Task<IActionResult> GetRegions()
        {
            var logic = _ectdAccessLogicFunc();
            try
            {
                // This passes the same true argument that GetFilters uses, so this list matches
                // the region entry of the filter bar.
                var result = await logic.GetRegions(true);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetRegions)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        /// <summary>
        /// Get list filters
        /// </summary>
        /// <returns></returns>
        [HttpGet("filter-list")]
        public async Task<IActionResult> GetFilters()
        {
            var logic = _ectdAccessLogicFunc();
            try
            {
                // This literal equals the route default of GetCustomStatuses, so the status filter
                // matches a call to status/list with no segment.
                var statuses = await logic.GetCustomStatuses("Submission Status");
                // The three entries are built in a fixed order: status, region, privilege. The
                // awaits run one after another, and if any one fails the whole response becomes a
                // 500.
                var filters = new List<AdminEctdAccessFilterModel>
                {
                    new AdminEctdAccessFilterModel()
                    {
                        FilterType = AdminEctdAccessFilterTypeEnum.StatusFilter,
                        FilterList = statuses
                    },
                    new AdminEctdAccessFilterModel()
                    {
                        FilterType = AdminEctdAccessFilterTypeEnum.RegionFilter,
                        FilterList = await logic.GetRegions(true)
                    },
                    new AdminEctdAccessFilterModel()
                    {
                        FilterType = AdminEctdAccessFilterTypeEnum.PrivilegeFilter,
                        FilterList = await logic.GetPrivileges()
                    }
                };             
                return Ok(filters);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetFilters)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        #region Fetch treeview

        /// <summary>
        /// Get regional treeview node
        /// </summary>
        /// <returns></returns>
        [HttpGet("nodes/regional/{productId}/{securityType}/{securityKey}/{isCombinedPrivileges=false}")]
        public async Task<IActionResult> GetRegionalTreeNodes(
            long productId,
            UserGroupType securityType,
            string securityKey,
            bool isCombinedPrivileges)
        {
            var logic = _ectdAccessLogicFunc();
            try
            {
                // The logic takes securityType, securityKey, productId, isCombinedPrivileges,
                // which is not the route order, so keep the arguments in this order.
                var result = await logic.GetRegionalTreeNodes(
                    securityType,
                    securityKey,
                    productId,
                    isCombinedPrivileges
                    );

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetRegionalTreeNodes)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        /// <summary>
        /// Get application treeview node
        /// </summary>
        /// <returns></returns>
        [HttpGet("nodes/application/{regionalName}/{productId}/{securityType}/{securityKey}/{isCombinedPrivileges=false}")]
        public async Task<IActionResult> GetApplicationTreeNodes(
            string regionalName,
            long productId,
            UserGroupType securityType,
            string securityKey,
            bool isCombinedPrivileges)
        {
            var logic = _ectdAccessLogicFunc();
            try
            {
                // regionalName comes first here, followed by the same security, product and
                // combined-flag arguments as the regional call.
                var result = await logic.GetApplicationTreeNodes(
                    regionalName,
                    securityType,
                    securityKey,
                    productId,
                    isCombinedPrivileges);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetApplicationTreeNodes)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        /// <summary>
        /// Get submission treeview node
        /// </summary>
        /// <returns></returns>
        [HttpGet("nodes/submission/{regionalName}/{applicationId}/{productId}/{securityType}/{securityKey}/{isCombinedPrivileges=false}")]
        public async Task<IActionResult> GetSubmissionTreeNodes(
            string regionalName,
            long applicationId,
            long productId,
            UserGroupType securityType,
            string securityKey,
            bool isCombinedPrivileges)
        {
            var logic = _ectdAccessLogicFunc();
            try
            {
                // The submission level adds applicationId after regionalName, narrowing the tree
                // one level below the application nodes.
                var result = await logic.GetSubmissionTreeNodes(
                    regionalName,
                    applicationId,
                    securityType,
                    securityKey,
                    productId,
                    isCombinedPrivileges
                    );

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetSubmissionTreeNodes)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        #endregion

        #region Access privileges
       
        /// <summary>
        /// Get privileges
        /// </summary>
        /// <returns></returns>
        [HttpGet("privilege/list/{productId}/{securityType}/{securityKey}/{isCombinedPrivileges=false}")]
        public async Task<IActionResult> GetPrivileges(
            long productId,
            UserGroupType securityType,
            string securityKey,
            bool isCombinedPrivileges
            )
        {
            var logic = _ectdAccessLogicFunc();
            try
            {
                // This action shares a name with the parameterless GetPrivileges, and only the
                // longer route tells the two apart. It calls GetCombinedPrivileges with type, key
                // and product.
                var result = await logic.GetCombinedPrivileges(
                    securityType,
                    securityKey,
                    productId);
                return Ok(result);
            }
            catch (Exception ex)
            {
                // nameof yields "GetPrivileges" for both overloads, so their log lines read the
                // same.
                Log.Error($"{nameof(GetPrivileges)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        /// <summary>
        /// Update privileges
        /// </summary>
        /// <returns></returns>
        [HttpPut("privilege/{submissionPermission}/{productId}/{securityType}/{securityKey}/{isInheritSubmissions=false}/{isCombinedPrivileges=false}")]
        public async Task<IActionResult> UpdatePrivileges(
            [FromBody] UpdateEctdAccessPrivilegesModel data,
            ItemPrivilege submissionPermission,
            long productId,
            UserGroupType securityType,
            string securityKey,
            bool isInheritSubmissions,
            bool isCombinedPrivileges)
        {
            // This resolves the ICommand registered under the name
            // "UsersAndGroupsAccessCommandService". If HasPrivilege is false the action returns
            // 401 before any validation, and exceptions here are not caught by the try below.
            var command = PluginPackage.PluginContainer.Resolve<VELTATIA.TRS.API.Admin.Plugin.Business.Commands.ICommand>("UsersAndGroupsAccessCommandService");
            if (!await command.HasPrivilege())
                return Unauthorized();

            // A null body, a negative productId or a null or empty securityKey gets a 400 with the
            // ModelState. For example, productId -1 is rejected while 0 passes.
            if (data == null
                || productId < 0
                || string.IsNullOrEmpty(securityKey))
            {
                await LogErrorModelState(nameof(UpdatePrivileges), Log, ModelState);
                return BadRequest(ModelState);
            }

            var logic = _ectdAccessLogicFunc();
            try
            {
                // The body's GrantedObjects and AccessPrivileges go in after the route values, and
                // both route flags follow them.
                var result = await logic.UpdateAccessPrivileges(
                    securityType,
                    securityKey,
                    productId,
                    submissionPermission,
                    data.GrantedObjects,
                    data.AccessPrivileges,
                    isInheritSubmissions,
                    isCombinedPrivileges);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(UpdatePrivileges)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        #endregion

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            // The factory is cleared before base disposal, so no action can resolve logic after
            // Dispose.
            _ectdAccessLogicFunc = null;

            base.Dispose();
        }
    }
}
