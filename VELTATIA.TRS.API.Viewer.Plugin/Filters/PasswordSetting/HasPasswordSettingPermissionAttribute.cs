/*
 * Action filter attribute that guards password setting actions. It resolves
 * "PasswordSettingsCommandService" from the plugin container as PasswordSettingCommand and blocks
 * until HasPrivilege completes. When the privilege is missing, it sets a 400 Access denied result
 * so the action never runs.
 */
using System;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Commands;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Unity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Filters.PasswordSetting
{
    public class HasPasswordSettingPermissionAttribute : Attribute, IActionFilter
    {
        public void OnActionExecuting(ActionExecutingContext context)
        {
            var pluginPackage = context.HttpContext.RequestServices.GetService(typeof(ViewerPluginPackage)) as ViewerPluginPackage;
            var command = ((IPluginPackage)pluginPackage).PluginContainer.Resolve<ICommand>("PasswordSettingsCommandService") as PasswordSettingCommand;
            var task = command.HasPrivilege();
            task.Wait();
            var hasPrivilege = task.Result;
            if (!hasPrivilege)
            {
                context.Result = new BadRequestObjectResult("Access denied");
            }
        }

        /// <summary>
        /// Nothing runs after the action; the filter acts only before it.
        /// </summary>
        public void OnActionExecuted(ActionExecutedContext context)
        {
            // This is not used, but is required by the interface.
        }
    }
}
