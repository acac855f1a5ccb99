using System;
using System.Data;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Repository for metadata names. As with metadata entries, no timer is used. Each call opens
    /// its own channel and always disposes it in finally, even when the call throws.
    /// </summary>
    public class DBMetaDataNameRepository : DBBaseRepository<IDBMetaDataNameServiceFactory, IDBMetaDataNameService>, IDBMetaDataNameRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(VelvovoMetadataname param)
        {
            // Stays null if CreateChannel throws, so disposal is skipped in that case.
            IDBMetaDataNameService client = null;
            try
            {
                client = DBServiceFactory.CreateChannel();
                return client.AddNew(param);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("AddNew threw exception: ", ex);

                throw;
            }
            finally
            {
                if (client != null) { client.Dispose(); }
            }
        }        

        /// <summary>
        /// Returns a plain int, taken unchanged from the service's CountAll.
        /// </summary>
        public int CountAll()
        {
            IDBMetaDataNameService client = null;
            try
            {
                client = DBServiceFactory.CreateChannel();
                return client.CountAll();
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("CountAll threw exception: ", ex);

                throw;
            }
            finally
            {
                if (client != null) { client.Dispose(); }
            }
        }

        public long? Delete(long param)
        {
            IDBMetaDataNameService client = null;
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

        public VelvovoMetadataname Find(long param)
        {
            IDBMetaDataNameService client = null;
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

        /// <summary>
        /// Returns a single VelvovoMetadataname passed straight through from the service. If the
        /// service returns null, the caller gets null.
        /// </summary>
        public VelvovoMetadataname GetMetadatasbyName(string metadataName)
        {
            IDBMetaDataNameService client = null;
            try
            {
                client = DBServiceFactory.CreateChannel();
                return client.GetMetadatasbyName(metadataName);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetMetadatasbyName threw exception: ", ex);

                throw;
            }
            finally
            {
                if (client != null) { client.Dispose(); }
            }
        }

        /// <summary>
        /// Returns the service's DataSet unchanged. No paging or filtering happens here.
        /// </summary>
        public DataSet RetrieveAll()
        {
            IDBMetaDataNameService client = null;
            try
            {
                client = DBServiceFactory.CreateChannel();
                return client.RetrieveAll();
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("RetrieveAll threw exception: ", ex);

                throw;
            }
            finally
            {
                if (client != null) { client.Dispose(); }
            }
        }

        /// <summary>
        /// Makes the same Query1DataSet call as SelectAllSystemUse. The two differ only in the
        /// fixed string argument.
        /// </summary>
        public DataSet SelectAllExplorerUse()
        {
            IDBMetaDataNameService client = null;
            try
            {
                client = DBServiceFactory.CreateChannel();
                // The literal is sent as written. Its casing differs from "systemuse" below, so
                // whether case matters is decided by the service.
                return client.Query1DataSet("ExplorerUse");
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("SelectAllExplorerUse threw exception: ", ex);

                throw;
            }
            finally
            {
                if (client != null) { client.Dispose(); }
            }
        }

        public DataSet SelectAllSystemUse()
        {
            IDBMetaDataNameService client = null;
            try
            {
                client = DBServiceFactory.CreateChannel();
                // The lowercase literal is sent as written. See SelectAllExplorerUse for the
                // companion call.
                return client.Query1DataSet("systemuse");
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("SelectAllSystemUse threw exception: ", ex);

                throw;
            }
            finally
            {
                if (client != null) { client.Dispose(); }
            }
        }

        public long? Update(VelvovoMetadataname param)
        {
            IDBMetaDataNameService client = null;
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
