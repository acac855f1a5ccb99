using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Each method here opens its own channel, makes one service call and closes the channel, so no
    /// channel is shared between calls. Nothing is validated or retried here; failures are logged
    /// at Error and rethrown.
    /// </summary>
    public class DBDmsVersionRepository : DBBaseRepository<IDBDmsVersionServiceFactory, IDBDmsVersionService>, IDBDmsVersionRepository
    {
        /// <summary>
        /// Named after this class. That name is what separates its "AddNew threw exception" entries
        /// from the identical text logged by DBDocumentRepository.
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(VelvovoDmsversion param)
        {
            // Declared before try so that finally can reach it. It stays null when CreateChannel
            // throws, and the null check in finally depends on that.
            IDBDmsVersionService dbDmsVersionService = null;

            // The timer is disposed after finally runs, so the logged time covers channel
            // creation, the remote call, any error logging and channel disposal. String.Format
            // gets no arguments here, so the text passes through as is, but a brace in it would
            // make the call throw.
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDmsVersionRepository function: AddNew")))
            {
                try
		        {
                    dbDmsVersionService = DBServiceFactory.CreateChannel();
                    // param is forwarded unchecked, so a null reaches the service. The result,
                    // null included, goes back to the caller unchanged.
                    long? result = dbDmsVersionService.AddNew(param);

                    return result;

		        }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);

                    // A bare throw keeps the original stack trace, so callers see the service's
                    // own exception rather than a wrapped one.
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, so the channel is closed before the result
                    // is returned or the exception leaves.
                    if (dbDmsVersionService != null)
                        dbDmsVersionService.Dispose();
                }
            }
        }


        public VelvovoDmsversion Find(long param)
        {
            IDBDmsVersionService dbDmsVersionService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDmsVersionRepository function: Find")))
            {
                try
		        {
                    dbDmsVersionService = DBServiceFactory.CreateChannel();

                    // There is no null check on the result; when the service returns null, the
                    // caller gets null.
                    VelvovoDmsversion result = dbDmsVersionService.Find(param);

                    return result;
		        }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dbDmsVersionService != null)
                        dbDmsVersionService.Dispose();
                }
            }            
        }


        public long? Update(VelvovoDmsversion param)
        {
            IDBDmsVersionService dbDmsVersionService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDmsVersionRepository function: Update")))
            {
                try
		        {
                    dbDmsVersionService = DBServiceFactory.CreateChannel();

                    // Same contract as AddNew: neither param nor the returned value is checked.
                    long? result = dbDmsVersionService.Update(param);

                    return result;
		        }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dbDmsVersionService != null)
                        dbDmsVersionService.Dispose();
                }
            }
        }


        public long? Delete(long param)
        {
            IDBDmsVersionService dbDmsVersionService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDmsVersionRepository function: Delete")))
            {
                try
		        {
                    dbDmsVersionService = DBServiceFactory.CreateChannel();

                    // The returned value comes straight from the service, and this layer gives it
                    // no meaning.
                    long? result = dbDmsVersionService.Delete(param);

                    return result;
		        }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dbDmsVersionService != null)
                        dbDmsVersionService.Dispose();
                }
            }
        }


        public DataSet GetAllDmsVersionByDocumentKey(long documentkey)
        {
            IDBDmsVersionService dbDmsVersionService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDmsVersionRepository function: GetAllDmsVersionByDocumentKey")))
            {
                try
		        {
                    dbDmsVersionService = DBServiceFactory.CreateChannel();

                    // The DataSet arrives from a single call, and this method neither pages nor
                    // filters it.
                    DataSet result = dbDmsVersionService.GetAllDmsVersionByDocumentKey(documentkey);

                    return result;
		        }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllDmsVersionByDocumentKey threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dbDmsVersionService != null)
                        dbDmsVersionService.Dispose();
                }
            }
        }


        public VelvovoDmsversion GetDmsVersionByDocumentWithVersionId(long documentkey, string versionId)
        {
            IDBDmsVersionService dbDmsVersionService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDmsVersionRepository function: GetDmsVersionByDocumentWithVersionId")))
            {
                try
		        {
                    dbDmsVersionService = DBServiceFactory.CreateChannel();

                    // versionId is forwarded as given, including null or empty, and matching is
                    // left entirely to the service.
                    VelvovoDmsversion result = dbDmsVersionService.GetDmsVersionByDocumentWithVersionId(documentkey, versionId);

                    return result;
		        }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsVersionByDocumentWithVersionId threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dbDmsVersionService != null)
                        dbDmsVersionService.Dispose();
                }
            }
        }


        public VelvovoDmsversion GetDmsVersionByDocumentWithLabel(long documentKey, string versionLabel)
        {
            IDBDmsVersionService dbDmsVersionService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDmsVersionRepository function: GetDmsVersionByDocumentWithLabel")))
            {
                try
		        {
                    dbDmsVersionService = DBServiceFactory.CreateChannel();

                    // versionLabel is forwarded as given, including null or empty.
                    VelvovoDmsversion result = dbDmsVersionService.GetDmsVersionByDocumentWithLabel(documentKey, versionLabel);

                    return result;
		        }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsVersionByDocumentWithLabel threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dbDmsVersionService != null)
                        dbDmsVersionService.Dispose();
                }
            }
        }


        /// <summary>
        /// Gets the versionsby application.
        /// </summary>
        /// <param name="applicationId">The application id.</param>
        /// <returns></returns>
        public DataSet GetVersionsbyApplication(long applicationId)
        {
            IDBDmsVersionService dbDmsVersionService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDmsVersionRepository function: GetVersionsbyApplication")))
            {
                try
		        {
                    dbDmsVersionService = DBServiceFactory.CreateChannel();

                    // Backed by the service operation Query1DataSet. Search for that name, not
                    // this method's, when tracing the query.
                    DataSet result = dbDmsVersionService.Query1DataSet(applicationId);

                    return result;
		        }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetVersionsbyApplication threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dbDmsVersionService != null)
                        dbDmsVersionService.Dispose();
                }
            }
        }


        public DataSet GetVersionsIncludePrimarybyApplication(long applicationId)
        {
            IDBDmsVersionService dbDmsVersionService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDmsVersionRepository function: GetVersionsIncludePrimarybyApplication")))
            {
                try
		        {
                    dbDmsVersionService = DBServiceFactory.CreateChannel();

                    DataSet result = dbDmsVersionService.GetVersionsIncludePrimarybyApplication(applicationId);

                    return result;
		        }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetVersionsIncludePrimarybyApplication threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dbDmsVersionService != null)
                        dbDmsVersionService.Dispose();
                }
            }
        }


        /// <summary>
        /// Gets the versionsby parent template.
        /// </summary>
        /// <param name="applicationId">The application id.</param>
        /// <param name="parentTemplateNodeId">The parent template node id.</param>
        /// <returns></returns>
        public DataSet GetVersionsbyParentTemplate(long applicationId, string parentTemplateNodeId)
        {
            IDBDmsVersionService dbDmsVersionService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDmsVersionRepository function: GetVersionsbyParentTemplate")))
            {
                try
		        {
                    dbDmsVersionService = DBServiceFactory.CreateChannel();

                    // Backed by Query2DataSet; parentTemplateNodeId is forwarded as given,
                    // including null.
                    DataSet result = dbDmsVersionService.Query2DataSet(applicationId, parentTemplateNodeId);

                    return result;
		        }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetVersionsbyParentTemplate threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dbDmsVersionService != null)
                        dbDmsVersionService.Dispose();
                }
            }
        }


        /// <summary>
        /// Gets the versionsby template.
        /// </summary>
        /// <param name="applicationId">The application id.</param>
        /// <param name="templateNodeId">The template node id.</param>
        /// <returns></returns>
        public DataSet GetVersionsbyTemplate(long applicationId, string templateNodeId)
        {
            IDBDmsVersionService dbDmsVersionService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDmsVersionRepository function: GetVersionsbyTemplate")))
            {
                try
		        {
                    dbDmsVersionService = DBServiceFactory.CreateChannel();

                    // Backed by Execute2DataSet; templateNodeId is forwarded as given, including
                    // null.
                    DataSet result = dbDmsVersionService.Execute2DataSet(applicationId, templateNodeId);

                    return result;
		        }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetVersionsbyTemplate threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dbDmsVersionService != null)
                        dbDmsVersionService.Dispose();
                }
            }
        }
    }
}
