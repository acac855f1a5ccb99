using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Instance;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Interface
{
    public interface IOpen : VELTATIA.TRS.eCTD.Core.Interface.IOpen
    {

    }
}
