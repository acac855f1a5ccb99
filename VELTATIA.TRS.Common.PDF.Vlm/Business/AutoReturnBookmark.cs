/*
 * Builds a whole-document bookmark that points at a destination file, and inserts it through a
 * VBookmarkManager created from the injected factory for that single call. CreateBookmark copies
 * title, target file and appearance from DestBookmarkInfo, sets the zoom from the magnification
 * setting and picks the action from the file's content type. It then hands the bookmark to
 * InsertAutoReturnBookmark together with the source document. UpdateRootBookmarkSortOrder shifts
 * the sort order for a document through a manager in the same way. Dispose only drops the factory,
 * so neither method works afterwards.
 */
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Core;
using VELTATIA.TRS.Common.PDF.Vlm.Enums;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using log4net;
using System;
using Unity;

namespace VELTATIA.TRS.Common.PDF.Vlm.Business
{
    public class AutoReturnBookmark : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<VBookmarkManager> CreateBookmarkManager { get; set; }

        public long CreateBookmark(bool overWrite, bool doNotOverWriteIfChildBookmarks, int indent, int order,
           DestBookmarkInfo destBkInfo, DmsInfo SourceDmsInfo, ApplicationType appType, string curUser)
        {
            BookmarkInfo bk = new BookmarkInfo();
            bk.Title = destBkInfo.Title;
            bk.ActionInfo.DestFile = destBkInfo.DmsInfo.FilePath;
            bk.ActionInfo.ActionProperties.OpenWindowType = destBkInfo.Property.ActionProperties.OpenWindowType;
            bk.BookmarkAppearance.Style = destBkInfo.Property.BookmarkAppearance.Style;
            bk.BookmarkAppearance.ColorValue = destBkInfo.Property.BookmarkAppearance.ColorValue;
            bk.ActionInfo.ActionProperties.Magnification = destBkInfo.Property.ActionProperties.Magnification;
            bk.ActionInfo.DestPage = -1; //Whole document bookmarks
            bk.ActionInfo.FullDestFile = bk.ActionInfo.DestFile; //Whole document bookmarks
            bk.ActionInfo.Action = 1; //Default is to open PDF file
            bk.Indent = indent;

            bk.ActionInfo.DestDmsInfo.DocumentKey = destBkInfo.DmsInfo.DocumentKey;
            bk.ActionInfo.DestDmsInfo.PageNum = destBkInfo.DmsInfo.PageNum;
            bk.ActionInfo.DestDmsInfo = destBkInfo.DmsInfo;
            #region Magnification 1: Fit to Width (Height of page is not all visible)
            //Default OpenWindowType = 2; Opent in this window
            //Default Magnification = 2; Fit to width
            if (bk.ActionInfo.ActionProperties.Magnification == 2)
            {
                //Fit to width
                bk.ActionInfo.ZoomRect.Top = 51904512;
                bk.ActionInfo.ZoomRect.Left = 0;
                bk.ActionInfo.ZoomRect.Bottom = 0;
                bk.ActionInfo.ZoomRect.Right = 40108032;
            }
            else
            {
                // Any magnification other than 2 gets the same large zoom rectangle that
                // BaseConverterBusiness.GetDestZoomRect uses as its whole-document default; only 5
                // also sets a nonzero zoom value.
                if (bk.ActionInfo.ActionProperties.Magnification == 5) //Fit to 100%
                {
                    bk.ActionInfo.Zoom = 65536;
                }
                else
                {
                    bk.ActionInfo.Zoom = 0; // No Change Zoom as the bookmark is set, lets the Acrobat save and set Zoom value itself
                }

                bk.ActionInfo.ZoomRect.Top = 1000000000;
                bk.ActionInfo.ZoomRect.Left = 0;
                bk.ActionInfo.ZoomRect.Bottom = 0;
                bk.ActionInfo.ZoomRect.Right = 1000000000;

            }
            #endregion
            // Replaces the default action set above: PDF content, as judged by IsPdfContentType on
            // DestFile, gives action 1, and anything else gives action 2.
            if (Functions.IsPdfContentType(bk.ActionInfo.DestFile, false))
            {
                bk.ActionInfo.Action = 1;
            }
            else
            {
                bk.ActionInfo.Action = 2; //Open Document
            }
            bk.ActionInfo.ActionProperties.PageJustification = 0;

            // The manager is created and disposed per call, and the long from
            // InsertAutoReturnBookmark is returned unchanged.
            using (VBookmarkManager bkmgr = CreateBookmarkManager())
            {
                return bkmgr.InsertAutoReturnBookmark(overWrite, doNotOverWriteIfChildBookmarks, bk, order, SourceDmsInfo, appType, curUser);
            }
        }

        public bool UpdateRootBookmarkSortOrder(DmsInfo doc, int increase) //true if update ok, else false
        {
            using (VBookmarkManager bkmgr = CreateBookmarkManager())
            {
                // The document is wrapped as SourceDoc and converted with TransStructBookmarkInfo;
                // -1 and increase are passed as given, and the boolean from UpdateChildSortOrder
                // is returned.
                BookmarkInfoData srcDoc = new BookmarkInfoData();
                srcDoc.SourceDoc = doc;
                return bkmgr.UpdateChildSortOrder(Functions.TransStructBookmarkInfo(srcDoc), -1, increase);
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            // Only the factory is cleared; calling CreateBookmark or UpdateRootBookmarkSortOrder
            // after Dispose throws when the null factory is invoked.
            CreateBookmarkManager = null;
        }
        #endregion
    }
}
