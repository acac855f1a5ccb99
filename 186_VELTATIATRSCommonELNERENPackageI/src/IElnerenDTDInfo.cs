using VELTATIA.TRS.Common.ELNEREN.Package.Logic;
using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Package.Interface
{
    public interface IElnerenDTDInfo
    {
        string FullName { get; }
        string ElnerenDTDVersion { get; }
        bool IsOutDateDtd { get; }
    }
}
