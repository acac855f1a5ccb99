/*
 * Collection of versions whose Select, when a name is missing, appends a new Version with that
 * name.
 */
namespace VELTATIA.TRS.DMS.Cache.Logic.ObjectCollections
{
    using VELTATIA.TRS.DMS.Cache.Logic.Objects;

    public class VersionCollection : BaseCollection<Version>
    {
        protected override Version CreateNewInstance(string name)
        {
            return new Version(name);
        }
    }

}
