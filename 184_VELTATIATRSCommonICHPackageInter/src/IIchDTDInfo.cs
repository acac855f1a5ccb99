using VELTATIA.TRS.Common.ICH.Package.Logic;
using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.Common.ICH.Package.Interface
{
    public interface IIchDTDInfo
    {
        string FullName { get; }
        string IchDTDVersion { get; }
        bool IsOutDateDtd { get; }
    }
}
