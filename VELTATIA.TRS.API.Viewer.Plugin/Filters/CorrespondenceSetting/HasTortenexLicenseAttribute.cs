using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using Unity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Filters.CorrespondenceSetting
{
    /// <summary>
    /// Allows the action only when IsTortenexSupported reports a license.
    /// </summary>
    public class HasTortenexLicenseAttribute : Attribute, IActionFilter
    {
        public void OnActionExecuting(ActionExecutingContext context)
        {
            var pluginPackage = context.HttpContext.RequestServices.GetService(typeof(ViewerPluginPackage)) as ViewerPluginPackage;
            var command = ((IPluginPackage)pluginPackage).PluginContainer.Resolve<CorrespondenceSettingBusiness>();
            // This check is synchronous, unlike the other filters, so there is no task to wait on.
            var hasLicenseTortenex = command.IsTortenexSupported();
            if (!hasLicenseTortenex)
            {
                // An unlicensed request gets 400 "Access denied" and the action never runs.
                context.Result = new BadRequestObjectResult("Access denied");
            }
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
            // This is not used, but is required by the interface.
        }
    }
}
