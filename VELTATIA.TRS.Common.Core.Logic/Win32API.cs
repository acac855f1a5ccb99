/*
 * Interop definitions for passing data between windows with the Win32 WM_COPYDATA message.
 * COPYDATASTRUCT uses sequential layout and marshals lpData as a UTF-16 string pointer.
 */
using System;
using System.Runtime.InteropServices;
namespace VELTATIA.TRS.Common.Core.Logic
{

    public class Win32API
    {
        public const int WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpData;
        }

    }
}
