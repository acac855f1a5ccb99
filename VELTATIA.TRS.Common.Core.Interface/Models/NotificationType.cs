namespace VELTATIA.TRS.Common.Core.Interface.Models
{
    /// <summary>
    /// NotificationModel.NotificationType of the alerts the system raises itself (an IP address
    /// blocked, a licence running out), stored as the message type of the notification. Both are
    /// the "System Alert" type of TrsNotificationTypeConstants.MESSAGETYPES.
    /// </summary>
    public enum NotificationType
    {
        ToUser = 2,
        UserNotification = 2
    }
}
