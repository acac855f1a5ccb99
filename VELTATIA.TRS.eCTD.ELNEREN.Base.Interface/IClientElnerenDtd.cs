/*
 * Extends the common ELNEREN client DTD contract with three settable factory delegates, so the
 * code that builds ELNEREN logic, leaf objects for a LeafType, and open handlers can be swapped.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Interface
{
    public interface IClientElnerenDtd : VELTATIA.TRS.Common.ELNEREN.Base.Interface.IClientElnerenDtd
    {
        Func<VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren> ElnerenLogic { get; set; }
        Func<LeafType, ILeafObject> CreateLeafObjectWithParam { get; set; }
        Func<VELTATIA.TRS.Common.ELNEREN.Base.Interface.IOpen> Open { get; set; }
    }
}
