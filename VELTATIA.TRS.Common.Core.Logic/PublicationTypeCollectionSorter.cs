/*
 * Orders publication types in non-generic sorts by handing each pair to the left item's own
 * CompareTo.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class PublicationTypeCollectionSorter : System.Collections.IComparer
    {
        #region Constructor

        public PublicationTypeCollectionSorter()
            : base()
        {
        }

        #endregion

        #region IComparer Members

        /// <summary>
        /// Both arguments must be IPublicationType, or the cast throws InvalidCastException; a null
        /// x throws NullReferenceException at CompareTo.
        /// </summary>
        public int Compare(object x, object y)
        {
            IPublicationType publicationMasterLeft = (IPublicationType)x;
            IPublicationType publicationMasterRight = (IPublicationType)y;

            return publicationMasterLeft.CompareTo(publicationMasterRight);
        }

        #endregion
    }
}
