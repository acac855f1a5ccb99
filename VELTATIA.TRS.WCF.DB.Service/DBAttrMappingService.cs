using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBAttrMappingService served in process by AttrMappingDBAccess.
    /// </summary>
    public class DBAttrMappingService : AttrMappingDBAccess, IDBAttrMappingService
    {
    }
}
