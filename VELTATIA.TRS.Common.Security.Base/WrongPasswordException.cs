/*
 * Log-on failure for a wrong password that fixes the message to "Invalid Password". The user is
 * kept through LogOnException, whose serialization constructor and GetObjectData restore and store
 * it, so these overrides only forward to the base.
 */
using System;
using VELTATIA.TRS.Common.Security.Interface;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Common.Security.Base
{
    [Serializable]
    public class WrongPasswordException : LogOnException
    {
        public WrongPasswordException(IUser user)
            : base(user, "Invalid Password")
        {
        }

        protected WrongPasswordException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
