using VELTATIA.TRS.API.Core.Controllers;
using VELTATIA.TRS.API.eCTD.Plugin.Attributes;
using VELTATIA.TRS.API.eCTD.Plugin.Resources;
using VELTATIA.TRS.API.Package;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// Every eCTD controller inherits the eCTD authorization attribute, so each action is checked
    /// before it runs.
    /// </summary>
    [EctdAuthorization]
    public abstract class EctdBaseController : BaseController
    {
        private IStringLocalizer _ectdLocalizer;

        /// <summary>
        /// Localizer of the eCTD plugin's resources, created on first use for this request.
        /// </summary>
        protected IStringLocalizer EctdLocalizer
        {
            get
            {
                if (_ectdLocalizer == null)
                {
                    _ectdLocalizer = LocalizerFactory().Create(typeof(EctdPluginResource));
                }
                return _ectdLocalizer;
            }
        }

        /// <summary>
        /// The eCTD plugin package whose container builds the business objects. Static, because the
        /// controllers' field initializers resolve through it; there is one package per program.
        /// </summary>
        protected static IPluginPackage PluginPackage { get; private set; }

        protected override string PluginConfigPath => Common.Win.IO.Path.GetDirectoryName(GetType().Assembly.Location);

        protected EctdBaseController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // The package is registered once, at start; it is taken from the request's services.
            PluginPackage = httpContextAccessor.HttpContext.RequestServices.GetService(typeof(EctdPluginPackage)) as EctdPluginPackage ?? PluginPackage;
        }

        /// <summary>
        /// Text of a message the business logic returns by resource key: from the common resources when its scope is
        /// "Common", else from the eCTD plugin's; the parameters fill the placeholders. An unknown key gives the key.
        /// </summary>
        protected string GetResourceMessage(string scope, string messageCode, string[] messageParams)
        {
            var localizer = string.Equals(scope, "Common", System.StringComparison.OrdinalIgnoreCase) ? CommonLocalizer : EctdLocalizer;
            return localizer[messageCode, messageParams ?? new string[0]].Value;
        }
    }
}
