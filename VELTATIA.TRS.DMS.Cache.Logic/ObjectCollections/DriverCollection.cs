/*
 * Collection of drivers whose Select, when a name is missing, appends a new Driver with that name.
 */
namespace VELTATIA.TRS.DMS.Cache.Logic.ObjectCollections
{
    using VELTATIA.TRS.DMS.Cache.Logic.Objects;

    public class DriverCollection : BaseCollection<Driver>
    {
        protected override Driver CreateNewInstance(string name)
        {
            return new Driver(name);
        }
    }
}
