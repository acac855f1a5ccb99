using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Bookmark tied to a leaf; bookmarks nest through Children to form a tree.
    /// </summary>
    public interface ILeafBookmark : ILeafLink
    {
        /// <summary>
        /// Bookmark childrent for current linke leaf boomark.
        /// </summary>
        ILeafBookmark[] Children { get; }

        /// <summary>
        /// The IBookmark interface of this link leaf bookmark.
        /// </summary>
        IBookmark Bookmark { get; }

        /// <summary>
        /// This methon used for copy past to create a new link between the source and target.
        /// </summary>
        /// <param name="targetParentLeafBookmark"></param>
        /// <param name="copyLinkInfos"></param>
        /// <param name="logger"></param>
        void CopyTo(ILeafBookmark targetParentLeafBookmark, ICopyLinkInfos copyLinkInfos, ITrsLogger logger);
    }
}
