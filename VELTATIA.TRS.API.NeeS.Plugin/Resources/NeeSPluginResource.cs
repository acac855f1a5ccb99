/*
 * Empty resource class with only a parameterless constructor; it holds no data.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Resources
{
    public class NeeSPluginResource
    {
        public NeeSPluginResource()
        {
        }
    }
}
