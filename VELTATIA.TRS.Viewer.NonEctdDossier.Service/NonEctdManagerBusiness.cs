using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Logic;
using VELTATIA.TRS.Viewer.NonEctd.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.NonEctd.Logic
{
    /// <summary>
    /// Non-eCTD dossiers are read, granted and stamped like every other dossier, so this is the
    /// dossier manager seen through the non-eCTD contract.
    /// </summary>
    public class NonEctdManagerBusiness : DossierManagerBusiness, INonEctdManagerBusiness
    {
        public NonEctdManagerBusiness(IDossierDBAccess dbAccess, TrsVwrUser user)
            : base(dbAccess, user)
        {
        }
    }
}
