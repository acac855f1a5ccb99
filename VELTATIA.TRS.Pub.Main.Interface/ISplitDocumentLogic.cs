/*
 * Contract for splitting a node's document at page numbers or at bookmarks.
 * GetPageNumbersToSplitAutoBookmark returns page numbers as a List<int>, the same shape that
 * AddSplitPageNumber and SaveSplitDocument take as listPageNumber.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using IPdfDocument = VELTATIA.TRS.Common.PDF.Interface.IDocument;

namespace VELTATIA.TRS.Pub.Main.Interface
{
    public interface ISplitDocumentLogic
    {
        List<string> LoadSplitDocumentByPageNumber(IPubNode selectedPubNode);

        /// <summary>
        /// fromPage and toPage are passed by ref, so loading the bookmarks may change the caller's
        /// page range.
        /// </summary>
        PubBookmarkCollection LoadSplitDocumentByBookmark(IPubNode selectedPubNode, ref int fromPage, ref int toPage);

        List<int> GetPageNumbersToSplitAutoBookmark(IPublication publication, PubBookmarkCollection pubBookmarkCol, int fromPage, int toPage, int numPages, bool isClosest, bool isClosestUnder, bool isClosestUnderThreshold);

        List<string> AddSplitPageNumber(string fromPages, string toPages, string pageText, List<int> listPageNumber);

        List<string> SaveSplitDocument(IPubNode selectedPubNode, bool isByPages, bool isCheckNodeNumber, bool isUseBookmarkName, List<int> listPageNumber, List<string> listPageName);
    }
}
