using log4net;
using System;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Enums;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.PDF.Vlm.Models;


namespace VELTATIA.TRS.Common.PDF.Vlm.Core
{
    /// <summary>
    /// 책갈피를 관리하는 객체의 NP, VLM 차이를 구분하지 않기 위한 추상 클래스 입니다.
    /// </summary>
    public class VBookmarkManager : VManager
    {
        public string BookmarkLockKey { get; } = "Bookmark Lock";

        /// <summary>
        /// Bookmark Count를 GroupName으로 정확하게 검색하면서 Fixed Doc에서 검색해온다.
        /// GroupName으로 검색하므로 Fixed Doc을 직접 뒤져서 진행한다
        /// SourceDoc.GroupName에 groupName을 입력하여 Bookmark를 찾는다.
        /// 책갈피 검색 전용 함수
        /// </summary>
        /// <param name="dmsInfo"></param>
        /// <param name="sCurUser"></param>
        /// <param name="bookmarkInfo"></param>
        /// <param name="bUseGroupName"></param>
        /// <returns></returns>
        public long GetBookmarkCount(DmsInfo dmsInfo, string sCurUser,
            BookmarkInfoData bookmarkInfo, bool bUseGroupName)
        {
            // The group name used for the count is read from bookmarkInfo after the DMS info has
            // been copied into it on the next line, so that copy has to happen first.
            long nCount = 0;
            SetDmsInfoToLMBookmarkInfo(bookmarkInfo, dmsInfo, 1);
            var document = GetLMDmsDocument(dmsInfo);

            long documentKey;
            if (bUseGroupName)
                nCount = GetBookmarkCountByGroupName(document, bookmarkInfo.SourceDoc.GroupName, sCurUser, out documentKey);
            else
                nCount = GetBookmarkCount(document, bookmarkInfo.SourceDoc.GroupName, sCurUser, out documentKey);
            // The document key found while counting is handed back to the caller through
            // bookmarkInfo, even when the count is zero.
            bookmarkInfo.DocumentKey = documentKey;


            return nCount;
        }

        /// <summary>
        /// This overload always uses the non-group-name count and throws the document key away.
        /// </summary>
        public long GetBookmarkCount(DmsInfo dmsInfo, string curUser, string groupName)
        {
            var document = GetLMDmsDocument(dmsInfo);
            long nDocumentKey;
            return GetBookmarkCount(document, groupName, curUser, out nDocumentKey);
        }


        /// <summary>
        /// Bookmark Count를 GroupName으로 정확하게 검색하면서 Fixed Doc에서 검색해온다.
        /// SourceDoc.GroupName에 groupName을 입력하여 Bookmark를 찾는다.
        /// </summary>
        /// <param name="dmsInfo"></param>
        /// <param name="curUser"></param>
        /// <returns></returns>
        public long GetBookmarkCountByGroupName(DmsInfo dmsInfo, string curUser)
        {
            // Counts only the bookmarks whose group name exactly matches dmsInfo.GroupName.
            var document = GetLMDmsDocument(dmsInfo);

            long documentKey;

            // RPG에서 Draft = 1과 다른 Reference를 구분하려면 Combined을 건드려야 한다
            // SourceDoc.Status = 1로 고정해놓았기 때문
            return GetBookmarkCountByGroupName(document, dmsInfo.GroupName, curUser, out documentKey);
        }


