/*
 * A message with a subject, text, a type, parameters and a success flag.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class ErrorMessage
    {
        public bool Success { get; set; }

        public string MessageSubject { get; set; }

        public string Message { get; set; }

        public MessageType Type { get; set; }

        public List<string> Params { get; set; }

        /// <summary>
        /// Create returns a new instance and leaves this one untouched; on the new instance Success
        /// stays false and Params starts empty.
        /// </summary>
        public ErrorMessage Create(string title, string message, MessageType messageType)
        {
            return new ErrorMessage()
            {
                MessageSubject = title,
                Message = message,
                Type = messageType,
                Params = new List<string>(),
            };
        }
    }
}
