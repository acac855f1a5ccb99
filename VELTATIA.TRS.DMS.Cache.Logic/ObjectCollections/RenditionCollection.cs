/*
 * Collection of renditions whose Select, when a name is missing, appends a new Rendition with that
 * name.
 */
namespace VELTATIA.TRS.DMS.Cache.Logic.ObjectCollections
{
    using VELTATIA.TRS.DMS.Cache.Logic.Objects;

    public class RenditionCollection : BaseCollection<Rendition>
    {
        protected override Rendition CreateNewInstance(string name)
        {
            return new Rendition(name);
        }
    }
}
