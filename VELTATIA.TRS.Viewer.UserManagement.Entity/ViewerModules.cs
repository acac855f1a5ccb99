using VELTATIA.TRS.Viewer.Entity.Constant;

namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    /// <summary>
    /// Modules of the Viewer whose privileges are stored under a module key; the admin tool's
    /// privileges are kept under the Viewer product key.
    /// </summary>
    public enum ViewerModules : long
    {
        AdminTool = ProductKey.VIEWER
    }
}
