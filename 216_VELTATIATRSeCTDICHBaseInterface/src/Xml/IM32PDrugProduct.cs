using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net.Repository.Hierarchy;

namespace VELTATIA.TRS.eCTD.ICH.Base.Interface.Xml
{
    public interface IM32PDrugProduct
    {
        IExcipient[] Excipients { get; }
        bool IsValid { get; }
    }
}
