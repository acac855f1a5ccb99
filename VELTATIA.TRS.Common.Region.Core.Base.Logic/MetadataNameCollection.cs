/*
 * Typed list of IMetadataName items over CollectionBase; the indexer casts stored items back to
 * IMetadataName, and Contains, IndexOf and Remove rely on the items' Equals.
 */
using System.Collections;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Summary description for MetadataNameCollection.
    /// </summary>
    public class MetadataNameCollection : CollectionBase
    {

        public IMetadataName this[int index]
        {
            get { return (IMetadataName)List[index]; }
            set { List[index] = value; }
        }
        public int Add(IMetadataName value)
        {
            return (List.Add(value));
        }
        public int IndexOf(IMetadataName value)
        {
            return (List.IndexOf(value));
        }
        public IMetadataName GetFirst()
        {
            // Returns null on an empty collection instead of throwing, as GetLast does.
            return (Count > 0) ? this[0] : null;
        }
        public IMetadataName GetLast()
        {
            return (Count > 0) ? this[Count - 1] : null;
        }
        public void Insert(int index, IMetadataName value)
        {
            List.Insert(index, value);
        }
        public void Remove(IMetadataName value)
        {
            List.Remove(value);
        }
        public bool Contains(IMetadataName value)
        {
            return (List.Contains(value));
        }
    }
}
