using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBDmsRenditionService served in process by DmsRenditionDBAccess.
    /// </summary>
    public class DBDmsRenditionService : DmsRenditionDBAccess, IDBDmsRenditionService
    {
    }
}
