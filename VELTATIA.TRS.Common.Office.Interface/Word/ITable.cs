/*
 * Table within a document whose rows and columns are reached by index, with padding on each side.
 * Rows can be added relative to an existing row or deleted, and the table can be normalized or
 * have its tab stops set.
 */
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Word
{
    [ComVisible(true)]
    [Guid("B58F6AE4-CE77-4426-BAB2-931279BD19E7")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITable
    {

        bool AllowAutoFit { get; set; }

        Int32 RowCount { get; }

        Int32 ColumnCount { get; }

        Single LeftPadding { get; set; }

        Single TopPadding { get; set; }

        Single BottomPadding { get; set; }

        Single RightPadding { get; set; }

        ITableRow GetRow(Int32 index);

        ITableColumn GetColumn(Int32 index);

        void Normalize();

        ITableRow AddRow(ITableRow rowAfter);

        void DeleteRow(ITableRow row);

        /// <summary>
        /// Reports as a boolean whether the tab stops were set.
        /// </summary>
        bool SetTabStops();
    }
}
