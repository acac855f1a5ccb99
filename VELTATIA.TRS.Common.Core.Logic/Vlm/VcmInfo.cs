using VELTATIA.TRS.Common.Security.Interface;
using System;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    /// <summary>
    /// Contains static Information about the Service Connection (i.e. Session, Login, ...)
    /// </summary>
    public struct VcmInfo
    {
        /// <summary>
        /// Every field is static, so all copies of this struct share one process-wide session.
        /// Login, password and privileges start empty or null.
        /// </summary>
        public static string SessionID = String.Empty;
        public static string LoginID = String.Empty;
        public static IEncodeString EncodedPW = null;
        public static string ServiceName = String.Empty;

        public static bool Logged = false;
        public static bool KeepConnection = false;
        public static Security.Interface.IPrivileges UserPrivilege = null;
    }
}
