/*
 * ELNEREN metadata item reusing the core class; the second constructor passes node group, name,
 * value and order to the base.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    public class MetaData : VELTATIA.TRS.Common.Core.Logic.MetaData
    {
        public MetaData()
            : base()
        {
        }

        public MetaData(INodeGroup nodeGroup, string mdName, string mdValue, long order)
            : base(nodeGroup, mdName, mdValue, order)
        {
        }
    }
}
