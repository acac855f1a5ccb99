/*
 * Adds and deletes LmAnnotationrelationship records by forwarding each call to a service channel
 * that is created per call from the inherited DBServiceFactory. Each method opens a timer scope,
 * creates the channel, makes one service call and returns that result unchanged. The channel is
 * disposed in finally, whether the call succeeds or throws. A failure is logged at error level
 * when that level is enabled, then rethrown with its original stack, so callers see the exception
 * rather than a null result. Between calls the class keeps no state except its static logger.
 */
#region

using System;
using System.Data.SqlClient;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

#endregion

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBAnnotationRelationshipRepository : DBBaseRepository<IDBAnnotationRelationshipServiceFactory, IDBAnnotationRelationshipService>,
                                                      IDBAnnotationRelationshipRepository
    {
        #region FIELDS

        /// <summary>
        /// Built in a static initializer, where GetCurrentMethod().DeclaringType is this
        /// repository, so each class gets its own logger named after its type.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region METHODS

        public long? AddNew(LmAnnotationrelationship param)
        {
            IDBAnnotationRelationshipService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRelationshipRepository function: AddNew"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();

                    return dbContext.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // If CreateChannel itself throws, dbContext is still null and nothing is
                    // disposed, which is why dbContext is declared and nulled before the try.
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        public long? DeleteDbObject(LmAnnotationrelationship param)
        {
            IDBAnnotationRelationshipService dbContext = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAnnotationRelationshipRepository function: DeleteDbObject"))
            {
                try
                {
                    dbContext = DBServiceFactory.CreateChannel();

                    return dbContext.DeleteDbObject(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DeleteDbObject threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbContext != null)
                    {
                        dbContext.Dispose();
                    }
                }
            }
        }

        #endregion
    }
}
