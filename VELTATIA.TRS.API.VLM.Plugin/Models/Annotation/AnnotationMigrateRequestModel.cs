/*
 * Describes moving annotations from an earlier document, given as PreDmsInfo with PreObjectID, to
 * the current document CurDmsDoc at CurleafNodeKey, along with group, author, owner and an integer
 * AppType; every property is Required.
 */
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using System.ComponentModel.DataAnnotations;
namespace VELTATIA.TRS.API.VLM.Plugin.Models.Annotation
{
    public class AnnotationMigrateRequestModel
    {
        [Required]
        public DmsVlmInfo PreDmsInfo { get; set; }
        [Required]
        public string PreObjectID { get; set; }
        [Required]
        public DmsVlmDoc CurDmsDoc { get; set; }
        [Required]
        public string GroupName { get; set; }
        [Required]
        public string Author { get; set; }
        [Required]
        public string Owner { get; set; }

        [Required]
        public int AppType { get; set; }
        [Required]
        public long CurleafNodeKey { get; set; }
    }
}
