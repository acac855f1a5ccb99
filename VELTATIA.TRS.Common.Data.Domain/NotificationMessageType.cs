/*
 * Carries read and unread counts for one message type; unset counts stay 0.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class NotificationMessageType
    {
        public int MessageType { get; set; }
        public int ReadCount { get; set; }
        public int UnreadCount { get; set; }
        public string MessageText { get; set; }
    }
}
