namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    /// <summary>A viewer user or group: both are granted access the same way.</summary>
    public interface IUserGroup
    {
        long ID { get; set; }

        string Name { get; set; }

        string Description { get; set; }

        bool IsSystem { get; set; }

        int Status { get; set; }

        int UserGroupType { get; set; }
    }
}
