/*
 * Forwards link attribute operations to a remote IDBLinkAttributeService. Each method creates its
 * own channel inside a timer scope and forwards its arguments. It logs any exception and rethrows
 * it, and disposes the client on every path. Reads and entity updates pass straight through. The
 * author and owner lookups share one query and differ only in a fixed attribute name. The three
 * status setters share one UpdateObject call and differ only in the field name they put in the
 * request dictionary.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;



namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// The generic arguments give the base repository the link attribute factory and service
    /// contracts, so CreateChannel here returns an IDBLinkAttributeService.
    /// </summary>
    public class DBLinkAttributeRepository : DBBaseRepository<IDBLinkAttributeServiceFactory, IDBLinkAttributeService>, IDBLinkAttributeRepository
    {
        #region [ Private Members ]
        /// <summary>
        /// A static logger named after this class, shared by all instances and used only on error
        /// paths.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region [ IDBLinkAttributeRepository implementation ]
        
        /// <summary>
        /// Forwards the entity to the service's AddNew and returns its nullable long result
        /// unchanged.
        /// </summary>
        public long? AddNew(LmLinkattribute param)
        {
            // Starts as null so finally can skip Dispose when CreateChannel throws before
            // assigning.
            IDBLinkAttributeService dbClient = null;
            // The timer scope encloses the try/finally, so the measured span covers channel
            // creation and disposal as well as the call.
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLinkAttributeRepository function: AddNew"))
            {
                try
                {
                    {
                        // No client is cached; every call opens and closes its own channel.
                        dbClient = DBServiceFactory.CreateChannel();
                        return dbClient.AddNew(param);
                    }
                }

                catch (Exception ex)
                {
                    // Logging depends on the error level being enabled, but the bare throw always
                    // rethrows the original exception with its stack trace.
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // Runs after the return value has been produced, so disposing the client
                    // cannot change the result.
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Deletes by key and passes the service's nullable long result back as is.
        /// </summary>
        public long? Delete(long param)
        {
            IDBLinkAttributeService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLinkAttributeRepository function: Delete"))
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
        /// Returns the entity the service finds for the key, with no extra handling when nothing
        /// matches.
        /// </summary>
        public LmLinkattribute Find(long param)
        {
            IDBLinkAttributeService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLinkAttributeRepository function: Find"))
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
        /// Fetches all attributes of one hyperlink through the single-argument Query1DataSet.
        /// </summary>
        public DataSet GetAttributes(long hyperlinkKey)
        {
            IDBLinkAttributeService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLinkAttributeRepository function: GetAttributes"))
            {
                try
                {
                    dbClient = DBServiceFactory.CreateChannel();
                    return dbClient.Query1DataSet(hyperlinkKey);
                }

                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAttributes threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Passes the fixed name "AUTHOR" with the key to Query2DataSet; GetLinkOwner makes the
        /// same call with "OWNER".
        /// </summary>
        public DataSet GetLinkAuthor(long hyperlinkKey)
        {
            IDBLinkAttributeService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLinkAttributeRepository function: GetLinkAuthor"))
            {
                try
                {
                    dbClient = DBServiceFactory.CreateChannel();
                    // The attribute name is a literal, so a call with "AUTHOR" returns a DataSet
                    // for that name only and never falls back to other attributes.
                    return dbClient.Query2DataSet("AUTHOR",hyperlinkKey);
                }

                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetLinkAuthor threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Same query as GetLinkAuthor with "OWNER" as the first argument.
        /// </summary>
        public DataSet GetLinkOwner(long hyperlinkKey)
        {
            IDBLinkAttributeService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLinkAttributeRepository function: GetLinkOwner"))
            {
                try
                {
                    dbClient = DBServiceFactory.CreateChannel();
                    return dbClient.Query2DataSet("OWNER", hyperlinkKey);
                }

                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetLinkOwner threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends the whole modified entity to the service's Update. The three status methods below
        /// change one field through UpdateObject instead.
        /// </summary>
        public long? Update(LmLinkattribute param)
        {
            IDBLinkAttributeService dbClient = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLinkAttributeRepository function: Update"))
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

        /// <summary>
        /// Changes one field of a hyperlink's attributes by sending a field name, a value and the
        /// key to UpdateObject, then returns its long result.
        /// </summary>
        public long UpdateLinkStatus(long hyperLinkKey, long status)
        {
            IDBLinkAttributeService dbClient = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLinkAttributeRepository function: UpdateLinkStatus"))
            {
                try
                {
                    dbClient = DBServiceFactory.CreateChannel();

                    // UpdatedField names the column, UpdatedValue carries the boxed status and
                    // HYPERLINK_KEY selects the row. For example, hyperLinkKey 7 with status 2
                    // sends STATUS, 2 and 7.
                    Dictionary<string, object> dic = new Dictionary<string, object>()
                    {
                        { "UpdatedField", "STATUS" },
                        { "UpdatedValue", status },
                        { "HYPERLINK_KEY", hyperLinkKey }

                    };


                    // The channel was opened before the dictionary was built; building it cannot
                    // fail for these inputs, so the order has no effect on the result.
                    return dbClient.UpdateObject(dic);
                }

                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateLinkStatus threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }

        }

        /// <summary>
        /// Same single-field update as UpdateLinkStatus, writing the migrate value to the ISMIGRATE
        /// field.
        /// </summary>
        public long UpdateMigrationStatus(long hyperLinkKey, long migrate)
        {
            IDBLinkAttributeService dbClient = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLinkAttributeRepository function: UpdateMigrationStatus"))
            {
                try
                {
                    dbClient = DBServiceFactory.CreateChannel();

                    // The value is passed as a long with no range check, so any long reaches the
                    // service as given.
                    Dictionary<string, object> dic = new Dictionary<string, object>()
                    {
                        { "UpdatedField", "ISMIGRATE" },
                        { "UpdatedValue", migrate },
                        { "HYPERLINK_KEY", hyperLinkKey }

                    };


                    return dbClient.UpdateObject(dic);
                }

                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateMigrationStatus threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }

        }

        /// <summary>
        /// Same single-field update, writing the reconciled value to the ISRECONCILED field.
        /// </summary>
        public long UpdateReconcileStatus(long hyperLinkKey, long reconciled)
        {
            IDBLinkAttributeService dbClient = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBLinkAttributeRepository function: UpdateReconcileStatus"))
            {
                try
                {
                    dbClient = DBServiceFactory.CreateChannel();

                    // Only the UpdatedField string separates this request from the other two
                    // status updates; the other two keys are the same.
                    Dictionary<string, object> dic = new Dictionary<string, object>()
                    {
                        { "UpdatedField", "ISRECONCILED" },
                        { "UpdatedValue", reconciled },
                        { "HYPERLINK_KEY", hyperLinkKey }

                    };


                    // Returns the service's long result unchanged, as the other two status updates
                    // do.
                    return dbClient.UpdateObject(dic);
                }

                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateReconcileStatus threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (null != dbClient) dbClient.Dispose();
                }
            }

        }
        #endregion
    }
}
