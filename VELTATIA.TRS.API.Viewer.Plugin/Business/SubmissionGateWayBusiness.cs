using log4net;
using System.Collections.Generic;
using System.Reflection;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// The submission gateway's administration: the ESG NextGen API account and the FDA centers (with
    /// their submission types) that submissions are sent to, kept in the viewer's configuration.
    /// </summary>
    public class SubmissionGateWayBusiness : ViewerBaseBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public AdminSubmissionGatewayModel GetAdminSubmissionGateway()
        {
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, AdminSubmissionGatewayModel>(x => x.GetAdminSubmissionGatewayConfig());
        }

        public bool SaveSubmissionGatewaySettings(AdminSubmissionGatewayModel settings)
        {
            if (settings == null)
            {
                return false;
            }
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(x => x.SaveAdminSubmissionGateway(settings));
        }

        public List<FdaEsgCenterModel> GetFdaEsgCenters()
        {
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<FdaEsgCenterModel>>(x => x.GetFdaEsgCentersConfig());
        }

        /// <summary>Adds the center, or updates the one of its config key; a center needs a name.</summary>
        public bool SaveFdaEsgCentersConfig(FdaEsgCenterModel center)
        {
            if (string.IsNullOrWhiteSpace(center?.Center))
            {
                Log.Warn("An FDA ESG center without a name is not saved");
                return false;
            }
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(x => x.SaveFdaEsgCentersConfig(center));
        }

        /// <summary>False when no center of that name is configured.</summary>
        public bool RemoveFdaEsgCenter(FdaEsgCenterModel center)
        {
            if (string.IsNullOrWhiteSpace(center?.Center))
            {
                return false;
            }
            return DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(x => x.RemoveFdaEsgCenter(center.Center));
        }
    }
}
