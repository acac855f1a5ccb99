using System;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    /// <summary>
    /// Stages an application loader goes through; combined as bits.
    /// </summary>
    [Flags]
    public enum OpenFlag
    {
        Read = 0,
        Root = 1,
        NodeGroup = 2,
        Leafs = 4,
        LeafDetail = 8,
        FolderList = 16,
        RetrieveLifeCycleState = 32,
        RetrieveMetaDataState = 64
    }
}
