/*
 * Holds the granted publications that GrantedPublications.GetGrantedPublications collects, in the
 * order added, with typed access over the CollectionBase list.
 */
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Collection class for instances of GrantedPublications.
    /// </summary>
    public class GrantedPublicationsCollection : CollectionBase
    {
        public IGrantedPublications this[int index]
        {
            get { return (IGrantedPublications)List[index]; }
            set { List[index] = value; }
        }

        /// <summary>
        /// CollectionBase rejects a null value with ArgumentNullException; the result is the new
        /// entry's index.
        /// </summary>
        public int Add(IGrantedPublications value)
        {
            return List.Add(value);
        }

        public bool Contains(IGrantedPublications value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// Removes the first matching entry; CollectionBase throws ArgumentException when there is
        /// none.
        /// </summary>
        public void Remove(IGrantedPublications value)
        {
            List.Remove(value);
        }
    }
}
