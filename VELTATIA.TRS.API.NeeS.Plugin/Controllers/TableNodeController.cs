/*
 * Creates table nodes through two POST endpoints. Each passes the posted table node model and the
 * request's cancellation token to a table-node logic object resolved from the plugin container on
 * each call. Both actions check the Result flag on what the logic returns: false becomes a 400
 * carrying a localized failure message, and true returns the whole value with 200. Exceptions are
 * logged and mapped to a bare 500.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Business.Commands;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [Route("api/nees/[controller]")]
    public class TableNodeController : NeeSBaseController
    {
        #region Fields
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion Fields

        #region Properties
        private Func<TableNodeLogic> _tableManagementFunc;
        #endregion Properties

        #region Ctor
        public TableNodeController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // Deferred resolution: each action invokes this factory to get its logic instance from
            // the plugin container at request time.
            _tableManagementFunc = () => { return PluginPackage.PluginContainer.Resolve<TableNodeLogic>(); };
        }
        #endregion Ctor

        #region method
        /// <summary>
        /// Create Table Node
        /// </summary>
        /// <param name="tableNode"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("CreateTableNode")]
        public async Task<IActionResult> CreateTableNode(TableNodeModel tableNode, CancellationToken cancellationToken)
        {
            var tableNodeLogic = _tableManagementFunc.Invoke();
            try
            {
                // The request's token is passed through to the logic call, which runs
                // synchronously here; Task.FromResult only wraps the value it returns.
                var result = await Task.FromResult(tableNodeLogic.CreateTableNode(tableNode, cancellationToken));
                if (!result.Result)
                {
                    // The text comes from the base controller's localizer, looked up by this key,
                    // so the 400 body is a plain localized string.
                    return BadRequest(NeeSLocalizer["NeeSPlugin.Create_Faild_Table_Node"].Value);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("CreateTableNode throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Create Table All Purpose Node
        /// </summary>
        /// <param name="tableNode"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("CreateTableAllPurposeNode")]
        public async Task<IActionResult> CreateTableAllPurposeNode(TableNodeModel tableNode, CancellationToken cancellationToken)
        {
            var tableNodeLogic = _tableManagementFunc.Invoke();
            try
            {
                // Same flow as CreateTableNode, but it calls the all-purpose creation and reports
                // failure under a different localization key.
                var result = await Task.FromResult(tableNodeLogic.CreateAllPurposeNode(tableNode, cancellationToken));
                if (!result.Result)
                {
                    return BadRequest(NeeSLocalizer["NeeSPlugin.Create_Faild_Table_All_Purpose"].Value);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("CreateTableAllPurposeNode throws exception", ex);
                return StatusCode(500);
            }
        }
        #endregion
    }
}
