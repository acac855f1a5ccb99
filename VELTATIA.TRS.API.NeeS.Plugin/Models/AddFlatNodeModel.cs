/*
 * Request data for adding several files at once relative to a selected node; unlike
 * AddDocumentModel it carries a list and no node title.
 */
using System.Collections.Generic;
using System.IO;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class AddFlatNodeModel
    {
        public string SecurityKey { get; set; }

        public long PubId { get; set; }

        public long SelectedNodeId { get; set; }

        public bool IsSibling { get; set; }

        public List<FileInforModel> FileInfor { get; set; }
    }
}
