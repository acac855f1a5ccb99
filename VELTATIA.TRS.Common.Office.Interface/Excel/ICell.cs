/*
 * Read-only view of one spreadsheet cell, reached through IRange.GetCell, that exposes both the
 * displayed Text and the underlying Value along with row visibility and height.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Excel
{
    [ComVisible(true)]
    [Guid("DB18D173-46D9-4964-8CCE-BEFFE5A83D84")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICell : IDisposable
    {
        bool RowIsHidden { get; }

        float RowHeight { get; }

        Color Color { get; }

        String Text { get; }

        Object Value { get; }

    }

}
