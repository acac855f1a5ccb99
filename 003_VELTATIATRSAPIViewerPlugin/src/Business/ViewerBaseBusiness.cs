using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.API.Viewer.Plugin.Resources;
using VELTATIA.TRS.Viewer.AuthToken;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// Base of the viewer plugin's business classes: the signed-in viewer user of the request and
    /// the viewer resources, both taken on first use.
    /// </summary>
    public abstract class ViewerBaseBusiness
    {
        private TrsVwrUser _currentUser;
        private IStringLocalizer _viewerLocalizer;

        protected TrsVwrUser CurrentUser
        {
            get
            {
                if (_currentUser == null)
                {
                    _currentUser = DIContainerAccess.Instance.Resolve<IAuthenticationService>().User as TrsVwrUser;
                }

                return _currentUser;
            }
        }

        protected IStringLocalizer ViewerLocalizer
        {
            get
            {
                if (_viewerLocalizer == null)
                {
                    var context = DIContainerAccess.Instance.Resolve<IHttpContextAccessor>().HttpContext;
                    var factory = (IStringLocalizerFactory)context.RequestServices.GetService(typeof(IStringLocalizerFactory));
                    _viewerLocalizer = factory.Create(typeof(ViewerPluginResource));
                }

                return _viewerLocalizer;
            }
        }
    }
}
