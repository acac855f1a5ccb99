using System.ComponentModel.DataAnnotations;
using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.API.VLM.Plugin.Models.Migrate
{
    /// <summary>
    /// Request body for finding the submission that holds the previous version of a document.
    /// </summary>
    public class GetSubmissionKeyContainsPrevDocumentRequest
    {
        [Required]
        public DmsVlmInfo DmsInfo { get; set; }
        public long ApplicationKey { get; set; }
        public string SubmissionNumber { get; set; }
        public long LeafNodeKey { get; set; }
        public string GroupName { get; set; }
    }
}
