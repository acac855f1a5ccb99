using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Win.IO
{
    /// <summary>
    /// Imports from kernel32 for copying and deleting files by their extended-length names and for
    /// asking the type of a drive (4 is a network drive).
    /// </summary>
    public class Kernel32
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CopyFile(string lpExistingFileName, string lpNewFileName, bool bFailIfExists);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool DeleteFile(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int GetDriveType(string lpRootPathName);
    }
}
