/*
 * Common base for the API controllers. It applies TrsAuthorization and ApiController behaviour and
 * builds CurrentUser from the request's claims during construction. It also supplies lazily
 * created helpers: a common-resource localizer, a plugin configuration service and a DMS metadata
 * repository. Derived controllers use InternalServer to turn exceptions into a bare 500 and
 * LogErrorModelState to log validation errors. Dispose clears the localizer factory, so
 * CommonLocalizer must be read before disposal unless it is already cached.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Data.Domain;
using log4net;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.API.Core.Resources;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using System.Reflection;
using VELTATIA.TRS.WCF.DB.Objects;
using Microsoft.AspNetCore.Http;
using VELTATIA.TRS.API.Core.Services;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Runtime.CompilerServices;
using VELTATIA.TRS.API.Core.Attributes;
using VELTATIA.TRS.Common.Configuration.Interface;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [TrsAuthorization]
    [ApiController]
    public abstract class BaseController : ControllerBase, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set only by the two-argument constructor; with the single-argument one it stays null and
        /// GetDmsMetaRepository cannot be used. Lazy runs the factory once, on first access, and
        /// returns that same repository afterwards.
        /// </summary>
        readonly Lazy<IDmsMetaRepository> _dmsRepo;
        IStringLocalizer _commonLocalizer;
        PluginConfigurationService _pluginConfig;

        protected IStringLocalizer CommonLocalizer
        {
            get
            {
                // Created on first read and cached; the factory resolves IStringLocalizerFactory
                // from the current request's services, so the first read needs a live HttpContext.
                if (_commonLocalizer == null)
                {
                    _commonLocalizer = LocalizerFactory.Invoke().Create(typeof(CommonResource));
                }
                return _commonLocalizer;
            }
        }

        protected Func<IStringLocalizerFactory> LocalizerFactory { get; set; }

        protected virtual PluginConfigurationService PluginConfig
        {
            get
            {
                if (_pluginConfig == null)
                {
                    // Built on first access from PluginConfigPath, which is null here unless a
                    // derived controller overrides it.
                    _pluginConfig = new PluginConfigurationService(PluginConfigPath);
                }

                return _pluginConfig;
            }
        }

        protected virtual string PluginConfigPath { get; }

        public BaseController(IHttpContextAccessor httpContextAccessor)
        {
            // The lambda defers the service lookup, so nothing is resolved at construction time.
            LocalizerFactory = () => (IStringLocalizerFactory)httpContextAccessor.HttpContext.RequestServices.GetService(typeof(IStringLocalizerFactory));

            // Init current user
            string userId = httpContextAccessor?.HttpContext?.User?.FindFirst("sid")?.Value;
            string userName = httpContextAccessor?.HttpContext?.User?.FindFirst("nameid")?.Value;
            string domain = httpContextAccessor?.HttpContext?.User?.FindFirst("website")?.Value;
            string userCategory = httpContextAccessor?.HttpContext?.User?.FindFirst("typ")?.Value;
            // Without a sid claim, for example on an anonymous request or with no HttpContext,
            // CurrentUser stays null. With sid present, both sid and typ must parse as integers,
            // or int.Parse throws and controller construction fails.
            if (!string.IsNullOrEmpty(userId) && CurrentUser == null)
            {
                CurrentUser = new VelvovoUsergroup
                {
                    UserKey = int.Parse(userId),
                    UserName = userName,
                    Domain = domain,
                    UserCategory = int.Parse(userCategory)
                };
            }
        }

        public BaseController(IHttpContextAccessor httpContextAccessor, Func<IDmsMetaRepository> dmsMetaRepositoryFunc) : this(httpContextAccessor)
        {
            _dmsRepo = new Lazy<IDmsMetaRepository>(dmsMetaRepositoryFunc);
        }

        /// <summary>
        /// support for lazy dmsMetaRepository creation
        /// </summary>
        /// <returns></returns>
        protected IDmsMetaRepository GetDmsMetaRepository()
        {
            // The timer wraps the Lazy access, so it measures repository creation on the first
            // call and only a cached read afterwards.
            using (LogTimerFactory.DMSTimer(Log, "GetDmsMetaRepository"))
            {
                return _dmsRepo.Value;
            }
        }

        protected VelvovoUsergroup CurrentUser { get; }

        protected async Task LogErrorModelState(string methodError, ILog logger, ModelStateDictionary modelstate)
        {
            // Reads the controller's own ModelState: an invalid Name entry with error "required",
            // logged with methodError "Save", produces "Error at Save - Field [Name]: required".
            foreach (string key in ModelState.Keys)
            {
                if (ModelState[key].ValidationState == ModelValidationState.Invalid)
                {
                    foreach (ModelError error in ModelState[key].Errors)
                        logger.Error($"Error at {methodError} - Field [{key}]: {error.ErrorMessage}");
                }
            }
            // The method completes synchronously; the Task return type only lets callers await it.
            await Task.CompletedTask;
        }

        protected IActionResult InternalServer(Exception ex)
        {
            // The exception is logged on the server; the 500 response carries no details.
            Log.Error("Internal server error", ex);
            // Uses this class's logger, so the entry is attributed to BaseController rather than
            // to the calling controller.
            return StatusCode(StatusCodes.Status500InternalServerError);
        }

        public virtual void Dispose()
        {
            // Clears only the factory; a localizer already cached in _commonLocalizer is kept.
            LocalizerFactory = null;
        }
    }
}
