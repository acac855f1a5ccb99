using System.Collections.Generic;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Request body for deleting reconciled links of a document; AppType carries an ApplicationType
    /// value.
    /// </summary>
    public class Reconcile
    {
        public DmsVlmInfo DmsInfo { get; set; }
        public List<LinkAnnotInfo> LinkAnnotInfos { get; set; }
        public int AppType { get; set; }
    }
}
