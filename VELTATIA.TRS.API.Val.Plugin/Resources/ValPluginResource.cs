/*
 * An empty class with no members beyond a public constructor that does nothing.
 */
namespace VELTATIA.TRS.API.Val.Plugin.Resources
{
    public class ValPluginResource
    {
        public ValPluginResource()
        {
        }
    }
}
