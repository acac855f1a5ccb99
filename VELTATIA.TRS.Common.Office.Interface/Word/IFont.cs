/*
 * Font of a paragraph, style, shape text or table cell. Only Size and Hidden are writable, and the
 * rest are read-only.
 */
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Word
{
    [ComVisible(true)]
    [Guid("79D5AAF8-5E30-4690-A60C-1A1099206970")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IFont
    {
        String Name { get; }

        Single Size { get; set; }


        Int32 Bold { get; }


        Int32 Italic { get; }

        Int32 Underline { get; }

        Int32 Color { get; }

        Boolean Hidden { get; set; }
    }
}
