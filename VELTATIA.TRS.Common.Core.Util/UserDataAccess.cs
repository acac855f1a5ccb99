using VELTATIA.TRS.Viewer.Entity.Constant;

namespace VELTATIA.TRS.Common.Core.Util
{
    /// <summary>
    /// Product names user administration entries name.
    /// </summary>
    public static class UserDataAccess
    {
        public const string TrsViewer = ProductName.VIEWER;
    }
}
