/*
 * Reads, counts, saves, deletes and exports virtual bookmarks kept in a store behind
 * VBookmarkManager, and counts or reads the real bookmarks of a PDF opened through DmsHelper.
 * Unity injects dependencies as factory delegates. The manager and the service helper are created
 * on first use and then cached for the life of the instance. The save methods compare the caller's
 * list with what the store holds: stored keys missing from the list are deleted, entries with a
 * key of 0 or less are inserted, and matching keys are updated. Reads turn DataRows into
 * BookmarkInfoData in depth-first tree order, and the export writes the same tree as delimited
 * lines with dotted outline numbers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Core;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using VELTATIA.TRS.eCTD.Core.Interface;
using log4net;
using Unity;
using System.IO;
using System.Text;
using System.Reflection;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using IBookmark = VELTATIA.TRS.Common.PDF.Interface.IBookmark;
using IDocument = VELTATIA.TRS.Common.PDF.Interface.IDocument;

namespace VELTATIA.TRS.Common.PDF.Vlm.Business
{
    /// <summary>
    /// Dispose only clears the manager factory. A manager created earlier stays cached and keeps
    /// working, but one not yet created can no longer be made.
    /// </summary>
    public class Bookmark : IDisposable
    {
        /// <summary>
        /// Every catch block in this class writes its exception to this logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Filled on the first read of VBookmarkManager and then shared by all later calls on this
        /// instance, including the parallel loops.
        /// </summary>
        private VBookmarkManager _vBookmarkManager = null;

        private IServiceHelper _serviceHelper;
        /// <summary>
        /// Optional. ConvertVirtualBookmarks logs the overwrite event only when this is set, and
        /// passes it on to the converter.
        /// </summary>
        public IEventLog EventLogger { get; set; }

        /// <summary>
        /// The VBookmarkManager property calls this factory on first use and caches what it
        /// returns.
        /// </summary>
        [Dependency]
        public Func<VBookmarkManager> GetVBookmarkManager { get; set; }

        /// <summary>
        /// Called afresh each time a converter is needed; no converter is cached on the instance.
        /// </summary>
        [Dependency]
        public Func<BookmarksConverter> BookmarksConverter { get; set; }

        /// <summary>
        /// Used only to open PDFs. The helper is disposed right after opening, and the opened
        /// document is disposed separately after it has been read.
        /// </summary>
        [Dependency]
        public Func<DmsHelper> GetDmsHelper { get; set; }

        /// <summary>
        /// The first read calls the injected factory; later reads return the same object.
        /// </summary>
        protected VBookmarkManager VBookmarkManager
        {
            get
            {
                if (_vBookmarkManager == null)
                {
                    _vBookmarkManager = GetVBookmarkManager();
                }
                return _vBookmarkManager;
            }
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Created on first read only when a factory was injected; otherwise it stays null.
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null) _serviceHelper = GetServiceHelper();
                return _serviceHelper;
            }
        }

        /// <summary>
        /// Counts bookmarks through the cached manager and returns the count together with the
        /// DocumentKey already set on bookmarkInfo. Exceptions are logged and rethrown.
        /// </summary>
        public async Task<(long bookmarkCount,long documentKey)> GetBookmarkCount(DmsInfo dms, string curUser,BookmarkInfoData bookmarkInfo, bool useGroupName)
        {
            long bookmarkCount = 0;
            try
            {
                using (GetVBookmarkManager())
                {
                    bookmarkCount = VBookmarkManager.GetBookmarkCount(dms, curUser, bookmarkInfo, useGroupName);
                }
            }
            catch (Exception exc)
            {
                Log.Error("GetBookmarkCount throw expcetion", exc);
                throw;
            }

            // The work is done synchronously; this only wraps the tuple in a task that has already
            // finished.
            return await Task.FromResult((bookmarkCount, bookmarkInfo.DocumentKey));
        }

        /// <summary>
        /// Converts the document's bookmarks into virtual ones unless the group already holds some.
        /// When bookmarks exist and isOverwrite is false, it returns true at once without
        /// converting. With isOverwrite, it first deletes every stored bookmark of the group and
        /// logs an information event, then converts. Otherwise the converter's result is returned.
        /// </summary>
        public bool ConvertVirtualBookmarks(DmsInfo dmsInfo, string streamId, bool isOverwrite, int appType, string user)
        {
            var lmDocument = GetLMDmsDocument(dmsInfo);
            long sourceDocumentKey;
            // The out value is the key of the stored source document, which the overwrite branch
            // needs to load the existing rows.
            var bmCount = VBookmarkManager.GetBookmarkCountByGroupName(lmDocument, dmsInfo.GroupName, user, out sourceDocumentKey);
            if (bmCount > 0)
            {
                if (isOverwrite)
                {
                    // Loads the full stored list so the delete covers the whole group. If no rows
                    // come back, the list is null and DeleteVirtualBookmarks returns false without
                    // deleting anything.
                    var allVirtualBookmarks = GetAllVirtualBookmarks(dmsInfo.LeafNodeKey, sourceDocumentKey, dmsInfo.GroupName, user);
                    DeleteVirtualBookmarks(allVirtualBookmarks);
                    if (EventLogger != null)
                        EventLogger.ProcessLog(
                            null,
                            AgentProcessType.GenericAgent,
                            ErrorType.Information,
                            null,
                            "Information.Automation.AutoBuildingSubmission.Bookmark.Override.1",
                            dmsInfo.ReferencePath);
                }
                else
                {
                    return true;
                }
            }

            using (var bookmarksConverter = BookmarksConverter())
            {
                // Set before converting so the converter writes to the same event log.
                bookmarksConverter.EventLogger = EventLogger;
                return bookmarksConverter.ConvertBookmarks(dmsInfo, user, appType, streamId);
            }

        }

        /// <summary>
        /// Returns null, not an empty sequence, when the group has no bookmarks. The save methods
        /// rely on that: GetDeleteVirtualBookmarks and GetUpdatedVirtualBookmarks treat null as
        /// nothing stored.
        /// </summary>
        public IEnumerable<BookmarkInfoData> GetAllVirtualBookmarks(DmsInfo dmsInfo, string user)
        {
            try
            {
                var lmDmsDocument = GetLMDmsDocument(dmsInfo);
                long documentKey;
                var bmCount = VBookmarkManager.GetBookmarkCountByGroupName(lmDmsDocument, dmsInfo.GroupName, user, out documentKey);
                return bmCount <= 0 ? null : GetAllVirtualBookmarks(dmsInfo.LeafNodeKey, documentKey, dmsInfo.GroupName, user);
            }
            catch (Exception exc)
            {
                Log.Error("GetAllVirtualBookmarks throw expcetion", exc);
                throw;
            }
        }
        /// <summary>
        /// Reads the rows for the document key and group, then puts them in tree order through
        /// CreateBookmarksInfo. Passing leafNodeKey also makes that step fill each linked
        /// destination's LeafNodeKey. Returns null when no rows come back; errors are logged and
        /// rethrown.
        /// </summary>
        public IEnumerable<BookmarkInfoData> GetAllVirtualBookmarks(long leafNodeKey, long documentKey, string groupName, string user)
        {
            try
            {
                var rows = VBookmarkManager.GetAllBookmarkInfoByGroupName(documentKey, groupName, user);
                return rows == null || rows.Count == 0 ? null : CreateBookmarksInfo(rows, user, documentKey, leafNodeKey);
            }
            catch (Exception exc)
            {
                Log.Error("GetAllVirtualBookmarks throw expcetion", exc);
                throw;
            }
        }

        /// <summary>
        /// Reads bookmarks from the PDF itself rather than from the store. Unlike most methods
        /// here, it logs exceptions and does not rethrow them. If the document cannot be opened, or
        /// a failure occurs before the read completes, the caller gets an empty list.
        /// </summary>
        public async Task<IList<BookmarkInfoDataEx>> GetAcrobatBookmarks(DmsInfo dmsInfo, string user, CancellationToken cancellationToken)
        {
            IList<BookmarkInfoDataEx> bookmarks = new List<BookmarkInfoDataEx>();
            try
            {
                IDocument2 pdfDoc;
                // The helper is disposed once the document is open; the document itself is
                // disposed by the using block below.
                using (var dmsHelper = GetDmsHelper())
                {
                    pdfDoc = dmsHelper.OpenDocument(dmsInfo);
                }
                // A document that cannot be opened is treated as one with no bookmarks.
                if (pdfDoc == null)
                {
                    return await Task.FromResult(bookmarks);
                }
                using (pdfDoc)
                {
                    var bookmarksConverter = BookmarksConverter();
                    // The document stays open until this await finishes, because the await is
                    // inside the using block.
                    bookmarks = await bookmarksConverter.GetAcrobatBookmarks(dmsInfo, user, pdfDoc, cancellationToken);
                }
            }
            catch (Exception exc)
            {
                Log.Error("GetAcrobatBookmarks throw expcetion", exc);
            }

            return bookmarks;
        }

        /// <summary>
        /// Same read as GetAllVirtualBookmarks, but without leaf node mapping and with different
        /// results for the empty and failing cases. It returns an empty sequence instead of null,
        /// and errors are logged and swallowed, which also yields an empty sequence because the
        /// list is built in full before it is assigned.
        /// </summary>
        public IEnumerable<BookmarkInfoData> GetAllBookmarkInfoByGroupName(long documentKey, string bookmarkGroupName, string author)
        {
            IEnumerable<BookmarkInfoData> bookmarksIterator = Enumerable.Empty<BookmarkInfoData>();
            try
            {
                var rows = VBookmarkManager.GetAllBookmarkInfoByGroupName(documentKey, bookmarkGroupName, author);
                if (rows != null && rows.Count > 0)
                {
                    bookmarksIterator = CreateBookmarksInfo(rows, author, documentKey);
                }
            }
            catch (Exception exc)
            {
                Log.Error("GetAllBookmarkInfoByGroupName throw expcetion", exc);
            }
            return bookmarksIterator;
        }


        /// <summary>
        /// Counts the bookmarks at every level of the PDF at filePath. It returns 0 when the file
        /// does not open or anything throws, so a result of 0 does not prove the file has no
        /// bookmarks.
        /// </summary>
        public int GetAcrobatBookmarksCount(string filePath)
        {
            try
            {
                IDocument2 pdfDoc = null;

                using (var dmsHelper = GetDmsHelper())
                {
                    pdfDoc = dmsHelper.OpenDocument(filePath);
                }
                if (pdfDoc == null)
                {
                    return 0;
                }
                using (pdfDoc)
                {
                    return GetAcrobatBookmarks(pdfDoc);
                }
            }
            catch (Exception exc)
            {
                if (Log.IsErrorEnabled) Log.Error("GetAcrobatBookmarksCount throw exception.", exc);
                return 0;
            }
        }
        
        /// <summary>
        /// Returns a count. Given a document, it starts at the top-level Bookmark; given a
        /// bookmark, it starts at FirstChild. It then walks the sibling chain through Next, adding
        /// one per node plus the count under each node that has children. Any other object gives 0.
        /// Example: two top-level entries, the first with three children, one of which has one
        /// child, gives 2 + 3 + 1 = 6.
        /// </summary>
        internal int GetAcrobatBookmarks(object parent)
        {
            int count = 0;
            IBookmark bookmark = null;
            if (parent is IDocument)
            {
                var tmp = parent as IDocument;
                bookmark = tmp.Bookmark;
            }
            else if (parent is IBookmark)
            {
                var tmp = parent as IBookmark;
                bookmark = tmp.FirstChild;
            }

            for (; bookmark != null; bookmark = bookmark.Next)
            {
                ++count;
                if (bookmark.HasChildren)
                {
                    count += GetAcrobatBookmarks(bookmark);
                }
            }
            return count;
        }

        /// <summary>
        /// Makes the stored group match the caller's list. Stored bookmarks whose keys are absent
        /// from the list are deleted, entries with a key of 0 or less are inserted, and entries
        /// whose keys are stored are updated, with every entry rewritten whether or not it changed.
        /// The same sequence is returned.
        /// </summary>
        public IEnumerable<BookmarkInfoDataEx> SaveVirtualBookmarks(DmsInfo dms, IEnumerable<BookmarkInfoDataEx> bookmarks, string user)
        {
            IEnumerable<BookmarkInfoData> allVirtualBookmarks = GetAllVirtualBookmarks(dms, user);
            IEnumerable<BookmarkInfoData> deletingVirtualBookmarks = GetDeleteVirtualBookmarks(bookmarks, allVirtualBookmarks);
            if (deletingVirtualBookmarks != null)
            {
                bool bR = DeleteVirtualBookmarks(deletingVirtualBookmarks);
            }
            AppendNewVirtualBookmarks(bookmarks, dms);
            // Computed after the inserts, but it is matched against the stored list read at the
            // start, so newly inserted entries are not updated a second time.
            IEnumerable<BookmarkInfoData> updatingList = GetUpdatedVirtualBookmarks(bookmarks, allVirtualBookmarks);
            // deletingVirtualBookmarks is null only when nothing was stored, and then updatingList
            // is null as well. So this check skips only an update that would have had nothing to
            // do.
            if (deletingVirtualBookmarks != null)
            {
                UpdateVirtualBookmarks(dms, updatingList);
            }
            return bookmarks;
        }

        /// <summary>
        /// Same delete and insert steps as SaveVirtualBookmarks. Only stored bookmarks whose group
        /// name or sort order changed are updated, one at a time in list order rather than in
        /// parallel, and an update failure is rethrown instead of turning into false.
        /// </summary>
        public IEnumerable<BookmarkInfoDataEx> BookmarkManagementSaveBookmarks(DmsInfo dms, IEnumerable<BookmarkInfoDataEx> bookmarks, string user)
        {
            IEnumerable<BookmarkInfoData> allVirtualBookmarks = GetAllVirtualBookmarks(dms, user);
            IEnumerable<BookmarkInfoData> deletingVirtualBookmarks = GetDeleteVirtualBookmarks(bookmarks, allVirtualBookmarks);
            if (deletingVirtualBookmarks != null)
            {
                bool bR = DeleteVirtualBookmarks(deletingVirtualBookmarks);
            }
            AppendNewVirtualBookmarks(bookmarks, dms);
            IEnumerable<BookmarkInfoData> updatingList = GetUpdatedVirtualBookmarksBM(bookmarks, allVirtualBookmarks);
			if (deletingVirtualBookmarks != null)
			{
				BookmarkManagementUpdateBookmarks(dms, updatingList);
			}
            return bookmarks;
        }

        /// <summary>
        /// Writes each bookmark back, with up to five updates running at once, so the order of the
        /// updates is not fixed. A bookmark with a non-empty HistoryDescription is written with the
        /// history flag set. Returns false for a null list or when any update throws;
        /// Parallel.ForEach gathers such failures into one AggregateException, which is logged.
        /// </summary>
        public bool UpdateVirtualBookmarks(DmsInfo dms, IEnumerable<BookmarkInfoData> updatingVirtualBookmarks)
        {
            if (updatingVirtualBookmarks == null)
            {
                return false;
            }
            try
            {
                // Read once before the loop, so every bookmark in this batch is stamped with the
                // same user name.
                var currentUser = ServiceHelper.LoginService.User.Name;
                var options = new ParallelOptions() { MaxDegreeOfParallelism = 5 };
                Parallel.ForEach(updatingVirtualBookmarks, options, (bookmark) =>
                {
                    // A new LMBookmarkInfo for each iteration keeps the parallel iterations from
                    // writing into a shared object.
                    LMBookmarkInfo lmBookmarkInfo = new LMBookmarkInfo();
                    bookmark.CurUser = currentUser;
                    Functions.TransStructBookmarkInfo(lmBookmarkInfo, bookmark, dms);
                    var isHistory = !String.IsNullOrEmpty(bookmark.HistoryDescription);
                    long rC, row;
                    VBookmarkManager.UpdateBookmarkInfo(lmBookmarkInfo, true, out rC, out row, isHistory);
                });
            }
            catch (Exception exc)
            {
                Log.Error("UpdateVirtualBookmarks throw expcetion", exc);
                return false;
            }

            return true;
        }

		/// <summary>
		/// Sequential update used by BookmarkManagementSaveBookmarks. It passes an extra true
		/// argument to UpdateBookmarkInfo that the parallel path does not pass. A null list returns
		/// without doing anything; failures are logged and rethrown.
		/// </summary>
		private void BookmarkManagementUpdateBookmarks(DmsInfo dms, IEnumerable<BookmarkInfoData> updatingVirtualBookmarks)
        {
            if (updatingVirtualBookmarks == null)
            {
                return;
            }
            try
            {
                var currentUser = ServiceHelper.LoginService.User.Name;
				// One object is refilled by TransStructBookmarkInfo for each bookmark, which
				// relies on the loop handling one bookmark at a time.
				LMBookmarkInfo lmBookmarkInfo = new LMBookmarkInfo();
				foreach (var bookmark in updatingVirtualBookmarks)
				{                    
                    bookmark.CurUser = currentUser;
                    Functions.TransStructBookmarkInfo(lmBookmarkInfo, bookmark, dms);
                    var isHistory = !String.IsNullOrEmpty(bookmark.HistoryDescription);
                    long rC, row;
					VBookmarkManager.UpdateBookmarkInfo(lmBookmarkInfo, true, out rC, out row, isHistory,true);
				}
                
            }
            catch (Exception exc)
            {
                Log.Error("BookmarkManagementUpdateBookmarks throw expcetion", exc);
                throw;
            }
        }

		/// <summary>
		/// Inserts every bookmark with a key of 0 or less, one at a time in input order. Each
		/// inserted object gets its new BookmarkKey, which also fills the caller's sequence.
		/// </summary>
		private void AppendNewVirtualBookmarks(IEnumerable<BookmarkInfoDataEx> bookmarks, DmsInfo dms = null)
        {
            try
            {
                IEnumerable<BookmarkInfoDataEx> newVirtualBookmarks = GetNewVirtualBookmarks(bookmarks);
                if (newVirtualBookmarks == null)
                {
                    return;
                }

                var currentUser = ServiceHelper.LoginService.User.Name;
                foreach (var bookmark in newVirtualBookmarks)
                {
                    LMBookmarkInfo lmBookmarkInfo = new LMBookmarkInfo();
                    // Looks up the destination document from DestFile when a file name is set and
                    // DestDoc lacks a Dms or Volume, or lacks an InitialId. Example: DestFile is
                    // set and DestDoc has Dms and Volume but an empty InitialId, so the lookup
                    // runs. A null DestDoc makes the first branch true, so InitialId is never read
                    // from a null DestDoc.
                    if (!string.IsNullOrEmpty(bookmark.DestFile) &&
                        (!(bookmark.DestDoc != null && !string.IsNullOrEmpty(bookmark.DestDoc.Dms) && !string.IsNullOrEmpty(bookmark.DestDoc.Volume)) || string.IsNullOrEmpty(bookmark.DestDoc.InitialId)))
                    {
                        using (var bookmarksConverter = BookmarksConverter())
                        {
                            bookmark.DestDoc = bookmarksConverter.GetDestinationDmsInfo(dms, bookmark.DestFile);
                        }
                    }
                    bookmark.CurUser = currentUser;
                    Functions.TransStructBookmarkInfo(lmBookmarkInfo, bookmark, dms);
                    // A child with ParentBookmarkKey -1 and a ParentIndex of 0 or more takes its
                    // parent by position in the list rather than by stored key.
                    if (bookmark.ParentBookmarkKey == -1 && bookmark.ParentIndex >= 0)
                    {
                        // The parent comes before its child in the input, so its insert has run.
                        // A child whose parent has no key (its insert failed, or ParentIndex is
                        // out of range) is not inserted and keeps its key of 0 or less.
                        long parentKey = FindParentVirtualBookmarkKey(bookmark, bookmarks);
                        if (parentKey <= 0)
                        {
                            continue;
                        }
                        lmBookmarkInfo.ParentKey = parentKey;
                    }
                    long bookmarkKey, sourceDocKey, destDocKey;
                    // Only a successful insert writes the key back. On false, the entry keeps its
                    // key of 0 or less, and any children that point to it by index are then
                    // skipped.
                    if (VBookmarkManager.InsertBookmarkInfo(lmBookmarkInfo, out bookmarkKey, out sourceDocKey, out destDocKey))
                    {
                        bookmark.BookmarkKey = bookmarkKey;
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Error("AppendNewVirtualBookmarks throw expcetion", exc);
                throw;
            }
        }

        /// <summary>
        /// ParentIndex is a position in the sequence passed in, which the caller gives as the whole
        /// input list rather than the new entries alone. Returns 0 when the index is past the end
        /// or the parent has no positive key. Callers pass an index of 0 or more, because ElementAt
        /// throws on a negative one.
        /// </summary>
        private long FindParentVirtualBookmarkKey(
            BookmarkInfoDataEx childBookmark,
            IEnumerable<BookmarkInfoDataEx> newVirtualBookmarks
            )
        {
            long parentKey = 0;

            if (childBookmark == null || newVirtualBookmarks == null)
            {
                return 0;
            }

            BookmarkInfoDataEx parentBookmark = null;
            if (childBookmark.ParentIndex < newVirtualBookmarks.LongCount())
            {
                // ElementAt walks the sequence from the start on each call, so the lookup cost
                // grows with the index.
                parentBookmark = newVirtualBookmarks.ElementAt(childBookmark.ParentIndex);
            }
            if (parentBookmark != null)
            {
                if (parentBookmark.BookmarkKey > 0)
                {
                    parentKey = parentBookmark.BookmarkKey;
                }
            }
            return parentKey;
        }

        /// <summary>
        /// Returns null when nothing is stored, the whole stored list when the caller passes null,
        /// and otherwise the stored bookmarks whose key appears nowhere in the caller's list. The
        /// result is lazy: it is evaluated when enumerated, against the keys the lists hold at that
        /// moment, at a cost of stored count times list count.
        /// </summary>
        internal IEnumerable<BookmarkInfoData> GetDeleteVirtualBookmarks(
            IEnumerable<BookmarkInfoData> bookmarks,
            IEnumerable<BookmarkInfoData> allVirtualBookmarks)
        {
            if (allVirtualBookmarks == null)
            {
                return null;
            }
            else if (bookmarks == null)
            {
                return allVirtualBookmarks;
            }

            return allVirtualBookmarks.Where(t => !bookmarks.Any(x => x.BookmarkKey == t.BookmarkKey));
        }
        /// <summary>
        /// Entries with a key of 0 or less count as not yet stored; null input gives null.
        /// </summary>
        internal IEnumerable<BookmarkInfoDataEx> GetNewVirtualBookmarks(IEnumerable<BookmarkInfoDataEx> bookmarks)
        {
            if (bookmarks == null)
            {
                return null;
            }

            return bookmarks.Where(t => t.BookmarkKey <= 0);
        }
        /// <summary>
        /// Returns the caller's entries whose key is also stored, in the caller's order, or null if
        /// either list is null. Entries are not compared field by field.
        /// </summary>
        internal IEnumerable<BookmarkInfoData> GetUpdatedVirtualBookmarks(
            IEnumerable<BookmarkInfoData> bookmarks,
            IEnumerable<BookmarkInfoData> allVirtualBookmarks)
        {
            if (bookmarks == null || allVirtualBookmarks == null)
            {
                return null;
            }
            return bookmarks.Where(t => allVirtualBookmarks.Any(x => x.BookmarkKey == t.BookmarkKey));
        }

		/// <summary>
		/// Narrower than GetUpdatedVirtualBookmarks: a matching key is kept only when GroupName or
		/// SortOrder differs from the stored row. Example: stored key 7 has SortOrder 1.0 and the
		/// caller's key 7 has 2.0, so it is kept; with equal values it is dropped even if the title
		/// changed. The result is built with ToList, unlike the lazy versions above.
		/// </summary>
		internal IEnumerable<BookmarkInfoData> GetUpdatedVirtualBookmarksBM(
			IEnumerable<BookmarkInfoData> bookmarks,
			IEnumerable<BookmarkInfoData> allVirtualBookmarks)
		{
			if (bookmarks == null || allVirtualBookmarks == null)
			{
				return null;
			}

            var result = bookmarks.Where(t =>( allVirtualBookmarks.Any(x => (x.BookmarkKey == t.BookmarkKey) && ((x.GroupName != t.GroupName) || (x.SortOrder != t.SortOrder))))).ToList();
			return result;
		}

		/// <summary>
		/// Marks each bookmark deleted through the manager, up to five at a time. It first stamps
		/// the current user and the history fields onto the caller's objects, which changes them.
		/// Returns false for null input. If any delete throws, the exception is logged and
		/// rethrown.
		/// </summary>
		public bool DeleteVirtualBookmarks(IEnumerable<BookmarkInfoData> virtualBookmarks)
        {
            bool bRet = true;
            if (virtualBookmarks == null)
            {
                return false;
            }

            try
            {
                var options = new ParallelOptions() { MaxDegreeOfParallelism = 5 };

                Parallel.ForEach(virtualBookmarks, options, (bookmark) =>
                {
                    LMBookmarkInfo lmBookmarkInfo = new LMBookmarkInfo();
                    // Read inside each iteration, whereas UpdateVirtualBookmarks reads it once
                    // before its loop.
                    var author = ServiceHelper.LoginService.User.Name;
                    bookmark.CurUser = author;
                    // Fixed history values stamped on every deleted bookmark, with a description
                    // that names the user.
                    bookmark.HistoryAction = 1003;
                    bookmark.HistoryActionItem = -1;
                    bookmark.HistoryDescription = "Deleted by '" + author + "'";
                    // Converted without a DmsInfo, unlike the insert and update paths.
                    Functions.TransStructBookmarkInfo(lmBookmarkInfo, bookmark);
                    lmBookmarkInfo.Deleted = 1;
                    VBookmarkManager.DeleteBookmarkInfo(lmBookmarkInfo);
                });
            }
            catch (Exception exc)
            {
                bRet = false;
                Log.Error("DeleteVirtualBookmarks throw expcetion", exc);
                throw;
            }
            return bRet;
        }

        /// <summary>
        /// Null input gives null without calling the manager.
        /// </summary>
        private LMDmsDocument GetLMDmsDocument(DmsInfo dmsInfo)
        {
            return dmsInfo != null ? VBookmarkManager.GetLMDmsDocument(dmsInfo) : null;
        }

        /// <summary>
        /// Turns rows into BookmarkInfoData, fills in destination documents, and returns the result
        /// in tree order. With a positive sourceLeafNodeKey, it first asks the manager to prepare a
        /// target leaf node map, then reads each linked bookmark's leaf node from it. A failure on
        /// any row is logged and rethrown, so one bad row fails the whole read.
        /// </summary>
        private IEnumerable<BookmarkInfoData> CreateBookmarksInfo(DataRowCollection rows, string user, long sourceDocumentKey, long sourceLeafNodeKey = -1)
        {
            if (rows == null || rows.Count == 0)
            {
                return null;
            }
            var bookmarksInfo = new List<BookmarkInfoData>();
            if (sourceLeafNodeKey > 0)
            {
                VBookmarkManager.SelectTargetLeafNodeKey(2, sourceDocumentKey, sourceLeafNodeKey);
            }
            foreach (DataRow dataRow in rows)
            {
                try
                {
                    var bookmarkInfo = DB2Object(dataRow);
                    if (bookmarkInfo != null)
                    {
                        // Only action types 1 and 2 get their DestDoc replaced here; every other
                        // type keeps the DmsInfo built from the row.
                        if ((bookmarkInfo.ActionType == 1 || bookmarkInfo.ActionType == 2))
                        {
                            // The DmsInfo built from the row holds only the destination's key,
                            // file name and page; here it is replaced by the cached record for
                            // that key.
                            bookmarkInfo.DestDoc = VBookmarkManager.GetDMSInfoFromCache(user, bookmarkInfo.DestDoc.DocumentKey);
                            if (sourceLeafNodeKey > 0)
                            {
                                var leafNode = VBookmarkManager.GetTargetLeafNodeKeyFromMap(bookmarkInfo.BookmarkKey, false);
                                bookmarkInfo.DestDoc.LeafNodeKey = leafNode;
                            }
                        }
                        bookmarksInfo.Add(bookmarkInfo);
                    }
                }
                catch (Exception exc)
                {
                    Log.Error("CreateBookmarksInfo throw expcetion", exc);
                    throw;
                }
            }
            var treeList = new List<BookmarkInfoData>();
            // Roots are rows with ParentBookmarkKey -1, including a null PARENTKEY. Rows whose
            // parent is not in the list never appear in the result.
            GetBookmarkListByTreeOrder(-1, bookmarksInfo, treeList);
            return treeList;
        }

        /// <summary>
        /// Depth-first pre-order: each bookmark is added, then all of its descendants, before its
        /// next sibling. Siblings keep their order in source. Example: rows A(-1), B(-1), C(parent
        /// A) give A, C, B. Rows in a parent-key cycle are never reached from a root, so the
        /// recursion cannot loop. Each level scans the whole list.
        /// </summary>
        private void GetBookmarkListByTreeOrder(long parentKey, List<BookmarkInfoData> source, List<BookmarkInfoData> treeList)
        {
            var children = source.Where(x => x.ParentBookmarkKey == parentKey);
            foreach (var info in children)
            {
                treeList.Add(info);
                GetBookmarkListByTreeOrder(info.BookmarkKey, source, treeList);
            }
        }

        /// <summary>
        /// Null columns become 0 or an empty string, except the destination page inside DestDoc
        /// and the parent key, which become -1. A null PARENTKEY becomes -1, as in the export.
        /// </summary>
        private BookmarkInfoData DB2Object(DataRow row)
        {
            if (row == null)
            {
                return null;
            }
            // Reconciled and Migrated are true only for non-null values above 0, and Deleted is
            // always set to 0. Keys are parsed from the column's text, so non-numeric text throws.
            return new BookmarkInfoData()
            {
                BookmarkKey = (row["BOOKMARK_KEY"] == System.DBNull.Value ? 0 : Convert.ToInt64(row["BOOKMARK_KEY"].ToString())),
                DocumentKey = (row["DOCUMENT_KEY"] == System.DBNull.Value ? 0 : Convert.ToInt64(row["DOCUMENT_KEY"].ToString())),
                Title = (row["TITLE"] == System.DBNull.Value ? String.Empty : row["TITLE"].ToString()),
                Color = (row["COLOR"] == System.DBNull.Value ? 0 : Convert.ToInt32(row["COLOR"])),
                Style = (row["STYLE"] == System.DBNull.Value ? 0 : Convert.ToInt32(row["STYLE"])),
                Magnification = (row["MAGNIFICATION"] == System.DBNull.Value ? 0 : Convert.ToInt32(row["MAGNIFICATION"])),
                NamedDest = (row["NAMEDDEST"] == System.DBNull.Value ? String.Empty : row["NAMEDDEST"].ToString()),
                ExternalOpenInType = (row["OPENINWINDOW"] == System.DBNull.Value ? 0 : Convert.ToInt32(row["OPENINWINDOW"])),
                PageJustification = (row["PAGEJUSTIFICATION"] == System.DBNull.Value ? 0 : Convert.ToInt32(row["PAGEJUSTIFICATION"])),
                ActionType = (row["ACTION_TYPE"] == System.DBNull.Value ? 0 : Convert.ToInt32(row["ACTION_TYPE"])),
                DestFile = (row["DESTDOCNAME"] == System.DBNull.Value ? String.Empty : row["DESTDOCNAME"].ToString()),
                DestPage = (row["DEST_PG"] == System.DBNull.Value ? 0 : Convert.ToInt32(row["DEST_PG"])),
                DestDoc = new DmsInfo()
                {
                    DocumentKey = (row["DESTDOC_KEY"] == System.DBNull.Value ? 0 : Convert.ToInt64(row["DESTDOC_KEY"].ToString())),
                    FileName = (row["DESTDOCNAME"] == System.DBNull.Value ? String.Empty : row["DESTDOCNAME"].ToString()),
                    PageNum = (row["DEST_PG"] == System.DBNull.Value ? -1 : Convert.ToInt32(row["DEST_PG"]))
                },
                Zoom = (row["ZOOM"] == System.DBNull.Value ? 0 : Convert.ToInt32(row["ZOOM"])),
                ZoomRect = new FixedRect()
                {
                    Left = (row["DESTRECT_L"] == System.DBNull.Value ? 0 : Convert.ToInt32(row["DESTRECT_L"])),
                    Right = (row["DESTRECT_R"] == System.DBNull.Value ? 0 : Convert.ToInt32(row["DESTRECT_R"])),
                    Top = (row["DESTRECT_T"] == System.DBNull.Value ? 0 : Convert.ToInt32(row["DESTRECT_T"])),
                    Bottom = (row["DESTRECT_B"] == System.DBNull.Value ? 0 : Convert.ToInt32(row["DESTRECT_B"]))
                },
                Expanded = (row["ISOPEN"] == System.DBNull.Value ? 0 : Convert.ToInt32(row["ISOPEN"])),
                LevelIndent = (row["INDENT"] == System.DBNull.Value ? 0 : Convert.ToInt32(row["INDENT"])),
                SortOrder = (row["SORTORDER"] == System.DBNull.Value ? 0 : Convert.ToDouble(row["SORTORDER"])),
                ParentBookmarkKey = (row["PARENTKEY"] == System.DBNull.Value ? -1 : Convert.ToInt64(row["PARENTKEY"].ToString())),
                Deleted = 0,
                Status = (row["STATUS"] == System.DBNull.Value ? 0 : Convert.ToInt32(row["STATUS"])),
                Author = (row["AUTHOR"] == System.DBNull.Value ? String.Empty : row["AUTHOR"].ToString()),
                Owner = (row["OWNER"] == System.DBNull.Value ? String.Empty : row["OWNER"].ToString()),
                AppType = (row["APPCATEGORY"] == System.DBNull.Value ? String.Empty : row["APPCATEGORY"].ToString()),
                Keyword = (row["KEYWORD"] == System.DBNull.Value ? String.Empty : row["KEYWORD"].ToString()),
                Reconciled = !(row["ISRECONCILED"] == System.DBNull.Value || Convert.ToInt32(row["ISRECONCILED"]) <= 0),
                Migrated = !(row["ISMIGRATE"] == System.DBNull.Value || Convert.ToInt32(row["ISMIGRATE"]) <= 0),
                GroupName = (row["BOOKMARKGROUP_NAME"] == System.DBNull.Value ? String.Empty : row["BOOKMARKGROUP_NAME"].ToString()),
            };
        }

		/// <summary>
		/// Returns an anonymous object with count and key through dynamic, so callers must use
		/// those member names, and the members can be read only from the same assembly because
		/// anonymous types are internal. Both values stay 0 when the document is not found or on an
		/// error, which is logged and swallowed. The work is synchronous.
		/// </summary>
		public async Task<dynamic> GetBookmarkCountByGroupName(DmsInfo dmsInfo)
		{
			long docKey = 0;
            long bookmarkCount = 0;

			try
			{
                LMDmsDocument lmDmsDocument = GetLMDmsDocument(dmsInfo);
                if (lmDmsDocument != null)
                {
                    string author = ServiceHelper.LoginService.User.Name;
                    
                    bookmarkCount = VBookmarkManager.GetBookmarkCountByGroupName(lmDmsDocument, dmsInfo.GroupName, author, out docKey);
                }
            }
			catch (Exception exc)
			{
				Log.Error("GetBookmarkCountByGroupName throw expcetion", exc);
			}

			return await Task.FromResult(new { count = bookmarkCount, key = docKey });
		}

        /// <summary>
        /// Only the factory is cleared; the cached manager is neither disposed nor released.
        /// </summary>
        public void Dispose()
        {
            GetVBookmarkManager = null;
        }
        /// <summary>
        /// Converts without a DmsInfo and inserts. The out keys are set by the manager whatever the
        /// result.
        /// </summary>
        public bool InsertBookmarkInfo(BookmarkInfoData bookmarkInfo, out long bookmarkKey, out long srcDocKey, out long dstDocKey)
        {
            LMBookmarkInfo lmBookmarkInfo = new LMBookmarkInfo();
            Functions.TransStructBookmarkInfo(lmBookmarkInfo, bookmarkInfo);

            if (VBookmarkManager.InsertBookmarkInfo(lmBookmarkInfo, out bookmarkKey, out srcDocKey, out dstDocKey))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hands the converted bookmark, the parent key and nIncrease to the manager, which does
        /// the work and decides the result.
        /// </summary>
        public bool UpdateChildSortOrder(BookmarkInfoData bookmarkInfo, long parentBookmarkKey, int nIncrease)
        {
            LMBookmarkInfo lmBookmarkInfo = new LMBookmarkInfo();
            Functions.TransStructBookmarkInfo(lmBookmarkInfo, bookmarkInfo);

            return VBookmarkManager.UpdateChildSortOrder(lmBookmarkInfo, parentBookmarkKey, nIncrease);
        }

        /// <summary>
        /// Converted without a DmsInfo; the title and the child-deletion flag go to the manager as
        /// given.
        /// </summary>
        public bool OverwriteBookmark(string bkTitle, BookmarkInfoData bookmarkInfo, bool bDeleteChildBookmark)
        {
            LMBookmarkInfo lmBookmarkInfo = new LMBookmarkInfo();
            Functions.TransStructBookmarkInfo(lmBookmarkInfo, bookmarkInfo);

            return VBookmarkManager.OverwriteBookmark(bkTitle, lmBookmarkInfo, bDeleteChildBookmark);
        }

        /// <summary>
        /// Only the group name is set on the otherwise new LMBookmarkInfo; the manager's data model
        /// does the insert and supplies the returned value.
        /// </summary>
        public long PreCheckBookmarkGroup(string bookmarkGroupName)
        {
            LMBookmarkInfo ol = new LMBookmarkInfo();

            ol.SourceDocBookmarkGroupName = bookmarkGroupName;
            return VBookmarkManager.DataModelCreation.InsertLmBookmarkGroup(ol);
        }

        /// <summary>
        /// Appends one delimited line to ms for each stored bookmark of the group, in tree order
        /// with dotted outline numbers, then rewinds ms and returns the same stream. Throws when
        /// the document record is not found. A row that fails to format is logged and left out
        /// while the others are written. The writer is created with leaveOpen true, so ms stays
        /// usable after the writer is disposed.
        /// </summary>
        public MemoryStream ExportBookmarks(MemoryStream ms, DmsInfo dmsDocument, string delimiter, string user)
        {
            // Start timer
            using (LogTimerFactory.WebServiceTimer(Log, nameof(ExportBookmarks)))
            {
                var lmDmsDocument = VBookmarkManager.GetLMDmsDocument(dmsDocument);
                if (lmDmsDocument == null)
                {
                    Log.Error($"{nameof(ExportBookmarks)} throws an exception: The document is not found.");
                    throw new Exception("The document is not found");
                }

                // Writing starts at the end, so any content already in ms is kept and the lines
                // are appended after it.
                ms.Position = ms.Length;
                using (var sw = new StreamWriter(ms, new UTF8Encoding(true), 4096, true))
                {
                    var bookmarkCount = VBookmarkManager.GetBookmarkCountByGroupName(
                        lmDmsDocument,
                        dmsDocument.GroupName,
                        user,
                        out long sourceDocumentKey);
                    if (bookmarkCount > 0)
                    {
                        // Prepares the leaf node map that DataRowToCsvLine reads; it is cleared
                        // again after writing.
                        if (dmsDocument.LeafNodeKey > 0)
                        {
                            VBookmarkManager.SelectTargetLeafNodeKey(2, sourceDocumentKey, dmsDocument.LeafNodeKey);
                        }
                        var rows = VBookmarkManager.GetAllBookmarkInfoByGroupName(
                            sourceDocumentKey,
                            dmsDocument.GroupName,
                            user);

                        // Path.GetFileName returns null only for null input, so the
                        // name-dot-content-type fallback is used only when ReferencePath is null.
                        var fileName =
                            Path.GetFileName(dmsDocument.ReferencePath) ?? $"{dmsDocument.FileName}.{dmsDocument.ContentType}";
                        // Keys are the rows reachable from a root, each mapped to its outline
                        // number. Rows under a missing parent get no entry and are not exported.
                        var indents = StructureBookmarksWithIndent(rows.Cast<DataRow>());
                        foreach (var row in indents.Keys.ToList())
                        {
                            try
                            {
                                string indent = indents.TryGetValue(row, out var indentValue) ? indentValue : "0";
                                sw.WriteLine(DataRowToCsvLine(row, fileName, indent, delimiter, user));
                            } 
                            catch(Exception ex)
                            {
                                // The bookmark key goes into the log to identify the skipped row.
                                var bookmarkKey = Convert.ToInt64(row["BOOKMARK_KEY"] ?? 0);
                                Log.Error( $"{nameof(ExportBookmarks)} throws an exception when exporting bookmark key {bookmarkKey}: ", ex);
                            }
                        }
                    }
                }

                // Called with true after writing, to clear the map prepared above. This runs even
                // when the group had no bookmarks.
                VBookmarkManager.GetTargetLeafNodeKeyFromMap(0, true);
                // Rewound so the caller reads from the start, including any content that was in ms
                // beforehand.
                ms.Position = 0;
                return ms;
            }
        }

        /// <summary>
        /// Builds one export line with a fixed column order. The destination page column depends on
        /// the action type: types 0 and 1 raise the stored page by one (a stored 4 is written as
        /// 5), types 2 and 3 write 1, type 4 writes 0, and any other type writes the stored value.
        /// Types 0, 1 and 2 also look up their target leaf node key in the map prepared by
        /// ExportBookmarks; the others write 0.
        /// </summary>
        private string DataRowToCsvLine(DataRow row, string fileName, string indent, string delimiter, string user)
        {
            var actionType = row["ACTION_TYPE"] == DBNull.Value ? 0 : Convert.ToInt32(row["ACTION_TYPE"]);
            var destPage = row["DEST_PG"] == DBNull.Value ? 0 : Convert.ToInt32(row["DEST_PG"]);
            var destDocKey = row["DESTDOC_KEY"] == DBNull.Value ? 0 : Convert.ToInt64(row["DESTDOC_KEY"]);
            var isOpen = row["ISOPEN"] == DBNull.Value ? 0 : Convert.ToInt32(row["ISOPEN"]);

            long targetingLeadfNodeKey = 0;
            switch (actionType)
            {
                case 4:
                    destPage = 0;
                    break;
                case 3:
                    destPage = 1;
                    break;
                case 2:
                    destPage = 1;
                    targetingLeadfNodeKey = VBookmarkManager.GetTargetLeafNodeKeyFromMap(
                        VBookmarkManager.GetInt64Field(row, "BOOKMARK_KEY"), false);
                    break;
                case 0:
                case 1:
                    destPage++;
                    targetingLeadfNodeKey = VBookmarkManager.GetTargetLeafNodeKeyFromMap(
                        VBookmarkManager.GetInt64Field(row, "BOOKMARK_KEY"), false);
                    break;
            }

            // Only action types 1 and 2 get a destination record; for the others, the seven
            // destination columns below are written empty.
            DmsInfo destDocDms = (actionType == 1 || actionType == 2)
                ? VBookmarkManager.GetDMSInfoFromCache(user, destDocKey)
                : null;
            // A null column yields DBNull, whose ToString is an empty string, so a missing name is
            // written empty.
            var destFileName = row["DESTDOCNAME"]?.ToString() ?? string.Empty;

            var destDocVersion = destDocDms?.Version ?? string.Empty;
            var destDocMailId = destDocDms?.Dms ?? string.Empty;
            var destDocLifecycleId = destDocDms?.Volume ?? string.Empty;
            var destDocSequenceNumber = destDocDms?.InitialId ?? string.Empty;
            var destDocFileId = destDocDms?.FileId ?? string.Empty;
            var destDocExtension = destDocDms?.ContentType ?? string.Empty;
            var destDocPath = destDocDms?.ReferencePath ?? string.Empty;

            // Column order defines the line layout: inserting or removing an entry shifts every
            // later column. The fixed "N/A", "0" and "Reserved" entries hold positions, and the
            // destination file name fills two neighbouring columns. Zoom and the rectangle values
            // are stored in fixed-point form and converted by FixedHelper. Magnification is
            // written only for action types 0 and 1.
            var lineElements = new List<string>
            {
                CsvEscape(fileName),
                "BOOKMARK",
                indent,
                CsvEscape(VBookmarkManager.GetStringField(row, "TITLE")),
                Translation.GetActionTypeNameFromValue(actionType),
                (actionType == 0 || actionType == 1)
                    ? Translation.GetMagnificationNameFromValue(row["MAGNIFICATION"] == DBNull.Value ? 0 : Convert.ToInt32(row["MAGNIFICATION"]))
                    : "N/A",
                destPage.ToString(),
                CsvEscape(destFileName),
                CsvEscape(destFileName),
                FixedHelper.FixedToDouble(VBookmarkManager.GetInt32Field(row, "ZOOM")).ToString(),
                FixedHelper.FixedToDouble(VBookmarkManager.GetInt32Field(row, "DESTRECT_L")).ToString(),
                FixedHelper.FixedToDouble(VBookmarkManager.GetInt32Field(row, "DESTRECT_R")).ToString(),
                FixedHelper.FixedToDouble(VBookmarkManager.GetInt32Field(row, "DESTRECT_B")).ToString(),
                FixedHelper.FixedToDouble(VBookmarkManager.GetInt32Field(row, "DESTRECT_T")).ToString(),
                "N/A",
                "N/A",
                "N/A",
                "N/A",
                CsvEscape(ColorEx.ToRGBString(row["COLOR"] == DBNull.Value ? 0 : Convert.ToInt32(row["COLOR"]))),
                Translation.GetFontStyleNameFromValue(row["STYLE"] == DBNull.Value ? 0 : Convert.ToInt32(row["STYLE"])),
                Translation.GetOpenTypeNameFromValue(row["OPENINWINDOW"] == DBNull.Value ? 0 : Convert.ToInt32(row["OPENINWINDOW"])),
                isOpen == 1 ? "OPEN" : "N/A",
                CsvEscape(row["NAMEDDEST"] == DBNull.Value ? string.Empty : row["NAMEDDEST"].ToString()),
                "0",
                "N/A",
                "N/A",
                "Reserved",
                "Reserved",
                "Reserved",
                "Reserved",
                "Reserved",
                CsvEscape(destDocMailId),
                CsvEscape(destDocLifecycleId),
                CsvEscape(destDocSequenceNumber),
                CsvEscape(destDocFileId),
                CsvEscape(destDocVersion),
                CsvEscape(destDocExtension),
                CsvEscape(destDocPath),
                targetingLeadfNodeKey.ToString()
            };

            // CsvEscape quotes on commas, quotes and line breaks; a value still holding another
            // delimiter is quoted here.
            return string.Join(delimiter, lineElements.Select(e => QuoteOnDelimiter(e, delimiter)));
        }

        /// <summary>
        /// Quotes a value that contains the delimiter and doubles the quotes inside it. A value
        /// that starts with a quote is returned unchanged, as CsvEscape has already wrapped it.
        /// Example: with delimiter ; the value a;b becomes "a;b".
        /// </summary>
        private static string QuoteOnDelimiter(string value, string delimiter)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(delimiter) || value.StartsWith("\"") || !value.Contains(delimiter)) return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Null and empty give an empty string. A value containing a comma, quote, CR or LF is
        /// wrapped in quotes with inner quotes doubled, so say "hi" becomes "say ""hi""". Any other
        /// text is returned as is.
        /// </summary>
        private static string CsvEscape(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            if (value.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0)
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            return value;
        }

        /// <summary>
        /// Numbers the outline. Top-level rows get 1, 2, 3 and so on, and each child gets its
        /// parent's number plus its own position, so the second child of 3 is 3.2 and that child's
        /// first child is 3.2.1. Only the top level uses this shared counter.
        /// </summary>
        private IDictionary<DataRow, string> StructureBookmarksWithIndent(IEnumerable<DataRow> rows)
        {
            var indentsDic = new Dictionary<DataRow, string>();
            var allRows = rows.ToList();
            var siblingCounter = 1;

            StructureBookmarksWithIndentRecursive(allRows, -1, string.Empty, indentsDic, ref siblingCounter);
            return indentsDic;
        }

        private void StructureBookmarksWithIndentRecursive(
            List<DataRow> allRows,
            long parentKey,
            string parentIndent,
            IDictionary<DataRow, string> indentsDic,
            ref int siblingCounter)
        {
            // A lazy query rescanned in full for every parent, so the whole walk costs about rows
            // squared. A null PARENTKEY counts as a root.
            var children = allRows.Where(row =>
            {
                var rowParentKey = row["PARENTKEY"] == DBNull.Value ? -1 : Convert.ToInt64(row["PARENTKEY"]);
                return rowParentKey == parentKey;
            });

            foreach (var child in children)
            {
                var currentIndent = string.IsNullOrEmpty(parentIndent)
                    ? siblingCounter++.ToString()
                    : $"{parentIndent}.{siblingCounter++}";

                // Keyed by DataRow, so each reachable row gets exactly one entry; rows in a
                // parent-key cycle are never reached from a root and get none.
                indentsDic[child] = currentIndent;

                // A null BOOKMARK_KEY becomes 0, so rows with PARENTKEY 0 would be numbered under
                // such a row.
                var childKey = child["BOOKMARK_KEY"] == DBNull.Value ? 0 : Convert.ToInt64(child["BOOKMARK_KEY"]);
                // A fresh counter for each child, so numbering restarts at 1 under every parent,
                // while the caller's counter goes on counting that child's siblings.
                var localChildIndex = 1;
                StructureBookmarksWithIndentRecursive(allRows, childKey, currentIndent, indentsDic, ref localChildIndex);
            }
        }
    }
}
