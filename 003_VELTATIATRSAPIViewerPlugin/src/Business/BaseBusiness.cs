using VELTATIA.TRS.Viewer.AuthToken;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// Base of the plugin's business classes: the signed-in viewer user of the request, taken on
    /// first use.
    /// </summary>
    public abstract class BaseBusiness
    {
        private TrsVwrUser _currentUser;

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
    }
}
