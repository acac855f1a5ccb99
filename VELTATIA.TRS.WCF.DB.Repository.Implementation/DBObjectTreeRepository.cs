/*
 * Forwards object-tree operations to a database service channel, one remote call per public
 * method. Every method opens a database run timer, creates a fresh channel from the inherited
 * DBServiceFactory, forwards its arguments to one service operation and returns that result
 * unchanged. The methods share only the static logger and the inherited factory. Each method owns
 * its channel and disposes it in a finally block, so a channel never outlives one call. Failures
 * are logged at error level and rethrown untouched, leaving handling to callers.
 * DeleteObjectsbyKeys packs its two keys into a named dictionary, and GetObjectsbyKeys casts the
 * service's list to longs; the other methods pass their arguments straight through.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Logging.Timer;
using System.Linq;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// DBObjectTreeRepository class inherited from DBBaseRepository class
    /// </summary>
    public class DBObjectTreeRepository : DBBaseRepository<IDBObjectTreeServiceFactory, IDBObjectTreeService>,
        IDBObjectTreeRepository
    {
        /// <summary>
        /// Writes log for the process executed in application
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// AddNew
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public long? AddNew(VelvovoObjecttree param)
        {
            // The channel variable starts as null outside the try so the finally block can tell
            // whether CreateChannel succeeded; if CreateChannel itself throws, there is nothing to
            // dispose and the null check skips it.
            IDBObjectTreeService dbService = null;

            // The timer scope wraps the whole try/finally, so the measured time covers channel
            // creation, the service call and the channel's disposal, because the finally block
            // runs before the using block ends.
            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBObjectTreeRepository function: AddNew"))
            {
                try
                {
                    // A new channel is created on each call and is never cached or shared with the
                    // other methods.
                    dbService = DBServiceFactory.CreateChannel();
                    // The nullable result is returned exactly as the service's AddNew gives it;
                    // this layer does not check it for null.
                    return dbService.AddNew(param);
                }
                catch (Exception exp)
                {
                    // The exception is logged with this method's label only when error logging is
                    // on; the bare throw then rethrows the same exception with its original stack
                    // trace, so callers still see the service's failure.
                    if (Log.IsErrorEnabled) Log.Error(@"AddNew threw exception: ", exp);
                    throw;
                }
                finally
                {
                    // On success this runs after the return value has been computed, so the result
                    // is already held when the channel closes; on failure it runs before the
                    // exception leaves the method.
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
            // Same channel-per-call pattern as AddNew: the key goes straight to the service's
            // Delete and its nullable result comes back unchanged.
            IDBObjectTreeService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBObjectTreeRepository function: Delete"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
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
        /// DeleteDataObject
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public long? DeleteDataObject(VelvovoObjecttree param)
        {
            IDBObjectTreeService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBObjectTreeRepository function: DeleteDataObject"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Unlike Delete, which sends only a key, this sends the whole object to the
                    // service's DeleteDataObject.
                    return dbService.DeleteDataObject(param);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"DeleteDataObject threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// DeleteObjectsbyKeys
        /// </summary>
        /// <param name="parentKey"></param>
        /// <param name="childKey"></param>
        /// <returns></returns>
        public long DeleteObjectsbyKeys(long parentKey, long childKey)
        {
            IDBObjectTreeService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBObjectTreeRepository function: DeleteObjectsbyKeys"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The keys travel as a name-to-value dictionary, so the names PARENTKEY and
                    // CHILDKEY must match what the service's DeleteObject reads; renaming either
                    // here would still compile. Example: parentKey 10 and childKey 20 give
                    // {PARENTKEY: 10, CHILDKEY: 20}.
                    IDictionary<string, object> param = new Dictionary<string, object>
                    {
                        {@"PARENTKEY", parentKey},
                        {@"CHILDKEY", childKey}
                    };
                    // The result is a plain long, unlike the nullable results of Delete and
                    // DeleteDataObject.
                    return dbService.DeleteObject(param);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"DeleteObjectsbyKeys threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Find
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public VelvovoObjecttree Find(long param)
        {
            IDBObjectTreeService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBObjectTreeRepository function: Find"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The object for the key is returned as the service gives it; what a missing
                    // key produces is decided by the service, not here.
                    return dbService.Find(param);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"Find threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// GetChildrenbyParent
        /// </summary>
        /// <param name="parentKey"></param>
        /// <returns></returns>
        public IEnumerable<long> GetChildrenbyParent(long parentKey)
        {
            IDBObjectTreeService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBObjectTreeRepository function: GetChildrenbyParent"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The key sequence comes straight from the service, and this method neither
                    // enumerates nor buffers it before returning.
                    return dbService.GetChildrenbyParent(parentKey);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetChildrenbyParent threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// GetObjectKeysbyChild
        /// </summary>
        /// <param name="childKey"></param>
        /// <returns></returns>
        public IEnumerable<long> GetObjectKeysbyChild(long childKey)
        {
            IDBObjectTreeService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBObjectTreeRepository function: GetObjectKeysbyChild"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Takes a child key and returns the related keys as a sequence;
                    // GetObjectsbyChild takes the same key but returns a DataSet.
                    return dbService.GetObjectKeysbyChild(childKey);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetObjectKeysbyChild threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// GetObjectKeysbyParent
        /// </summary>
        /// <param name="parentKey"></param>
        /// <returns></returns>
        public IEnumerable<long> GetObjectKeysbyParent(long parentKey)
        {
            IDBObjectTreeService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBObjectTreeRepository function: GetObjectKeysbyParent"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Parent-side counterpart of GetObjectKeysbyChild, forwarding the parent key
                    // unchanged.
                    return dbService.GetObjectKeysbyParent(parentKey);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetObjectKeysbyParent threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// GetObjectsbyChild
        /// </summary>
        /// <param name="childKey"></param>
        /// <returns></returns>
        public DataSet GetObjectsbyChild(long childKey)
        {
            IDBObjectTreeService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBObjectTreeRepository function: GetObjectsbyChild"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Returns a DataSet rather than bare keys for the same child key that
                    // GetObjectKeysbyChild takes.
                    return dbService.GetObjectsbyChild(childKey);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetObjectsbyChild threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// GetObjectsbyKeys
        /// </summary>
        /// <param name="parentKey"></param>
        /// <param name="childKey"></param>
        /// <returns></returns>
        public IEnumerable<long> GetObjectsbyKeys(long parentKey, long childKey)
        {
            IDBObjectTreeService dbService = null;
            
            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBObjectTreeRepository function: GetObjectsbyKeys"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Cast is lazy: each element is converted to long only when the caller
                    // enumerates the result, after this method has returned and the channel is
                    // disposed, so a failed cast is raised outside this try and is not logged
                    // here.
                    return dbService.Query2ArrayList(parentKey, childKey).Cast<long>();
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetObjectsbyKeys threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// GetObjectsbyParent
        /// </summary>
        /// <param name="parentKey"></param>
        /// <returns></returns>
        public DataSet GetObjectsbyParent(long parentKey)
        {
            IDBObjectTreeService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBObjectTreeRepository function: GetObjectsbyParent"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Parent-side counterpart of GetObjectsbyChild, returning the service's
                    // DataSet unchanged.
                    return dbService.GetObjectsbyParent(parentKey);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetObjectsbyParent threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// GetParentbyChild
        /// </summary>
        /// <param name="childKey"></param>
        /// <returns></returns>
        public IEnumerable<long> GetParentbyChild(long childKey)
        {
            IDBObjectTreeService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBObjectTreeRepository function: GetParentbyChild"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The result is a sequence, so the signature allows a child key to yield zero,
                    // one or several parent keys.
                    return dbService.GetParentbyChild(childKey);
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetParentbyChild threw exception: ", exp);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// RetrieveAll
        /// </summary>
        /// <returns></returns>
        public DataSet RetrieveAll()
        {
            IDBObjectTreeService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBObjectTreeRepository function: RetrieveAll"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Takes no filter; whatever the service's RetrieveAll returns is passed back
                    // as a single DataSet.
                    return dbService.RetrieveAll();
                }
                catch (Exception exp)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"RetrieveAll threw exception: ", exp);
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
        public long? Update(VelvovoObjecttree param)
        {
            IDBObjectTreeService dbService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, @"Class: DBObjectTreeRepository function: Update"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // Sends the whole object, as AddNew does, and returns the service's nullable
                    // result unchanged.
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
