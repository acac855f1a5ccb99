/*
 * Groups a driver name and a volume with three flags: whether the volume can be accessed, whether
 * the path is valid, and whether it is a mapping.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models
{
    public class DmsDriverValidation
    {
        public string Driver { get; set; }
        public string Volume { get; set; }
        public bool VolumeCanAccess { get; set; }
        public bool IsValidPath { get; set; }
        public bool IsMapping { get; set; }
    }
}
