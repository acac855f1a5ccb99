/*
 * Names a volume and its driver.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class DmsVolumeModel
    {
        public string Name { get; set; }

        public string Driver { get; set; }
    }
}
