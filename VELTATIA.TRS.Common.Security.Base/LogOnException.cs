/*
 * Exception that carries the user whose log-on failed. GetObjectData writes that user under the
 * "User" key and the serialization constructor reads it back, so both must use the same key.
 */
using VELTATIA.TRS.Common.Security.Interface;
using System;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Common.Security.Base
{
    [Serializable]
    public class LogOnException : Exception
    {
        private IUser user;

        public LogOnException(IUser user, string msg) : base(msg)
        {
            this.user = user;
        }

        public IUser User
        {
            get { return user; }
        }

        protected LogOnException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // A null info skips restoring the user and leaves it null.
            if (info == null)
                return;
            user = (IUser)info.GetValue("User", typeof(IUser));
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                return;
            info.AddValue("User", user);
            base.GetObjectData(info, context);
        }
    }
}
