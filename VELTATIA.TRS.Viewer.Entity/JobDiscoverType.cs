/*
 * Create, update and delete kinds, each in two forms with separate values, such as Create 0 and
 * Created 3.
 */
namespace VELTATIA.TRS.Viewer.Entity
{
    public enum JobDiscoverType
    {
        Create = 0,
        Update = 1,
        Delete = 2,
        Created = 3,
        Deleted = 4,
        Updated = 5
    }
}
