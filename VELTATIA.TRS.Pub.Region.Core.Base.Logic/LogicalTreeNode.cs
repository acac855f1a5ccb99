namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
	#region

	using System;
	using System.Collections;

	using VELTATIA.TRS.Common.Utility.Helper;
	using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

	#endregion

	/// <summary>
	/// Class representing basic non-Windows functionality,
	/// no colours or pens or brushes here, just values.
	/// </summary>
	public class LogicalTreeNode : ILogicalTreeNode, ICloneable
	{
		#region Fields

		/// <summary>
		/// Every constructor creates an empty child collection owned by this node, so Children
		/// starts non-null.
		/// </summary>
		private object _value;
		private string _name;
		private object _tag;
		private CollectionBase _children;
		private CollectionBase _parentCollection;
		#endregion

		#region Constructors

		public LogicalTreeNode()
		{
			this._children = new LogicalTreeNodeCollection(this);
		}

		public LogicalTreeNode(string name)
		{
			this._children = new LogicalTreeNodeCollection(this);
			this._name = name;
		}

		public LogicalTreeNode(string name, object val)
		{
			this._children = new LogicalTreeNodeCollection(this);
			this._name = name;
			this._value = val;
		}

		public LogicalTreeNode(string name, object val, object tag)
		{
			this._children = new LogicalTreeNodeCollection(this);
			this._name = name;
			this._value = val;
			this._tag = tag;
		}

		#endregion

		#region NTreeNode members

		public object Tag
		{
			set => this._tag = value;
			get => this._tag;
		}

		/// <summary>
		/// Retrieve the level of this node in the tree.
		/// </summary>
		public int Level
		{
			get
			{
				// A root is level 0, its child is 1, and a grandchild is 2; the depth is found by
				// walking up through parents.
				if (this.Parent == null) return 0;
				return Parent.Level + 1;
			}
		}

		/// <summary>
		/// Retrieve a reference to the node previous to this one.
		/// </summary>
		public ILogicalTreeNode PreviousNode
		{
			get
			{
				// This returns the previous sibling itself, without descending to its last
				// descendant; the first child gets its parent.
				if (this.PreviousSibling != null) return PreviousSibling;
				return this.Parent;
			}
		}

		/// <summary>
		/// Retrieve a reference to the node next to this one.
		/// </summary>
		public ILogicalTreeNode NextNode
		{
			get
			{
				// Pre-order step: first the first child, else the next sibling, else the next
				// sibling of the nearest ancestor that has one. For root R with children A(B) and
				// C: R→A→B→C, and C gives null.
				LogicalTreeNodeCollection col = this.Children as LogicalTreeNodeCollection;
				if (col != null && col.Count != 0)
				{
					return col[0] as LogicalTreeNode;
				}

				ILogicalTreeNode node = this;
				while (true)
				{
					if (node.NextSibling != null) return node.NextSibling;
					if (node.Parent == null) return null;
					node = node.Parent;
				}
			}
		}

		/// <summary>
		/// Retrieve a reference to the previous sibling node in the tree.
		/// </summary>
		public ILogicalTreeNode PreviousSibling
		{
			get
			{
				LogicalTreeNodeCollection col = this.Siblings as LogicalTreeNodeCollection;

				return col == null ? null : col.GetPrevious(this);
			}
		}

		/// <summary>
		/// Retrieve a reference to the next sibling node in the tree.
		/// </summary>
		public ILogicalTreeNode NextSibling
		{
			get
			{
				LogicalTreeNodeCollection col = this.Siblings as LogicalTreeNodeCollection;

				return col == null ? null : col.GetNext(this);
			}
		}

		/// <summary>
		/// Retrieve a list of this node's siblings.
		/// </summary>
		public CollectionBase Siblings => this.BelongsTo;

		/// <summary>
		/// Retrieve a list of this node's children.
		/// </summary>
		public CollectionBase Children
		{
			set
			{
				LogicalTreeNodeCollection col = value as LogicalTreeNodeCollection;
				// The collection is handed this node before it is stored, because each child's
				// Parent is read from its collection's BelongsTo. Any value that is not a
				// LogicalTreeNodeCollection sets Children to null.
				col?.SetBelongsToNode(this);

				_children = value as LogicalTreeNodeCollection;
			}
			get => this._children;
		}

		/// <summary>
		/// Retrieve a list of this node's siblings.
		/// </summary>
		public CollectionBase BelongsTo => _parentCollection;

		/// <summary>
		/// Retrieve the parent of this node.
		/// </summary>
		public ILogicalTreeNode Parent
		{
			get
			{
				LogicalTreeNodeCollection col = this._parentCollection as LogicalTreeNodeCollection;
				if (col == null)
					return null;
				// The parent is the owner of the collection holding this node; it is null when the
				// node is not in a LogicalTreeNodeCollection.
				return col.BelongsTo;
			}
		}

		/// <summary>
		/// Return true if the argument node is a descendant of this node.
		/// </summary>
		public bool HasChild(ILogicalTreeNode testNode)
		{
			// A depth-first search of the whole subtree using reference equality; a node is not
			// its own child.
			if (Children == null || Children.Count == 0) return false;
			bool hasChild = false;
			foreach (LogicalTreeNode node in Children)
			{
				if (node == testNode) return true;
				hasChild = node.HasChild(testNode);
				if (hasChild) return true;
			}
			return false;
		}

		/// <summary>
		/// Return true if the argument node is an ancestor of this node.
		/// </summary>
		public bool HasParent(ILogicalTreeNode testNode)
		{
			// do tree traversal
			if (this.Parent == null) return false;
			// Walks up to the root; a node is not its own parent.
			if (this.Parent == testNode) return true;
			return this.Parent.HasParent(testNode);
		}

		#endregion

		#region ILogicalTreeNode members

		/// <summary>
		/// Retrieve or set the value of this node.
		/// </summary>
		public object Value
		{
			set => this._value = value;
			get => this._value;
		}

		/// <summary>
		/// Retrieve or set the name of this node.
		/// </summary>
		public string Name
		{
			set => this._name = value;
			get => this._name;
		}
		#endregion

		public override string ToString()
		{
			if (!StringHelper.IsNullOrEmpty(Name, false))
			{
				return this._name;
			}
			else
			{
				return this._value?.ToString() ?? string.Empty;
			}
		}

		public void SetParentCollection(CollectionBase parentCollection)
		{
			// Any collection that is not a LogicalTreeNodeCollection is stored as null, which
			// makes Parent and the siblings null.
			_parentCollection = parentCollection as LogicalTreeNodeCollection;
		}

		#region ICloneable Members

		public object Clone()
		{
			// Children are copied recursively, but name, value and tag are the same references as
			// in the original. The copy belongs to no collection, so it has no parent.
			ILogicalTreeNode newNode = new LogicalTreeNode(_name, _value, _tag);
			LogicalTreeNodeCollection c = this.Children as LogicalTreeNodeCollection;
			if (c != null)
				newNode.Children = (c.Clone() as LogicalTreeNodeCollection);
			return newNode;
		}

		public ILogicalTreeNode CloneToCollection(CollectionBase col)
		{
			ILogicalTreeNode newNode = Clone() as LogicalTreeNode;
			LogicalTreeNodeCollection treeNodeCol = col as LogicalTreeNodeCollection;
			// The copy is added only to a LogicalTreeNodeCollection; for any other collection it
			// is returned unattached.
			if (treeNodeCol != null)
				treeNodeCol.Add(newNode);
			return newNode;
		}

		#endregion
	}
}
