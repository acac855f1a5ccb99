/*
 * Notification payload addressed to a user or group, with an option to send email.
 */
using System;

namespace VELTATIA.TRS.Common.Core.Interface.Models
{
    public class NotificationModel
    {
        public string UserName { get; set; }
        public string Message { get; set; }
        public Object MessageVariables { get; set; }
        public int NotificationType { get; set; }
        public bool SendEmailNotification { get; set; }
        public string Subject { get; set; }
        public long AccessType { get; set; }
        public long UserId { get; set; }
        public long GroupId { get; set; }
        /// <summary>
        /// Data2Model does not use the instance it is called on; it returns a new model with only
        /// these four values set, so SendEmailNotification stays false, the ids and AccessType stay
        /// 0 and Subject stays null.
        /// </summary>
        public NotificationModel Data2Model(string userName, string message, object messageVariables, int notificationType)
        {
            return new NotificationModel
            {
                UserName = userName,
                Message = message,
                MessageVariables = messageVariables,
                NotificationType = notificationType
            };
        }
    }
}
