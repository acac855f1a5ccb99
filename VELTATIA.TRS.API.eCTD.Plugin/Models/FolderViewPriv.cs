namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// What the user may change on a folder in the folder view.
    /// </summary>
    public class FolderViewPriv
    {
        public bool EnableNodeStatus { get; set; }
        public bool EnableNodeFinalize { get; set; }
        public bool HasModifiedPrivileges { get; set; }
        public bool EnableTitleRename { get; set; }
    }
}
