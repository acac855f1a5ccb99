/*
 * Cover node contract: whether it counts as a page, and creating one for a volume.
 */
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ICoverNode : IPubNode
    {
        bool CountAsPage { get; }

        ICoverNode CreateCoverNode(IVolume volume);
    }
}
