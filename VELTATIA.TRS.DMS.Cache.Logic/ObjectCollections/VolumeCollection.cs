/*
 * Collection of volumes whose Select, when a name is missing, appends a new Volume with that name.
 */
namespace VELTATIA.TRS.DMS.Cache.Logic.ObjectCollections
{
    using VELTATIA.TRS.DMS.Cache.Logic.Objects;

    public class VolumeCollection : BaseCollection<Volume>
    {
        protected override Volume CreateNewInstance(string name)
        {
            return new Volume(name);
        }
    }
}
