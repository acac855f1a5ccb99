using VELTATIA.TRS.Common.PDF.Logic;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Request body for converting the Acrobat bookmarks of a document into virtual bookmarks;
    /// IsDeleteAllBks overwrites the virtual bookmarks already there.
    /// </summary>
    public class ConvertBookmarkOptions
    {
        public DmsInfo DmsInfo { get; set; }
        public string StreamId { get; set; }
        public bool IsDeleteAllBks { get; set; }
        public int AppType { get; set; }
    }
}
