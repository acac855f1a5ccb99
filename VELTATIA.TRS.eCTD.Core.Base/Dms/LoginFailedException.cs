/*
 * Exception reporting a failed login to a volume, and it keeps that volume for callers. volume
 * must be non-null because its Name goes into the message.
 */
using System;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;

// ReSharper disable once CheckNamespace
namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
    public class LoginFailedException : Exception
    {
        #region Fields
        private readonly Volume _volume = null;
        #endregion

        #region CTOR
        public LoginFailedException(Volume volume)
            : base(string.Format("Login failed to '{0}'", volume.Name))
        {
            _volume = volume;
        }
        #endregion

        #region Public Properties
        public Volume Volume
        {
            get
            {
                return _volume;
            }
        }
        #endregion
    }
}
