using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Request body for auditing a link to an external document, at the given audit level.
    /// </summary>
    public class AuditExternalDmsDocRequest
    {
        public DmsVlmInfo DmsInfo { get; set; }
        public int magnification { get; set; }
        public string filePath { get; set; }
        public string namedDest { get; set; }
        public int nDestPage { get; set; }
        public AuditLevel auditLevel { get; set; }
    }
}
