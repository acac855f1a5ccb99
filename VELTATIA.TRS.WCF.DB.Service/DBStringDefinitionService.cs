using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBStringDefinitionService served in process by StringDefinitionDBAccess.
    /// </summary>
    public class DBStringDefinitionService : StringDefinitionDBAccess, IDBStringDefinitionService
    {
    }
}
