using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBAclEntryService served in process by AclEntryDBAccess.
    /// </summary>
    public class DBAclEntryService : AclEntryDBAccess, IDBAclEntryService
    {
    }
}
