/*
 * Serves an admin's report assignments: one endpoint lists the reports for an admin type and user
 * key, optionally combined, and the other saves a posted list of report models. Both resolve
 * AdminReports from the plugin container on each request and reject non-positive ids with 400.
 * When resolution yields null they return 400 with a localized ReportsNotFound message, and
 * exceptions inside the try become a logged 500. Saving also requires the add and modify command
 * privilege, checked before any validation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers;

[Route("api/admin/[controller]")]
public class AdminReportsController : AdminBaseController
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    private Func<AdminReports> _adminReportsFunc = () => PluginPackage.PluginContainer.Resolve<AdminReports>();

    public AdminReportsController(IHttpContextAccessor httpContextAccessor) : base(
        httpContextAccessor)
    {
    }

    [HttpGet("{adminType}/{userKey}/{isCombined}")]
    public async Task<IActionResult> GetReportsList(long adminType, long userKey, bool isCombined)
    {
        // Zero and negative values are both rejected here, which is stricter than the profile
        // controller's negative-only check.
        if (adminType <= 0 || userKey <= 0)
        {
            await LogErrorModelState("GetReportsList", Log, ModelState);

            return BadRequest(ModelState);
        }

        var adminReports = _adminReportsFunc();
        try
        {
            if (adminReports == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ReportsNotFound"].Value;
                return BadRequest(msg);
            }

            var reports = await adminReports.GetReports(adminType, userKey, isCombined);

            return Ok(reports);
        }
        catch (Exception ex)
        {
            Log.Error("GetReportsList throws exception", ex);

            return StatusCode(500);
        }
    }
    

    [HttpPost("{adminType}/{userKey}")]
    public async Task<IActionResult> SaveReports(long adminType, long userKey, [FromBody] IList<ReportModel> model)
    {
        // Saving reports reuses the add and modify user-group privilege; this controller checks no
        // reports-specific one.
        var accessProfile = await PluginPackage.PluginContainer.Resolve<ICommand>("AddModifyUserGroupCommandService").HasPrivilege();
        if (!accessProfile)
        {
            return Unauthorized();
        }


        // Bad ids and model-validation failures share one 400 response that returns ModelState.
        if (adminType <= 0 || userKey <= 0 || !ModelState.IsValid)
        {
            await LogErrorModelState("SaveReports", Log, ModelState);

            return BadRequest(ModelState);
        }

        var adminReports = _adminReportsFunc();
        try
        {
            if (adminReports == null)
            {
                var msg = AdminLocalizer["AdminPlugin.ReportsNotFound"].Value;
                return BadRequest(msg);
            }

            var result = await adminReports.SaveReports(adminType, userKey, model);

            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error("SaveReports throws exception", ex);

            return StatusCode(500);
        }
    }
}
