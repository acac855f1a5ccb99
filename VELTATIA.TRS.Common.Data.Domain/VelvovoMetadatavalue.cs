/*
 * Ties one string value to a MetadataNameKey and a SubPubMappingKey, with optional hint keys that
 * may stay null.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    using System;

    public class VelvovoMetadatavalue
    {
        public long MetadataValueKey { get; set; } // MetadataValueKey (Primary key)
        public long MetadataNameKey { get; set; } // MetadataNameKey
        public long SubPubMappingKey { get; set; } // SubPubMappingKey
        public string Value { get; set; } // Value (length: 4000)
        public long? HintProductKey { get; set; } // HintProductKey
        public long? HintSourceKey { get; set; } // HintSourceKey
        /// <summary>
        /// Unset, IsHidden is 0.
        /// </summary>
        public int IsHidden { get; set; } // IsHidden
        /// <summary>
        /// LastUpdated is not nullable, so an unset instance holds DateTime.MinValue.
        /// </summary>
        public DateTime LastUpdated { get; set; } // LastUpdated
    }
}
