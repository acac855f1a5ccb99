/*
 * Identifies a volume by its driver and volume name.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class DisabledVolumeModel
    {
        public string Driver { get; set; }
        public string Volume { get; set; }
    }
}
