/*
 * Holds one named metadata value with hidden and deleted flags; both constructors set those flags
 * to 0, so new instances start visible and not deleted instead of null.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class MetadataMaster
    {
        public long MetaDataKey { get; set; } // MetaDataKey (Primary key)
        public string MetaDataName { get; set; } // MetaDataName (length: 255)
        public string MetaDataValue { get; set; } // MetaDataValue (length: 255)
        public int? IsHidden { get; set; } // IsHidden
        public int? IsDeleted { get; set; } // IsDeleted

        public MetadataMaster()
        {
            IsHidden = 0;
            IsDeleted = 0;
        }

        /// <summary>
        /// Copies name and value as given, without checking for null or empty text.
        /// </summary>
        public MetadataMaster(string metaDataName, string metaDataValue)
        {
            IsHidden = 0;
            IsDeleted = 0;
            MetaDataName = metaDataName;
            MetaDataValue = metaDataValue;
        }
    }
}
