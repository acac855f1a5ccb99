using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using Unity;
using log4net;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Logging.Timer;
using System.Reflection;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{

    public class DBDmsDocumentRepository : DBBaseRepository<IDBDmsDocumentServiceFactory, IDBDmsDocumentService>, IDBDmsDocumentRepository
    {
        #region Properties
        private const String MinCreatedDateKey = "MinCreatedDate";
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<ICacheFactory> CacheFactory
        {
            get;
            set;
        }

        protected ICacheManager CacheManager
        {
            get
            {
                return CacheFactory().GetCacheManager(typeof(DBDmsDocumentRepository).FullName);
            }
        }

        private Object MinCreatedDateCache
        {
            get
            {
                return CacheManager.GetData(MinCreatedDateKey);
            }
            set
            {
                CacheManager.AddOrUpdatePermanently(MinCreatedDateKey, value);
            }
        }
        #endregion


        #region Implementation of IDBDmsDocumentRepository
        public long? AddNew(VelvovoDmsdocument param)
        {
            IDBDmsDocumentService TemService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsDocumentRepository function: AddNew"))
            {
                try
                {
                    TemService = DBServiceFactory.CreateChannel();
                    return TemService.AddNew(param);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (TemService is IDisposable)
                    {
                        TemService.Dispose();
                    }
                }
            }
        }

        public VelvovoDmsdocument Find(Int64 param)
        {
            IDBDmsDocumentService TemService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsDocumentRepository function: Find"))
            {
                try
                {
                    TemService = DBServiceFactory.CreateChannel();
                    return TemService.Find(param);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (TemService is IDisposable)
                    {
                        TemService.Dispose();
                    }
                }
            }
        }

        public long? Update(VelvovoDmsdocument param)
        {
            IDBDmsDocumentService TemService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsDocumentRepository function: Update"))
            {
                try
                {
                    TemService = DBServiceFactory.CreateChannel();
                    return TemService.Update(param);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (TemService is IDisposable)
                    {
                        TemService.Dispose();
                    }
                }
            }
        }


        public long? Delete(long param)
        {
            IDBDmsDocumentService TemService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsDocumentRepository function: Delete"))
            {
                try
                {
                    TemService = DBServiceFactory.CreateChannel();
                    return TemService.Delete(param);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (TemService is IDisposable)
                    {
                        TemService.Dispose();
                    }
                }
            }
        }

        public VelvovoDmsdocument FindDmsDocumenByContent(String dms, String volume, String initialId)
        {
            IDBDmsDocumentService TemService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsDocumentRepository function: FindDmsDocumenByContent"))
            {
                try
                {
                    TemService = DBServiceFactory.CreateChannel();
                    return TemService.FindDmsDocumenByContent(dms, volume, initialId);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FindDmsDocumenByContent threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (TemService is IDisposable)
                    {
                        TemService.Dispose();
                    }
                }
            }
        }

        public DataSet GetAllDocumentsbyApplication(long applicationId)
        {
            IDBDmsDocumentService TemService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsDocumentRepository function: GetAllDocumentsbyApplication"))
            {
                try
                {
                    TemService = DBServiceFactory.CreateChannel();
                    return TemService.Query1DataSet(applicationId);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllDocumentsbyApplication threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (TemService is IDisposable)
                    {
                        TemService.Dispose();
                    }
                }
            }
        }

        public DataSet GetDocumentsIncludePrimaryByApplication(long applicationId)
        {
            IDBDmsDocumentService TemService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsDocumentRepository function: GetDocumentsIncludePrimaryByApplication"))
            {
                try
                {
                    TemService = DBServiceFactory.CreateChannel();
                    return TemService.GetDocumentsIncludePrimaryByApplication(applicationId);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDocumentsIncludePrimaryByApplication threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (TemService is IDisposable)
                    {
                        TemService.Dispose();
                    }
                }
            }
        }

        public DataSet GetAllDocumentsbyParentTemplate(long applicationId, String parentTemplateNodeId)
        {
            IDBDmsDocumentService TemService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsDocumentRepository function: GetAllDocumentsbyParentTemplate"))
            {
                try
                {
                    TemService = DBServiceFactory.CreateChannel();
                    return TemService.Query2DataSet(applicationId, parentTemplateNodeId);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllDocumentsbyParentTemplate threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (TemService is IDisposable)
                    {
                        TemService.Dispose();
                    }
                }
            }
        }

        public DataSet GetAllDocumentsbyTemplate(long applicationId, String templateNodeId)
        {
            IDBDmsDocumentService TemService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsDocumentRepository function: GetAllDocumentsbyTemplate"))
            {
                try
                {
                    TemService = DBServiceFactory.CreateChannel();
                    return TemService.Execute2DataSet(applicationId, templateNodeId);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllDocumentsbyTemplate threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (TemService is IDisposable)
                    {
                        TemService.Dispose();
                    }
                }
            }
        }




        public DataTable GetDmsDocumentsForReport(String application, String sequence, String dms, String fileId, DateTime startDate, DateTime endDate)
        {
            IDBDmsDocumentService TemService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsDocumentRepository function: GetDmsDocumentsForReport"))
            {
                try
                {
                    TemService = DBServiceFactory.CreateChannel();
                    return TemService.Query6DataTable(application, sequence, dms, fileId, startDate, endDate);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsDocumentsForReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (TemService is IDisposable)
                    {
                        TemService.Dispose();
                    }
                }
            }
        }

        public DataTable GetDmsDocumentStatusForReport(String application, String sequence, int leafStatus, String dms)
        {
            IDBDmsDocumentService TemService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsDocumentRepository function: GetDmsDocumentStatusForReport"))
            {
                try
                {
                    TemService = DBServiceFactory.CreateChannel();
                    return TemService.Query4DataTable(application, sequence, leafStatus, dms);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsDocumentStatusForReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (TemService is IDisposable)
                    {
                        TemService.Dispose();
                    }
                }
            }
        }
        public DataTable GetSpecificEctdDmsDocumentDMSsForReport(String fileID, String dms, DateTime startDate, DateTime endDate)
        {
            IDBDmsDocumentService TemService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsDocumentRepository function: GetSpecificEctdDmsDocumentDMSsForReport"))
            {
                try
                {
                    TemService = DBServiceFactory.CreateChannel();
                    return TemService.GetSpecificEctdDmsDocumentDMSsForReport(fileID, dms, startDate, endDate);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSpecificEctdDmsDocumentDMSsForReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (TemService is IDisposable)
                    {
                        TemService.Dispose();
                    }
                }
            }
        }
        public DataTable GetSpecificPubDmsDocumentDMSsForReport(String fileID, String dms, DateTime startDate, DateTime endDate)
        {
            IDBDmsDocumentService TemService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsDocumentRepository function: GetSpecificPubDmsDocumentDMSsForReport"))
            {
                try
                {
                    TemService = DBServiceFactory.CreateChannel();
                    return TemService.GetSpecificPubDmsDocumentDMSsForReport(fileID, dms, startDate, endDate);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetSpecificPubDmsDocumentDMSsForReport threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (TemService is IDisposable)
                    {
                        TemService.Dispose();
                    }
                }
            }
        }
        public DateTime GetDmsDocumentMinCreateDate()
        {
            IDBDmsDocumentService TemService = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBDmsDocumentRepository function: GetDmsDocumentMinCreateDate"))
            {
                try
                {
                    var MinCreatedDate = MinCreatedDateCache;
                    if (MinCreatedDate == null)
                    {
                        if (Log.IsDebugEnabled)
                            Log.Debug("Function: GetDmsDocumentMinCreateDate has no cache.");
                        TemService = DBServiceFactory.CreateChannel();
                        MinCreatedDate = TemService.GetDmsDocumentMinCreateDate();
                        MinCreatedDateCache = MinCreatedDate;
                    }
                    if (Log.IsDebugEnabled)
                        Log.Debug("Function: GetDmsDocumentMinCreateDate return: " + MinCreatedDate);
                    return (DateTime)MinCreatedDate;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Function: GetDmsDocumentMinCreateDate threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (TemService is IDisposable)
                    {
                        TemService.Dispose();
                    }
                }
            }
        }

        #endregion
    }
}
