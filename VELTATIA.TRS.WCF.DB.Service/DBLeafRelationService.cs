using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBLeafRelationService served in process by LeafRelationDBAccess.
    /// </summary>
    public class DBLeafRelationService : LeafRelationDBAccess, IDBLeafRelationService
    {
    }
}
