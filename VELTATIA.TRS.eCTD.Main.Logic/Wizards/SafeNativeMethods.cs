/*
 * Exposes shlwapi's StrCmpLogicalW, which compares two Unicode strings with digit runs taken as
 * numbers, so "2" sorts before "10".
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace VELTATIA.TRS.eCTD.Main.Logic.Wizards
{
    [SuppressUnmanagedCodeSecurity]
    public class SafeNativeMethods
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrCmpLogicalW(String psz1, String psz2);
    }
}
