/*
 * Declares add, update and delete for NotificationMessage records, plus per-user message queries
 * and counts by message type.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface INotificationMessageDBAccess
    {
        Int64? AddNew(NotificationMessage param);
        Int64? Update(NotificationMessage param);
        Int64? Delete(Int64 param);
        DataSet GetMessagesNotification(int type, int category, string userName);
        int CountMessagesNotificationByMessageType(int type, string userName);
        /// <summary>
        /// Takes all its keys packed into one string rather than a collection, together with an
        /// actionType string, and reports the outcome as a bool.
        /// </summary>
        bool UpdateNotificationMessages(string keys, string actionType);
        int CountUnReadMessage(string userName);
    }
}
