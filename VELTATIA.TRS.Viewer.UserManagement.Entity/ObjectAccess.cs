using System;

namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    /// <summary>One grant: a privilege of a user or group on an object of a type.</summary>
    [Serializable]
    public class ObjectAccess
    {
        public long Key { get; set; }

        public long UserKey { get; set; }

        public long ObjectKey { get; set; }

        public long TypeCode { get; set; }

        public long ProductKey { get; set; }

        public long Privilege { get; set; }
    }
}
