namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Object types of the extended access entries kept per submission in the ACL bitmap table.
    /// </summary>
    public enum ExtendedPermissionEnum
    {
        // The object types the save writes its rows under: a leaf's and a folder's.
        Private = VELTATIA.TRS.DB.Interface.Tables.ObjectType.LeafNode,
        Managed = VELTATIA.TRS.DB.Interface.Tables.ObjectType.FolderNode
    }
}
