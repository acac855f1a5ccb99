/*
 * Forwards metadata reads and writes to a service obtained from the inherited DBServiceFactory.
 * Each public method calls one service operation and returns its result unchanged. Every method
 * runs the same sequence: open a database-run timer, create the service, make the call, dispose
 * the service in finally, then close the timer as the using block ends. Any exception is logged at
 * error level under the method's name and rethrown as is. Nothing is shared between calls apart
 * from the static logger and the inherited factory, because each call asks the factory for a
 * service and disposes it before returning, so the methods have no required order. Three methods
 * reshape their input: two join key lists into comma-separated text and one turns a bool into 1 or
 * 0.
 */
#region System Defined Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
#endregion

#region User Defined Namespaces
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
#endregion


namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// The generic base supplies the factory that every method here uses as DBServiceFactory, and
    /// the two type arguments fix which factory and service contract that is.
    /// </summary>
    public class DBEctdMetaDataRepository : DBBaseRepository<IDBEctdMetaDataServiceFactory, IDBEctdMetaDataService>, IDBEctdMetaDataRepository
    {
        #region Private Fields

        /// <summary>
        /// One static logger serves all instances and is named after the declaring type found
        /// through reflection, so entries carry this class's full name without a hard-coded string.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public Methods

        public long? AddNew(EctdMetadata param)
        {
            // Declared outside the try so the finally block can reach it. It stays null if
            // CreateChannel throws, which is why the finally checks for null before disposing.
            IDBEctdMetaDataService dbService = null;

            // The timer is disposed when the using block ends, after the finally has disposed the
            // service, so the measured time covers service creation, the call and the dispose. The
            // label names the method, so it must be edited whenever this pattern is copied for a
            // new method.
            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: AddNew"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The nullable id from the service is returned as is, so a null reaches the
                    // caller with no conversion here.
                    return dbService.AddNew(param);
                }
                catch (Exception e)
                {
                    // The level check skips the Log.Error call entirely when error logging is
                    // switched off.
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", e);
                    // A bare throw rethrows the same exception with its original stack trace, so
                    // callers see the service's failure rather than a wrapped one.
                    throw;
                }
                finally
                {
                    // Runs on both success and failure, so the service is disposed whether the
                    // call returned or threw.
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards the key unchanged and returns the service's nullable result directly.
        /// </summary>
        public long? Delete(long param)
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: Delete"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Delete(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// The returned object is not checked, so a key that matches no record reaches the caller
        /// in whatever form the service returns it.
        /// </summary>
        public EctdMetadata Find(long param)
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: Find"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Find(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// The metadata name is passed through without validation, so a null or empty name is sent
        /// to the service exactly as given.
        /// </summary>
        public IList<string> GetMetaDataList(string metadataName)
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: GetMetaDataList"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.GetMetaDataList(metadataName);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetMetaDataList threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Follows the same flow as AddNew but forwards to the service's Update, and the nullable
        /// result is returned untouched.
        /// </summary>
        public long? Update(EctdMetadata param)
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: Update"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Update(param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// The public name differs from the service operation it calls, Query1DataSet. Several
        /// methods below are renamed the same way, so trace a call by the service member it invokes
        /// rather than by this method's name.
        /// </summary>
        public DataSet RetrieveMetadatabyName(string metadataName)
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: RetrieveMetadatabyName"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Query1DataSet(metadataName);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("RetrieveMetadatabyName threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        public long UpdateHiddenByValue(bool isHidden, string metadataValue)
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: UpdateHiddenByValue"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    // The flag is sent as an integer rather than a bool. For example, isHidden
                    // true with value "A" yields IsHidden = 1 and MetaDataValue = "A". These key
                    // strings are the only names the service receives for the two values.
                    IDictionary<string, object> attributes = new Dictionary<string, object> { { "IsHidden", (isHidden ? 1 : 0) }, { "MetaDataValue", metadataValue } };
                    return dbService.UpdateObject(attributes);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateHiddenByValue threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        public IEnumerable<string> GetApplicationNumbers(IEnumerable<long> nodegroupKeys, string appNumberName)
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: GetApplicationNumbers"))
            {
                try
                {
                    // The keys are flattened into one comma-separated string, so 3, 7 and 12
                    // become "3,7,12", and an empty sequence gives an empty string. A null
                    // sequence makes string.Join throw before any service is created, and the
                    // catch below logs that exception.
                    string nodeGroupKeysList = string.Join(",", nodegroupKeys);

                    dbService = DBServiceFactory.CreateChannel();
                    // Cast is deferred, so elements are converted to string only when the caller
                    // enumerates the result, after the service has been disposed. An element that
                    // is not a string therefore raises InvalidCastException at the caller and is
                    // not logged by this method.
                    return dbService.Query2ArrayList(nodeGroupKeysList, appNumberName).Cast<string>();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetApplicationNumbers threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }
        #endregion

        #region IEctdMetaDataDBAccess Members

        /// <summary>
        /// Both arguments go to Query2DataSet in the same order. The bool is forwarded as a bool
        /// here, unlike UpdateHiddenByValue, which converts its flag to 1 or 0.
        /// </summary>
        public DataSet GetMetadatasByIncludeParentAndApplicationId(bool includeParent, long applicationId)
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: GetMetadatasByIncludeParentAndApplicationId"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Query2DataSet(includeParent, applicationId);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetMetadatasByIncludeParentAndApplicationId threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards to Execute2DataSet rather than a Query method, and the template node id travels
        /// as a string that is not parsed here.
        /// </summary>
        public DataSet GetMetadatasbyParentTemplate(long applicationId, string parentTemplateNodeId)
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: GetMetadatasbyParentTemplate"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Execute2DataSet(applicationId, parentTemplateNodeId);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetMetadatasbyParentTemplate threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards to the service member of the same name, passing the application id and then the
        /// template node id.
        /// </summary>
        public DataSet GetMetadatas(long applicationId, string templateNodeId)
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: GetMetadatas"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.GetMetadatas(applicationId, templateNodeId);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetMetadatas threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// All three strings are passed to Query3DataSet in the order application name, sequence
        /// number, leaf title, and none of them is checked or trimmed here.
        /// </summary>
        public DataSet GetELNERENMetaDataForReport(string applicationName, string sequenceNumber, string leafTitle)
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: GetELNERENMetaDataForReport"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Query3DataSet(applicationName, sequenceNumber, leafTitle);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetELNERENMetaDataForReport threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// This is the one method here that returns a DataTable rather than a DataSet. The table
        /// comes from Query2DataTable, which receives the drug and application type exactly as
        /// given.
        /// </summary>
        public DataTable GetApplicationMetaDataForReport(string drug, string applicationType)
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: GetApplicationMetaDataForReport"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.Query2DataTable(drug, applicationType);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetApplicationMetaDataForReport threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes no arguments and returns the service's full result set unchanged.
        /// </summary>
        public DataSet GetAllEctdSubmissionMetaDatas()
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: GetAllEctdSubmissionMetaDatas"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.GetAllEctdSubmissionMetaDatas();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllEctdSubmissionMetaDatas threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Unlike GetApplicationNumbers, this method passes the key sequence to the service as a
        /// sequence rather than joining it into text, and it returns the int result directly.
        /// </summary>
        public int GetFirstSequenceNumber(IEnumerable<long> submissionKeys, string sequenceNumberMDName)
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: GetFirstSequenceNumber"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.GetFirstSequenceNumber(submissionKeys, sequenceNumberMDName);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetFirstSequenceNumber threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Takes the same arguments as GetMetadatasByIncludeParentAndApplicationId but forwards
        /// them to GetMetadatasIncludePrimary on the service.
        /// </summary>
        public DataSet GetMetadatasIncludePrimary(bool includeParent, long applicationId)
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: GetMetadatasIncludePrimary"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.GetMetadatasIncludePrimary(includeParent, applicationId);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetMetadatasIncludePrimary threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        public IEnumerable<string> GetCrossRefApplicationNumbers(IEnumerable<long> templateKeys, string metaDataName)
        {
            IDBEctdMetaDataService dbService = null;
            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: GetCrossRefApplicationNumbers"))
            {
                try
                {
                    // Joins the template keys the same way GetApplicationNumbers joins its keys,
                    // so 5 and 9 become "5,9", before any service is created.
                    string templateKeysList = string.Join(",", templateKeys);

                    dbService = DBServiceFactory.CreateChannel();
                    // As in GetApplicationNumbers, the cast to string runs only when the result is
                    // enumerated, which is after the service has been disposed.
                    return dbService.Execute2ArrayList(templateKeysList, metaDataName).Cast<string>();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetCrossRefApplicationNumbers threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }

        /// <summary>
        /// Forwards the name and region to QueryMetadata2DataSet, and neither value is validated
        /// here.
        /// </summary>
        public DataSet RetrieveMetadatabyName2Params(string metadataName, string region)
        {
            IDBEctdMetaDataService dbService = null;

            using (var dbTimer = Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Class: DBEctdMetaDataRepository function: RetrieveMetadatabyName2Params"))
            {
                try
                {
                    dbService = DBServiceFactory.CreateChannel();
                    return dbService.QueryMetadata2DataSet(metadataName, region);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("RetrieveMetadatabyName2Params threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dbService != null) dbService.Dispose();
                }
            }
        }
        #endregion
    }
}
