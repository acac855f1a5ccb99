using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Request body for shifting the sort order of the children of parentBookmarkKey by nIncrease.
    /// </summary>
    public class UpdateChildSortOrderOption
    {
        public BookmarkInfoData bookmarkInfo { get; set; }
        public long parentBookmarkKey { get; set; }
        public int nIncrease { get; set; }
    }
}
