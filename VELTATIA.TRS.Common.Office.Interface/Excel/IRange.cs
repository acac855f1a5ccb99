/*
 * Rectangular block of cells, such as a worksheet's UsedRange, sized by RowCount and ColumnCount
 * and read one cell at a time through GetCell.
 */
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Excel
{
    [ComVisible(true)]
    [Guid("5EE9CCA2-84C2-49FB-BA17-7151B0B710D7")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRange : IDisposable
    {

        int RowCount { get; }

        int ColumnCount { get; }

        ICell GetCell(int rowIndex, int columnIndex);


    }
}
