/*
 * Action filter attribute that gates an action on the correspondence settings privilege. It
 * resolves "CorrespondenceSettingsCommandService" from the plugin container, casts it to
 * CorrespondenceSettingsCommand and blocks on HasPrivilege. When the check returns false, it
 * replaces the result with a 400 Access denied response.
 */
using System;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Commands;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Unity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Filters.CorrespondenceSetting
{
    public class HasCorrespondenceSettingPermissionAttribute : Attribute, IActionFilter
    {
        public void OnActionExecuting(ActionExecutingContext context)
        {
            var pluginPackage = context.HttpContext.RequestServices.GetService(typeof(ViewerPluginPackage)) as ViewerPluginPackage;
            var command = ((IPluginPackage)pluginPackage).PluginContainer.Resolve<ICommand>("CorrespondenceSettingsCommandService") as CorrespondenceSettingsCommand;
            var task = command.HasPrivilege();
            task.Wait();
            var hasPrivilege = task.Result;
            if (!hasPrivilege)
            {
                // Setting Result here keeps the action from running.
                context.Result = new BadRequestObjectResult("Access denied");
            }
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
            // This is not used, but is required by the interface.
        }
    }
}
