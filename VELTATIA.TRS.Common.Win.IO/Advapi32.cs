/*
 * Declares Win32 logon and token-duplication entry points from Advapi32.dll, plus the integer
 * constants their logon-type, provider and impersonation-level parameters take. Callers pick a
 * LOGON32_LOGON_* and a LOGON32_PROVIDER_* value for LogonUser, then a Security* level for
 * DuplicateToken.
 */
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Win.IO
{
    public class Advapi32
    {
        public const int
              LOGON32_LOGON_BATCH = 4,
              LOGON32_LOGON_INTERACTIVE = 2,
              LOGON32_LOGON_NETWORK = 3,
              LOGON32_LOGON_NETWORK_CLEARTEXT = 8,
              LOGON32_LOGON_NEW_CREDENTIALS = 9,
              LOGON32_LOGON_SERVICE = 5,
              LOGON32_LOGON_UNLOCK = 7,
              LOGON32_PROVIDER_DEFAULT = 0,
              LOGON32_PROVIDER_WINNT50 = 3,
              LOGON32_PROVIDER_WINNT40 = 2,
              LOGON32_PROVIDER_WINNT35 = 1,
              SecurityAnonymous = 0,
              SecurityIdentification = 1,
              SecurityImpersonation = 2,
              SecurityDelegation = 3;

        /// <summary>
        /// SetLastError = true lets a caller read the failure code with Marshal.GetLastWin32Error
        /// when this returns false; the token handle comes back through phToken.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        /// <summary>
        /// The copy is written to DuplicateTokenHandle; ImpersonationLevel takes one of the
        /// Security* constants above.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool DuplicateToken(IntPtr ExistingTokenHandle, int ImpersonationLevel, ref IntPtr DuplicateTokenHandle);

    }
}
