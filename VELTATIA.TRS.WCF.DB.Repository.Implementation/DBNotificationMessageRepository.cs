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
    public class DBNotificationMessageRepository : DBBaseRepository<IDBNotificationMessageServiceFactory, IDBNotificationMessageService>, IDBNotificationMessageRepository
    {
        #region Repository implementation
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(NotificationMessage param)
        {
            IDBNotificationMessageService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBProfileRepository function: AddNew")))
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

        public long? Update(NotificationMessage param)
        {
            IDBNotificationMessageService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNotificationMessageRepository function: Update"))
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

        public long? Delete(long param)
        {
            IDBNotificationMessageService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBNotificationMessageRepository function: Delete"))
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

        public DataSet GetMessagesNotification(int type, int category , string userName)
        {
            IDBNotificationMessageService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBNotificationMessageRepository function: GetMessagesNotification")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return (channel as INotificationMessageDBAccess).GetMessagesNotification(type, category, userName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetMessagesNotification threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public int CountMessagesNotificationByMessageType(int category, string userName)
        {
            IDBNotificationMessageService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBNotificationMessageRepository function: CountMessagesNotificationByMessageType")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return (channel as INotificationMessageDBAccess).CountMessagesNotificationByMessageType(category, userName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountMessagesNotificationByMessageType threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public bool UpdateNotificationMessages(string keys, string actionType)
        {
            IDBNotificationMessageService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBNotificationMessageRepository function: UpdateNotificationMessages")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return (channel as INotificationMessageDBAccess).UpdateNotificationMessages(keys, actionType);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateNotificationMessages threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (channel != null) channel.Dispose();
                }
            }
        }

        public int CountUnReadMessage(string userName)
        {
            IDBNotificationMessageService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, String.Format("Class: DBNotificationMessageRepository function: CountUnReadMessage")))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    return (channel as INotificationMessageDBAccess).CountUnReadMessage(userName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountUnReadMessage threw exception: ", ex);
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
