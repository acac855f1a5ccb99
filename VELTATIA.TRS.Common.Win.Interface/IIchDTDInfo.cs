/*
 * Read-only version, full name and outdated flag for an Ich DTD.
 */
namespace VELTATIA.TRS.Common.Win.Interface
{
    public interface IIchDTDInfo
    {
        string IchDTDVersion { get; }

        string FullName { get; }

        bool IsOutDateDtd { get; }
    }
}
