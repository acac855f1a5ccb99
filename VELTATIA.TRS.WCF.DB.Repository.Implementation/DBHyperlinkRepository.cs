/*
 * Forwards each hyperlink data request (create, update, delete, clone, lookups, counts, DataSet
 * and DataTable queries, and reports) to an IDBHyperlinkService channel made by the inherited
 * DBServiceFactory. Every method runs inside a database timer from LogTimerFactory, creates its
 * own channel, makes one service call and returns the result. On any exception it logs through the
 * static log4net logger and rethrows, and it disposes the channel in a finally block. Most methods
 * return the service result unchanged; a few turn a number into a bool or narrow a long to an int,
 * and CloneLink packs its arguments into a keyed dictionary. The instance keeps no per-call state,
 * so methods can be called in any order.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System.Collections.Generic;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Adds no state beyond the logger. DBServiceFactory is inherited from DBBaseRepository, whose
    /// generic arguments pair IDBHyperlinkServiceFactory with IDBHyperlinkService, so each
    /// CreateChannel call here is assigned to an IDBHyperlinkService.
    /// </summary>
    public class DBHyperlinkRepository : DBBaseRepository<IDBHyperlinkServiceFactory, IDBHyperlinkService>, IDBHyperlinkRepository
    {
        /// <summary>
        /// Resolves the logger by reflection to this class's own type, so every entry carries this
        /// class's name. Being static readonly, it is set once at type initialisation and shared by
        /// all instances.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#region Implementation of IDBAccess

        /// <summary>
        /// Sends the new hyperlink to the service and returns its long? result as given, null
        /// included. param is not validated here, so a null param reaches the service as is.
        /// </summary>
        public long? AddNew(LmHyperlink param)
        {
            // Declared before the try and set to null so the finally block can see it and can tell
            // whether CreateChannel returned a channel.
            IDBHyperlinkService service = null;
            // The timer scope encloses the whole try/catch/finally. The measured time therefore
            // covers channel creation, the call, any error logging and disposal, and the timer is
            // disposed even when the exception is rethrown.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: AddNew"))
            {
                try
                {
                    // A new channel is created on every call and never stored, so no channel
                    // outlives the method that made it.
                    service = DBServiceFactory.CreateChannel();
                    // The return value is evaluated before the finally block runs, so the service
                    // result is obtained while the channel is still open and only then is the
                    // channel disposed.
                    return service.AddNew(param);
                }
                catch (Exception ex)
                {
                    // Testing IsErrorEnabled first skips the Error call when error logging is
                    // switched off for this logger.
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    // A bare throw rethrows the same exception object with its original stack
                    // trace, so callers see the service failure itself rather than a wrapper.
                    throw;
                }
                finally
                {
                    // If CreateChannel threw, service is still null. Without this check, Dispose
                    // would raise a NullReferenceException inside finally, and that exception
                    // would replace the one being rethrown.
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Same shape as AddNew. The entity goes to service.Update and the long? result, null
        /// included, comes back unchanged.
        /// </summary>
        public long? Update(LmHyperlink param)
        {
            IDBHyperlinkService service = null;
            // The label names both class and method, so timer entries from the shared logger can
            // be told apart by operation.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: Update"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes only a long key rather than an entity and returns the service's long? unchanged;
        /// no check on the key happens here.
        /// </summary>
        public long? Delete(long param)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: Delete"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Unlike the other writers, this method passes its three arguments to the generic
        /// AddNewObject as a string-keyed dictionary and returns the long result as is.
        /// </summary>
        public long CloneLink(long hyperlinkKey, long documentKey, string userId)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: CloneLink"))
            {
                try
                {
                    // The channel is created before the dictionary is built, so a failure in
                    // CreateChannel skips the dictionary entirely and goes straight to logging.
                    service = DBServiceFactory.CreateChannel();
                    // The key strings, with their mixed casing, are the only link between these
                    // values and what AddNewObject receives; a misspelled key still compiles.
                    // Dictionary allows null values, so a null userId is added as null rather than
                    // rejected.
                    var param = new Dictionary<string, object>
                    {
                        {"HYPERLINK_KEY", hyperlinkKey},
                        {"DOCUMENT_KEY", documentKey},
                        {"UserId", userId}
                    };

                    return service.AddNewObject(param);
                }
                catch (Exception ex)
                {
                    // The message names CloneLink even though the failing call is AddNewObject, so
                    // log entries map to this repository method.
                    if (Log.IsErrorEnabled)
                        Log.Error("CloneLink threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        #endregion //For IDBAccess	

        #region Implementation of IHyperlinkDBAccess
		/// <summary>
		/// Looks a hyperlink up by its long key and returns the LmHyperlink exactly as the service
		/// gives it, with no null check or mapping here.
		/// </summary>
		public LmHyperlink Find(long param)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: Find"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Find(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// pageRange defaults to null and is forwarded untouched. This class never reads it, so
        /// both a null value and the array's contents are interpreted only by the service.
        /// </summary>
        public int CountAllLinksbyKey(long documentKey, int[] pageRange = null)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: CountAllLinksbyKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.CountAllLinksbyKey(documentKey, pageRange);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountAllLinksbyKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Like CountAllLinksbyKey, with linkGroupName also forwarded. Neither the group name nor
        /// pageRange is checked for null or empty here.
        /// </summary>
        public int CountAllLinksbyKeyandGroup(long documentKey, string linkGroupName, int[] pageRange = null)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: CountAllLinksbyKeyandGroup"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.CountAllLinksbyKeyandGroup(documentKey, linkGroupName, pageRange);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountAllLinksbyKeyandGroup threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Counts locked links for one document key. This variant has no page range or group
        /// argument, and the int is passed back as the service computes it.
        /// </summary>
        public int CountLockedLinksbyKey(long documentKey)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: CountLockedLinksbyKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.CountLockedLinksbyKey(documentKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountLockedLinksbyKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Locked-link count narrowed to one link group. linkGroupName is forwarded unchecked, so a
        /// null or empty name reaches the service as is.
        /// </summary>
        public int CountLockedLinksbyKeyandGroup(long documentKey, string linkGroupName)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: CountLockedLinksbyKeyandGroup"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.CountLockedLinksbyKeyandGroup(documentKey, linkGroupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountLockedLinksbyKeyandGroup threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Unlocked-link counterpart of CountLockedLinksbyKey, with the same single-key shape and
        /// an unchanged int result.
        /// </summary>
        public int CountUnlockedLinksbyKey(long documentKey)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: CountUnlockedLinksbyKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.CountUnlockedLinksbyKey(documentKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountUnlockedLinksbyKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Unlocked-link count for one document and link group, forwarding both arguments in
        /// declared order.
        /// </summary>
        public int CountUnlockedLinksbyKeyandGroup(long documentKey, string linkGroupName)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: CountUnlockedLinksbyKeyandGroup"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.CountUnlockedLinksbyKeyandGroup(documentKey, linkGroupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountUnlockedLinksbyKeyandGroup threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the service's DataSet directly. pageRange has the same null default and
        /// pass-through as in CountAllLinksbyKey.
        /// </summary>
        public DataSet GetAllLinksbyKey(long documentKey, int[] pageRange = null)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetAllLinksbyKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.GetAllLinksbyKey(documentKey, pageRange);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllLinksbyKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// DataSet counterpart of CountAllLinksbyKeyandGroup, taking the same three arguments in
        /// the same order.
        /// </summary>
        public DataSet GetAllLinksbyKeyandGroup(long documentKey, string linkGroupName, int[] pageRange = null)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetAllLinksbyKeyandGroup"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.GetAllLinksbyKeyandGroup(documentKey, linkGroupName, pageRange);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllLinksbyKeyandGroup threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// rowNumLow and rowNumHigh are forwarded without any check. A low bound above the high
        /// bound, or negative values, reach the service unchanged, and the service alone decides
        /// how the bounds apply.
        /// </summary>
        public DataSet GetAllLinksinRangebyKey(long documentKey, long rowNumLow, long rowNumHigh)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetAllLinksinRangebyKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.GetAllLinksinRangebyKey(documentKey, rowNumLow, rowNumHigh);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllLinksinRangebyKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Group-filtered form of GetAllLinksinRangebyKey. The row bounds come after the group name
        /// and are again forwarded unchecked.
        /// </summary>
        public DataSet GetAllLinksinRangebyKeyandGroup(long documentKey, string linkGroupName, long rowNumLow, long rowNumHigh)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetAllLinksinRangebyKeyandGroup"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.GetAllLinksinRangebyKeyandGroup(documentKey, linkGroupName, rowNumLow, rowNumHigh);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllLinksinRangebyKeyandGroup threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the service's DataSet for one document key unchanged.
        /// </summary>
        public DataSet GetExistLinksbyKey(long documentKey)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetExistLinksbyKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.GetExistLinksbyKey(documentKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetExistLinksbyKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Same as GetExistLinksbyKey, with the link group name added as the second argument.
        /// </summary>
        public DataSet GetExistLinksbyKeyandGroup(long documentKey, string linkGroupName)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetExistLinksbyKeyandGroup"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.GetExistLinksbyKeyandGroup(documentKey, linkGroupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetExistLinksbyKeyandGroup threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes a hyperlink key rather than a document key and returns the service's DataSet for
        /// that single link.
        /// </summary>
        public DataSet GetLinkInfomation(long hyperLinkKey)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetLinkInfomation"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.GetLinkInfomation(hyperLinkKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLinkInfomation threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Locked-link DataSet for one document key, returned as the service builds it.
        /// </summary>
        public DataSet GetLockedLinksbyKey(long documentKey)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetLockedLinksbyKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.GetLockedLinksbyKey(documentKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLockedLinksbyKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Locked links for a document narrowed by link group; both arguments are forwarded in
        /// order.
        /// </summary>
        public DataSet GetLockedLinksbyKeyandGroup(long documentKey, string linkGroupName)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetLockedLinksbyKeyandGroup"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.GetLockedLinksbyKeyandGroup(documentKey, linkGroupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLockedLinksbyKeyandGroup threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Locked-link row window. As in the other range methods, the bounds are not checked here.
        /// </summary>
        public DataSet GetLockedLinksinRangebyKey(long documentKey, long rowNumLow, long rowNumHigh)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetLockedLinksinRangebyKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.GetLockedLinksinRangebyKey(documentKey, rowNumLow, rowNumHigh);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLockedLinksinRangebyKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Locked links for one document and group within row bounds. The order is key, group, low,
        /// high, both here and in the call below.
        /// </summary>
        public DataSet GetLockedLinksinRangebyKeyandGroup(long documentKey, string linkGroupName, long rowNumLow, long rowNumHigh)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetLockedLinksinRangebyKeyandGroup"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.GetLockedLinksinRangebyKeyandGroup(documentKey, linkGroupName, rowNumLow, rowNumHigh);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLockedLinksinRangebyKeyandGroup threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the service's DataSet of other links for one document key; no filtering happens
        /// in this class.
        /// </summary>
        public DataSet GetOtherLinksbyKey(long documentKey)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetOtherLinksbyKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.GetOtherLinksbyKey(documentKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetOtherLinksbyKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Group-filtered variant of GetOtherLinksbyKey.
        /// </summary>
        public DataSet GetOtherLinksbyKeyandGroup(long documentKey, string linkGroupName)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetOtherLinksbyKeyandGroup"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.GetOtherLinksbyKeyandGroup(documentKey, linkGroupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetOtherLinksbyKeyandGroup threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Row-bounded variant of GetOtherLinksbyKey, with the bounds forwarded unchecked.
        /// </summary>
        public DataSet GetOtherLinksinRangebyKey(long documentKey, long rowNumLow, long rowNumHigh)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetOtherLinksinRangebyKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.GetOtherLinksinRangebyKey(documentKey, rowNumLow, rowNumHigh);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetOtherLinksinRangebyKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Group- and row-bounded variant, forwarding all four arguments in declared order.
        /// </summary>
        public DataSet GetOtherLinksinRangebyKeyandGroup(long documentKey, string linkGroupName, long rowNumLow, long rowNumHigh)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetOtherLinksinRangebyKeyandGroup"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.GetOtherLinksinRangebyKeyandGroup(documentKey, linkGroupName, rowNumLow, rowNumHigh);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetOtherLinksinRangebyKeyandGroup threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps to the positional Execute2Bool operation. Parameter names do not travel with the
        /// call, so only their order links orgDestDocKey and newDestDocKey to Execute2Bool's
        /// parameters, and swapping them would still compile. The bool is returned as given.
        /// </summary>
        public bool UpdateHyperLinkByDestDocKey(long orgDestDocKey, long newDestDocKey)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: UpdateHyperLinkByDestDocKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Execute2Bool(orgDestDocKey, newDestDocKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateHyperLinkByDestDocKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Execute3Bool receives the destination document name as its third argument; the name is
        /// not checked here.
        /// </summary>
        public bool UpdateHyperLinkByDestDocKeyAndName(long orgDestDocKey, long newDestDocKey, string destDocName)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: UpdateHyperLinkByDestDocKeyAndName"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Execute3Bool(orgDestDocKey, newDestDocKey, destDocName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateHyperLinkByDestDocKeyAndName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Execute4Bool receives both destination keys, then the leaf key, then the group name, in
        /// that order.
        /// </summary>
        public bool UpdateHyperlinkWithDocAndLeafKeyAndGroup(long orgDestDocKey, long newDestDocKey, long leafKey, string groupName)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: UpdateHyperlinkWithDocAndLeafKeyAndGroup"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Execute4Bool(orgDestDocKey, newDestDocKey, leafKey, groupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateHyperlinkWithDocAndLeafKeyAndGroup threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Execute5Bool receives all five arguments in declared order: the two keys, the name, the
        /// leaf key and the group name.
        /// </summary>
        public bool UpdateHyperlinkWithDocKeyNameAndLeafAndGroup(long orgDestDocKey, long newDestDocKey, string destDocName, long leafKey, string groupName)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: UpdateHyperlinkWithDocKeyNameAndLeafAndGroup"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Execute5Bool(orgDestDocKey, newDestDocKey, destDocName, leafKey, groupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateHyperlinkWithDocKeyNameAndLeafAndGroup threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes the same two keys as UpdateHyperLinkByDestDocKey but calls a different operation,
        /// Execute2Int64, and derives the bool from its numeric result itself.
        /// </summary>
        public bool UpdateDestDocKeyNameGenericWithKeys(long orgDestDocKey, long newDestDocKey)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: UpdateDestDocKeyNameGenericWithKeys"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    // Only a result above zero gives true. For example, 1 or 5 give true, while 0
                    // or any negative value give false.
                    return service.Execute2Int64(orgDestDocKey, newDestDocKey) > 0;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateDestDocKeyNameGenericWithKeys threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Calls Execute3Int32 rather than Execute3Bool and derives the bool the same way: 2 gives
        /// true, 0 gives false.
        /// </summary>
        public bool UpdateDestDocKeyNameGenericWithKeysAndName(long orgDestDocKey, long newDestDocKey, string destDocName)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: UpdateDestDocKeyNameGenericWithKeysAndName"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Execute3Int32(orgDestDocKey, newDestDocKey, destDocName) > 0;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateDestDocKeyNameGenericWithKeysAndName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Execute2Int32 is a separate operation from Execute2Bool and Execute2Int64, although all
        /// three take two long keys; choosing among them is what selects the work done. A result of
        /// 0 returns false.
        /// </summary>
        public bool UpdateDocumentKeyByKeys(long orgDocumentKey, long newDocumentKey)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: UpdateDocumentKeyByKeys"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Execute2Int32(orgDocumentKey, newDocumentKey) > 0;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateDocumentKeyByKeys threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// The values sent are the two document keys, a leaf key and a group name; no document name
        /// is passed. Execute4Int32's result becomes true only when it is above zero.
        /// </summary>
        public bool UpdateDocumentKeyByKeysAndName(long orgDocumentKey, long newDocumentKey, long leafKey, string groupName)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: UpdateDocumentKeyByKeysAndName"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Execute4Int32(orgDocumentKey, newDocumentKey, leafKey, groupName) > 0;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateDocumentKeyByKeysAndName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends rendition, group, hyperLinkId and includeGeneric positionally to Query4DataSet and
        /// returns its DataSet. The flag is not acted on in this class.
        /// </summary>
        public DataSet GetLinks(long rendition, string group, long hyperLinkId, bool includeGeneric)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetLinks"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Query4DataSet(rendition, group, hyperLinkId, includeGeneric);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLinks threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the DataSet from Query6DataSet, not a bool, so callers decide existence from its
        /// contents. The rectangle goes as left, right, top, bottom, not left, top, right, bottom;
        /// since all are long, a swapped pair would still compile.
        /// </summary>
        public DataSet IsExistHyperlinkByKeysAndPageAndLinkRects(long documentKey, long srcPageNum, long linkRectLeft, long linkRectRight, long linkRectTop, long linkRectBottom)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: IsExistHyperlinkByKeysAndPageAndLinkRects"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Query6DataSet(documentKey, srcPageNum, linkRectLeft, linkRectRight, linkRectTop, linkRectBottom);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsExistHyperlinkByKeysAndPageAndLinkRects threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Same as the previous method, with groupName appended as the seventh argument of
        /// Query7DataSet.
        /// </summary>
        public DataSet IsExistHyperlinkByKeysAndPageAndLinkRectsAndGroupName(long documentKey, long srcPageNum, long linkRectLeft, long linkRectRight, long linkRectTop, long linkRectBottom, string groupName)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: IsExistHyperlinkByKeysAndPageAndLinkRectsAndGroupName"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Query7DataSet(documentKey, srcPageNum, linkRectLeft, linkRectRight, linkRectTop, linkRectBottom, groupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsExistHyperlinkByKeysAndPageAndLinkRectsAndGroupName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Query1DataSet receives only the document key. Like the other IsExist methods, this one
        /// returns a DataSet rather than a yes or no answer.
        /// </summary>
        public DataSet IsExistMigratedLinkByKey(long documentKey)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: IsExistMigratedLinkByKey"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Query1DataSet(documentKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsExistMigratedLinkByKey threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Adds the group name as the second argument, via Query2DataSet.
        /// </summary>
        public DataSet IsExistMigratedLinkByKeyAndGroupName(long documentKey, string groupName)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: IsExistMigratedLinkByKeyAndGroupName"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Query2DataSet(documentKey, groupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("IsExistMigratedLinkByKeyAndGroupName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns a DataTable from Query1DataTable for one document key, not a DataSet as the Get
        /// methods above do.
        /// </summary>
        public DataTable GetReconciledLinkInfoByDocument(long documentKey)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetReconciledLinkInfoByDocument"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Query1DataTable(documentKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetReconciledLinkInfoByDocument threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// DataTable form narrowed by link group name, via Query2DataTable.
        /// </summary>
        public DataTable GetReconciledLinkInfoByDocumentAndLinkGroupName(long documentKey, string linkGroupName)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetReconciledLinkInfoByDocumentAndLinkGroupName"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Query2DataTable(documentKey, linkGroupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetReconciledLinkInfoByDocumentAndLinkGroupName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// The int from Query1Int32 is returned as the count with no conversion.
        /// </summary>
        public int GetReconciledLinkCountByDocument(long documentKey)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetReconciledLinkCountByDocument"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Query1Int32(documentKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetReconciledLinkCountByDocument threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Query2Int32 receives the document key and link group name, and its int is returned
        /// unchanged.
        /// </summary>
        public int GetReconciledLinkCountByDocumentAndLinkGroupName(long documentKey, string linkGroupName)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetReconciledLinkCountByDocumentAndLinkGroupName"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    return service.Query2Int32(documentKey, linkGroupName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetReconciledLinkCountByDocumentAndLinkGroupName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// The service answers with a long from Query1Int64, which this method narrows to int.
        /// </summary>
        public int CheckIsValidLink(long hyperLinkKey)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: CheckIsValidLink"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    // In C#'s default unchecked context the cast keeps the low 32 bits: 5 stays 5,
                    // but 2147483648 becomes -2147483648. Under checked arithmetic it would throw
                    // OverflowException instead, which the catch below logs and rethrows.
                    return (int)service.Query1Int64(hyperLinkKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CheckIsValidLink threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards all ten report filters positionally, six strings then four dates. There are no
        /// null checks on the strings and no date-order checks, and the DataTable is returned as
        /// the service builds it.
        /// </summary>
        public DataTable GetEctdVirtualHyperLinkForReport(string sourceApplication, string sourceSequence,
                                                          string destApplication, string destSequence, string title, string file,
                                                          DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetEctdVirtualHyperLinkForReport"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    // The argument order must match the service method's parameter order exactly.
                    // Because the six strings share one type and the four dates another, a
                    // misplaced pair would still compile.
                    return service.GetEctdVirtualHyperLinkForReport(sourceApplication, sourceSequence, destApplication,
                                                                destSequence, title, file, sourceStartDate, sourceEndDate,
                                                                destStartDate, destEndDate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetEctdVirtualHyperLinkForReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

        /// <summary>
        /// Publication variant with eight filters: four strings and the same four dates, forwarded
        /// unchanged.
        /// </summary>
        public DataTable GetPubVirtualHyperLinkForReport(string publication, string volume, string title, string file,
                                                         DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate)
        {
            IDBHyperlinkService service = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBHyperlinkRepository function: GetPubVirtualHyperLinkForReport"))
            {
                try
                {
                    service = DBServiceFactory.CreateChannel();
                    // As in GetEctdVirtualHyperLinkForReport, the source dates come before the
                    // destination dates, with start before end, and a swap within either type
                    // group would compile unnoticed.
                    return service.GetPubVirtualHyperLinkForReport(publication, volume, title, file, sourceStartDate, sourceEndDate,
                                                                destStartDate, destEndDate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPubVirtualHyperLinkForReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service != null)
                        service.Dispose();
                }
            }
        }

		#endregion //For IHyperlinkDBAccess
    }
}
