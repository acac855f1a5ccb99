namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    /// <summary>
    /// The module (product) whose viewer administration privileges a check reads; Administration
    /// is the viewer's own (6, the module ViewerAdminPrivilegeAttribute checks).
    /// </summary>
    public enum AdminCategory : long
    {
        Administration = 6
    }
}
