using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    public interface IClientIchDtd : IClientIch
    {
        string IchDtdVersion { get; }
    }
}
