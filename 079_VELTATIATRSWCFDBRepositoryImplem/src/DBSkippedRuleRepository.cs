using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// The rules a validation profile skips, through IDBSkippedRuleService, one channel per call.
    /// </summary>
    public class DBSkippedRuleRepository : DBBaseRepository<IDBSkippedRuleServiceFactory, IDBSkippedRuleService>, IDBSkippedRuleRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private T Call<T>(string name, Func<IDBSkippedRuleService, T> call)
        {
            IDBSkippedRuleService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: {nameof(DBSkippedRuleRepository)} function: {name}"))
            {
                try
                {
                    dbService = ((IDBServiceFactory<IDBSkippedRuleService>) DBServiceFactory).CreateChannel();
                    return call(dbService);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error(name + " threw exception: ", ex);
                    throw;
                }
                finally
                {
                    dbService?.Dispose();
                }
            }
        }

        public long? AddNew(ValSkippedRule param) => Call(nameof(AddNew), service => service.AddNew(param));

        public ValSkippedRule Find(long param) => Call(nameof(Find), service => service.Find(param));

        public long? Update(ValSkippedRule param) => Call(nameof(Update), service => service.Update(param));

        public long? Delete(long param) => Call(nameof(Delete), service => service.Delete(param));

        public DataSet GetSkippedRules(long profileKey) => Call(nameof(GetSkippedRules), service => service.GetSkippedRules(profileKey));
    }
}
