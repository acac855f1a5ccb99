/*
 * Joins IClientIch and the Windows-layer IClientIchDtd into one interface, adding no members.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;

namespace VELTATIA.TRS.eCTD.ICH.Base.Interface
{
    /// <summary>
    /// The same-named base is fully qualified so it resolves to the Windows-layer interface.
    /// </summary>
    public interface IClientIchDtd : IClientIch, VELTATIA.TRS.Common.Win.Interface.IClientIchDtd
    {
    }
}
