/*
 * Wraps a single path string in an object that has no logic of its own.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models
{
   public class AccessVolume
    {
        public string Path { get; set; }
    }
}
