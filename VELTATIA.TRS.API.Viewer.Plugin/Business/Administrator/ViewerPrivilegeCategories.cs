using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator
{
    /// <summary>
    /// The module whose viewer administration privileges a check reads, numbered as
    /// <see cref="AdminCategory"/>.
    /// </summary>
    public enum ViewerPrivilegeCategories : long
    {
        Administration = AdminCategory.Administration
    }
}
