/*
 * Represents one metadata value with its name, mapping name, validation status and error text.
 * MetaDataAckInfoComparer treats two entries as the same when their MappingName and Value match
 * and ignores Name, Status and Error; Product uses it to compare metadata as sets.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    public class MetaDataAckInfo
    {
        public string Name { get; set; }
        public string MappingName { get; set; }

        public string Value { get; set; }
        public bool Status { get; set; }

        public string Error { get; set; }

        public MetaDataAckInfo()
        {
        }

        /// <summary>
        /// Leaves MappingName null, yet MappingName is the key that the comparer and
        /// MetaDataGroupAckInfo's validation look up.
        /// </summary>
        public MetaDataAckInfo(string name,string value, bool status, string error)
        {
            Name = name;
            Value = value;
            Status = status;
            Error = error;
        }
    }
    public class MetaDataAckInfoComparer : IEqualityComparer<MetaDataAckInfo>
    {
        public bool Equals(MetaDataAckInfo x, MetaDataAckInfo y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;

            return string.Equals(x.MappingName, y.MappingName) &&
                   string.Equals(x.Value, y.Value);
        }

        public int GetHashCode(MetaDataAckInfo obj)
        {
            if (obj == null) return 0;

            // Mixes the two string hashes as ((17*31) + h1)*31 + h2; with both strings null the
            // result is 527*31 = 16337.
            int hash = 17;
            hash = hash * 31 + (obj.MappingName?.GetHashCode() ?? 0);
            hash = hash * 31 + (obj.Value?.GetHashCode() ?? 0);

            return hash;
        }
    }
}
