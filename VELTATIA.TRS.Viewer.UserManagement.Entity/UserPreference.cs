using System;

namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    /// <summary>One named setting a user keeps (ConfigName = ConfigValue).</summary>
    [Serializable]
    public class UserPreference
    {
        /// <summary>The stored row's key; 0 or less until the preference is saved.</summary>
        public long Id { get; set; }

        public long UserKey { get; set; }

        public string ConfigName { get; set; }

        public string ConfigValue { get; set; }
    }
}
