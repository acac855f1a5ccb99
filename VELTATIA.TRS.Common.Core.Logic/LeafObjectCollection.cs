using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// LeafObjectCollection contains a collection of ILeafObject objects.
	/// </summary>
	public class LeafObjectCollection : ArrayList
	{
		/// <summary>
		/// Index of leaves by ID, kept beside the list. Only the first leaf added for an ID is
		/// indexed, so the list may hold duplicates that the table does not.
		/// </summary>
		private readonly Hashtable _leaves = new Hashtable();

		/// <summary>
		/// Initializes a new instance of the <see cref="LeafObjectCollection"/> class.
		/// </summary>
		public LeafObjectCollection() {}

		/// <summary>
		/// Adds the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		public void Add(ILeafObject value)
		{
			base.Add(value);

			//maintain a leafkey/leafobject hash table for quicker lookups
			long key = value.ID;
			// A repeated ID still goes into the list but leaves the table pointing at the first
			// leaf with that ID.
			bool found = _leaves.Contains(key);
			if (!found) _leaves.Add(key, value);
		}

		/// <summary>
		/// Adds the range.
		/// </summary>
		/// <param name="leaves">The leaves.</param>
		public void AddRange(ArrayList leaves)
		{
			// Each element is cast to ILeafObject, so any other element type throws
			// InvalidCastException partway through, leaving the earlier ones added.
			foreach (ILeafObject leaf in leaves)
				this.Add(leaf);
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public override void Clear()
		{
			// Both stores are cleared together so that ID lookups never return a leaf that is gone
			// from the list.
			base.Clear();
			_leaves.Clear();
		}

		/// <summary>
		/// Indexofs the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public int IndexOf(ILeafObject value)
		{
			return base.IndexOf(value);
		}

		/// <summary>
		/// Removes the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		public void Remove(ILeafObject value)
		{
			// Removes only the first equal entry from the list, but the ID goes from the table
			// even if another leaf with the same ID is still listed.
			base.Remove(value);
		
			//remove from the leafkey/leafobject hash table for quicker lookups
			long key = value.ID;
			bool found = _leaves.Contains(key);
			if (found) _leaves.Remove(key);
		}

		/// <summary>
		/// Containses the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public bool Contains(ILeafObject value)
		{
			// Matches by ID through the table, not by reference, so any leaf with the same ID
			// counts as present.
			return _leaves.Contains(value.ID);
		}

		/// <summary>
		/// Determines whether [contains sequence] [the specified sequence number].
		/// </summary>
		/// <param name="sequenceNumber">The sequence number.</param>
		/// <returns>
		/// 	<c>true</c> if [contains sequence] [the specified sequence number]; otherwise, <c>false</c>.
		/// </returns>
		public bool ContainsSequence(int sequenceNumber)
		{
			foreach (ILeafObject value in this)
			{
				// Reads Submission without a null check, so a leaf with no submission throws here.
				if (value.Submission.SequenceNumber == sequenceNumber) return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the first leaf object.
		/// </summary>
		/// <returns>ILeafObject</returns>
		public ILeafObject GetFirst()
		{
			// Returns null on an empty list rather than throwing.
			return (this.Count > 0) ? this[0] as ILeafObject : null;
		}

		/// <summary>
		/// Returns the last leaf object.
		/// </summary>
		/// <returns>ILeafObject</returns>
		public ILeafObject GetLast()
		{
			return (this.Count > 0) ? this[this.Count-1] as ILeafObject : null;
		}

        /// <summary>
        /// Gets Maximum Sort Order.
        /// </summary>
        /// <returns>double.</returns>
        [Obsolete("use MaxSortOrder")]
        public double GetMaxSortOrder()
        {
            return MaxSortOrder;
        }

		/// <summary>
		/// Gets Maximum Sort Order.
		/// </summary>
		/// <returns>double.</returns>
		public double MaxSortOrder
		{
			get
			{
				// Starts at zero, so an empty list or one with only negative sort orders yields 0.
				double maxSortOrder = 0;
				foreach (ILeafObject leafObject in this)
				{
					if (leafObject.SortOrder > maxSortOrder)
						maxSortOrder = leafObject.SortOrder;
				}

				return maxSortOrder;
			}
		}


		/// <summary>
		/// Gets the leaf.
		/// </summary>
		/// <param name="leafID">The leaf ID.</param>
		/// <returns></returns>
		public ILeafObject GetLeaf(string leafID)
		{
			return GetLeaf(leafID, null);
		}

		/// <summary>
		/// Gets the leaf.
		/// </summary>
		/// <param name="leafID">The leaf ID.</param>
		/// <param name="subName">Name of the sub.</param>
		/// <returns></returns>
		public ILeafObject GetLeaf(string leafID, string subName)
		{
			// Linear scan in list order; the first match wins when several leaves share a LeafID.
			foreach (ILeafObject leaf in this)
			{
				//don't bother checking the submission unless subname was passed
				if (leaf.LeafID.Equals(leafID) && 
					(subName == null || (leaf.Submission != null && leaf.Submission.Name.Equals(subName))))
				{
					return leaf;
				}
			}
		
			//didn't find it
			return null;
		}

		/// <summary>
		/// Gets the leaf by href.
		/// </summary>
		/// <param name="href">The href.</param>
		/// <returns></returns>
		public ILeafObject GetLeafByHref(string href)
		{
			return GetLeafByHref(href, null);
		}

		/// <summary>
		/// Gets the leaf by href.
		/// </summary>
		/// <param name="href">The href.</param>
		/// <param name="subName">Name of the sub.</param>
		/// <returns></returns>
		public ILeafObject GetLeafByHref(string href, string subName)
		{
			foreach (ILeafObject leaf in this)
			{
				//don't bother checking the submission unless subname was passed
				if (href.IndexOf(leaf.HRef) > -1 &&
					(subName == null || (leaf.Submission != null && leaf.Submission.Name.Equals(subName))))
				{
					return leaf;
				}
			}
		
			//didn't find it
			return null;
		}

        /// <summary>
        /// Gets the leaf.
        /// </summary>
        /// <param name="leafKey">The leaf key.</param>
        /// <returns></returns>
        public virtual ILeafObject GetLeaf(long leafKey)
        {
            // Hashtable lookup; an unknown key gives null instead of throwing.
            return _leaves[leafKey] as ILeafObject;
        }

        /// <summary>
        /// Gets the reference leaf.
        /// </summary>
        /// <param name="referenceNodeKey">The reference node key.</param>
        /// <returns></returns>
        public ILeafObject GetReferenceLeaf(long referenceNodeKey)
        {

            foreach (ILeafObject leaf in this)
            {
                // Linear scan; the first leaf with that reference key wins.
                if (leaf.ReferenceLeafNodeKey == referenceNodeKey)
                    return leaf;                
            }

            return null;
        }

		/// <summary>
		/// Makes the unique.
		/// </summary>
		public void MakeUnique()
		{
			// Shallow copy of the list so it can be rebuilt after Clear empties both stores.
			ArrayList backupCollection = (ArrayList)this.Clone();
			this.Clear();

			//add the leaf if did not already exist in collection (different related nodes...)
			foreach (ILeafObject leaf in backupCollection)
			{
				// Contains checks the ID table being rebuilt here, so only the first leaf per ID
				// survives and list order is kept.
				if (!Contains(leaf)) this.Add(leaf);
			}
		}



	}
}
