using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.API.Admin.Plugin.Attributes;
using VELTATIA.TRS.API.Admin.Plugin.Resources;
using VELTATIA.TRS.API.Core.Controllers;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.Common.Win.IO;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    /// <summary>
    /// Every derived controller inherits the admin authorization attribute, so each action is
    /// checked before it runs.
    /// </summary>
    [AdminAuthorization]
    public abstract class AdminBaseController : BaseController
    {
        private IStringLocalizer _adminLocalizer;

        /// <summary>
        /// Localizer to resolve AdminPluginResource; created on first use and kept for the rest of
        /// the request.
        /// </summary>
        protected IStringLocalizer AdminLocalizer
        {
            get
            {
                if (_adminLocalizer == null)
                {
                    _adminLocalizer = LocalizerFactory().Create(typeof(AdminPluginResource));
                }

                return _adminLocalizer;
            }
        }

        /// <summary>
        /// Static because the derived controllers' field initializers build their factories on it;
        /// the package is one registered instance, so every request sets the same value.
        /// </summary>
        protected static IPluginPackage PluginPackage { get; private set; }

        protected override string PluginConfigPath => Path.GetDirectoryName(GetType().Assembly.Location);

        public AdminBaseController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // Null when no AdminPluginPackage is registered; every container resolve in the derived
            // controllers then fails.
            PluginPackage = httpContextAccessor.HttpContext.RequestServices.GetService(typeof(AdminPluginPackage)) as AdminPluginPackage;
        }
    }
}
