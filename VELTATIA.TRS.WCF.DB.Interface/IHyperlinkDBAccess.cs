/*
 * Repository over LmHyperlink plus hyperlink queries per document key: all, locked, unlocked and
 * other links, most of them optionally narrowed by a link group name. Fetches return DataSets,
 * counts return int, and report queries return DataTables. Paging takes two forms: an optional
 * int[] pageRange on the All methods, and rowNumLow to rowNumHigh bounds on the InRange methods.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IHyperlinkDBAccess : IRepository<LmHyperlink>
    {
        int CountUnlockedLinksbyKeyandGroup(long documentKey, string linkGroupName);
        DataSet GetLinkInfomation(long hyperLinkKey);
        /// <summary>
        /// Report query with separate source and destination date ranges;
        /// GetPubVirtualHyperLinkForReport at the end is the publication and volume form.
        /// </summary>
        DataTable GetEctdVirtualHyperLinkForReport(string sourceApplication, string sourceSequence, string destApplication, string destSequence, string title, string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate);
        DataSet GetExistLinksbyKey(long documentKey);
        DataSet GetExistLinksbyKeyandGroup(long documentKey, String linkGroupName);
        /// <summary>
        /// pageRange defaults to null, so callers may omit it; the matching Count methods accept
        /// the same optional argument, so a count can be filtered the same way as its fetch.
        /// </summary>
        DataSet GetAllLinksbyKey(long documentKey, int[] pageRange = null);
        /// <summary>
        /// The row-number bounds are long, unlike the int pageRange; most link categories have both
        /// a plain form and an InRange form.
        /// </summary>
        DataSet GetAllLinksinRangebyKey(long documentKey, long rowNumLow, long rowNumHigh);
        DataSet GetAllLinksbyKeyandGroup(long documentKey, string linkGroupName, int[] pageRange = null);
        DataSet GetAllLinksinRangebyKeyandGroup(long documentKey, string linkGroupName, long rowNumLow, long rowNumHigh);
        DataSet GetLockedLinksbyKey(long documentKey);
        DataSet GetLockedLinksinRangebyKey(long documentKey, long rowNumLow, long rowNumHigh);
        DataSet GetLockedLinksbyKeyandGroup(long documentKey, string linkGroupName);
        /// <summary>
        /// Later members spell the type Int64, the same type as long, so their signatures match the
        /// earlier ones.
        /// </summary>
        DataSet GetLockedLinksinRangebyKeyandGroup(Int64 documentKey, string linkGroupName, Int64 rowNumLow, Int64 rowNumHigh);
        DataSet GetOtherLinksbyKey(Int64 documentKey);
        DataSet GetOtherLinksinRangebyKey(Int64 documentKey, Int64 rowNumLow, Int64 rowNumHigh);
        DataSet GetOtherLinksbyKeyandGroup(Int64 documentKey, string linkGroupName);
        DataSet GetOtherLinksinRangebyKeyandGroup(Int64 documentKey, string linkGroupName, Int64 rowNumLow, Int64 rowNumHigh);
        int CountAllLinksbyKey(Int64 documentKey, int[] pageRange = null);
        int CountAllLinksbyKeyandGroup(Int64 documentKey, string linkGroupName, int[] pageRange = null);
        int CountLockedLinksbyKey(Int64 documentKey);
        int CountLockedLinksbyKeyandGroup(Int64 documentKey, string linkGroupName);
        int CountUnlockedLinksbyKey(Int64 documentKey);
        DataTable GetPubVirtualHyperLinkForReport(string publication, string volume, string title, string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate);
    }
}
