using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBEctdMetaDataService served in process by EctdMetaDataDBAccess.
    /// </summary>
    public class DBEctdMetaDataService : EctdMetaDataDBAccess, IDBEctdMetaDataService
    {
    }
}
