/*
 * Worker request carrying a security key, publication and node ids, file information, and whether
 * the item is added as a child node.
 */
using System.IO;
namespace VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess
{
    public class PubBrowserIxp3WorkerModel : WorkerProcessModel
    {
        public string SecurityKey { get; set; }

        public long PubId { get; set; }

        public long SelectedNodeId { get; set; }

        public FileInforModel FileInfor { get; set; }

        public bool AddAsChild { get; set; }
    }
}
