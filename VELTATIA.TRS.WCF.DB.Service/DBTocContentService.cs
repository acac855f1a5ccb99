using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBTocContentService served in process by TocContentDBAccess.
    /// </summary>
    public class DBTocContentService : TocContentDBAccess, IDBTocContentService
    {
    }
}
