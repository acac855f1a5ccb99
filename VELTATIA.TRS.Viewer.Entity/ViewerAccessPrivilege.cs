using System;

namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>
    /// Access flags a discovery or a grant saves on a dossier (Security.Base.Privileges reads the
    /// members as long). Read has the value of Privilege.Read, so a dossier saved with it passes
    /// the ACL's read check.
    /// </summary>
    [Flags]
    public enum ViewerAccessPrivilege : long
    {
        None = 0,
        Read = 1L << 1,
        Granted = 1L << 2
    }
}
