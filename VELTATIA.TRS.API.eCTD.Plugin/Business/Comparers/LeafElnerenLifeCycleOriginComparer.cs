/*
 * Orders leaf objects for a non-generic sort. Leaves with the same FileTag and SiteId are ordered
 * by their reference leaves' LifeCycleOrigin and then by submission sequence number. If either
 * leaf has no reference leaf, they are ordered by Name instead. Leaves with different file tags
 * are ordered by the sort order ElnerenUtility gives each tag. Otherwise they are ordered by
 * SiteId. ElnerenUtility must be set before sorting, and any exception is logged and yields -1.
 */
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using System;
using System.Collections;
using System.Reflection;

using log4net;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Comparers
{
    public class LeafElnerenLifeCycleOriginComparer : IComparer
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public IElnerenUtility ElnerenUtility { get; set; }

        public int Compare(object x, object y)
        {
            try
            {
                ILeafObject l1 = x as ILeafObject;
                ILeafObject l2 = y as ILeafObject;
                // If x or y is not an ILeafObject, the cast gives null and the member access
                // throws into the catch, which returns -1.
                if (l1.FileTag == l2.FileTag && l1.SiteId == l2.SiteId)
                {
                    if (l1.ReferenceLeaf != null && l2.ReferenceLeaf != null)
                    {
                        if (l1.ReferenceLeaf.LifeCycleOrigin != l2.ReferenceLeaf.LifeCycleOrigin)
                        {
                            return l1.ReferenceLeaf.LifeCycleOrigin.CompareTo(l2.ReferenceLeaf.LifeCycleOrigin);
                        }
                        return l1.Submission.SequenceNumber.CompareTo(l2.Submission.SequenceNumber);
                    }
                    return l1.Name.CompareTo(l2.Name);
                }
                // Two different tags that share a sort order compare as 0 here, so SiteId is never
                // consulted for them.
                if (l1.FileTag.CompareTo(l2.FileTag) != 0)
                {
                    int sortOrder1 = ElnerenUtility.GetSortOrder(l1.FileTag);
                    int sortOrder2 = ElnerenUtility.GetSortOrder(l2.FileTag);
                    return sortOrder1.CompareTo(sortOrder2);
                }
                long siteId1, siteId2;
                // Numeric comparison when both ids parse: "9" and "10" give 9 < 10, where a string
                // comparison would put "10" first.
                if (Int64.TryParse(l1.SiteId, out siteId1) && Int64.TryParse(l2.SiteId, out siteId2))
                {
                    return siteId1.CompareTo(siteId2);
                }
                // Fallback string comparison for non-numeric ids; a null SiteId on the first leaf
                // throws and ends in -1.
                return l1.SiteId.CompareTo(l2.SiteId);
            }
            catch (Exception ex)
            {
                Log.Error($"Exception: {ex}");
            }
            return -1;
        }
    }
}
