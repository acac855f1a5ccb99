/*
 * Describes a logon session: when and to which service the user logged on, the session folders,
 * the single sign-on token and the user, plus events raised on logon and logoff.
 */
using System;

namespace VELTATIA.TRS.Common.Security.Interface
{
    public interface ILoginService
    {
        DateTime LogOnDate { get; set; }

        string Service { get; set; }

        string SessionFolder { get; set; }

        string CommonSessionFolder { get; set; }

        string SessionRootFolder { get; set; }

        string SsoAccessToken { get; set; }

        IUser User { get; set; }

        event EventHandler LoggedOff;

        event EventHandler LoggedOn;

        /// <summary>Shows the logged-on user and service where the program shows them.</summary>
        void UpdateTitle();
    }
}
