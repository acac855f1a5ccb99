/*
 * Contract for a user notification message record and its queries. It lists messages by type,
 * category and user, counts unread messages, and updates several messages at once from a keys
 * string and an action type. Status, Deleted and IsRead are ints rather than bools.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Interface.NoticationMessage
{
    public interface INotificationMessage : IWCFObject<NotificationMessage>, INamedObject
    {
        long NotificationMessageKey { get; set; }
        string UserName { get; set; }
        string Message { get; set; }
        int Status { get; set; }
        int Deleted { get; set; }
        int MessageType { get; set; }
        DateTime CreateDate { get; set; }
        int IsRead { get; set; }
        string MessageText { get; set; }
        List<INotificationMessage> GetMessagesNotification(int type, int category, string userName);
        NotificationMessageType GetMessagesNotificationByMessageType(int category, string userName);
        bool UpdateNotificationMessages(string keys, string actionType);
        int CountUnReadMessage(string userName);
        int CountMessagesNotificationByMessageType(int category, string userName);
    }
}
