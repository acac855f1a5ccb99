using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// IchDTD client base class
    /// </summary>
    public abstract class ClientIchDtd : ClientIch, VELTATIA.TRS.eCTD.ICH.Base.Interface.IClientIchDtd
    {
        /// <summary>
        /// Gets ICH DTD version
        /// </summary>
        public abstract string IchDtdVersion { get; }

        /// <summary>
        /// The ICH DTD Framework Common Logic
        /// </summary>
        public FrameworkCommon ICHFrameworkCommonLogic { get; set; }
    }
}
