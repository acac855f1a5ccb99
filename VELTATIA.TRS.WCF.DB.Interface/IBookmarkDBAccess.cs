/*
 * Bookmark access: add, update and delete LmBookmark records by key or by object, plus
 * per-document counts, sort orders, existence checks and report queries. Counts and sort orders
 * return a plain long, not a nullable one as the write methods do.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IBookmarkDBAccess
    {
        long? AddNew(LmBookmark param);
        long? Update(LmBookmark param);
        long? Delete(long param);
        long? DeleteDbObject(LmBookmark param);
        bool IsExistBookmark(LmBookmark param);
        long GetBookmarkSortOrder(long bookmarkKey);
        long GetMaxSortOrder(long documentKey);
        /// <summary>
        /// Two count methods exist for a document, this one and GetBookmarkCount below, so pick the
        /// one whose treatment of deleted bookmarks matches the caller's need.
        /// </summary>
        long GetBookmarkCountIncludeDeletedBookmark(long documentKey);
        long GetBookmarkCount(long documentKey);
        bool IsReconciledBookmark(long documentKey, long bookmarkKey);
        long GetBookmarkCountByGroupName(long documentKey, string bookmarkGroupname);
        long GetReconciledBookmarkCount(long documentKey, string bookmarkGroupname);
        bool CheckIsValidBookmark(long bookmarkKey);
        bool IsExistMigratedBookmark(long documentKey, string groupname);
        bool HasChildBookmark(long documentKey, long bookmarkKey);
        /// <summary>
        /// Same report shape as the annotation and hyperlink reports: separate source and
        /// destination date ranges, with a Pub form below.
        /// </summary>
        DataTable GetEctdVirtualBookmarkForReport(string sourceApplication, string sourceSequence, string destApplication, string destSequence, string title, string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate);
        DataTable GetPubVirtualBookmarkForReport(string publication, string volume, string title, string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate);
    }
}
