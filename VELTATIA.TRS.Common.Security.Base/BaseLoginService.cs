using System;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Base
{
    /// <summary>
    /// Plain holder for session state and the logon and logoff events; it never raises LoggedOn or
    /// LoggedOff itself.
    /// </summary>
    public class BaseLoginService : ILoginService
    {
        /// <summary>
        /// Gets or sets the logon date.
        /// </summary>
        /// <value>The logon date.</value>
        public virtual DateTime LogOnDate { get; set; }

        /// <summary>
        /// Gets or sets the service.
        /// </summary>
        /// <value>The service.</value>
        public virtual string Service { get; set; }

        /// <summary>
        /// Gets or sets the session folder.
        /// </summary>
        /// <value>The session folder.</value>
        public virtual string SessionFolder { get; set; }

        /// <summary>
        /// Gets or sets the session folder.
        /// </summary>
        /// <value>The session folder.</value>
        public string CommonSessionFolder { get; set; }

        /// <summary>
        /// Gets or sets the session root folder.
        /// </summary>
        /// <value>The session root folder.</value>
        public virtual string SessionRootFolder { get; set; }

        /// <summary>
        /// Gets or sets the SSO access token.
        /// </summary>
        /// <value>The SSO access token.</value>
        public virtual string SsoAccessToken { get; set; }

        /// <summary>
        /// Gets or sets the trs user.
        /// </summary>
        /// <value>The trs user.</value>
        public virtual IUser User { get; set; }


        /// <summary>
        /// Occurs when a user logged off.
        /// </summary>
        public event EventHandler LoggedOff;

        /// <summary>
        /// Occurs when a user logged on.
        /// </summary>
        public event EventHandler LoggedOn;

        /// <summary>
        /// A service without a window has no title to show the user in.
        /// </summary>
        public virtual void UpdateTitle()
        {
        }
    }
}
