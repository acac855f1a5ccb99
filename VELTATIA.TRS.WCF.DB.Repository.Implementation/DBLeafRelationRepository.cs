/*
 * Forwards leaf relation operations to a remote IDBLeafRelationService, one client per call. Each
 * method that talks to the service runs the same sequence: open a timer scope, create a channel
 * from DBServiceFactory, forward the arguments, and return the service's answer unchanged. On
 * failure it logs the exception and rethrows it; on every path it disposes the client. Some
 * methods pack their criteria into a string-keyed dictionary, and two methods pick a service call
 * by relation type. The last three public methods add no service calls of their own: they fix a
 * relation type and route through those two type-switching selectors.
 */
using log4net;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;


namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// The generic arguments tie the base repository to the leaf relation factory and service
    /// contracts, so DBServiceFactory.CreateChannel here yields an IDBLeafRelationService.
    /// </summary>
    public class DBLeafRelationRepository : DBBaseRepository<IDBLeafRelationServiceFactory, IDBLeafRelationService>, IDBLeafRelationRepository
    {
        #region [ Private Members ]
        /// <summary>
        /// A single static logger is shared by all instances and named after this class; every
        /// error path below writes to it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region [ IRepository implementation ]
        /// <summary>
        /// Sends the relation entity to the service and returns the service's nullable long result
        /// as is; this layer does not inspect or validate the entity.
        /// </summary>
        public long? AddNew(LmLeafrelation param)
        {
            // The client is declared outside the try block so that finally can reach it, and it
            // starts as null so finally can tell whether CreateChannel ever returned.
            IDBLeafRelationService dbClient = null;
            // The using block encloses the whole try/catch/finally, so the timed region includes
            // channel creation, the remote call, error logging and client disposal.
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLeafRelationRepository function: AddNew"))
            {
                try
                {
                    {
                        // A new channel is created on every call and never stored, so no client
                        // state carries over from one repository call to the next.
                        dbClient = DBServiceFactory.CreateChannel();
                        return dbClient.AddNew(param);
                    }
                }

                catch (Exception ex)
                {
                    // The error is written only when the error level is enabled, and the bare
                    // throw rethrows the original exception with its stack trace, so callers still
                    // see the service failure.
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // The return value is computed before finally runs, so disposing here does not
                    // affect the result. If CreateChannel threw, dbClient is still null and
                    // Dispose is skipped.
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards the relation key to the service's Delete and passes its nullable long result
        /// straight back to the caller.
        /// </summary>
        public long? Delete(long param)
        {
            IDBLeafRelationService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLeafRelationRepository function: Delete"))
            {
                try
                {
                    {
                        dbClient = DBServiceFactory.CreateChannel();
                        return dbClient.Delete(param);
                    }
                }



                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Unlike Delete, this method finds relations by three criteria instead of a key. It sends
        /// them to DeleteObject and returns a non-nullable long.
        /// </summary>
        public long DeleteByTypeAndLinkKeyAndSourceLeaf(long type, long linkKey, long sourceLeafKey)
        {
            IDBLeafRelationService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLeafRelationRepository function: DeleteByTypeAndLinkKeyAndSourceLeaf"))
            {
                try
                {
                    {
                        // The criteria are packed under string keys with boxed long values. The
                        // compiler cannot check these key spellings against what DeleteObject
                        // reads, so renaming a key changes the request without a build error.
                        Dictionary<string, object> dic = new Dictionary<string, object>()
                        {
                            { "Type", type },
                            { "LinkKey", linkKey },
                            { "SourceLeafKey", sourceLeafKey }

                        };

                        dbClient = DBServiceFactory.CreateChannel();
                        // The channel is opened only after the dictionary is built, so nothing is
                        // created on the service side until the request is ready.
                        return dbClient.DeleteObject(dic);
                    }
                }

                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteByTypeAndLinkKeyAndSourceLeaf threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns whatever entity the service's Find produces for the key; this method has no
        /// separate handling for a key that matches nothing.
        /// </summary>
        public LmLeafrelation Find(long param)
        {
            IDBLeafRelationService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLeafRelationRepository function: Find"))
            {
                try
                {
                    {
                        dbClient = DBServiceFactory.CreateChannel();
                        return dbClient.Find(param);
                    }
                }

                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends the modified entity to the service's Update and returns its nullable long result;
        /// it follows the same open, call, dispose steps as AddNew.
        /// </summary>
        public long? Update(LmLeafrelation param)
        {
            IDBLeafRelationService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLeafRelationRepository function: Update"))
            {
                try
                {
                    {

                        dbClient = DBServiceFactory.CreateChannel();
                        return dbClient.Update(param);
                    }
                }


                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }
        #endregion

        #region [ IDBLeafRelationRepository implementation ]

        /// <summary>
        /// Maps the two-criteria lookup onto the service's Query2DataSet, passing type then linkKey
        /// in that order.
        /// </summary>
        public DataSet GetTargetLeafNodeKeyByTypeAndLink(long type, long linkKey)
        {
            IDBLeafRelationService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLeafRelationRepository function: GetTargetLeafNodeKeyByTypeAndLink"))
            {
                try
                {
                    dbClient = DBServiceFactory.CreateChannel();
                    // The DataSet is returned straight from the service and is not copied or
                    // filtered here.
                    return dbClient.Query2DataSet(type, linkKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetTargetLeafNodeKeyByTypeAndLink threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Adds the source leaf key as a third criterion and routes to Query3DataSet. The argument
        /// order must stay type, linkKey, sourceLeafKey, because all three are longs and the
        /// compiler cannot catch a swap.
        /// </summary>
        public DataSet GetTargetLeafNodeKeyByTypeAndLinkAndSourceLeaf(long type, long linkKey, long sourceLeafKey)
        {
            IDBLeafRelationService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLeafRelationRepository function: GetTargetLeafNodeKeyByTypeAndLinkAndSourceLeaf"))
            {
                try
                {
                    dbClient = DBServiceFactory.CreateChannel();
                    return dbClient.Query3DataSet(type, linkKey, sourceLeafKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetTargetLeafNodeKeyByTypeAndLinkAndSourceLeaf threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards to the service method of the same name, with the product name ahead of the two
        /// numeric criteria.
        /// </summary>
        public DataSet GetTargetLeafsbyProductTypeandLink(string productName, long type, long linkKey)
        {
            IDBLeafRelationService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLeafRelationRepository function: GetTargetLeafsbyProductTypeandLink"))
            {
                try
                {
                    dbClient = DBServiceFactory.CreateChannel();
                    return dbClient.GetTargetLeafsbyProductTypeandLink(productName, type, linkKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetTargetLeafsbyProductTypeandLink threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Same criteria as GetTargetLeafNodeKeyByTypeAndLinkAndSourceLeaf plus a product name,
        /// sent to the service method of the same name instead of Query3DataSet.
        /// </summary>
        public DataSet GetTargetLeafNodeKey(string productName,long type, long linkKey, long sourceLeafKey)
        {
            IDBLeafRelationService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLeafRelationRepository function: GetTargetLeafNodeKey"))
            {
                try
                {
                    dbClient = DBServiceFactory.CreateChannel();
                    return dbClient.GetTargetLeafNodeKey(productName, type, linkKey, sourceLeafKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetTargetLeafNodeKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Passes leafKey as the fourth argument of Query4DataSet, after the product name, type and
        /// linkKey.
        /// </summary>
        public DataSet SelectSingleRelation(string productName, long type, long linkKey, long leafKey)
        {
            IDBLeafRelationService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLeafRelationRepository function: SelectSingleRelation"))
            {
                try
                {
                    dbClient = DBServiceFactory.CreateChannel();
                    return dbClient.Query4DataSet(productName, type, linkKey, leafKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("SelectSingleRelation threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the int produced by Query3Int32 for the product, type and link criteria; unlike
        /// the lookups above, it returns a count rather than a DataSet.
        /// </summary>
        public int GetRelationCount(string productName, long type, long linkKey)
        {
            IDBLeafRelationService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLeafRelationRepository function: GetRelationCount"))
            {
                try
                {
                    dbClient = DBServiceFactory.CreateChannel();
                    return dbClient.Query3Int32(productName, type, linkKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetRelationCount threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the keys as IEnumerable&lt;long&gt; built over the collection returned by
        /// Query3ArrayList.
        /// </summary>
        public IEnumerable<long> GetSourceLeafKeysWithLinksAndBookmarks(string productName, long targetLeafKey, string groupName)
        {
            IDBLeafRelationService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLeafRelationRepository function: GetSourceLeafKeysWithLinksAndBookmarks"))
            {
                try
                {
                    dbClient = DBServiceFactory.CreateChannel();
                    // Cast<long> is lazy, so each element is unboxed only when the caller
                    // enumerates, after this method has returned and the client is disposed. An
                    // element that is not a boxed long throws InvalidCastException at that point,
                    // outside this try block, so it is not logged here.
                    return dbClient.Query3ArrayList(productName, targetLeafKey, groupName).Cast<long>();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetSourceLeafKeysWithLinksAndBookmarks threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        #endregion

        #region [ ILeafRelationDBAccess implementation ]
        
        /// <summary>
        /// Picks one of two service queries by relation type. Only RelationType.VirtualLink goes to
        /// Query1DataSet; every other value, including ones outside the enum, falls to the
        /// service's Query.
        /// </summary>
        public DataSet SelectALLTargetLeafNodeKeyBySrcDocument(long type, long sourceDocKey)
        {
            IDBLeafRelationService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafRelationRepository function: SelectALLTargetLeafNodeKeyBySrcDocument"))
            {
                try
                {
                    dbClient = DBServiceFactory.CreateChannel();

                    // virtual link type = 1
                    if (type == (long)RelationType.VirtualLink)
                    {
                        // Query1DataSet receives only sourceDocKey; type chooses the query but is
                        // not sent to the service.
                        return dbClient.Query1DataSet(sourceDocKey);
                    }
                    else
                        return dbClient.Query(sourceDocKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("SelectALLTargetLeafNodeKeyBySrcDocument threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Same type switch as SelectALLTargetLeafNodeKeyBySrcDocument, with a source leaf key
        /// added. For example, a call with type VirtualLink, document 10 and leaf 20 ends in
        /// dbClient.GetVirtualLinkLeafs(10, 20); any other type ends in
        /// dbClient.GetBookmarkLeafs(10, 20).
        /// </summary>
        public DataSet SelectALLTargetLeafNodeKey(long type, long sourceDocKey, long sourceLeafKey)
        {
            IDBLeafRelationService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBLeafRelationRepository function: SelectALLTargetLeafNodeKey"))
            {
                try
                {
                    dbClient = DBServiceFactory.CreateChannel();

                    if (type == (long)RelationType.VirtualLink)
                    {
                        return dbClient.GetVirtualLinkLeafs(sourceDocKey, sourceLeafKey);
                    }
                    else
                        return dbClient.GetBookmarkLeafs(sourceDocKey, sourceLeafKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("SelectALLTargetLeafNodeKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Fixes the type to Bookmark, so the call goes through the else branch of
        /// SelectALLTargetLeafNodeKeyBySrcDocument and reaches the service's Query. Timing and
        /// error logging happen in that method.
        /// </summary>
        public DataSet Query(long sourceDocKey)
        {
            return SelectALLTargetLeafNodeKeyBySrcDocument((long)RelationType.Bookmark, sourceDocKey);
        }

        /// <summary>
        /// Fixes the type to VirtualLink, so SelectALLTargetLeafNodeKey calls the service's
        /// GetVirtualLinkLeafs with the same two keys.
        /// </summary>
        public DataSet GetVirtualLinkLeafs(long sourceDocKey, long sourceLeafKey)
        {
            return SelectALLTargetLeafNodeKey((long)RelationType.VirtualLink, sourceDocKey, sourceLeafKey);
        }

        /// <summary>
        /// Fixes the type to Bookmark, so SelectALLTargetLeafNodeKey takes its else branch and
        /// calls the service's GetBookmarkLeafs.
        /// </summary>
        public DataSet GetBookmarkLeafs(long sourceDocKey, long sourceLeafKey)
        {
            return SelectALLTargetLeafNodeKey((long)RelationType.Bookmark, sourceDocKey, sourceLeafKey);
        }

        #endregion
    }
}
