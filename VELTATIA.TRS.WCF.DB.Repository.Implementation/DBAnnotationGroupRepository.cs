/*
 * Passes annotation-group operations to a database service through a channel created for each
 * call. AddNew, Find and GetAnnotationGroupKey each create a channel from DBServiceFactory and
 * forward their argument unchanged. Each returns the service result as is, logs and rethrows any
 * exception, and disposes the channel in finally. AddNew and Find run inside a database-run timer.
 * GetAnnotationGroupKey does not, so it is logged only when it fails.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System.Reflection;
using System.Data;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBAnnotationGroupRepository : DBBaseRepository<IDBAnnotationGroupServiceFactory, IDBAnnotationGroupService>, IDBAnnotationGroupRepository
    {
        /// <summary>
        /// Logger tied to the declaring type and shared by all instances; it receives the timer and
        /// the error entries.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        public long? AddNew(LmAnnotationgroup param)
        {
            // Null until CreateChannel returns, so the finally check skips disposal when channel
            // creation itself failed.
            IDBAnnotationGroupService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationGroupRepository function: AddNew"))
            {
                try
                {

                    dbService = DBServiceFactory.CreateChannel();
                    // The nullable id comes straight from the service, so a null result reaches
                    // the caller unchanged.
                    return dbService.AddNew(param);

                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", e);
                    // Rethrowing with a bare throw keeps the original stack trace after the error
                    // is logged.
                    throw;
                }
                finally
                {
                    // Runs whether the call returned or threw, so no channel outlives a single
                    // operation.
                    if (dbService != null)
                        ((IDisposable)dbService).Dispose();
                }
                
            }
        }

        public LmAnnotationgroup Find(long param)
        {
            IDBAnnotationGroupService dbService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationGroupRepository function: Find"))
            {
                try
                {

                    dbService = DBServiceFactory.CreateChannel();
                    // Whatever the service returns for the id, including null, is passed back
                    // without a check.
                    return dbService.Find(param);

                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null)
                        ((IDisposable)dbService).Dispose();
                }
                
            }
        }

        public long? Update(LmAnnotationgroup param)
        {
            throw new NotImplementedException();
        }

        public long? Delete(long param)
        {
            throw new NotImplementedException();
        }

        public DataSet GetAnnotationGroupKey(string groupName)
        {
            IDBAnnotationGroupService dbService = null;
            // Unlike AddNew and Find, this try block is not wrapped in a database-run timer, so
            // only failures are recorded here.
            try
            {
                
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.GetAnnotationGroupKey(groupName);

            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetAnnotationGroupKey threw exception: ", e);
                throw;
            }
            finally
            {
                // Dispose is called without a cast, so the service interface itself must expose
                // Dispose for this to compile.
                if (dbService != null)
                    dbService.Dispose();
            }
        }
    }
}
