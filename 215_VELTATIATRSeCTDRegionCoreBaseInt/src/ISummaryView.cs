using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface ISummaryView : VELTATIA.TRS.eCTD.Core.Interface.ISummaryView
    {
        string NewSequenceNumber { get; set; }
    }
}
