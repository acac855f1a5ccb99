/*
 * An empty class with only a parameterless constructor and no other members.
 */
namespace VELTATIA.TRS.API.VLM.Plugin.Resources
{
    public class VmlPluginResource
    {
        public VmlPluginResource()
        {
        }
    }
}
