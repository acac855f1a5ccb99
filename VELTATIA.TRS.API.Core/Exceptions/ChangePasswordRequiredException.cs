/*
 * Exception signalling that the password must be changed, carrying the required action and
 * optionally the user who logged in.
 */
using static VELTATIA.TRS.API.Core.Services.UserAuthentication;
using VELTATIA.TRS.Common.Data.Domain;
using System;

namespace VELTATIA.TRS.API.Core.Exceptions
{
    public class ChangePasswordRequiredException : Exception
    {
        const string DefaultMessage = "Your password has expired and must be changed!";

        public ActionRequired ActionRequired { get; }
        public VelvovoUsergroup LoginUser { get; }
        public ChangePasswordRequiredException() : base(DefaultMessage)
        {
            // Without arguments the default message is used and LoginUser stays null.
            ActionRequired = ActionRequired.ChangePwd;
        }

        public ChangePasswordRequiredException(VelvovoUsergroup user, ActionRequired actionRequired = ActionRequired.ChangePwd) : base(DefaultMessage)
        {
            LoginUser = user;
            ActionRequired = actionRequired;
        }

        /// <summary>
        /// A custom message replaces the default; LoginUser stays null here, and the action still
        /// defaults to ChangePwd.
        /// </summary>
        public ChangePasswordRequiredException(string message, ActionRequired actionRequired = ActionRequired.ChangePwd) : base(message)
        {
            ActionRequired = actionRequired;
        }
    }
}
