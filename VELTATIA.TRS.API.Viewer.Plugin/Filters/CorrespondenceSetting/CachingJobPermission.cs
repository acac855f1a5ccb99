/*
 * Action filter attribute that, before the action runs, resolves the command registered as
 * "CachingJobCommandService" from the plugin package's container and waits synchronously for its
 * HasPrivilege result. A false result short-circuits the action with a 400 Access denied response.
 */
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Commands;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using Unity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Filters.CorrespondenceSetting
{
    public class CachingJobPermission : Attribute, IActionFilter
    {
        /// <summary>
        /// Nothing runs after the action.
        /// </summary>
        public void OnActionExecuted(ActionExecutedContext context)
        {
        }

        public void OnActionExecuting(ActionExecutingContext context)
        {
            var pluginPackage = context.HttpContext.RequestServices.GetService(typeof(ViewerPluginPackage)) as ViewerPluginPackage;
            var command = ((IPluginPackage)pluginPackage).PluginContainer.Resolve<ICommand>("CachingJobCommandService");
            var task = command.HasPrivilege();
            task.Wait();
            var hasPrivilege = task.Result;
            if (!hasPrivilege)
            {
                context.Result = new BadRequestObjectResult("Access denied");
            }
        }
    }
}
