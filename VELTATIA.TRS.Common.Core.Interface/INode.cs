using System.Runtime.InteropServices;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Defines the common behavior for all nodes within a ICH eCTD's exchanges.
    /// </summary>
    [ComVisible(false)]
    public interface INode : IIdObject
    {
        /// <summary>
        /// The DMS Rendition of this node.
        /// </summary>
        IDmsRendition DmsRendition { get; set; }

        /// <summary>
        /// Gets the INodeContainer which contains this node.
        /// </summary>
        INodeContainer NodeContainer { get; }
    }
}
