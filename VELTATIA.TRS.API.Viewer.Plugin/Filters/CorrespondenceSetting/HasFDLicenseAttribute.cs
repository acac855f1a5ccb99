/*
 * Action filter attribute that lets an action run only when CorrespondenceSettingBusiness,
 * resolved by type from the plugin container, reports IsFirstDocSupported as true. The async check
 * is waited on synchronously with Wait before the action starts.
 */
using System;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Unity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Filters.CorrespondenceSetting
{
    public class HasFDLicenseAttribute : Attribute, IActionFilter
    {
        public void OnActionExecuting(ActionExecutingContext context)
        {
            var pluginPackage = context.HttpContext.RequestServices.GetService(typeof(ViewerPluginPackage)) as ViewerPluginPackage;
            var command = ((IPluginPackage)pluginPackage).PluginContainer.Resolve<CorrespondenceSettingBusiness>();
            var task = command.IsFirstDocSupported();
            task.Wait();
            var hasPrivilege = task.Result;
            if (!hasPrivilege)
            {
                // A false license check yields a 400 Access denied response, and the action is
                // skipped.
                context.Result = new BadRequestObjectResult("Access denied");
            }
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
            // This is not used, but is required by the interface.
        }
    }
}
