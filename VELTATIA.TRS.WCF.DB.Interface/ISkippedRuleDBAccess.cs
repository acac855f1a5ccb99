/*
 * Extends IRepository for ValSkippedRule with a DataSet query for one profile key.
 */
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ISkippedRuleDBAccess : IRepository<ValSkippedRule>
    {
        DataSet GetSkippedRules(long profileKey);
    }
}
