/*
 * Declares a drug product bound to a settable INodeGroup. Open takes a node group and returns an
 * IM32PDrugProduct, Excipients is read-only, and CreateExcipients accepts either an excipient
 * array or an IProduct.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    public interface IM32PDrugProduct
    {
        INodeGroup NodeGroup { get; set; }
        string TypeICH { get; set; }
        IM32PDrugProduct Open(INodeGroup nodeGroup);
        IExcipient[] Excipients { get; }
        void CreateExcipients(IExcipient[] excipients);
        void CreateExcipients(IProduct product);
    }
}
