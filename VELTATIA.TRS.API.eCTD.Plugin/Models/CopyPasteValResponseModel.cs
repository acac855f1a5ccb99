using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Which target folders a paste command may paste into.
    /// </summary>
    public class CopyPasteValResponseModel
    {
        public string Name { get; set; }
        public bool IsAllowed { get; set; }
        public List<long> AllowedFolders { get; set; }
    }
}
