using VELTATIA.TRS.Viewer.AuthToken;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// Base of the plugin's business classes: the signed-in viewer user of the request and the DMS
    /// credential built from that user's DMS mappings, each taken on first use.
    /// </summary>
    public abstract class BaseBusiness
    {
        private TrsVwrUser _currentUser;
        private DmsCredential _dmsCredential;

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

        protected DmsCredential DmsCredential
        {
            get
            {
                if (_dmsCredential == null)
                {
                    _dmsCredential = CreateDmsCredential();
                }

                return _dmsCredential;
            }
        }

        /// <summary>
        /// A new credential of the current user (from the credential cache when it holds one).
        /// </summary>
        protected DmsCredential CreateDmsCredential()
        {
            return DmsAccessUtil.CreateDmsCredential(CurrentUser);
        }

        /// <summary>
        /// The system account's credential on the cache location's DMS and volume.
        /// </summary>
        protected DmsCredential CreateDmsCacheLocationCredential()
        {
            return DmsAccessUtil.CreateDmsCacheLocationCredential(DmsCredential);
        }

        protected bool IsDmsTypeSupported(string dmsDriverName)
        {
            return DmsAccessUtil.IsDmsTypeSupported(dmsDriverName);
        }
    }
}
