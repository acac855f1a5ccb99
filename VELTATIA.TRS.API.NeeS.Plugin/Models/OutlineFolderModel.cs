/*
 * Plain holder for publication, selected node and folder details; IsSibling is false unless set.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class OutlineFolderModel
    {
        public string SecurityKey { get; set; }
        public long PubId { get; set; }
        public long SelectedNodeId { get; set; }
        public bool IsSibling { get; set; } = false;
        public FolderInforModel FolderInfor { get; set; }
    }
}
