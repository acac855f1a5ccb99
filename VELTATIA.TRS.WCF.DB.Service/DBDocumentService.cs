using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBDocumentService served in process by DocumentDBAccess.
    /// </summary>
    public class DBDocumentService : DocumentDBAccess, IDBDocumentService
    {
    }
}
