/*
 * Handles filter node records by forwarding each request to an IDBFilterNodeService channel
 * obtained per call. Every public method opens a database run timer and asks the factory inherited
 * from DBBaseRepository for a channel through CreateChannel. It then forwards its arguments to one
 * service operation and returns that result unchanged. Any exception is logged with the method
 * name and rethrown, and the channel is disposed in finally whether the call succeeded or failed.
 * No channel is kept between calls, so the methods share only the static logger and the base-class
 * factory and can be called in any order.
 */
#region Usings


using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Core.Interface;

using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Core;


#endregion




namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// The generic arguments tell DBBaseRepository which factory type to hold and which service
    /// contract that factory produces. DBServiceFactory, used in every method below, is not
    /// declared here and comes from that base.
    /// </summary>
    public class DBFilterNodeRepository : DBBaseRepository<IDBFilterNodeServiceFactory, IDBFilterNodeService>, IDBFilterNodeRepository
    {
        #region Fields

        /// <summary>
        /// Inside this static initializer, GetCurrentMethod().DeclaringType resolves to
        /// DBFilterNodeRepository, so log entries are filed under this class's name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion


        public long? AddNew(EctdFilternode param)
        {
            // The variable is declared before try so that finally can reach it. It stays null if
            // CreateChannel throws, and the null-conditional Dispose then does nothing.
            IDBFilterNodeService dBFilterNodeService = null;
            // The using scope encloses channel creation, the service call and the disposal in
            // finally, so the timed span covers all three. The label names the method being timed.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFilterNodeRepository function: AddNew")) {


                try {
                    dBFilterNodeService = DBServiceFactory.CreateChannel();
                    // The service's long? result is returned as is, null included; param is not
                    // checked here.
                    return dBFilterNodeService.AddNew(param);


                }
                catch (Exception ex) {
                    Log.Error("AddNew threw exception: ", ex);
                    // A bare throw after logging keeps the original stack trace for the caller.
                    throw;
                }
                finally {
                    (dBFilterNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        public long? Delete(long param)
        {
            IDBFilterNodeService dBFilterNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFilterNodeRepository function: Delete")) {


                try {
                    dBFilterNodeService = DBServiceFactory.CreateChannel();
                    return dBFilterNodeService.Delete(param);


                }
                catch (Exception ex) {
                    Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFilterNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        /// <summary>
        /// Unlike Delete, this returns a non-nullable long, taken straight from DeleteObject.
        /// </summary>
        public long DeleteByFilterKeyAndTemplateNodeId(long filterKey, string templateNodeId)
        {
            IDBFilterNodeService dBFilterNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFilterNodeRepository function: DeleteByFilterKeyAndTemplateNodeId")) {


                try {
                    dBFilterNodeService = DBServiceFactory.CreateChannel();
                    // Both conditions travel in one dictionary whose keys are the names the
                    // service receives, so their spelling, including the capital ID in
                    // TemplateNodeID, must stay as is. For example, filterKey 12 and
                    // templateNodeId "m1" send {FilterKey: 12, TemplateNodeID: "m1"}, with 12
                    // boxed as a long.
                    Dictionary<string, object> dictionary = new Dictionary<string, object> {
                        { "FilterKey", filterKey },
                        { "TemplateNodeID", templateNodeId }
                    };
                    return dBFilterNodeService.DeleteObject(dictionary);


                }
                catch (Exception ex) {
                    Log.Error("DeleteByFilterKeyAndTemplateNodeId threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFilterNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        public EctdFilternode Find(long param)
        {
            IDBFilterNodeService dBFilterNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFilterNodeRepository function: Find")) {


                try {
                    dBFilterNodeService = DBServiceFactory.CreateChannel();
                    return dBFilterNodeService.Find(param);


                }
                catch (Exception ex) {
                    Log.Error("Find threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFilterNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        public DataSet GetFilterNodes(long filterKey)
        {
            IDBFilterNodeService dBFilterNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFilterNodeRepository function: GetFilterNodes")) {


                try {
                    dBFilterNodeService = DBServiceFactory.CreateChannel();
                    // This reaches the service through Query1DataSet, with filterKey as its only
                    // argument, and the DataSet comes back without inspection.
                    return dBFilterNodeService.Query1DataSet(filterKey);


                }
                catch (Exception ex) {
                    Log.Error("GetFilterNodes threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFilterNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        public long? Update(EctdFilternode param)
        {
            IDBFilterNodeService dBFilterNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFilterNodeRepository function: Update")) {


                try {
                    dBFilterNodeService = DBServiceFactory.CreateChannel();
                    // Update follows the same pattern as AddNew; a null result from the service is
                    // passed straight through.
                    return dBFilterNodeService.Update(param);


                }
                catch (Exception ex) {
                    Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFilterNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
    }
}
