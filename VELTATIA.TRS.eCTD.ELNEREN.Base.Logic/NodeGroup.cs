/*
 * ELNEREN node group reusing the common node group unchanged.
 */
namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    public class NodeGroup : VELTATIA.TRS.Common.ELNEREN.Base.Logic.NodeGroup
    {
        public NodeGroup()
            : base()
        {
        }
    }
}
