using System.Collections.Generic;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Admin;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Agent
{
    /// <summary>
    /// The child folders of an expanded node, or that the node is a dossier.
    /// </summary>
    public class ExpandManualDiscoverResult
    {
        public ExpandResult ExpandResult { get; set; }
        public List<ManualDiscoverNode> ListNodes { get; set; }
    }
}
