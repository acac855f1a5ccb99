/*
 * COM-visible entry point to a word-processing application that creates a document with a given
 * orientation and page size, opens a file, or returns the active document.
 */
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Word
{
    [ComVisible(true)]
    [Guid("ED59FA07-BA94-4651-AEB1-F861A58B18DB")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IApp : IDisposable
    {

        IDocument NewDoc(Boolean landscape,float pageHeight,float pageWidth);

        IDocument Open(String filePath, Boolean readOnly);

        IDocument ActiveDocument { get; }

    }
}
