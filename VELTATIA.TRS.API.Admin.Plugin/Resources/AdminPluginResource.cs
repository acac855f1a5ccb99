/*
 * Declares an empty class whose only member is a public parameterless constructor.
 */
namespace VELTATIA.TRS.API.Admin.Plugin.Resources
{
    public class AdminPluginResource
    {
        public AdminPluginResource()
        {
        }
    }
}
