/*
 * Extends DmsVlmInfo with the application, submission and source and destination leaf IDs used to
 * open a link bookmark.
 */
using System.ComponentModel.DataAnnotations;
using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class OpenLinkBookmarkInfo : DmsVlmInfo
    {
        /// <summary>
        /// Under data-annotation validation this rejects 0 and negative IDs. The same holds for
        /// SubmissionId and SourceLeafId.
        /// </summary>
        [Range(1, long.MaxValue)]
        public long ApplicationId { get; set; }
        [Range(1, long.MaxValue)]
        public long SubmissionId { get; set; }
        [Range(1, long.MaxValue)]
        public long SourceLeafId { get; set; }
        /// <summary>
        /// Has no Range attribute, so 0 passes validation.
        /// </summary>
        public long DestinationLeafId { get; set; }
    }
}
