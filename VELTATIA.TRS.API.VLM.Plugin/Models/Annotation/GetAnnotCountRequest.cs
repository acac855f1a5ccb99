/*
 * Pairs a DmsVlmInfo document reference with a group name for counting annotations; both are
 * Required.
 */
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using System.ComponentModel.DataAnnotations;
namespace VELTATIA.TRS.API.VLM.Plugin.Models.Annotation
{
    public class GetAnnotCountRequest
    {
        [Required]
        public DmsVlmInfo DmsInfo { get; set; }
        [Required]
        public string GroupName { get; set; }
    }
}
