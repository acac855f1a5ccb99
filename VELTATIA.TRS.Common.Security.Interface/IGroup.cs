/*
 * Marker contract: a group is an ISecurityObject with no members of its own.
 */
namespace VELTATIA.TRS.Common.Security.Interface
{
    public interface IGroup : ISecurityObject
    {
    }
}
