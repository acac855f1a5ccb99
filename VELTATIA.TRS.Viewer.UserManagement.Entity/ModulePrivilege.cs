using System;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    /// <summary>Whether the user may open each CTD module of a submission.</summary>
    [Serializable]
    public class ModulePrivilege
    {
        public bool M1 { get; set; }

        public bool M2 { get; set; }

        public bool M3 { get; set; }

        public bool M4 { get; set; }

        public bool M5 { get; set; }

        public Privilege Privilege { get; set; }
    }
}
