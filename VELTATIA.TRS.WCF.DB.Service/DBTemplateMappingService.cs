using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBTemplateMappingService served in process by TemplateMappingDBAccess.
    /// </summary>
    public class DBTemplateMappingService : TemplateMappingDBAccess, IDBTemplateMappingService
    {
    }
}
