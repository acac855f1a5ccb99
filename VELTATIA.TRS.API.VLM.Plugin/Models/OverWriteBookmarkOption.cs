using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Request body for overwriting the bookmark titled bookmarkTitle with bookmarkInfo.
    /// </summary>
    public class OverWriteBookmarkOption
    {
        public string bookmarkTitle { get; set; }
        public BookmarkInfoData bookmarkInfo { get; set; }
        public bool deleteChildBookmark { get; set; }
    }
}
