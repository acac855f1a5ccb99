/*
 * Describes one alert setting by its type, display text, on/off value and an alert flag.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class NotificationTurnOffAlertModel
    {
        public string Type { get; set; }
        public string Text { get; set; }
        public bool Value { get; set; }
        public bool isAlert { get; set; }
    }
}
