namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary> Status of a Folder.</summary>
    public enum FolderStatus
    {
        /// <summary> Unlocked.</summary>
        Unlocked,
        /// <summary> Locked.</summary>
        Locked,
        /// <summary> Compiled.</summary>
        Compiled,
        /// <summary> Finalized.</summary>
        Finalized
    }
}
