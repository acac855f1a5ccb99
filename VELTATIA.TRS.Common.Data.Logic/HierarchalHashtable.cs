using System;
using System.Runtime.Serialization;
using System.Collections;

namespace VELTATIA.TRS.Common.Data.Logic
{
	/// <summary>
	/// This is a Hashtable that adds two properties
	///  - Parent - will hold the parent if the hashtable is part of a collection
	///  - Children - will create a collectoin that will hold all chils of 
	/// </summary>
	[Serializable]
	public class HierarchalHashtable : Hashtable,ISerializable, ICloneable
	{
		#region "Member Variables"

		public HierarchalHashtable _parent = null;
		private HierarchalHashtableCollection _children = null;

		#endregion

		#region "Constructors"

		public HierarchalHashtable():base()
		{}

		/// <summary>
		/// Restores the parent and children along with the entries; they are written under the keys
		/// "parent" and "children" in GetObjectData.
		/// </summary>
		public HierarchalHashtable(SerializationInfo info, StreamingContext context) : base(info,context)
		{
			_parent = info.GetValue("parent",typeof(HierarchalHashtable)) as HierarchalHashtable;
			_children = info.GetValue("children",typeof(HierarchalHashtableCollection)) as HierarchalHashtableCollection;
		}

		public HierarchalHashtable(HierarchalHashtable parent):this()
		{
			_parent = parent;
		}

		public HierarchalHashtable(Hashtable data):base(data)
		{}

		public HierarchalHashtable(HierarchalHashtable parent, Hashtable data):base(data)
		{
			_parent = parent;
		}


		#endregion

		#region "Member Variables"

		/// <summary>
		/// The parent of the current object
		/// </summary>
		public HierarchalHashtable Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		/// <summary>
		/// All the children of the current object
		/// </summary>
		public HierarchalHashtableCollection Children
		{
			// Created on first read with this table as owner, so tables added to it get this table
			// as parent.
			get 
			{
				if (_children == null)
				{
					_children = new HierarchalHashtableCollection(this);
				}

				return _children; 
			}
			set
			{
				_children = value;
			}
		}

		#endregion

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
			// Parent and children are serialized with the table, so serializing one node writes
			// the linked tree with it.
			info.AddValue("parent",_parent,typeof(HierarchalHashtable));
			info.AddValue("children",_children,typeof(HierarchalHashtableCollection));
		}
	}
}
