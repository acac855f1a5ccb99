using System.Collections;
using System.Diagnostics.CodeAnalysis;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Collection class for IProducts objects
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ProductsCollection : CollectionBase
    {
        /// <summary>
        /// Indexer for the collection object
        /// </summary>
        public IProducts this[int index]
        {
            // The cast throws InvalidCastException if an item that is not an IProducts was put in
            // through the untyped IList that CollectionBase exposes.
            get { return ((IProducts)List[index]); }
            set { List[index] = value; }
        }

        /// <summary>
        /// Add an IProducts object to the collection.
        /// </summary>
        /// <param name="value">An object that implements the IProducts interface.</param>
        /// <returns>The position into which the new element was inserted.</returns>
        public int Add(IProducts value)
        {
            // CollectionBase rejects null with ArgumentNullException but accepts duplicates; the
            // returned index equals the Count before the add.
            return List.Add(value);
        }

        /// <summary>
        /// Retrieves the index of a specified object in the collection.
        /// </summary>
        /// <param name="value">An IProducts</param>
        /// <returns>The index of the value parameter if found in the list; otherwise, -1.</returns>
        public int IndexOf(IProducts value)
        {
            // Matching uses Equals, so with duplicates this returns the first position only.
            return List.IndexOf(value);
        }

        /// <summary>
        /// Inserts an IProducts object into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="value">An IProducts object to insert.</param>
        public void Insert(int index, IProducts value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Removes a specific IProducts object from the collection.
        /// </summary>
        /// <param name="value">An IProducts object</param>
        public void Remove(IProducts value)
        {
            // Only the first equal occurrence is removed; CollectionBase throws ArgumentException
            // if the value is not in the list.
            List.Remove(value);
        }

        /// <summary>
        /// Indicates whether the collection contains the specified IProducts object.
        /// </summary>
        /// <param name="value">The IProducts object to locate in the collection.</param>
        /// <returns><b>true</b> if value is found in the collection; otherwise, <b>false</b>.</returns>
        public bool Contains(IProducts value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// Get the first object in the collection of IProducts objects.
        /// </summary>
        /// <returns>An IProducts object</returns>
        public IProducts GetFirst()
        {
            // An empty collection yields null instead of throwing, so callers must check for null.
            if (Count > 0)
                return (this[0]);
            else
                return null;
        }

        /// <summary>
        /// Get the last object in the collection of IProducts objects.
        /// </summary>
        /// <returns>An IProducts object</returns>
        public IProducts GetLast()
        {
            // With Count 3 this reads index 2.
            if (Count > 0)
                return (this[Count - 1]);
            else
                return null;
        }

    }
}
