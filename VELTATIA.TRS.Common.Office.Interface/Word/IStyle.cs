/*
 * Named document style with its font, found through IDocument by index or by name.
 */
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Word
{
    [ComVisible(true)]
    [Guid("9FEBE58B-9B2C-43A5-9AFE-CBBE20581F57")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IStyle
    {
        String Name { get; }

        IFont Font { get; }
    }
}
