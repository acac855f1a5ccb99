/*
 * Wraps each node-group data operation in a short-lived service channel: every public method asks
 * DBServiceFactory for a new IDBNodeGroupService channel, forwards its arguments unchanged to one
 * method on it, and hands back that method's result. Each call runs inside a database run timer
 * bound to the class logger, so the timing covers channel creation, the remote call and disposal.
 * Failures are logged at error level and rethrown, and the channel is disposed in finally whether
 * the call succeeded or not. No state is kept between calls apart from the static logger, so the
 * methods can be called in any order.
 */
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Concrete repository for node groups; the generic arguments to DBBaseRepository fix the
    /// channel factory type and service contract, and the DBServiceFactory member used by every
    /// method is inherited from that base.
    /// </summary>
    public class DBNodeGroupRepository
          : DBBaseRepository<IDBNodeGroupServiceFactory, IDBNodeGroupService>, IDBNodeGroupRepository
    {
        #region region=Members

        /// <summary>
        /// Initialised in the type initializer, so GetCurrentMethod returns that initializer and
        /// DeclaringType is DBNodeGroupRepository; the logger is therefore named after this class
        /// and shared by all instances.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
        /// <summary>
        /// Fetches one node group by key. The same pattern repeats in every method below: keep the
        /// local null until the channel exists, time the whole exchange, log and rethrow on
        /// failure, and dispose in finally.
        /// </summary>
        public EctdNodegroup Find(long param)
        {
            // Starts null so the finally block can tell whether CreateChannel got far enough to
            // return a channel; if it threw, there is nothing to dispose.
            IDBNodeGroupService methodRuntime = null;
            // The timer is disposed at the end of this using block, after the finally below has
            // run, so the measured time includes channel setup and teardown as well as the call
            // itself.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeGroupRepository function: Find"))
            {
                try
                {
                    // A new channel is created on every call and never reused, so no channel
                    // outlives one operation.
                    methodRuntime = DBServiceFactory.CreateChannel();
                    // The result is evaluated before the finally block disposes the channel, so
                    // the returned entity is already in hand when the channel closes.
                    return methodRuntime.Find(param);
                }
                catch (Exception ex)
                {
                    // Catches every exception type, including faults raised by the channel or by
                    // the service behind it.
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", ex);
                    // A bare throw keeps the original stack trace, so callers see the service
                    // failure rather than one raised here.
                    throw;
                }
                finally
                {
                    // Runs on success and on failure alike; the cast reaches Dispose through
                    // IDisposable, so the object returned by CreateChannel must implement that
                    // interface.
                    if (methodRuntime != null) ((IDisposable)methodRuntime).Dispose();
                }
            }
        }

        /// <summary>
        /// Passes the new node group to the service and returns its nullable long result unchanged;
        /// this layer gives no meaning to a null return.
        /// </summary>
        public long? AddNew(EctdNodegroup param)
        {
            IDBNodeGroupService methodRuntime = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeGroupRepository function: AddNew"))
            {
                try
                {
                    methodRuntime = DBServiceFactory.CreateChannel();
                    return methodRuntime.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (methodRuntime != null) ((IDisposable)methodRuntime).Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes by key through the service; the nullable result is passed back exactly as the
        /// service returns it.
        /// </summary>
        public long? Delete(long param)
        {
            IDBNodeGroupService methodRuntime = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeGroupRepository function: Delete"))
            {
                try
                {
                    methodRuntime = DBServiceFactory.CreateChannel();
                    return methodRuntime.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (methodRuntime != null) ((IDisposable)methodRuntime).Dispose();
                }
            }
        }

        /// <summary>
        /// Sends the changed node group to the service's Update and returns its nullable long
        /// result without inspecting it.
        /// </summary>
        public long? Update(EctdNodegroup param)
        {
            IDBNodeGroupService methodRuntime = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeGroupRepository function: Update"))
            {
                try
                {
                    methodRuntime = DBServiceFactory.CreateChannel();
                    return methodRuntime.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (methodRuntime != null) ((IDisposable)methodRuntime).Dispose();
                }
            }
        }

        /// <summary>
        /// Counts node groups for the three keys by forwarding them, in the same order, to
        /// Query3Int32; the int that method returns is the result.
        /// </summary>
        public int TotalNodeGroups(long nodeGroupKey, long submissionKey, long templateKey)
        {
            IDBNodeGroupService methodRuntime = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeGroupRepository function: TotalNodeGroups"))
            {
                try
                {
                    methodRuntime = DBServiceFactory.CreateChannel();
                    return methodRuntime.Query3Int32(nodeGroupKey, submissionKey, templateKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("TotalNodeGroups threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (methodRuntime != null) ((IDisposable)methodRuntime).Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the service's DataSet for the application, with includeParent passed through
        /// untouched; no rows are filtered or reshaped here.
        /// </summary>
        public DataSet GetNodeGroupsIncludePrimarySubmission(bool includeParent, long applicationId)
        {
            IDBNodeGroupService methodRuntime = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeGroupRepository function: GetNodeGroupsIncludePrimarySubmission"))
            {
                try
                {
                    methodRuntime = DBServiceFactory.CreateChannel();
                    return methodRuntime.GetNodeGroupsIncludePrimarySubmission(includeParent, applicationId);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetNodeGroupsIncludePrimarySubmission threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (methodRuntime != null) ((IDisposable)methodRuntime).Dispose();
                }
            }
        }

        /// <summary>
        /// Same shape as the previous method, but the call goes to GetPrimaryNodeGroups.
        /// </summary>
        public DataSet GetPrimaryNodeGroups(bool includeParent, long applicationId)
        {
            IDBNodeGroupService methodRuntime = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeGroupRepository function: GetPrimaryNodeGroups"))
            {
                try
                {
                    methodRuntime = DBServiceFactory.CreateChannel();
                    return methodRuntime.GetPrimaryNodeGroups(includeParent, applicationId);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPrimaryNodeGroups threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (methodRuntime != null) ((IDisposable)methodRuntime).Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards the application id and parent template node id, in that order, to
        /// Execute2DataSet rather than to a method of the same name; the string is passed as given,
        /// null or empty included.
        /// </summary>
        public DataSet GetNodeGroupsbyParentTemplate(long applicationId, string parentTemplateNodeId)
        {
            IDBNodeGroupService methodRuntime = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeGroupRepository function: GetNodeGroupsbyParentTemplate"))
            {
                try
                {
                    methodRuntime = DBServiceFactory.CreateChannel();
                    return methodRuntime.Execute2DataSet(applicationId, parentTemplateNodeId);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetNodeGroupsbyParentTemplate threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (methodRuntime != null) ((IDisposable)methodRuntime).Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards both arguments to GetNodeGroups and returns its DataSet as it comes.
        /// </summary>
        public DataSet GetNodeGroups(long applicationId, string templateNodeId)
        {
            IDBNodeGroupService methodRuntime = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeGroupRepository function: GetNodeGroups"))
            {
                try
                {
                    methodRuntime = DBServiceFactory.CreateChannel();
                    return methodRuntime.GetNodeGroups(applicationId, templateNodeId);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetNodeGroups threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (methodRuntime != null) ((IDisposable)methodRuntime).Dispose();
                }
            }
        }

        /// <summary>
        /// Passes includeParent and the application id to the service method of the same name and
        /// returns its DataSet unchanged.
        /// </summary>
        public DataSet GetSpecialNodeGroupsIncludePrimarySubmission(bool includeParent, long applicationId)
        {
            IDBNodeGroupService methodRuntime = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeGroupRepository function: GetSpecialNodeGroupsIncludePrimarySubmission"))
            {
                try
                {
                    methodRuntime = DBServiceFactory.CreateChannel();
                    return methodRuntime.GetSpecialNodeGroupsIncludePrimarySubmission(includeParent, applicationId);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSpecialNodeGroupsIncludePrimarySubmission threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (methodRuntime != null) ((IDisposable)methodRuntime).Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards the application id and parent template node id to the matching service method;
        /// the returned DataSet is not touched here.
        /// </summary>
        public DataSet GetPrimaryNodeGroupsbyParentTemplate(long applicationId, string parentTemplateNodeId)
        {
            IDBNodeGroupService methodRuntime = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeGroupRepository function: GetPrimaryNodeGroupsbyParentTemplate"))
            {
                try
                {
                    methodRuntime = DBServiceFactory.CreateChannel();
                    return methodRuntime.GetPrimaryNodeGroupsbyParentTemplate(applicationId, parentTemplateNodeId);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPrimaryNodeGroupsbyParentTemplate threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (methodRuntime != null) ((IDisposable)methodRuntime).Dispose();
                }
            }
        }

        /// <summary>
        /// Looks up primary node groups by template through the service, passing both arguments in
        /// order and returning the DataSet unchanged.
        /// </summary>
        public DataSet GetPrimaryNodeGroupsByTemplate(long applicationId, string templateNodeId)
        {
            IDBNodeGroupService methodRuntime = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNodeGroupRepository function: GetPrimaryNodeGroupsByTemplate"))
            {
                try
                {
                    methodRuntime = DBServiceFactory.CreateChannel();
                    return methodRuntime.GetPrimaryNodeGroupsByTemplate(applicationId, templateNodeId);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPrimaryNodeGroupsByTemplate threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (methodRuntime != null) ((IDisposable)methodRuntime).Dispose();
                }
            }
        }

    }

}
