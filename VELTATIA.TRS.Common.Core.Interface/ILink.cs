using System.Runtime.InteropServices;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// This interface is used for inherit properties & methods for all link types.
    /// </summary>
    [ComVisible(false)]
    public interface ILink : IIdObject
    {
        /// <summary>
        /// What the link does when followed.
        /// </summary>
        ActionType ActionType { get; }

        /// <summary>
        /// key of the Rendition in which this component is located.
        /// </summary>
        long TargetRenditionKey { get; set; }

        /// <summary>
        /// The DmsRendition of the source node.
        /// </summary>
        IDmsRendition SourceRendition { get; }

        /// <summary>
        /// The DmsRendition of the target node.
        /// </summary>
        IDmsRendition TargetRendition { get; set; }

        /// <summary>
        /// The business object of this link.
        /// </summary>
        IAction Action { get; }

        /// <summary>
        /// The target rendition name. To provide target rendition link support to the viewers.
        /// </summary>
        string TargetRenditionName { get; set; }

        /// <summary>
        /// Get the target leaf key of this link.
        /// </summary>
        /// <param name="node">The node of this link.</param>
        long GetTargetLeafKey(INode node);

        /// <summary>
        /// Save this link to the database for further open and display.
        /// </summary>
        void Save();

        /// <summary>
        /// Display style of the link.
        /// </summary>
        long Style { get; }
        bool IsDeleted { get; }

        /// <summary>
        /// Whether the target opens in a new window.
        /// </summary>
        long OpenInWindow { get; }

        /// <summary>
        /// Type of the Link.
        /// </summary>
        long Type { get; }

        /// <summary>
        /// True when the link involves a node of the given container.
        /// </summary>
        bool IsRelated(INodeContainer nodeContainer);
    }
}
