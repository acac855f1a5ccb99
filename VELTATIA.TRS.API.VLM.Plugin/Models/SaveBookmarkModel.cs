using System.Collections.Generic;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Request body for saving or updating the virtual bookmarks of a document.
    /// </summary>
    public class SaveBookmarkModel
    {
        public DmsInfo Dms { get; set; }
        public List<BookmarkInfoDataEx> Bookmarks { get; set; }
    }
}
