/*
 * Declares one read-only string property, IchDtdVersion, for implementers to supply.
 */
namespace VELTATIA.TRS.Common.Win.Interface
{
    public interface IClientIchDtd
    {
        string IchDtdVersion { get; }
    }
}
