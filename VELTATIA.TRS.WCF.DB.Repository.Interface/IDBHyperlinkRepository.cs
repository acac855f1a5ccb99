/*
 * Adds to the LmHyperlink repository the full set of hyperlink queries for a document. Counts and
 * reads are split into all, locked, unlocked and other links, each with an overload that adds a
 * link group name. It also covers row-range paging, existence probes, bulk key rewrites when a
 * document is replaced, reconciliation reads and report queries.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBHyperlinkRepository : IDBAccess, IDisposable, IRepository<LmHyperlink>
    {
        long CloneLink(long hyperlinkKey, long documentKey, string userId);
        /// <summary>
        /// pageRange defaults to null, so callers may omit it; only the all-links counts and reads
        /// accept a page range.
        /// </summary>
        int CountAllLinksbyKey(long documentKey, int[] pageRange = null);
        int CountAllLinksbyKeyandGroup(long documentKey, string linkGroupName, int[] pageRange = null);
        /// <summary>
        /// Locked and unlocked counts take no page range. Unlocked links also have no matching read
        /// method, only these counts.
        /// </summary>
        int CountLockedLinksbyKey(long documentKey);
        int CountLockedLinksbyKeyandGroup(long documentKey, string linkGroupName);
        int CountUnlockedLinksbyKey(long documentKey);
        int CountUnlockedLinksbyKeyandGroup(long documentKey, string linkGroupName);
        DataSet GetAllLinksbyKey(long documentKey, int[] pageRange = null);
        DataSet GetAllLinksbyKeyandGroup(long documentKey, string linkGroupName, int[] pageRange = null);
        /// <summary>
        /// Paging uses the row numbers rowNumLow and rowNumHigh as longs, separate from the int
        /// page range above.
        /// </summary>
        DataSet GetAllLinksinRangebyKey(long documentKey, long rowNumLow, long rowNumHigh);
        DataSet GetAllLinksinRangebyKeyandGroup(long documentKey, string linkGroupName, long rowNumLow, long rowNumHigh);
        DataSet GetExistLinksbyKey(long documentKey);
        DataSet GetExistLinksbyKeyandGroup(long documentKey, string linkGroupName);
        DataSet GetLinkInfomation(long hyperLinkKey);
        DataSet GetLockedLinksbyKey(long documentKey);
        DataSet GetLockedLinksbyKeyandGroup(long documentKey, string linkGroupName);
        DataSet GetLockedLinksinRangebyKey(long documentKey, long rowNumLow, long rowNumHigh);
        DataSet GetLockedLinksinRangebyKeyandGroup(long documentKey, string linkGroupName, long rowNumLow, long rowNumHigh);
        /// <summary>
        /// The Other reads mirror the All and Locked sets, with and without a group name and with
        /// row ranges.
        /// </summary>
        DataSet GetOtherLinksbyKey(long documentKey);
        DataSet GetOtherLinksbyKeyandGroup(long documentKey, string linkGroupName);
        DataSet GetOtherLinksinRangebyKey(long documentKey, long rowNumLow, long rowNumHigh);
        DataSet GetOtherLinksinRangebyKeyandGroup(long documentKey, string linkGroupName, long rowNumLow, long rowNumHigh);
        /// <summary>
        /// These update methods rewrite link references from an original document key to a new one
        /// and return a bool. Their variants add the destination name, leaf key and group name as
        /// further parameters.
        /// </summary>
        bool UpdateHyperLinkByDestDocKey(long orgDestDocKey, long newDestDocKey);
        bool UpdateHyperLinkByDestDocKeyAndName(long orgDestDocKey, long newDestDocKey, string destDocName);
        bool UpdateHyperlinkWithDocAndLeafKeyAndGroup(long orgDestDocKey, long newDestDocKey, long leafKey, string groupName);
        bool UpdateHyperlinkWithDocKeyNameAndLeafAndGroup(long orgDestDocKey, long newDestDocKey, string destDocName, long leafKey, string groupName);
        bool UpdateDestDocKeyNameGenericWithKeys(long orgDestDocKey, long newDestDocKey);
        bool UpdateDestDocKeyNameGenericWithKeysAndName(long orgDestDocKey, long newDestDocKey, string destDocName);
        bool UpdateDocumentKeyByKeys(long orgDocumentKey, long newDocumentKey);
        bool UpdateDocumentKeyByKeysAndName(long orgDocumentKey, long newDocumentKey, long leafKey, string groupName);
        DataSet GetLinks(long rendition, string group, long hyperLinkId, bool includeGeneric);
        /// <summary>
        /// These IsExist probes return a DataSet rather than a bool, so callers test for rows.
        /// </summary>
        DataSet IsExistHyperlinkByKeysAndPageAndLinkRects(long documentKey, long srcPageNum, long linkRectLeft, long linkRectRight, long linkRectTop, long linkRectBottom);
        DataSet IsExistHyperlinkByKeysAndPageAndLinkRectsAndGroupName(long documentKey, long srcPageNum, long linkRectLeft, long linkRectRight, long linkRectTop, long linkRectBottom, string groupName);
        DataSet IsExistMigratedLinkByKey(long documentKey);
        DataSet IsExistMigratedLinkByKeyAndGroupName(long documentKey, string groupName);
        /// <summary>
        /// Reconciled reads come back as a DataTable, with matching int counts below.
        /// </summary>
        DataTable GetReconciledLinkInfoByDocument(long documentKey);
        DataTable GetReconciledLinkInfoByDocumentAndLinkGroupName(long documentKey, string linkGroupName);
        int GetReconciledLinkCountByDocument(long documentKey);
        int GetReconciledLinkCountByDocumentAndLinkGroupName(long documentKey, string linkGroupName);
        /// <summary>
        /// The validity check returns int rather than bool, unlike CheckIsValidBookmark in the
        /// bookmark repository.
        /// </summary>
        int CheckIsValidLink(long hyperLinkKey);
        /// <summary>
        /// These report queries mirror the bookmark repository's virtual-bookmark reports, with the
        /// same filters and four DateTime bounds.
        /// </summary>
        DataTable GetEctdVirtualHyperLinkForReport(string sourceApplication, string sourceSequence, string destApplication, string destSequence, string title, string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate);
        DataTable GetPubVirtualHyperLinkForReport(string publication, string volume, string title, string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate);
    }
}
