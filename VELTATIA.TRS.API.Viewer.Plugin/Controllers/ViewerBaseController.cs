using System;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.API.Core.Controllers;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.API.Viewer.Plugin.Resources;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.AuditTrail.Service.Contract;
using VELTATIA.TRS.Viewer.AuthToken;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    /// <summary>
    /// Base of the viewer controllers: the viewer resources, the viewer package (its child
    /// container) and the signed-in viewer user.
    /// </summary>
    public abstract class ViewerBaseController : BaseController
    {
        private IStringLocalizer _viewerLocalizer;
        private TrsVwrUser _currentVwrUser;

        /// <summary>
        /// Localizer to resolve ViewerPluginResource; created on first use and kept for the rest
        /// of the request.
        /// </summary>
        protected IStringLocalizer ViewerLocalizer
        {
            get
            {
                if (_viewerLocalizer == null)
                {
                    _viewerLocalizer = LocalizerFactory().Create(typeof(ViewerPluginResource));
                }

                return _viewerLocalizer;
            }
        }

        protected IPluginPackage PluginPackage { get; }

        /// <summary>
        /// The viewer audit trail over a DB session without a transaction, as the businesses resolve it.
        /// </summary>
        protected VELTATIA.TRS.Viewer.AuditTrail.Interface.IAuditTrailBusiness AuditTrailBusiness
        {
            get
            {
                var auditTrailDBAccess = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.AuditTrail.DataAccess.Interface.IAuditTrailDBAccess>(new System.Collections.Generic.List<object> { false });
                return DIContainerAccess.Instance.Resolve<VELTATIA.TRS.Viewer.AuditTrail.Interface.IAuditTrailBusiness>(new System.Collections.Generic.List<object> { auditTrailDBAccess });
            }
        }

        /// <summary>
        /// The viewer user built from the request's token claims; null when the request carries none.
        /// </summary>
        protected TrsVwrUser CurrentVwrUser
        {
            get
            {
                if (_currentVwrUser == null)
                {
                    _currentVwrUser = DIContainerAccess.Instance.Resolve<IAuthenticationService>().User as TrsVwrUser;
                }

                return _currentVwrUser;
            }
        }

        protected override string PluginConfigPath => Path.GetDirectoryName(GetType().Assembly.Location);

        protected ViewerBaseController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            PluginPackage = GetViewerPackage(httpContextAccessor);
        }

        protected ViewerBaseController(IHttpContextAccessor httpContextAccessor, Func<IDmsMetaRepository> dmsMetaRepositoryFunc)
            : base(httpContextAccessor, dmsMetaRepositoryFunc)
        {
            PluginPackage = GetViewerPackage(httpContextAccessor);
        }

        /// <summary>
        /// Writes an entry to the viewer audit trail; the entry's key.
        /// </summary>
        protected int Add(AuditTrailEntity auditTrail)
        {
            return DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(e => e.Add(auditTrail));
        }

        private static IPluginPackage GetViewerPackage(IHttpContextAccessor httpContextAccessor)
        {
            // Null when no ViewerPluginPackage is registered; every container resolve in the
            // derived controllers then fails.
            return httpContextAccessor?.HttpContext?.RequestServices?.GetService(typeof(ViewerPluginPackage)) as ViewerPluginPackage;
        }
    }
}
