/*
 * Values start at 1, so the default 0 matches no member.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets
{
    public enum MyReviewPrivilegesResponse
    {
        NotAccessPrivileges = 1,
        NotSupportRegion = 2,
        CanAccess = 3,
    }
}
