using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBDmsDocumentService served in process by DmsDocumentDBAccess.
    /// </summary>
    public class DBDmsDocumentService : DmsDocumentDBAccess, IDBDmsDocumentService
    {
    }
}
