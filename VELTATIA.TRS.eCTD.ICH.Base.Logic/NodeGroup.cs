/*
 * Node group for this layer that only forwards its constructors to the core node group, with the
 * virtual flag defaulting to false.
 */
using VELTATIA.TRS.Common.ICH.Base.Interface;
using System.Data;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class NodeGroup : VELTATIA.TRS.Common.Core.Logic.NodeGroup
    {
        public NodeGroup() { }

        public NodeGroup(System.Data.DataSet ds, bool isVirtual = false) : base(ds, isVirtual) { }

        protected NodeGroup(bool isVirtual = false) : base(isVirtual) { }

    }
}
