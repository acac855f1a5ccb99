/*
 * Repository for bookmark relationships, built on the same per-call steps. Each method opens a
 * timing scope, creates a channel through the inherited DBServiceFactory, makes one call, logs and
 * rethrows any failure, and disposes the channel in finally. Unlike the attribute repository, it
 * deletes by passing the whole relationship object rather than a key, and it has an existence
 * check that returns bool.
 */
using System;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Logging;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBBookmarkRelationshipRepository : DBBaseRepository<IDBBookmarkRelationshipServiceFactory, IDBBookmarkRelationshipService>, IDBBookmarkRelationshipRepository
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(LmBookmarkrelationship param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRelationshipRepository function: AddNew"))
            {
                IDBBookmarkRelationshipService dbService = null;

                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbService != null)
                        dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Hands the whole relationship object to DeleteDbObject, so the service, not this method,
        /// decides which fields identify the row; the long? result is returned unchanged.
        /// </summary>
        public long? DeleteDbObject(LmBookmarkrelationship param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRelationshipRepository function: DeleteDbObject"))
            {
                IDBBookmarkRelationshipService dbService = null;

                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.DeleteDbObject(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DeleteDbObject threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dbService != null)
                        dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Query3Bool receives both keys and the flag in this order; useBookmarkGroupKey is passed
        /// to the service, which decides how bookmarkGroupKey is used, and the bool comes back
        /// untouched.
        /// </summary>
        public bool IsExistBookmarkRelationShip(long bookmarkKey, long bookmarkGroupKey, bool useBookmarkGroupKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBBookmarkRelationshipRepository function: IsExistBookmarkRelationShip"))
            {
                IDBBookmarkRelationshipService dbService = null;

                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Query3Bool(bookmarkKey, bookmarkGroupKey, useBookmarkGroupKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsExistBookmarkRelationShip threw exception: ", ex);
                    // Because the exception is rethrown, a failed check surfaces as an exception
                    // and never as false, so callers can tell a missing relationship apart from a
                    // failed call.
                    throw;
                }
                finally
                {
                    if (dbService != null)
                        dbService.Dispose();
                }
            }
        }
    }
}
