using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Interface
{
    public interface IClientElnerenDtd : VELTATIA.TRS.Common.ELNEREN.Base.Interface.IClientElnerenDtd
    {

    }
}
