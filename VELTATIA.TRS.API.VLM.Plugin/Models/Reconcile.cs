using System.Collections.Generic;
using VELTATIA.TRS.Common.PDF.Logic;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Request body for deleting reconciled links of a document; AppType carries an ApplicationType
    /// value.
    /// </summary>
    public class Reconcile
    {
        public DmsInfo DmsInfo { get; set; }
        public List<LinkAnnotInfo> LinkAnnotInfos { get; set; }
        public int AppType { get; set; }
    }
}
