/*
 * Holds one message from a placeholder template import, made of an imported count, a title, text
 * and a type. The parameterless constructor leaves both strings null and the count at zero, while
 * the other constructor sets all four values.
 */
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class ImportPlaceholderTemplateMessage
    {
        public int TotalImported { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public ImportPlaceholderTemplateMessageType Type { get; set; }

        public ImportPlaceholderTemplateMessage() { }

        public ImportPlaceholderTemplateMessage(
            int totalImported, string title, string message, ImportPlaceholderTemplateMessageType type)
        {
            TotalImported = totalImported;
            Title = title;
            Message = message;
            Type = type;
        }
    }
}
