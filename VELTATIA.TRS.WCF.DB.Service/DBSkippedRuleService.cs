using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBSkippedRuleService served in process by SkippedRuleDBAccess.
    /// </summary>
    public class DBSkippedRuleService : SkippedRuleDBAccess, IDBSkippedRuleService
    {
    }
}
