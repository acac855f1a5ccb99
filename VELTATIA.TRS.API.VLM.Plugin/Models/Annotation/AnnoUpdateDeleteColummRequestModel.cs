/*
 * Targets an annotation by LeafNodeKey and ContentHis, carrying the new IsDeleted flag as an int
 * and whether the record is the saved copy.
 */
using System.ComponentModel.DataAnnotations;
namespace VELTATIA.TRS.API.VLM.Plugin.Models.Annotation
{
    public class AnnoUpdateDeleteColummRequestModel
    {
        [Required]
        public long LeafNodeKey { get; set; }
        [Required]
        public int IsDeleted { get; set; }
        [Required]
        public bool IsFromSaved { get; set; }
        [Required]
        public AnoContentHis ContentHis { get; set; }
    }
}
