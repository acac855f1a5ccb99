/*
 * A typed list of IMetadataNameValue entries built on CollectionBase, with lookups by metadata
 * name and by the source hint key of each entry's value. Lookups scan the whole list in order and
 * return a new collection or the first match.
 */
namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    using VELTATIA.TRS.Common.Region.Core.Base.Interface;

    public class MetadataNameValueCollection : System.Collections.CollectionBase
    {
        public IMetadataNameValue this[int index]
        {
            get { return (IMetadataNameValue)List[index]; }
            set { List[index] = value; }
        }

        public int Add(IMetadataNameValue value)
        {
            return List.Add(value);
        }

        public int IndexOf(IMetadataNameValue value)
        {
            return List.IndexOf(value);
        }

        /// <summary>
        /// On an empty collection this returns null instead of throwing, and GetLast does the same.
        /// </summary>
        public IMetadataNameValue GetFirst()
        {
            return Count > 0 ? this[0] : null;
        }

        public IMetadataNameValue GetLast()
        {
            return Count > 0 ? this[Count - 1] : null;
        }


        public void Insert(int index, IMetadataNameValue value)
        {
            List.Insert(index, value);
        }

        public void Remove(IMetadataNameValue value)
        {
            List.Remove(value);
        }

        public bool Contains(IMetadataNameValue value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// Names are compared with ordinal, case-sensitive string equality. The result is a new
        /// collection that shares the same item references, and it is empty when nothing matches.
        /// </summary>
        public MetadataNameValueCollection GetAllByName(string name)
        {
            var result = new MetadataNameValueCollection();
            foreach (IMetadataNameValue item in this)
                if (item.MetadataName.Name == name)
                {
                    result.Add(item);
                }

            return result;
        }

        /// <summary>
        /// Entries whose HintSourceKey is null are skipped. The first entry in list order whose key
        /// equals the argument wins, and null means no match.
        /// </summary>
        public IMetadataNameValue GetBySourceHint(long key)
        {
            foreach (IMetadataNameValue value in this) 
                if (value.MetadataValue.HintSourceKey != null && value.MetadataValue.HintSourceKey.Value == key) 
                    return value;
            return null;
        }
    }
}
