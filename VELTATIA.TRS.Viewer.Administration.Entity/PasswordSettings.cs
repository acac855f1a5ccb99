/*
 * Serializable set of password rules: minimum and maximum length, whether letters and digits must
 * be combined, how many previous passwords and consecutive failures count, and the expiry
 * settings.
 */
using System;

namespace VELTATIA.TRS.Viewer.Administration.Entity
{
    /// <summary>The password rules for viewer users; expiration values are days.</summary>
    [Serializable]
    public class PasswordSettings
    {
        public int MinimumPassword { get; set; }

        public int MaximumPassword { get; set; }

        public bool CombineAlphaNum { get; set; }

        public int PreviousPasswords { get; set; }

        public int ConsecutiveFailure { get; set; }

        public int PasswordExpiration { get; set; }

        public int PasswordExpiryWarning { get; set; }
    }
}
