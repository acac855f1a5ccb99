/*
 * Span of document content bounded by Start and End that carries paragraph spacing and
 * line-spacing settings. It also offers queries for its rendered height, its vertical position on
 * the page, and a line-to-point conversion.
 */
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Word
{
    [ComVisible(true)]
    [Guid("97171A27-24A9-4D4D-82D7-2EFC21D6E060")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRange
    {

        IPageSetup PageSetup { get; }

        int LineSpacingMode { get; set; }

        Single LineSpacingHeight { get; set; }

        /// <summary>
        /// Start and End are both settable, so a caller can move or resize the span.
        /// </summary>
        int Start { get; set; }

        int End { get; set; }

        Single SpaceBefore { get; set; }

        Single SpaceAfter { get; set; }

        Boolean KeepTogetherNextParagraph { get; set; }

        Single GetRangeHeight();

        Single GetVerticalPositionRelativeToPage();

        Int32 GetStaticLines();

        Single LinesToPoints(Single value);
    }
}
