/*
 * Lists handler registration names; ViewerPluginPackage fills it from the copy-file handlers it
 * discovers.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models
{
    public class ExtHandlerInfo
    {
        public string[] Handlers { get; set; }
    }
}
