/*
 * Generic tree node holding a value, a parent link and an ordered child list. Children are created
 * only through AddChild, which sets their Parent. Flatten lists the values in pre-order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class TreeNode<T>
    {
        private readonly T _value;
        private readonly List<TreeNode<T>> _children = new List<TreeNode<T>>();

        public TreeNode(T value)
        {
            _value = value;
        }

        public TreeNode<T> this[int i]
        {
            get { return _children[i]; }
        }

        public TreeNode<T> Parent { get; private set; }
        public T Value
        {
            get { return _value; }
        }

        public List<TreeNode<T>> Children
        {
            get { return _children; }
        }

        public TreeNode<T> AddChild(T value)
        {
            var node = new TreeNode<T>(value) { Parent = this };
            _children.Add(node);
            return node;
        }

        public TreeNode<T>[] AddChildRange(params T[] values)
        {
            return values.Select(AddChild).ToArray();
        }

        /// <summary>
        /// Detaches the node from this list only; the removed node keeps its Parent reference.
        /// </summary>
        public bool RemoveChild(TreeNode<T> node)
        {
            return _children.Remove(node);
        }

        public IEnumerable<T> Flatten()
        {
            // Pre-order: this value first, then each child's subtree. Union removes duplicates by
            // default equality, so root 1 with children 1 and 2 yields 1, 2.
            return new[] { Value }.Union(_children.SelectMany(x => x.Flatten()));
        }

        public string Key { get; set; }

    }
}
