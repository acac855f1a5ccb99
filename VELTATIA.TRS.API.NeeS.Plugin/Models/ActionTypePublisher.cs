/*
 * Kinds of change: add, modify or delete, numbered 0 to 2.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public enum ActionTypePublisher
    {
        Add,
        Modified,
        Delete
    }
}
