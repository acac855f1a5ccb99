/*
 * Column names for notification messages, typed as System.String through the using directive, with
 * separate Message and MessageText columns and separate Status, Deleted and IsRead columns.
 */
using System;

namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class NotificationMessageColumn
    {

        public const String NotificationMessageKey = "NotificationMessageKey";
        public const String UserName = "UserName";
        public const String Message = "Message";
        public const String Status = "Status";
        public const String Deleted = "Deleted";
        public const String MessageType = "MessageType";
        public const String CreateDate = "CreateDate";
        public const String IsRead = "IsRead";
        public const String MessageText = "MessageText";
    }
}
