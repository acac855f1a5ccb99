/*
 * A message with sender name, type and text.
 */
using System;

namespace VELTATIA.TRS.API.Core.Models
{
    public class MessageModel
    {
        public string Clientuniqueid { get; set; }
        public string Type { get; set; }
        public string Message { get; set; }
        public DateTime Date { get; set; }
        public string UserName { get; set; }
        public MessageModel()
        {
            // Each new instance gets its own random GUID string as its client id.
            Clientuniqueid = Guid.NewGuid().ToString();
            // Date stays at DateTime.MinValue until a caller sets it.
            Date = default(DateTime);
        }
    }
}