        /// <summary>
        /// 자동으로 책갈피를 삽입합니다.
        /// </summary>
        /// <param name="overWrite"></param>
        /// <param name="deleteChild"></param>
        /// <param name="bkInfo"></param>
        /// <param name="order"></param>
        /// <param name="sourceDocDmsInfo"></param>
        /// <param name="appType"></param>
        /// <param name="curUser"></param>
        /// <returns>새로 추가한 책갈피의 키를 반환합니다. 오류시 -1.</returns>
        public long InsertAutoReturnBookmark(bool overWrite, bool deleteChild, BookmarkInfo bkInfo, int order,
            DmsInfo sourceDocDmsInfo, ApplicationType appType, string curUser)
        {
            //결재정보입력
            var bookmarkData = new BookmarkInfoData
            {
                Author = curUser,
                Owner = curUser,
                CurUser = curUser,
                BookmarkKey = -1,
                ZoomRect = new FixedRect()
            };
            //BookmarkData 구성.
            bookmarkData.ActionType = bkInfo.ActionInfo.Action;
            if (bkInfo.ActionInfo.ActionProperties.Magnification == 8)
                bookmarkData.NamedDest = bkInfo.ActionInfo.NamedDestination;
            // The action properties are copied one field at a time from bkInfo.ActionInfo into the
            // flat bookmark record.
            bookmarkData.Magnification = bkInfo.ActionInfo.ActionProperties.Magnification;
            bookmarkData.ExternalOpenInType = bkInfo.ActionInfo.ActionProperties.OpenWindowType;
            bookmarkData.PageJustification = bkInfo.ActionInfo.ActionProperties.PageJustification;
            bookmarkData.DestFile = bkInfo.ActionInfo.FullDestFile;
            bookmarkData.DestPage = bkInfo.ActionInfo.DestPage;
            bookmarkData.DestDoc = bkInfo.ActionInfo.DestDmsInfo;
            bookmarkData.Zoom = bkInfo.ActionInfo.Zoom;
            // Each ZoomRect edge is copied on its own, so all four values come from bkInfo.
            bookmarkData.ZoomRect.Left = bkInfo.ActionInfo.ZoomRect.Left;
            bookmarkData.ZoomRect.Top = bkInfo.ActionInfo.ZoomRect.Top;
            bookmarkData.ZoomRect.Right = bkInfo.ActionInfo.ZoomRect.Right;
            bookmarkData.ZoomRect.Bottom = bkInfo.ActionInfo.ZoomRect.Bottom;

            bookmarkData.Title = bkInfo.Title;
            bookmarkData.Color = bkInfo.BookmarkAppearance.ColorValue;
            bookmarkData.Style = bkInfo.BookmarkAppearance.Style;
            // Expanded is stored as 1 for open and 0 for closed, not as a bool.
            bookmarkData.Expanded = bkInfo.IsOpen ? 1 : 0;
            bookmarkData.LevelIndent = bkInfo.Indent;
            bookmarkData.SortOrder = order;
            // An order of -1 stops the insert before anything is converted or written, and the
            // method returns -1.
            if (bookmarkData.SortOrder == -1)
                return -1;

            // An auto return bookmark is always inserted at the top level, with no parent.
            bookmarkData.ParentBookmarkKey = -1;
            bookmarkData.SourceDoc = sourceDocDmsInfo;
            bookmarkData.AppType = GetAppTypeStringValue(appType);

            // BkInfo is built from bookmarkData here, so the history and status fields set on
            // bookmarkData further down do not reach BkInfo.
            var BkInfo = Functions.TransStructBookmarkInfo(bookmarkData);

            // When overwriting, the existing bookmark with the same title is replaced first.
            // Children are kept unless deleteChild is true.
            if (overWrite)
            {
                bookmarkData.HistoryAction = (int)Enums.HistoryTypes.HistoryTypeDeleteBookmark; //1003; HistoryType의 enum으로 통일.
                bookmarkData.Status = (int)StateFlag.StateFlagMarkedForDelete; //3;
                bookmarkData.HistoryActionItem = -1;
                var sDescription = "Deleted by '" + curUser + "'";
                bookmarkData.HistoryDescription = sDescription;

                OverwriteBookmark(bookmarkData.Title, BkInfo, !deleteChild);
            }

            // These fields switch the record from delete history to insert history. The
            // description is the create script built from bkInfo.
            bookmarkData.HistoryAction = (int)Enums.HistoryTypes.HistoryTypeInsertBookmark; // 1001; HistoryType의 Enum으로 통일
            bookmarkData.Status = (int)StateFlag.StateFlagSaved; // 1;
            bookmarkData.HistoryActionItem = -1;
            bookmarkData.HistoryDescription = DiffBuilder.GetBookmarkCreateScript(bkInfo);

            long newBookmarkKey = -1, docKey, secKey;

            // If the insert fails, the method returns -1 and no key is stored.
            if (!InsertBookmarkInfo(BkInfo, out newBookmarkKey, out docKey, out secKey))
                return -1;
            bookmarkData.BookmarkKey = newBookmarkKey;

            // This is the key produced by the insert, or -1 on any failure above.
            return bookmarkData.BookmarkKey;
        }
    }
}
