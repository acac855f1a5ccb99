using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using log4net;
using System.Reflection;
using System.Data;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBMetaDataMasterRepository : DBBaseRepository<IDBMetaDataMasterServiceFactory, IDBMetaDataMasterService>, IDBMetaDataMasterRepository
    {
        #region Repository implementation
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(MetadataMaster param)
        {
            IDBMetaDataMasterService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBMetaDataMasterRepository function: AddNew")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.AddNew(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public long? Delete(long param)
        {
            IDBMetaDataMasterService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBMetaDataMasterRepository function: Delete")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Delete(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public MetadataMaster Find(long param)
        {
            IDBMetaDataMasterService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBMetaDataMasterRepository function: Find")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Find(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public long? Update(MetadataMaster param)
        {
            IDBMetaDataMasterService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBMetaDataMasterRepository function: Update")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Update(param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public DataSet RetrieveMetadatabyName(string metadataName)
        {
            IDBMetaDataMasterService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBMetaDataMasterRepository function: RetrieveMetadatabyName")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return channel.Query1DataSet(metadataName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("RetrieveMetadatabyName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public long? UpdateMetadataById(bool isHidden, string metadataValue, long metadataKey)
        {
            IDBMetaDataMasterService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBMetaDataMasterRepository function: UpdateMetadataById")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    MetadataMaster metadataMaster = new MetadataMaster() { MetaDataKey = metadataKey, IsHidden = (isHidden == true) ? 1 : 0 , MetaDataValue = metadataValue };
                    return channel.Update(metadataMaster);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateMetadataById threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public long? DeleteIfNotExists(MetadataMaster metadata)
        {
            IDBMetaDataMasterService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBMetaDataMasterRepository function: DeleteIfNotExists")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return (channel as IMetaDataMasterDBAccess).DeleteIfNotExists(metadata);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DeleteIfNotExists threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        #endregion
    }
}
