/*
 * Holds one node's identity within an application, its status, link, title and bind version, and
 * whether the node is a leaf.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class CheckNodeChangeModel
    {
        public long ApplicationId { get; set; }
        public long NodeId { get; set; }
        public string Status { get; set; }
        public string XlinkHref { get; set; }
        public string Title { get; set; }
        public string BindVersion { get; set; }
        public bool IsLeaf { get; set; }
    }
}
