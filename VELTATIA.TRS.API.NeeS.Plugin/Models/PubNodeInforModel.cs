using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    /// <summary>
    /// Presentation model for PubNode Info during the create/update node actions
    /// </summary>
    public class PubNodeInforModel
    {
        /// <summary>
        /// The DMS file and the node it goes with, passed together while a node is created or
        /// updated.
        /// </summary>
        public DmsFile DmsFile { get; set; }
        public IPubNode PubNode { get; set; }
        /// <summary>
        /// Marks whether the node is created as a child rather than a sibling.
        /// </summary>
        public bool IsNodeChild { get; set; }
    }
}
