using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Word
{
    [ComVisible(true)]
    [Guid("10261806-9F68-4C84-AA9C-C956B966DC2F")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITableCell
    {

        IStyle Style { get; }

        IRange Range { get; }

        String Text { get; set; }

        IFont Font { get; }

        /// <summary>
        /// Alignment values are plain ints whose meaning is defined by the driver.
        /// </summary>
        Int32 VerticalAlignment { get; set; }

        Int32 HorizontalAlignment { get; set; }

        Single Width { get; set; }
        Single Height { get; set; }
        Single RightPadding { get; set; }
        Single LeftPadding { get; set; }

        Single TopPadding { get; set; }

        Single BottomPadding { get; set; }

        /// <summary>
        /// The page number depends on the current layout.
        /// </summary>
        int GetActiveEndPageNumber();

        void ScrollIntoView(bool option);

        // Distance from left border line of word area to the left border of the first
        // col (not including the auto-valid setting)
        double GetFirstColLeftDistance();
    }
}
