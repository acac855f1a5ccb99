using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Request body for counting the bookmarks of a document, by group name when UseGroupName is set.
    /// </summary>
    public class BookmarkCountRequestModel
    {
        public DmsInfo Dms { get; set; }
        public string CurUser { get; set; }
        public BookmarkInfoData BookmarkInfo { get; set; }
        public bool UseGroupName { get; set; }
    }
}
