/*
 * Title, message and type for one notice produced by a delete-all operation on placeholders.
 */
using VELTATIA.TRS.API.Core.Models;
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class PlaceholderDeleteAllMessage
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public PlaceholderDeleteAllMessageType Type { get; set; }

        /// <summary>
        /// Leaves Title and Message null and Type at its enum default.
        /// </summary>
        public PlaceholderDeleteAllMessage()
        {
        }

        public PlaceholderDeleteAllMessage(string title, string message, PlaceholderDeleteAllMessageType type)
        {
            Title = title;
            Message = message;
            Type = type;
        }
    }
}
