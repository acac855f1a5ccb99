using VELTATIA.TRS.Common.Core.Interface;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Collection class for IAttributeMappings objects
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AttributeMappingCollection : CollectionBase
    {
        /// <summary>
        /// Indexer for the collection object
        /// </summary>
        public IAttributeMapping this[int index]
        {
            // The cast throws InvalidCastException for an item added through the untyped IList
            // that is not an IAttributeMapping.
            get { return ((IAttributeMapping)List[index]); }
            set { List[index] = value; }
        }

        /// <summary>
        /// Add an IAttributeMapping object to the collectin.
        /// </summary>
        /// <param name="value">An object that implements the IAttributeMapping interface.</param>
        /// <returns>The position into which the new element was inserted.</returns>
        public int Add(IAttributeMapping value)
        {
            // CollectionBase throws ArgumentNullException for null and allows duplicates; the
            // returned index equals the previous Count.
            return List.Add(value);
        }

        /// <summary>
        /// Retrieves the index of a specified object in the collection.
        /// </summary>
        /// <param name="value">An IAttributeMapping</param>
        /// <returns>The index of the value parameter if found in the list; otherwise, -1.</returns>
        public int IndexOf(IAttributeMapping value)
        {
            // Matching uses Equals and returns the first position, or -1 when the value is not in
            // the list.
            return List.IndexOf(value);
        }

        /// <summary>
        /// Get the first object in the collection of IAttributeMapping objects.
        /// </summary>
        /// <returns>An IAttributeMapping object</returns>
        public IAttributeMapping GetFirst()
        {
            // An empty collection gives null, so callers must check for null before use.
            if (Count > 0)
                return (this[0]);
            else
                return null;
        }

        /// <summary>
        /// Get the last object in the collection of IAttributeMapping objects.
        /// </summary>
        /// <returns>An IAttributeMapping object</returns>
        public IAttributeMapping GetLast()
        {
            // Count - 1 is the last index, e.g. index 4 when Count is 5.
            if (Count > 0)
                return (this[Count - 1]);
            else
                return null;
        }

        /// <summary>
        /// Inserts an IAttributeMapping object into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="value">An IAttributeMapping object to insert.</param>
        public void Insert(int index, IAttributeMapping value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Removes a specific IAttributeMapping object from the collection.
        /// </summary>
        /// <param name="value">An IAttributeMapping object</param>
        public void Remove(IAttributeMapping value)
        {
            // Removes the first equal occurrence only; CollectionBase throws ArgumentException if
            // the value is absent.
            List.Remove(value);
        }

        /// <summary>
        /// Indicates whether the collection contains the specified IAttributeMapping object.
        /// </summary>
        /// <param name="value">The IAttributeMapping object to locate in the collection.</param>
        /// <returns><b>true</b> if value is found in the collection; otherwise, <b>false</b>.</returns>
        public bool Contains(IAttributeMapping value)
        {
            // Matching uses Equals, so two distinct objects with equal contents count as found
            // only if Equals says so.
            return List.Contains(value);
        }
    }
}
