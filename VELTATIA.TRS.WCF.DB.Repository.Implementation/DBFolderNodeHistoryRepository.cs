/*
 * Reads and appends folder node history through IDBFolderNodeHistoryService channels obtained from
 * the base-class factory on every call. AddNew and GetHistory each run inside a database run timer
 * and forward one request. Each logs and rethrows any exception and disposes the channel in
 * finally. Find, Update and Delete are declared but throw NotSupportedException at once, without
 * starting a timer or opening a channel.
 */
#region Usings


using System;
using System.Data;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Core.Interface;

using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Core;


#endregion




namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBFolderNodeHistoryRepository : DBBaseRepository<IDBFolderNodeHistoryServiceFactory, IDBFolderNodeHistoryService>, IDBFolderNodeHistoryRepository
    {
        #region Fields

        /// <summary>
        /// GetCurrentMethod().DeclaringType here yields DBFolderNodeHistoryRepository, which names
        /// the logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion


        public long? AddNew(EctdFoldernodehistory param)
        {
            // The channel starts as null so finally can skip disposal when CreateChannel itself
            // throws.
            IDBFolderNodeHistoryService dBFolderNodeHistoryService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeHistoryRepository function: AddNew")) {


                try {
                    dBFolderNodeHistoryService = DBServiceFactory.CreateChannel();
                    return dBFolderNodeHistoryService.AddNew(param);


                }
                catch (Exception ex) {
                    Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFolderNodeHistoryService as IDisposable)?.Dispose();
                   
                }
            }
        }
        public EctdFoldernodehistory Find(long param)
        {
            // Callers get NotSupportedException immediately. History rows can only be added or
            // queried through this class.
            throw new NotSupportedException();
            
        }
        public long? Update(EctdFoldernodehistory param)
        {
            throw new NotSupportedException();
            
        }
        public long? Delete(long param)
        {
            throw new NotSupportedException();
            
        }

        /// <summary>
        /// param is typed object and passed unchanged to Query1DataSet. Whatever type the caller
        /// supplies reaches the service as is, with no conversion here.
        /// </summary>
        public DataSet GetHistory(object param)
        {
            IDBFolderNodeHistoryService dBFolderNodeHistoryService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeHistoryRepository function: GetHistory")) {


                try {
                    dBFolderNodeHistoryService = DBServiceFactory.CreateChannel();
                    return dBFolderNodeHistoryService.Query1DataSet(param);


                }
                catch (Exception ex) {
                    Log.Error("GetHistory threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFolderNodeHistoryService as IDisposable)?.Dispose();
                   
                }
            }
        }
    }
}
