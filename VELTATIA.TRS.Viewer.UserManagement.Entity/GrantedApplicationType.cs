namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    /// <summary>
    /// The object types of the grants on an application's parts, as stored in the ACL entries'
    /// object type (the values of Viewer.Entity.ObjectType).
    /// </summary>
    public enum GrantedApplicationType : long
    {
        Submission = 118
    }
}
