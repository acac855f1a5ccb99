/*
 * Statuses start at 1, so 0 names none; Frozen is another name for Freeze (3).
 */
namespace VELTATIA.TRS.Viewer.Entity
{
    public enum RepositoryStatus
    {
        Active = 1,
        Disable = 2,
        Freeze = 3,
        Disabled = 4,
        Frozen = Freeze
    }
}
