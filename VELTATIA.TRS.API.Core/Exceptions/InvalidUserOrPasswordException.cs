/*
 * Exception signalling a wrong user name or password; the default message is used unless a custom
 * one is given.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.API.Core.Exceptions
{
    public class InvalidUserOrPasswordException : Exception
    {
        const string DefaultMessage = "Username or password is not correct!";

        /// <summary>
        /// Null unless the VelvovoUsergroup constructor was used.
        /// </summary>
        public VelvovoUsergroup LoginUser { get; }
        public InvalidUserOrPasswordException() : base(DefaultMessage) { }

        public InvalidUserOrPasswordException(VelvovoUsergroup user) : base(DefaultMessage)
        {
            LoginUser = user;
        }

        /// <summary>
        /// A custom message replaces the default; LoginUser is not set.
        /// </summary>
        public InvalidUserOrPasswordException(string message) : base(message) { }
    }
}
