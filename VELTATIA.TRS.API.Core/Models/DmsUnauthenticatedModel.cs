/*
 * A DMS fault that also names the volume, the driver and a location.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class DmsUnauthenticatedModel : DmsFaultModel
    {
        public string Volume { get; set; }

        public string Driver { get; set; }

        public string Location { get; set; }
    }
}
