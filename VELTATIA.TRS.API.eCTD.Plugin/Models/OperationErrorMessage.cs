/*
 * Operation message holding the accept and refuse operations, a message type, the text and a list
 * of string parameters.
 */
using VELTATIA.TRS.API.Core.Models;
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class OperationErrorMessage
    {
        public Operation AcceptOperation { get; set; }
        public Operation RefuseOperation { get; set; }
        public MessageType Type { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Not initialized, so it is null unless a caller assigns a list.
        /// </summary>
        public List<string> Params { get; set; }
    }
}
