/*
 * Holds two leaf objects as one value. The constructor only stores both references, and the fields
 * stay public and writable.
 */
using VELTATIA.TRS.Common.Core.Interface;
namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class LeafObjectPair
    {
        public ILeafObject Leaf1;
        public ILeafObject Leaf2;

        public LeafObjectPair(ILeafObject leaf1, ILeafObject leaf2)
        {
            Leaf1 = leaf1;
            Leaf2 = leaf2;
        }

    }

}
