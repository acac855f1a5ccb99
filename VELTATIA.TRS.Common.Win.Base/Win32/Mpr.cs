/*
 * Imports WNetGetConnection, which writes the remote name for a local device such as "Z:" into
 * lpRemoteName and returns 0 on success.
 */
using System.Runtime.InteropServices;

using VELTATIA.TRS.Common.Win.IO;

namespace VELTATIA.TRS.Common.Win.Base.Win32
{
  public class Mpr
  {
    public Mpr()
    {

    }

    [DllImport("Mpr.dll", EntryPoint = "WNetGetConnection", CharSet = CharSet.Unicode, SetLastError = true) ]
    public static extern int WNetGetConnection (
      string lpLocalName,
      [MarshalAs(UnmanagedType.LPTStr)] System.Text.StringBuilder lpRemoteName,
      ref int lpnLength );
  }
}
