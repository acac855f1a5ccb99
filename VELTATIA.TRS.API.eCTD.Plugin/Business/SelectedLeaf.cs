/*
 * Holds one node selected in the eCTD tree along with its display state, the leaf it wraps and
 * optional tag or replacement leaves. It orders selections so that siblings sort by leaf sort
 * order and other pairs sort by their folder path.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using System.Linq;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class SelectedLeaf : IComparable
    {
        private string _fullPath = string.Empty;
        public string Title { get; set; }
        public EctdTreeNode LeafNode;
        public ILeafObject Ancestor; //Which ancestor must be processed. Either parent, parent-parent, parent-parent-parent...
        private ILeafObject _leaf; //Leaf object in leaf node
        public ILeafObject Tag { get; set; }
        public ILeafObject ReplaceLeaf { get; set; }
        public string Operation { get; set; }
        /// <summary>
        /// Refreshes the cached leaf from LeafNode on every read when a node is set, so a value set
        /// through the setter lasts only while LeafNode is null.
        /// </summary>
        public ILeafObject Leaf
        {
            get
            {
                if (LeafNode is not null)
                    _leaf = LeafNode.LeafObject;
                return _leaf;
            }
            set { _leaf = value; }
        }
        /// <summary>
        /// Walks up from the node, collecting each parent folder's FullTitle until a parent has no
        /// folder object. It then joins them root first with backslashes and appends the node text.
        /// Example: folders m1 then m1.2 above node 'cover' give m1\m1.2\cover. LeafNode must be
        /// set, since its Text is read first.
        /// </summary>
        public string FullPath
        {
            get
            {
                List<string> stringList = new List<string>();
                _fullPath = string.Empty;
                EctdTreeNode LeafNode = this.LeafNode;
                string text = LeafNode.Text;
                for (; LeafNode?.ParentNode?.FolderObject is not null; LeafNode = LeafNode.ParentNode)
                    stringList.Add(LeafNode.ParentNode.FolderObject.FullTitle);
                stringList.Reverse();
                foreach (string str in stringList)
                    _fullPath = _fullPath + str + "\\";
                _fullPath += text;
                return _fullPath;
            }
        }

        public string ForeColor { get; set; }
        public string Tooltip { get; set; }
        public bool IndeterminatedState { get; set; }
        public bool CheckedState { get; set; }
        public bool NoneState { get; set; }
        public SelectedLeaf()
        {
        }

        /// <summary>
        /// Returns 0 for any object that is not a SelectedLeaf. Both LeafNode values must be set.
        /// Leaves under the same parent compare by leaf sort order; other pairs use a
        /// culture-sensitive comparison of their full paths.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is SelectedLeaf))
                return 0;
            SelectedLeaf selectedLeaf = (SelectedLeaf)obj;
            if (LeafNode.ParentNode == selectedLeaf.LeafNode.ParentNode)
                return Leaf.SortOrder < selectedLeaf.Leaf.SortOrder ? -1 : (Leaf.SortOrder > selectedLeaf.Leaf.SortOrder ? 1 : 0);
            return string.Compare(FullPath, selectedLeaf.FullPath);
        }
    }
}
