/*
 * Converts a bookmark and all its descendants into a tree of models carrying ID, title and child
 * nodes.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class BookmarkNodeModel : NamedObjectModel
    {
        public IList<BookmarkNodeModel> Nodes { get; set; }

        public BookmarkNodeModel()
        {
        }

        /// <summary>
        /// Does not call the base constructor with the bookmark; it sets ID and Name from Title
        /// directly, so Description stays null.
        /// </summary>
        public BookmarkNodeModel(IPubBookmark bookmark)
        {
            ID = bookmark.ID;
            Name = bookmark.Title;
            Nodes = ConvertChildrenBookmarkModels(bookmark);
        }

        /// <summary>
        /// Recurses once per bookmark level, so the call depth equals the depth of the bookmark
        /// tree.
        /// </summary>
        private IList<BookmarkNodeModel> ConvertChildrenBookmarkModels(IPubBookmark bookMark)
        {
            List<BookmarkNodeModel> bookmarkNodes = new List<BookmarkNodeModel>();

            // A bookmark with no children gets an empty list, never null, so leaf nodes can be
            // iterated without a check.
            if (bookMark.ChildCollection.Count > 0)
            {
                foreach (IPubBookmark node in bookMark.ChildCollection)
                {
                    BookmarkNodeModel child = new BookmarkNodeModel(node);
                    child.Nodes = ConvertChildrenBookmarkModels(node);
                    bookmarkNodes.Add(child);
                }

                return bookmarkNodes;
            }
            else
            {
                return bookmarkNodes;
            }
        }
    }
}
