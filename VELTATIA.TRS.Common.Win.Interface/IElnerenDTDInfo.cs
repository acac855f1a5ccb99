/*
 * Read-only version, full name and outdated flag for an Elneren DTD.
 */
namespace VELTATIA.TRS.Common.Win.Interface
{
    public interface IElnerenDTDInfo
    {
        string ElnerenDTDVersion { get; }

        string FullName { get; }

        bool IsOutDateDtd { get; }
    }
}
