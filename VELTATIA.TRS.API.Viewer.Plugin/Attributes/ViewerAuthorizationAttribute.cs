/*
 * Viewer-specific name for TrsAuthorizationAttribute that adds no behaviour and only calls the
 * parameterless base constructor.
 */
using VELTATIA.TRS.API.Core.Attributes;

namespace VELTATIA.TRS.API.Viewer.Plugin.Attributes
{
    public class ViewerAuthorizationAttribute : TrsAuthorizationAttribute
    {
        public ViewerAuthorizationAttribute() : base()
        { 
        }
    }
}
