using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBLinkAttributeService served in process by LinkAttributeDBAccess.
    /// </summary>
    public class DBLinkAttributeService : LinkAttributeDBAccess, IDBLinkAttributeService
    {
    }
}
