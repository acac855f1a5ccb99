using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBCoverPageService served in process by CoverPageDBAccess.
    /// </summary>
    public class DBCoverPageService : CoverPageDBAccess, IDBCoverPageService
    {
    }
}
