/*
 * Declares loading and saving of the submission gateway configuration, and listing, saving,
 * removing and looking up FdaEsg center entries, the last two keyed by a center string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System;
using VELTATIA.TRS.Viewer.Administration.Entity;

namespace VELTATIA.TRS.Viewer.Administration.Interface
{
    public interface IAdminSubmissionGatewayBusiness
    {
        AdminSubmissionGatewayModel GetAdminSubmissionGatewayConfig();
        bool SaveAdminSubmissionGateWay(AdminSubmissionGatewayModel model);
        List<FdaEsgCenterModel> GetFdaEsgCentersConfig();
        bool SaveFdaEsgCenter(FdaEsgCenterModel model);
        bool RemoveFdaEsgCenter(string center);
        FdaEsgCenterModel GetESGConfigByCenter(string center);
    }
}
