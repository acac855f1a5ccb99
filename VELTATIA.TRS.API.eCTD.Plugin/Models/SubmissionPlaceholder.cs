using System;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// [Required] never fails on the long SubmissionId, because a value type is never null. A zero
    /// key passes validation.
    /// </summary>
    public class SubmissionPlaceholder
    {
        /// <summary>
        /// True : Publish with new heading
        /// False: Publish with Old heading
        /// </summary> 
        public bool IscheckPlaceholder { get; set; }
        public string FilePathInput { get; set; }

        /// <summary>
        /// Submission Number
        /// </summary>
        [Required]
        public string SubmissionNumber { get; set; }

        /// <summary>
        /// Submission Key
        /// </summary>
        [Required]
        public long SubmissionId { get; set; }

        /// <summary>
        /// Content Type (Application/Sequence)
        /// </summary>
        public string ContentType { get; set; }
    }
}
