/*
 * One message from a title rename: type, title, text, parameters and a resource key.
 */
using VELTATIA.TRS.API.Core.Models;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class RenameTitleMessage
    {
        public Core.Models.MessageType Type { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public List<string> Params { get; set; }
        public string ResourceKey { get; set; }

        /// <summary>
        /// Params starts as an empty list so parameters can be added directly.
        /// </summary>
        public RenameTitleMessage() 
        { 
            Params = new List<string>();
        }


    }
}
