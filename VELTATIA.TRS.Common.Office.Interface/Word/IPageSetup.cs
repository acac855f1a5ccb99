/*
 * Page geometry reachable from documents, ranges and shapes. Paper size and page dimensions are
 * read-only, while all four margins can be set.
 */
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Word
{
    [ComVisible(true)]
    [Guid("29321D04-DE50-4064-9C9B-E4E942D4021A")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPageSetup
    {

        String PaperSize { get; }

        Single PageWidth { get; }

        Single PageHeight { get; }

        Single LeftMargin { get; set; }

        Single RightMargin { get; set; }

        Single TopMargin { get; set; }

        Single BottomMargin { get; set; }

    }
}
