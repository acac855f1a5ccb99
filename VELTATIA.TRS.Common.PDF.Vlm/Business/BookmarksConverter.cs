/*
 * Walks a PDF's bookmark tree depth-first and turns each bookmark into an LMBookmarkInfo record.
 * ConvertBookmarks inserts each record into the database as a virtual bookmark, while
 * GetAcrobatBookmarks flattens the records into a list of BookmarkInfoDataEx. Both paths first set
 * the shared _dmsInfo and _user fields, then recurse from the document's root bookmark.
 * BuildLMBookmarkInfo fills in defaults, the source-document fields, and the bookmark's own title,
 * style and action. Because all this state lives in fields, two conversions running on one
 * instance would overwrite each other's values.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Enums;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;

namespace VELTATIA.TRS.Common.PDF.Vlm.Business
{
    public class BookmarksConverter : BaseConverterBusiness
    {
        /// <summary>
        /// Gap between sibling sort orders. Each level restarts at 4, so three children get 4, 8
        /// and 12.
        /// </summary>
        private const int VBM_SORTORDER_STEP = 4;

        public BookmarksConverter()
        {
        }

        //================================================================================
        public bool ConvertBookmarks(DmsInfo dmsInfo, string user, int appType, string streamId = null)
        {
            // Stays true unless an exception is caught; an unopenable document returns false early
            // instead.
            bool status = true;

            _dmsInfo = dmsInfo;
            // Stored as a string, and BuildLMBookmarkInfo copies it into every record.
            _appType = VManager.GetAppTypeStringValue((ApplicationType)appType);
            _user = user;
            // Reset on each call so the summary log counts only this document.
            _total = 0;
            _inserted = 0;

            if (_dmsInfo.FilePath == null)
            {
                // FilePath falls back to the directory of ReferencePath; that directory is later
                // handed to ActionHelper.GetActionInfo when resolving bookmark actions.
                _dmsInfo.FilePath = System.IO.Path.GetDirectoryName(_dmsInfo.ReferencePath);
            }

            try
            {
                IDocument2 acrobatDoc = null;
                // The helper is disposed as soon as the document is opened; the document itself is
                // disposed by the using block below.
                using (var dmsHelper = GetDmsHelper())
                {
                    // A non-empty streamId opens that stream's working-copy file instead of the
                    // document described by dmsInfo.
                    if (!string.IsNullOrEmpty(streamId))
                        acrobatDoc = dmsHelper.OpenDocument(dmsHelper.GetWorkingCopyFile(streamId));
                    else
                        acrobatDoc = dmsHelper.OpenDocument(dmsInfo);
                }
                if (acrobatDoc == null)
                    return false;

                using (acrobatDoc)
                {
                    // -1 marks top-level bookmarks as having no parent key.
                    long parentBookmarkKey = -1;
                    Convert(acrobatDoc, acrobatDoc.Bookmark, parentBookmarkKey);
                }

                // Logged only when at least one bookmark was visited. _inserted can be lower than
                // _total when some inserts failed.
                if (_total > 0)
                {
                    EventLogger?.ProcessLog(null, AgentProcessType.AutoBuildingSubmission, ErrorType.Information, null,
                                        "Information.Automation.AutoBuildingSubmission.Bookmark.Converted.3", _inserted.ToString(), _total.ToString(), dmsInfo.ReferencePath);
                }

            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                {
                    log.Error("ConvertBookmarks Failed to convert virtual bookmark on " + dmsInfo.ReferencePath + ".", ex);
                }
                EventLogger?.ProcessLog(null, AgentProcessType.AutoBuildingSubmission, ErrorType.Error, ex,
                                      "Error.Automation.AutoBuildingSubmission.Bookmark.Exception.1", dmsInfo.ReferencePath);
                // Any exception, even one raised partway through the walk, makes the result false.
                // Bookmarks processed before it are not undone here.
                status = false;
            }

            return status;
        }

        //================================================================================
        private long CreateVirtualBookmark(IDocument doc, IBookmark pdBookmark, long parentBookmarkKey, int sortOrder)
        {
            // Counted before the insert, so _total includes failures.
            _total++;

            LMBookmarkInfo bookmarkInfo = BuildLMBookmarkInfo(doc, pdBookmark, parentBookmarkKey);

            bookmarkInfo.SortOrder = sortOrder;

            long bookmarkKey = 0;
            long sourceDocKey = 0;
            long destDocKey = 0;

            // On failure the error is only logged. The returned key is whatever InsertBookmarkInfo
            // left in the out parameter, and Convert passes it to this bookmark's children as
            // their parent key.
            if (!InsertBookmarkIntoDB(bookmarkInfo, out bookmarkKey, out sourceDocKey, out destDocKey))
            {
               
                if (log.IsErrorEnabled)
                {
                    log.Error("CreateVirtualBookmark Failed to insert virtual bookmark(" + pdBookmark.Text +
                        ") to DB on " + _dmsInfo?.ReferencePath + ".");
                }
                EventLogger?.ProcessLog(null, AgentProcessType.AutoBuildingSubmission, ErrorType.Error, null,
                    "Error.Automation.AutoBuildingSubmission.Bookmark.Failed.2", pdBookmark.Text, _dmsInfo?.ReferencePath);
            }
            else
            {
                _inserted++;
            }

            return bookmarkKey;
        }

        /// <summary>
        /// Pre-order walk: each bookmark is inserted before its children so that its new key can
        /// become their ParentKey. A null parent yields no children because of the ?. check.
        /// </summary>
        private void Convert(IDocument doc, IBookmark parent, long parentBookmarkKey)
        {
            int sortOrder = VBM_SORTORDER_STEP;


            for (IBookmark pdBookmark = parent?.FirstChild; pdBookmark != null; pdBookmark = pdBookmark.Next)
            {
                long bookmarkKey = CreateVirtualBookmark(doc, pdBookmark, parentBookmarkKey, sortOrder);
                sortOrder += VBM_SORTORDER_STEP;

                if (pdBookmark.HasChildren)
                {
                    Convert(doc, pdBookmark, bookmarkKey);
                }
            }
        }

        //================================================================================
        public LMBookmarkInfo BuildLMBookmarkInfo(IDocument doc, IBookmark pdBookmark,
                                                   long parentBookmarkKey)
        {
            // Defaults are set first, then the source fields, then the fields read from the PDF
            // bookmark, which may overwrite earlier values (Status is set to 1 again there).
            var lmBookmarkInfo = new LMBookmarkInfo();
            lmBookmarkInfo.GroupName = _dmsInfo?.GroupName;
            lmBookmarkInfo.Status = 1;
            lmBookmarkInfo.PageJustification = 0;
            lmBookmarkInfo.Deleted = 0;
            lmBookmarkInfo.HistoryAction = 1010;
            lmBookmarkInfo.HistoryActionItem = -1;
            lmBookmarkInfo.Keyword = string.Empty;
            lmBookmarkInfo.AppType = _appType;
            lmBookmarkInfo.ParentKey = parentBookmarkKey;
            lmBookmarkInfo.Author = lmBookmarkInfo.Owner = lmBookmarkInfo.CurUser = _user;

            UpdateSourceInfo(ref lmBookmarkInfo);

            GetBookmarkInfoFromActualBookmark(doc, pdBookmark, ref lmBookmarkInfo);

            return lmBookmarkInfo;
        }

        private void UpdateSourceInfo(ref LMBookmarkInfo lmBookmarkInfo)
        {
            // SrcDoc is set even when _dmsInfo is null; the remaining source fields then keep
            // their defaults.
            lmBookmarkInfo.SrcDoc = SourceLMDmsDocument;

            if (_dmsInfo == null)
                return;

            lmBookmarkInfo.SourceDocApplicationName = _dmsInfo.ApplicationName; 
            lmBookmarkInfo.SourceDocApplicationKey = _dmsInfo.ApplicationKey;
            lmBookmarkInfo.SourceDocSubmissionNumber = _dmsInfo.SubmissionNumber;
            lmBookmarkInfo.SourceDocSubmissionKey = _dmsInfo.SubmissionKey;
            lmBookmarkInfo.SourceDocBookmarkGroupName = _dmsInfo.GroupName;
        }

        /// <summary>
        /// Copies the resolved action into the record. The destination-document fields are filled
        /// only when GetDestinationDmsInfo finds a matching DmsInfo; otherwise DestDoc and those
        /// fields keep their defaults.
        /// </summary>
        private void UpdateFromBookmarkAction(ref LMBookmarkInfo bookmarkInfo, ActionInfo actionInfo)
        {
            bookmarkInfo.ActionType = actionInfo.Action;
            bookmarkInfo.DestPage = actionInfo.DestPage;
            bookmarkInfo.NamedDest = actionInfo.NamedDestination;
            bookmarkInfo.DestFile = actionInfo.DestFile;
            bookmarkInfo.Zoom = actionInfo.Zoom;
            bookmarkInfo.Magnification = actionInfo.ActionProperties.Magnification;
            bookmarkInfo.NamedDestMagnification = actionInfo.ActionProperties.NamedDestMagnification;
            bookmarkInfo.OpenInWindow = actionInfo.ActionProperties.OpenWindowType;
            bookmarkInfo.ZoomRect = GetDestZoomRect(actionInfo);

            DmsInfo dmsInfo = GetDestinationDmsInfo(_dmsInfo, actionInfo);
            if (dmsInfo != null)
            {
                bookmarkInfo.DestDoc = LMDmsDocument.FromDmsInfo(dmsInfo);

                bookmarkInfo.DestDocApplicationName = dmsInfo.ApplicationName;
                bookmarkInfo.DestDocApplicationKey = dmsInfo.ApplicationKey;
                bookmarkInfo.DestDocSubmissionNumber = dmsInfo.SubmissionNumber;
                bookmarkInfo.DestDocSubmissionKey = dmsInfo.SubmissionKey;
                bookmarkInfo.DestDocBookmarkGroupName = dmsInfo.GroupName;
            }
        }

        //================================================================================
        private bool InsertBookmarkIntoDB(LMBookmarkInfo lmBookmarkInfo, out long bookmarkKey, out long sourceDocKey, out long destDocKey)
        {
            // Thin wrapper, so all inserts go through this single call.
            return VManager.InsertBookmarkInfo(lmBookmarkInfo, out bookmarkKey, out sourceDocKey, out destDocKey);
        }

        //================================================================================
        //按PDF文档的书签信息填充LMBookmarkInfo
        public void GetBookmarkInfoFromActualBookmark(IDocument doc, IBookmark pdBookmark, ref LMBookmarkInfo lmBookmarkInfo)
        {
            lmBookmarkInfo.Title = pdBookmark.Text;
            lmBookmarkInfo.Color = pdBookmark.Color;
            lmBookmarkInfo.Style = pdBookmark.Flags;
            lmBookmarkInfo.IsOpen = pdBookmark.IsOpen ? 1 : 0;

            // Converts the bookmark's indent into a zero-based level. Indent 1 becomes 0 and
            // indent 3 becomes 2; zero or negative values clamp to 0.
            int levelIndent = pdBookmark.Indent - 1;
            if (levelIndent < 0)
            {
                levelIndent = 0;
            }
            lmBookmarkInfo.LevelIndent = levelIndent;
            lmBookmarkInfo.Status = 1;

            // _dmsInfo.FilePath is the base directory for file destinations and is null when
            // _dmsInfo is null.
            ActionInfo actionInfo = ActionHelper.GetActionInfo(doc, pdBookmark.Action, _dmsInfo?.FilePath, true);
            UpdateFromBookmarkAction(ref lmBookmarkInfo, actionInfo);
            // The history text is built from the same action info that filled the destination
            // fields.
            lmBookmarkInfo.HistoryDescrition = DiffBuilder.GetBookmarkConvertScript(lmBookmarkInfo.Title, lmBookmarkInfo.Style, lmBookmarkInfo.Color, actionInfo);

        }

        /// <summary>
        /// Reads bookmarks without touching the database. Neither _appType nor the counters are set
        /// here, so AppType in each record is whatever the field already held. Exceptions are
        /// logged and swallowed, so the caller gets whatever was collected before the failure.
        /// </summary>
        internal async Task<IList<BookmarkInfoDataEx>> GetAcrobatBookmarks(DmsInfo dmsInfo, string user, IDocument doc, CancellationToken cancellationToken)
        {
            _dmsInfo = dmsInfo;
            if (_dmsInfo.FilePath == null)
            {
                _dmsInfo.FilePath = System.IO.Path.GetDirectoryName(_dmsInfo.ReferencePath);
            }
            _user = user;

            List<BookmarkInfoDataEx> acrobatBookmarks = new List<BookmarkInfoDataEx>();
            if (cancellationToken.IsCancellationRequested)
                return acrobatBookmarks;
            try
            {
                int parentIndex = -1;
                // A null root makes AddAcrobatBookmark throw on parent.FirstChild, and the catch
                // below then returns the list as collected so far.
                await AddAcrobatBookmark(doc, acrobatBookmarks, doc.Bookmark, parentIndex, cancellationToken);
            }
            catch(Exception ex)
            {
                if (log.IsErrorEnabled)
                {
                    log.Error("GetAcrobatBookmarks Failed to get acrobat bookmark.", ex);
                }
            }
            
            return acrobatBookmarks;
        }
        /// <summary>
        /// Appends bookmarks in pre-order, so each ParentIndex points to an earlier list position.
        /// For example, A lands at index 0 with ParentIndex -1, its child A1 lands at index 1 with
        /// ParentIndex 0, and A's sibling B lands at index 2 with ParentIndex -1. Cancellation is
        /// checked only on entering a level, so a level already in progress still adds its
        /// remaining siblings.
        /// </summary>
        private async Task<bool> AddAcrobatBookmark(IDocument doc, List<BookmarkInfoDataEx> acrobatBookmarks, IBookmark parent, int parentIndex, CancellationToken cancellationToken)
        {
            if (acrobatBookmarks == null)
                acrobatBookmarks = new List<BookmarkInfoDataEx>();

            if (cancellationToken.IsCancellationRequested)
                return false;

            for (IBookmark pdBookmark = parent.FirstChild; pdBookmark != null; pdBookmark = pdBookmark.Next)
            {
                BookmarkInfoDataEx bookmarkInfoData = CreateAcrobatBookmark(doc, pdBookmark, -1);
                bookmarkInfoData.ParentIndex = parentIndex;

                acrobatBookmarks.Add(bookmarkInfoData);

                if (pdBookmark.HasChildren)
                {
                    // IndexOf finds the position of the item just added, and that position becomes
                    // its children's ParentIndex.
                    await AddAcrobatBookmark(doc, acrobatBookmarks, pdBookmark, acrobatBookmarks.IndexOf(bookmarkInfoData), cancellationToken);
                }
            }

            return true;
        }

        protected BookmarkInfoDataEx CreateAcrobatBookmark(IDocument doc, IBookmark pdBookmark, int parentIndex)
        {            
            // The parent key is -1 because these records are not linked by database keys; the
            // hierarchy is carried by ParentIndex, which the caller sets afterwards.
            var lmBookmarkInfo = this.BuildLMBookmarkInfo(doc, pdBookmark, -1);
            var info = Helpers.Functions.TransStructLMBookmark(lmBookmarkInfo);

            return info;
        }
    }
}
