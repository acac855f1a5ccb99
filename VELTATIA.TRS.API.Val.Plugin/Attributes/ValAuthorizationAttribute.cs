/*
 * Declares an authorization attribute for this plugin that keeps all behavior of
 * TrsAuthorizationAttribute unchanged.
 */
using VELTATIA.TRS.API.Core.Attributes;

namespace VELTATIA.TRS.API.Val.Plugin.Attributes
{
    public class ValAuthorizationAttribute : TrsAuthorizationAttribute
    {
    }
}
