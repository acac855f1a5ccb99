/*
 * String-only form of the same four names used in OperationErrorMessage, without Params.
 */
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class OperationErrorMessageModel
    {
        public string AcceptOperation { get; set; }
        public string RefuseOperation { get; set; }
        public string Type { get; set; }
        public string Message { get; set; }
    }
}
