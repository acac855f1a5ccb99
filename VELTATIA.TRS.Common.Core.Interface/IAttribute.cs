/*
 * Single operation that copies this attribute onto a given ILink.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IAttribute
    {
        void CopyTo(ILink link);
    }
}
