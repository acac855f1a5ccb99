/*
 * Forwards skipped-rule create, find, update and delete, and the per-profile query, to the service
 * through the inherited CallService, passing each method's name through nameof.
 */
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// The rules a validation profile skips, through IDBSkippedRuleService, one channel per call.
    /// </summary>
    public class DBSkippedRuleRepository : DBBaseRepository<IDBSkippedRuleServiceFactory, IDBSkippedRuleService>, IDBSkippedRuleRepository
    {
        /// <summary>
        /// nameof keeps the label handed to CallService matching the method name if the method is
        /// renamed.
        /// </summary>
        public long? AddNew(ValSkippedRule param) => CallService(nameof(AddNew), service => service.AddNew(param));

        public ValSkippedRule Find(long param) => CallService(nameof(Find), service => service.Find(param));

        public long? Update(ValSkippedRule param) => CallService(nameof(Update), service => service.Update(param));

        public long? Delete(long param) => CallService(nameof(Delete), service => service.Delete(param));

        /// <summary>
        /// profileKey goes to the service as given, and no argument checks happen in this class.
        /// </summary>
        public DataSet GetSkippedRules(long profileKey) => CallService(nameof(GetSkippedRules), service => service.GetSkippedRules(profileKey));
    }
}
