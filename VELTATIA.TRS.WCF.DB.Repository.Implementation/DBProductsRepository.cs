/*
 * Forwards product operations to a database service channel, one remote call per public method.
 * Every method opens a database run timer, creates a fresh channel from the inherited
 * DBServiceFactory, calls one service operation with its arguments and returns the result
 * unchanged. The channel is disposed in a finally block, so it never outlives the call. Errors are
 * logged at error level and rethrown unchanged. There are two writes by whole object (AddNew,
 * Update), a delete by key and two DataSet reads.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// DBProductsRepository class inherited from DBBaseRepository class
    /// </summary>
    public class DBProductsRepository : DBBaseRepository<IDBProductsServiceFactory, IDBProductsService>,
        IDBProductsRepository
    {
        /// <summary>
        /// Writes log for the process executed in application
        /// </summary>
        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// AddNew
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public long? AddNew(VelvovoProduct param)
        {
            // Null until CreateChannel succeeds, so the finally block skips disposal when channel
            // creation itself fails.
            IDBProductsService dbService = null;

            // The timer measures channel creation, the service call and disposal together, since
            // disposal happens inside this scope.
            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBProductsRepository function: AddNew"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The nullable result of the service's AddNew comes back unchanged.
                    return dbService.AddNew(param);
                }
                catch (Exception exp)
                {
                    // Logged only when error logging is on; the bare throw preserves the original
                    // exception and stack trace.
                    if (Log.IsErrorEnabled) Log.Error(@"AddNew threw exception: ", exp);
                    throw;
                }
                finally
                {
                    // Runs whether the call returned or threw, so every channel created in this
                    // method is disposed.
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public long? Delete(long param)
        {
            IDBProductsService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBProductsRepository function: Delete"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Passes the product key straight to the service's Delete and returns its
                    // nullable result.
                    return dbService.Delete(param);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"Delete threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// GetProductByProductKey
        /// </summary>
        /// <param name="productKey"></param>
        /// <returns></returns>
        public DataSet GetProductByProductKey(long productKey)
        {
            IDBProductsService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBProductsRepository function: GetProductByProductKey"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The product key goes to the service's one-argument query, which returns the
                    // result as a DataSet.
                    return dbService.Query1DataSet(productKey);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetProductByProductKey threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// GetProducts
        /// </summary>
        /// <returns></returns>
        public DataSet GetProducts()
        {
            IDBProductsService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBProductsRepository function: GetProducts"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Takes no filter and returns the service's full DataSet of products.
                    return dbService.GetProducts();
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetProducts threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public long? Update(VelvovoProduct param)
        {
            IDBProductsService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBProductsRepository function: Update"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Sends the whole product object, as AddNew does, and returns the service's
                    // nullable result unchanged.
                    return dbService.Update(param);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"Update threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }
    }
}
