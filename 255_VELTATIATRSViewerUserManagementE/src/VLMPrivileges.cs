using System;

namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    /// <summary>The VLM section's privileges, stored as bit flags in one long.</summary>
    [Serializable]
    [Flags]
    public enum VLMPrivileges : long
    {
        None = 0
    }
}
