/*
 * Spreadsheet file opened by IApp.Open; callers count its worksheets, fetch each by index, and can
 * Save and Close it.
 */
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Excel
{
    [ComVisible(true)]
    [Guid("8063F58A-5D3D-46C3-A85C-3748079100AB")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IWorkbook : IDisposable
    {
        void Save();

        void Close();

        int WorksheetCount { get; }

        IWorksheet GetWorksheet(int index);

    }
}
