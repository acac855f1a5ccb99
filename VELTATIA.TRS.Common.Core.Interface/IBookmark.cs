using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Bookmark in a tree. Children and Parent give its place, and SortOrder is a double so an item
	/// can fall between two others.
	/// </summary>
	public interface IBookmark : ILink
	{
		string Title {get;}
		IBookmark[] Children {get;}
		IBookmark Parent {get;}

		long Color{get;}
		long PageJustification{get;}
		bool IsOpen{get;}
		long Indent{get;}
		double SortOrder{get;}

		/// <summary>
		/// Copies the bookmark to a target source node/target node/parent bookmark.
		/// </summary>
		/// <param name="targetSourceNode">Target source node.</param>
		/// <param name="targetTargetNode">Target target node.</param>
		/// <param name="targetParentBookmark">Parent bookmark (may be null).</param>
		/// <returns>IBookmark instance.</returns>

		IBookmark CopyTo(INode targetSourceNode, INode targetTargetNode, IBookmark targetParentBookmark);

        /// <summary>
        /// Overloads pass a user, and optionally a generic flag, on to the copy.
        /// </summary>
        IBookmark CopyTo(INode targetSourceNode, INode targetTargetNode, IBookmark targetParentBookmark, IUser user);

        IBookmark CopyTo(INode targetSourceNode, INode targetTargetNode, IBookmark targetParentBookmark, bool isGeneric, IUser user);
    }
}
