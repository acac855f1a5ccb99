/*
 * Response envelope with a success flag, a list of messages and a list of result objects.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class ApiResult
    {
        public bool Success { get; set; }

        public List<ErrorMessage> Messages { get; set; }

        public List<object> Result { get; set; }

        /// <summary>
        /// Starts as a success with empty lists, so callers only set Success to false on failure.
        /// </summary>
        public ApiResult()
        {
            Success = true;
            Messages = new List<ErrorMessage>();
            Result = new List<object>();
        }
    }
}
