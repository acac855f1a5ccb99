using System;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Interface
{
    public interface IClientElnerenDtd : VELTATIA.TRS.Common.ELNEREN.Base.Interface.IClientElnerenDtd
    {
        Func<VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren> ElnerenLogic { get; set; }
    }
}
