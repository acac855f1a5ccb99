/*
 * Groups notification type summaries with the message list. Both lists start empty, not null.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class NotificationObjectModel
    {
        public List<NotificationMessageTypeModel> MessageTypes { get; set; } = new List<NotificationMessageTypeModel>();
        public List<NotificationMessageModel> MessagesList { get; set; } = new List<NotificationMessageModel>();
    }
}
