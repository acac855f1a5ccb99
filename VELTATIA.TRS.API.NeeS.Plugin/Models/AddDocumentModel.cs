/*
 * Request data for adding one document node relative to a selected node in a publication, with its
 * DMS file described by FileInfor.
 */
using System.IO;
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class AddDocumentModel
    {
        public string SecurityKey { get; set; }

        public long PubId { get; set; }

        public long SelectedNodeId { get; set; }

        public bool IsSibling { get; set; }

        public string NodeTitle { get; set; }

        public FileInforModel FileInfor { get; set; }  
    }
}
