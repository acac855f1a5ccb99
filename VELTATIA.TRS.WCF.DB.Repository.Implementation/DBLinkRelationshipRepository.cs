using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Repository for link relationships. It uses the same per-call pattern: open a channel, time
    /// the call, log and rethrow on failure, and always dispose the channel.
    /// </summary>
    public class DBLinkRelationshipRepository : DBBaseRepository<IDBLinkRelationshipServiceFactory, IDBLinkRelationshipService>, IDBLinkRelationshipRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(LmLinkrelationship param)
        {
            // Stays null if CreateChannel throws, so the finally block skips disposal in that
            // case.
            IDBLinkRelationshipService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLinkRelationshipRepository function: AddNew"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);

                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
                finally
                {
                    if (client != null) { client.Dispose(); }
                }
            }
        }

        /// <summary>
        /// Deletes by a single key and returns long?. The overload below deletes by hyperlink and
        /// link group key together and returns a plain long.
        /// </summary>
        public long? Delete(long param)
        {
            IDBLinkRelationshipService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLinkRelationshipRepository function: Delete"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Delete(param);                        
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (client != null) { client.Dispose(); }
                }
            }
        }

        /// <summary>
        /// Deletes by two keys through DeleteObject instead of Delete.
        /// </summary>
        public long Delete(long hyperlinkKey, long linkGroupKey)
        {
            IDBLinkRelationshipService client = null;
            // Uses the same timer label as the single-key Delete, so timings of both overloads
            // appear under one name in the log.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLinkRelationshipRepository function: Delete"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    // The key names are passed unchanged to DeleteObject, so renaming
                    // "HYPERLINK_KEY" or "LINKGROUP_KEY" changes what the service receives. The
                    // long values are boxed into the object dictionary.
                    var keys = new Dictionary<string, object> { { "HYPERLINK_KEY", hyperlinkKey }, { "LINKGROUP_KEY", linkGroupKey } };
                    return client.DeleteObject(keys);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (client != null) { client.Dispose(); }
                }
            }
        }

        public LmLinkrelationship Find(long param)
        {
            IDBLinkRelationshipService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLinkRelationshipRepository function: Find"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Find(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (client != null) { client.Dispose(); }
                }
            }
        }

        /// <summary>
        /// Passes the hyperlink key to Query1DataSet and returns that DataSet unchanged. No
        /// counting or filtering happens in this method.
        /// </summary>
        public DataSet GetTotalLinkRelationshipByHyperlink(long hyperlinkKey)
        {
            IDBLinkRelationshipService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLinkRelationshipRepository function: GetTotalLinkRelationshipByHyperlink"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query1DataSet(hyperlinkKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetTotalLinkRelationshipByHyperlink threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (client != null) { client.Dispose(); }
                }
            }
        }

        /// <summary>
        /// Two-key form of the query above. The arguments go to Query2DataSet in this order:
        /// hyperlink key, then link group key.
        /// </summary>
        public DataSet GetTotalLinkRelationshipByHyperlinkAndLinkGroup(long hyperlinkKey,long linkGroupKey)
        {
            IDBLinkRelationshipService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLinkRelationshipRepository function: GetTotalLinkRelationshipByHyperlinkAndLinkGroup"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Query2DataSet(hyperlinkKey, linkGroupKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetTotalLinkRelationshipByHyperlinkAndLinkGroup threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (client != null) { client.Dispose(); }
                }
            }
        }

        public long? Update(LmLinkrelationship param)
        {
            IDBLinkRelationshipService client = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLinkRelationshipRepository function: Update"))
            {
                try
                {
                    client = DBServiceFactory.CreateChannel();
                    return client.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (client != null) { client.Dispose(); }
                }
            }
        }
    }
}
