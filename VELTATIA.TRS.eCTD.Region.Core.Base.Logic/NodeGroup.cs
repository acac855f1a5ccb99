/*
 * Specializes the common region node group for eCTD without adding behavior; both constructors
 * pass their arguments straight to the base constructors.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using System.Data;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public class NodeGroup : Common.Region.Core.Base.Logic.NodeGroup
    {
        #region Constructors

        public NodeGroup()
            : base()
        { }

        public NodeGroup(DataSet ds, bool isVirtual = false)
            : base(ds, isVirtual)
        {
        }
        #endregion
    }

}
