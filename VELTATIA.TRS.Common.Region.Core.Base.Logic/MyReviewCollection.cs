/*
 * Typed wrapper over CollectionBase that stores IMyReview items and casts each one back on indexer
 * reads.
 */
using System.Collections;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class MyReviewCollection : CollectionBase
    {
        public IMyReview this[int index]
        {
            get { return (IMyReview)this.List[index]; }
            set { this.List[index] = value; }
        }

        /// <summary>
        /// Returns the index at which the item was appended.
        /// </summary>
        public int Add(IMyReview value)
        {
            return (this.List.Add(value));
        }

        /// <summary>
        /// IndexOf, Remove and Contains find items through the inner list's equality test.
        /// </summary>
        public int IndexOf(IMyReview value)
        {
            return (this.List.IndexOf(value));
        }

        public void Insert(int index, IMyReview value)
        {
            this.List.Insert(index, value);
        }

 
        public void Remove(IMyReview value)
        {
            this.List.Remove(value);
        }

        public bool Contains(IMyReview value)
        {
            return (this.List.Contains(value));
        }

        /// <summary>
        /// GetFirst and GetLast return null on an empty collection instead of throwing.
        /// </summary>
        public IMyReview GetFirst()
        {
            return this.Count > 0 ? this[0] : null;
        }
        public IMyReview GetLast()
        {
            return this.Count > 0 ? this[this.Count - 1] : null;
        }

    }
}
