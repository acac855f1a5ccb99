using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Pass-through to the TOC service. Each call opens and disposes its own channel inside a
    /// database timer.
    /// </summary>
    public class DBTocRepository : DBBaseRepository<IDBTocServiceFactory, IDBTocService>, IDBTocRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Int64? AddNew(IpubToc param)
        {
            try
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBTocRepository function: AddNew"))
                {
                    using (IDBTocService channel = DBServiceFactory.CreateChannel())
                    {
                        return channel.AddNew(param);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged only when the error level is enabled, but they are rethrown
                // either way, so a disabled logger never hides a failure.
                if (Log.IsErrorEnabled)
                    Log.Error("AddNew threw exception: ", ex);
                throw;
            }
        }

        public Int64? Delete(Int64 param)
        {
            try
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBTocRepository function: Delete"))
                {
                    using (IDBTocService channel = DBServiceFactory.CreateChannel())
                    {
                        // The service result is returned unchanged, so a null Int64? from the
                        // service reaches the caller as is.
                        return channel.Delete(param);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Delete threw exception: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Always throws, because TOC entries cannot be fetched by key through this repository.
        /// </summary>
        public IpubToc Find(Int64 param)
        {
            throw new NotSupportedException();
        }

        public DataSet GetReferencingPublicationsOnTOCTemplateKey(int tocTemplateKey)
        {
            try
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBTocRepository function: GetReferencingPublicationsOnTOCTemplateKey"))
                {
                    using (IDBTocService channel = DBServiceFactory.CreateChannel())
                    {
                        // The template key is forwarded to Query1DataSet unchanged, with no range
                        // check in this layer.
                        return channel.Query1DataSet(tocTemplateKey);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetReferencingPublicationsOnTOCTemplateKey threw exception: ", ex);
                throw;
            }
        }

        public DataSet GetTableList(long userId)
        {
            return new DataSet();
        }

        public Int64? Update(IpubToc param)
        {
            try
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBTocRepository function: Update"))
                {
                    using (IDBTocService channel = DBServiceFactory.CreateChannel())
                    {
                        return channel.Update(param);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                throw;
            }
        }
    }
}
