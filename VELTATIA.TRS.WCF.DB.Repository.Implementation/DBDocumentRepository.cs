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
    /// Same pattern as DBDmsVersionRepository: one channel per call, closed in finally, with errors
    /// logged at Error and rethrown unchanged.
    /// </summary>
    public class DBDocumentRepository : DBBaseRepository<IDBDocumentServiceFactory, IDBDocumentService>, IDBDocumentRepository
    {
        /// <summary>
        /// Named after this class. The error texts match those of DBDmsVersionRepository, so the
        /// logger name is what tells them apart.
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(IpubDocument param)
        {
            // Stays null if CreateChannel throws, which the null check in finally relies on.
            IDBDocumentService dbDocumentService = null;

            // The timed span includes channel creation and disposal, because finally runs before
            // the timer is disposed.
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDocumentRepository function: AddNew")))
            {
                try
		        {
                    dbDocumentService = DBServiceFactory.CreateChannel();
                    // param and the returned value pass through unchecked, null included.
                    long? result = dbDocumentService.AddNew(param);

                    return result;

		        }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);

                    // A bare throw keeps the original stack trace.
                    throw;
                }
                finally
                {
                    // Closes the channel on both success and failure.
                    if (dbDocumentService != null)
                        dbDocumentService.Dispose();
                }
            }
        }


        public IpubDocument Find(long param)
        {
            IDBDocumentService dbDocumentService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDocumentRepository function: Find")))
            {
                try
		        {
                    dbDocumentService = DBServiceFactory.CreateChannel();

                    // A null result goes straight to the caller.
                    IpubDocument result = dbDocumentService.Find(param);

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
                    if (dbDocumentService != null)
                        dbDocumentService.Dispose();
                }
            }            
        }


        public long? Update(IpubDocument param)
        {
            IDBDocumentService dbDocumentService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDocumentRepository function: Update")))
            {
                try
		        {
                    dbDocumentService = DBServiceFactory.CreateChannel();

                    long? result = dbDocumentService.Update(param);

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
                    if (dbDocumentService != null)
                        dbDocumentService.Dispose();
                }
            }
        }


        public long? Delete(long param)
        {
            IDBDocumentService dbDocumentService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDocumentRepository function: Delete")))
            {
                try
		        {
                    dbDocumentService = DBServiceFactory.CreateChannel();

                    long? result = dbDocumentService.Delete(param);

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
                    if (dbDocumentService != null)
                        dbDocumentService.Dispose();
                }
            }
        }


        public DataSet GetAllDocuments()
        {
            IDBDocumentService dbDocumentService = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBDocumentRepository function: GetAllDocuments")))
            {
                try
		        {
                    dbDocumentService = DBServiceFactory.CreateChannel();

                    // No key or filter is sent; whatever the service returns comes back in one
                    // DataSet.
                    DataSet result = dbDocumentService.GetAllDocuments();

                    return result;
		        }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllDocuments threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dbDocumentService != null)
                        dbDocumentService.Dispose();
                }
            }
        }
    }
}
