/*
 * Admin-plugin subclass of TrsAuthorizationAttribute that adds no members of its own.
 */
using VELTATIA.TRS.API.Core.Attributes;

namespace VELTATIA.TRS.API.Admin.Plugin.Attributes
{
    public class AdminAuthorizationAttribute : TrsAuthorizationAttribute
    {
    }
}
