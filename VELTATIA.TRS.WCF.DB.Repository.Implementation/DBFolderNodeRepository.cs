/*
 * Handles folder node records through an IDBFolderNodeService channel requested from the
 * base-class factory on every call. Each public method opens a database run timer, forwards its
 * arguments to one service operation, logs and rethrows any exception, and disposes the channel in
 * finally. Most methods return the service result unchanged. GetFolderNodesbySubmission is the
 * only one that shapes the result, wrapping a returned DataTable in a new DataSet. The methods
 * share only the static logger and the base-class factory, so they do not depend on call order.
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
    /// The generic arguments fix the factory type and the IDBFolderNodeService contract that
    /// DBServiceFactory, inherited from DBBaseRepository, creates channels for.
    /// </summary>
    public class DBFolderNodeRepository : DBBaseRepository<IDBFolderNodeServiceFactory, IDBFolderNodeService>, IDBFolderNodeRepository
    {
        #region Fields

        /// <summary>
        /// GetCurrentMethod().DeclaringType in this static initializer resolves to
        /// DBFolderNodeRepository, so every log entry below is filed under that name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion


        public long? AddNew(EctdFoldernode param)
        {
            // The channel is declared outside try so finally can dispose it. It remains null when
            // CreateChannel throws, and the null-conditional call then skips disposal.
            IDBFolderNodeService dBFolderNodeService = null;
            // The timer's using block also covers channel creation and disposal, not just the
            // service call.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeRepository function: AddNew")) {


                try {
                    dBFolderNodeService = DBServiceFactory.CreateChannel();
                    return dBFolderNodeService.AddNew(param);


                }
                catch (Exception ex) {
                    Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFolderNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        /// <summary>
        /// The whole list goes to the service in one AddFolderNodes call over one channel, and the
        /// long? array comes back unchanged. How its entries line up with the input list is decided
        /// by the service, not here.
        /// </summary>
        public long?[] AddFolderNodes(IList<EctdFoldernode> folderNodes)
        {
            IDBFolderNodeService dBFolderNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeRepository function: AddFolderNodes")) {


                try {
                    dBFolderNodeService = DBServiceFactory.CreateChannel();
                    return dBFolderNodeService.AddFolderNodes(folderNodes);


                }
                catch (Exception ex) {
                    Log.Error("AddFolderNodes threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFolderNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        /// <summary>
        /// The key is forwarded unchecked, and the service's long? result is returned as given.
        /// </summary>
        public long? Delete(long param)
        {
            IDBFolderNodeService dBFolderNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeRepository function: Delete")) {


                try {
                    dBFolderNodeService = DBServiceFactory.CreateChannel();
                    return dBFolderNodeService.Delete(param);


                }
                catch (Exception ex) {
                    Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFolderNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        /// <summary>
        /// Update mirrors AddNew: one entity in, the service's nullable result out.
        /// </summary>
        public long? Update(EctdFoldernode param)
        {
            IDBFolderNodeService dBFolderNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeRepository function: Update")) {


                try {
                    dBFolderNodeService = DBServiceFactory.CreateChannel();
                    return dBFolderNodeService.Update(param);


                }
                catch (Exception ex) {
                    Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFolderNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        /// <summary>
        /// A null from the service's Find reaches the caller unchanged; no not-found exception is
        /// raised here.
        /// </summary>
        public EctdFoldernode Find(long param)
        {
            IDBFolderNodeService dBFolderNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeRepository function: Find")) {


                try {
                    dBFolderNodeService = DBServiceFactory.CreateChannel();
                    return dBFolderNodeService.Find(param);


                }
                catch (Exception ex) {
                    Log.Error("Find threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFolderNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        /// <summary>
        /// nodeGroupKey and templateNodeId are passed in that order. The single EctdFoldernode the
        /// service returns comes back as is, null included.
        /// </summary>
        public EctdFoldernode GetFolderNodesByNodeGroupAndTemplateNode(long nodeGroupKey, string templateNodeId)
        {
            IDBFolderNodeService dBFolderNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeRepository function: GetFolderNodesByNodeGroupAndTemplateNode")) {


                try {
                    dBFolderNodeService = DBServiceFactory.CreateChannel();
                    return dBFolderNodeService.GetFolderNodesByNodeGroupAndTemplateNode(nodeGroupKey, templateNodeId);


                }
                catch (Exception ex) {
                    Log.Error("GetFolderNodesByNodeGroupAndTemplateNode threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFolderNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        /// <summary>
        /// Keyed only by nodeGroupKey. The return type is one EctdFoldernode, not a collection.
        /// </summary>
        public EctdFoldernode GetFolderNodesbyNodeGroup(long nodeGroupKey)
        {
            IDBFolderNodeService dBFolderNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeRepository function: GetFolderNodesbyNodeGroup")) {


                try {
                    dBFolderNodeService = DBServiceFactory.CreateChannel();
                    return dBFolderNodeService.GetFolderNodesbyNodeGroup(nodeGroupKey);


                }
                catch (Exception ex) {
                    Log.Error("GetFolderNodesbyNodeGroup threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFolderNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        public DataSet GetFolderNodesbySubmission(long submissionKey)
        {
            IDBFolderNodeService dBFolderNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeRepository function: GetFolderNodesbySubmission")) {


                try {
                    dBFolderNodeService = DBServiceFactory.CreateChannel();



                    // The service operation used here yields a DataTable, so the DataSet is built
                    // locally and named dsFolderNode. Callers that look the set up by name depend
                    // on this string.
                    DataSet dataSet = new DataSet("dsFolderNode");




                    // The table from Query1DataTable becomes the set's only table. Tables.Add
                    // throws if that table is null or already belongs to another DataSet, and the
                    // catch below logs and rethrows that exception like any other.
                    dataSet.Tables.Add(dBFolderNodeService.Query1DataTable(submissionKey));




                    // The set is fully built before finally disposes the channel, so the returned
                    // in-memory object does not need the channel afterwards.
                    return dataSet;








                }
                catch (Exception ex) {
                    Log.Error("GetFolderNodesbySubmission threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFolderNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        /// <summary>
        /// includeParent and applicationId go to GetFolderNodes in that order.
        /// GetFolderNodesIncludePrimary below takes the same two arguments but calls a separate
        /// service operation.
        /// </summary>
        public DataSet GetFolderNodes(bool includeParent, long applicationId)
        {
            IDBFolderNodeService dBFolderNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeRepository function: GetFolderNodes")) {


                try {
                    dBFolderNodeService = DBServiceFactory.CreateChannel();
                    return dBFolderNodeService.GetFolderNodes(includeParent, applicationId);


                }
                catch (Exception ex) {
                    Log.Error("GetFolderNodes threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFolderNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        /// <summary>
        /// Same arguments and shape as GetFolderNodes. Only the service operation differs, and its
        /// DataSet is returned untouched.
        /// </summary>
        public DataSet GetFolderNodesIncludePrimary(bool includeParent, long applicationId)
        {
            IDBFolderNodeService dBFolderNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeRepository function: GetFolderNodesIncludePrimary")) {


                try {
                    dBFolderNodeService = DBServiceFactory.CreateChannel();
                    return dBFolderNodeService.GetFolderNodesIncludePrimary(includeParent, applicationId);


                }
                catch (Exception ex) {
                    Log.Error("GetFolderNodesIncludePrimary threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFolderNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        /// <summary>
        /// The service operation behind this method is named Execute2DataSet, not after the
        /// repository method. applicationId goes first and parentTemplateNodeId second.
        /// </summary>
        public DataSet GetFolderNodesbyParentTemplate(long applicationId, string parentTemplateNodeId)
        {
            IDBFolderNodeService dBFolderNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeRepository function: GetFolderNodesbyParentTemplate")) {


                try {
                    dBFolderNodeService = DBServiceFactory.CreateChannel();
                    return dBFolderNodeService.Execute2DataSet(applicationId, parentTemplateNodeId);


                }
                catch (Exception ex) {
                    Log.Error("GetFolderNodesbyParentTemplate threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFolderNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
        /// <summary>
        /// This differs from GetFolderNodesbyParentTemplate only in the service operation it calls,
        /// GetFolderNodesbyTemplate. The argument order is the same.
        /// </summary>
        public DataSet GetFolderNodesbyTemplate(long applicationId, string templateNodeId)
        {
            IDBFolderNodeService dBFolderNodeService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBFolderNodeRepository function: GetFolderNodesbyTemplate")) {


                try {
                    dBFolderNodeService = DBServiceFactory.CreateChannel();
                    return dBFolderNodeService.GetFolderNodesbyTemplate(applicationId, templateNodeId);


                }
                catch (Exception ex) {
                    Log.Error("GetFolderNodesbyTemplate threw exception: ", ex);
                    throw;
                }
                finally {
                    (dBFolderNodeService as IDisposable)?.Dispose();
                   
                }
            }
        }
    }
}
