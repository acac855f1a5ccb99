using System;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Repository for metadata entries. Unlike the link repositories, these methods are not wrapped
    /// in a database timer, so only failures are logged and durations are not.
    /// </summary>
    public class DBMetaDataEntriesRepository : DBBaseRepository<IDBMetaDataEntriesServiceFactory, IDBMetaDataEntriesService>, IDBMetaDataEntriesRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(IpubMetadataentRy param)
        {
            // Stays null when CreateChannel throws. The finally block checks for that before
            // disposing.
            IDBMetaDataEntriesService client = null;
            try
            {
                client = DBServiceFactory.CreateChannel();
                return client.AddNew(param);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("AddNew threw exception: ", ex);

                // Rethrows after logging, keeping the original stack trace.
                throw;
            }
            finally
            {
                // Always runs, so the channel is closed whether the call succeeds or throws.
                if (client != null) { client.Dispose(); }
            }
        }

        public long? Delete(long param)
        {
            IDBMetaDataEntriesService client = null;
            try
            {
                client = DBServiceFactory.CreateChannel();
                return client.Delete(param);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Delete threw exception: ", ex);

                throw;
            }
            finally
            {
                if (client != null) { client.Dispose(); }
            }
        }

        public IpubMetadataentRy Find(long param)
        {
            IDBMetaDataEntriesService client = null;
            try
            {
                client = DBServiceFactory.CreateChannel();
                return client.Find(param);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Find threw exception: ", ex);

                throw;
            }
            finally
            {
                if (client != null) { client.Dispose(); }
            }
        }

        public long? Update(IpubMetadataentRy param)
        {
            IDBMetaDataEntriesService client = null;
            try
            {
                client = DBServiceFactory.CreateChannel();
                return client.Update(param);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Update threw exception: ", ex);

                throw;
            }
            finally
            {
                if (client != null) { client.Dispose(); }
            }
        }
    }
}
