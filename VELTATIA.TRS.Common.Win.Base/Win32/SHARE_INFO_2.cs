using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Win.Base.Win32
{
  // Structure for the NetShareEnum Win32 API function
  [StructLayout(LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
  public struct SHARE_INFO_2
  {
    // Share Name
    [MarshalAs(UnmanagedType.LPWStr)]
    public string shi2_netname;
    // Share Type
    public int shi2_type;
    // Share Remark
    [MarshalAs(UnmanagedType.LPWStr)]
    public string shi2_remark;
    // Permission
    public int shi2_permissions;
    // Maximum number of users
    public int shi2_maxUsers;
    // Active number of users
    public int shi2_current_users;
    // Local Path
    [MarshalAs(UnmanagedType.LPWStr)]
    public string shi2_path;
    // Share Password
    [MarshalAs(UnmanagedType.LPWStr)]
    public string shi2_password;
  }
}
