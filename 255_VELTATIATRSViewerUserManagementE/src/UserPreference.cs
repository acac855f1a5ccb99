using System;

namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    /// <summary>One named setting a user keeps (ConfigName = ConfigValue).</summary>
    [Serializable]
    public class UserPreference
    {
        public long UserKey { get; set; }

        public string ConfigName { get; set; }

        public string ConfigValue { get; set; }
    }
}
