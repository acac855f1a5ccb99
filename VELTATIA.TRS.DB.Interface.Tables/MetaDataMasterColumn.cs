/*
 * Upper-case metadata column names; MetaDataKey and MetaDataName differ in case from
 * MetaDataColumn's mixed-case strings, so the two classes are not interchangeable for
 * case-sensitive lookups.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary>
    /// Metadata for Audit Trail
    /// </summary>
    public class MetaDataMasterColumn
    {
        public const string MetaDataKey = "METADATAKEY";
        public const string MetaDataName = "METADATANAME";
        public const string MetaDataValue = "METADATAVALUE";
        public const string IsHidden = "ISHIDDEN";
        public const string IsDeleted = "ISDELETED";

      
    }
}
