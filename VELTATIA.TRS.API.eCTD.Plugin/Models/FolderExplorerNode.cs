using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A node of the folder explorer tree: a submission, a folder of the output path or a leaf.
    /// Key is the node's slash-separated path; leaves have no children.
    /// </summary>
    public class FolderExplorerNode
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public string Tag { get; set; }
        public string Href { get; set; }
        public string FileTypeImage { get; set; }
        public string LeafNodeStatus { get; set; }
        public string LeafType { get; set; }
        public bool IsLeaf { get; set; }
        public bool IsEditable { get; set; }
        public bool Visible { get; set; }
        public List<FolderExplorerNode> Children { get; set; } = new List<FolderExplorerNode>();

        /// <summary>
        /// This node or the first node below it, depth first, whose Key equals the given key;
        /// null when none does.
        /// </summary>
        public FolderExplorerNode GetNodeFromKey(string key)
        {
            if (Key == key)
            {
                return this;
            }
            if (Children == null)
            {
                return null;
            }
            foreach (var child in Children)
            {
                var found = child?.GetNodeFromKey(key);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
