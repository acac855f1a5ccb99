/*
 * Exposes HTTP endpoints under api/Dashboard for reading and changing the current user's dashboard
 * tabs, widget settings, layouts and default dashboard. Every action gets the business object from
 * the _dashboardService factory, calls one of its methods inside a using block so the object is
 * disposed when the action ends, and wraps the outcome in an action result. Before creating,
 * copying, updating or removing a public dashboard, an action asks the service for the
 * BT_CREATE_PRIVATE_DASHBOARD privilege and answers 400 without it. Most actions catch exceptions
 * and log them, then return either an ApiResult with Success false and the exception message, or a
 * bare 500.
 */
using log4net;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/[controller]")]
    public class DashboardController : BaseController
    {
        #region vars
        /// <summary>
        /// Static logger named after the controller type, shared by all instances and written only
        /// from catch blocks.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IHostingEnvironment _environment;
        private IConfiguration _configuration;
        /// <summary>
        /// Factory that returns the Dashboard instance injected into the constructor, the same
        /// object on every call.
        /// </summary>
        private Func<Dashboard> _dashboardService;
        #endregion

        #region ctor
        public DashboardController(IHttpContextAccessor httpContextAccessor,
            IHostingEnvironment env,
            IConfiguration configuration,
            Dashboard dashboardService) : base(httpContextAccessor)
        {
            _environment = env;
            _configuration = configuration;
            _dashboardService = () => dashboardService;
        }
        #endregion

        #region public endpoints

        /// <summary>
        /// Loads all of requested dashboard
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<IActionResult> Get()
        {
            DashboardTabSettingModel[] tabs = null;

            List<WidgetModel> models = new List<WidgetModel>();
            using (var service = _dashboardService())
            {
                // Passes "ALL" as the tab filter; a null or empty array ends the request with Ok
                // and a null value.
                tabs = await service.LoadTabSettings("ALL");

                if (tabs == null || !tabs.Any())
                {
                    // there were not any tab settings, so there is no widget can be found on dashboard
                    return Ok(null);
                }
                else
                {
                    //order by isSystem
                    var sortedTab = tabs
                    .OrderBy(order => order.Order)
                    .Select(t => new { TabName = t.Name, IsPublic = t.IsPublic, IsSystem = t.IsSystem, Widgets = t.Widgets })
                    .OrderByDescending(x => x.IsSystem);
                    // The tabs are sorted by Order, then by IsSystem descending, and LINQ ordering
                    // is stable. System tabs therefore come first, and each group keeps its Order
                    // sequence: tabs with Order 2 (system), 1 and 3 (system) come out as 2, 3, 1.
                    // The query is deferred and is enumerated when the response is serialized.
                    return Ok(sortedTab);
                }
            }
        }

        /// <summary>
        /// Loads all widget settings of current user on given tab
        /// </summary>
        /// <param name="tabName"></param>
        /// <returns></returns>
        [HttpGet("usersettings/{tabName}")]
        public async Task<IActionResult> GetUserWidgetSettings(string tabName)
        {
            WidgetSettingModel[] settings = null;
            using (var service = _dashboardService())
            {
                if (string.IsNullOrEmpty(tabName))
                {
                    tabName = "ALL";
                }

                // Settings come from a synchronous GetWidgetsSetting call, and its Settings array
                // is returned as is.
                var wigetSetting = service.GetWidgetsSetting();

                settings = wigetSetting.Settings;
            }
            return Ok(settings);
        }

        /// <summary>
        /// Get the maximum number of search results to show in a widget
        /// </summary>
        /// <returns></returns>
        [HttpGet("maximumrecords")]
        public async Task<IActionResult> MaximumWidgetRecords()
        {
            // Reads Dashboard:WidgetMaximumRecords from configuration; a missing key yields the
            // default 0.
            var noOfRecords = _configuration.GetValue<int>("Dashboard:WidgetMaximumRecords", 0);

            // Awaits an already completed task only so that the async method contains an await; no
            // work is deferred.
            await Task.CompletedTask;

            return Ok(noOfRecords);
        }

        /// <summary>
        /// Saves current user widget settings for all tabs
        /// </summary>
        /// <param name="widgetSettings">widget settings to save</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<IActionResult> Post([FromBody]MultiRecordsWidgetSettingModel[] widgetSettings)
        {
            // A null or empty body is rejected before the general validity check, so the 400
            // response carries the UpdateWidgetItem error key.
            if (widgetSettings == null || widgetSettings.Length < 1)
            {
                ModelState.AddModelError("UpdateWidgetItem", "Update widget items are required!");
                return BadRequest(ModelState);
            }

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var result = false;
            using (var dashboard = _dashboardService())
            {
                // The Boolean from SaveSettings is the response body, so a false result still
                // returns 200.
                result = await dashboard.SaveSettings(widgetSettings);
            }
            return Ok(result);
        }


        [HttpPost("add-dashboard")]
        public async Task<IActionResult> AddNewDashboard([FromBody] DashboardTabSettingModel dashboard)
        {
            // The success path and the catch block share result; the catch block sets Success to
            // false, attaches the exception message and still answers 200.
            ApiResult result = new ApiResult();

            try
            {
                using (var _dashboard = _dashboardService())
                {
                    // Only public dashboards need the privilege check; returning 400 inside the
                    // using block still disposes the service.
                    if (dashboard.IsPublic)
                    {
                        var isAdminPrivilege = await _dashboard.GetPrivilege(AdminPrivileges.BT_CREATE_PRIVATE_DASHBOARD);
                        if (!isAdminPrivilege)
                        {
                            return BadRequest("You not have privilege to create public dashboard");
                        }
                    }
                    result.Success = await _dashboard.AddNewDashboard(dashboard, true);

                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error("AddNewDashboard throws exception", ex);

                result.Success = false;
                result.Messages = new List<ErrorMessage> { new ErrorMessage { Success = false, Message = ex.Message } };
            }

            return Ok(result);
        }

        [HttpPost("copy-dashboard")]
        public async Task<IActionResult> CopyDashboard([FromBody] UpdateDashboardModel dashboard)
        {
            // Both the new and the old dashboard must be present; if either is null, the response
            // is 400 with the CopyDashboard model error.
            if (dashboard.NewDashboard == null || dashboard.OldDashboard == null)
            {
                ModelState.AddModelError("CopyDashboard", "dashboard name required!");
                return BadRequest(ModelState);
            }

            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            ApiResult result = new ApiResult();

            try
            {
                using (var dashboardService = _dashboardService())
                {
                    // The privilege check depends on whether the copy target, NewDashboard, is
                    // public; the source dashboard's visibility is not checked.
                    if (dashboard.NewDashboard.IsPublic)
                    {
                        var isAdminPrivilege = await dashboardService.GetPrivilege(AdminPrivileges.BT_CREATE_PRIVATE_DASHBOARD);
                        if (!isAdminPrivilege)
                        {
                            return BadRequest("You not have privilege to copy public dashboard");
                        }
                    }

                    result.Success = await dashboardService.CopyDashboard(dashboard);

                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error("CopyDashboard throws exception", ex);

                result.Success = false;
                result.Messages = new List<ErrorMessage> { new ErrorMessage { Success = false, Message = ex.Message } };
            }

            return Ok(result);
        }

        [HttpPost("update-dashboard")]
        public async Task<IActionResult> UpdateDashboard([FromBody] DashboardSettingModel dashboard)
        {
            ApiResult result = new ApiResult();

            try
            {
                using (var dashboardService = _dashboardService())
                {
                    // As in add and copy, only a public dashboard triggers the privilege check.
                    if (dashboard.IsPublic)
                    {
                        var isAdminPrivilege = await dashboardService.GetPrivilege(AdminPrivileges.BT_CREATE_PRIVATE_DASHBOARD);
                        if (!isAdminPrivilege)
                        {
                            return BadRequest("You not have privilege to update public dashboard");
                        }
                    }

                    result.Success = await dashboardService.UpdateDashboard(dashboard);

                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error("UpdateDashboard throws exception", ex);

                result.Success = false;
                result.Messages = new List<ErrorMessage> { new ErrorMessage { Success = false, Message = ex.Message } };
            }

            return Ok(result);
        }

        [HttpPost("remove-dashboard")]
        public async Task<IActionResult> RemoveDashboard([FromBody] DashboardSettingModel dashboard)
        {
            try
            {
                using (var _dashboard = _dashboardService())
                {
                    if (dashboard.IsPublic)
                    {
                        var isAdminPrivilege = await _dashboard.GetPrivilege(AdminPrivileges.BT_CREATE_PRIVATE_DASHBOARD);
                        if (!isAdminPrivilege)
                        {
                            return BadRequest("You not have privilege to remove public dashboard");
                        }
                    }
                    // The service result is returned directly rather than inside an ApiResult, and
                    // any exception becomes a 500 with no body, unlike the add, copy and update
                    // actions.
                    var result = await _dashboard.RemoveDashboard(dashboard, true);

                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error("RemoveDashboard throws exception", ex);

                return StatusCode(500);
            }

        }

        [HttpGet]
        [Route("getPrivilege")]
        public async Task<IActionResult> GetPrivilege()
        {
            try
            {
                using (var _dashboard = _dashboardService())
                {
                    // Reports whether the current user holds BT_CREATE_PRIVATE_DASHBOARD, the same
                    // check the write actions make before touching a public dashboard.
                    var result = await _dashboard.GetPrivilege(AdminPrivileges.BT_CREATE_PRIVATE_DASHBOARD);

                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetPrivilege throws exception", ex);

                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("widget-list/{productName}")]
        public async Task<IActionResult> GetWidgetList(string productName)
        {
            try
            {
                using (var _dashboard = _dashboardService())
                {
                    // GetWidgetListByDashboardName is synchronous, so Task.Run moves it to a
                    // thread-pool thread. The call receives the base controller's CommonLocalizer,
                    // and its result is awaited before the using block disposes the service.
                    var widgetList = await Task.Run(() => _dashboard.GetWidgetListByDashboardName(productName, CommonLocalizer));
                    return Ok(widgetList);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetWidgetList throws exception", ex);

                return StatusCode(500);
            }
        }


        /// <summary>
        /// Unlike the other POST actions, this parameter has no FromBody attribute, so its binding
        /// source follows the framework defaults.
        /// </summary>
        [HttpPost]
        [Route("update-layout")]
        public async Task<IActionResult> UpdateDashboardLayout(DashboardTabSettingModel dashboard)
        {
            try
            {
                using (var _dashboard = _dashboardService())
                {
                    var result = await _dashboard.UpdateDashboardLayout(dashboard);
                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error("UpdateDashboardLayout throws exception", ex);

                return StatusCode(500);
            }
        }
        #endregion

        #region default setting
        [HttpGet]
        [Route("default-setting")]
        public async Task<IActionResult> DefaultSettings()
        {
            try
            {
                IActionResult actionResult = null;
                // The synchronous DefaultSettings call runs in a StartNew task, which stores its
                // Ok result in the captured actionResult. Awaiting the task rethrows any exception
                // raised inside it, and the catch block turns that into a 500.
                await Task.Factory.StartNew(() =>
                {
                    using (var _dashboard = _dashboardService())
                    {
                        var result = _dashboard.DefaultSettings();
                        actionResult = Ok(result);
                    }
                });
                return actionResult;
            }
            catch (Exception ex)
            {
                Log.Error("DefaultSettings throws exception", ex);

                return StatusCode(500);
            }
        }

        [HttpPost("set-default-dashboard")]
        public async Task<IActionResult> SetDefaultDashboard([FromBody] DashboardSettingModel dashboard)
        {
            try
            {
                IActionResult actionResult = null;
                // Follows the same pattern as DefaultSettings: actionResult is read only after the
                // await, by which time the task has assigned it.
                await Task.Factory.StartNew(() =>
                {
                    using (var _dashboard = _dashboardService())
                    {
                        var result = _dashboard.SetDefaultDashboard(dashboard);
                        actionResult = Ok(result);
                    }
                });
                return actionResult;
            }
            catch (Exception ex)
            {
                Log.Error("SetDefaultDashboard throws exception", ex);

                return StatusCode(500);
            }
        }

        [HttpGet("get-default-dashboard")]
        public async Task<IActionResult> GetDefaultDashboard()
        {
            try
            {
                IActionResult actionResult = null;
                // Runs GetDefaultDashboard on a background task; a failure inside the task reaches
                // the catch block through the await.
                await Task.Factory.StartNew(() =>
                {
                    using (var _dashboard = _dashboardService())
                    {
                        var result = _dashboard.GetDefaultDashboard();
                        actionResult = Ok(result);
                    }
                });
                return actionResult;
            }
            catch (Exception ex)
            {
                Log.Error("GetDefaultDashboard throws exception", ex);

                return StatusCode(500);
            }
        }
        #endregion

        [HttpPost("record-log-action-export")]
        public async Task<IActionResult> RecordLogActionExportAsync([FromBody] DashboardHistoryModel model)
        {
            try
            {
                // Records the export on a background task; the client gets 204 with no body once
                // the task finishes, or 500 if it threw.
                await Task.Factory.StartNew(() =>
                {
                    using (var _dashboard = _dashboardService())
                    {
                        _dashboardService().RecordLogActionExportDashboard(model);
                    }
                });
                return NoContent();
            }
            catch (Exception ex)
            {
                Log.Error("RecordLogActionExportAsync throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}
