/*
 * Wraps IPublication.CompareTo in a non-generic IComparer so ArrayList sorting can order
 * publications.
 */
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Summary description for PublicationCollectionSorter.
    /// </summary>
    public class PublicationCollectionSorter : IComparer
    {
        

        #region IComparer Members

        public int Compare(object x, object y)
        {
            // Items that are not IPublication make these casts throw.
            IPublication src = (IPublication)x;
            IPublication trgt = (IPublication)y;

            return src.CompareTo(trgt);
        }

        #endregion
    }
}
