/*
 * An empty class with only a parameterless constructor and no other members.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Resources
{
    public class ViewerPluginResource
    {
        public ViewerPluginResource()
        {
        }
    }
}
