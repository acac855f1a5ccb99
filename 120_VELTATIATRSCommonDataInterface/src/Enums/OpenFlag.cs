using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum OpenFlag
    {
        Read,
        FolderList,
        RetrieveLifeCycleState,
        RetrieveMetaDataState,
        NodeGroup,
        Root,
        Leafs,
        LeafDetail
    }
}
