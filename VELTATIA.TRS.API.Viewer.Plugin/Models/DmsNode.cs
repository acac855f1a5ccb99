/*
 * Describes one node of a tree by id, type, path, driver name, icon and name, with child nodes
 * nested in Children. Name starts as an empty string and Children as an empty array, so neither is
 * null on a new instance.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models
{
    public class DmsNode
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Path { get; set; }
        public string DriverName { get; set; }
        public string Icon { get; set; }
        public bool HasChildren { get; set; }
        public string Name { get; set; } = string.Empty;
        public DmsNode[] Children { get; set; } = new DmsNode[0];
    }
}
