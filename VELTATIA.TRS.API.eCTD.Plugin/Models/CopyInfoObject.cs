using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Leaves to copy, the folders they go to and how they are placed there.
    /// </summary>
    public class CopyInfoObject
    {
        public List<EctdNodeDataObject> CopiedLeaves { get; set; }
        public List<long> TargetFolderIds { get; set; }
        public bool IsSortOrderAlphabetical { get; set; }
        public UploadFileOption UploadFileOption { get; set; }
    }
}
