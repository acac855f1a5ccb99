using VELTATIA.TRS.Common.Core.Interface;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Collection class for IAttributeValueMapping objects
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AttributeValueMappingCollection : CollectionBase
    {
        /// <summary>
        /// Indexer for the collection object
        /// </summary>
        public IAttributeValueMapping this[int index]
        {
            get { return ((IAttributeValueMapping)List[index]); }
            set { List[index] = value; }
        }

        /// <summary>
        /// Add an IAttributeValueMapping object to the collection.
        /// </summary>
        /// <param name="value">An object that implements the IAttributeValueMapping interface.</param>
        /// <returns>The position into which the new element was inserted.</returns>
        public int Add(IAttributeValueMapping value)
        {
            return List.Add(value);
        }
    }
}
