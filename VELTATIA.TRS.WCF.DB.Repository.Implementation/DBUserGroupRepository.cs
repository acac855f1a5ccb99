/*
 * Exposes user and group database operations to the rest of the program by forwarding each call to
 * an IDBUserGroupService channel. Every public method follows one pattern. It starts a database
 * run timer labelled with the class and method name, opens a fresh channel from DBServiceFactory
 * and makes one service call, returning its result. Any exception is logged and rethrown, and the
 * channel is disposed in a finally block. No channel or result is kept between calls, so the
 * methods share only the static logger and the inherited factory, while DBUserGroupServiceFactory
 * binds the generic factory base to this service interface.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
using System.Data;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Holds no instance state of its own; the channel factory comes from the base class through
    /// DBServiceFactory, typed by the two generic arguments. Each method opens and disposes its own
    /// channel, so no method depends on another having been called first.
    /// </summary>
    public class DBUserGroupRepository : DBBaseRepository<IDBUserGroupServiceFactory, IDBUserGroupService>, IDBUserGroupRepository
    {
        /// <summary>
        /// One logger for the class, resolved through reflection to the declaring type so entries
        /// are grouped under this repository's type name; being static and readonly, it is shared
        /// by every instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region IUserGroupRepository Members
        /// <summary>
        /// Passes includeDeletedUser through unchanged, and callers that omit it get false.
        /// Whatever the service returns, null included, is handed back to the caller as is.
        /// </summary>
        public VelvovoUsergroup FindUserByName(string name, bool includeDeletedUser = false)
        {
            // Declared before the try and set to null so the finally block can see it and can tell
            // whether a channel was actually opened.
            IDBUserGroupService mUserGroupDB = null;
            // The timer starts before the channel is created, so its span covers channel creation,
            // the service call and disposal. The using block disposes it whether the method
            // returns or throws. The label is what tells one method's timer apart from another's,
            // so a copied method needs its own label.
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: FindUserByName"))
            {
                try
                {
                    // A new channel for each call; none is cached on the repository or reused by a
                    // later call.
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    // The return value is evaluated before the finally block runs, so the channel
                    // is disposed only after the service call has completed and its result is in
                    // hand.
                    return mUserGroupDB.FindUserByName(name, includeDeletedUser);
                }
                catch (Exception ex)
                {
                    // The IsErrorEnabled check skips the call when error logging is off; the
                    // message is a fixed string and the exception object carries the details.
                    if (Log.IsErrorEnabled) Log.Error("FindUserByName threw exception: ", ex);
                    // A bare throw rethrows the same exception with its original stack trace, so
                    // callers see the service's failure itself rather than a wrapped copy.
                    throw;
                }
                finally
                {
                    // If CreateChannel threw, the variable is still null and there is nothing to
                    // dispose. The null check keeps the finally block from raising a
                    // NullReferenceException that would replace the original exception.
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes no flag and calls the service's own lookup for deleted users instead of
        /// FindUserByName with includeDeletedUser set.
        /// </summary>
        public VelvovoUsergroup FindDeletedUserByName(string name)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: FindDeletedUserByName"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.FindDeletedUserByName(name);
                }
                catch (Exception ex)
                {
                    // The log text names this method; if the body is copied from a sibling, both
                    // this string and the timer label need changing or failures are attributed to
                    // the wrong call.
                    if (Log.IsErrorEnabled) Log.Error("FindDeletedUserByName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns nothing, so the caller learns of success only by the absence of an exception; a
        /// service failure is logged here and then surfaces to the caller.
        /// </summary>
        public void RestoreDeletedUser(string name)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: RestoreDeletedUser"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    mUserGroupDB.RestoreDeletedUser(name);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("RestoreDeletedUser threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Works like RestoreDeletedUser but is keyed by the numeric userKey instead of a name. The
        /// key is passed without any range check, so zero or negative values reach the service
        /// unchanged.
        /// </summary>
        public void RestoreDeletedUserById(long userKey)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: RestoreDeletedUserById"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    mUserGroupDB.RestoreDeletedUserById(userKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("RestoreDeletedUserById threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// The email string goes to the service without trimming, case folding or a null check; any
        /// such rule belongs to the service side.
        /// </summary>
        public VelvovoUsergroup FindUserByEmail(string email)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: FindUserByEmail"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.FindUserByEmail(email);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindUserByEmail threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }
        /// <summary>
        /// FindUserById, FindUserGroupById and FindGroupById all take a long id but call three
        /// separate service operations. The repository does not choose between them, so callers
        /// must pick the one matching the record they expect.
        /// </summary>
        public VelvovoUsergroup FindUserById(long id)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: FindUserById"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.FindUserById(id);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindUserById threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }
        /// <summary>
        /// Forwards to the service's FindUserGroupById, a separate operation from FindUserById and
        /// FindGroupById even though the signature is the same.
        /// </summary>
        public VelvovoUsergroup FindUserGroupById(long id)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: FindUserGroupById"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.FindUserGroupById(id);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindUserGroupById threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }
        /// <summary>
        /// Returns the whole VelvovoUsergroup object that the service's GetUserName yields, not a
        /// string, so callers read the name from that object.
        /// </summary>
        public VelvovoUsergroup GetUserName(long id)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: GetUserName"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.GetUserName(id);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetUserName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }
        /// <summary>
        /// isIncludeDelete defaults to false and is forwarded unchanged. The list is returned
        /// exactly as the service gives it, with no copying, filtering or sorting done here.
        /// </summary>
        public IList<VelvovoUsergroup> FindAllUsers(bool isIncludeDelete = false)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: FindAllUsers"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.FindAllUsers(isIncludeDelete);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindAllUsers threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }
        /// <summary>
        /// Group lookup by name; the name is passed through unaltered, and a null from the service
        /// is returned as null.
        /// </summary>
        public VelvovoUsergroup FindGroupByName(string name)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: FindGroupByName"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.FindGroupByName(name);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindGroupByName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }
        /// <summary>
        /// Calls the service's FindGroupById, distinct from FindUserGroupById above; both take a
        /// long id.
        /// </summary>
        public VelvovoUsergroup FindGroupById(long id)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: FindGroupById"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.FindGroupById(id);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindGroupById threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }
        /// <summary>
        /// Unlike FindAllUsers this takes no flag for deleted entries, so what it returns is
        /// decided entirely by the service's FindAllGroups.
        /// </summary>
        public IList<VelvovoUsergroup> FindAllGroups()
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: FindAllGroups"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.FindAllGroups();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindAllGroups threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        #endregion

        #region IRepository Members

        /// <summary>
        /// Forwards the object and returns the nullable long from the service. The repository does
        /// not inspect it, so a null result reaches the caller unchanged.
        /// </summary>
        public long? AddNew(VelvovoUsergroup param)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: AddNew"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Generic lookup by key from the repository contract; it calls the service's Find, not one
        /// of the named user or group lookups.
        /// </summary>
        public VelvovoUsergroup Find(long param)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: Find"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.Find(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the service's nullable long as is; the object passed in is not checked or
        /// modified here before it is sent.
        /// </summary>
        public long? Update(VelvovoUsergroup param)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: Update"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// The new password string is forwarded exactly as received, with no change made in this
        /// repository. Nothing is returned, so only an exception signals failure.
        /// </summary>
        public void UpdatePassword(long userKey, string newPassword)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: UpdatePassword"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    mUserGroupDB.UpdatePassword(userKey, newPassword);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdatePassword threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the nullable long from the service unchanged. Callers wanting a deleted user
        /// back use RestoreDeletedUser or RestoreDeletedUserById.
        /// </summary>
        public long? Delete(long param)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: Delete"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }
        #endregion

        #region IDBAccess Members

        /// <summary>
        /// Calls the service's Query2DataTable with the user id and the int type; no other method
        /// here uses that service call.
        /// </summary>
        public DataTable GetRelationUsers(long userId, int type)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: GetRelationUsers"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    // The as conversion never throws: if the service result is null or not a
                    // DataTable, the method returns null, so callers must handle null as well as
                    // an empty table.
                    return mUserGroupDB.Query2DataTable(userId, type) as DataTable;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetRelationUsers threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Calls Query2DataSet with productId and isCombined; the bool is forwarded unchanged, so
        /// both cases are resolved by the service.
        /// </summary>
        public DataSet GetLicense(long productId, bool isCombined)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: GetLicense"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    // As with GetRelationUsers, as yields null instead of an exception when the
                    // result is missing or of another type.
                    return mUserGroupDB.Query2DataSet(productId, isCombined) as DataSet;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetLicense threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes only productId and returns the service result directly, with no as conversion,
        /// unlike GetLicense.
        /// </summary>
        public DataSet GetUserPrivileges(long productId)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: GetUserPrivileges"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.GetUserPrivileges(productId);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetUserPrivileges threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// The count is returned exactly as the service computes it; nothing is cached, so each
        /// call makes a new service request.
        /// </summary>
        public int GetUserCount()
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: GetUserCount"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.GetUserCount();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetUserCount threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Same shape as GetUserCount, calling the service's GetGroupCount.
        /// </summary>
        public int GetGroupCount()
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: GetGroupCount"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.GetGroupCount();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetGroupCount threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// The table comes straight from the service. Any row order is produced there, since
        /// nothing is sorted here.
        /// </summary>
        public DataTable GetAllUsersOrderById()
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: GetAllUsersOrderById"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.GetAllUsersOrderById();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllUsersOrderById threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Group counterpart of GetAllUsersOrderById, returning the service's table unchanged.
        /// </summary>
        public DataTable GetAllGroupsOrderById()
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: GetAllGroupsOrderById"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.GetAllGroupsOrderById();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllGroupsOrderById threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Report lookup by user name that returns a DataTable rather than a VelvovoUsergroup, so
        /// callers read columns instead of properties.
        /// </summary>
        public DataTable GetUserByNameForReport(string name)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: GetUserByNameForReport"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.GetUserByNameForReport(name);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetUserByNameForReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Group counterpart of GetUserByNameForReport; the name is forwarded unaltered.
        /// </summary>
        public DataTable GetGroupByNameForReport(string name)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: GetGroupByNameForReport"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.GetGroupByNameForReport(name);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetGroupByNameForReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the service's report table for all users without change.
        /// </summary>
        public DataTable GetAllUsersForReport()
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: GetAllUsersForReport"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.GetAllUsersForReport();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllUsersForReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the service's report table for all groups without change.
        /// </summary>
        public DataTable GetAllGroupsForReport()
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: GetAllGroupsForReport"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.GetAllGroupsForReport();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllGroupsForReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// One service call returning a single table; the repository does not merge separate user
        /// and group tables itself.
        /// </summary>
        public DataTable GetAllUsersAndGroupsForReport()
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: GetAllUsersAndGroupsForReport"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.GetAllUsersAndGroupsForReport();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllUsersAndGroupsForReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Calls the service's own FindSsoUserByName rather than FindUserByName, and it has no flag
        /// for deleted users.
        /// </summary>
        public VelvovoUsergroup FindSsoUserByName(string name)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: FindSsoUserByName"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.FindSsoUserByName(name);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindSsoUserByName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the service's list of deleted users, a separate operation from FindAllUsers with
        /// isIncludeDelete set to true.
        /// </summary>
        public IList<VelvovoUsergroup> FindAllDeletedUsers()
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: FindAllDeletedUsers"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.FindAllDeletedUsers();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindAllDeletedUsers threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }

        /// <summary>
        /// The id-based lookup for deleted records. Callers must choose it instead of
        /// FindUserGroupById when the record may be deleted, since the repository does not fall
        /// back from one to the other.
        /// </summary>
        public VelvovoUsergroup FindDeletedUserGroupById(long id)
        {
            IDBUserGroupService mUserGroupDB = null;
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Class: DBUserGroupRepository function: FindDeletedUserGroupById"))
            {
                try
                {
                    mUserGroupDB = this.DBServiceFactory.CreateChannel();
                    return mUserGroupDB.FindDeletedUserGroupById(id);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindDeletedUserGroupById threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (mUserGroupDB != null)
                        mUserGroupDB.Dispose();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Adds no members; it ties DBBaseFactory to IDBUserGroupService so that it satisfies
    /// IDBUserGroupServiceFactory, the factory type named as this repository's base class argument.
    /// </summary>
    public class DBUserGroupServiceFactory : DBBaseFactory<IDBUserGroupService>, IDBUserGroupServiceFactory
    {
    }
}
