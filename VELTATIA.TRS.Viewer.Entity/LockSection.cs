/*
 * Lock state of a section: locked flag, owner flag, tooltip.
 */
namespace VELTATIA.TRS.Viewer.Entity
{
    public class LockSection
    {
        public bool IsLocked { get; set; }
        public bool IsOwner { get; set; }
        public string Tooltip { get; set; }
    }
}
