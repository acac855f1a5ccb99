/*
 * Folder tree root plus a list of strings for folders that cannot be edited.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class RefreshTreeModel
    {
        public FolderExplorerNode TreeFolder { get; set; }
        public List<string> HtNoEditFolders { get; set; } 
    }
}
