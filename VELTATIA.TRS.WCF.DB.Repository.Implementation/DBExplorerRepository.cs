/*
 * Gives callers a repository over the explorer database service. Each public method opens a fresh
 * service channel from the factory inherited from DBBaseRepository, forwards its arguments to one
 * channel operation and returns that result unchanged. Every call runs inside a DatabaseRunTimer
 * scope labelled with the class and method name. It logs any exception at error level before
 * rethrowing it and disposes the channel in a finally block. No state is shared between calls
 * except the static logger and the inherited factory, so the methods can be called in any order
 * and no channel outlives a single call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using Tortoise = VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBExplorerRepository : DBBaseRepository<IDBExplorerServiceFactory, IDBExplorerService>,
        IDBExplorerRepository
    {
        /// <summary>
        /// One logger per class, named after DBExplorerRepository through reflection on the static
        /// initializer's declaring type; every method checks IsErrorEnabled on it before writing.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region IRepository<IpubExplorer> Members

        /// <summary>
        /// Forwards param to the channel's AddNew and passes back its nullable long as is; a null
        /// param is not checked here and goes straight to the service.
        /// </summary>
        public long? AddNew(IpubExplorer param)
        {
            // Declared outside the try so the finally block can see it; it stays null if
            // CreateChannel throws.
            IDBExplorerService channel = null;
            // The using scope encloses the try, catch and finally, so the timer covers channel
            // creation, the service call, error logging and channel disposal, and closes only
            // after the channel is disposed.
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBExplorerRepository function: AddNew"))
            {
                try
                {
                    // A new channel is created on every call and never stored, so no channel is
                    // reused across calls.
                    channel = DBServiceFactory.CreateChannel();
                    return channel.AddNew(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
                    // A bare throw keeps the original stack trace, so callers still get the
                    // service's exception and the log entry is only a side record.
                    throw;
                }
                finally
                {
                    // The null check covers a failed CreateChannel; without it the finally would
                    // throw a NullReferenceException that replaces the original exception.
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        /// <summary>
        /// Same pattern as AddNew: the key goes to the channel's Delete and its nullable long
        /// result returns unchanged.
        /// </summary>
        public long? Delete(long param)
        {
            IDBExplorerService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBExplorerRepository function: Delete"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Delete(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        /// <summary>
        /// The whole param object goes to the channel's Update; the nullable long it returns is not
        /// inspected here.
        /// </summary>
        public long? Update(IpubExplorer param)
        {
            IDBExplorerService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBExplorerRepository function: Update"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Update(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns whatever the channel's Find yields for the key, including null, with no mapping
        /// or checks here.
        /// </summary>
        public IpubExplorer Find(long param)
        {
            IDBExplorerService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBExplorerRepository function: Find"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Find(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards to Query1DataSet rather than a method of the same name, so searching the
        /// service contract for GetPubExplorersbyType will not find the target.
        /// </summary>
        public DataSet GetPubExplorersbyType(long type)
        {
            IDBExplorerService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBExplorerRepository function: GetPubExplorersbyType"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Query1DataSet(type);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetPubExplorersbyType threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps to Query2DataSet with type and parentObjectKey in that order; swapping the
        /// arguments would still compile, since both are long.
        /// </summary>
        public DataSet GetPubExplorersbyTypeandParentKey(long type, long parentObjectKey)
        {
            IDBExplorerService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBExplorerRepository function: GetPubExplorersbyTypeandParentKey"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Query2DataSet(type, parentObjectKey);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetPubExplorersbyTypeandParentKey threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        #endregion

        /// <summary>
        /// The names sequence goes to the service as given, with no null or empty check here.
        /// </summary>
        public DataSet GetPubExplorersbyNames(IEnumerable<string> names)
        {
            IDBExplorerService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBExplorerRepository function: GetPubExplorersbyNames"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.GetPubExplorersbyNames(names);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetPubExplorersbyNames threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        /// <summary>
        /// Both type and name pass through unchanged to the channel method of the same name.
        /// </summary>
        public DataSet GetPubExplorersbyTypeandName(long type, string name)
        {
            IDBExplorerService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBExplorerRepository function: GetPubExplorersbyTypeandName"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.GetPubExplorersbyTypeandName(type, name);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetPubExplorersbyTypeandName threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes no arguments and returns the channel's full DataSet unchanged.
        /// </summary>
        public DataSet RetrieveAll()
        {
            IDBExplorerService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBExplorerRepository function: RetrieveAll"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.RetrieveAll();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("RetrieveAll threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        #region IDBExplorerService Members

        /// <summary>
        /// Both flags pass through untouched; their meaning is settled by the service, not here.
        /// </summary>
        public DataSet GetPublicationTree(bool bAllTree, bool bAllPubColumn)
        {
            IDBExplorerService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBExplorerRepository function: GetPublicationTree"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.GetPublicationTree(bAllTree, bAllPubColumn);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetPublicationTree threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }

        /// <summary>
        /// Same as GetPublicationTree with a publicationId added, which goes first in the call to
        /// the channel.
        /// </summary>
        public DataSet GetPublicationTreeByPublicationId(long publicationId, bool bAllTree, bool bAllPubColumn)
        {
            IDBExplorerService channel = null;
            using (Tortoise.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBExplorerRepository function: GetPublicationTreeByPublicationId"))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.GetPublicationTreeByPublicationId(publicationId, bAllTree, bAllPubColumn);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetPublicationTreeByPublicationId threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }
 
        #endregion
    }
}
