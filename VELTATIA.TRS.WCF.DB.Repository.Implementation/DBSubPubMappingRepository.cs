using log4net;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using VELTATIA.TRS.Common.Logging;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBSubPubMappingRepository
        : DBBaseRepository<IDBSubPubMappingServiceFactory, IDBSubPubMappingService>, IDBSubPubMappingRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(VelvovoSubpubmapping param)
        {
            IDBSubPubMappingService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBSubPubMappingRepository function: AddNew"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }

        public DataSet GetActiveSubPubMetadatasForPublication(long publicationKey)
        {
            IDBSubPubMappingService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBSubPubMappingRepository function: GetActiveSubPubMetadatasForPublication"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.GetActiveSubPubMetadatasForPublication(publicationKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"GetActiveSubPubMetadatasForPublication threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }

        public DataSet GetActiveSubPubMetadatasForAllPublication()
        {
            IDBSubPubMappingService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBSubPubMappingRepository function: GetActiveSubPubMetadatasForAllPublication"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.GetActiveSubPubMetadatasForAllPublication();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"GetActiveSubPubMetadatasForAllPublication threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }

        public DataSet GetActiveSubPubMetadatasForApplication(long applicationKey)
        {
            IDBSubPubMappingService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBSubPubMappingRepository function: GetActiveSubPubMetadatasForApplication"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.GetActiveSubPubMetadatasForApplication(applicationKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"GetActiveSubPubMetadatasForApplication threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }

        public DataSet GetActiveSubPubMetadatasForAllApplication()
        {
            IDBSubPubMappingService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBSubPubMappingRepository function: GetActiveSubPubMetadatasForAllApplication"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.GetActiveSubPubMetadatasForAllApplication();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"GetActiveSubPubMetadatasForAllApplication threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }

        public DataSet GetActiveSubPubMetadatasForSubmission(long submissionKey)
        {
            IDBSubPubMappingService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBSubPubMappingRepository function: GetActiveSubPubMetadatasForSubmission"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.GetActiveSubPubMetadatasForSubmission(submissionKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"GetActiveSubPubMetadatasForSubmission threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }

        public DataSet GetActiveSubPubMetadatasForAllSubmission()
        {
            IDBSubPubMappingService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBSubPubMappingRepository function: GetActiveSubPubMetadatasForAllSubmission"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.GetActiveSubPubMetadatasForAllSubmission();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"GetActiveSubPubMetadatasForAllSubmission threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }

        public DataSet GetActiveSubPubMetadataValues(string metaDataName)
        {
            IDBSubPubMappingService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBSubPubMappingRepository function: GetActiveSubPubMetadataValues"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.GetActiveSubPubMetadataValues(metaDataName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"GetActiveSubPubMetadataValues threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }

        public DataSet GetMappedSubPubsInfo()
        {
            IDBSubPubMappingService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBSubPubMappingRepository function: GetMappedSubPubsInfo"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.GetMappedSubPubsInfo();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"GetMappedSubPubsInfo threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }

        public DataTable GetMissingDataSubPubMappingByEctdName(string name)
        {
            IDBSubPubMappingService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBSubPubMappingRepository function: GetMissingDataSubPubMappingByEctdName"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.GetMissingDataSubPubMappingByEctdName(name);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"GetMissingDataSubPubMappingByEctdName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }
        public DataTable GetMissingDataSubPubMappingByPubName(string name)
        {
            IDBSubPubMappingService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBSubPubMappingRepository function: GetMissingDataSubPubMappingByPubName"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.GetMissingDataSubPubMappingByPubName(name);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"GetMissingDataSubPubMappingByPubName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }

        public DataTable GetAllInvolvedSubmissionsInSubPubMapping()
        {
            IDBSubPubMappingService s = null;
            using (var operationTimer = LogTimerFactory.DatabaseRunTimer(Log, $"Class: DBSubPubMappingRepository function: GetAllInvolvedSubmissionsInSubPubMapping"))
            {
                try
                {
                    s = DBServiceFactory.CreateChannel();
                    return s.GetAllInvolvedSubmissionsInSubPubMapping();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error($"GetAllInvolvedSubmissionsInSubPubMapping threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (s != null)
                        s.Dispose();
                }
            }
        }
    }
}
