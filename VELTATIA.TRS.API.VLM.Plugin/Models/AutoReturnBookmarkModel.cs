using System.ComponentModel.DataAnnotations;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Request body for creating a return bookmark in the source document that leads back to the
    /// destination bookmark; AppType carries an ApplicationType value.
    /// </summary>
    public class AutoReturnBookmarkModel
    {
        public bool OverWrite { get; set; }
        public bool DoNotOverWriteIfChildBookmarks { get; set; }
        public int Indent { get; set; }
        public int Order { get; set; }
        [Required]
        public DestBookmarkInfo BookmarkInfo { get; set; }
        [Required]
        public DmsInfo DmsInfo { get; set; }
        public int AppType { get; set; }
    }
}
