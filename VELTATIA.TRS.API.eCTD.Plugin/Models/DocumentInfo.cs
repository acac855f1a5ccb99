using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Where a leaf's document lives in the DMS, so the viewer can open it; IsSuccessed false when it cannot be opened.
    /// </summary>
    public class DocumentInfo
    {
        public string Dms { get; set; }
        public string Volume { get; set; }
        public string InitialID { get; set; }
        public string Version { get; set; }
        public string ContentType { get; set; }
        public string FullPath { get; set; }
        public bool IsSuccessed { get; set; }
        public bool AccessGranted { get; set; }
        public List<string> Messages { get; set; }
    }
}
