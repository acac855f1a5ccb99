namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
	#region

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Activator = System.Activator;

	using VELTATIA.TRS.Common.Utility.Helper;
	using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

	#endregion

	/// <summary>
	/// Class representing a collection of logical items (non-UI).
	/// </summary>
	public class LogicalItemCollection : CollectionBase, ICloneable
	{
		#region Constructors

		public LogicalItemCollection()
		{
		}

		/// <summary>
		/// Every element must be a LogicalItem instance; the foreach cast throws
		/// InvalidCastException for any other ILogicalItem.
		/// </summary>
		public LogicalItemCollection(params ILogicalItem[] items)
		{
			foreach (LogicalItem i in items)
				this.Add(i);
		}

		#endregion

		#region Operators

		/// <summary>
		/// The list indexer. Returns an ILogicalItem from its zero-based
		/// index.
		/// </summary>
		public ILogicalItem this[int index]
		{
			// The cast requires the stored object to be a LogicalItem, so the list must only hold
			// LogicalItem instances.
			get => (LogicalItem) this.List[index];
			set
			{
				// The item is pointed at this collection before it is stored, so its parent
				// reference is already set when it enters the list.
				value.SetParentCollection(this);
				this.List[index] = value;
			}
		}

		#endregion

		#region CollectionBase methods

		/// <summary>
		/// Clear() calls this before emptying the inner list, so every item can still be enumerated
		/// and detached here.
		/// </summary>
		protected override void OnClear()
		{
			foreach (LogicalItem item in this)
				item.SetParentCollection(null);
		}

		public int Add(ILogicalItem value)
		{
			value.SetParentCollection(this);
			return this.List.Add(value);
		}

		public int IndexOf(ILogicalItem value)
		{
			return this.List.IndexOf(value);
		}

		/// <summary>
		/// Gets the first ILogicalItem in the collection, or null if there are none.
		/// </summary>
		/// <returns></returns>
		public ILogicalItem GetFirst()
		{
			if (this.Count > 0)
				return this[0];
			else
				return null;
		}

		/// <summary>
		/// Gets the last ILogicalItem in the collection, or null if there are none.
		/// </summary>
		/// <returns></returns>
		public ILogicalItem GetLast()
		{
			if (this.Count > 0)
				return this[this.Count - 1];
			else
				return null;
		}

		/// <summary>
		/// Gets the previous ILogicalItem before the stated one in the collection, or null if there is not one.
		/// </summary>
		/// <returns></returns>
		public ILogicalItem GetPrevious(ILogicalItem node)
		{
			// IndexOf gives -1 for an absent node and 0 for the first one, and both fail this
			// test, so either case returns null.
			if (this.IndexOf(node) > 0)
				return this[this.IndexOf(node) - 1];
			else
				return null;
		}

		/// <summary>
		/// Gets the next ILogicalItem after the stated one in the collection, or null if there is not one.
		/// </summary>
		/// <returns></returns>
		public ILogicalItem GetNext(ILogicalItem node)
		{
			// The last item has no successor, so it returns null.
			if (this.IndexOf(node) >= 0 && this.IndexOf(node) < this.Count - 1)
				return this[this.IndexOf(node) + 1];
			else
				return null;
		}

		/// <summary>
		/// Gets all the CollectionBase elements that match a given name.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="ignoreCase"></param>
		/// <returns></returns>
		public CollectionBase GetWithName(string name, bool ignoreCase)
		{
			LogicalItemCollection result = new LogicalItemCollection();
			foreach (LogicalItem item in this)
			{
				// A culture-sensitive comparison; two null names count as equal.
				if (string.Compare(name, item.Name, ignoreCase) == 0)
				{
					result.InnerList.Add(item);
				}
			}
			return result;
		}

		public void Insert(int index, ILogicalItem value)
		{
			value.SetParentCollection(this);
			this.List.Insert(index, value);
		}

		public void Reverse()
		{
			// The snapshot must be taken before the inner list is cleared. Clearing InnerList
			// skips OnClear, and Add sets the parent again, so every item keeps this collection as
			// its parent. [A,B,C] becomes [C,B,A].
			var clone = this.ToArray();
			this.InnerList.Clear();
			for (int i = clone.Length - 1; i >= 0; i--)
			{
				this.Add(clone[i]);
			}
		}

		public ILogicalItem[] ToArray()
		{
			// The array's runtime type is LogicalItem[], so storing any other ILogicalItem in the
			// result throws ArrayTypeMismatchException.
			ILogicalItem[] result = new LogicalItem[this.Count];
			for (int i = 0; i < this.Count; i++)
				result[i] = this[i];
			return result;
		}

		public void Remove(ILogicalItem value)
		{
			// The item is detached before removal.
			value.SetParentCollection(null);
			this.List.Remove(value);
		}

		public bool Contains(ILogicalItem value)
		{
			return this.List.Contains(value);
		}

		/// <summary>
		/// Sort the collection.
		/// </summary>
		public void Sort()
		{
			// Items are ordered by an ordinal comparison of their ToString text, not by value.
			IComparer comparer = new LogicalItemComparer();
			InnerList.Sort(comparer);
		}

		/// <summary>
		/// Sort the collection by a messy method using reflection.
		/// </summary>
		/// <param name="property"></param>
		public void Sort(string property)
		{
			// property names a public property of LogicalItem; see LogicalItemReflectiveComparer
			// for how values are ordered.
			LogicalItemReflectiveComparer comparer = new LogicalItemReflectiveComparer(property, null, this);
			InnerList.Sort(comparer);
		}

		/// <summary>
		/// Sort the collection by a different messy method using reflection.
		/// </summary>
		/// <param name="property"></param>
		/// <param name="propertiesProperty"></param>
		public void Sort(string property, string propertiesProperty)
		{
			LogicalItemReflectiveComparer comparer = new LogicalItemReflectiveComparer(property, propertiesProperty, this);
			InnerList.Sort(comparer);
		}

		/// <summary>
		/// Get an array of the names of all the elements.
		/// </summary>
		/// <returns></returns>
		public string[] GetNamesArray()
		{
			// An empty collection returns a new empty array without building a list.
			if (this.Count == 0)
				return new string[0];
			ArrayList names = new ArrayList();
			foreach (LogicalItem node in this)
			{
				names.Add(node.Name);
			}
			return names.ToArray(typeof(string)) as string[];
		}

		/// <summary>
		/// Get an array of the values of all the elements.
		/// </summary>
		/// <returns></returns>
		public object[] GetValuesArray(Type type)
		{
			if (this.Count == 0)
				return new object[0];
			ArrayList values = new ArrayList();
			foreach (LogicalItem node in this)
			{
				values.Add(node.Value);
			}
			// ToArray(type) builds an array of that element type and throws InvalidCastException
			// if a value does not fit it. For a value type such as int, the int[] is not an
			// object[], so the result is null.
			return values.ToArray(type) as object[];
		}

		/// <summary>
		/// Get an array of the tags of all the elements.
		/// </summary>
		/// <returns></returns>
		public object[] GetTagsArray(bool recurse, Type type)
		{
			if (this.Count == 0)
				return new object[0];
			ArrayList tags = new ArrayList();
			foreach (LogicalItem node in this)
			{
				tags.Add(node.Tag);
			}
			return tags.ToArray(type) as object[];
		}

		/// <summary>
		/// Call a function on every element in the collection - turning this
		/// into a map loop.
		/// </summary>
		/// <param name="d"></param>
		/// <param name="parameters"></param>
		public void Map(DlgLogicalItemMap d, Hashtable parameters)
		{
			// The delegate must not add or remove items here; changing the list during this
			// foreach throws InvalidOperationException.
			foreach (LogicalItem item in this)
			{
				d(item, parameters);
			}
		}

		/// <summary>
		/// Filter the elements in the collection, based on the DlgLogicalItemFilter function,
		/// if include is true then remove anything that is false otherwise remove anything that is true
		/// </summary>
		/// <param name="f">The filter function</param>
		/// <param name="include">If true then remove anything that is false, otherwise remove anything that is true</param>
		/// <param name="parameters"></param>
		public void Filter(DlgLogicalItemFilter f, bool include, Hashtable parameters)
		{
			// Removals are collected first and applied afterwards, because removing inside the
			// foreach would throw. An item is kept when f returns the same bool as include; e.g.
			// include=true and f=false removes it.
			ArrayList al = new ArrayList();
			foreach (LogicalItem item in this)
			{
				bool shouldInclude = f(item, include, parameters);
				if (shouldInclude != include)
					al.Add(item);
			}

			foreach (LogicalItem item in al)
			{
				this.Remove(item);
			}
		}

		/// <summary>
		/// Only the first member with this name is used. An unknown name makes mp[0] throw
		/// IndexOutOfRangeException. For a property, GetSetMethod/GetGetMethod return null when
		/// that accessor is missing or not public, and the caller then skips that field.
		/// </summary>
		private System.Reflection.MethodInfo GetMethodFromName(Type type, string methodName, bool getSetter)
		{
			if (StringHelper.IsNullOrEmpty(methodName, false))
			{
				return null;
			}
			System.Reflection.MemberInfo[] mp = type.GetMember(methodName);
			System.Reflection.MemberInfo m = mp[0];

			if (m is System.Reflection.PropertyInfo)
			{
				if (getSetter)
					return (m as System.Reflection.PropertyInfo).GetSetMethod();
				else
					return (m as System.Reflection.PropertyInfo).GetGetMethod();
			}
			else if (m is System.Reflection.MethodInfo)
				return m as System.Reflection.MethodInfo;
			else
				return null;
		}

		/// <summary>
		/// Use reflection to turn this collection into a real collection.
		/// </summary>
		/// <param name="listType"></param>
		/// <param name="listMemberType"></param>
		/// <param name="nameMember"></param>
		/// <param name="valueMember"></param>
		/// <param name="tagMember"></param>
		/// <returns></returns>
		public object CloneToList(Type listType, Type listMemberType, string nameMember, string valueMember, string tagMember)
		{
			// Setters are looked up on the member type. listType must have a parameterless
			// constructor and implement IList, and listMemberType must have a parameterless
			// constructor.
			System.Reflection.MethodInfo miName = GetMethodFromName(listMemberType, nameMember, true);
			System.Reflection.MethodInfo miValue = GetMethodFromName(listMemberType, valueMember, true);
			System.Reflection.MethodInfo miTag = GetMethodFromName(listMemberType, tagMember, true);

			object outerObj = Activator.CreateInstance(listType);
			foreach (LogicalItem node in this)
			{
				object innerObj = Activator.CreateInstance(listMemberType);
				if (miName != null)
					miName.Invoke(innerObj, new object[] {node.Name});
				if (miValue != null)
					miValue.Invoke(innerObj, new object[] {node.Value});
				if (miTag != null)
					miTag.Invoke(innerObj, new object[] {node.Tag});
				(outerObj as IList).Add(innerObj);
			}
			return outerObj;
		}

		/// <summary>
		/// Populate this collection from an existing list.
		/// </summary>
		/// <param name="list"></param>
		/// <param name="nameMember"></param>
		/// <param name="valueMember"></param>
		/// <param name="tagMember"></param>
		public void PopulateFromList(IList list, string nameMember, string valueMember, string tagMember)
		{
			// A null or empty list adds nothing.
			if (list == null || list.Count == 0)
				return;

			// Getters come from the first element's type, so every element must expose the same
			// members.
			Type type = list[0].GetType();

			System.Reflection.MethodInfo miName = GetMethodFromName(type, nameMember, false);
			System.Reflection.MethodInfo miValue = GetMethodFromName(type, valueMember, false);
			System.Reflection.MethodInfo miTag = GetMethodFromName(type, tagMember, false);

			foreach (object obj in list)
			{
				LogicalItem li = new LogicalItem();
				if (miName != null)
				{
					li.Name = miName.Invoke(obj, new object[0])?.ToString();
				}
				else if (nameMember == string.Empty)
				{
					li.Name = obj.ToString();
				}

				if (miValue != null)
				{
					li.Value = miValue.Invoke(obj, new object[0]);
				}
				else if (valueMember == string.Empty)
				{
					li.Value = obj;
				}

				if (miTag != null)
				{
					li.Tag = miTag.Invoke(obj, new object[0]);
				}
				else if (tagMember == string.Empty)
				{
					li.Tag = obj;
				}

				this.Add(li);
			}
		}

		/// <summary>
		/// Build a new collection from an existing list.
		/// </summary>
		/// <param name="list"></param>
		/// <param name="nameMember"></param>
		/// <param name="valueMember"></param>
		/// <param name="tagMember"></param>
		public CollectionBase FromList(IList list, string nameMember, string valueMember, string tagMember)
		{
			// Builds a separate collection; this instance is not read or changed.
			LogicalItemCollection col = new LogicalItemCollection();
			col.PopulateFromList(list, nameMember, valueMember, tagMember);
			return col;
		}

		#endregion

		#region ICloneable Members

		public object Clone()
		{
			LogicalItemCollection newCol = new LogicalItemCollection();
			foreach (LogicalItem item in this)
				item.CloneToCollection(newCol);
			return newCol;
		}

		#endregion
	}
}
