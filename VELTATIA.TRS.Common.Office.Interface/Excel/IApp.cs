/*
 * Entry point for a COM-visible spreadsheet abstraction. Open returns an IWorkbook, which leads on
 * to worksheets, ranges and cells.
 */
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Excel
{
    /// <summary>
    /// The fixed Guid is this dual interface's COM identity, so changing it breaks COM clients that
    /// are already bound to it.
    /// </summary>
    [ComVisible(true)]
    [Guid("C43A0D8A-B601-4880-B1D2-D4C42E312560")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IApp : IDisposable
    {
        IWorkbook Open(String filePath, Boolean readOnly);
    }
}
