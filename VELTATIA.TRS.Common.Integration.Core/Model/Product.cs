/*
 * A product metadata group with an excipient list, compared by its metadata as a set. Equals and
 * GetHashCode look only at MetaData through MetaDataAckInfoComparer, so Element, Status, Error and
 * excipients play no part.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.Common.Integration.Core.Model
{    
    public class Product : MetaDataGroupAckInfo
    {        
        public List<Excipient> excipients { get; set; } = new List<Excipient>();
        public Product()
        {
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Product other))
                return false; 

            if (ReferenceEquals(this, other))
                return true;

            bool isNullOrEmptyMetaData = MetaData == null || MetaData.Count == 0;
            bool isOtherNullOrEmptyMetaData = other.MetaData == null || other.MetaData.Count == 0;

            // A null MetaData and an empty one count as the same, so two such products are equal
            // and both hash to 0.
            if (isNullOrEmptyMetaData && isOtherNullOrEmptyMetaData)
                return true;

            if (isNullOrEmptyMetaData || isOtherNullOrEmptyMetaData)
                return false;

            // The counts must match before the set check, yet duplicates collapse in the sets, so
            // [A, A, B] and [A, B, B] still compare equal.
            if (MetaData.Count != other.MetaData.Count)
                return false;

            var thisMetadataSet = new HashSet<MetaDataAckInfo>(MetaData, new MetaDataAckInfoComparer());
            var otherMetadataSet = new HashSet<MetaDataAckInfo>(other.MetaData, new MetaDataAckInfoComparer());

            return thisMetadataSet.SetEquals(otherMetadataSet);
        }

        public override int GetHashCode()
        {
            if (MetaData == null || MetaData.Count == 0)
                return 0;

            int hash = 17;

            // Summed over the distinct entries using the same comparer as Equals, so neither
            // order nor duplicate entries change the hash.
            var comparer = new MetaDataAckInfoComparer();
            foreach (var metaData in new HashSet<MetaDataAckInfo>(MetaData, comparer))
            {
                // unchecked lets the sum wrap instead of throwing when the build uses checked
                // arithmetic.
                hash = unchecked(hash + comparer.GetHashCode(metaData));
            }

            return hash;
        }
    }
}
