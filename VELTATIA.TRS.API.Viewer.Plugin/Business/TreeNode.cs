/*
 * Holds one node of a named tree: a leaf flag, child nodes, and file and link details kept as
 * plain strings.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
   public class TreeNode
    {

        public string name { get; set; }

        public bool isLeaf { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new node can take children without a null check; isLeaf is
        /// set on its own and not derived from this list.
        /// </summary>
        public List<TreeNode> children { get; set; } = new List<TreeNode>();

        public string fullTitle { get; set; }

        public string ElementName { get; set; }

        public string FileTitle { get; set; }

        public string FileName { get; set; }

        public string Sequence { get; set; }

        public string LifeCycleOperator { get; set; }

        public string XlinkHref { get; set; }

        public string LeafId { get; set; }
    }
}
