/*
 * M3.2.P drug product exposing its excipients and a validity flag.
 */
using VELTATIA.TRS.Common.ICH.Base.Interface;

namespace VELTATIA.TRS.eCTD.ICH.Base.Interface.Xml
{
    public interface IM32PDrugProduct
    {
        IExcipient[] Excipients { get; }
        bool IsValid { get; }
    }
}
