using log4net;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using VELTATIA.TRS.Common.Logging;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBTableEntryNodesRepository
        : DBBaseRepository<IDBTableEntryNodesServiceFactory, IDBTableEntryNodesService>, IDBTableEntryNodesRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(IpubTableentrynode param)
        {
            IDBTableEntryNodesService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBTableEntryNodesRepository function: AddNew"))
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
            IDBTableEntryNodesService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBTableEntryNodesRepository function: Delete"))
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

        public DataSet GetTableEntryNodes()
        {
            IDBTableEntryNodesService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBTableEntryNodesRepository function: GetTableEntryNodes"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.GetTableEntryNodes();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"GetTableEntryNodes threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }

        public DataSet GetTableEntryNodesByTableNode(long tableNode)
        {
            IDBTableEntryNodesService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBTableEntryNodesRepository function: GetTableEntryNodesByTableNode"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.Query1DataSet(tableNode);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"GetTableEntryNodesByTableNode threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }

        public long? Update(IpubTableentrynode param)
        {
            IDBTableEntryNodesService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBTableEntryNodesRepository function: Update"))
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
