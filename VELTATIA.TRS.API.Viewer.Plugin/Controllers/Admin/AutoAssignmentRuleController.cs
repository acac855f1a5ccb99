/*
 * Exposes auto-assignment rule and configuration maintenance as HTTP endpoints under
 * api/viewer/AutoAssignmentRule. Each action passes its bound request body, if it has one, to a
 * single call on the injected AutoAssignmentRuleBusiness and returns that call's result with
 * status 200. No action keeps state of its own or needs another to run first; the controller adds
 * only routing, body binding and error handling. Any exception from the business layer is logged
 * through the shared static logger and turned into status 500, so whatever the business class
 * returns counts as a 200 response.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.Viewer.Entity;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers.Admin
{
    /// <summary>
    /// [controller] takes the class name without its Controller suffix, so routes resolve to
    /// api/viewer/AutoAssignmentRule/&lt;action route&gt;. With [ApiController], a body that cannot
    /// be bound, such as malformed JSON, is rejected with 400 before any action runs, so it never
    /// reaches the catch blocks.
    /// </summary>
    [Route("api/viewer/[controller]")]
    [ApiController]
    public class AutoAssignmentRuleController : ViewerBaseController
    {
        #region fields
        /// <summary>
        /// Set once by the constructor and never reassigned; every action goes through it.
        /// </summary>
        private AutoAssignmentRuleBusiness autoAssignmentRuleBusiness;
        /// <summary>
        /// Static, so one logger is shared by all instances of this controller, which ASP.NET Core
        /// creates per request.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(AutoAssignmentRuleController));
        #endregion

        #region constructor
        /// <summary>
        /// Both arguments come from dependency injection, so AutoAssignmentRuleBusiness must be
        /// registered in the service container or the controller cannot be created.
        /// </summary>
        public AutoAssignmentRuleController(IHttpContextAccessor httpContextAccessor, AutoAssignmentRuleBusiness _autoAssignmentRuleBusiness) : base(httpContextAccessor)
        {
            autoAssignmentRuleBusiness = _autoAssignmentRuleBusiness;
        }

        #endregion

        #region method
        /// <summary>
        /// Except for GetUsersTaskAssignmentPermission, the actions call business methods without
        /// awaiting anything, so the work runs synchronously on the request thread even though the
        /// signatures are async.
        /// </summary>
        [HttpGet("GetAssignRulesList")]
        public async Task<IActionResult> GetAssignRulesList()
        {
            try
            {
                List<AutoAssignRule> afs = autoAssignmentRuleBusiness.GetAutoAssignRulesLists();
                return Ok(afs);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                // Every action answers a failure with a bare status 500, after logging it; callers
                // cannot tell a bad input from a server fault by status code.
                return StatusCode(500);
            }
        }

        [HttpPost("SaveAssignmentRule")]
        public async Task<IActionResult> SaveAssignmentRule([FromBody] AutoAssignRule item)
        {
            try
            {
                var result = autoAssignmentRuleBusiness.SaveAssignmentRule(item);
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The URL segment is RemoveAutoAssignRule, not the method name; renaming the method leaves
        /// the endpoint unchanged, while changing the attribute string breaks existing callers.
        /// </summary>
        [HttpPost("RemoveAutoAssignRule")]
        public async Task<IActionResult> DeleteAutoAssignRules([FromBody] AutoAssignRule item)
        {
            try
            {
                var result = autoAssignmentRuleBusiness.DeleteAutoAssignRules(item);
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }

        [HttpPost("UpdateAutoAssignRule")]
        public async Task<IActionResult> UpdateAutoAssignRules([FromBody] AutoAssignRule item)
        {
            try
            {
                var result = autoAssignmentRuleBusiness.UpdateAutoAssignRules(item);
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The body binds to a bare long, so the client must send a JSON number such as 42 rather
        /// than an object like {"RuleId":42}, which fails binding with 400. If the business layer
        /// returns null for an unknown id, the default formatters write Ok(null) as 204 No Content
        /// instead of 200.
        /// </summary>
        [HttpPost("GetAutoAssignRuleByRuleId")]
        public async Task<IActionResult> GetAutoAssignRuleByRuleId([FromBody] long RuleId)
        {
            try
            {
                var item = autoAssignmentRuleBusiness.GetAutoAssignRuleByRuleId(RuleId);
                return Ok(item);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }

        [HttpGet("GetConfigsAutoAssignment")]
        public async Task<IActionResult> GetConfigsBelongAutoAssignmentByPrefixs()
        {
            try
            {
                var items = autoAssignmentRuleBusiness.GetConfigsBelongAutoAssignmentByPrefixs();
                return Ok(items);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }

        [HttpPost("SaveTaskManagementStatusConfig")]
        public async Task<IActionResult> SaveTaskManagementStatusConfig([FromBody] ConfigEntity config)
        {
            try
            {
                var result = autoAssignmentRuleBusiness.SaveTaskManagementStatusConfig(config);
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The whole list is handed over in one call, so an exception anywhere in it yields a
        /// single 500 for the batch with no per-item result.
        /// </summary>
        [HttpPost("SaveAlertSettingConfig")]
        public async Task<IActionResult> SaveAlertSettingConfig([FromBody] List<ConfigEntity> configs)
        {
            try
            {
                var result = autoAssignmentRuleBusiness.SaveAlertSettingConfig(configs);
                return Ok(result);
            }
            catch(Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }


        [HttpGet("GetConfigsStatus")]
        public async Task<IActionResult> GetConfigsStatus()
        {
            try
            {
                var items = autoAssignmentRuleBusiness.GetConfigsStatus();
                return Ok(items);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Route and business method names differ here: InsertConfigStatus calls SaveStatusConfig,
        /// and UpdateConfigStatus below calls UpdateStatusConfig.
        /// </summary>
        [HttpPost("InsertConfigStatus")]
        public async Task<IActionResult> InsertConfigStatus([FromBody] ConfigEntity config)
        {
            try
            {
                var result = autoAssignmentRuleBusiness.SaveStatusConfig(config);
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }

        [HttpPost("DeleteConfigStatus")]
        public async Task<IActionResult> DeleteConfigStatus([FromBody] ConfigEntity config)
        {
            try
            {
                var result = autoAssignmentRuleBusiness.DeleteConfigStatus(config);
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }

        [HttpPost("UpdateConfigStatus")]
        public async Task<IActionResult> UpdateConfigStatus([FromBody] ConfigEntity config)
        {
            try
            {
                var result = autoAssignmentRuleBusiness.UpdateStatusConfig(config);
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Passes the complete list to UpdatePriority in one call; only the business layer
        /// interprets the order or values of the rules in it.
        /// </summary>
        [HttpPost("UpdatePriority")]
        public async Task<IActionResult> UpdatePriority([FromBody] List<AutoAssignRule> items)
        {
            try
            {
                var result = autoAssignmentRuleBusiness.UpdatePriority(items);
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }
        [HttpGet("GetUsersTaskAssignmentPermission")]
        public async Task<IActionResult> GetUsersTaskAssignmentPermission()
        {
            try
            {
                // This is the only awaited business call; the ArrayList is untyped, so its JSON
                // shape follows whatever objects the business layer puts in it.
                System.Collections.ArrayList result = await autoAssignmentRuleBusiness.GetUsersTaskAssignmentPermission();
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }
        #endregion
    }
}
