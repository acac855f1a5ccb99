using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using log4net;
using System.Reflection;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBTableArchiveRepository : DBBaseRepository<IDBTableArchiveServiceFactory, IDBTableArchiveService>, IDBTableArchiveRepository
    {
        #region Repository implementation
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long ArchiveDeletedHyperlinks(string username)
        {
            IDBTableArchiveService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBTableArchiveRepository function: ArchiveDeletedHyperlinks")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return (channel as ITableArchiveDBAccess).ArchiveDeletedHyperlinks(username);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ArchiveDeletedHyperlinks threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public long ArchiveDeletedBookmarks(string username)
        {
            IDBTableArchiveService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBTableArchiveRepository function: ArchiveDeletedBookmarks")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return (channel as ITableArchiveDBAccess).ArchiveDeletedBookmarks(username);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ArchiveDeletedBookmarks threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public long ArchiveDeletedAnnotations(string username)
        {
            IDBTableArchiveService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBTableArchiveRepository function: ArchiveDeletedAnnotations")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return (channel as ITableArchiveDBAccess).ArchiveDeletedAnnotations(username);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ArchiveDeletedAnnotations threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public long ArchiveSubmissionHyperlinks(string username, long submissionKey)
        {
            IDBTableArchiveService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBTableArchiveRepository function: ArchiveSubmissionHyperlinks")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return (channel as ITableArchiveDBAccess).ArchiveSubmissionHyperlinks(username, submissionKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ArchiveSubmissionHyperlinks threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public long ArchiveSubmissionBookmarks(string username, long submissionKey)
        {
            IDBTableArchiveService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBTableArchiveRepository function: ArchiveSubmissionBookmarks")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return (channel as ITableArchiveDBAccess).ArchiveSubmissionBookmarks(username, submissionKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ArchiveSubmissionBookmarks threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public long ArchiveSubmissionAnnotations(string username, long submissionKey)
        {
            IDBTableArchiveService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBTableArchiveRepository function: ArchiveSubmissionAnnotations")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return (channel as ITableArchiveDBAccess).ArchiveSubmissionAnnotations(username, submissionKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ArchiveSubmissionAnnotations threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public long ArchivePublicationHyperlinks(string username, long publicationKey)
        {
            IDBTableArchiveService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBTableArchiveRepository function: ArchivePublicationHyperlinks")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return (channel as ITableArchiveDBAccess).ArchivePublicationHyperlinks(username, publicationKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ArchivePublicationHyperlinks threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public long ArchivePublicationBookmarks(string username, long publicationKey)
        {
            IDBTableArchiveService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBTableArchiveRepository function: ArchivePublicationBookmarks")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return (channel as ITableArchiveDBAccess).ArchivePublicationBookmarks(username, publicationKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ArchivePublicationBookmarks threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public long ArchivePublicationAnnotations(string username, long publicationKey)
        {
            IDBTableArchiveService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBTableArchiveRepository function: ArchivePublicationAnnotations")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return (channel as ITableArchiveDBAccess).ArchivePublicationAnnotations(username, publicationKey);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("ArchivePublicationAnnotations threw exception: ", ex);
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
