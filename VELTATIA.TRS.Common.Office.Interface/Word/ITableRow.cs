/*
 * Row of an ITable exposing its range, height and height rule, whether it may split, its cells, a
 * repeating-row check and a style setter.
 */
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Word
{
    [ComVisible(true)]
    [Guid("77B5CBCB-ADA4-4468-B189-5446B957CA86")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITableRow
    {

        IRange Range { get; }

        Single Height { get; set; }

        RowHeightRule HeightRule { get; set; }

        Boolean AllowSplit { get; set; }

        Int32 CellCount { get; }

        ITableCell GetCell(Int32 index);

        Boolean IsRepeatingRow();

        void SetStyle(IStyle style);
    }
    /// <summary>
    /// COM-visible enum with its own Guid. Exact is an alias holding the same value 2 as Exactly,
    /// so either name selects an exact height.
    /// </summary>
    [ComVisible(true)]
    [Guid("A8B5D2E1-4F3C-4A87-9E2B-1D8C5A7F9B3E")]
    public enum RowHeightRule
    {
        Auto = 0,
        AtLeast = 1,
        Exactly = 2,
        Exact = Exactly
    }
}
