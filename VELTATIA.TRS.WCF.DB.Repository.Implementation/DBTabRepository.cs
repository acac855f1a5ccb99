using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using VELTATIA.TRS.Common.Logging;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBTabRepository
        : DBBaseRepository<IDBTabServiceFactory, IDBTabService>, IDBTabRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(IpubTab param)
        {
            IDBTabService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBTabRepository function: AddNew"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }

        public long? Delete(long param)
        {
            IDBTabService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBTabRepository function: Delete"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }

        public DataSet GetDataSet(long userId)
        {
            return new DataSet();
        }

        public long? Update(IpubTab param)
        {
            IDBTabService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBTabRepository function: Update"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }
    }
}
