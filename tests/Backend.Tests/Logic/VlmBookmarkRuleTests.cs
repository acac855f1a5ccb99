/*
 * Runs the link manager's bookmark logic against the database that the test container connects to.
 * Each test instance gets its own container and a random document key, so rows written by other
 * tests or earlier runs stay out of every query. Store inserts one bookmark row and returns its
 * key, and ChildrenOf reads a parent's children back as title, sort order and indent. Each test
 * builds a small tree with Store, calls the logic, and then checks the tree through ChildrenOf.
 * The final theory needs no database and uses a bare VlmBookmark.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Backend.Tests.Db;
using Unity;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Xunit;

namespace Backend.Tests.Logic
{
    /// <summary>
    /// The link manager's bookmark tree on the real PostgreSQL: the children of a bookmark come by
    /// sort order, a delete only marks the row, renumbering and moving keep the order, and a
    /// bookmark of another group is not the source group's to change.
    /// </summary>
    public class VlmBookmarkRuleTests
    {
        private readonly IUnityContainer _container = DbTestSettings.ServiceContainer();

        /// <summary>A document key no other test uses.</summary>
        private readonly long _documentKey = 900000000L + new Random().Next(1, 99999999);

        /// <summary>
        /// Inserts one row for this test's document and returns the key that the insert left in ID,
        /// so ID is read only after InsertBookmarkInfoIntoDB. A failed insert fails the test at
        /// once rather than later in a lookup.
        /// </summary>
        private long Store(string title, long parentKey, long sortOrder, long indent = 0)
        {
            using (VlmBookmark bookmark = _container.Resolve<VlmBookmark>())
            {
                Assert.True(bookmark.InsertBookmarkInfoIntoDB(new LmBookmark
                {
                    DocumentKey = _documentKey,
                    Title = title,
                    Parentkey = parentKey,
                    Sortorder = sortOrder,
                    Indent = indent
                }));
                return bookmark.ID;
            }
        }

        /// <summary>
        /// GetChildBookmarks gives null when a parent has no children, so null becomes an empty
        /// list. The rows keep the order the call returns them in, and that order is what the
        /// assertions check.
        /// </summary>
        private List<(string Title, long SortOrder, long Indent)> ChildrenOf(long parentKey)
        {
            var rows = _container.Resolve<VlmBookmark>().GetChildBookmarks(_documentKey, parentKey, null) as DataRowCollection;
            return rows == null
                ? new List<(string, long, long)>()
                : rows.Cast<DataRow>().Select(r => (Convert.ToString(r["TITLE"]), Convert.ToInt64(r["SORTORDER"]), Convert.ToInt64(r["INDENT"]))).ToList();
        }

        [Fact]
        public void ChildBookmarks_ComeBySortOrder_AndNoneGivesNull()
        {
            // The children are stored out of order (3, 1, 2), so only the sort order, not the
            // insert order, can produce 2.1, 2.2, 2.3.
            long parent = Store("Module 2", VlmBookmark.RootParentKey, 1);
            Store("2.3", parent, 3, 1);
            Store("2.1", parent, 1, 1);
            Store("2.2", parent, 2, 1);

            Assert.Equal(new[] { "2.1", "2.2", "2.3" }, ChildrenOf(parent).Select(c => c.Title));
            // A key far past any stored one has no children, and the call then gives null rather
            // than an empty collection.
            Assert.Null(_container.Resolve<VlmBookmark>().GetChildBookmarks(_documentKey, parent + 1000000, null));
        }

        [Fact]
        public void DeleteBookmarkInfo_MarksTheRowDeleted_AndRestoreBringsItBack()
        {
            long parent = Store("Module 3", VlmBookmark.RootParentKey, 1);
            long kept = Store("3.1", parent, 1, 1);
            long gone = Store("3.2", parent, 2, 1);

            var bookmark = _container.Resolve<VlmBookmark>();
            Assert.True(bookmark.DeleteBookmarkInfo(new LmBookmark { Title = "not written" }, gone));

            Assert.Equal(new[] { "3.1" }, ChildrenOf(parent).Select(c => c.Title));
            var repository = _container.Resolve<IDBBookmarkRepository>();
            // Module 3, 3.1 and the deleted 3.2 make three, because the delete only marks 3.2 and
            // the repository still counts it.
            Assert.Equal(3, repository.GetBookmarkCountIncludeDeletedBookmark(_documentKey));
            Assert.True(repository.RestoreBookmark(_documentKey, gone, 1, 5));
            Assert.Equal(new[] { "3.1", "3.2" }, ChildrenOf(parent).Select(c => c.Title));
        }

        [Fact]
        public void ReOrderBookmark_NumbersEachLevelInStepsKeepingTheOrder()
        {
            long first = Store("A", VlmBookmark.RootParentKey, 7);
            long second = Store("B", VlmBookmark.RootParentKey, 9);
            Store("A.2", first, 40, 1);
            Store("A.1", first, 30, 1);

            // With step 10, the roots A (7) and B (9) become 10 and 20. The children A.1 (30) and
            // A.2 (40) also start again at 10, so each level is numbered on its own.
            Assert.True(_container.Resolve<VlmBookmark>().ReOrderBookmark(_documentKey, 10));

            Assert.Equal(new[] { ("A", 10L), ("B", 20L) }, ChildrenOf(VlmBookmark.RootParentKey).Select(c => (c.Title, c.SortOrder)));
            Assert.Equal(new[] { ("A.1", 10L), ("A.2", 20L) }, ChildrenOf(first).Select(c => (c.Title, c.SortOrder)));
        }

        [Fact]
        public void MovingABookmarkToTheTop_PutsItsDescendantsRightAfterIt()
        {
            long root = Store("Root", VlmBookmark.RootParentKey, 1);
            long moved = Store("Moved", root, 1, 1);
            long child = Store("Child", moved, 1, 2);
            Store("Grandchild", child, 1, 3);

            var bookmark = _container.Resolve<VlmBookmark>();
            // Every row was stored with sort order 1, so the maximum is 1 and the moved bookmark
            // gets 2.0, which places it after Root.
            double sortOrder = bookmark.GetMaxSortOrder(_documentKey) + 1.0d;
            Assert.True(bookmark.UpdateBookmarkDataRelatedMove(_documentKey, moved, VlmBookmark.RootParentKey, sortOrder, 0));
            // The ref value advances once per descendant. Child takes 3 with indent 1 and
            // Grandchild takes 4 with indent 2, each one level below its parent's new indent,
            // which leaves sortOrder at 4.
            bookmark.UpdateChildBookmarksSortOrderAndIndent(_documentKey, moved, ref sortOrder, 0, null);

            Assert.Equal(new[] { "Root", "Moved" }, ChildrenOf(VlmBookmark.RootParentKey).Select(c => c.Title));
            Assert.Equal(new[] { ("Child", 3L, 1L) }, ChildrenOf(moved));
            Assert.Equal(new[] { ("Grandchild", 4L, 2L) }, ChildrenOf(child));
            Assert.Equal(4d, sortOrder);
        }

        [Theory]
        [InlineData(@"EXCTDXP\SubmissionKey\1", @"EXCTDXP\SubmissionKey\1", true)]
        [InlineData(@"EXCTDXP\SubmissionKey\1", null, false)]
        [InlineData(@"EXCTDXP\SubmissionKey\1", @"EXCTDXP\SubmissionKey\2", false)]
        [InlineData("", null, true)]
        public void OnlyTheSourceGroupsOwnBookmarksMayBeChanged(string sourceGroup, string bookmarkGroup, bool available)
        {
            // A bare VlmBookmark with no container or database is used here. In these cases a
            // matching group counts as available, and so does an empty source group with a null
            // bookmark group. HasChildBookmark gives the opposite answer each time.
            var bookmark = new VlmBookmark();
            Assert.Equal(available, bookmark.IsAvailabelBookmark(sourceGroup, bookmarkGroup));
            Assert.Equal(!available, bookmark.HasChildBookmark(sourceGroup, bookmarkGroup));
        }
    }
}
