/*
 * Request body that pairs a publication id with the volume models to update.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class UpdateVolumeObjectModel
    {
        public long PublicationId { get; set; }

        public VolumeObjectModel[] VolumeObjectModels { get; set; }
    }
}
