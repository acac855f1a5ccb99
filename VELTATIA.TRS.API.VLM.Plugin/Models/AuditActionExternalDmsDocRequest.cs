using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Request body for auditing the destination view of a link to another DMS document.
    /// </summary>
    public class AuditActionExternalDmsDocRequest
    {
        public DmsVlmInfo DmsInfo { get; set; }
        public int magnification { get; set; }
        public int nNamedDestMagnification { get; set; }
        public string namedDest { get; set; }
        public int nDestPage { get; set; }
        public FixedRect zoomRect { get; set; }
        public int zoom { get; set; }
        public AuditResult nCurAudit { get; set; }
    }
}
