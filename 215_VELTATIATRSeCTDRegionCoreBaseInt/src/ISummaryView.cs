using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Comparers;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface ISummaryView : VELTATIA.TRS.eCTD.Core.Interface.ISummaryView
    {
        string NewSequenceNumber { get; set; }
    }
}
