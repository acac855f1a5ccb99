using System;

namespace VELTATIA.TRS.Viewer.Administration.Entity
{
    /// <summary>Where a user's password stands against the expiration rules.</summary>
    [Serializable]
    public class PasswordExpiration
    {
        public int RemainingDays { get; set; }

        public bool IsRemindChangingPassword { get; set; }

        public bool IsForceToChangePassword { get; set; }
    }
}
