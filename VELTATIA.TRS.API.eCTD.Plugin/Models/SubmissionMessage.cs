/*
 * Message record with scope, type, code and text strings, plus an array of parameter strings that
 * stays null until set.
 */
#region

using VELTATIA.TRS.API.Core.Models;
using System;

#endregion

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class SubmissionMessage
    {
        public string Scope { get; set; }
        public string Type { get; set; }
        public string MessageCode { get; set; }
        public string Message { get; set; }
        public string[] Params { get; set; }
    }
}
