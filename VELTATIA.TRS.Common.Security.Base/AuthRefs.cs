using System;
using System.Runtime.InteropServices;
namespace VELTATIA.TRS.Common.Security.Base
{
    /// <summary>
    /// P/Invoke declarations for the LDAP and Windows logon calls used to check credentials. Every
    /// string import is Unicode, so the W entry points are bound.
    /// </summary>
    internal class AuthRefs
    {
        /// <summary>
        /// Simple bind method for ldap_bind_s: user name and password are sent as given, without a
        /// negotiated security package.
        /// </summary>
        public const uint LDAP_AUTH_SIMPLE = 0x80;

        /// <summary>
        /// Returns a session handle, or IntPtr.Zero when the session cannot be set up; the handle
        /// must be released with ldap_unbind.
        /// </summary>
        [DllImport("wldap32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr ldap_init(string hostName, uint portNumber);

        /// <summary>
        /// Returns 0 on success and an LDAP error code otherwise; the bind is synchronous and
        /// blocks until the server answers.
        /// </summary>
        [DllImport("wldap32.dll", CharSet = CharSet.Unicode)]
        public static extern uint ldap_bind_s(IntPtr ldap, string userName, string password, uint method);

        [DllImport("wldap32.dll", CharSet = CharSet.Unicode)]
        public static extern uint ldap_unbind(IntPtr ldap);

        /// <summary>
        /// Interactive logon type. Unlike the network and batch types described below, the
        /// credentials may be cached by Windows.
        /// </summary>
        public const Int32 LOGON32_LOGON_INTERACTIVE = 2;

        /// <summary>
        /// This logon type is intended for high performance servers to authenticate plaintext passwords. 
        /// The LogonUser function does not cache credentials for this logon type.
        /// </summary>
        public const Int32 LOGON32_LOGON_NETWORK = 3;

        /// <summary>
        /// This logon type is intended for batch servers, where processes may be executing on behalf of a user without 
        /// their direct intervention. This type is also for higher performance servers that process many plaintext
        /// authentication attempts at a time, such as mail or Web servers. 
        /// The LogonUser function does not cache credentials for this logon type.
        /// </summary>
        public const Int32 LOGON32_LOGON_BATCH = 4;

        /// <summary>
        /// Indicates a service-type logon. The account provided must have the service privilege enabled. 
        /// </summary>
        public const Int32 LOGON32_LOGON_SERVICE = 5;

        /// <summary>
        /// GINA DLLs use this logon type to enable unlock workstation operations.
        /// </summary>
        public const Int32 LOGON32_LOGON_UNLOCK = 7;

        /// <summary>
        /// This logon type preserves the name and password in the authentication package, which allows the server to make
        /// connections to other network servers while impersonating the client. A server can accept plaintext credentials 
        /// from a client, call LogonUser, verify that the user can access the system across the network, and still 
        /// communicate with other servers.
        /// NOTE: Windows NT:  This value is not supported. 
        /// </summary>
        public const Int32 LOGON32_LOGON_NETWORK_CLEARTEXT = 8;

        /// <summary>
        /// Use the standard logon provider for the system. 
        /// The default security provider is negotiate, unless you pass NULL for the domain name and the user name 
        /// is not in UPN format. In this case, the default provider is NTLM. 
        /// NOTE: Windows 2000/NT:   The default security provider is NTLM.
        /// </summary>
        public const Int32 LOGON32_PROVIDER_DEFAULT = 0;
        /// <summary>
        /// Alternative logon providers; pass one of these or LOGON32_PROVIDER_DEFAULT as
        /// dwLogonProvider.
        /// </summary>
        public const Int32 LOGON32_PROVIDER_WINNT35 = 1;
        public const Int32 LOGON32_PROVIDER_WINNT40 = 2;
        public const Int32 LOGON32_PROVIDER_WINNT50 = 3;

        /// <summary>
        /// SetLastError is enabled so Marshal.GetLastWin32Error gives the reason after a false
        /// return. A token returned in phToken must be closed with CloseHandle.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(String lpszUsername, String lpszDomain, String lpszPassword, Int32 dwLogonType, Int32 dwLogonProvider, out IntPtr phToken);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CloseHandle(IntPtr hObject);

    }
}
