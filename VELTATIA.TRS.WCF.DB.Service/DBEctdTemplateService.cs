using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBEctdTemplateService served in process by EctdTemplateDBAccess.
    /// </summary>
    public class DBEctdTemplateService : EctdTemplateDBAccess, IDBEctdTemplateService
    {
    }
}
