/*
 * Column of an ITable that gives its cell count and indexed access to each ITableCell.
 */
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Word
{
    [ComVisible(true)]
    [Guid("35EA0572-5239-47FD-B551-E93114DFD170")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITableColumn
    {

        Int32 CellCount { get; }

        ITableCell GetCell(Int32 index);
    }
}
