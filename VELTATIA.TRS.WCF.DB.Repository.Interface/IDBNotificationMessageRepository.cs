/*
 * Declares NotificationMessage access with add, update and delete, and a DataSet of messages by
 * type, category and user. It also has two per-user int counts and a bulk update that takes all
 * its keys as one string together with an action type.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBNotificationMessageRepository : IDBAccess, IDisposable
    {
        long? AddNew(NotificationMessage param);
        DataSet GetMessagesNotification(int type, int category , string userName);
        int CountMessagesNotificationByMessageType(int category, string userName);
        bool UpdateNotificationMessages(string keys, string actionType);
        int CountUnReadMessage(string userName);
        long? Update(NotificationMessage param);
        long? Delete(long param);
    }
}
