using VELTATIA.TRS.Common.PDF.Logic;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Request body selecting the virtual bookmarks of one group of a document.
    /// </summary>
    public class VirtualBookmarkCriteria
    {
        public DmsInfo DmsInfo { get; set; }
        public string GroupName { get; set; }
    }
}
