using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBObjectTreeService served in process by ObjectTreeDBAccess.
    /// </summary>
    public class DBObjectTreeService : ObjectTreeDBAccess, IDBObjectTreeService
    {
    }
}
