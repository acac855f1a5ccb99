using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.ICH.Base.Interface
{
    public interface ISummaryView : VELTATIA.TRS.eCTD.Core.Interface.ISummaryView
    {

    }
}
