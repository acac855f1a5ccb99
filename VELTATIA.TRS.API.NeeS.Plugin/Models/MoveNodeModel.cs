/*
 * Request data for moving the listed nodes of a publication under a target node, with a security
 * key.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class MoveNodeModel
    {
        public string SecurityKey { get; set; }

        public long PubId { get; set; }

        public long TargetNodeId { get; set; }

        public List<long> SelectedNodeIds { get; set; }
    }
}
