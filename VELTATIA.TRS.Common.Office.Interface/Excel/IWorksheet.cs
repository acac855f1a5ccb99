/*
 * One worksheet of an IWorkbook, whose only exposed content is the UsedRange block of cells.
 */
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Excel
{
    [ComVisible(true)]
    [Guid("C4F94F82-E4B5-4C9F-B5CD-77729CC7C7ED")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IWorksheet : IDisposable
    {
        IRange UsedRange { get; }

    }

}
