/*
 * A summary for one notification type, with its read and unread counts and display text, built
 * from the NotificationMessageType domain record.
 */
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.API.Core.Models
{
    public class NotificationMessageTypeModel
    {
        /// <summary>
        /// Every instance starts with the CSS class "tabPref".
        /// </summary>
        public string ClassCSS { get; set; } = "tabPref";
        public int MessageType { get; set; }
        public int ReadCount { get; set; }
        public int UnreadCount { get; set; }
        public string MessageText { get; set; }

        #region "Convert methods"
        /// <summary>
        /// ToModel copies no CSS class, so converted items keep the "tabPref" default.
        /// </summary>
        public NotificationMessageTypeModel ToModel(NotificationMessageType messageType)
        {
            return new NotificationMessageTypeModel
            {
                MessageType = messageType.MessageType,
                ReadCount = messageType.ReadCount,
                UnreadCount = messageType.UnreadCount,
                MessageText = messageType.MessageText,
            };
        }
        #endregion
    }
}
