/*
 * A typed list of IMetadataValue items that answers whether any item has a given SubPubMappingKey.
 * A key set is built lazily and cached, and Add, Insert and Remove clear the cache so the next
 * lookup rebuilds it.
 */
namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    using System.Collections;
    using VELTATIA.TRS.Common.Region.Core.Base.Interface;

    public class MetadataValueCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// This caches the distinct SubPubMappingKey values as SortedList keys. Null means the
        /// cache must be rebuilt.
        /// </summary>
        private SortedList subPubMappingKeyList = null;

        public IMetadataValue this[int index]
        {
            get { return (IMetadataValue)List[index]; }
            set { List[index] = value; }
        }

        public int Add(IMetadataValue value)
        {
            subPubMappingKeyList = null;
            return List.Add(value);
        }

        public int IndexOf(IMetadataValue value)
        {
            return List.IndexOf(value);
        }

        public IMetadataValue GetFirst()
        {
            return Count > 0 ? this[0] : null;
        }

        public IMetadataValue GetLast()
        {
            return Count > 0 ? this[Count - 1] : null;
        }


        public void Insert(int index, IMetadataValue value)
        {
            subPubMappingKeyList = null;
            List.Insert(index, value);
        }

        public void Remove(IMetadataValue value)
        {
            subPubMappingKeyList = null;
            List.Remove(value);
        }

        public bool Contains(IMetadataValue value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// The set is rebuilt only when the cache is null. Items that share a key collapse into one
        /// entry.
        /// </summary>
        private SortedList GetsubPubMappingKeyList()
        {
            if (subPubMappingKeyList == null)
            {
                subPubMappingKeyList = new SortedList();
                foreach (IMetadataValue value in List)
                {
                    subPubMappingKeyList[value.SubPubMappingKey] = true;
                }
            }

            return subPubMappingKeyList;
        }

        public bool ContainsSubPubMappingKey(long subPubMappingKey)
        {
            SortedList list = GetsubPubMappingKeyList();
            // A boxed long matches a boxed long? that holds the same value, so lookups with a
            // plain long find the keys stored here.
            return list.ContainsKey(subPubMappingKey);
        }
    }
}
