/*
 * A node in a logical tree built from CollectionBase collections. Each node exposes the collection
 * it belongs to, its children, parent, siblings, its neighbours in traversal order and its level.
 * It also carries a name, a tag and a value. Nodes can be cloned plainly through ICloneable or
 * into a given collection.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{

    /// <summary>
    /// Summary description for ILogicalTreeNode.
    /// </summary>
    public interface ILogicalTreeNode : ICloneable
    {
        int Level { get; }

        /// <summary>
        /// Unlike ICloneable.Clone, this takes a target collection and returns a typed node rather
        /// than object.
        /// </summary>
        ILogicalTreeNode CloneToCollection(System.Collections.CollectionBase col);

        /// <summary>
        /// Gets the actual Collection to which this node belongs
        /// </summary>
        System.Collections.CollectionBase BelongsTo { get; }

        System.Collections.CollectionBase Children
        {
            get;
            set;
        }

        bool HasChild(ILogicalTreeNode testNode);

        bool HasParent(ILogicalTreeNode testNode);

        string Name
        {
            get;
            set;
        }

        ILogicalTreeNode NextSibling { get; }

        ILogicalTreeNode Parent { get; }

        ILogicalTreeNode NextNode { get; }

        ILogicalTreeNode PreviousNode { get; }

        ILogicalTreeNode PreviousSibling { get; }

        CollectionBase Siblings { get; }

        object Tag
        {
            get;
            set;
        }

        object Value
        {
            get;
            set;
        }

        void SetParentCollection(System.Collections.CollectionBase parentCollection);

        string ToString();

    }
}
