using System;
using System.Collections;
using System.Collections.Generic;


namespace VELTATIA.TRS.Common.Data.Logic
{
	/// <summary>
	/// This collection is a collection of HierarchalHashtables. The parent is the HierarchalHashtable is the 
	/// owner of the collection and all HierarchalHashtables that are passed to Add or similar metchod are modified as to 
	/// their parent is the same as hte hashtable that owns the collection. This class will not work with Hashtables
	/// </summary>
	[Serializable()]
	public class HierarchalHashtableCollection : CollectionBase
	{
		#region "Member Variables"

		private HierarchalHashtable _owner = null;

		#endregion

		#region "Constructors"

		public HierarchalHashtableCollection():base()
		{}

		public HierarchalHashtableCollection(HierarchalHashtable owner):this()
		{
			_owner = owner;
		}
		#endregion

		#region "Properties"

		public HierarchalHashtable this[int index] 
		{
			get { return (HierarchalHashtable) List[index]; }
			set
			{
				HierarchalHashtable old = (HierarchalHashtable) List[index];
				if (old != null) old.Parent = null;
				value.Parent = _owner;
				List[index] = value;
			}
		}

		#endregion

		#region "Methods"

		/// <summary>
		/// Sets the item's parent to the owner before adding; with the parameterless constructor
		/// the owner is null. A null value throws.
		/// </summary>
		public int Add(HierarchalHashtable value)
		{
			//setup the parent
			value.Parent = _owner;

			//adjust the count and return the index
			return List.Add (value);
		}

		/// <summary>
		/// Re-parents each item to this owner; the items stay in the source collection as well.
		/// </summary>
		public void AddRange(HierarchalHashtableCollection value)
		{
			//modify the parent setting and add 
			//the range over
			foreach(HierarchalHashtable hashtable in value) 
			{
				//setup the parent
				hashtable.Parent = _owner;
				// Uses List.Add directly, not Add, and still sets the parent by hand.
				List.Add(hashtable);
			}
		}

		/// <summary>
		/// This returns the index of the value passed (object identity)
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public int IndexOf(HierarchalHashtable value)
		{
			return List.IndexOf(value);
		}

		/// <summary>
		/// This returns the first object in the collection
		/// This can be a null object if the collection is empty
		/// </summary>
		/// <returns></returns>
		public HierarchalHashtable GetFirst()
		{
			if (this.Count > 0) return this[0];
			else return null;
		}

		/// <summary>
		/// This returns the last object in th collection
		/// This can be a null object if the collection is empty
		/// </summary>
		/// <returns></returns>
		public HierarchalHashtable GetLast()
		{
			if (this.Count > 0) return this[Count - 1];
			else return null;
		}

		/// <summary>
		/// This will insert the object at the index passed
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public void Insert(int index, HierarchalHashtable value)
		{
			//setup the parent
			value.Parent = _owner;

			//call the base implementation
			List.Insert (index, value);
		}

		/// <summary>
		/// The parent is cleared even if the value was not in the collection.
		/// </summary>
		public void Remove(HierarchalHashtable value)
		{
			List.Remove (value);

			//remove the parent object
			value.Parent = null;
		}

		public bool Contains(HierarchalHashtable value)
		{
			return List.Contains (value);
		}
	
		#endregion
	}
}
