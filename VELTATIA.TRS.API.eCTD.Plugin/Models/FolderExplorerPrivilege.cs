namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// What the user may do in the folder explorer of an application.
    /// </summary>
    public class FolderExplorerPrivilege
    {
        public bool HasReadPriv { get; set; }
        public bool HasWritePriv { get; set; }
        public bool HasDeletePriv { get; set; }
    }
}
