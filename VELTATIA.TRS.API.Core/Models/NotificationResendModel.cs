/*
 * Holds a resend date kept as text and a flag for whether to send the notification. Its only
 * constructor sets both.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class NotificationResendModel
    {
        public string ResendDate { get; set; }
        public bool IsSendNotification { get; set; }
        public NotificationResendModel(string resendDate, bool isSendNotification)
        {
            ResendDate = resendDate;
            IsSendNotification = isSendNotification;
        }
    }
}
