using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Hyperlink between a page of a source document and a target, kept with its annotation.
    /// </summary>
    public interface IHyperLink : ILink
    {
        /// <summary>
        /// Page Number of source document.
        /// </summary>
        long PageNumber { get; }

        /// <summary>
        /// The Annotation(IHD File) of the link.
        /// </summary>
        IAnnotation Annotation { get; }

        /// <summary>
        /// Highlight
        /// </summary>
        long Highlight { get; }

        /// <summary>
        /// LinkText
        /// </summary>
        string LinkText { get; }

        /// <summary>
        /// DestinationPageType
        /// </summary>
        long DestinationPageType { get; }

        /// <summary>
        /// BookmarkTitle
        /// </summary>
        string BookmarkTitle { get; }

        /// <summary>
        /// Copy it to parent of target nodes.
        /// </summary>
        void CopyTo(INode targetSourceNode, INode targetTargetNode);

        /// <summary>
        /// Same copy as the two-node overload, recorded for the given user.
        /// </summary>
        void CopyTo(INode targetSourceNode, INode targetTargetNode, IUser user);

        /// <summary>
        /// isGeneric is passed through to the copied link; compare ILeafLink.IsGeneric.
        /// </summary>
        void CopyTo(INode targetSourceNode, INode targetTargetNode, bool isGeneric, IUser user);
    }
}
