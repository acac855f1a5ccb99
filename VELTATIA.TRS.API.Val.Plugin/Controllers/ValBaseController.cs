using VELTATIA.TRS.API.Core.Controllers;
using VELTATIA.TRS.API.Val.Plugin.Attributes;
using VELTATIA.TRS.API.Val.Plugin.Resources;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;

namespace VELTATIA.TRS.API.Val.Plugin.Controllers
{
    /// <summary>
    /// ValAuthorization applies to every derived controller, on top of each action's own privilege
    /// check.
    /// </summary>
    [ValAuthorization]
    public abstract class ValBaseController : BaseController
    {
        private IStringLocalizer _valSLocalizer;

        /// <summary>
        /// Localizer to resolve ValPluginResource
        /// </summary>
        protected IStringLocalizer ValSLocalizer
        {
            get
            {
                // Created lazily on first use, and cached per controller instance for the rest of
                // the request.
                if (_valSLocalizer == null)
                {
                    _valSLocalizer = LocalizerFactory().Create(typeof(ValPluginResource));
                }

                return _valSLocalizer;
            }
        }

        protected API.Package.IPluginPackage PluginPackage { get; }

        protected override string PluginConfigPath =>
            Common.Win.IO.Path.GetDirectoryName(this.GetType().Assembly.Location);

        public ValBaseController(IHttpContextAccessor httpContextAccessor)
            : base(httpContextAccessor)
        {
            // Resolved from the request's service provider. The "as" cast leaves PluginPackage
            // null if no ValPluginPackage is registered, and every action then fails on first use.
            PluginPackage = httpContextAccessor.HttpContext.RequestServices.GetService(typeof(ValPluginPackage)) as ValPluginPackage;
        }
    }
}
