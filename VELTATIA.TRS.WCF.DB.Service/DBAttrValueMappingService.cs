using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBAttrValueMappingService served in process by AttrValueMappingDBAccess.
    /// </summary>
    public class DBAttrValueMappingService : AttrValueMappingDBAccess, IDBAttrValueMappingService
    {
    }
}
