#region

using VELTATIA.TRS.API.Core.Models;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

#endregion

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Validation rejects an ApplicationKey below 1 and null or blank strings. An empty Submissions
    /// list still passes [Required], which only checks for null. InheritIchMetaData defaults to
    /// false.
    /// </summary>
    public class SummaryInfoModel : ModelBase
    {
        /// <summary>
        ///     Application Key
        /// </summary>
        [Range(1, long.MaxValue, ErrorMessage = "Application Key is invalid")]
        public long ApplicationKey { get; set; }

        /// <summary>
        ///     Submissions
        /// </summary>
        [Required]
        public IEnumerable<string> Submissions { get; set; }

        /// <summary>
        ///     New Submission Number
        /// </summary>
        [Required]
        public string NewSubmissionNumber { get; set; }

        /// <summary>
        ///     New Region Version
        /// </summary>
        [Required]
        public string NewRegionVersion { get; set; }

        /// <summary>
        ///     New ICH Version
        /// </summary>
        [Required]
        public string NewIchVersion { get; set; }

        /// <summary>
        ///     Inherit icH
        /// </summary>
        public bool InheritIchMetaData { get; set; }
    }
}
