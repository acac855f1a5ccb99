using System;
using System.Collections.Generic;
using System.Collections;

using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// Collection of items of type TabTemplateItem
	/// </summary>
	public class TabTemplateCollection: System.Collections.CollectionBase
	{
		#region Public Properties

		/// <summary>
		/// The getter casts, so an item of another type stored through the IList interface throws
		/// InvalidCastException.
		/// </summary>
		public ITabTemplate this[int index]
		{
			get { return (ITabTemplate)List[index]; }
			set { List[index] = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// add new item
		/// </summary>
		/// <param name="value">TabTemplateItem object</param>
		/// <returns>The position of the new item</returns>
		public int Add(ITabTemplate value)
		{
			return List.Add(value);
		}

		/// <summary>
		/// Index of a object
		/// </summary>
		/// <param name="value">TabTemplateItem object</param>
		/// <returns>The index of the specified value if found, else -1</returns>
		public int IndexOf(ITabTemplate value)
		{
			return List.IndexOf(value);
		}

		/// <summary>
		/// Insert new item
		/// </summary>
		/// <param name="index">position</param>
		/// <param name="value">TabTemplateItem</param>
		public void Insert(int index, ITabTemplate value)
		{
			List.Insert(index, value);
		}

		/// <summary>
		/// Remove the object from the collection
		/// </summary>
		/// <param name="value">TabTemplateItem</param>
		public void Remove(ITabTemplate value)
		{
			List.Remove(value);
		}

		/// <summary>
		/// Whether exist in the collection
		/// </summary>
		/// <param name="value">TabTemplateItem</param>
		/// <returns>True : exist, false : Not exist</returns>
		public bool Contains(ITabTemplate value)
		{
			return List.Contains(value);
		}

		/// <summary>
		/// Get first TabTemplateItem
		/// </summary>
		/// <returns>TabTemplateItem object</returns>
		public ITabTemplate GetFirst()
		{
			// Returns null on an empty collection instead of throwing.
			if (Count > 0)
				return this[0];
			else
				return null;
		}

		/// <summary>
		/// Get last TabTemplateItem
		/// </summary>
		/// <returns>TabTemplateItem object</returns>
		public ITabTemplate GetLast()
		{
			// Count - 1 is the last index. Returns null when the collection is empty.
			if (Count > 0)
				return this[Count - 1];
			else
				return null;
		}

		/// <summary>
		/// Sort TabTemplateItem
		/// </summary>
		public void Sort()
		{
			// Sorts in place through the items' own CompareTo, bypassing the CollectionBase
			// validation hooks.
			IComparer myComparer = new TabTemplateCollectionSorter();
			this.InnerList.Sort(myComparer);
		}

		#endregion
	}

	/// <summary>
	/// To sort TabTemplateItem
	/// </summary>
	public class TabTemplateCollectionSorter : System.Collections.IComparer
	{
		/// <summary>
		/// Implements the IComparer.Compare method
		/// </summary>
		/// <param name="x">TabTemplateItem</param>
		/// <param name="y">TabTemplateItem</param>
		/// <returns>x is less than y, -1 ; x is greater than y, 1 ; x equals y, 0 </returns>
		public int Compare(object x, object y)
		{
			// Both arguments must be ITabTemplate. A null x throws when CompareTo is called on it.
			ITabTemplate left = (ITabTemplate)x;
			ITabTemplate right = (ITabTemplate)y;

			return left.CompareTo(right);
		}
	}
}
