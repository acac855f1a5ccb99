using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// The validation profiles through IDBProfileService, one channel per call.
    /// </summary>
    public class DBProfileRepository : DBBaseRepository<IDBProfileServiceFactory, IDBProfileService>, IDBProfileRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private T Call<T>(string name, Func<IDBProfileService, T> call)
        {
            IDBProfileService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: {nameof(DBProfileRepository)} function: {name}"))
            {
                try
                {
                    dbService = ((IDBServiceFactory<IDBProfileService>) DBServiceFactory).CreateChannel();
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

        public long? AddNew(ValProfile param) => Call(nameof(AddNew), service => service.AddNew(param));

        public ValProfile Find(long param) => Call(nameof(Find), service => service.Find(param));

        public long? Update(ValProfile param) => Call(nameof(Update), service => service.Update(param));

        public long? Delete(long param) => Call(nameof(Delete), service => service.Delete(param));

        public DataSet GetProfileByRegion(string region) => Call(nameof(GetProfileByRegion), service => service.GetProfileByRegion(region));

        public DataSet GetProfileByRegionAndVersion(string region, string version) =>
            Call(nameof(GetProfileByRegionAndVersion), service => service.GetProfileByRegionAndVersion(region, version));
    }
}
