/*
 * A serializable group record; UserGroupBusiness sets its UserGroupType to 2 and treats Status bit
 * 256 as inactive.
 */
using System;

namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    [Serializable]
    public class TrsVwrGroup : IUserGroup
    {
        public long ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsSystem { get; set; }

        public int Status { get; set; }

        public int UserGroupType { get; set; }
    }
}
