using System;

namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    /// <summary>The VLM section's privileges, stored as bit flags in one long.</summary>
    [Serializable]
    [Flags]
    public enum VLMPrivileges : long
    {
        None = 0,
        PRIV_VIEW_ANNOTATION_REPORT = 1L << 0
    }
}
