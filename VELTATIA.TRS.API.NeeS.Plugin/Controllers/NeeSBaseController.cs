/*
 * Gives NeeS controllers the plugin package from the request's services, a lazily built localizer
 * for the plugin's resource strings, and the folder holding the plugin assembly.
 */
using VELTATIA.TRS.API.Core.Controllers;
using VELTATIA.TRS.API.NeeS.Plugin.Attributes;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.API.NeeS.Plugin.Resources;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [NeeSAuthorization]
    public abstract class NeeSBaseController : BaseController
    {
        private IStringLocalizer _neeSLocalizer;

        protected IStringLocalizer NeeSLocalizer
        {
            get
            {
                // The localizer is built on first use and then reused for this controller
                // instance.
                if (_neeSLocalizer == null)
                {
                    _neeSLocalizer = LocalizerFactory().Create(typeof(NeeSPluginResource));
                }
                return _neeSLocalizer;
            }
        }

        protected IPluginPackage PluginPackage { get; }

        protected override string PluginConfigPath
        {
            get
            {
                // GetType() returns the runtime controller type, so this is the folder of the
                // assembly that defines the derived controller.
                return Path.GetDirectoryName(GetType().Assembly.Location);
            }
        }

        public NeeSBaseController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // The as cast gives null if the service is not a NeeSPluginPackage.
            PluginPackage = httpContextAccessor.HttpContext.RequestServices.GetService(typeof(NeeSPluginPackage))! as NeeSPluginPackage;
        }
    }
}
