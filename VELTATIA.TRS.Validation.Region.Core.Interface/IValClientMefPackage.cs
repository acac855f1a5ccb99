using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using VELTATIA.TRS.Common.Package.Interface;

namespace VELTATIA.TRS.Validation.Region.Core.Interface
{
    /// <summary>
    /// A regional validation package found through MEF.
    /// </summary>
    public interface IValClientMefPackage : IClientMefPackage
    {
        IValClientRegionDtd EctdRegionDtd { get; set; }
        IProfile Profile { get; set; }
    }
}
