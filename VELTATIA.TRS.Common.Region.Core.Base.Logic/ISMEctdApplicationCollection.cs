/*
 * Typed list of application wrappers over CollectionBase: the indexer and methods cast to and from
 * IISMEctdApplication, and IndexOf, Contains and Remove use the items' Equals, which for
 * ISMEctdApplication compares IDs.
 */
using System.Collections;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Summary description for ISMEctdApplicationCollection.
    /// </summary>
    public class ISMEctdApplicationCollection : CollectionBase
    {
        public IISMEctdApplication this[int index]
        {
            get { return (IISMEctdApplication)List[index]; }
            set { List[index] = value; }
        }
        public int Add(IISMEctdApplication value)
        {
            return (List.Add(value));
        }

        public void AddRange(ICollection col)
        {
            // Each element is cast as it is enumerated, so an element of another type throws
            // InvalidCastException after the earlier ones were already added.
            foreach (IISMEctdApplication item in col) Add(item);
        }
        public int IndexOf(IISMEctdApplication value)
        {
            return (List.IndexOf(value));
        }

        public IISMEctdApplication GetFirst()
        {
            // An empty collection yields null instead of an index error; GetLast behaves the same.
            if (Count > 0)
                return this[0];
            return null;
        }

        public IISMEctdApplication GetLast()
        {
            if (Count > 0)
                return this[Count - 1];
            return null;
        }

        public void Insert(int index, IISMEctdApplication value)
        {
            List.Insert(index, value);
        }

        public void Remove(IISMEctdApplication value)
        {
            List.Remove(value);
        }

        public bool Contains(IISMEctdApplication value)
        {
            return (List.Contains(value));
        }
    }
}
