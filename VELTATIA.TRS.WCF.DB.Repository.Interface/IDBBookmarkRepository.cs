/*
 * Declares bookmark persistence behind one disposable contract. It covers entity writes with
 * nullable-long results, per-document counts and DataSet reads, tree navigation by parent and
 * group, bulk updates that repoint bookmarks when a document key changes, and report queries.
 * Domain types are written out in full because the Domain namespace is not imported here.
 */
using System;
using System.Data;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBBookmarkRepository : IDBAccess, IDisposable
    {
        long? AddNew(VELTATIA.TRS.Common.Data.Domain.LmBookmark param);
        long? Update(VELTATIA.TRS.Common.Data.Domain.LmBookmark param);
        long? Delete(long param);
        bool IsExistBookmark(VELTATIA.TRS.Common.Data.Domain.LmBookmark param);
        long? DeleteDbObject(VELTATIA.TRS.Common.Data.Domain.LmBookmark param);
        DataSet GetBookmarkInfomation(long bookmarkKey);
        bool CheckIsValidBookmark(long bookmarkKey);
        /// <summary>
        /// Sort order is returned as long here but accepted as double by UpdateSortOrder,
        /// UpdateChildSortOrder and the move and restore methods, so keep both sides in mind when
        /// changing how sort order is stored.
        /// </summary>
        long GetBookmarkSortOrder(long bookmarkKey);
        long GetMaxSortOrder(long documentKey);
        /// <summary>
        /// Unlike GetBookmarkCount, this count is named to include deleted bookmarks; both are
        /// keyed by document.
        /// </summary>
        long GetBookmarkCountIncludeDeletedBookmark(long documentKey);
        DataSet GetAllBookmarkInfo(long documentKey);
        long GetBookmarkCount(long documentKey);
        DataSet GetBookmarkIsExistByGroupName(long documentKey, string bookmarkGroupname);
        DataSet GetReconciledBookmarkInfo(long documentKey, string bookmarkGrounname);
        bool IsExistMigratedBookmark(long documentKey, string groupname);
        bool IsReconciledBookmark(long documentKey, long bookmarkKey);
        bool HasChildBookmark(long documentKey, long bookmarkKey);
        DataSet GetChildBookmarks(long documentKey, long bookmarkKey);
        long GetBookmarkCountByGroupName(long documentKey, string bookmarkGroupname);
        DataSet GetAllBookmarkInfoByGroupName(long documentKey, string bookmarkGroupname);
        long GetReconciledBookmarkCount(long documentKey, string bookmarkGroupname);
        DataSet GetBookmarks(long rendition, string group, bool includeGeneric);
        DataSet GetChildren(long parent, string group, bool includeGeneric);
        DataSet GetBookmarkKeyFromTitle(long documentKey, string title, string bookmarkGroupname);
        DataSet GetRootBookmarks(long documentKey, string bookmarkGroupname, bool includeGeneric);
        DataSet GetChildBookmarksByDockeyAndBookmarkgroup(long documentKey, string bookmarkGroupname, bool includeGeneric);
        bool UpdateOpenFlag(long documentKey, long bookmarkKey, long isOpen);
        bool UpdateSortOrder(long documentKey, long bookmarkKey, double sortOrder);
        /// <summary>
        /// Takes an increase rather than an absolute value, unlike UpdateSortOrder above.
        /// </summary>
        bool UpdateChildSortOrder(long documentKey, long bookmarkKey, double sortOrderIncrease);
        /// <summary>
        /// The DestDoc and UpdateDocumentKey methods rewrite references from an original document
        /// key to a new one and return a bool. Their overloads add destDocName, leafKey and
        /// groupName as further parameters.
        /// </summary>
        bool UpdateDestDocKeyNameGeneric(long originalDocKey, long newDocKey, string destDocName);
        bool UpdateBookmarkSortOrderAndIndent(long documentKey, long bookmarkKey, double sortOrder, long levelIndent);
        bool RestoreBookmark(long documentKey, long bookmarkKey, long indent, double sortOrder);
        bool UpdateDocumentKey(long originalDocKey, long newDocKey, long leafKey, string groupName);
        bool UpdateDestDocKeyName(long originalDocKey, long newDocKey, string destDocName, long leafKey, string groupName);
        bool UpdateBookmarkDataRelatedMove(long documentKey, long bookmarkKey, long parentKey, double sortOrder, long levelIndent);
        /// <summary>
        /// Report queries take separate source and destination date ranges, four DateTime values in
        /// all, and return a DataTable. The Pub variant replaces the application and sequence
        /// filters with publication and volume.
        /// </summary>
        DataTable GetEctdVirtualBookmarkForReport(string sourceApplication, string sourceSequence, string destApplication, string destSequence, string title, string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate);
        DataTable GetPubVirtualBookmarkForReport(string publication, string volume, string title, string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate);
    }
}
