using System;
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
    /// Pass-through to the TOC content service. Unlike the template mapping repository, Delete is
    /// forwarded here, and only Find is refused.
    /// </summary>
    public class DBTocContentRepository : DBBaseRepository<IDBTocContentServiceFactory, IDBTocContentService>, IDBTocContentRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Int64? AddNew(IpubToccontent param)
        {
            try
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBTocContentRepository function: AddNew"))
                {
                    using (IDBTocContentService channel = DBServiceFactory.CreateChannel())
                    {
                        return channel.AddNew(param);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("AddNew threw exception: ", ex);
                throw;
            }
        }

        public Int64? Delete(Int64 param)
        {
            try
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBTocContentRepository function: Delete"))
                {
                    using (IDBTocContentService channel = DBServiceFactory.CreateChannel())
                    {
                        // Returns whatever the service gives for the key. This layer does not
                        // check whether a row was actually removed.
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
        /// Always throws NotSupportedException, because TOC content has no lookup by key.
        /// </summary>
        public IpubToccontent Find(Int64 param)
        {
            throw new NotSupportedException();
        }

        public Int64? Update(IpubToccontent param)
        {
            try
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBTocContentRepository function: Update"))
                {
                    using (IDBTocContentService channel = DBServiceFactory.CreateChannel())
                    {
                        return channel.Update(param);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged, then rethrown with its stack trace intact, so the caller
                // still sees the service failure.
                if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                throw;
            }
        }
    }
}
