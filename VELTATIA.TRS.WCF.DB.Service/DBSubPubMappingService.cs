using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBSubPubMappingService served in process by SubPubMappingDBAccess.
    /// </summary>
    public class DBSubPubMappingService : SubPubMappingDBAccess, IDBSubPubMappingService
    {
    }
}
