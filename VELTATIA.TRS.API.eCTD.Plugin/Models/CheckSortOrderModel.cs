using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Leaves being pasted and the folders they are pasted into.
    /// </summary>
    public class CheckSortOrderModel
    {
        public List<long> TargetFolderIds { get; set; }
        public List<EctdNodeDataObject> CopiedLeaves { get; set; }
    }
}
