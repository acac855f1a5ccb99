using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Request body for auditing the properties of the link at linkRect on page nSourcePage.
    /// </summary>
    public class AuditHyperlinkPropertiesRequestModel
    {
        public DmsVlmInfo DmsInfo { get; set; }
        public int nSourcePage { get; set; }
        public FixedRect linkRect { get; set; }
        public AuditResult nCurAudit { get; set; }
    }
}
