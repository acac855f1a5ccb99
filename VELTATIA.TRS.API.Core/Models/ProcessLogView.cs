/*
 * One process log entry. It inherits Id, the deletion marker and the creation date from ModelBase,
 * and adds job, date, type, option, error, format and description details.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class ProcessLogView : ModelBase
    {
        public long? JobId { get; set; }
        public System.DateTime? ProcessDate { get; set; }
        public string ProcessType { get; set; }
        public string Option { get; set; }
        public string ErrorType { get; set; }
        public string Format { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Params holds dynamic items, so member access on them is resolved only at run time, and a
        /// wrong member name fails then.
        /// </summary>
        public IEnumerable<dynamic> Params { get; set; }
    }
}
