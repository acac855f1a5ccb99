/*
 * Forwards every node operation (single CRUD calls, queries, reports and bulk updates or inserts)
 * to a database service proxy. Each public method follows the same pattern: it opens a timing
 * scope, creates a fresh channel from the inherited DBServiceFactory, makes one or more calls,
 * logs any exception at error level and rethrows it, then disposes the channel in finally. No
 * channel is shared between methods; only the factory and the static logger persist. The
 * multi-level bulk methods walk a HierarchalHashtable tree recursively, building one IpubNode per
 * entry. The insert variant writes each new key back into the tree so that children are linked to
 * their freshly created parent.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;

#endregion

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Repository for publication nodes; it holds no per-call state, so every public method is
    /// independent and opens and closes its own proxy.
    /// </summary>
    public class DBNodeRepository : DBBaseRepository<IDBNodeServiceFactory, IDBNodeService>, IDBNodeRepository
    {
        /// <summary>
        /// One logger per class, named after the declaring type found by reflection, so the name
        /// stays correct if the class is renamed.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Implementation of IRepository<IpubNode>

        /// <summary>
        /// Adds a new Node to the database
        /// </summary>
        /// <param name="param">instance of IpubNode to be added</param>
        /// <returns>key of the added PubNode</returns>
        public long? AddNew(IpubNode param)
        {
            // The timing scope wraps the whole body, so the measured time includes channel
            // creation, the remote call and the proxy disposal in finally.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeRepository function: AddNew"))
            {
                // Declared outside try so finally can reach it; if CreateChannel throws, it stays
                // null and disposal is skipped.
                IDBNodeService proxy = null;
                try
                {
                    proxy = DBServiceFactory.CreateChannel();
                    // The key is whatever the service returns; this method does not check it or
                    // turn null into a value.
                    return proxy.AddNew(param);
                }
                catch (Exception ex)
                {
                    // The level check avoids building the log entry when error logging is off; the
                    // exception is rethrown either way.
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("AddNew threw exception: ", ex);
                    }
                    // A bare throw keeps the original stack trace, so callers see the service-side
                    // failure rather than a new exception from here.
                    throw;
                }
                finally
                {
                    // Disposal runs on success and on failure alike, so each call releases its
                    // channel before the timer scope closes.
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }

        /// <summary>
        /// Delete a PubNodeL
        /// </summary>
        /// <param name="param">key of the IpubNode</param>
        /// <returns>key of the deleted Node</returns>
        public long? Delete(long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeRepository function: Delete"))
            {
                IDBNodeService proxy = null;
                try
                {
                    proxy = DBServiceFactory.CreateChannel();
                    // The key is passed through unchanged, and the returned key comes straight
                    // from the service.
                    return proxy.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("Delete threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }

        /// <summary>
        /// Find a PubNode
        /// </summary>
        /// <param name="param">Pub Node Key</param>
        /// <returns>an instance of IpubNode</returns>
        public IpubNode Find(long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeRepository function: Find"))
            {
                IDBNodeService proxy = null;
                try
                {
                    proxy = DBServiceFactory.CreateChannel();
                    // The found node, or whatever the service returns for a missing key, goes back
                    // to the caller as is.
                    return proxy.Find(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("Find threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }

        /// <summary>
        /// Update a PubNode
        /// </summary>
        /// <param name="param">an instance of IpubNode to be updated</param>
        /// <returns>the key of the updated PupNode</returns>
        public long? Update(IpubNode param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeRepository function: Update"))
            {
                IDBNodeService proxy = null;
                try
                {
                    proxy = DBServiceFactory.CreateChannel();
                    // Sends the whole node object; which fields the service writes is decided on
                    // the service side.
                    return proxy.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("Update threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }

        #endregion

        #region Implementation of INodeDBAccess

        public DataSet RetrieveAll()
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeRepository function: RetrieveAll"))
            {
                IDBNodeService proxy = null;
                try
                {
                    proxy = DBServiceFactory.CreateChannel();
                    // The DataSet is returned directly from the service call, so no rows are
                    // filtered or reshaped here.
                    return proxy.RetrieveAll();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("RetrieveAll threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }

        #endregion

        public void UpdateNodesVolumes(IDictionary<string, object> nodes)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeRepository function: UpdateNodesVolumes"))
            {
                IDBNodeService proxy = null;
                try
                {
                    proxy = DBServiceFactory.CreateChannel();
                    // The dictionary is forwarded to UpdateObject as given and nothing comes back,
                    // so callers only learn of failure through the rethrown exception.
                    proxy.UpdateObject(nodes);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("UpdateNodesVolumes threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }

        public long ReplaceNodes(IDictionary<long, string> param, string column)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeRepository function: ReplaceNodes"))
            {
                IDBNodeService proxy = null;
                try
                {
                    proxy = DBServiceFactory.CreateChannel();
                    // The key-to-string map and the column name go to the service in that order;
                    // the returned count or key is passed back unchanged.
                    return proxy.ReplaceNodes(param, column);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("ReplaceNodes threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }

        public DataSet Query(long volumeId, string nodeTitle)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeRepository function: Query"))
            {
                IDBNodeService proxy = null;
                try
                {
                    proxy = DBServiceFactory.CreateChannel();
                    // Forwards volume id then node title, in that order, to Query2DataSet.
                    return proxy.Query2DataSet(volumeId, nodeTitle);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("Query threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }

        public DataSet GetAllPublicationNodeInfo(long actionCodePublished, long actionCodeModified, long publicationKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeRepository function: GetAllPublicationNodeInfo"))
            {
                IDBNodeService proxy = null;
                try
                {
                    proxy = DBServiceFactory.CreateChannel();
                    // The three arguments keep their order: published action code, modified action
                    // code, then publication key.
                    return proxy.Query3DataSet(actionCodePublished, actionCodeModified, publicationKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetAllPublicationNodeInfo threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }

        public DataTable GetObjectInforReport(string publication, string volume, string dms, string fileId,
                                              DateTime startDate, DateTime endDate)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeRepository function: GetObjectInforReport"))
            {
                IDBNodeService proxy = null;
                try
                {
                    proxy = DBServiceFactory.CreateChannel();
                    // All six report filters are forwarded as received, including both dates, so
                    // no range check or null handling happens here.
                    return proxy.Query6DataTable(publication, volume, dms, fileId, startDate, endDate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetObjectInforReport threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }


        public long GetDmsRenditionKeyByPubNodeKey(long nodeKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log,
                                                    "Class: DBNodeRepository function: GetDmsRenditionKeyByPubNodeKey"))
            {
                IDBNodeService proxy = null;
                try
                {
                    proxy = DBServiceFactory.CreateChannel();
                    // The service result is cast explicitly to long before returning.
                    return (long) proxy.Query1Long(nodeKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetDmsRenditionKeyByPubNodeKey threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }


        public void BulkUpdateNodesSingleLevel(IEnumerable<IpubNode> nodes)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeRepository function: BulkUpdateNodesSingleLevel"))
            {
                IDBNodeService proxy = null;
                try
                {
                    proxy = DBServiceFactory.CreateChannel();
                    // Sends one Update per node over a single channel; the loop stops at the first
                    // failing node, and the nodes before it have already been sent.
                    foreach (var node in nodes)
                    {
                        proxy.Update(node);
                    }
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("BulkUpdateNodesSingleLevel threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }

        public void BulkUpdateNodesMultiLevels(CollectionBase nodes)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeRepository function: BulkUpdateNodesMultiLevels"))
            {
                IDBNodeService proxy = null;
                try
                {
                    proxy = DBServiceFactory.CreateChannel();

                    // Assigned null first so that the lambda below can call itself; C# will not
                    // let a lambda refer to a local that is not yet definitely assigned.
                    Action<CollectionBase> bulkUpdateNodes = null;

                    bulkUpdateNodes = (nodeList) =>
                    {
                        // Each element is cast to HierarchalHashtable in the foreach, so an
                        // element of any other type throws InvalidCastException.
                        foreach (HierarchalHashtable node in nodeList)
                        {
                            // Most numeric columns go through Convert, so a boxed int or decimal
                            // is accepted; for example, SortOrder boxed as int 2 becomes 2.0.
                            // DBNull becomes null for numbers and "" for strings. NodeKey and
                            // VolumeKey use direct unboxing instead, so they must hold a boxed
                            // long, and NodeKey must not be DBNull.
                            var n = new IpubNode
                            {
                                NodeKey = (long)node["NodeKey"],
                                Type = node["Type"] != DBNull.Value ? Convert.ToInt64(node["Type"]) : (long?)null,
                                NodeNumber = node["NodeNumber"] == DBNull.Value ? "" : node["NodeNumber"].ToString(),
                                NodeTitle = node["NodeTitle"] == DBNull.Value ? "" : node["NodeTitle"].ToString(),
                                ParentNodeKey = node["ParentNodeKey"] != DBNull.Value ? Convert.ToInt64(node["ParentNodeKey"]) : (long?)null,
                                SortOrder = node["SortOrder"] != DBNull.Value ? Convert.ToDouble(node["SortOrder"]) : (double?)null,
                                PublicationKey = node["PublicationKey"] != DBNull.Value ? Convert.ToInt64(node["PublicationKey"]) : (long?)null,
                                VolumeKey = node["VolumeKey"] != DBNull.Value ? (long)node["VolumeKey"] : (long?)null,
                                BookMarkOptions = node["BookmarkOptions"] != DBNull.Value ? Convert.ToInt64(node["BookmarkOptions"]) : (long?)null,
                                IsSplitDocument = node["IsSplitDocument"] != DBNull.Value ? Convert.ToInt64(node["IsSplitDocument"]) : (long?)null,
                                IsStartOfVolume = node["IsStartOfVolume"] != DBNull.Value ? Convert.ToInt64(node["IsStartOfVolume"]) : (long?)null,
                                OmitFromToc = node["OmitFromToc"] != DBNull.Value ? Convert.ToInt64(node["OmitFromToc"]) : (long?)null,
                                SheetColor = node["SheetColor"] != DBNull.Value ? Convert.ToInt64(node["SheetColor"]) : (long?)null,
                                ReferenceObjectKey = node["ReferenceObjectKey"] != DBNull.Value ? Convert.ToInt64(node["ReferenceObjectKey"]) : (long?)null,
                                IsScaleDown = node["IsScaleDown"] != DBNull.Value ? Convert.ToInt64(node["IsScaleDown"]) : (long?)null,
                                ShortTitle = node["ShortTitle"] == DBNull.Value ? "" : node["ShortTitle"].ToString(),
                                OutputMapping = node["OutputMapping"] == DBNull.Value ? "" : node["OutputMapping"].ToString(),
                                Isdeleted = node["Isdeleted"] != DBNull.Value ? Convert.ToInt32(node["Isdeleted"]) : (int?)null,
                                HybridOutputFileKey = node["HybridOutputFileKey"] != DBNull.Value ? Convert.ToInt64(node["HybridOutputFileKey"]) : (long?)null,
                                Metadataentrykey = node["MetadataEntryKey"] != DBNull.Value ? Convert.ToInt64(node["MetadataEntryKey"]) : (long?)null
                                
                            };
                            // The parent is updated before its children, giving a depth-first,
                            // pre-order sequence of Update calls on the same proxy.
                            proxy.Update(n);

                            // Recursion happens only when there are children, and each level
                            // reuses the same lambda and channel.
                            if (node.Children.Count > 0)
                            {
                                bulkUpdateNodes(node.Children);
                            }
                        }
                    };

                    // Starts the walk at the top-level collection; the channel stays open until
                    // the whole tree has been processed.
                    bulkUpdateNodes(nodes);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("BulkUpdateNodesMultiLevels threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts a tree of nodes under parentNodeId and returns the same collection, now carrying
        /// the keys created by the service.
        /// </summary>
        public CollectionBase BulkInsertNodesMultiLevels(long parentNodeId, CollectionBase nodes)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeRepository function: BulkInsertNodesMultiLevels"))
            {
                IDBNodeService proxy = null;
                try
                {
                    proxy = DBServiceFactory.CreateChannel();

                    // Set to null first so the recursive lambda can refer to itself; it takes the
                    // parent key to assign and the list to insert.
                    Action<long, CollectionBase> bulkInsertNodes = null;

                    bulkInsertNodes = (parentId, nodeList) =>
                    {
                        foreach (HierarchalHashtable node in nodeList)
                        {
                            // Overwrites the entry's parent link: top-level entries get
                            // parentNodeId, and deeper entries get the key just created for their
                            // parent. For example, with parentNodeId 10, node A is stored with
                            // parent 10; if AddNew returns 55, A's children are stored with parent
                            // 55.
                            node["ParentNodeKey"] = parentId;

                            // Unlike the update path, every numeric field is unboxed directly, so
                            // values must be boxed as exactly long, float or int; an int in Type,
                            // for example, throws InvalidCastException. NodeKey is not set,
                            // because the service assigns it.
                            var n = new IpubNode
                            {
                                Type = node["Type"]!=DBNull.Value? (long)node["Type"]:(long?)null,
                                NodeNumber = node["NodeNumber"] == DBNull.Value ? "" : node["NodeNumber"].ToString(),
                                NodeTitle = node["NodeTitle"] == DBNull.Value ? "" : node["NodeTitle"].ToString(),
                                ParentNodeKey = node["ParentNodeKey"] != DBNull.Value ? (long)node["ParentNodeKey"] : (long?)null,
                                SortOrder = node["SortOrder"] != DBNull.Value ? (float)node["SortOrder"] : (float?)null,
                                PublicationKey = node["PublicationKey"] != DBNull.Value ? (long)node["PublicationKey"] : (long?)null,
                                VolumeKey = node["VolumeKey"] != DBNull.Value ? (long)node["VolumeKey"] : (long?)null,
                                BookMarkOptions = node["BookmarkOptions"] != DBNull.Value ? (long)node["BookmarkOptions"] : (long?)null,
                                IsSplitDocument = node["IsSplitDocument"] != DBNull.Value ? (long)node["IsSplitDocument"] : (long?)null,
                                IsStartOfVolume = node["IsStartOfVolume"] != DBNull.Value ? (long)node["IsStartOfVolume"] : (long?)null,
                                OmitFromToc = node["OmitFromToc"] != DBNull.Value ? (long)node["OmitFromToc"] : (long?)null,
                                SheetColor = node["SheetColor"] != DBNull.Value ? (long)node["SheetColor"] : (long?)null,
                                ReferenceObjectKey = node["ReferenceObjectKey"] != DBNull.Value ? (long)node["ReferenceObjectKey"] : (long?)null,
                                IsScaleDown = node["IsScaleDown"] != DBNull.Value ? (long)node["IsScaleDown"] : (long?)null,
                                ShortTitle = node["ShortTitle"] == DBNull.Value ? "" : node["ShortTitle"].ToString(),
                                OutputMapping = node["OutputMapping"] == DBNull.Value ? "" : node["OutputMapping"].ToString(),
                                Isdeleted = node["Isdeleted"] != DBNull.Value ? (int)node["Isdeleted"] : (int?)null,
                                HybridOutputFileKey = node["HybridOutputFileKey"] != DBNull.Value ? (long)node["HybridOutputFileKey"] : (long?)null,
                                Metadataentrykey = node["MetadataEntryKey"] != DBNull.Value ? (long)node["MetadataEntryKey"] : (long?)null

                            };
                            // The new key is written back into the hashtable entry, so the
                            // caller's tree ends up holding the database keys.
                            node["NodeKey"] = proxy.AddNew(n);

                            if (node.Children.Count > 0)
                            {
                                // Unboxes the key just stored and passes it as the parent for the
                                // children, so a child is inserted only after its parent exists
                                // and needs a non-null key from AddNew.
                                bulkInsertNodes((long)node["NodeKey"], node.Children);
                            }
                        }
                    };

                    // The tree passed in is mutated in place (ParentNodeKey and NodeKey on every
                    // visited entry) rather than copied.
                    bulkInsertNodes(parentNodeId, nodes);

                    // Returns the same collection instance; after a failure partway through, the
                    // exception is rethrown, and the entries already visited have already been
                    // changed.
                    return nodes;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("BulkInsertNodesMultiLevels threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Inserts a flat sequence of nodes under one parent and returns their new keys in input
        /// order.
        /// </summary>
        public IEnumerable<long> BulkInsertNodesSingleLevel(long parentNodeId, IEnumerable<IpubNode> nodes)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeRepository function: BulkInsertNodesSingleLevel"))
            {
                IDBNodeService proxy = null;
                try
                {
                    proxy = DBServiceFactory.CreateChannel();
                    // Keys are collected in a local list, so a failure partway through loses the
                    // list, while the inserts already sent have been made.
                    var ids = new List<long>();
                    foreach (var node in nodes)
                    {
                        // Sets the parent on the caller's own node objects, so they show the new
                        // parent key after the call.
                        node.ParentNodeKey = parentNodeId;
                        // GetValueOrDefault turns a null key into 0, so the list has exactly one
                        // entry per input node, with 0 wherever the service returned null.
                        ids.Add(proxy.AddNew(node).GetValueOrDefault());
                    }
                    // The list is fully built before it is returned, because foreach enumerates
                    // nodes eagerly while the channel is still open.
                    return ids;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("BulkInsertNodesSingleLevel threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (proxy != null)
                        proxy.Dispose();
                }
            }
        }
    }
}
